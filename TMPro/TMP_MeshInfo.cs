/*
 * Groups two FastAction<bool> fields and one FastAction field in a struct whose memory layout
 * keeps declaration order.
 */
using System.Runtime.InteropServices;

namespace TMPro
{
    [StructLayout(LayoutKind.Sequential)]
    public struct TMP_MeshInfo
    {
        public FastAction<bool> vertices;
        public FastAction<bool> normals;
        public FastAction colors32;
    }
}
