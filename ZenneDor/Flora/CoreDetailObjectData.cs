/*
 * Scatters detail instances over a grid of camera cells on the CPU, uploads their matrices to a
 * ring of pooled GPU buffers and draws them with indirect instancing. InitPool builds a local grid
 * that is SubCellDivision times finer than the terrain tile's camera cells, sizes the pool,
 * allocates buffers for each slot and copies the materials. Each frame, UpdateLocalCameraCells
 * fills the active list, CalculateCellItems generates instances for active cells without a valid
 * slot, and Draw issues the indirect draws. m_cellToPoolIndex maps a grid cell to a slot, and each
 * slot's Index names its owner, so a recycled slot is detected and regenerated.
 */
namespace ZenneDor.Flora
{
	using System;
	using UnityEngine;
	using UnityEngine.Rendering;



	/// <summary>
	/// State falls into two groups: the serialized settings asset, and NonSerialized runtime pools
	/// that InitPool rebuilds and ReleaseGpuCells frees.
	/// </summary>
	[Serializable]
	public class CoreDetailObjectData : CoreCommonFloraData
	{
		/// <summary>
		/// One pool slot. Index is the grid cell that owns it (-1 while unused), and Count is its
		/// instance total, set to -1 when generation produced none; DrawCellData tests both before
		/// drawing. The internal properties alias the same fields.
		/// </summary>
		public struct GPUCellData
		{
			public int Index;
			public ComputeBuffer DetailBuffer;
			public ComputeBuffer ArgsBuffer;
			public Bounds Bounds;
			public int Count;
			public MaterialPropertyBlock PropertyBlock;
			internal int InstanceCount { get => Count; set => Count = value; }
			internal Bounds CellBounds { get => Bounds; set => Bounds = value; }
			internal ComputeBuffer DetailComputeBuffer { get => DetailBuffer; set => DetailBuffer = value; }
			internal int CellIndex { get => Index; set => Index = value; }
			internal ComputeBuffer ArgsComputeBuffer { get => ArgsBuffer; set => ArgsBuffer = value; }
			internal MaterialPropertyBlock MaterialProperties { get => PropertyBlock; set => PropertyBlock = value; }
		}

		/// <summary>
		/// Record uploaded to DetailBuffer for each instance: two Matrix4x4 of 64 bytes each give
		/// the 128-byte stride used when that buffer is created. Obj2World.m30 is overwritten with
		/// a colour value for the instance after the inverse has been taken.
		/// </summary>
		public struct CPUTempTRS
		{
			public Matrix4x4 Obj2World;
			public Matrix4x4 World2Obj;
			internal Matrix4x4 WorldToObject { get => World2Obj; set => World2Obj = value; }
			internal Matrix4x4 ObjectToWorld { get => Obj2World; set => Obj2World = value; }
		}

		/// <summary>
		/// Finer grid owned by this layer; generation and drawing both walk its ActiveCellsData
		/// list.
		/// </summary>
		private CoreCameraCellData m_localCameraCells;
		private CoreCameraCellsObjectData m_CoreCameraCellsObjectData;
		[SerializeField]
		protected CoreDetailScriptableObject m_detailScriptableObject;
		[NonSerialized]
		private UnityEngine.Random.State m_randomState;
		[NonSerialized]
		private int m_poolCounter;
		[NonSerialized]
		private int m_poolSize;
		[NonSerialized]
		private int[] m_cellToPoolIndex;
		[NonSerialized]
		private GPUCellData[] m_gpuCells;
		[NonSerialized]
		private CPUTempTRS[] m_cpuTempTRS;
		[NonSerialized]
		internal uint[] m_indirectArgs;
		[NonSerialized]
		internal CoreFloraTerrainTileObjectData m_terrainTileData;
		[NonSerialized]
		private float m_maxDistSqr;
		[NonSerialized]
		private float m_maxZprimeDistSqr;
		[NonSerialized]
		private Material[] m_zPrimeMat;
		[NonSerialized]
		private Material[] m_mat;
		[NonSerialized]
		private int m_density;
		[NonSerialized]
		private IndexTable[] m_camToGpuIndexTable;
		[NonSerialized]
		public bool m_initSuccessful = false;

		/// <summary>
		/// Uses Gizmos to outline every active cell that owns its slot and has instances, so it
		/// belongs in a gizmo drawing callback.
		/// </summary>
		public void DebugDraw()
		{
			this.DrawCellData(
				ref m_localCameraCells.ActiveCellsDataCounter,
				ref m_localCameraCells.ActiveCellsData,
				true);
		}

		/// <summary>
		/// Chooses the gradient that orients instances when UseAdvancedRotations is on: Splat uses
		/// the alpha map, Noise uses the Perlin field only if UseNoise is set, and Height, like the
		/// fallback, uses the terrain normal.
		/// </summary>
		public enum SlopeType
		{
			Height = 0,
			Splat = 1,
			Noise = 2,
		}

		public struct IndexTable
		{
			public int[] SubIndex;
		}

		/// <summary>
		/// Public alias of DetailSettings; both read and write m_detailScriptableObject.
		/// </summary>
		public CoreDetailScriptableObject DetailScriptableObject
		{
			get
			{
				return DetailSettings;
			}

			set
			{
				DetailSettings = value;
			}
		}

		/// <summary>
		/// Estimates the surface normal by finite differences. It re-samples the height map 0.001
		/// further along u and along v and compares each sample with centerHeight. On flat ground,
		/// with d = 0.001 * Size, Cross((0,0,d),(d,0,0)) = (0,d²,0), so the result points up
		/// and is not unit length.
		/// </summary>
		private Vector3 GetTerrainNormal(
			float u,
			float uScale,
			int uOffset,
			int column,
			float columnFraction,
			float v,
			float vScale,
			int vOffset,
			int row,
			float rowFraction,
			float centerHeight,
			float scaleX,
			float scaleY,
			float scaleZ,
			ref float[,] heights)
		{
			// Steps u by 0.001 of the cell and maps it to heightmap samples with the scale and
			// offset the caller used for the centre sample; with sizeX 10 and cellX 30, u = 0.5
			// gives 35.01.
			float fx = (u + 0.001f) * uScale + uOffset;
			int columnLo = (int)fx;
			float columnFrac = fx - columnLo;
			float sampleX = BilinearSample(
				ref heights, rowFraction, columnFrac, row, columnLo);
			// Same step along v. Each sample keeps the centre's other coordinate, so it moves
			// along one axis only.
			float fz = (v + 0.001f) * vScale + vOffset;
			int rowLo = (int)fz;
			float rowFrac = fz - rowLo;
			float sampleZ = BilinearSample(
				ref heights, rowFrac, columnFraction, rowLo, column);
			// Both edges span 0.001 of the local cell size in world units, matching the step in u
			// and v, and their rise is the height difference scaled by the terrain height.
			Vector3 tangent = new Vector3(0.001f * m_localCameraCells.Size, (sampleX - centerHeight) * scaleY, 0f);
			Vector3 bitangent = new Vector3(0f, (sampleZ - centerHeight) * scaleY, 0.001f * m_localCameraCells.Size);

			return Vector3.Cross(bitangent, tangent);
		}

