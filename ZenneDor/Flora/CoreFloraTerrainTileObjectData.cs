/*
 * Holds per-tile flora state for a Unity terrain (the terrain, its flora terrain data, a detail
 * camera, cell density and draw distance) and offers helpers that other code can call. BoundsTest
 * refills a reusable six-plane frustum buffer from a camera and tests the tile's bounds against
 * it, while DistanceTest compares squared distances. GetDetailMaps copies every detail layer into
 * one 3D float array. GetTrees sorts tree instances into a square grid of cells for each
 * prototype, as world-space TRS matrices.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace ZenneDor.Flora
{
    /// <summary>
    /// Core Flora tile data. Holds all relevant data for each Core Flora tile: Unity Terrain, terrain data etc.
    /// </summary>
    [Serializable]
    public partial class CoreFloraTerrainTileObjectData : CoreCommonFloraData
    {
    
        #region Fields

        [SerializeField] protected Terrain m_unityTerrain;
        [SerializeField] protected CoreFloraTerrainData m_CoreFloraTerrainData;

        [SerializeField] protected bool m_drawDebugInfo = false;

        /// <summary>
        /// Cast to int in GetTrees, this gives the number of cells along each side of the tree
        /// grid.
        /// </summary>
        [SerializeField] protected CellDensity m_baselineCellDensity = CellDensity.Sixteen;

        [SerializeField] protected float m_maximumDrawDistance = 100f;

        [SerializeField] protected FloraTerrainType m_terrainType = FloraTerrainType.UnityTerrain;

        protected Camera m_detailCamera;

        [SerializeField] protected CoreCameraCellData m_cameraCellData;

        /// <summary>
        /// Six planes, one per frustum side, kept and reused so BoundsTest can refill them without
        /// a new allocation.
        /// </summary>
        private Plane[] m_cFPlanes = new Plane[6];

        #endregion


        #region API

        #region Calculation Methods

        /// <summary>
        /// Overwrites the given planes with the camera's current frustum, so the array must hold
        /// six entries. m_CoreFloraTerrainData must be set, because its Bounds is the box being
        /// tested.
        /// </summary>
        public bool BoundsTest(Camera cam, Plane[] planes)
        {
            GeometryUtility.CalculateFrustumPlanes(cam, planes);
            return GeometryUtility.TestPlanesAABB(planes, m_CoreFloraTerrainData.Bounds);        
        }

        #endregion

        #region Public Acessors

        public Plane[] cFPlanes { get => m_cFPlanes; set => m_cFPlanes = value; }

        public float MaximumDrawDistance { get => m_maximumDrawDistance; set => m_maximumDrawDistance = value; }

        #endregion

        #region Generation Methods

        /// <summary>
        /// Builds one array holding every detail layer, with the prototype index as the third
        /// dimension. Each integer density from GetDetailLayer is copied unchanged into a float.
        /// </summary>
        public float[,,] GetDetailMaps(TerrainData terrainData)
        {
            float[,,] detailMap = new float[terrainData.detailWidth, terrainData.detailHeight, terrainData.detailPrototypes.Length];

            for (int layer = 0; layer < terrainData.detailPrototypes.Length; layer++)
            {
                // Reads the whole detail resolution of this layer, starting at the origin.
                int[,] tempArray = terrainData.GetDetailLayer(0, 0, terrainData.detailWidth, terrainData.detailHeight, layer);
                for (int i = 0; i < terrainData.detailHeight; i++)
                {
                    for (int j = 0; j < terrainData.detailWidth; j++)
                    {
                        detailMap[j,i,layer] = tempArray[j,i];
                    }
                }
            }

            return detailMap;
        }
    
        #endregion

        #region Unity Terrain Methods

        public void CaptureUnityTerrain(ref Terrain terrain, ref CoreFloraTerrainData pwTerrainData)
        {
            StoreUnityTerrain(ref terrain, ref pwTerrainData);
        }

        #endregion

        #region Utility Methods

        public CoreFloraTerrainData CoreFloraTerrainData { get => m_CoreFloraTerrainData; set => m_CoreFloraTerrainData = value; }

        public CellDensity BaselineCellDensity { get => m_baselineCellDensity; set => m_baselineCellDensity = value; }

        public bool DrawDebugInfo { get => m_drawDebugInfo; set => m_drawDebugInfo = value; }

        /// <summary>
        /// Returns true straight away once a camera is cached, so a camera assigned through
        /// DetailCamera is kept and Camera.main is only a fallback.
        /// </summary>
        public bool FindCamera()
        {
            if (m_detailCamera != null)
            {
                return true;
            }
            // Camera.main can be null, and then false is returned.
            m_detailCamera = Camera.main;
            return m_detailCamera != null;
        }

        /// <summary>
        /// Compares squared lengths so no square root is needed, which means callers pass a squared
        /// limit: a 100 unit draw distance becomes 10000.
        /// </summary>
        public bool DistanceTest(float distSqr, Vector3 posA, Vector3 posB)
        {
            return (posA - posB).sqrMagnitude <= distSqr;
        }

        public UnityEngine.Terrain UnityTerrain { get => m_unityTerrain; set => m_unityTerrain = value; }

        public Camera DetailCamera { get => m_detailCamera; set => m_detailCamera = value; }
        public CoreCameraCellData CameraCellData { get => m_cameraCellData; set => m_cameraCellData = value; }
    
        #endregion


        #region Generation

        public UnityEngine.Matrix4x4[,,][] GetTrees(Terrain terrain)
        {
            TerrainData terrainData = terrain.terrainData;
            int size = (int)m_baselineCellDensity;
            
            // Every list is created up front so the Add calls below never meet a null entry.
            List<Matrix4x4>[,,] treeMapLists = new List<Matrix4x4>[size, size, terrainData.treePrototypes.Length];
            for (int i = 0; i < treeMapLists.GetLength(2); i++)
            {
                for (int j = 0; j < treeMapLists.GetLength(1); j++)
                {
                    for (int k = 0; k < treeMapLists.GetLength(0); k++)
                    {
                        treeMapLists[k, j, i] = new List<Matrix4x4>();
                    }
                }
            }

            foreach (TreeInstance tree in terrainData.treeInstances)
            {
                // Tree positions are normalized to 0..1 across the terrain. With 16 cells, x = 0.5
                // gives cell 8 and x = 1.0 gives 16, which the clamp pulls back to the last cell,
                // 15. The later int cast truncates the value.
                float xIndex = tree.position.x * size;
                float zIndex = tree.position.z * size;
                xIndex = Mathf.Clamp(xIndex, 0, size-1);
                zIndex = Mathf.Clamp(zIndex, 0, size-1);
                
                // Scaling by the terrain size and adding the terrain position turns the normalized
                // position into world space.
                var position = Vector3.Scale(tree.position, terrainData.size) + terrain.transform.position;
                // Tree rotation is stored in radians about the vertical axis, while Euler expects
                // degrees.
                var rotation = Quaternion.Euler(0, Mathf.Rad2Deg * tree.rotation, 0);
                // Width scale is applied to both horizontal axes.
                var scale = new Vector3(tree.widthScale, tree.heightScale, tree.widthScale);
                var transform = Matrix4x4.TRS(position, rotation, scale);
                // The prototype index picks the third dimension, so it must be less than
                // treePrototypes.Length.
                treeMapLists[(int)xIndex, (int)zIndex, tree.prototypeIndex].Add(transform);
            }
            // Each cell becomes an array, and a cell with no trees gets an empty array rather than
            // null.
            Matrix4x4[,,][] treeMaps = new Matrix4x4[size, size, terrainData.treePrototypes.Length][];
            for (int i = 0; i < treeMapLists.GetLength(2); i++)
            {
                for (int j = 0; j < treeMapLists.GetLength(1); j++)
                {
                    for (int k = 0; k < treeMapLists.GetLength(0); k++)
                    {
                        treeMaps[k, j, i] = treeMapLists[k, j, i].ToArray();
                    }
                }
            }

            return treeMaps;
        }

        #region Common Accessors        

        public FloraTerrainType TerrainType { get => m_terrainType; set => m_terrainType = value; }

        #endregion

        #endregion
        #endregion
    }
}
