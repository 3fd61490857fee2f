// Stand-in for the Unity engine, the host of this code: it is not the engine. A terrain holds
// plain data: a square normalized heightmap, splat maps, detail layers and trees, read and
// written as the engine does, with maps indexed [z, x] (and [z, x, layer]).
using System;

namespace UnityEngine
{
    public class Terrain : Component
    {
        public TerrainData terrainData { get; set; }
    }

    public class DetailPrototype
    {
    }

    public class TreePrototype
    {
    }

    public struct TreeInstance
    {
        /// <summary>Normalized to 0..1 across the terrain.</summary>
        public Vector3 position;
        public float widthScale;
        public float heightScale;
        /// <summary>Radians around Y.</summary>
        public float rotation;
        public int prototypeIndex;
    }

    public class TerrainData : Object
    {
        private float[,] m_heights = new float[33, 33];
        private float[,,] m_alphamaps = new float[16, 16, 0];
        private int[][,] m_detailLayers = new int[0][,];
        private DetailPrototype[] m_detailPrototypes = new DetailPrototype[0];
        private int m_detailResolution = 16;

        public Vector3 size { get; set; } = new Vector3(1000, 600, 1000);

        public int heightmapResolution
        {
            get => m_heights.GetLength(0);
            // The stub takes any value as it is and allocates zeroed heights. Unity adjusts the
            // heightmap resolution to a power of two plus one within a fixed range.
            set => m_heights = new float[value, value];
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            var heights = new float[height, width];
            for (int z = 0; z < height; z++)
                for (int x = 0; x < width; x++)
                    heights[z, x] = m_heights[yBase + z, xBase + x];
            return heights;
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            for (int z = 0; z < heights.GetLength(0); z++)
                for (int x = 0; x < heights.GetLength(1); x++)
                    m_heights[yBase + z, xBase + x] = heights[z, x];
        }

        public int alphamapWidth => m_alphamaps.GetLength(1);
        public int alphamapHeight => m_alphamaps.GetLength(0);
        public int alphamapLayers => m_alphamaps.GetLength(2);

        /// <summary>Square splat maps; setting clears them.</summary>
        public int alphamapResolution
        {
            get => alphamapWidth;
            set => m_alphamaps = new float[value, value, alphamapLayers];
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            var maps = new float[height, width, alphamapLayers];
            for (int i = 0; i < height; i++)
                for (int j = 0; j < width; j++)
                    for (int layer = 0; layer < alphamapLayers; layer++)
                        maps[i, j, layer] = m_alphamaps[y + i, x + j, layer];
            return maps;
        }

        /// <summary>The layer count follows the maps given; a change of count clears the others.</summary>
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            // In this stub the maps given set the layer count. Unity takes the count from the
            // terrain's layers and rejects maps with another count.
            if (map.GetLength(2) != alphamapLayers)
                m_alphamaps = new float[alphamapHeight, alphamapWidth, map.GetLength(2)];
            for (int i = 0; i < map.GetLength(0); i++)
                for (int j = 0; j < map.GetLength(1); j++)
                    for (int layer = 0; layer < map.GetLength(2); layer++)
                        m_alphamaps[y + i, x + j, layer] = map[i, j, layer];
        }

        public int detailWidth => m_detailResolution;
        public int detailHeight => m_detailResolution;

        /// <summary>One empty layer per prototype.</summary>
        public DetailPrototype[] detailPrototypes
        {
            get => m_detailPrototypes;
            set
            {
                m_detailPrototypes = value;
                SetDetailResolution(m_detailResolution, 8);
            }
        }

        /// <summary>Square detail layers; setting clears them.</summary>
        public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
        {
            // resolutionPerPatch is ignored here. Unity uses it to group detail cells into
            // patches.
            m_detailResolution = detailResolution;
            m_detailLayers = new int[m_detailPrototypes.Length][,];
            for (int layer = 0; layer < m_detailLayers.Length; layer++)
                m_detailLayers[layer] = new int[detailResolution, detailResolution];
        }

        public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
        {
            var details = new int[height, width];
            for (int z = 0; z < height; z++)
                for (int x = 0; x < width; x++)
                    details[z, x] = m_detailLayers[layer][yBase + z, xBase + x];
            return details;
        }

        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
        {
            for (int z = 0; z < details.GetLength(0); z++)
                for (int x = 0; x < details.GetLength(1); x++)
                    m_detailLayers[layer][yBase + z, xBase + x] = details[z, x];
        }

        public TreePrototype[] treePrototypes { get; set; } = new TreePrototype[0];
        public TreeInstance[] treeInstances { get; set; } = new TreeInstance[0];
    }
}
