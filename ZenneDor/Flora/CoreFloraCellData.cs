using UnityEngine;

namespace ZenneDor.Flora
{
    /// <summary>
    /// Culling record for one cell; DistSqr holds a squared distance, and BoarderCell is a flag
    /// whose name is kept exactly as it stands.
    /// </summary>
    public struct CoreFloraCellData
    {
        public int Index;
        public float DistSqr;
        public bool BoarderCell;
    }
}
