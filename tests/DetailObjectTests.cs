/*
 * Runs the detail scatter end to end. Each test builds a FloraScene, adjusts its detail settings
 * and renders frames, then inspects the indirect draws recorded in Graphics.drawCalls, including
 * the instance matrices each draw carries. The checks cover where instances land and how they
 * stand, which cells are drawn, pre-pass ordering, seeding, material refresh and pool setup.
 * Static lists such as Gizmos.wireCubes are cleared before they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using ZenneDor.Flora;

namespace GameGraphics.Tests
{
    public class DetailObjectTests
    {
        private static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        [Fact]
        public void OneFrameScattersInstancesOnThePaintedGroundAndDrawsEachCell()
        {
            using var scene = new FloraScene();
            List<Graphics.DrawCall> calls = scene.Frame();

            Assert.NotEmpty(calls);
            // The five uints follow Unity's indexed indirect layout: index count per instance,
            // instance count, start index, base vertex and start instance. The first is expected
            // to be 6.
            var args = new uint[5];
            foreach (Graphics.DrawCall call in calls)
            {
                Assert.Equal((0, scene.Settings.Mesh, ShadowCastingMode.Off), (call.submeshIndex, call.mesh, call.castShadows));
                Assert.NotSame(scene.Grass, call.material);
                Assert.Equal(scene.Grass.shader, call.material.shader);
                call.bufferWithArgs.GetData(args);
                Assert.Equal(6u, args[0]);

                Matrix4x4[] instances = FloraScene.Instances(call);
                // 32 * 4 / 100 rounds up to the least grid of 2 x 2 points, all kept on painted ground.
                if (call.bounds.center.x - FloraScene.Origin.x < 28)
                    Assert.Equal(4, instances.Length);
                foreach (Matrix4x4 instance in instances)
                {
                    // Cells are 4 units wide, so every instance lies within 2 of its cell centre
                    // in x and z. Its height rises 1 for every 8 of x from the origin.
                    Assert.InRange(instance.m03 - FloraScene.Origin.x, 0, 34);
                    Assert.InRange(instance.m03, call.bounds.center.x - 2, call.bounds.center.x + 2);
                    Assert.InRange(instance.m23, call.bounds.center.z - 2, call.bounds.center.z + 2);
                    Assert.Equal((instance.m03 - FloraScene.Origin.x) / 8, instance.m13, 3);
                }
            }
            Assert.Contains(calls, call => call.bounds.center.z - FloraScene.Origin.z > 40);

            Gizmos.wireCubes.Clear();
            // DebugDraw draws one wire cube per drawn cell, in the same order as the draws.
            scene.Detail.DebugDraw();
            Assert.Equal(calls.Select(call => call.bounds.center), Gizmos.wireCubes.Select(cube => cube.center));
        }

        [Fact]
        public void LocalCellsAreKeptOnlyInTheRingBetweenInDistanceAndOutDistance()
        {
            using var scene = new FloraScene();
            scene.Settings.InDistance = 12;
            scene.Settings.OutDistance = 30;
            List<Graphics.DrawCall> calls = scene.Frame();

            // A cell's half-diagonal is 2√3 ≈ 3.46, so a centre may lie between 8.54 and 33.46
            // from the camera while the cell still touches the 12 to 30 ring.
            float radius = 2 * MathF.Sqrt(3);
            Vector3 camera = scene.CameraObject.transform.position;
            Assert.NotEmpty(calls);
            Assert.All(calls, call => Assert.InRange(Distance(call.bounds.center, camera), 12 - radius, 30 + radius));
        }

        /// <summary>
        /// Each call scatters in a fresh scene. The debug settings are applied first, so setup can
        /// still override them. The result is every instance matrix of every draw, flattened into
        /// one array.
        /// </summary>
        private static Matrix4x4[] Scatter(Action<CoreDetailScriptableObject> setup)
        {
            using var scene = new FloraScene();
            scene.Settings.DebugColor = Color.magenta;
            scene.Settings.DebugCellSize = 1;
            setup(scene.Settings);
            return scene.Frame().SelectMany(FloraScene.Instances).ToArray();
        }

        [Fact]
        public void ScatterIsReproducibleFromTheSeedAndLeavesTheCallersRandomSequence()
        {
            // The caller's value after InitState(7) must survive a scatter. The scatter has to
            // leave UnityEngine.Random's sequence as it found it.
            UnityEngine.Random.InitState(7);
            float next = UnityEngine.Random.value;
            UnityEngine.Random.InitState(7);
            Matrix4x4[] first = Scatter(settings => settings.RandomSeed = 1);
            Assert.Equal(next, UnityEngine.Random.value);

            Assert.Equal(first, Scatter(settings => settings.RandomSeed = 1));
            Assert.NotEqual(first, Scatter(settings => settings.RandomSeed = 2));
        }

        [Fact]
        public void DensityNoiseHeightAndSlopeSettingsFilterThePoints()
        {
            Matrix4x4[] all = Scatter(settings => { });
            Assert.NotEmpty(all);
            // An alpha threshold of 2, a noise mask with zero contrast, or a slope curve that is
            // zero everywhere each leaves nothing. Inverting that noise mask keeps exactly the
            // unfiltered set.
            Assert.Empty(Scatter(settings => settings.AlphaThreshold = 2));
            Assert.Empty(Scatter(settings => { settings.UseNoise = true; settings.NoiseMaskContrast = 0; }));
            Assert.Equal(all, Scatter(settings => { settings.UseNoise = true; settings.NoiseMaskContrast = 0; settings.InvertNoise = true; }));
            Assert.Empty(Scatter(settings => { settings.UseSlope = true; settings.ScaleBySlope = AnimationCurve.Linear(0, 0, 1, 0); }));

            // Full scale up to a quarter of the terrain's height, none above.
            Matrix4x4[] low = Scatter(settings =>
            {
                settings.UseHeight = true;
                settings.ScaleByHeight = new AnimationCurve(new Keyframe(0.25f, 1, 0, 0), new Keyframe(0.26f, 0, 0, 0));
            });
            Assert.NotEmpty(low);
            // 0.26 * 8 = 2.08 is the height where the curve reaches zero, taking 8 as the
            // terrain's height.
            Assert.All(low, instance => Assert.True(instance.m13 < 0.26f * 8));
        }

        [Fact]
        public void InstancesFollowTheTerrainNormalOrStandUprightWhenAlignedToUp()
        {
            // Ground rising 1 per 8 along x has the normal (-1/8, 1, 0), whose normalized x is
            // about -0.124. Matrix column 1 (m01, m11, m21) is the instance's up axis.
            var slopeNormal = new Vector3(-1f / 8, 1, 0).normalized;
            foreach (Matrix4x4 instance in Scatter(settings => { }))
                Assert.Equal(slopeNormal.x, new Vector3(instance.m01, instance.m11, instance.m21).normalized.x, 3);

            foreach (Matrix4x4 instance in Scatter(settings => { settings.UseAdvancedRotations = true; settings.AlignToUp = 1; }))
                Assert.Equal(1f, new Vector3(instance.m01, instance.m11, instance.m21).normalized.y, 4);
        }

        [Fact]
        public void TheDepthPrePassIsDrawnFirstForTheCellsWithinTheZprimeDistance()
        {
            using var scene = new FloraScene();
            var depth = Shader.Find("Flora/Depth");
            scene.Settings.Zprime = true;
            scene.Settings.ZprimeShader = depth;
            scene.Settings.ZprimeMaxDistance = 6;
            // This doubles the Zprime reach to 12. The finally block restores 1 and calls
            // ChangeCheck, so later tests see the default again.
            FloraGlobals.Settings.ObjectGlobalDistanceModifier = 2;
            List<Graphics.DrawCall> calls;
            try
            {
                calls = scene.Frame();
            }
            finally
            {
                FloraGlobals.Settings.ObjectGlobalDistanceModifier = 1;
                FloraGlobals.Settings.ChangeCheck();
            }

            // Pre-pass draws must all come before the colour draws. They must also cover the same
            // cells, in the same order, as the colour draws within 12 + 3.46 ≈ 15.46.
            List<Graphics.DrawCall> prePass = calls.TakeWhile(call => call.material.shader == depth).ToList();
            List<Graphics.DrawCall> colour = calls.Skip(prePass.Count).ToList();
            Assert.All(colour, call => Assert.Same(scene.Grass.shader, call.material.shader));
            Assert.All(prePass, call => Assert.Equal(ShadowCastingMode.Off, call.castShadows));

            // Within 6 * 2 of the camera, padded by a cell's half-diagonal.
            Vector3 camera = scene.CameraObject.transform.position;
            float reach = 6 * 2 + 2 * MathF.Sqrt(3);
            Assert.NotEmpty(prePass);
            Assert.Equal(colour.Where(call => Distance(call.bounds.center, camera) < reach).Select(call => call.bounds.center),
                prePass.Select(call => call.bounds.center));
        }

        [Fact]
        public void CellsRegeneratedAfterThePoolWrapsKeepTheLayerThatWasAskedFor()
        {
            using var scene = new FloraScene();
            scene.Settings.OutDistance = 10;
            scene.Settings.SourceDataIndex = 1;
            scene.Look(new Vector3(8, 6, 8), Quaternion.Euler(30, 45, 0));
            int first = scene.Frame(0).Count;

            foreach (float yaw in new[] { 225f, 315f, 135f })
            {
                // Each view stands 34 from (32, 32) on a diagonal and faces the centre. Yaw 225
                // turns (0, 0, -34) into about (24.04, 0, 24.04), so the camera sits near (56, 6,
                // 56) looking south-west.
                Vector3 corner = Quaternion.Euler(0, yaw, 0) * new Vector3(0, 0, -34);
                scene.Look(new Vector3(32 + corner.x, 6, 32 + corner.z), Quaternion.Euler(30, yaw, 0));
                scene.Frame(0);
            }

            scene.Look(new Vector3(8, 6, 8), Quaternion.Euler(30, 45, 0));
            Assert.True(first > 0);
            // Back at the first view, the cells rebuilt after the tour must draw the same count,
            // which means they still use source layer 1.
            Assert.Equal(first, scene.Frame(0).Count);
        }

        [Fact]
        public void RefreshMaterialsRebuildsInTheEditorsPlayModeAndSkipsAMissingMaterial()
        {
            using var scene = new FloraScene(2);
            var depth = Shader.Find("Flora/Depth");
            // Material 0 is null, so it is skipped, and every draw below uses submesh 1.
            scene.Settings.Mat = new[] { null, scene.Grass };
            scene.Settings.Zprime = true;
            scene.Settings.ZprimeShader = depth;
            scene.Settings.ZprimeMaxDistance = 1000;
            scene.Frame();

            scene.Settings.ColorA = new Color(0.25f, 0.25f, 0.25f, 1);
            // Outside the editor's play mode, RefreshMaterials leaves the materials from the first
            // frame in place, so _ColorA still reads (1, 1, 1, 0).
            scene.Detail.RefreshMaterials();
            Graphics.drawCalls.Clear();
            scene.Detail.Draw();
            Assert.All(Graphics.drawCalls, call => Assert.Equal(new Color(1, 1, 1, 0), call.material.GetColor("_ColorA")));

            // With both flags set, the refresh rebuilds the colour and depth materials. _ColorA
            // then reads 0.5 for the 0.25 set above.
            Application.isPlaying = Application.isEditor = true;
            scene.Detail.RefreshMaterials();
            Graphics.drawCalls.Clear();
            scene.Detail.Draw();
            Assert.Contains(Graphics.drawCalls, call => call.material.shader == depth);
            Assert.Contains(Graphics.drawCalls, call => call.material.shader == scene.Grass.shader);
            Assert.All(Graphics.drawCalls, call => Assert.Equal(1, call.submeshIndex));
            Assert.All(Graphics.drawCalls, call => Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), call.material.GetColor("_ColorA")));
        }

        [Fact]
        public void InitPoolRunsOncePerReleaseAndOnlyUnderACellsObject()
        {
            using var scene = new FloraScene();
            scene.Frame();
            ComputeBuffer args = Graphics.drawCalls[0].bufferWithArgs;
            // After a frame the pool already exists, so InitPool returns false. Only after
            // CleanReleaseData, which releases the args buffer, does it return true.
            Assert.False(scene.Detail.InitPool());

            scene.Detail.CleanReleaseData();
            Assert.False(args.IsValid());
            Assert.True(scene.Detail.InitPool());

            // A detail object made on its own, outside the scene's cells object, gets false even
            // with its tile and settings set.
            var orphan = new GameObject("Orphan").AddComponent<CoreDetailObjectData>();
            orphan.TerrainTileData = scene.Tile;
            orphan.DetailScriptableObject = scene.Settings;
            Assert.False(orphan.InitPool());
        }
    }
}
