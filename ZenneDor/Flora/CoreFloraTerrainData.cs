using System;
using UnityEngine;
namespace ZenneDor.Flora
{
    /// <summary>
    /// Struct used to store an internal copy of the terrain values.
    /// </summary>
    public struct CoreFloraTerrainData
    {
        /// <summary>
        /// True if the data has been initialized, false otherwise.
        /// </summary>
        [NonSerialized]
        public bool IsReady;
        /// <summary>
        /// True if the terrain has to be processed, false otherwise.
        /// </summary>
        [NonSerialized]
        public bool IsVisible;
        /// <summary>
        /// Bottom left position of the terrain.
        /// </summary>
        [NonSerialized]
        public Vector3 Position;
        /// <summary>
        /// Terrain Bounds
        /// </summary>
        [NonSerialized]
        public Bounds Bounds;
        /// <summary>
        /// Terrain 3D world space dimensions
        /// </summary>
        [NonSerialized]
        public Vector3 Size;
        /// <summary>
        /// Number of texture maps.
        /// </summary>
        [NonSerialized]
        public int SplatPrototypesCount;
        /// <summary>
        /// Distance above which a group will be culled.
        /// </summary>
        [NonSerialized]
        public float MAXDrawDistSqr;
        /// <summary>
        /// Distance above which a group will be culled minus the distance between the center and the edes of the terrain.
        /// </summary>
        [NonSerialized]
        public float MAXDrawDistMinusExtentsSqr;
        /// <summary>
        /// Size of the heightmap.
        /// </summary>
        [NonSerialized]
        public int HeightmapResolution;
        /// <summary>
        /// Heightmap (Read Only).
        /// </summary>
        [NonSerialized]
        public float[,] Height;
        /// <summary>
        /// Splatmaps (Read Only).
        /// </summary>
        [NonSerialized]
        public float[,,] Splat;
        /// <summary>
        /// DetailMaps (Read Only).
        /// </summary>
        [NonSerialized]
        public float[,,] Detail;
        /// <summary>
        /// Terrain tree matrices (Read Only).
        /// </summary>
        [NonSerialized]
        public Matrix4x4[,,][] Tree;
    }
}
