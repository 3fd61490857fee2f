using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using ZenneDor.Flora;

// The engine's state (cameras, draw records, random, shader globals) and FloraGlobals are shared:
// one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameGraphics.Tests
{
    /// <summary>
    /// A scene set up as a game sets one up: a 64 x 8 x 64 terrain at Origin whose ground rises
    /// along x from 0 to 8, grass painted on detail layer 0 over its western half (x below 32) and
    /// layer 1 left empty; one GameObject holds the terrain, the cells object and the tile, a child
    /// holds the detail object, and a camera is tagged "MainCamera".
    /// </summary>
    sealed class FloraScene : IDisposable
    {
        public static readonly Vector3 Origin = new Vector3(100, 0, 200);
        public readonly TerrainData TerrainData = new TerrainData { size = new Vector3(64, 8, 64), heightmapResolution = 65 };
        public readonly GameObject TileObject = new GameObject("Tile");
        public readonly GameObject CameraObject = new GameObject("Camera") { tag = "MainCamera" };
        public readonly CoreCameraCellsObjectData Cells;
        public readonly CoreFloraTerrainTileObjectData Tile;
        public readonly CoreDetailObjectData Detail;
        public readonly CoreDetailScriptableObject Settings = ScriptableObject.CreateInstance<CoreDetailScriptableObject>();
        public readonly Material Grass = new Material(Shader.Find("Flora/Grass"));
        private bool m_pooled;

        public FloraScene(int subMeshes = 1)
        {
            Graphics.drawCalls.Clear();
            var heights = new float[65, 65];
            for (int z = 0; z < 65; z++)
                for (int x = 0; x < 65; x++)
                    heights[z, x] = x / 64f;
            TerrainData.SetHeights(0, 0, heights);
            TerrainData.detailPrototypes = new[] { new DetailPrototype(), new DetailPrototype() };
            TerrainData.SetDetailResolution(64, 8);
            var grass = new int[64, 32];
            for (int z = 0; z < 64; z++)
                for (int x = 0; x < 32; x++)
                    grass[z, x] = 8;
            TerrainData.SetDetailLayer(0, 0, 0, grass);

            TileObject.transform.position = Origin;
            var terrain = TileObject.AddComponent<Terrain>();
            terrain.terrainData = TerrainData;
            Cells = TileObject.AddComponent<CoreCameraCellsObjectData>();
            Tile = TileObject.AddComponent<CoreFloraTerrainTileObjectData>();
            Tile.UnityTerrain = terrain;
            Tile.BaselineCellDensity = CoreCommonFloraData.CellDensity.Four;

            var mesh = new Mesh { subMeshCount = subMeshes };
            for (int i = 0; i < subMeshes; i++)
                mesh.SetSubMesh(i, new SubMeshDescriptor(6 * i, 6));
            Settings.SourceDataType = CoreCommonFloraData.SourceDataType.Detail;
            Settings.SubCellDivision = 4;
            Settings.Mesh = mesh;
            Settings.Mat = new[] { Grass };
            var detailObject = new GameObject("Grass");
            detailObject.transform.parent = TileObject.transform;
            Detail = detailObject.AddComponent<CoreDetailObjectData>();
            Detail.DetailScriptableObject = Settings;

            CameraObject.AddComponent<Camera>();
            Look(new Vector3(16, 6, 8), Quaternion.Euler(20, 0, 0));
        }

        /// <summary>Places the camera; position is terrain-local.</summary>
        public void Look(Vector3 position, Quaternion rotation)
        {
            CameraObject.transform.position = position + Origin;
            CameraObject.transform.rotation = rotation;
        }

        /// <summary>The tile's part of a frame: capture, camera, frustum planes and camera cells.</summary>
        public CoreCameraCellData UpdateTile()
        {
            var terrain = Tile.UnityTerrain;
            var data = Tile.CoreFloraTerrainData;
            Tile.CaptureUnityTerrain(ref terrain, ref data);
            Tile.CoreFloraTerrainData = data;
            Tile.FindCamera();
            Tile.CalculateFrustumPlanes(Tile.cFPlanes, Tile.DetailCamera);
            var cells = Tile.CameraCellData;
            Cells.InitCells(ref cells, ref data, (int)Tile.BaselineCellDensity);
            Cells.BuildCameraCells(ref cells, ref data);
            Cells.CameraCellUpdate(Tile.DetailCamera, Tile.cFPlanes, ref cells, ref data);
            Tile.CameraCellData = cells;
            return cells;
        }

        /// <summary>One frame of the tile and the detail object, step by step, the pool made on the first; returns what was drawn.</summary>
        public List<Graphics.DrawCall> Frame(int overrideIndex = -1)
        {
            UpdateTile();
            if (!m_pooled)
            {
                Detail.TerrainTileData = Tile;
                Assert.True(m_pooled = Detail.InitPool());
            }
            Detail.UpdateLocalCameraCells();
            Detail.UpdateGPUCells(overrideIndex);
            Graphics.drawCalls.Clear();
            Detail.Draw();
            return new List<Graphics.DrawCall>(Graphics.drawCalls);
        }

        /// <summary>The instance matrices that a draw call would draw.</summary>
        public static Matrix4x4[] Instances(Graphics.DrawCall call)
        {
            var args = new uint[call.bufferWithArgs.count * call.bufferWithArgs.stride / 4];
            call.bufferWithArgs.GetData(args);
            var instances = new CoreDetailObjectData.CPUTempTRS[args[call.argsOffset / 4 + 1]];
            call.properties.GetBuffer("detailBuffer").GetData(instances);
            return Array.ConvertAll(instances, instance => instance.Obj2World);
        }

        /// <summary>Sends the tile an engine message and returns what was drawn.</summary>
        public List<Graphics.DrawCall> Send(string message)
        {
            Graphics.drawCalls.Clear();
            TileObject.SendMessage(message);
            return new List<Graphics.DrawCall>(Graphics.drawCalls);
        }

        public void Dispose()
        {
            TileObject.SendMessage("OnDisable");
            UnityEngine.Object.DestroyImmediate(CameraObject);
            Application.isPlaying = Application.isEditor = false;
            Graphics.drawCalls.Clear();
            Gizmos.wireCubes.Clear();
        }
    }
}
