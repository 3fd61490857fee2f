using UnityEngine;

namespace ZenneDor.Flora
{
    public partial class CoreFloraTerrainTileObjectData
    {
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
