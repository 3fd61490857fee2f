using System;
using UnityEngine;

namespace ZenneDor.Flora
{
    public partial class CoreFloraTerrainTileObjectData
    {
        /// <summary>
        /// The detail objects below this tile, found on the first Update after enabling or after a
        /// tile refresh. Null until then, which tells Update to capture the terrain and lay the
        /// cells again.
        /// </summary>
        [NonSerialized] private CoreDetailObjectData[] m_detailObjects;

        private void OnEnable()
        {
            FloraGlobals.onRefreshDetailTerrainTile += ReleaseDetailObjects;
            FloraGlobals.onRefreshDetailObject += RefreshDetailObjects;
        }

        private void OnDisable()
        {
            FloraGlobals.onRefreshDetailTerrainTile -= ReleaseDetailObjects;
            FloraGlobals.onRefreshDetailObject -= RefreshDetailObjects;
            ReleaseDetailObjects();
        }

        private void Update()
        {
            var cameraCells = GetComponent<CoreCameraCellsObjectData>();
            if (m_detailObjects == null)
            {
                if (m_terrainType == FloraTerrainType.UnityTerrain)
                    CaptureUnityTerrain(ref m_unityTerrain, ref m_CoreFloraTerrainData);
                cameraCells.InitCells(ref m_cameraCellData, ref m_CoreFloraTerrainData, (int)m_baselineCellDensity);
                cameraCells.BuildCameraCells(ref m_cameraCellData, ref m_CoreFloraTerrainData);
                m_detailObjects = GetComponentsInChildren<CoreDetailObjectData>();
                foreach (CoreDetailObjectData detailObject in m_detailObjects)
                {
                    detailObject.TerrainTileData = this;
                    detailObject.SetInitSuccessful(detailObject.InitPool());
                }
            }

            if (!FindCamera())
                return;
            CalculateFrustumPlanes(m_cFPlanes, m_detailCamera);
            cameraCells.CameraCellUpdate(m_detailCamera, m_cFPlanes, ref m_cameraCellData, ref m_CoreFloraTerrainData);
            foreach (CoreDetailObjectData detailObject in m_detailObjects)
            {
                if (!detailObject.m_initSuccessful)
                    continue;
                detailObject.UpdateLocalCameraCells();
                detailObject.UpdateGPUCells(-1);
                if (!detailObject.DetailScriptableObject.DisableDraw)
                    detailObject.Draw();
            }
        }

        private void OnDrawGizmos()
        {
            if (!m_drawDebugInfo || m_detailObjects == null)
                return;
            GetComponent<CoreCameraCellsObjectData>().DrawDebug(ref m_cameraCellData, ref m_CoreFloraTerrainData);
            foreach (CoreDetailObjectData detailObject in m_detailObjects)
                detailObject.DebugDraw();
        }

        /// <summary>The density and distance modifiers are read when a pool is made, so each pool is made again.</summary>
        private void RefreshDetailObjects()
        {
            if (m_detailObjects == null)
                return;
            foreach (CoreDetailObjectData detailObject in m_detailObjects)
            {
                detailObject.CleanReleaseData();
                detailObject.SetInitSuccessful(detailObject.InitPool());
            }
        }

        private void ReleaseDetailObjects()
        {
            if (m_detailObjects == null)
                return;
            foreach (CoreDetailObjectData detailObject in m_detailObjects)
                detailObject.CleanReleaseData();
            m_detailObjects = null;
        }

        /// <summary>
        /// Copies the Unity terrain into the internal terrain struct: position, size, world bounds,
        /// the normalized heightmap [z, x], the splat maps [z, x, layer], the detail maps and the
        /// squared maximum draw distance of this tile.
        /// </summary>
        protected void StoreUnityTerrain(ref Terrain terrain, ref CoreFloraTerrainData pwTerrainData)
        {
            TerrainData terrainData = terrain.terrainData;
            pwTerrainData.Position = terrain.transform.position;
            pwTerrainData.Size = terrainData.size;
            pwTerrainData.Bounds = new Bounds(pwTerrainData.Position + pwTerrainData.Size * 0.5f, pwTerrainData.Size);
            pwTerrainData.HeightmapResolution = terrainData.heightmapResolution;
            pwTerrainData.Height = terrainData.GetHeights(0, 0, terrainData.heightmapResolution, terrainData.heightmapResolution);
            pwTerrainData.Splat = terrainData.GetAlphamaps(0, 0, terrainData.alphamapWidth, terrainData.alphamapHeight);
            pwTerrainData.Detail = GetDetailMaps(terrainData);
            pwTerrainData.MAXDrawDistSqr = m_maximumDrawDistance * m_maximumDrawDistance;
            pwTerrainData.IsReady = true;
        }
    }
}
