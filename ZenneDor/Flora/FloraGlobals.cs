/*
 * Static hub that owns the current FloraGlobalData, listens for its change reports, and turns the
 * reported flag mask into refresh events and a shader global update. Assigning Settings moves the
 * ChangeCheck subscription from the old instance to the new one. Consumers attach to
 * onRefreshDetailTerrainTile and onRefreshDetailObject. SetShaderGlobals packs the four settings
 * into a single global vector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenneDor.Flora
{
    public static class FloraGlobals
    {
        private static List<CoreCommonFloraData> m_detailData = new List<CoreCommonFloraData>();
        public static Action onRefreshDetailTerrainTile;
        public static Action onRefreshDetailObject;

        private static FloraGlobalData m_floraSettings = new FloraGlobalData();

        static FloraGlobals()
        {
            // Subscribes the default instance, so its changes are handled before any Settings
            // assignment.
            m_floraSettings.onChangeCheck += ChangeCheck;
        }

        public static FloraGlobalData Settings
        {
            get => m_floraSettings;
            set
            {
                // The subscription is rewired only when a different instance is supplied. The
                // replaced instance keeps its values but no longer drives refreshes.
                if (!ReferenceEquals(m_floraSettings, value))
                {
                    m_floraSettings.onChangeCheck -= ChangeCheck;
                    value.onChangeCheck += ChangeCheck;
                }

                m_floraSettings = value;
            }
        }

        public static List<CoreCommonFloraData> DetailData => m_detailData;

        public static void SetShaderGlobals()
        {
            // Layout is x = terrain tile distance, y = subdivision converted to float, z =
            // density, w = object distance.
            var changeableValues1 = new Vector4(Settings.TerrainTileGlobalDistanceModifier,
                Settings.CameraCellGlobalSubdivisionModifier,
                Settings.ObjectGlobalDensityModifier, Settings.ObjectGlobalDistanceModifier);
            Shader.SetGlobalVector("_PW_DetailGlobals", changeableValues1);
        }

        public static void RefreshDetailObject()
        {
            onRefreshDetailObject?.Invoke();
        }

        public static void RefreshDetailTerrainTile()
        {
            onRefreshDetailTerrainTile?.Invoke();
        }

        public static void ChangeCheck(FloraGlobalChangedFlags changedFlags)
        {
            // A camera cell change refreshes both tiles and objects. A density-only or
            // distance-only mask refreshes objects. Both cases update the shader vector, and a
            // zero mask does nothing.
            if (changedFlags.HasFlag(FloraGlobalChangedFlags.CameraCellDistanceModifier) ||
                changedFlags.HasFlag(FloraGlobalChangedFlags.CameraCellGlobalSubdivisionModifier))
            {
                RefreshDetailTerrainTile();
                RefreshDetailObject();
                SetShaderGlobals();
            }
            else if (changedFlags.HasFlag(FloraGlobalChangedFlags.ObjectGlobalDensityModifier) ||
                     changedFlags.HasFlag(FloraGlobalChangedFlags.ObjectGlobalDistanceModifier))
            {
                RefreshDetailObject();
                SetShaderGlobals();
            }
            else if (changedFlags.HasFlag(FloraGlobalChangedFlags.ObjectGlobalDistanceModifier))
            {
                SetShaderGlobals();
            }
        }

        public static void Refresh()
        {
            // Only the terrain tile event is raised here. Object listeners and shader globals are
            // not touched.
            RefreshDetailTerrainTile();
        }
    }
}
