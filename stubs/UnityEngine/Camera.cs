// Stand-in for the Unity engine, the host of this code: it is not the engine. A camera's
// matrices and the frustum planes drawn from them, by the engine's conventions: the camera looks
// along its transform's +Z, view space looks down -Z, and the projection is OpenGL-style.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Component
    {
        internal static readonly List<Camera> s_cameras = new List<Camera>();

        public Camera()
        {
            s_cameras.Add(this);
        }

        /// <summary>The first camera whose GameObject is tagged "MainCamera", or null.</summary>
        public static Camera main => s_cameras.Find(camera => camera.gameObject.tag == "MainCamera");

        public float fieldOfView { get; set; } = 60f;
        public float aspect { get; set; } = 16f / 9f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                float f = 1f / MathF.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f), near = nearClipPlane, far = farClipPlane;
                return new Matrix4x4
                {
                    m00 = f / aspect,
                    m11 = f,
                    m22 = -(far + near) / (far - near),
                    m23 = -2f * far * near / (far - near),
                    m32 = -1f
                };
            }
        }

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                m.m20 = -m.m20;
                m.m21 = -m.m21;
                m.m22 = -m.m22;
                m.m23 = -m.m23;
                return m;
            }
        }
    }

    public static class GeometryUtility
    {
        /// <summary>Fills left, right, bottom, top, near and far, with normals pointing inward.</summary>
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            Internal_ExtractPlanes(planes, camera.projectionMatrix * camera.worldToCameraMatrix);
        }

        private static void Internal_ExtractPlanes(Plane[] planes, Matrix4x4 worldToProjectionMatrix)
        {
            Vector4 x = worldToProjectionMatrix.GetRow(0), y = worldToProjectionMatrix.GetRow(1);
            Vector4 z = worldToProjectionMatrix.GetRow(2), w = worldToProjectionMatrix.GetRow(3);
            planes[0] = ToPlane(w + x);
            planes[1] = ToPlane(w - x);
            planes[2] = ToPlane(w + y);
            planes[3] = ToPlane(w - y);
            planes[4] = ToPlane(w + z);
            planes[5] = ToPlane(w - z);
        }

        private static Plane ToPlane(Vector4 v)
        {
            var normal = new Vector3(v.x, v.y, v.z);
            float length = normal.magnitude;
            return new Plane(normal / length, v.w / length);
        }

        /// <summary>False when the box lies wholly behind any one plane.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal, e = bounds.extents;
                float reach = e.x * MathF.Abs(n.x) + e.y * MathF.Abs(n.y) + e.z * MathF.Abs(n.z);
                if (plane.GetDistanceToPoint(bounds.center) + reach < 0)
                    return false;
            }
            return true;
        }
    }
}
