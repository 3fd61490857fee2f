// Plays the host's part with the engine stand-in: builds a small scene, runs one frame of each
// job and prints what comes back.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using ZenneDor.Flora;

var characters = new List<char> { 'a' };
Console.WriteLine($"TMPro: HighlightState.op_Inequality(0) = {HighlightState.op_Inequality(0)}, op_Inequality(5) = {HighlightState.op_Inequality(5)}");
Console.WriteLine($"TMPro: TMP_Offset.get_zero = {TMP_Offset.get_zero("abc", ref characters)}, TMP_Settings.get_version = {TMP_Settings.get_version(0, '.')}");

// A 64 x 8 x 64 terrain with rolling relief and one detail layer painted over its western half.
var terrainData = new TerrainData { size = new Vector3(64, 8, 64), heightmapResolution = 65 };
var heights = new float[65, 65];
for (int z = 0; z < 65; z++)
    for (int x = 0; x < 65; x++)
        heights[z, x] = 0.5f + 0.5f * MathF.Sin(x * 0.1f) * MathF.Cos(z * 0.1f);
terrainData.SetHeights(0, 0, heights);
terrainData.detailPrototypes = new[] { new DetailPrototype() };
terrainData.SetDetailResolution(64, 8);
var grass = new int[64, 64];
for (int z = 0; z < 64; z++)
    for (int x = 0; x < 32; x++)
        grass[z, x] = 8;
terrainData.SetDetailLayer(0, 0, 0, grass);

var tileObject = new GameObject("Flora tile");
var terrain = tileObject.AddComponent<Terrain>();
terrain.terrainData = terrainData;
var cells = tileObject.AddComponent<CoreCameraCellsObjectData>();
var tile = tileObject.AddComponent<CoreFloraTerrainTileObjectData>();
tile.UnityTerrain = terrain;
tile.BaselineCellDensity = CoreCommonFloraData.CellDensity.Four;

var mesh = new Mesh();
mesh.SetSubMesh(0, new SubMeshDescriptor(0, 6));
var settings = ScriptableObject.CreateInstance<CoreDetailScriptableObject>();
settings.SourceDataType = CoreCommonFloraData.SourceDataType.Detail;
settings.SubCellDivision = 4;
settings.Mesh = mesh;
settings.Mat = new[] { new Material(Shader.Find("Flora/Grass")) };
var detailObject = new GameObject("Grass");
detailObject.transform.parent = tileObject.transform;
var detail = detailObject.AddComponent<CoreDetailObjectData>();
detail.TerrainTileData = tile;
detail.DetailScriptableObject = settings;

var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
cameraObject.AddComponent<Camera>();
cameraObject.transform.position = new Vector3(16, 10, -8);
cameraObject.transform.rotation = Quaternion.Euler(20, 0, 0);

// One frame, as the game runs it.
var unityTerrain = tile.UnityTerrain;
var terrainCopy = tile.CoreFloraTerrainData;
tile.CaptureUnityTerrain(ref unityTerrain, ref terrainCopy);
tile.CoreFloraTerrainData = terrainCopy;
Console.WriteLine($"Flora: terrain captured, camera found = {tile.FindCamera()}");
tile.CalculateFrustumPlanes(tile.cFPlanes, tile.DetailCamera);
var cellData = tile.CameraCellData;
cells.InitCells(ref cellData, ref terrainCopy, (int)tile.BaselineCellDensity);
cells.BuildCameraCells(ref cellData, ref terrainCopy);
cells.CameraCellUpdate(tile.DetailCamera, tile.cFPlanes, ref cellData, ref terrainCopy);
tile.CameraCellData = cellData;
Console.WriteLine($"Flora: pool ready = {detail.InitPool()}");
detail.UpdateLocalCameraCells();
detail.UpdateGPUCells(-1);
detail.Draw();

var indirectArgs = new uint[5];
long instances = 0;
foreach (Graphics.DrawCall call in Graphics.drawCalls)
{
    call.bufferWithArgs.GetData(indirectArgs);
    instances += indirectArgs[call.argsOffset / 4 + 1];
}
Console.WriteLine($"Flora: {cellData.ActiveCellsDataCounter + 1} of {cellData.Count * cellData.Count} camera cells active, {instances} instances generated, {Graphics.drawCalls.Count} draw calls recorded");

// A global setting changes, and the listeners hear of it.
FloraGlobals.onRefreshDetailTerrainTile += () => Console.WriteLine("Flora: refresh of the terrain tiles ran");
FloraGlobals.onRefreshDetailObject += () => Console.WriteLine("Flora: refresh of the detail objects ran");
FloraGlobals.Settings.ObjectGlobalDensityModifier = 0.5f;
FloraGlobals.Settings.ChangeCheck();
Console.WriteLine($"Flora: _PW_DetailGlobals = {Shader.GetGlobalVector("_PW_DetailGlobals")}");
