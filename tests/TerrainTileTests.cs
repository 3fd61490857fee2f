/*
 * Drives the flora terrain tile through FloraScene: terrain capture, tree binning into cells,
 * culling by view and by squared distance, and whole frames run by engine messages, with gizmos,
 * disabling, density changes and refresh. Each test builds a fresh scene under using, so Dispose
 * sends OnDisable and clears the shared draw and gizmo records.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenneDor.Flora;

namespace GameGraphics.Tests
{
    public class TerrainTileTests
    {
        [Fact]
        public void CaptureUnityTerrainCopiesTheTerrainIntoTheTileData()
        {
            using var scene = new FloraScene();
            var splat = new float[16, 16, 2];
            splat[1, 2, 1] = 1;
            scene.TerrainData.alphamapResolution = 16;
            scene.TerrainData.SetAlphamaps(0, 0, splat);
            scene.Tile.MaximumDrawDistance = 30;

            var terrain = scene.Tile.UnityTerrain;
            var data = new CoreFloraTerrainData();
            scene.Tile.CaptureUnityTerrain(ref terrain, ref data);

            Assert.True(data.IsReady);
            Assert.Equal(FloraScene.Origin, data.Position);
            Assert.Equal(new Vector3(64, 8, 64), data.Size);
            // Bounds are centred at Origin plus half the size, (132, 4, 232), and span the whole
            // size.
            Assert.Equal(FloraScene.Origin + new Vector3(32, 4, 32), data.Bounds.center);
            Assert.Equal(data.Size, data.Bounds.size);
            Assert.Equal(65, data.HeightmapResolution);
            // The scene's heights rise with x only, so row z 0 at column x 64 is 1 and row 64 at
            // column 0 is 0.
            Assert.Equal((1f, 0f), (data.Height[0, 64], data.Height[64, 0]));
            // Only [1, 2, 1] was set, so a 0 at [2, 1, 1] shows the first two axes are not
            // swapped.
            Assert.Equal((1f, 0f), (data.Splat[1, 2, 1], data.Splat[2, 1, 1]));
            // Grass covers x below 32 on layer 0, so x 10 holds 8, x 40 holds 0, and layer 1 is
            // empty.
            Assert.Equal((8f, 0f, 0f), (data.Detail[5, 10, 0], data.Detail[5, 40, 0], data.Detail[5, 10, 1]));
            // 30 squared is 900.
            Assert.Equal(900f, data.MAXDrawDistSqr);
        }

        [Fact]
        public void GetTreesPutsEachTreeInTheCellOfItsPositionAsAWorldMatrix()
        {
            using var scene = new FloraScene();
            scene.Tile.BaselineCellDensity = CoreCommonFloraData.CellDensity.Sixteen;
            scene.TerrainData.treePrototypes = new[] { new TreePrototype(), new TreePrototype() };
            scene.TerrainData.treeInstances = new[]
            {
                new TreeInstance { position = new Vector3(0.5f, 0.5f, 0.25f), rotation = Mathf.PI / 2, widthScale = 2, heightScale = 3, prototypeIndex = 1 },
                new TreeInstance { position = new Vector3(1, 0, 1), widthScale = 1, heightScale = 1 }
            };

            Matrix4x4[,,][] trees = scene.Tile.GetTrees(scene.Tile.UnityTerrain);

            // Sixteen density gives 16 by 16 cells, 4 units each on a 64-unit side; the last axis
            // is one per prototype.
            Assert.Equal((16, 16, 2), (trees.GetLength(0), trees.GetLength(1), trees.GetLength(2)));
            // Normalized (0.5, 0.5, 0.25) is local x 32, z 16, which falls in cell [8, 4];
            // prototype 1 selects the last index. In world space that is (132, 4, 216).
            Matrix4x4 tree = Assert.Single(trees[8, 4, 1]);
            Assert.Equal((132f, 4f, 216f), (tree.m03, tree.m13, tree.m23));
            // A quarter turn takes the forward axis (scaled by the width) to +X.
            Assert.Equal(2f, tree.m02, 4);
            Assert.Equal(0f, tree.m22, 4);
            // The y axis carries heightScale 3.
            Assert.Equal(3f, tree.m11, 4);
            // The far corner (1, 0, 1) sits at local 64 yet still lands in the last cell [15, 15].
            Assert.Single(trees[15, 15, 0]);
            Assert.Empty(trees[8, 4, 0]);
        }

        [Fact]
        public void BoundsTestAndDistanceTestCullTheTileByViewAndBySquaredDistance()
        {
            using var scene = new FloraScene();
            scene.UpdateTile();
            var planes = new Plane[6];
            Assert.True(scene.Tile.BoundsTest(scene.Tile.DetailCamera, planes));
            Assert.NotEqual(default, planes[0].normal);

            // From z -10 turned 180 degrees, the camera faces away from the tile, so the bounds
            // test fails.
            scene.Look(new Vector3(32, 4, -10), Quaternion.Euler(0, 180, 0));
            Assert.False(scene.Tile.BoundsTest(scene.Tile.DetailCamera, planes));

            // The distance from zero to (3, 4, 0) is 5, squared 25: a limit of exactly 25 passes
            // and 24.9 fails.
            Assert.True(scene.Tile.DistanceTest(25, Vector3.zero, new Vector3(3, 4, 0)));
            Assert.False(scene.Tile.DistanceTest(24.9f, Vector3.zero, new Vector3(3, 4, 0)));
        }

        private static int InstanceCount(List<Graphics.DrawCall> calls) => calls.Sum(call => FloraScene.Instances(call).Length);

        [Fact]
        public void TheTilesMessagesRunAFrameDrawItsGizmosAndReleaseItsPools()
        {
            using var scene = new FloraScene();
            scene.TileObject.SendMessage("OnEnable");
            scene.CameraObject.tag = "Untagged";
            // With no camera tagged MainCamera, Update draws nothing.
            Assert.Empty(scene.Send("Update"));

            scene.CameraObject.tag = "MainCamera";
            List<Graphics.DrawCall> calls = scene.Send("Update");
            Assert.Same(scene.Tile, scene.Detail.TerrainTileData);
            Assert.Equal(4, scene.Tile.CameraCellData.Count);
            Assert.InRange(scene.Tile.CameraCellData.ActiveCellsDataCounter, 0, 15);
            Assert.NotEmpty(calls);
            Assert.All(calls, call => Assert.NotEmpty(FloraScene.Instances(call)));

            scene.Send("OnDrawGizmos");
            Assert.Empty(Gizmos.wireCubes);
            scene.Tile.DrawDebugInfo = true;
            scene.Send("OnDrawGizmos");
            // Debug gizmos add 16 cubes plus one for each draw call of the earlier frame.
            Assert.Equal(16 + calls.Count, Gizmos.wireCubes.Count);

            scene.Settings.DisableDraw = true;
            Assert.Empty(scene.Send("Update"));

            scene.Send("OnDisable");
            // OnDisable releases the argument buffers of every earlier draw call.
            Assert.All(calls, call => Assert.False(call.bufferWithArgs.IsValid()));
        }

        [Fact]
        public void ADensityChangeScattersAgainAndATileRefreshCapturesTheTerrainAgain()
        {
            using var scene = new FloraScene();
            scene.TileObject.SendMessage("OnEnable");
            int before = InstanceCount(scene.Send("Update"));
            try
            {
                // FloraGlobals is shared across tests, so the finally block restores the modifier
                // to 1 even if the assertion fails.
                FloraGlobals.Settings.ObjectGlobalDensityModifier = 4;
                FloraGlobals.Settings.ChangeCheck();
                Assert.True(InstanceCount(scene.Send("Update")) > before);
            }
            finally
            {
                FloraGlobals.Settings.ObjectGlobalDensityModifier = 1;
                FloraGlobals.Settings.ChangeCheck();
            }

            // The draw distance is held in captured terrain data, so drawing continues until
            // Refresh captures the terrain again; after that, no cell is active and the counter
            // reads -1.
            scene.Tile.MaximumDrawDistance = 1;
            Assert.NotEmpty(scene.Send("Update"));
            FloraGlobals.Refresh();
            Assert.Empty(scene.Send("Update"));
            Assert.Equal(-1, scene.Tile.CameraCellData.ActiveCellsDataCounter);
        }
    }
}
