using UnityEngine;

namespace ZenneDor.Flora
{
    /// <summary>
    /// Culling record for one cell; DistSqr holds a squared distance.
    /// </summary>
    public struct CoreFloraCellData
    {
        public int Index;
        public float DistSqr;
        public bool BorderCell;
    }
}
