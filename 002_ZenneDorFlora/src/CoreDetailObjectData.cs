namespace ZenneDor.Flora
{
	using System;
	using UnityEngine;
	using UnityEngine.Rendering;



	/// <summary>
	/// Per-tile detail scatterer. It places instances on a grid of camera cells, keeps their
	/// matrices in a ring pool of GPU buffers and draws them with indirect instancing per submesh,
	/// with an optional depth pre-pass.
	/// </summary>
	[Serializable]
	public class CoreDetailObjectData : CoreCommonFloraData
	{
		/// <summary>
		/// One pool slot. Index is the camera cell currently held, or -1 if the slot is free. Count
		/// is -1 when the cell produced no instances, and drawing skips those slots.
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
		/// Per-instance layout uploaded to DetailBuffer: two 64-byte matrices, which matches the
		/// 128-byte stride used when the buffer is created.
		/// </summary>
		public struct CPUTempTRS
		{
			public Matrix4x4 Obj2World;
			public Matrix4x4 World2Obj;
			internal Matrix4x4 WorldToObject { get => World2Obj; set => World2Obj = value; }
			internal Matrix4x4 ObjectToWorld { get => Obj2World; set => Obj2World = value; }
		}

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

		public void DebugDraw()
		{
			var c = this.m_localCameraCells;
			this.DrawCellData(
				ref c.ActiveCellsDataCounter,
				ref c.ActiveCellsData,
				true);
		}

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
		/// with d = 0.001 * ANBJOGFFAKB, Cross((0,0,d),(d,0,0)) = (0,d²,0), so the result points up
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
			float fx = (u + 0.001f) * uScale + uOffset;
			int columnLo = (int)fx;
			float columnFrac = fx - columnLo;
			float sampleX = BilinearSample(
				ref heights, rowFraction, columnFrac, row, columnLo);
			float fz = (v + 0.001f) * vScale + vOffset;
			int rowLo = (int)fz;
			float rowFrac = fz - rowLo;
			float sampleZ = BilinearSample(
				ref heights, rowFrac, columnFraction, rowLo, column);
			Vector3 tangent = new Vector3(0.001f * m_localCameraCells.ANBJOGFFAKB, (sampleX - centerHeight) * scaleY, 0f);
			Vector3 bitangent = new Vector3(0f, (sampleZ - centerHeight) * scaleY, 0.001f * m_localCameraCells.ANBJOGFFAKB);

			return Vector3.Cross(bitangent, tangent);
		}

		/// <summary>
		/// Same finite-difference scheme as GetTerrainNormal, applied to one layer of the alpha
		/// map. u and v are scaled into map texels here, while GetTerrainNormal receives them
		/// already in height-map samples.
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
			Vector3 tangent = new Vector3(0.001f * m_localCameraCells.ANBJOGFFAKB, (sampleX - centerValue) * scaleX, 0f);
			Vector3 bitangent = new Vector3(0f, (sampleZ - centerValue) * scaleY, 0.001f * m_localCameraCells.ANBJOGFFAKB);

			return Vector3.Cross(bitangent, tangent);
		}

		/// <summary>
		/// Returns false and leaves the cells untouched when no CoreCameraCellsObjectData exists up
		/// the hierarchy. InitPoolData relies on this to abort before allocating anything.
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
					m_terrainTileData.APIKJIINAAB.EPKNNPPAMHK * DetailSettings.KGCIPMGPFNF);

				m_CoreCameraCellsObjectData.BuildCameraCells(ref m_localCameraCells, ref data);

				// Must be built with the same cell count and subdivision factor that were passed
				// to InitCells, so camera-grid indices map onto this local grid.
				m_camToGpuIndexTable = BuildIndexTable(
					m_terrainTileData.APIKJIINAAB.EPKNNPPAMHK,
					DetailSettings.KGCIPMGPFNF);

				m_localCameraCells.PLCHDGMHBGI = true;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Fills the pool slot poolIndex with the instances of one camera cell and uploads them.
		/// Placement is reproducible: the global Random state is saved, re-seeded from the settings
		/// seed + layerIndex + cellIndex, and restored at the end. Regenerating the same cell and
		/// layer therefore gives the same scatter, and callers keep their own random sequence.
		/// </summary>
		private void GenerateCellItems(
			ref CoreCameraCellData cameraCells,
			int layerIndex,
			int cellIndex,
			int poolIndex,
			bool rebuild = false)
		{
			// Index of the last instance written. It stays -1 when every grid point is rejected.
			int curOut = -1;
			Vector3 terrainPos = m_terrainTileData.NAEOEGPGKPK.PEIGOPKNCIA;
			int seed = m_detailScriptableObject.DCHLJCMKFHF + layerIndex + cellIndex;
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
					wsX = m_terrainTileData.NAEOEGPGKPK.ANBJOGFFAKB.x;
					wsY = m_terrainTileData.NAEOEGPGKPK.ANBJOGFFAKB.y;
					wsZ = m_terrainTileData.NAEOEGPGKPK.ANBJOGFFAKB.z;
					// Converts world units to normalized terrain coordinates. xStart and zStart
					// are the cell origin and xDelta and zDelta the cell width, all in the 0..1
					// range.
					xCount = 1.0f / wsX;
					zCount = 1.0f / wsZ;
					xStart = (cellIndex % cameraCells.EPKNNPPAMHK) * cameraCells.ANBJOGFFAKB * xCount;
					xDelta = cameraCells.ANBJOGFFAKB * xCount;
					zStart = (cellIndex / cameraCells.EPKNNPPAMHK) * cameraCells.ANBJOGFFAKB * zCount;
					zDelta = cameraCells.ANBJOGFFAKB * zCount;

					// World size of one height-map step. cellX and cellZ are the first height
					// sample of the cell, and sizeX and sizeZ the number of samples it spans,
					// rounded up.
					nSamplesX = wsX / (m_terrainTileData.NAEOEGPGKPK.CNBNNNHIMCA - 1);
					nSamplesZ = wsZ / (m_terrainTileData.NAEOEGPGKPK.CNBNNNHIMCA - 1);
					cellX = (int)((cellIndex % cameraCells.EPKNNPPAMHK) * cameraCells.ANBJOGFFAKB / nSamplesX);
					sizeX = (int)Mathf.Ceil((cameraCells.ANBJOGFFAKB) / nSamplesX);
					cellZ = (int)((cellIndex / cameraCells.EPKNNPPAMHK) * cameraCells.ANBJOGFFAKB / nSamplesZ);
					sizeZ = (int)Mathf.Ceil((cameraCells.ANBJOGFFAKB) / nSamplesZ);
					alphaMapSource = m_detailScriptableObject.ILEEJGCBMCA;
					terrainData = m_terrainTileData.NAEOEGPGKPK;
					ref var alphaMap = ref GetAlpha(ref terrainData, alphaMapSource);

					// Grid spacing in cell units. With m_density 10 the candidates start at 0, 0.1
					// … 0.9 before jitter.
					randomDistX = 1.0f / m_density;
					{
						for (int Y = 0; Y < m_density; Y++)
						{
							for (int X = 0; X < m_density; X++)
							{
								// Jitter is at most GPCOONEHLMA half-spacings. The clamp keeps gx
								// and gz strictly inside (0,1), so the sampling below never leaves
								// the cell.
								var randomOffset = m_detailScriptableObject.GPCOONEHLMA * randomDistX * 0.5f * UnityEngine.Random.insideUnitCircle;
								var gx = Mathf.Clamp(X * randomDistX + randomOffset.x, 1e-05f, 0.99999f);
								var gz = Mathf.Clamp(Y * randomDistX + randomOffset.y, 1e-05f, 0.99999f);
								float Noise = 1.0f;
								var mapX = (gx * xDelta + xStart) * (alphaMap.GetLength(0) - 1);
								var cell_GeneratorX = (int)mapX;
								var interpX = mapX - cell_GeneratorX;
								var mapZ = (gz * zDelta + zStart) * (alphaMap.GetLength(1) - 1);
								var cell_GeneratorZ = (int)mapZ;
								var interpZ = mapZ - cell_GeneratorZ;

								// The alpha value both gates placement and feeds the density
								// curve. Values below 0.01 are skipped before any random number is
								// drawn.
								Noise = BilinearSample(
									ref alphaMap, interpZ, interpX, cell_GeneratorZ, cell_GeneratorX, layerIndex);

								if (Noise < 0.01)
									continue;

								// Each filter below multiplies density and rejects the point as
								// soon as it drops under ELINLBNHMPC. Changing their order changes
								// which later random draws happen, and so the whole scatter of the
								// cell.
								var pDensity = m_detailScriptableObject.PDOLILAKKLN.Evaluate(Noise);
								var rndDensity = UnityEngine.Random.Range(m_detailScriptableObject.DPEPGCLMGHK, m_detailScriptableObject.FGOKCMOELPC);
								var density = Mathf.Max(pDensity * rndDensity, 0.0f);

								if (density < m_detailScriptableObject.ELINLBNHMPC)
									continue;

								int x = (int)(gx * sizeX);
								var ux = (gx * sizeX) - x;
								x += cellX;
								int z = (int)(gz * sizeZ);
								var uz = (gz * sizeZ) - z;
								z += cellZ;
								var pNoise = 0.0f;
								if (m_detailScriptableObject.MBIOMDJGPJI)
								{
									var nx = (x + ux) * nSamplesX * m_detailScriptableObject.NEHFEJFKPJM;
									var nz = (z + uz) * nSamplesZ * m_detailScriptableObject.NEHFEJFKPJM;
									pNoise = Mathf.PerlinNoise(nx, nz);

									var cPDensity = Mathf.Clamp01(pNoise * m_detailScriptableObject.ANJPBLALGIJ + m_detailScriptableObject.CLKIOMJNBAH);

									if (m_detailScriptableObject.FIENHIPENOF)
									{
										cPDensity = 1.0f - cPDensity;
									}

									density *= cPDensity;

									if (density < m_detailScriptableObject.ELINLBNHMPC)
										continue;
								}

								// Height is bilinear between samples (x,z) and (x+1,z+1) with
								// fractions ux and uz, in the 0..1 height-map range. It is scaled
								// by wsY only when building posLocal.
								var height = BilinearSample(ref terrainData.Height, uz, ux, z, x);

								if (m_detailScriptableObject.CBEDPONDEMC)
								{
									var cHeight = m_detailScriptableObject.LFNOJJCPBAK.Evaluate(height);
									density *= cHeight;

									if (density < m_detailScriptableObject.ELINLBNHMPC)
										continue;
								}

								// This vector is used unnormalized for the rotations. Its length
								// scales with the terrain step, so only its direction is
								// meaningful.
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

								if (m_detailScriptableObject.MDBFGCPENBJ)
								{
									var cHeight = m_detailScriptableObject.LGGHEMBMBGN.Evaluate(Vector3.Dot(tangentVec.normalized, Vector3.up));
									density *= cHeight;

									if (density < m_detailScriptableObject.ELINLBNHMPC)
										continue;
								}

								Vector3 posLocal = new Vector3(
										(gx * cameraCells.ANBJOGFFAKB) + cellX * nSamplesX,
										height * wsY,
										(gz * cameraCells.ANBJOGFFAKB) + cellZ * nSamplesZ);
								Quaternion rotation;
								Vector3 createAt = posLocal + terrainPos;
								if (m_detailScriptableObject.BGOOFOHMIKF)
								{
									Vector3 slopeDirection = Vector3.down;

									switch (m_detailScriptableObject.CCNCDECJICP)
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
																				 Noise,
																				 wsX,
																				 wsY,
																				 ref alphaMap,
																				 layerIndex);

												// get the normalized projection onto the XZ axis
												var scaledNormal = slopeNormal * (1.0f / (0.001f *
																						   cameraCells.ANBJOGFFAKB));
												slopeDirection = Vector3.down - Vector3.Dot(Vector3.down, scaledNormal) * scaledNormal;
												break;
											}
										case SlopeType.Noise:
											{
												if (m_detailScriptableObject.MBIOMDJGPJI)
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
																							   cameraCells.ANBJOGFFAKB));
													slopeDirection = Vector3.down - Vector3.Dot(Vector3.down, scaledNormal) * scaledNormal;
												}
												else
												{
													var scaledNormal = tangentVec * (1.0f / (0.001f *
																							  cameraCells.ANBJOGFFAKB));
													slopeDirection = Vector3.down - Vector3.Dot(Vector3.down, scaledNormal) * scaledNormal;
												}
												break;
											}
										default:
											{
												var scaledNormal = tangentVec * (1.0f / (0.001f * cameraCells.ANBJOGFFAKB));
												slopeDirection = Vector3.down - Vector3.Dot(Vector3.down, scaledNormal) * scaledNormal;
												break;
											}
									}

									// GOJJAABLLME blends from following the terrain normal (0) to
									// staying upright (1). KNHOAGDEIIM blends the facing from +Z
									// toward the flattened downhill direction.
									rotation = Quaternion.FromToRotation(Vector3.up,
										Vector3.Slerp(tangentVec,
											Vector3.up,
											m_detailScriptableObject.GOJJAABLLME));

									rotation *= Quaternion.LookRotation(
										Vector3.Slerp(Vector3.forward, // emulate speed tree billboarding
											new Vector3(slopeDirection.x, 0.0f, slopeDirection.z),
											m_detailScriptableObject.KNHOAGDEIIM),
										Vector3.up);

									// A random yaw in ±180° scaled by KBBFNNKGDAF, plus the fixed
									// offset EEOKPIPKEAB.
									rotation *= Quaternion.Euler(0, UnityEngine.Random.Range(-180.0f, 180.0f) * m_detailScriptableObject.KBBFNNKGDAF + m_detailScriptableObject.EEOKPIPKEAB, 0);
								}
								else
								{
									rotation = Quaternion.FromToRotation(Vector3.up, tangentVec) *
											   Quaternion.Euler(0,
																UnityEngine.Random.Range(-180.0f, 180.0f) *
																m_detailScriptableObject.KBBFNNKGDAF +
																m_detailScriptableObject.EEOKPIPKEAB, 0);

								}

								// Instance scale equals the final density, so points that barely
								// pass the threshold are also the smallest.
								var scale = Vector3.one * density;
								curOut++;
								m_cpuTempTRS[curOut].ObjectToWorld = Matrix4x4.TRS(createAt, rotation, scale);
								// The inverse is taken before m30 is overwritten, so WorldToObject
								// describes the pure TRS. The bottom-row slot of ObjectToWorld
								// then carries a per-instance value clamped to 0..1: the curve of
								// density divided by the random factor, plus noise within
								// ±KGELNMLGJDP.
								m_cpuTempTRS[curOut].WorldToObject = m_cpuTempTRS[curOut].Obj2World.inverse;
								m_cpuTempTRS[curOut].Obj2World.m30 = Mathf.Clamp01(m_detailScriptableObject.BPKFNADAIDI.Evaluate(density * (1.0f / rndDensity)) +
									UnityEngine.Random.Range(-m_detailScriptableObject.KGELNMLGJDP,
										m_detailScriptableObject.KGELNMLGJDP));
								// debugging line
								if (Application.isPlaying && Application.isEditor && cameraCells.EPKNNPPAMHK != 0)
								{
									if (m_detailScriptableObject.IOBMICKMJEM)
										Debug.DrawRay(createAt,
											tangentVec.normalized * density,
											m_detailScriptableObject.DPAOEGAMDBM,
											10.0f);
								}
							}
						}
						// Writes back the copy whose Height array was passed by ref above.
						m_terrainTileData.NAEOEGPGKPK = terrainData;
					}
				}
			}
			if (curOut > -1)
			{
				// Count and the instance slot of every submesh's args (offset 1 in each 5-uint
				// block) take curOut, the index of the last written instance.
				m_gpuCells[poolIndex].Count = curOut;
				for (int j = 0; j < m_mat.Length; j++)
				{
					m_indirectArgs[1 + (j * 5)] = (uint)curOut;
				}

				int curCellX = cellIndex % cameraCells.EPKNNPPAMHK;
				int curCellY = cellIndex / cameraCells.EPKNNPPAMHK;
				// The bounds centre comes from the cell centre plus the terrain origin. The size
				// set in InitPoolData is kept.
				m_gpuCells[poolIndex].Bounds.center = cameraCells.JAEGCOALJCE[curCellX, curCellY] + terrainPos;
				m_gpuCells[poolIndex].ArgsComputeBuffer.SetData(m_indirectArgs);
				m_gpuCells[poolIndex].DetailComputeBuffer.SetData(m_cpuTempTRS, 0, 0, curOut);
				m_gpuCells[poolIndex].MaterialProperties.SetBuffer("detailBuffer", m_gpuCells[poolIndex].DetailComputeBuffer);
			}
			else
			{
				// Marks the slot as empty so DrawCellData skips it.
				m_gpuCells[poolIndex].InstanceCount = -1;
			}

			UnityEngine.Random.state = m_randomState;
		}

		/// <summary>
		/// activeCellsLength is the last valid index, not a count: -1 means nothing is active,
		/// which is why the loops run to length + 1. A cell is drawn only if its pool slot still
		/// holds that cell. After the ring pool wraps, m_cellToPoolIndex can point at a slot that
		/// was reused.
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
					if (m_gpuCells[m_cellToPoolIndex[activeCellsData[i].NPDEBPGNKDD]].Index != activeCellsData[i].NPDEBPGNKDD ||
						m_gpuCells[m_cellToPoolIndex[activeCellsData[i].NPDEBPGNKDD]].Count == -1)
						continue;

					var idx = m_cellToPoolIndex[activeCellsData[i].NPDEBPGNKDD];

					Gizmos.DrawWireCube(m_gpuCells[idx].Bounds.center, m_gpuCells[idx].Bounds.size);
				}
			}
			else
			{
				for (int j = 0; j < m_mat.Length; j++)
				{
					if (m_mat[j] != null)
					{
						if (DetailSettings.Zprime)
						{
							// The depth pre-pass is drawn per submesh before the colour pass, only
							// for cells nearer than m_maxZprimeDistSqr, and never casts shadows.
							for (int i = 0; i < activeCellsLength + 1; i++)
							{
								if (m_gpuCells[m_cellToPoolIndex[activeCellsData[i].NPDEBPGNKDD]].Index != activeCellsData[i].NPDEBPGNKDD ||
									m_gpuCells[m_cellToPoolIndex[activeCellsData[i].NPDEBPGNKDD]].Count == -1)
									continue;

								var idx = m_cellToPoolIndex[activeCellsData[i].NPDEBPGNKDD];
								if (activeCellsData[i].DistSqr < m_maxZprimeDistSqr)
								{
									Graphics.DrawMeshInstancedIndirect(
										DetailSettings.BAKOHKGIFEI,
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
							if (m_gpuCells[m_cellToPoolIndex[activeCellsData[i].NPDEBPGNKDD]].Index != activeCellsData[i].NPDEBPGNKDD ||
								m_gpuCells[m_cellToPoolIndex[activeCellsData[i].NPDEBPGNKDD]].Count == -1)
								continue;

							var idx = m_cellToPoolIndex[activeCellsData[i].NPDEBPGNKDD];

							Graphics.DrawMeshInstancedIndirect(
								DetailSettings.BAKOHKGIFEI,
								j,
								m_mat[j],
								m_gpuCells[idx].Bounds,
								m_gpuCells[idx].ArgsBuffer,
								j * 5 * 4,
								m_gpuCells[idx].MaterialProperties,
								DetailSettings.PMNOKPIMPCJ);
						}
					}
				}
			}

		}

		public void UpdateGPUCells(int overrideIndex)
		{
			var c = this.m_localCameraCells;
			CalculateCellItems(
				ref c.ActiveCellsDataCounter,
				ref c.ActiveCellsData,
				overrideIndex);
		}

		public void CleanReleaseData()
		{
			this.ReleaseGpuCells();
		}

		/// <summary>
		/// Allocates the pool once. It returns false if m_gpuCells already exists, so
		/// ReleaseGpuCells must run before re-initialising.
		/// </summary>
		internal bool InitPoolData(ref CoreCameraCellData cameraCells)
		{
			if (!InitCameraCells())
			{
				return false;
			}

			float c_riverSqr = DetailSettings.HNLHBIDHOLE * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
			float c_seaInnerBounds = DetailSettings.HNGBPPBHBHB * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
			float c_seaOuterBounds = DetailSettings.GMMBNMEALJH * FloraGlobals.Settings.ObjectGlobalDistanceModifier;

			if (m_gpuCells == null)
			{
				if (cameraCells.PLCHDGMHBGI)
				{
					// The pool size estimates how many cells fit in the ring between the inner
					// bound ± the cell radius, doubled and capped by the grid size. With an inner
					// bound of 50, radius 10 and cell size 10: (π·60² − π·40²)/100 ≈ 62.8 → 63, ×2
					// = 126, capped by e.g. 16² = 256 → 126 slots.
					var outerRadius = c_seaInnerBounds + cameraCells.EPNIEGPOHMP;
					var innerRadius = Mathf.Max(c_seaInnerBounds - cameraCells.EPNIEGPOHMP, 0f);
					var outerArea = outerRadius * outerRadius * Mathf.PI;
					var innerArea = innerRadius * innerRadius * Mathf.PI;
					var cellsNeeded = (int)Mathf.Ceil((outerArea - innerArea) / (cameraCells.ANBJOGFFAKB * cameraCells.ANBJOGFFAKB));
					var limit = Mathf.Max(cameraCells.EPKNNPPAMHK * cameraCells.EPKNNPPAMHK, 4);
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

			// The grid resolution per side scales with cell size relative to 100 units and is at
			// least 2. For example 20 × 1 × (50/100) = 10, which gives 100 candidates, and
			// m_cpuTempTRS and each DetailBuffer are sized to that worst case.
			m_density = Math.Max((int)(m_detailScriptableObject.HECHBIMNGHF * FloraGlobals.Settings.ObjectGlobalDensityModifier * (cameraCells.ANBJOGFFAKB / 100f)), 2);
			m_poolCounter = -1;
			m_cellToPoolIndex = new int[cameraCells.EPKNNPPAMHK * cameraCells.EPKNNPPAMHK];
			m_cpuTempTRS = new CPUTempTRS[m_density * m_density];
			// 5 uints per submesh: index count, instance count, start index, base vertex, start
			// instance. The start instance slot is left at 0 from allocation.
			m_indirectArgs = new uint[5 * DetailSettings.GKOIHPDENNP.Length];
			int i;
			// indirect args
			for (i = 0; i < DetailSettings.GKOIHPDENNP.Length; i++)
			{
				m_indirectArgs[i * 5] = DetailSettings.BAKOHKGIFEI.GetIndexCount(i);
				m_indirectArgs[(i * 5) + 1] = 0;
				m_indirectArgs[(i * 5) + 2] = DetailSettings.BAKOHKGIFEI.GetIndexStart(i);
				m_indirectArgs[(i * 5) + 3] = DetailSettings.BAKOHKGIFEI.GetBaseVertex(i);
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
				// 128 bytes matches sizeof(CPUTempTRS), two 4x4 float matrices.
				m_gpuCells[i].DetailComputeBuffer = new ComputeBuffer(m_density * m_density, 128);
				m_gpuCells[i].ArgsComputeBuffer = new ComputeBuffer(DetailSettings.GKOIHPDENNP.Length,
				m_indirectArgs.Length * 4, ComputeBufferType.IndirectArguments);
				m_gpuCells[i].CellBounds = new Bounds(Vector3.zero, Vector3.one * cameraCells.ANBJOGFFAKB);
				m_gpuCells[i].MaterialProperties = new MaterialPropertyBlock();
			}

			m_mat = new Material[m_detailScriptableObject.GKOIHPDENNP.Length];
			for (i = 0; i < m_detailScriptableObject.GKOIHPDENNP.Length; i++)
			{
				if (m_detailScriptableObject.GKOIHPDENNP[i] == null)
				{
					Debug.Log(string.Concat("Flora: ",
					m_detailScriptableObject.name,
					" attempted to render with null material"));
					continue;
				}
				//Copy
				m_mat[i] = new Material(m_detailScriptableObject.GKOIHPDENNP[i]);
				m_mat[i].shader = m_detailScriptableObject.GKOIHPDENNP[i].shader;
				// The colours are uploaded with RGB doubled and alpha unchanged.
				m_mat[i].SetColor("_ColorA", new Color(
						DetailSettings.ILDBLEHDBAP.r * 2.0f,
						m_detailScriptableObject.ILDBLEHDBAP.g * 2.0f,
						m_detailScriptableObject.ILDBLEHDBAP.b * 2.0f,
						m_detailScriptableObject.ILDBLEHDBAP.a));
				m_mat[i].SetColor("_ColorB", new Color(
						DetailSettings.MFFNAELOMGM.r * 2.0f,
						m_detailScriptableObject.MFFNAELOMGM.g * 2.0f,
						m_detailScriptableObject.MFFNAELOMGM.b * 2.0f,
						m_detailScriptableObject.MFFNAELOMGM.a));
				m_mat[i].SetVector("_detailBehaviorData", new Vector4(
						c_seaInnerBounds,
						m_detailScriptableObject.ICGDKBEKFAF,
						c_riverSqr,
						m_detailScriptableObject.HNJEEDMFFDF));
				m_mat[i].renderQueue = m_detailScriptableObject.GKOIHPDENNP[i].renderQueue + m_detailScriptableObject.OCCHEAKDLGG;
			}
			if (m_detailScriptableObject.Zprime && m_detailScriptableObject.CLHGCIIMIGK != null)
			{
				m_zPrimeMat = new Material[m_detailScriptableObject.GKOIHPDENNP.Length];
				for (i = 0; i < m_detailScriptableObject.GKOIHPDENNP.Length; i++)
				{
					if (m_detailScriptableObject.GKOIHPDENNP[i] != null)
					{
						//Copy
						m_zPrimeMat[i] = new Material(m_detailScriptableObject.GKOIHPDENNP[i]);
						m_zPrimeMat[i].shader = DetailSettings.ZprimeShader;
						m_zPrimeMat[i].SetColor("_ColorA", new Color(
								DetailSettings.ILDBLEHDBAP.r * 2.0f,
								m_detailScriptableObject.ILDBLEHDBAP.g * 2.0f,
								m_detailScriptableObject.ILDBLEHDBAP.b * 2.0f,
								m_detailScriptableObject.ILDBLEHDBAP.a));
						m_zPrimeMat[i].SetColor("_ColorB", new Color(
								DetailSettings.MFFNAELOMGM.r * 2.0f,
								m_detailScriptableObject.MFFNAELOMGM.g * 2.0f,
								m_detailScriptableObject.MFFNAELOMGM.b * 2.0f,
								m_detailScriptableObject.MFFNAELOMGM.a));
						m_zPrimeMat[i].SetVector("_detailBehaviorData", new Vector4(
								c_seaInnerBounds,
								m_detailScriptableObject.ICGDKBEKFAF,
								c_riverSqr,
								m_detailScriptableObject.HNJEEDMFFDF));
						m_zPrimeMat[i].renderQueue = m_zPrimeMat[i].renderQueue + m_detailScriptableObject.OCCHEAKDLGG + m_detailScriptableObject.ZprimeDrawBias;
					}
				}
			}
			else
			{
				// When the pre-pass cannot be built, the flag is cleared on the shared settings
				// asset itself, so DrawCellData never reaches a missing m_zPrimeMat.
				m_detailScriptableObject.Zprime = false;
			}

			// A black debug colour is replaced by a random normalized one and written back to the
			// asset. This consumes global Random values.
			if (m_detailScriptableObject.DPAOEGAMDBM.r == 0.0f &&
				m_detailScriptableObject.DPAOEGAMDBM.g == 0.0f &&
				m_detailScriptableObject.DPAOEGAMDBM.b == 0.0f)
			{
				var randomDebugColor = new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				var randomDebugColorNormalized = randomDebugColor.normalized;
				m_detailScriptableObject.DPAOEGAMDBM = new Color(randomDebugColorNormalized.x, randomDebugColorNormalized.y, randomDebugColorNormalized.z, 1.0f);
			}

			// A zero value is filled with 25–50 % of the cell half-diagonal, also stored on the
			// asset.
			if (m_detailScriptableObject.BPDGIPDFCBK == 0.0f)
			{
				var extents = m_gpuCells[0].CellBounds.extents;
				var randomBladeLength = extents.magnitude * ((UnityEngine.Random.value * 0.5f + 0.5f) * 0.5f);
				m_detailScriptableObject.BPDGIPDFCBK = randomBladeLength;
			}


			// The squared distance limits are padded by the cell half-diagonal, so a cell whose
			// centre is slightly past the radius still counts.
			m_maxDistSqr = new Vector3(0, 0, c_seaInnerBounds + m_gpuCells[0].CellBounds.extents.magnitude).sqrMagnitude;
			m_maxZprimeDistSqr = new Vector3(0, 0, c_seaOuterBounds * FloraGlobals.Settings.ObjectGlobalDistanceModifier +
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

		public void RefreshMaterials()
		{
			this.RebuildMaterials();
		}

		/// <summary>
		/// Generates only cells that have no slot, or whose slot was since taken by another cell.
		/// Each generation advances the ring counter, so the oldest slot is recycled. overrideIndex
		/// replaces the layer only for cells never seen before.
		/// </summary>
		public void CalculateCellItems(
			ref int activeCellsLength,
			ref CoreFloraCellData[] activeCellsData,
			int overrideIndex = -1)
		{
			if (m_gpuCells == null || activeCellsData == null)
				return;

			for (int i = 0; i < activeCellsLength + 1; i++)
			{
				if (m_cellToPoolIndex[activeCellsData[i].NPDEBPGNKDD] == -1)
				{
					IncrementPoolCounter();
					var index = overrideIndex == -1 ? DetailSettings.CFHCJHJEJDI : overrideIndex;
					GenerateCellItems(
						ref m_localCameraCells,
						index,
						activeCellsData[i].NPDEBPGNKDD,
						GetPoolIndex());
					m_cellToPoolIndex[activeCellsData[i].NPDEBPGNKDD] = GetPoolIndex();
					m_gpuCells[GetPoolIndex()].CellIndex = activeCellsData[i].NPDEBPGNKDD;
				}
				else if (m_gpuCells[m_cellToPoolIndex[activeCellsData[i].NPDEBPGNKDD]].CellIndex != activeCellsData[i].NPDEBPGNKDD)
				{
					IncrementPoolCounter();
					GenerateCellItems(
						ref m_localCameraCells,
						DetailSettings.CFHCJHJEJDI,
						activeCellsData[i].NPDEBPGNKDD,
						GetPoolIndex());
					m_cellToPoolIndex[activeCellsData[i].NPDEBPGNKDD] = GetPoolIndex();
					m_gpuCells[GetPoolIndex()].CellIndex = activeCellsData[i].NPDEBPGNKDD;
				}
			}
		}

		private void IncrementPoolCounter()
		{
			m_poolCounter++;
		}

		public virtual bool InitPool() => this.InitPoolData(ref this.m_localCameraCells);

		/// <summary>
		/// Wraps the ever-increasing counter into the pool, so slot 0 is reused after m_poolSize
		/// generations.
		/// </summary>
		private int GetPoolIndex()
		{
			return m_poolCounter % m_poolSize;
		}

		/// <summary>
		/// Rebuilds the local active list from the target cell list. The local grid is KGCIPMGPFNF
		/// times finer per side. Each target cell within reach expands to a KGCIPMGPFNF ×
		/// KGCIPMGPFNF block of local cells, each kept only if it lies in the distance ring and
		/// passes the frustum test.
		/// </summary>
		public void UpdateLocalCameraCells()
		{
			m_localCameraCells.FEPCAECBCAD = -1;
			m_localCameraCells.FKHMOKLLBKM.SetAll(false);
			var targetCameraCells = m_terrainTileData.APIKJIINAAB;
			var targetPosAdjusted = this.m_terrainTileData.PCMEEBIDNKP.transform.position - this.m_terrainTileData.NAEOEGPGKPK.PEIGOPKNCIA;
			var c_riverSqr = DetailSettings.HNLHBIDHOLE * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
			var c_seaInnerBounds = DetailSettings.HNGBPPBHBHB * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
			var c_seaOuterBounds = new Vector2(c_seaInnerBounds + this.m_localCameraCells.EPNIEGPOHMP, 0.0f).sqrMagnitude;
			// The inner-hole distance is squared but keeps its sign. When the hole radius is
			// smaller than the cell radius it becomes negative, and the distSqr > innerHoleDist
			// test passes for every cell.
			var innerHoleDistTmp = c_riverSqr - this.m_localCameraCells.EPNIEGPOHMP;
			var innerHoleSign = Mathf.Sign(innerHoleDistTmp);
			var innerHoleDist = new Vector2(c_riverSqr - this.m_localCameraCells.EPNIEGPOHMP, 0.0f).sqrMagnitude * innerHoleSign;
			var generatorInnerBounds = new Vector2(c_seaInnerBounds + targetCameraCells.EPNIEGPOHMP, 0.0f).sqrMagnitude;
			for (int i = 0; i < targetCameraCells.ActiveCellsDataCounter + 1; i++)
			{
				//Checking if we need to generate the cell keeps it vs culling it later
				var c = (float)targetCameraCells.ActiveCellsData[i].NPDEBPGNKDD / targetCameraCells.EPKNNPPAMHK;
				var y = Mathf.FloorToInt(c);
				var fg = c - y;
				var cY = targetCameraCells.ActiveCellsData[i].NPDEBPGNKDD / targetCameraCells.EPKNNPPAMHK;
				var cX = targetCameraCells.ActiveCellsData[i].NPDEBPGNKDD - cY * targetCameraCells.EPKNNPPAMHK;
				var distSqrTmp = (targetCameraCells.JAEGCOALJCE[cX, cY] - targetPosAdjusted).sqrMagnitude;
				if (distSqrTmp < generatorInnerBounds)
				{
					// Maps the target cell to the first local index of its block. With 4 target
					// cells per side and KGCIPMGPFNF 2 (8 local per side), target 6 gives c = 1.5,
					// y = 1, fg = 0.5 → 1·8·2 + 4 = 20, which is local row 2, column 4.
					var Index = y * this.m_localCameraCells.EPKNNPPAMHK * DetailSettings.KGCIPMGPFNF + (int)(fg * this.m_localCameraCells.EPKNNPPAMHK);
					for (int j = 0; j < DetailSettings.KGCIPMGPFNF; j++)
					{
						for (int k = 0; k < DetailSettings.KGCIPMGPFNF; k++)
						{
							var i2 = Index + k + j * this.m_localCameraCells.EPKNNPPAMHK;
							cY = i2 / this.m_localCameraCells.EPKNNPPAMHK;
							cX = i2 - cY * this.m_localCameraCells.EPKNNPPAMHK;
							var distSqr = (this.m_localCameraCells.JAEGCOALJCE[cX, cY] - targetPosAdjusted).sqrMagnitude;
							if (distSqr < c_seaOuterBounds &&
								distSqr > innerHoleDist)
							{

								if (FrustumSphereTest(
									m_terrainTileData.GNLGJGJGCLP,
									this.m_localCameraCells.JAEGCOALJCE[cX, cY] + this.m_terrainTileData.NAEOEGPGKPK.PEIGOPKNCIA,
									m_localCameraCells.EPNIEGPOHMP))
								{
									this.m_localCameraCells.FEPCAECBCAD++;

									this.m_localCameraCells.IJHBLDEPLMJ[this.m_localCameraCells.FEPCAECBCAD].NPDEBPGNKDD = i2;
									this.m_localCameraCells.IJHBLDEPLMJ[this.m_localCameraCells.FEPCAECBCAD].DistSqr = distSqr;
									this.m_localCameraCells.FKHMOKLLBKM.Set(i2, true);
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
		/// Lists, for each coarse cell, subdivisions consecutive indices starting at
		/// subdivisions·index. For example with 2, cell 3 gives {6, 7}.
		/// </summary>
		private CoreDetailObjectData.IndexTable[] BuildIndexTable(int cellsPerSide, int subdivisions)
		{
			CoreDetailObjectData.IndexTable[] gameObject = new CoreDetailObjectData.IndexTable[cellsPerSide * cellsPerSide];

			for (int index = 0; index < gameObject.Length; index++)
			{
				int base2 = subdivisions * index;
				gameObject[index].SubIndex = new int[subdivisions];
				for (int num = 0; num < subdivisions; num++)
				{
					gameObject[index].SubIndex[num] = base2 + num;
				}
			}

			return gameObject;
		}

		/// <summary>
		/// Finite-difference normal of the Perlin field used for density, with the same step as
		/// GetTerrainNormal. It is flipped when FIENHIPENOF inverts the noise, so the slope follows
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
			float sampleY = (x + xFraction) * sampleScaleX * m_detailScriptableObject.NEHFEJFKPJM;
			float sampleZ = (z + zFraction) * sampleScaleZ * m_detailScriptableObject.NEHFEJFKPJM;
			float yX = Mathf.PerlinNoise(sampleY + 0.001f * m_localCameraCells.ANBJOGFFAKB, sampleZ);
			float zY = Mathf.PerlinNoise(sampleY, sampleZ + 0.001f * m_localCameraCells.ANBJOGFFAKB);
			Vector3 tangentY = new Vector3(0.001f * m_localCameraCells.ANBJOGFFAKB, (yX - centerNoise) * scaleX, 0f);
			Vector3 bitangentZ = new Vector3(0f, (zY - centerNoise) * scaleY, 0.001f * m_localCameraCells.ANBJOGFFAKB);
			Vector3 normal = Vector3.Cross(bitangentZ, tangentY);

			if (m_detailScriptableObject.FIENHIPENOF)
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

		public void Draw()
		{
			var c = this.m_localCameraCells;
			this.DrawCellData(
				ref c.ActiveCellsDataCounter,
				ref c.ActiveCellsData);
		}

		/// <summary>
		/// Rebuilds only in play mode inside the editor with a non-empty grid. A null material
		/// stops the rebuild at that submesh, and later entries stay null.
		/// </summary>
		internal void RebuildMaterials()
		{
			if (Application.isPlaying && Application.isEditor && m_terrainTileData.APIKJIINAAB.EPKNNPPAMHK != 0)
			{
				if (m_detailScriptableObject.GKOIHPDENNP == null)
				{
					return;
				}

				float c_riverSqr = DetailSettings.HNLHBIDHOLE * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
				float c_seaInnerBounds = DetailSettings.HNGBPPBHBHB * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
				float c_seaOuterBounds = DetailSettings.GMMBNMEALJH * FloraGlobals.Settings.ObjectGlobalDistanceModifier;

				m_mat = new Material[m_detailScriptableObject.GKOIHPDENNP.Length];
				for (int i = 0; i < m_detailScriptableObject.GKOIHPDENNP.Length; i++)
				{
					if (m_detailScriptableObject.GKOIHPDENNP[i] == null)
					{
						return;
					}
					//Copy
					m_mat[i] = new Material(m_detailScriptableObject.GKOIHPDENNP[i]);
					m_mat[i].shader = m_detailScriptableObject.GKOIHPDENNP[i].shader;
					m_mat[i].SetColor("_ColorA", new Color(
							DetailSettings.ILDBLEHDBAP.r * 2.0f,
							m_detailScriptableObject.ILDBLEHDBAP.g * 2.0f,
							m_detailScriptableObject.ILDBLEHDBAP.b * 2.0f,
							m_detailScriptableObject.ILDBLEHDBAP.a));
					m_mat[i].SetColor("_ColorB", new Color(
							DetailSettings.MFFNAELOMGM.r * 2.0f,
							m_detailScriptableObject.MFFNAELOMGM.g * 2.0f,
							m_detailScriptableObject.MFFNAELOMGM.b * 2.0f,
							m_detailScriptableObject.MFFNAELOMGM.a));
					m_mat[i].SetVector("_detailBehaviorData", new Vector4(
							c_seaInnerBounds,
							m_detailScriptableObject.ICGDKBEKFAF,
							c_riverSqr,
							m_detailScriptableObject.HNJEEDMFFDF));
					m_mat[i].renderQueue = m_detailScriptableObject.GKOIHPDENNP[i].renderQueue + m_detailScriptableObject.OCCHEAKDLGG;
				}
				if (m_detailScriptableObject.Zprime && m_detailScriptableObject.CLHGCIIMIGK != null)
				{
					for (int i = 0; i < m_detailScriptableObject.GKOIHPDENNP.Length; i++)
					{
						//Copy
						m_zPrimeMat[i] = new Material(m_detailScriptableObject.GKOIHPDENNP[i]);
						m_zPrimeMat[i].shader = DetailSettings.ZprimeShader;
						m_zPrimeMat[i].SetColor("_ColorA", new Color(
								DetailSettings.ILDBLEHDBAP.r * 2.0f,
								m_detailScriptableObject.ILDBLEHDBAP.g * 2.0f,
								m_detailScriptableObject.ILDBLEHDBAP.b * 2.0f,
								m_detailScriptableObject.ILDBLEHDBAP.a));
						m_zPrimeMat[i].SetColor("_ColorB", new Color(
								DetailSettings.MFFNAELOMGM.r * 2.0f,
								m_detailScriptableObject.MFFNAELOMGM.g * 2.0f,
								m_detailScriptableObject.MFFNAELOMGM.b * 2.0f,
								m_detailScriptableObject.MFFNAELOMGM.a));
						m_zPrimeMat[i].SetVector("_detailBehaviorData", new Vector4(
								c_seaOuterBounds,
								m_detailScriptableObject.ICGDKBEKFAF,
								c_riverSqr,
								m_detailScriptableObject.HNJEEDMFFDF));
						m_zPrimeMat[i].renderQueue = m_zPrimeMat[i].renderQueue + m_detailScriptableObject.OCCHEAKDLGG - m_detailScriptableObject.ZprimeDrawBias;
					}
				}
			}
		}

		/// <summary>
		/// Releases both buffers of every slot and drops the array, which lets InitPoolData
		/// allocate again.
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
