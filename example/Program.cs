// Plays the host's part with the engine stand-in: builds a small scene, sends the engine's
// messages and prints what comes back.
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
tileObject.AddComponent<CoreCameraCellsObjectData>();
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
detailObject.AddComponent<CoreDetailObjectData>().DetailScriptableObject = settings;

var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
cameraObject.AddComponent<Camera>();
cameraObject.transform.position = new Vector3(16, 10, -8);
cameraObject.transform.rotation = Quaternion.Euler(20, 0, 0);

// The engine enables the tile and runs one frame.
tileObject.SendMessage("OnEnable");
tileObject.SendMessage("Update");
Console.WriteLine($"Flora: {tile.CameraCellData.ActiveCellsDataCounter + 1} of {tile.CameraCellData.Count * tile.CameraCellData.Count} camera cells active, {Instances()} instances generated, {Graphics.drawCalls.Count} draw calls recorded");

// The editor draws the gizmos.
tile.DrawDebugInfo = true;
tileObject.SendMessage("OnDrawGizmos");
Console.WriteLine($"Flora: {Gizmos.wireCubes.Count} debug boxes drawn");

// A global setting changes, the tile hears of it, and the next frame scatters again.
FloraGlobals.Settings.ObjectGlobalDensityModifier = 4f;
FloraGlobals.Settings.ChangeCheck();
Graphics.drawCalls.Clear();
tileObject.SendMessage("Update");
Console.WriteLine($"Flora: density modifier 4, {Instances()} instances generated, _PW_DetailGlobals = {Shader.GetGlobalVector("_PW_DetailGlobals")}");
tileObject.SendMessage("OnDisable");

// The instances that the recorded draw calls draw.
static long Instances()
{
    var indirectArgs = new uint[5];
    long instances = 0;
    foreach (Graphics.DrawCall call in Graphics.drawCalls)
    {
        call.bufferWithArgs.GetData(indirectArgs);
        instances += indirectArgs[call.argsOffset / 4 + 1];
    }
    return instances;
}
