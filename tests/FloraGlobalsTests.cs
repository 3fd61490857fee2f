/*
 * Checks how the global flora settings turn recorded changes into refresh events and into the
 * _PW_DetailGlobals shader vector. The constructor first runs ChangeCheck, so flags left by other
 * tests don't count, and then hooks two counters to the static tile and object refresh events.
 * xUnit calls Dispose after each fact, which unhooks them. Tests that change settings restore them
 * in finally, since the settings are shared and static.
 */
using System;
using UnityEngine;
using Xunit;
using ZenneDor.Flora;

namespace GameGraphics.Tests
{
    public class FloraGlobalsTests : IDisposable
    {
        private int m_tileRefreshes, m_objectRefreshes;

        public FloraGlobalsTests()
        {
            FloraGlobals.Settings.ChangeCheck();
            FloraGlobals.onRefreshDetailTerrainTile += OnTileRefresh;
            FloraGlobals.onRefreshDetailObject += OnObjectRefresh;
        }

        private void OnTileRefresh() => m_tileRefreshes++;
        private void OnObjectRefresh() => m_objectRefreshes++;

        public void Dispose()
        {
            FloraGlobals.onRefreshDetailTerrainTile -= OnTileRefresh;
            FloraGlobals.onRefreshDetailObject -= OnObjectRefresh;
        }

        [Fact]
        public void ChangingASettingRefreshesThroughTheStartingSettingsAndThenThroughTheAssignedOnes()
        {
            FloraGlobalData starting = FloraGlobals.Settings;
            try
            {
                // A tile distance change raises one tile refresh and one object refresh, and it
                // writes 3 to the vector's x.
                starting.TerrainTileGlobalDistanceModifier = 3;
                starting.ChangeCheck();
                Assert.Equal((1, 1), (m_tileRefreshes, m_objectRefreshes));
                Assert.Equal(3f, Shader.GetGlobalVector("_PW_DetailGlobals").x);

                var assigned = new FloraGlobalData(starting);
                // Once a copy is assigned, changes to the old instance raise nothing. A density
                // change on the assigned one raises only an object refresh and lands in z.
                FloraGlobals.Settings = assigned;
                starting.ObjectGlobalDensityModifier = 2;
                starting.ChangeCheck();
                Assert.Equal((1, 1), (m_tileRefreshes, m_objectRefreshes));

                assigned.ObjectGlobalDensityModifier = 2;
                assigned.ChangeCheck();
                Assert.Equal((1, 2), (m_tileRefreshes, m_objectRefreshes));
                Assert.Equal(2f, Shader.GetGlobalVector("_PW_DetailGlobals").z);
            }
            finally
            {
                FloraGlobals.Settings = starting;
                starting.TerrainTileGlobalDistanceModifier = 1;
                starting.ObjectGlobalDensityModifier = 1;
                starting.ChangeCheck();
            }
        }

        [Fact]
        public void OnlyTheMostFarReachingRefreshRunsAndRefreshRaisesTheTileRefreshAlone()
        {
            var untouched = new Vector4(9, 9, 9, 9);
            Shader.SetGlobalVector("_PW_DetailGlobals", untouched);
            // No flags means no events, and the shader vector is left untouched.
            FloraGlobals.ChangeCheck(0);
            Assert.Equal((0, 0), (m_tileRefreshes, m_objectRefreshes));
            Assert.Equal(untouched, Shader.GetGlobalVector("_PW_DetailGlobals"));

            FloraGlobals.ChangeCheck(FloraGlobalChangedFlags.ObjectGlobalDistanceModifier);
            Assert.Equal((0, 1), (m_tileRefreshes, m_objectRefreshes));
            Assert.NotEqual(untouched, Shader.GetGlobalVector("_PW_DetailGlobals"));

            // A tile-level flag together with an object flag still gives one of each, going from
            // (0, 1) to (1, 2). Refresh then raises the tile event alone.
            FloraGlobals.ChangeCheck(FloraGlobalChangedFlags.CameraCellGlobalSubdivisionModifier |
                                     FloraGlobalChangedFlags.ObjectGlobalDensityModifier);
            Assert.Equal((1, 2), (m_tileRefreshes, m_objectRefreshes));

            FloraGlobals.Refresh();
            Assert.Equal((2, 2), (m_tileRefreshes, m_objectRefreshes));
        }

        [Fact]
        public void SettersRecordOnlyRealChangesAndChangeCheckClearsThem()
        {
            // Writing back the current value records nothing.
            FloraGlobals.Settings.CameraCellGlobalSubdivisionModifier = FloraGlobals.Settings.CameraCellGlobalSubdivisionModifier;
            FloraGlobals.Settings.ObjectGlobalDistanceModifier = FloraGlobals.Settings.ObjectGlobalDistanceModifier;
            FloraGlobals.Settings.ChangeCheck();
            Assert.Equal((0, 0), (m_tileRefreshes, m_objectRefreshes));

            // Going to 2 and then to 0 still counts as one change. The second ChangeCheck raises
            // nothing, because the first cleared the flags.
            FloraGlobals.Settings.CameraCellGlobalSubdivisionModifier = 2;
            FloraGlobals.Settings.CameraCellGlobalSubdivisionModifier = 0;
            FloraGlobals.Settings.ChangeCheck();
            FloraGlobals.Settings.ChangeCheck();
            Assert.Equal((1, 1), (m_tileRefreshes, m_objectRefreshes));
        }
    }
}
