/*
 * Checks the camera cell grid laid over a flora terrain. The constructor builds a 64 x 8 x 64
 * terrain with a step in height and splits it into 4 x 4 cells. It must call InitCells before
 * BuildCameraCells. Each test then reads the grid, runs CameraCellUpdate from a placed camera, or
 * draws the debug boxes. xUnit builds a new instance for every fact, so each test starts from
 * freshly built cells.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenneDor.Flora;

namespace GameGraphics.Tests
{
    public class CameraCellsTests
    {
        private static readonly Vector3 s_position = new Vector3(100, 0, 200);
        private readonly CoreCameraCellsObjectData m_cellsObject = new GameObject("Cells").AddComponent<CoreCameraCellsObjectData>();
        private readonly Camera m_camera = new GameObject("Camera").AddComponent<Camera>();
        private CoreCameraCellData m_cells;
        private CoreFloraTerrainData m_terrain;

        /// <summary>A 64 x 8 x 64 terrain, low on its southern half (z below 32) and high on its northern, in 4 x 4 cells.</summary>
        public CameraCellsTests()
        {
            // The heightmap has 65 samples per side, one more than the 64-unit size. Rows 32 and
            // up hold 1, which the size's y of 8 scales to a height of 8.
            var heights = new float[65, 65];
            for (int z = 32; z < 65; z++)
                for (int x = 0; x < 65; x++)
                    heights[z, x] = 1;
            m_terrain = new CoreFloraTerrainData
            {
                Position = s_position, Size = new Vector3(64, 8, 64), HeightmapResolution = 65, Height = heights, MAXDrawDistSqr = 70 * 70
            };
            // With 4 cells per side, each cell is 64 / 4 = 16 units.
            m_cellsObject.InitCells(ref m_cells, ref m_terrain, 4);
            m_cellsObject.BuildCameraCells(ref m_cells, ref m_terrain);
        }

        [Fact]
        public void CellsLieOnAGridOverTheTerrainAtItsHeight()
        {
            Assert.Equal((4, 16f), (m_cells.Count, m_cells.Size));
            // The radius is a cell's half-diagonal: sqrt(3 * 8 * 8) = 8√3 for a 16-unit cube.
            Assert.Equal(8 * MathF.Sqrt(3), m_cells.Radius, 4);
            // Centres are local to the terrain and raised to its height. Column 3, row 0 gives (3
            // * 16 + 8, 0, 8) on the low half, while row 2 at z = 40 sits on the high half at 8.
            // The bounds add the terrain's position.
            Assert.Equal(new Vector3(56, 0, 8), m_cells.CellCentres[3, 0]);
            Assert.Equal(new Vector3(8, 8, 40), m_cells.CellCentres[0, 2]);
            Assert.Equal(new Vector3(56, 8, 56) + s_position, m_cells.CellBounds[15].center);
            Assert.Equal(new Vector3(16, 16, 16), m_cells.CellBounds[15].size);
        }

        [Fact]
        public void CameraCellUpdateKeepsTheCellsWithinTheDrawDistanceAndInsideTheFrustum()
        {
            // From 40 south of the terrain looking north, rows 0 and 1 lie within 70.
            var planes = new Plane[6];
            m_camera.transform.position = s_position + new Vector3(32, 5, -40);
            GeometryUtility.CalculateFrustumPlanes(m_camera, planes);
            m_cellsObject.CameraCellUpdate(m_camera, planes, ref m_cells, ref m_terrain);

            // The counter holds the last filled slot, not a count: eight active cells give 7, and
            // none give -1.
            Assert.Equal(7, m_cells.ActiveCellsDataCounter);
            Assert.Equal(Enumerable.Range(0, 8), m_cells.ActiveCellsData.Take(8).Select(cell => cell.Index));
            // Cell 0's centre (8, 0, 8) seen from (32, 5, -40) gives 24² + 5² + 48² = 2905, inside
            // 70² = 4900. Row 2 at z = 40 is already 80 away in z, so it drops out.
            Assert.Equal(24 * 24 + 5 * 5 + 48 * 48, m_cells.ActiveCellsData[0].DistSqr, 2);
            Assert.Equal(Enumerable.Range(0, 16).Select(i => i < 8), Enumerable.Range(0, 16).Select(i => m_cells.ActiveCellsBool[i]));

            // Looking south, every cell is behind the camera.
            m_camera.transform.rotation = Quaternion.Euler(0, 180, 0);
            GeometryUtility.CalculateFrustumPlanes(m_camera, planes);
            m_cellsObject.CameraCellUpdate(m_camera, planes, ref m_cells, ref m_terrain);
            Assert.Equal(-1, m_cells.ActiveCellsDataCounter);
            Assert.All(Enumerable.Range(0, 16), i => Assert.False(m_cells.ActiveCellsBool[i]));
        }

        [Fact]
        public void DrawDebugDrawsEveryCellsBoxAndMarksTheActiveOnes()
        {
            // Gizmos.wireCubes is a static list, so it is emptied before and after. Cells are
            // numbered row by row, four to a row, so index 5 is column 1 of row 1, centred at (24,
            // 0, 24).
            Gizmos.wireCubes.Clear();
            m_cells.ActiveCellsBool[5] = true;
            m_cellsObject.DrawDebug(ref m_cells, ref m_terrain);

            Assert.Equal(16, Gizmos.wireCubes.Count);
            Gizmos.WireCube active = Assert.Single(Gizmos.wireCubes, cube => cube.color.Equals(Color.magenta));
            Assert.Equal(new Vector3(24, 0, 24) + s_position, active.center);
            Assert.Equal(new Vector3(16, 16, 16), active.size);
            Gizmos.wireCubes.Clear();
        }
    }
}
