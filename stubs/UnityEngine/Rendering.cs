// Stand-in for the Unity engine, the host of this code: it is not the engine. The renderer is not
// rebuilt: meshes, shaders and materials hold what is set on them, compute buffers keep their
// bytes, and each indirect draw is recorded in Graphics.drawCalls, so a caller sees what would be
// drawn.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private SubMeshDescriptor[] m_subMeshes = new SubMeshDescriptor[1];

        public int subMeshCount
        {
            get => m_subMeshes.Length;
            set => Array.Resize(ref m_subMeshes, value);
        }

        public void SetSubMesh(int index, SubMeshDescriptor desc) => m_subMeshes[index] = desc;

        public uint GetIndexCount(int submesh) => (uint)m_subMeshes[submesh].indexCount;
        public uint GetIndexStart(int submesh) => (uint)m_subMeshes[submesh].indexStart;
        public uint GetBaseVertex(int submesh) => (uint)m_subMeshes[submesh].baseVertex;
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Vector4> s_globalVectors = new Dictionary<string, Vector4>();

        /// <summary>
        /// Any name gives a new shader carrying that name in this stub. Unity gives null for a
        /// shader it cannot find, and returns the same object for the same name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static void SetGlobalVector(string name, Vector4 value) => s_globalVectors[name] = value;
        public static Vector4 GetGlobalVector(string name) => s_globalVectors.TryGetValue(name, out Vector4 value) ? value : default;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_colors;
        private readonly Dictionary<string, Vector4> m_vectors;

        public Material(Shader shader)
        {
            this.shader = shader;
            m_colors = new Dictionary<string, Color>();
            m_vectors = new Dictionary<string, Vector4>();
        }

        /// <summary>A copy of source: shader, render queue and the values set on it.</summary>
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            m_colors = new Dictionary<string, Color>(source.m_colors);
            m_vectors = new Dictionary<string, Vector4>(source.m_vectors);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public void SetColor(string name, Color value) => m_colors[name] = value;
        public Color GetColor(string name) => m_colors.TryGetValue(name, out Color value) ? value : default;
        public void SetVector(string name, Vector4 value) => m_vectors[name] = value;
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, ComputeBuffer> m_buffers = new Dictionary<string, ComputeBuffer>();

        public void SetBuffer(string name, ComputeBuffer value) => m_buffers[name] = value;
        public ComputeBuffer GetBuffer(string name) => m_buffers.TryGetValue(name, out ComputeBuffer value) ? value : null;
    }

    public enum ComputeBufferType
    {
        Default = 0,
        IndirectArguments = 256
    }

    /// <summary>count elements of stride bytes, kept in memory.</summary>
    public sealed class ComputeBuffer
    {
        private byte[] m_data;

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default)
        {
        }

        /// <summary>
        /// The type argument is ignored and nothing is checked here. Unity uses the type to set how
        /// the buffer may be bound, and it rejects a count or stride of zero or less.
        /// </summary>
        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            this.count = count;
            this.stride = stride;
            m_data = new byte[count * stride];
        }

        public int count { get; }
        public int stride { get; }

        public void SetData<T>(T[] data) where T : unmanaged => SetData(data, 0, 0, data.Length);

        public void SetData<T>(T[] data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : unmanaged
        {
            MemoryMarshal.AsBytes(data.AsSpan(managedBufferStartIndex, count))
                .CopyTo(m_data.AsSpan(computeBufferStartIndex * Unsafe.SizeOf<T>()));
        }

        public void GetData<T>(T[] data) where T : unmanaged
        {
            Span<byte> target = MemoryMarshal.AsBytes(data.AsSpan());
            m_data.AsSpan(0, Math.Min(target.Length, m_data.Length)).CopyTo(target);
        }

        public void Release() => m_data = null;
        public bool IsValid() => m_data != null;
    }

    public static class Graphics
    {
        public readonly record struct DrawCall(Mesh mesh, int submeshIndex, Material material, Bounds bounds,
            ComputeBuffer bufferWithArgs, int argsOffset, MaterialPropertyBlock properties, ShadowCastingMode castShadows);

        public static List<DrawCall> drawCalls { get; } = new List<DrawCall>();

        public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds,
            ComputeBuffer bufferWithArgs, int argsOffset, MaterialPropertyBlock properties, ShadowCastingMode castShadows)
        {
            drawCalls.Add(new DrawCall(mesh, submeshIndex, material, bounds, bufferWithArgs, argsOffset, properties, castShadows));
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }

    public struct SubMeshDescriptor
    {
        public int indexStart, indexCount, baseVertex;

        public SubMeshDescriptor(int indexStart, int indexCount)
        {
            this.indexStart = indexStart;
            this.indexCount = indexCount;
            baseVertex = 0;
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// This stub derives straight from MonoBehaviour with an empty body. Unity's MaskableGraphic
    /// derives from Graphic.
    /// </summary>
    public abstract class MaskableGraphic : MonoBehaviour
    {
    }
}
