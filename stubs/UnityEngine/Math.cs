// Stand-in for the Unity engine, the host of this code: it is not the engine. Vectors, colours,
// quaternions, matrices, bounds and planes follow the engine's conventions (left-handed, +Y up,
// +Z forward, column vectors M * v) and do the real math, handing on to System.Numerics where it
// does a piece of the work.
using System;
using SN = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public float sqrMagnitude => x * x + y * y;

        public static Vector2 operator *(Vector2 v, float d) => new Vector2(v.x * d, v.y * d);
        public static Vector2 operator *(float d, Vector2 v) => v * d;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        /// <summary>Turns a toward b by the fraction t of the angle between them, and blends the lengths.</summary>
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            float lengthA = a.magnitude, lengthB = b.magnitude;
            if (lengthA < 1e-5f || lengthB < 1e-5f)
                return a + (b - a) * t;
            Vector3 from = a / lengthA, to = b / lengthB;
            float dot = Mathf.Clamp(Dot(from, to), -1f, 1f);
            Vector3 side = to - from * dot;
            if (side.sqrMagnitude < 1e-10f)
                side = Cross(from, MathF.Abs(from.x) < 0.9f ? new Vector3(1, 0, 0) : up);
            float angle = MathF.Acos(dot) * t;
            return (from * MathF.Cos(angle) + side.normalized * MathF.Sin(angle)) * (lengthA + (lengthB - lengthA) * t);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2}, {w:F2})";
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color black => new Color(0, 0, 0, 1);
        public static Color magenta => new Color(1, 0, 1, 1);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        private SN.Quaternion N => new SN.Quaternion(x, y, z, w);
        private static Quaternion From(SN.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);
        private static Quaternion Axis(float ax, float ay, float az, float degrees) =>
            From(SN.Quaternion.CreateFromAxisAngle(new SN.Vector3(ax, ay, az), degrees * Mathf.Deg2Rad));

        /// <summary>Rotates z degrees around Z, then x around X, then y around Y.</summary>
        public static Quaternion Euler(float x, float y, float z) => Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z);

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 from = fromDirection.normalized, to = toDirection.normalized;
            float dot = Vector3.Dot(from, to);
            if (dot < -0.999999f)
            {
                // Opposite directions: half a turn around any axis at right angles to from.
                Vector3 axis = Vector3.Cross(MathF.Abs(from.x) < 0.9f ? new Vector3(1, 0, 0) : Vector3.up, from).normalized;
                return new Quaternion(axis.x, axis.y, axis.z, 0);
            }
            Vector3 c = Vector3.Cross(from, to);
            return From(SN.Quaternion.Normalize(new SN.Quaternion(c.x, c.y, c.z, 1 + dot)));
        }

        /// <summary>The rotation whose +Z looks along forward and whose +Y leans toward upwards.</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 axisZ = forward.normalized;
            Vector3 axisX = Vector3.Cross(upwards, axisZ).normalized;
            if (axisZ.sqrMagnitude == 0)
                return identity;
            if (axisX.sqrMagnitude == 0)
                return FromToRotation(Vector3.forward, axisZ);
            Vector3 axisY = Vector3.Cross(axisZ, axisX);
            return From(SN.Quaternion.CreateFromRotationMatrix(new SN.Matrix4x4(
                axisX.x, axisX.y, axisX.z, 0, axisY.x, axisY.y, axisY.z, 0, axisZ.x, axisZ.y, axisZ.z, 0, 0, 0, 0, 1)));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => From(a.N * b.N);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            SN.Vector3 r = SN.Vector3.Transform(new SN.Vector3(v.x, v.y, v.z), q.N);
            return new Vector3(r.X, r.Y, r.Z);
        }
    }

    /// <summary>Fields are named m(row)(column); column vectors, so M * v.</summary>
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };

        private SN.Matrix4x4 N => new SN.Matrix4x4(m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);

        private static Matrix4x4 From(SN.Matrix4x4 n) => new Matrix4x4
        {
            m00 = n.M11, m01 = n.M12, m02 = n.M13, m03 = n.M14,
            m10 = n.M21, m11 = n.M22, m12 = n.M23, m13 = n.M24,
            m20 = n.M31, m21 = n.M32, m22 = n.M33, m23 = n.M34,
            m30 = n.M41, m31 = n.M42, m32 = n.M43, m33 = n.M44
        };

        public Matrix4x4 inverse => SN.Matrix4x4.Invert(N, out SN.Matrix4x4 result) ? From(result) : new Matrix4x4();

        public Vector4 GetRow(int row) => row switch
        {
            0 => new Vector4(m00, m01, m02, m03),
            1 => new Vector4(m10, m11, m12, m13),
            2 => new Vector4(m20, m21, m22, m23),
            _ => new Vector4(m30, m31, m32, m33)
        };

        /// <summary>Translation * rotation * scale: the columns are the rotated, scaled axes.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 c0 = q * new Vector3(s.x, 0, 0), c1 = q * new Vector3(0, s.y, 0), c2 = q * new Vector3(0, 0, s.z);
            return new Matrix4x4
            {
                m00 = c0.x, m10 = c0.y, m20 = c0.z,
                m01 = c1.x, m11 = c1.y, m21 = c1.z,
                m02 = c2.x, m12 = c2.y, m22 = c2.z,
                m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1
            };
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => From(a.N * b.N);
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Vector3 extents => size * 0.5f;
    }

    /// <summary>A point p lies on the positive side when Dot(normal, p) + distance > 0.</summary>
    public struct Plane
    {
        /// <summary>
        /// Stores inNormal as given, unlike Unity, whose constructor normalizes it, so a plane
        /// built here from a normal that is not unit length scales GetDistanceToPoint by that
        /// normal's length.
        /// </summary>
        public Plane(Vector3 inNormal, float d) { normal = inNormal; distance = d; }

        public Vector3 normal { get; set; }
        public float distance { get; set; }

        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(normal, point) + distance;
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        public static float Ceil(float f) => MathF.Ceiling(f);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Sign(float f) => f >= 0f ? 1f : -1f;

        /// <summary>
        /// Smooth gradient noise of its own: one pseudo-random unit gradient per lattice point,
        /// blended with a quintic fade. The result lies in 0..1 and is 0.5 on every lattice point.
        /// </summary>
        public static float PerlinNoise(float x, float y)
        {
            int ix = FloorToInt(x), iy = FloorToInt(y);
            float fx = x - ix, fy = y - iy;
            float u = Fade(fx), v = Fade(fy);
            float bottom = Lerp(Gradient(ix, iy, fx, fy), Gradient(ix + 1, iy, fx - 1, fy), u);
            float top = Lerp(Gradient(ix, iy + 1, fx, fy - 1), Gradient(ix + 1, iy + 1, fx - 1, fy - 1), u);
            return Clamp01(0.5f + Lerp(bottom, top, v) * 0.70710678f);
        }

        private static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);
        private static float Lerp(float a, float b, float t) => a + (b - a) * t;

        private static float Gradient(int ix, int iy, float dx, float dy)
        {
            uint h = (uint)(ix * 73856093) ^ (uint)(iy * 19349663);
            h ^= h >> 13;
            h *= 0x5bd1e995;
            h ^= h >> 15;
            float angle = h * (2f * PI / 4294967296f);
            return MathF.Cos(angle) * dx + MathF.Sin(angle) * dy;
        }
    }
}