		/// <summary>
		/// Same finite-difference scheme as GetTerrainNormal, applied to one alpha-map layer. u and
		/// v are cell fractions mapped through the cell's normalized start and width, then scaled
		/// by the map dimension minus one, exactly as the scatter loop locates its centre sample;
		/// scaleX weights the rise along u and scaleY the rise along v.
		/// </summary>
		private Vector3 GetAlphaMapNormal(
			float u,
			float uScale,
			float uOffset,
			int column,
			float columnFraction,
			float v,
			float vScale,
			float vOffset,
			int row,
			float rowFraction,
			float centerValue,
			float scaleX,
			float scaleY,
			ref float[,,] alphaMap,
			int layerIndex)
		{
			//https://en.wikipedia.org/wiki/Finite_difference_method -> TANGENT VECTOR
			float fx = ((u + 0.001f) * uScale + uOffset) * (alphaMap.GetLength(0) - 1);
			int columnLo = (int)fx;
			float columnFrac = fx - columnLo;
			float sampleX = BilinearSample(
				ref alphaMap, rowFraction, columnFrac, row, columnLo, layerIndex);
			float fz = ((v + 0.001f) * vScale + vOffset) * (alphaMap.GetLength(1) - 1);
			int rowLo = (int)fz;
			float rowFrac = fz - rowLo;
			float sampleZ = BilinearSample(
				ref alphaMap, rowFrac, columnFraction, rowLo, column, layerIndex);
			Vector3 tangent = new Vector3(0.001f * m_localCameraCells.Size, (sampleX - centerValue) * scaleX, 0f);
			Vector3 bitangent = new Vector3(0f, (sampleZ - centerValue) * scaleY, 0.001f * m_localCameraCells.Size);

			return Vector3.Cross(bitangent, tangent);
		}

