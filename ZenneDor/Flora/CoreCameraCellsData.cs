/*
 * Splits a terrain into a square grid of cells and, for each camera update, marks which cells are
 * close enough and inside the view frustum. InitCells must run first to size the grid and allocate
 * its arrays, then BuildCameraCells fills the cell centres from the heightmap, and only then can
 * CameraCellUpdate or DrawDebug run. Cell centres are kept relative to the terrain position and
 * shifted into world space only where frustum tests or drawing need it. All state lives in the
 * CoreCameraCellData struct, which every method takes by ref so its changes reach the caller.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ZenneDor.Flora
{
    /// <summary>
    /// Per-camera grid state; cells are addressed as CellCentres[x, z] or by the flat index x + z *
    /// Count, so with Count 10 cell (3, 2) is index 23.
    /// </summary>
    public struct CoreCameraCellData

    {
        /// <summary>
        /// is this data usable
        /// </summary>
        [System.NonSerialized]
        public bool IsReady;

        /// <summary>
        /// the number of cameraCell 
        /// </summary>
        [System.NonSerialized]
        public int Count;

        /// <summary>
        /// size of each cell
        /// </summary>
        [System.NonSerialized]
        public float Size;

        /// <summary>
        /// the radius from cell center to corner - used for culling
        /// </summary>
        [System.NonSerialized]
        public float Radius;

        /// <summary>
        /// centre of each cell
        /// </summary>
        [System.NonSerialized]
        public Vector3[,] CellCentres;

        /// <summary>
        /// bounds for each cell - for frustum culling
        /// </summary>
        [System.NonSerialized]
        public Bounds[] CellBounds;

        /// <summary>
        /// bitarray [cell] marking whether the cell is within view distance and inside the camera frustum
        /// </summary>
        [System.NonSerialized]
        public BitArray ActiveCellsBool;

        /// <summary>
        /// index of the last active cell written to ActiveCellsData in the current update
        /// </summary>
        [System.NonSerialized]
        public int ActiveCellsDataCounter;

        /// <summary>
        /// cell index and squared distance to camera for each cell that passed culling
        /// </summary>
        [System.NonSerialized]
        public CoreFloraCellData[] ActiveCellsData;
    }

    [System.Serializable]
    public class CoreCameraCellsObjectData : CoreCommonFloraData
    {
        #region FunctionsFromData

        /// <summary>
        /// Rewrites ActiveCellsBool for every cell and packs the cells that pass both tests into
        /// the front of ActiveCellsData; entries past ActiveCellsDataCounter keep values from
        /// earlier calls.
        /// </summary>
        public void CameraCellUpdate(Camera cam, Plane[] cFPlanes, ref CoreCameraCellData cellData, ref CoreFloraTerrainData pwTerrainData)
        {
            // Brings the camera into terrain-local space, the space CellCentres uses.
            Vector3 camPositionSpace = cam.transform.position - pwTerrainData.Position;
            // Starting at -1 makes the counter point at the last filled entry, so the active count
            // is counter + 1 and -1 means none passed.
            cellData.ActiveCellsDataCounter = -1;

            for (int z = 0; z < cellData.Count; z++)
            {
                for (int x = 0; x < cellData.Count; x++)
                {
                    int index2Dto1D = x + z * cellData.Count;
                    // Uses the squared distance so it can be compared against MAXDrawDistSqr
                    // without a square root. The same value is stored for sorting and rendering.
                    float distanceToCamera = (cellData.CellCentres[x, z] - camPositionSpace).sqrMagnitude;
                    // Cheap distance test first, so the frustum test runs only on cells within
                    // draw range.
                    if (distanceToCamera < pwTerrainData.MAXDrawDistSqr)
                    {
                        // The sphere test needs world space, so the terrain position is added
                        // back; Radius encloses the whole cube of the cell.
                        if (FrustumSphereTest(cFPlanes, cellData.CellCentres[x, z] + pwTerrainData.Position, cellData.Radius)) //culling
                        {
                            cellData.ActiveCellsDataCounter += 1;
                            cellData.ActiveCellsData[cellData.ActiveCellsDataCounter].Index = index2Dto1D;
                            cellData.ActiveCellsBool.Set(index2Dto1D, true);
                            cellData.ActiveCellsData[cellData.ActiveCellsDataCounter].DistSqr = distanceToCamera;
                        }
                        else
                        {
                            cellData.ActiveCellsBool.Set(index2Dto1D, false);
                        }
                    }
                    else
                    {
                        cellData.ActiveCellsBool.Set(index2Dto1D, false);
                    }
                }
            }
        }
        /// <summary>
        /// Draws every cell as a wire cube, magenta when active and black otherwise; as it uses
        /// Gizmos, it has to be called while Unity is drawing gizmos.
        /// </summary>
        public void DrawDebug(ref CoreCameraCellData cellData, ref CoreFloraTerrainData pwTerrainData)
        {
            GUIStyle guiStyle = new GUIStyle();
            guiStyle.normal.textColor = Color.magenta;
            guiStyle.fontSize = 30;
            Vector3 debugSize = new Vector3(cellData.Size, cellData.Size, cellData.Size);

            for (int z = 0; z < cellData.Count; z++)
            {
                for (int x = 0; x < cellData.Count; x++)
                {
                    int index2Dto1D = x + z * cellData.Count;
                    Vector3 cellCentre = cellData.CellCentres[x, z] + pwTerrainData.Position;

                    if (cellData.ActiveCellsBool[index2Dto1D])
                        Gizmos.color = Color.magenta;
                    else
                        Gizmos.color = Color.black;

                    Gizmos.DrawWireCube(cellCentre, debugSize);
                }
            }
        }
        /// <summary>
        /// Needs CellCentres from InitCells; places each centre at the middle of its cell, with the
        /// height taken from the heightmap under that point.
        /// </summary>
        public void BuildCameraCells(ref CoreCameraCellData cellData, ref CoreFloraTerrainData pwTerrainData)
        {
            // World units per heightmap sample along each axis.
            float heighMapScaleX = pwTerrainData.Size.x / pwTerrainData.HeightmapResolution;
            float heighMapScaleZ = pwTerrainData.Size.z / pwTerrainData.HeightmapResolution;

            for (int z = 0; z < cellData.Count; z++)
            {
                for (int x = 0; x < cellData.Count; x++)
                {
                    // Turns the cell centre into a fractional heightmap index; e.g. terrain width
                    // 1000, resolution 500, Size 100: scale 2, cell 0 centre 50 gives index 25.0,
                    // floor 25, lerp 0.
                    float heighMapXIndex = (x * cellData.Size + cellData.Size * 0.5f) / heighMapScaleX;
                    int heighMapXIndexFloor = Mathf.FloorToInt(heighMapXIndex);
                    float xlerp = heighMapXIndex - heighMapXIndexFloor;

                    float heighMapZIndex = (z * cellData.Size + cellData.Size * 0.5f) / heighMapScaleZ;
                    int heighMapZIndexFloor = Mathf.FloorToInt(heighMapZIndex);
                    float zlerp = heighMapZIndex - heighMapZIndexFloor;

                    float height = BilinearSample(ref pwTerrainData.Height, zlerp, xlerp, heighMapZIndexFloor, heighMapXIndexFloor);

                    // The sampled height is scaled by the terrain's Size.y to give the centre's Y.
                    cellData.CellCentres[x, z] = new Vector3(x * cellData.Size + cellData.Size * 0.5f, height * pwTerrainData.Size.y, z * cellData.Size + cellData.Size * 0.5f);
                }
            }

            //the bounds for frustum culling
            cellData.CellBounds = new Bounds[cellData.Count * cellData.Count];
            for (int z = 0; z < cellData.Count; z++)
            {
                for (int x = 0; x < cellData.Count; x++)
                {
                    // Bounds use the same flat index as ActiveCellsBool, in world space.
                    cellData.CellBounds[z * cellData.Count + x] = new Bounds(cellData.CellCentres[x, z] + pwTerrainData.Position, new Vector3(cellData.Size, cellData.Size, cellData.Size));
                }
            }
        }
        /// <summary>
        /// Allocates every per-cell array for a cellCount by cellCount grid; call again whenever
        /// the count or terrain width changes.
        /// </summary>
        public void InitCells(ref CoreCameraCellData cellData, ref CoreFloraTerrainData pwTerrainData, int cellCount)
        {
            cellData.Count = cellCount;
            // The cell edge comes from the terrain width alone and is used on both axes; width
            // 1000 with 10 cells gives 100.
            cellData.Size = pwTerrainData.Size.x / cellData.Count;
            // Half the cube diagonal, Size * sqrt(3) / 2; for Size 100 that is about 86.6.
            cellData.Radius = (new Vector3(cellData.Size, cellData.Size, cellData.Size) * 0.5f).magnitude;
            cellData.ActiveCellsBool = new BitArray(cellData.Count * cellData.Count);
            cellData.CellCentres = new Vector3[cellData.Count, cellData.Count];
            cellData.ActiveCellsDataCounter = 0;
            cellData.ActiveCellsData = new CoreFloraCellData[cellData.Count * cellData.Count];
        }
        #endregion
    }
}