		/// <summary>
		/// Finds CoreCameraCellsObjectData up the parent chain and builds the local grid with Count
		/// × SubCellDivision cells per side from the tile's terrain data. Returns false without
		/// building cells when no such parent exists, and needs m_terrainTileData to be set
		/// beforehand.
		/// </summary>
		private bool InitCameraCells()
		{
			m_CoreCameraCellsObjectData = GetComponentInParent<CoreCameraCellsObjectData>();

			if (m_CoreCameraCellsObjectData != null)
			{
				var data = m_terrainTileData.CoreFloraTerrainData;

				m_CoreCameraCellsObjectData.InitCells(
					ref m_localCameraCells,
					ref data,
					m_terrainTileData.CameraCellData.Count * DetailSettings.SubCellDivision);

				m_CoreCameraCellsObjectData.BuildCameraCells(ref m_localCameraCells, ref data);

				m_camToGpuIndexTable = BuildIndexTable(
					m_terrainTileData.CameraCellData.Count,
					DetailSettings.SubCellDivision);

				// Marks the grid usable; InitPoolData refuses to size the pool until the grid
				// passed to it is ready.
				m_localCameraCells.IsReady = true;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Scatters instances for one grid cell into the given pool slot. A jittered m_density ×
		/// m_density lattice is sampled from the splat or detail map; each point passes alpha,
		/// noise, height and slope filters, receives a position, rotation and scale, and is written
		/// to m_cpuTempTRS, which is then uploaded. Only the Splat and Detail source types produce
		/// instances; any other leaves the slot's Count at -1.
		/// </summary>
		private void GenerateCellItems(
			ref CoreCameraCellData cameraCells,
			int layerIndex,
			int cellIndex,
			int poolIndex,
			bool rebuild = false)
		{
			int curOut = -1;
			Vector3 terrainPos = m_terrainTileData.CoreFloraTerrainData.Position;
			// The seed depends only on the settings seed, the layer and the cell, so regenerating
			// a recycled cell reproduces the same scatter. Example: seed 10, layer 1, cell 23
			// gives 34.
			int seed = m_detailScriptableObject.RandomSeed + layerIndex + cellIndex;
			// The global state saved here is restored at the end of the method, so other users of
			// UnityEngine.Random continue their own sequence.
			m_randomState = UnityEngine.Random.state;
			UnityEngine.Random.InitState(seed);
			{
				float wsX,
					wsY,
					wsZ,
					xCount,
					xDelta,
					zCount,
					zDelta,
					xStart,
					zStart,
					nSamplesX,
					nSamplesZ,
					randomDistX;
				int cellX, sizeX, cellZ, sizeZ;
				CoreCommonFloraData.SourceDataType alphaMapSource;
				CoreFloraTerrainData terrainData;

				if (m_detailScriptableObject.SourceDataType == CoreCommonFloraData.SourceDataType.Splat ||
					m_detailScriptableObject.SourceDataType == CoreCommonFloraData.SourceDataType.Detail)
				{
					wsX = m_terrainTileData.CoreFloraTerrainData.Size.x;
					wsY = m_terrainTileData.CoreFloraTerrainData.Size.y;
					wsZ = m_terrainTileData.CoreFloraTerrainData.Size.z;
					// xStart and zStart give the cell's origin, and xDelta and zDelta its width,
					// as fractions of the terrain. Example: terrain 100 wide, cell size 10, Count
					// 10, cell 23 gives column 3, row 2, xStart 0.3, zStart 0.2 and deltas 0.1.
					xCount = 1.0f / wsX;
					zCount = 1.0f / wsZ;
					xStart = (cellIndex % cameraCells.Count) * cameraCells.Size * xCount;
					xDelta = cameraCells.Size * xCount;
					zStart = (cellIndex / cameraCells.Count) * cameraCells.Size * zCount;
					zDelta = cameraCells.Size * zCount;

					// World units per heightmap sample, then the cell's first sample and its span
					// in samples. A resolution of 101 over 100 units gives 1 unit per sample, so
					// cell column 3 gives cellX 30 and sizeX 10.
					nSamplesX = wsX / (m_terrainTileData.CoreFloraTerrainData.HeightmapResolution - 1);
					nSamplesZ = wsZ / (m_terrainTileData.CoreFloraTerrainData.HeightmapResolution - 1);
					cellX = (int)((cellIndex % cameraCells.Count) * cameraCells.Size / nSamplesX);
					sizeX = (int)Mathf.Ceil((cameraCells.Size) / nSamplesX);
					cellZ = (int)((cellIndex / cameraCells.Count) * cameraCells.Size / nSamplesZ);
					sizeZ = (int)Mathf.Ceil((cameraCells.Size) / nSamplesZ);
					alphaMapSource = m_detailScriptableObject.SourceDataType;
					terrainData = m_terrainTileData.CoreFloraTerrainData;
					// alphaMap refers into terrainData, the local copy that is written back to the
					// tile after the loops.
					ref var alphaMap = ref GetAlpha(ref terrainData, alphaMapSource);

					// Lattice spacing as a fraction of the cell. A density of 4 puts points at 0,
					// 0.25, 0.5 and 0.75 before jitter, and with MaxJitter 1 the jitter reaches at
					// most 0.125.
					randomDistX = 1.0f / m_density;
					{
						for (int Y = 0; Y < m_density; Y++)
						{
							for (int X = 0; X < m_density; X++)
							{
								// Jitter is at most MaxJitter half-spacings. The clamp keeps gx
								// and gz strictly inside (0,1), so the sampling below never leaves
								// the cell.
								var randomOffset = m_detailScriptableObject.MaxJitter * randomDistX * 0.5f * UnityEngine.Random.insideUnitCircle;
								var gx = Mathf.Clamp(X * randomDistX + randomOffset.x, 1e-05f, 0.99999f);
								var gz = Mathf.Clamp(Y * randomDistX + randomOffset.y, 1e-05f, 0.99999f);
								// The cell fraction becomes a normalized terrain coordinate and
								// then an alpha-map sample position, split into an integer sample
								// and a fraction for BilinearSample.
								var mapX = (gx * xDelta + xStart) * (alphaMap.GetLength(0) - 1);
								var cell_GeneratorX = (int)mapX;
								var interpX = mapX - cell_GeneratorX;
								var mapZ = (gz * zDelta + zStart) * (alphaMap.GetLength(1) - 1);
								var cell_GeneratorZ = (int)mapZ;
								var interpZ = mapZ - cell_GeneratorZ;

								float alpha = BilinearSample(
									ref alphaMap, interpZ, interpX, cell_GeneratorZ, cell_GeneratorX, layerIndex);

								// Points whose map weight is under 0.01 stop here, before the
								// density curve is read.
								if (alpha < 0.01)
									continue;

								// Each filter below multiplies density and rejects the point as
								// soon as it drops under AlphaThreshold. Changing their order changes
								// which later random draws happen, and so the whole scatter of the
								// cell.
								var pDensity = m_detailScriptableObject.ScaleByAlpha.Evaluate(alpha);
								// Random factor between ScaleRangeMin and ScaleRangeMax, drawn for
								// every point that passes the alpha test and later divided out
								// again for the colour value.
								var rndDensity = UnityEngine.Random.Range(m_detailScriptableObject.ScaleRangeMin, m_detailScriptableObject.ScaleRangeMax);
								var density = Mathf.Max(pDensity * rndDensity, 0.0f);

								if (density < m_detailScriptableObject.AlphaThreshold)
									continue;

								// Heightmap sample of the point: the integer part of gx × sizeX
								// plus the cell's first sample, with the remainder in ux. With gx
								// 0.55, sizeX 10 and cellX 30 this gives sample 35, fraction 0.5.
								int x = (int)(gx * sizeX);
								var ux = (gx * sizeX) - x;
								x += cellX;
								int z = (int)(gz * sizeZ);
								var uz = (gz * sizeZ) - z;
								z += cellZ;
								var pNoise = 0.0f;
								if (m_detailScriptableObject.UseNoise)
								{
									// Noise is sampled in world units from the terrain origin
									// times NoiseScale, so the pattern continues across cell
									// edges.
									var nx = (x + ux) * nSamplesX * m_detailScriptableObject.NoiseScale;
									var nz = (z + uz) * nSamplesZ * m_detailScriptableObject.NoiseScale;
									pNoise = Mathf.PerlinNoise(nx, nz);

									// NoiseMaskContrast stretches and NoiseMaskOffset shifts the
									// noise before it is clamped to 0..1.
									var cPDensity = Mathf.Clamp01(pNoise * m_detailScriptableObject.NoiseMaskContrast + m_detailScriptableObject.NoiseMaskOffset);

									if (m_detailScriptableObject.InvertNoise)
									{
										cPDensity = 1.0f - cPDensity;
									}

									density *= cPDensity;

									if (density < m_detailScriptableObject.AlphaThreshold)
										continue;
								}

								// Height at the point; it is fed raw to ScaleByHeight and later
								// multiplied by the terrain's Y size for the world position.
								var height = BilinearSample(ref terrainData.Height, uz, ux, z, x);

								if (m_detailScriptableObject.UseHeight)
								{
									var cHeight = m_detailScriptableObject.ScaleByHeight.Evaluate(height);
									density *= cHeight;

									if (density < m_detailScriptableObject.AlphaThreshold)
										continue;
								}

								// Terrain normal, not unit length; it drives the slope filter, the
								// orientation and the debug ray.
								var tangentVec = GetTerrainNormal(
									gx,
									sizeX,
									cellX,
									x,
									ux,
									gz,
									sizeZ,
									cellZ,
									z,
									uz,
									height,
									wsX,
									wsY,
									wsZ,
									ref terrainData.Height);

								if (m_detailScriptableObject.UseSlope)
								{
									// The slope filter's input is the cosine between the normal
									// and up: 1 on flat ground, 0 on a vertical face.
									var cHeight = m_detailScriptableObject.ScaleBySlope.Evaluate(Vector3.Dot(tangentVec.normalized, Vector3.up));
									density *= cHeight;

									if (density < m_detailScriptableObject.AlphaThreshold)
										continue;
								}

								// Position relative to the terrain origin: the cell origin in
								// world units (cellX samples × units per sample) plus the cell
								// fraction of the cell size. With cellX 30, 1 unit per sample, gx
								// 0.55 and size 10, x is 35.5.
								Vector3 posLocal = new Vector3(
										(gx * cameraCells.Size) + cellX * nSamplesX,
										height * wsY,
										(gz * cameraCells.Size) + cellZ * nSamplesZ);
								Quaternion rotation;
								Vector3 createAt = posLocal + terrainPos;
								if (m_detailScriptableObject.UseAdvancedRotations)
								{
									Vector3 slopeDirection = Vector3.down;

									switch (m_detailScriptableObject.SlopeType)
									{
										case SlopeType.Splat:
											{
												var slopeNormal = GetAlphaMapNormal(
																				 gx,
																				 xDelta,
																				 xStart,
																				 cell_GeneratorX,
																				 interpX,
																				 gz,
																				 zDelta,
																				 zStart,
																				 cell_GeneratorZ,
																				 interpZ,
																				 alpha,
																				 wsX,
																				 wsY,
																				 ref alphaMap,
																				 layerIndex);

												// get the normalized projection onto the XZ axis
												var scaledNormal = slopeNormal * (1.0f / (0.001f *
																						   cameraCells.Size));
												slopeDirection = Vector3.down - Vector3.Dot(Vector3.down, scaledNormal) * scaledNormal;
												break;
											}
										case SlopeType.Noise:
											{
												// The noise gradient exists only when noise was
												// sampled; otherwise this case uses the terrain
												// normal, like the default case.
												if (m_detailScriptableObject.UseNoise)
												{
													var slopeNormal = GetNoiseNormal(
																					  nSamplesX,
																					  x,
																					  ux,
																					  nSamplesZ,
																					  z,
																					  uz,
																					  pNoise,
																					  wsX,
																					  wsY);
													var scaledNormal = slopeNormal * (1.0f / (0.001f *
																							   cameraCells.Size));
													slopeDirection = Vector3.down - Vector3.Dot(Vector3.down, scaledNormal) * scaledNormal;
												}
												else
												{
													var scaledNormal = tangentVec * (1.0f / (0.001f *
																							  cameraCells.Size));
													slopeDirection = Vector3.down - Vector3.Dot(Vector3.down, scaledNormal) * scaledNormal;
												}
												break;
											}
										default:
											{
												// The normal is divided by the step 0.001 × cell
												// size before down is reduced along it. On flat
												// ground the normal is vertical, so the x and z of
												// slopeDirection come out zero.
												var scaledNormal = tangentVec * (1.0f / (0.001f * cameraCells.Size));
												slopeDirection = Vector3.down - Vector3.Dot(Vector3.down, scaledNormal) * scaledNormal;
												break;
											}
									}

									// AlignToUp blends from following the terrain normal (0) to
									// staying upright (1). AlignForwardToSlope blends the facing from +Z
									// toward the flattened downhill direction.
									rotation = Quaternion.FromToRotation(Vector3.up,
										Vector3.Slerp(tangentVec,
											Vector3.up,
											m_detailScriptableObject.AlignToUp));

									rotation *= Quaternion.LookRotation(
										Vector3.Slerp(Vector3.forward, // emulate speed tree billboarding
											new Vector3(slopeDirection.x, 0.0f, slopeDirection.z),
											m_detailScriptableObject.AlignForwardToSlope),
										Vector3.up);

									// A random yaw in ±180° scaled by RandomRotationRange, plus the fixed
									// offset ForwardAngleBias.
									rotation *= Quaternion.Euler(0, UnityEngine.Random.Range(-180.0f, 180.0f) * m_detailScriptableObject.RandomRotationRange + m_detailScriptableObject.ForwardAngleBias, 0);
								}
								else
								{
									// Without advanced rotations the instance always tilts fully
									// onto the terrain normal, and only the yaw from one random
									// draw is added.
									rotation = Quaternion.FromToRotation(Vector3.up, tangentVec) *
											   Quaternion.Euler(0,
																UnityEngine.Random.Range(-180.0f, 180.0f) *
																m_detailScriptableObject.RandomRotationRange +
																m_detailScriptableObject.ForwardAngleBias, 0);

								}

								// Uniform scale equals the final filtered density, which is never
								// below AlphaThreshold at this point.
								var scale = Vector3.one * density;
								// curOut is the last written index. The lattice has m_density²
								// points and m_cpuTempTRS has that many entries, so the index
								// stays in range.
								curOut++;
								m_cpuTempTRS[curOut].ObjectToWorld = Matrix4x4.TRS(createAt, rotation, scale);
								// The inverse is taken before m30 is overwritten, so WorldToObject
								// describes the pure TRS. The bottom-row slot of ObjectToWorld
								// then carries a per-instance value clamped to 0..1: the curve of
								// density divided by the random factor, plus noise within
								// ±ColorRandomization.
								m_cpuTempTRS[curOut].WorldToObject = m_cpuTempTRS[curOut].Obj2World.inverse;
								m_cpuTempTRS[curOut].Obj2World.m30 = Mathf.Clamp01(m_detailScriptableObject.ColorTransition.Evaluate(density * (1.0f / rndDensity)) +
									UnityEngine.Random.Range(-m_detailScriptableObject.ColorRandomization,
										m_detailScriptableObject.ColorRandomization));
								// debugging line
								if (Application.isPlaying && Application.isEditor && cameraCells.Count != 0)
								{
									if (m_detailScriptableObject.DrawCPUSpawnLocations)
										Debug.DrawRay(createAt,
											tangentVec.normalized * density,
											m_detailScriptableObject.DebugColor,
											10.0f);
								}
							}
						}
						// Writes the local terrainData back to the tile once all points are done.
						m_terrainTileData.CoreFloraTerrainData = terrainData;
					}
				}
			}
			if (curOut > -1)
			{
				// Count and the instance slot of every submesh's args (offset 1 in each 5-uint
				// block) take curOut + 1, the number of written instances.
				m_gpuCells[poolIndex].Count = curOut + 1;
				for (int j = 0; j < m_mat.Length; j++)
				{
					m_indirectArgs[1 + (j * 5)] = (uint)(curOut + 1);
				}

				int curCellX = cellIndex % cameraCells.Count;
				int curCellY = cellIndex / cameraCells.Count;
				// Moves the slot's bounds to the cell centre in world space; their size was fixed
				// to one cell at init.
				m_gpuCells[poolIndex].Bounds.center = cameraCells.CellCentres[curCellX, curCellY] + terrainPos;
				// The shared args now hold this cell's instance count for every submesh and are
				// copied into the slot's own args buffer.
				m_gpuCells[poolIndex].ArgsComputeBuffer.SetData(m_indirectArgs);
				// Uploads only the curOut + 1 written records, not the whole lattice-sized buffer.
				m_gpuCells[poolIndex].DetailComputeBuffer.SetData(m_cpuTempTRS, 0, 0, curOut + 1);
				// Binds the slot's buffer as detailBuffer in its property block, which the draw
				// calls pass along with the slot.
				m_gpuCells[poolIndex].MaterialProperties.SetBuffer("detailBuffer", m_gpuCells[poolIndex].DetailComputeBuffer);
			}
			else
			{
				// No instance survived. Count -1 makes DrawCellData skip the slot, while the
				// caller still records it as the cell's slot, so the cell is not regenerated while
				// it keeps that slot.
				m_gpuCells[poolIndex].InstanceCount = -1;
			}

			UnityEngine.Random.state = m_randomState;
		}

		/// <summary>
		/// Issues the draws for the active list. activeCellsLength is the last used index (-1 when
		/// empty), hence the +1 bounds. Every active cell needs a slot from CalculateCellItems
		/// first, since its map entry is used directly as an index. Cells whose slot went to
		/// another cell, or that produced nothing, are skipped.
		/// </summary>
		public void DrawCellData(
			ref int activeCellsLength,
			ref CoreFloraCellData[] activeCellsData,
			bool debugDraw = false)
		{
			if (m_gpuCells == null || activeCellsData == null)
				return;

			if (debugDraw)
			{
				for (int i = 0; i < activeCellsLength + 1; i++)
				{
					if (m_gpuCells[m_cellToPoolIndex[activeCellsData[i].Index]].Index != activeCellsData[i].Index ||
						m_gpuCells[m_cellToPoolIndex[activeCellsData[i].Index]].Count == -1)
						continue;

					var idx = m_cellToPoolIndex[activeCellsData[i].Index];

					Gizmos.DrawWireCube(m_gpuCells[idx].Bounds.center, m_gpuCells[idx].Bounds.size);
				}
			}
			else
			{
				// The outer loop runs per submesh j; its args sit at byte offset j × 5 × 4 in each
				// slot's args buffer, 20 bytes per submesh.
				for (int j = 0; j < m_mat.Length; j++)
				{
					if (m_mat[j] != null)
					{
						// Depth prepass: for cells nearer than the z-prime distance, draws with
						// the z-prime material and shadows off, before the main pass for the same
						// submesh.
						if (DetailSettings.Zprime)
						{
							for (int i = 0; i < activeCellsLength + 1; i++)
							{
								if (m_gpuCells[m_cellToPoolIndex[activeCellsData[i].Index]].Index != activeCellsData[i].Index ||
									m_gpuCells[m_cellToPoolIndex[activeCellsData[i].Index]].Count == -1)
									continue;

								var idx = m_cellToPoolIndex[activeCellsData[i].Index];
								if (activeCellsData[i].DistSqr < m_maxZprimeDistSqr)
								{
									Graphics.DrawMeshInstancedIndirect(
										DetailSettings.Mesh,
										j,
										m_zPrimeMat[j],
										m_gpuCells[idx].Bounds,
										m_gpuCells[idx].ArgsBuffer,
										j * 5 * 4,
										m_gpuCells[idx].MaterialProperties,
										ShadowCastingMode.Off);
								}
							}
						}

						for (int i = 0; i < activeCellsLength + 1; i++)
						{
							if (m_gpuCells[m_cellToPoolIndex[activeCellsData[i].Index]].Index != activeCellsData[i].Index ||
								m_gpuCells[m_cellToPoolIndex[activeCellsData[i].Index]].Count == -1)
								continue;

							var idx = m_cellToPoolIndex[activeCellsData[i].Index];

							Graphics.DrawMeshInstancedIndirect(
								DetailSettings.Mesh,
								j,
								m_mat[j],
								m_gpuCells[idx].Bounds,
								m_gpuCells[idx].ArgsBuffer,
								j * 5 * 4,
								m_gpuCells[idx].MaterialProperties,
								DetailSettings.ShadowMode);
						}
					}
				}
			}

		}

		/// <summary>
		/// Generates the missing cells of the local active list, using overrideIndex as the layer
		/// when it is not -1.
		/// </summary>
		public void UpdateGPUCells(int overrideIndex)
		{
			CalculateCellItems(
				ref m_localCameraCells.ActiveCellsDataCounter,
				ref m_localCameraCells.ActiveCellsData,
				overrideIndex);
		}

		/// <summary>
		/// Frees the pool's compute buffers and clears the pool, which lets InitPool build it
		/// again.
		/// </summary>
		public void CleanReleaseData()
		{
			this.ReleaseGpuCells();
		}

		/// <summary>
		/// Builds the local grid, then the pool, the shared buffers and the material copies.
		/// Returns false when the grid owner is missing, when cameraCells is not ready, or when a
		/// pool already exists; the last two cases also clear m_initSuccessful. An existing pool
		/// has to be released by ReleaseGpuCells before it can be rebuilt.
		/// </summary>
		internal bool InitPoolData(ref CoreCameraCellData cameraCells)
		{
			if (!InitCameraCells())
			{
				return false;
			}

			float inDistance = DetailSettings.InDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
			float outDistance = DetailSettings.OutDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
			float zprimeMaxDistance = DetailSettings.ZprimeMaxDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;

			if (m_gpuCells == null)
			{
				if (cameraCells.IsReady)
				{
					// The pool size estimates how many cells fit in the ring between the out
					// distance ± the cell radius, doubled and capped by the grid size. With an out
					// distance of 50, radius 10 and cell size 10: (π·60² − π·40²)/100 ≈ 62.8 → 63, ×2
					// = 126, capped by e.g. 16² = 256 → 126 slots.
					var outerRadius = outDistance + cameraCells.Radius;
					var innerRadius = Mathf.Max(outDistance - cameraCells.Radius, 0f);
					var outerArea = outerRadius * outerRadius * Mathf.PI;
					var innerArea = innerRadius * innerRadius * Mathf.PI;
					var cellsNeeded = (int)Mathf.Ceil((outerArea - innerArea) / (cameraCells.Size * cameraCells.Size));
					var limit = Mathf.Max(cameraCells.Count * cameraCells.Count, 4);
					var multiplier = 2;
					int maxCells = Mathf.Min(cellsNeeded * multiplier, limit);
					m_gpuCells = new GPUCellData[maxCells];
					m_poolSize = m_gpuCells.Length;
				}
				else
				{
					m_initSuccessful = false;
					return false;
				}
			}
			else
			{
				m_initSuccessful = false;
				return false;
			}

			// Lattice points per side scale with the cell size relative to 100 units and never
			// drop below 2. Example: Density 64, modifier 1 and cell size 25 give 16 per side, so
			// 256 candidates.
			m_density = Math.Max((int)(m_detailScriptableObject.Density * FloraGlobals.Settings.ObjectGlobalDensityModifier * (cameraCells.Size / 100f)), 2);
			m_poolCounter = -1;
			m_cellToPoolIndex = new int[cameraCells.Count * cameraCells.Count];
			m_cpuTempTRS = new CPUTempTRS[m_density * m_density];
			// Args for each submesh: index count, instance count (filled per cell), index start,
			// base vertex, and start instance, which stays 0.
			m_indirectArgs = new uint[5 * DetailSettings.Mat.Length];
			int i;
			// indirect args
			for (i = 0; i < DetailSettings.Mat.Length; i++)
			{
				m_indirectArgs[i * 5] = DetailSettings.Mesh.GetIndexCount(i);
				m_indirectArgs[(i * 5) + 1] = 0;
				m_indirectArgs[(i * 5) + 2] = DetailSettings.Mesh.GetIndexStart(i);
				m_indirectArgs[(i * 5) + 3] = DetailSettings.Mesh.GetBaseVertex(i);
			}

			// set matrices to identical
			for (i = 0; i < m_cpuTempTRS.Length; i++)
			{
				m_cpuTempTRS[i].ObjectToWorld = Matrix4x4.identity;
				m_cpuTempTRS[i].WorldToObject = Matrix4x4.identity;
			}

			//Set -1 to all point to nothing
			for (i = 0; i < m_cellToPoolIndex.Length; i++)
			{
				m_cellToPoolIndex[i] = -1;
			}

			//Set index to -1 representing not being used
			for (i = 0; i < m_gpuCells.Length; i++)
			{
				m_gpuCells[i].CellIndex = -1;
				// One record per lattice point; the 128-byte stride holds the two matrices of
				// CPUTempTRS.
				m_gpuCells[i].DetailComputeBuffer = new ComputeBuffer(m_density * m_density, 128);
				m_gpuCells[i].ArgsComputeBuffer = new ComputeBuffer(DetailSettings.Mat.Length,
				m_indirectArgs.Length * 4, ComputeBufferType.IndirectArguments);
				// Bounds are a cube one cell size across; only the centre changes when a cell is
				// generated.
				m_gpuCells[i].CellBounds = new Bounds(Vector3.zero, Vector3.one * cameraCells.Size);
				m_gpuCells[i].MaterialProperties = new MaterialPropertyBlock();
			}

			// Copies of each material, so the colour, fade and queue settings below leave the
			// source assets untouched. A null entry is logged and stays null, and DrawCellData
			// skips it.
			m_mat = new Material[m_detailScriptableObject.Mat.Length];
			for (i = 0; i < m_detailScriptableObject.Mat.Length; i++)
			{
				if (m_detailScriptableObject.Mat[i] == null)
				{
					Debug.Log(string.Concat("Flora: ",
					m_detailScriptableObject.name,
					" attempted to render with null material"));
					continue;
				}
				//Copy
				m_mat[i] = new Material(m_detailScriptableObject.Mat[i]);
				m_mat[i].shader = m_detailScriptableObject.Mat[i].shader;
				// The RGB of both tint colours is doubled, and alpha is kept as it is.
				m_mat[i].SetColor("_ColorA", new Color(
						DetailSettings.ColorA.r * 2.0f,
						m_detailScriptableObject.ColorA.g * 2.0f,
						m_detailScriptableObject.ColorA.b * 2.0f,
						m_detailScriptableObject.ColorA.a));
				m_mat[i].SetColor("_ColorB", new Color(
						DetailSettings.ColorB.r * 2.0f,
						m_detailScriptableObject.ColorB.g * 2.0f,
						m_detailScriptableObject.ColorB.b * 2.0f,
						m_detailScriptableObject.ColorB.a));
				// Packs out distance, out fade, in distance and in fade; the distances already
				// include the global modifier.
				m_mat[i].SetVector("_detailBehaviorData", new Vector4(
						outDistance,
						m_detailScriptableObject.OutFadeDistance,
						inDistance,
						m_detailScriptableObject.InFadeDistance));
				// The render queue is the source queue shifted by DrawBias.
				m_mat[i].renderQueue = m_detailScriptableObject.Mat[i].renderQueue + m_detailScriptableObject.DrawBias;
			}
			if (m_detailScriptableObject.Zprime && m_detailScriptableObject.ZprimeShader != null)
			{
				m_zPrimeMat = new Material[m_detailScriptableObject.Mat.Length];
				for (i = 0; i < m_detailScriptableObject.Mat.Length; i++)
				{
					if (m_detailScriptableObject.Mat[i] != null)
					{
						//Copy
						m_zPrimeMat[i] = new Material(m_detailScriptableObject.Mat[i]);
						// The z-prime copy swaps in ZprimeShader, and its queue is the copy's
						// queue plus DrawBias minus ZprimeDrawBias.
						m_zPrimeMat[i].shader = DetailSettings.ZprimeShader;
						m_zPrimeMat[i].SetColor("_ColorA", new Color(
								DetailSettings.ColorA.r * 2.0f,
								m_detailScriptableObject.ColorA.g * 2.0f,
								m_detailScriptableObject.ColorA.b * 2.0f,
								m_detailScriptableObject.ColorA.a));
						m_zPrimeMat[i].SetColor("_ColorB", new Color(
								DetailSettings.ColorB.r * 2.0f,
								m_detailScriptableObject.ColorB.g * 2.0f,
								m_detailScriptableObject.ColorB.b * 2.0f,
								m_detailScriptableObject.ColorB.a));
						m_zPrimeMat[i].SetVector("_detailBehaviorData", new Vector4(
								outDistance,
								m_detailScriptableObject.OutFadeDistance,
								inDistance,
								m_detailScriptableObject.InFadeDistance));
						m_zPrimeMat[i].renderQueue = m_zPrimeMat[i].renderQueue + m_detailScriptableObject.DrawBias - m_detailScriptableObject.ZprimeDrawBias;
					}
				}
			}
			else
			{
				// Without a z-prime shader the flag is cleared on the settings object itself, so
				// DrawCellData skips the prepass.
				m_detailScriptableObject.Zprime = false;
			}

			// A black debug colour is replaced by a random RGB direction, normalized to unit
			// length with alpha 1.
			if (m_detailScriptableObject.DebugColor.r == 0.0f &&
				m_detailScriptableObject.DebugColor.g == 0.0f &&
				m_detailScriptableObject.DebugColor.b == 0.0f)
			{
				var randomDebugColor = new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				var randomDebugColorNormalized = randomDebugColor.normalized;
				m_detailScriptableObject.DebugColor = new Color(randomDebugColorNormalized.x, randomDebugColorNormalized.y, randomDebugColorNormalized.z, 1.0f);
			}

			// A zero DebugCellSize becomes 0.25 to 0.5 of the length of the cell's half-diagonal.
			if (m_detailScriptableObject.DebugCellSize == 0.0f)
			{
				var extents = m_gpuCells[0].CellBounds.extents;
				var randomBladeLength = extents.magnitude * ((UnityEngine.Random.value * 0.5f + 0.5f) * 0.5f);
				m_detailScriptableObject.DebugCellSize = randomBladeLength;
			}


			// Squared distance limits padded by half a cell diagonal. A cell size of 10 gives an
			// extents magnitude of about 8.66, so an out distance of 50 gives about 58.66²,
			// roughly 3441.
			m_maxDistSqr = new Vector3(0, 0, outDistance + m_gpuCells[0].CellBounds.extents.magnitude).sqrMagnitude;
			m_maxZprimeDistSqr = new Vector3(0, 0, zprimeMaxDistance +
				m_gpuCells[0].CellBounds.extents.magnitude).sqrMagnitude;

			m_initSuccessful = true;
			return true;
		}

		internal CoreDetailScriptableObject DetailSettings
		{
			get
			{
				return m_detailScriptableObject;
			}

			set
			{
				m_detailScriptableObject = value;
			}
		}

		/// <summary>
		/// Runs RebuildMaterials, which acts only in editor play mode.
		/// </summary>
		public void RefreshMaterials()
		{
			this.RebuildMaterials();
		}

		/// <summary>
		/// Generates only cells that have no slot, or whose slot was since taken by another cell.
		/// Each generation advances the ring counter, so the oldest slot is recycled. overrideIndex,
		/// when given, replaces the layer for every cell generated.
		/// </summary>
		public void CalculateCellItems(
			ref int activeCellsLength,
			ref CoreFloraCellData[] activeCellsData,
			int overrideIndex = -1)
		{
			if (m_gpuCells == null || activeCellsData == null)
				return;

			var index = overrideIndex == -1 ? DetailSettings.SourceDataIndex : overrideIndex;
			for (int i = 0; i < activeCellsLength + 1; i++)
			{
				// A cell is generated when it never had a slot, or when its slot's Index now names
				// another cell. With 126 slots, the 127th generation lands in slot 0 again, and
				// the cell that held it regenerates the next time it is active.
				if (m_cellToPoolIndex[activeCellsData[i].Index] == -1)
				{
					IncrementPoolCounter();
					GenerateCellItems(
						ref m_localCameraCells,
						index,
						activeCellsData[i].Index,
						GetPoolIndex());
					// The slot is recorded after generation; GetPoolIndex still returns the same
					// value, because the counter is not touched in between.
					m_cellToPoolIndex[activeCellsData[i].Index] = GetPoolIndex();
					m_gpuCells[GetPoolIndex()].CellIndex = activeCellsData[i].Index;
				}
				else if (m_gpuCells[m_cellToPoolIndex[activeCellsData[i].Index]].CellIndex != activeCellsData[i].Index)
				{
					IncrementPoolCounter();
					GenerateCellItems(
						ref m_localCameraCells,
						index,
						activeCellsData[i].Index,
						GetPoolIndex());
					m_cellToPoolIndex[activeCellsData[i].Index] = GetPoolIndex();
					m_gpuCells[GetPoolIndex()].CellIndex = activeCellsData[i].Index;
				}
			}
		}

		private void IncrementPoolCounter()
		{
			m_poolCounter++;
		}

		/// <summary>
		/// Entry point: builds everything against this layer's own local grid.
		/// </summary>
		public virtual bool InitPool() => this.InitPoolData(ref this.m_localCameraCells);

		private int GetPoolIndex()
		{
			// Slot of the latest generation; it is -1 while the counter is still -1.
			return m_poolCounter % m_poolSize;
		}

		/// <summary>
		/// Rebuilds the local active list from the target cell list. The local grid is SubCellDivision
		/// times finer per side. Each target cell within reach expands to a SubCellDivision ×
		/// SubCellDivision block of local cells, each kept only if it lies in the distance ring and
		/// passes the frustum test.
		/// </summary>
		public void UpdateLocalCameraCells()
		{
			// A counter of -1 and all flags cleared mark the list empty before it is refilled.
			m_localCameraCells.ActiveCellsDataCounter = -1;
			m_localCameraCells.ActiveCellsBool.SetAll(false);
			var targetCameraCells = m_terrainTileData.CameraCellData;
			// Camera position relative to the terrain origin, the space the cell centres are
			// stored in.
			var targetPosAdjusted = this.m_terrainTileData.DetailCamera.transform.position - this.m_terrainTileData.CoreFloraTerrainData.Position;
			var inDistance = DetailSettings.InDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
			var outDistance = DetailSettings.OutDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
			// Squared outer limit: the out distance padded by one local cell radius.
			var outerBounds = new Vector2(outDistance + this.m_localCameraCells.Radius, 0.0f).sqrMagnitude;
			var innerHoleDistTmp = inDistance - this.m_localCameraCells.Radius;
			var innerHoleSign = Mathf.Sign(innerHoleDistTmp);
			// The inner hole is kept signed. When inDistance is below the radius the bound turns
			// negative and every cell passes; inDistance 0 with radius 5 gives -25.
			var innerHoleDist = new Vector2(inDistance - this.m_localCameraCells.Radius, 0.0f).sqrMagnitude * innerHoleSign;
			// Target cells are prefiltered against the out distance plus the target cell radius
			// before their sub-cells are tested.
			var generatorInnerBounds = new Vector2(outDistance + targetCameraCells.Radius, 0.0f).sqrMagnitude;
			for (int i = 0; i < targetCameraCells.ActiveCellsDataCounter + 1; i++)
			{
				//Checking if we need to generate the cell keeps it vs culling it later
				var c = (float)targetCameraCells.ActiveCellsData[i].Index / targetCameraCells.Count;
				var y = Mathf.FloorToInt(c);
				var fg = c - y;
				var cY = targetCameraCells.ActiveCellsData[i].Index / targetCameraCells.Count;
				var cX = targetCameraCells.ActiveCellsData[i].Index - cY * targetCameraCells.Count;
				var distSqrTmp = (targetCameraCells.CellCentres[cX, cY] - targetPosAdjusted).sqrMagnitude;
				if (distSqrTmp < generatorInnerBounds)
				{
					// Maps the target cell to the first local index of its block. With 4 target
					// cells per side and SubCellDivision 2 (8 local per side), target 6 gives c = 1.5,
					// y = 1, fg = 0.5 → 1·8·2 + 4 = 20, which is local row 2, column 4.
					var Index = y * this.m_localCameraCells.Count * DetailSettings.SubCellDivision + (int)(fg * this.m_localCameraCells.Count);
					for (int j = 0; j < DetailSettings.SubCellDivision; j++)
					{
						for (int k = 0; k < DetailSettings.SubCellDivision; k++)
						{
							var i2 = Index + k + j * this.m_localCameraCells.Count;
							cY = i2 / this.m_localCameraCells.Count;
							cX = i2 - cY * this.m_localCameraCells.Count;
							var distSqr = (this.m_localCameraCells.CellCentres[cX, cY] - targetPosAdjusted).sqrMagnitude;
							if (distSqr < outerBounds &&
								distSqr > innerHoleDist)
							{

								// Frustum test in world space against a sphere of one local cell
								// radius.
								if (FrustumSphereTest(
									m_terrainTileData.cFPlanes,
									this.m_localCameraCells.CellCentres[cX, cY] + this.m_terrainTileData.CoreFloraTerrainData.Position,
									m_localCameraCells.Radius))
								{
									// Appends to the preallocated list and sets the cell's flag.
									this.m_localCameraCells.ActiveCellsDataCounter++;

									this.m_localCameraCells.ActiveCellsData[this.m_localCameraCells.ActiveCellsDataCounter].Index = i2;
									this.m_localCameraCells.ActiveCellsData[this.m_localCameraCells.ActiveCellsDataCounter].DistSqr = distSqr;
									this.m_localCameraCells.ActiveCellsBool.Set(i2, true);
								}
							}
						}
					}
				}
			}
		}

		public void SetInitSuccessful(bool value)
		{
			m_initSuccessful = value;
		}

		/// <summary>
		/// Gives each of the cellsPerSide² entries the subdivisions consecutive indices starting at
		/// subdivisions × entry. Example: subdivisions 3 means entry 1 holds 3, 4 and 5.
		/// </summary>
		private CoreDetailObjectData.IndexTable[] BuildIndexTable(int cellsPerSide, int subdivisions)
		{
			CoreDetailObjectData.IndexTable[] table = new CoreDetailObjectData.IndexTable[cellsPerSide * cellsPerSide];

			for (int index = 0; index < table.Length; index++)
			{
				int firstSubIndex = subdivisions * index;
				table[index].SubIndex = new int[subdivisions];
				for (int sub = 0; sub < subdivisions; sub++)
				{
					table[index].SubIndex[sub] = firstSubIndex + sub;
				}
			}

			return table;
		}

		/// <summary>
		/// Finite-difference normal of the Perlin field used for density, with the same step as
		/// GetTerrainNormal. It is flipped when InvertNoise inverts the noise, so the slope follows
		/// the inverted density.
		/// </summary>
		private Vector3 GetNoiseNormal(
			float sampleScaleX,
			int x,
			float xFraction,
			float sampleScaleZ,
			int z,
			float zFraction,
			float centerNoise,
			float scaleX,
			float scaleY)
		{
			// Noise coordinates are computed as in the scatter loop; the step 0.001 × cell size is
			// then added directly in noise space.
			float sampleY = (x + xFraction) * sampleScaleX * m_detailScriptableObject.NoiseScale;
			float sampleZ = (z + zFraction) * sampleScaleZ * m_detailScriptableObject.NoiseScale;
			float yX = Mathf.PerlinNoise(sampleY + 0.001f * m_localCameraCells.Size, sampleZ);
			float zY = Mathf.PerlinNoise(sampleY, sampleZ + 0.001f * m_localCameraCells.Size);
			Vector3 tangentY = new Vector3(0.001f * m_localCameraCells.Size, (yX - centerNoise) * scaleX, 0f);
			Vector3 bitangentZ = new Vector3(0f, (zY - centerNoise) * scaleY, 0.001f * m_localCameraCells.Size);
			Vector3 normal = Vector3.Cross(bitangentZ, tangentY);

			if (m_detailScriptableObject.InvertNoise)
			{
				normal = -normal;
			}

			return normal;
		}

		public CoreFloraTerrainTileObjectData TerrainTileData
		{
			get
			{
				return m_terrainTileData;
			}

			set
			{
				m_terrainTileData = value;
			}
		}

		/// <summary>
		/// Draws the local active list with the z-prime and main passes.
		/// </summary>
		public void Draw()
		{
			this.DrawCellData(
				ref m_localCameraCells.ActiveCellsDataCounter,
				ref m_localCameraCells.ActiveCellsData);
		}

		/// <summary>
		/// Rebuilds only in play mode inside the editor with a non-empty grid. A null material
		/// is skipped and its entry stays null; the other submeshes are rebuilt.
		/// </summary>
		internal void RebuildMaterials()
		{
			if (Application.isPlaying && Application.isEditor && m_terrainTileData.CameraCellData.Count != 0)
			{
				if (m_detailScriptableObject.Mat == null)
				{
					return;
				}

				float inDistance = DetailSettings.InDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
				float outDistance = DetailSettings.OutDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
				float zprimeMaxDistance = DetailSettings.ZprimeMaxDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;

				m_mat = new Material[m_detailScriptableObject.Mat.Length];
				for (int i = 0; i < m_detailScriptableObject.Mat.Length; i++)
				{
					if (m_detailScriptableObject.Mat[i] == null)
					{
						continue;
					}
					//Copy
					m_mat[i] = new Material(m_detailScriptableObject.Mat[i]);
					m_mat[i].shader = m_detailScriptableObject.Mat[i].shader;
					m_mat[i].SetColor("_ColorA", new Color(
							DetailSettings.ColorA.r * 2.0f,
							m_detailScriptableObject.ColorA.g * 2.0f,
							m_detailScriptableObject.ColorA.b * 2.0f,
							m_detailScriptableObject.ColorA.a));
					m_mat[i].SetColor("_ColorB", new Color(
							DetailSettings.ColorB.r * 2.0f,
							m_detailScriptableObject.ColorB.g * 2.0f,
							m_detailScriptableObject.ColorB.b * 2.0f,
							m_detailScriptableObject.ColorB.a));
					m_mat[i].SetVector("_detailBehaviorData", new Vector4(
							outDistance,
							m_detailScriptableObject.OutFadeDistance,
							inDistance,
							m_detailScriptableObject.InFadeDistance));
					m_mat[i].renderQueue = m_detailScriptableObject.Mat[i].renderQueue + m_detailScriptableObject.DrawBias;
				}
				// Refills the m_zPrimeMat array allocated by InitPoolData; here the z-prime copies
				// get zprimeMaxDistance as the first behaviour value.
				if (m_detailScriptableObject.Zprime && m_detailScriptableObject.ZprimeShader != null)
				{
					for (int i = 0; i < m_detailScriptableObject.Mat.Length; i++)
					{
						if (m_detailScriptableObject.Mat[i] == null)
							continue;
						//Copy
						m_zPrimeMat[i] = new Material(m_detailScriptableObject.Mat[i]);
						m_zPrimeMat[i].shader = DetailSettings.ZprimeShader;
						m_zPrimeMat[i].SetColor("_ColorA", new Color(
								DetailSettings.ColorA.r * 2.0f,
								m_detailScriptableObject.ColorA.g * 2.0f,
								m_detailScriptableObject.ColorA.b * 2.0f,
								m_detailScriptableObject.ColorA.a));
						m_zPrimeMat[i].SetColor("_ColorB", new Color(
								DetailSettings.ColorB.r * 2.0f,
								m_detailScriptableObject.ColorB.g * 2.0f,
								m_detailScriptableObject.ColorB.b * 2.0f,
								m_detailScriptableObject.ColorB.a));
						m_zPrimeMat[i].SetVector("_detailBehaviorData", new Vector4(
								zprimeMaxDistance,
								m_detailScriptableObject.OutFadeDistance,
								inDistance,
								m_detailScriptableObject.InFadeDistance));
						m_zPrimeMat[i].renderQueue = m_zPrimeMat[i].renderQueue + m_detailScriptableObject.DrawBias - m_detailScriptableObject.ZprimeDrawBias;
					}
				}
			}
		}

		/// <summary>
		/// Releases each slot's two compute buffers while they are still valid, then drops the
		/// array so InitPoolData can build a new pool. When no pool exists it only clears the
		/// field.
		/// </summary>
		internal void ReleaseGpuCells()
		{
			if (m_gpuCells != null)
			{
				if (m_gpuCells.Length != 0)
				{
					for (int i = 0; i < m_gpuCells.Length; i++)
					{
						if (m_gpuCells[i].DetailComputeBuffer != null && !m_gpuCells[i].DetailComputeBuffer.Equals(null) && m_gpuCells[i].DetailComputeBuffer.IsValid())
						{
							m_gpuCells[i].DetailComputeBuffer.Release();
							m_gpuCells[i].DetailComputeBuffer = null;
						}

						if (m_gpuCells[i].ArgsComputeBuffer != null && !m_gpuCells[i].ArgsComputeBuffer.Equals(null) && m_gpuCells[i].ArgsComputeBuffer.IsValid())
						{
							m_gpuCells[i].ArgsComputeBuffer.Release();
							m_gpuCells[i].ArgsComputeBuffer = null;
						}
					}
				}
			}
			m_gpuCells = null;
		}
	}
}
