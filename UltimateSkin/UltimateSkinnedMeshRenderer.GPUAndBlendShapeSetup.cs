/*
 * Sets up the GPU skinning resources and manages blend shapes for this skinned mesh renderer.
 * InitGPU loads three compute shaders, looks up their kernels, checks the mesh's vertex stream
 * layouts and uploads the read-only per-vertex and per-bone data into compute buffers; CleanupGPU
 * releases the same set and clears the init flag so the pair can be run again.
 * SyncNormalsTangentsOption turns the normals/tangents option into the two skin flags and writes
 * or prepares the matching mesh data. Blend shapes from the mesh's own list and from runtime data
 * banks report value changes into a shared set and list of pending changes, are linked to the
 * shapes that control them by id, and are reset to the starting vertex and bone state when a bank
 * is unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Jobs;
using UnityEngine.Rendering;

namespace UltimateSkin
{
    public partial class UltimateSkinnedMeshRenderer : MonoBehaviour
    {
        /// <summary>
        /// Runs its body only while _didInitGPU is false, so repeated calls do nothing until
        /// CleanupGPU clears the flag. Any missing shader, missing kernel or unsupported stride
        /// throws before the flag is set, so a failed call leaves the component uninitialized and a
        /// later call starts over.
        /// </summary>
        protected void InitGPU()
        {
            if(!_didInitGPU) {

                //-----------------------
                //compute shaders loading:

                GPUSkinShader = Resources.Load<ComputeShader>("SkinningGPU");
                // Resources.Load returns null when no compute shader of that name exists in a
                // Resources folder, so each of the three shaders is checked right after loading.
                if(GPUSkinShader == null) {
                    throw new Exception("SkinningGPU compute shader could not be found");
                }

                GPUMotionVectorsShader = Resources.Load<ComputeShader>("MotionVectorsGPU");
                if (GPUMotionVectorsShader == null) {
                    throw new Exception("MotionVectorsGPU compute shader could not be found");
                }

                GPUBoundsShader = Resources.Load<ComputeShader>("BoundsGPU");
                if(GPUBoundsShader == null) {
                    throw new Exception("BoundsGPU compute shader could not be found");
                }

                //-----------------------
                //SkinningGPU kernels:

                GPUSkinPositionsKernel = GPUSkinShader.FindKernel("CalculateSkinDQSPositions");
                // FindKernel is checked against -1 for each of the five kernels, so a shader that
                // loads but lacks a kernel fails here rather than at dispatch time.
                if(GPUSkinPositionsKernel == -1) {
                    throw new Exception("CalculateSkinDQSPositions kernel not found in SkinningGPU compute shader");
                }

                GPUSkinPositionsNormalsKernel = GPUSkinShader.FindKernel("CalculateSkinDQSPositionsNormals");
                if (GPUSkinPositionsNormalsKernel == -1) {
                    throw new Exception("CalculateSkinDQSPositionsNormals kernel not found in SkinningGPU compute shader");
                }

                GPUSkinPositionsNormalsTangentsKernel = GPUSkinShader.FindKernel("CalculateSkinDQSPositionsNormalsTangents");
                if(GPUSkinPositionsNormalsTangentsKernel == -1) {
                    throw new Exception("CalculateSkinDQSPositionsNormalsTangents kernel not found in SkinningGPU compute shader");
                }

                //-----------------------
                //MotionVectorsGPU kernel:

                GPUMotionVectorsKernel = GPUMotionVectorsShader.FindKernel("CalculateMotionVectors");
                if(GPUMotionVectorsKernel == -1) {
                    throw new Exception("CalculateMotionVectors kernel not found in MotionVectorsGPU compute shader");
                }

                //-----------------------
                //BoundsGPU kernel:

                GPUBoundsKernel = GPUBoundsShader.FindKernel("CalculateBounds");
                if(GPUBoundsKernel == -1) {
                    throw new Exception("CalculateBounds kernel not found in BoundsGPU compute shader");
                }

                //-----------------------

                numSkinThreadGroups = startingPositions.Length / skinThreadGroupSize;
                if(startingPositions.Length % skinThreadGroupSize != 0) {
                    numSkinThreadGroups += 1;
                }

                //setup GPU-specific mesh buffers
                skinnedMesh.vertexBufferTarget = GraphicsBuffer.Target.Vertex | GraphicsBuffer.Target.CopySource | GraphicsBuffer.Target.Raw;
                // GetVertexBuffer hands back a GraphicsBuffer handle that this component owns and
                // must Release, which CleanupGPU and the stride-failure path do.
                vertexDataBuffer = skinnedMesh.GetVertexBuffer(0);
                // Same count and stride as the mesh's stream 0, and filled by CopyBuffer straight
                // away so it starts with the current vertex data instead of uninitialized memory.
                lastVertexDataBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Vertex | GraphicsBuffer.Target.CopyDestination | GraphicsBuffer.Target.Raw, vertexDataBuffer.count, vertexDataBuffer.stride);
                Graphics.CopyBuffer(vertexDataBuffer, lastVertexDataBuffer);
                // A second copy of stream 0 with the same size, also seeded from the current
                // vertex data.
                boundsVertexDataBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Vertex | GraphicsBuffer.Target.CopyDestination | GraphicsBuffer.Target.Raw, vertexDataBuffer.count, vertexDataBuffer.stride);
                Graphics.CopyBuffer(vertexDataBuffer, boundsVertexDataBuffer);
                int vertexDataBufferStride = vertexDataBuffer.stride;

                //check if buffers are supported compared to GPU vertex formats
                if(vertexDataBufferStride != 40) {
                    vertexDataBuffer.Release();
                    vertexDataBuffer = null;

                    // Prints the mesh's vertex buffer formats first, so the exception below can
                    // point the user to that log.
                    MeshUtilities.GetMeshVertexBufferFormat(skinnedMesh, meshSetDataOption, true);

                    throw new Exception($"GPU Skin Shader expects vertex buffer (stream 0) to be in position/normal/tangent format with 40 bytes stride, " +
                        $"but stride is {vertexDataBufferStride}. " +
                        $"See debug print before this error for information on mesh vertex buffer formats");
                }

                //for Motion Vectors, setup uv buffer and lastPositionsGPU
                if(ShouldComputeMotionVectors) {
                    // Stream 1 is fetched only when motion vectors are enabled; otherwise
                    // uvDataBuffer stays null, which CleanupGPU checks for.
                    uvDataBuffer = skinnedMesh.GetVertexBuffer(1);
                    int uvDataBufferStride = uvDataBuffer.stride;
                    // On a wrong uv stride both handles fetched from the mesh are released before
                    // throwing, so no mesh buffer handle is left open by this failure.
                    if (uvDataBufferStride != 20) {
                        vertexDataBuffer.Release();
                        vertexDataBuffer = null;
                        uvDataBuffer.Release();
                        uvDataBuffer = null;
                        throw new Exception($"GPU Motion Vectors Shader expects uv buffer (stream 1) to be in uv0/uv5 format with 20 bytes stride, " +
                            $"but stride is {uvDataBufferStride}. " +
                            $"See debug print before this error for information on mesh vertex buffer formats");
                    }

                    // Seeded with the starting positions so the first motion-vector pass compares
                    // against the rest pose, not against zeros.
                    lastPositionsGPU = new ComputeBuffer(startingPositions.Length, 3 * sizeof(float));
                    lastPositionsGPU.SetData(startingPositions);
                }

                //setup read-only buffers (GPU-specific)
                bonesPerVertexGPU = new ComputeBuffer(bonesPerVertex.Length, sizeof(uint));
                // Each per-vertex bone count is widened into a uint array so every element fills
                // the 4-byte stride of bonesPerVertexGPU.
                uint[] bonesPerVertexUint = new uint[bonesPerVertex.Length];
                for(int i = 0; i < bonesPerVertex.Length; i++) {
                    bonesPerVertexUint[i] = bonesPerVertex[i];
                }
                bonesPerVertexGPU.SetData(bonesPerVertexUint);

                // Each bone weight entry is stored as one float plus one int, 8 bytes per element.
                boneWeightsGPU = new ComputeBuffer(boneWeights.Length, sizeof(float) + sizeof(int));
                boneWeightsGPU.SetData(boneWeights);

                boneWeightsIndicesGPU = new ComputeBuffer(startingPositions.Length, sizeof(int));
                // Builds an exclusive prefix sum of bonesPerVertex, giving each vertex the index
                // of its first entry in the flat boneWeights buffer. With bone counts 2, 1, 3 the
                // start indices come out as 0, 2, 3, and the running total ends at 6, the length
                // boneWeights must have.
                int startingIndex = 0;
                int[] boneWeightsIndices = new int[startingPositions.Length];
                for(int i = 0; i < startingPositions.Length; i++) {
                    boneWeightsIndices[i] = startingIndex;
                    startingIndex += bonesPerVertex[i];
                }
                boneWeightsIndicesGPU.SetData(boneWeightsIndices);

                startingPositionsGPU = new ComputeBuffer(startingPositions.Length, 3 * sizeof(float));
                startingPositionsGPU.SetData(startingPositions);
                // Normals are float3 (12 bytes) and tangents float4 (16 bytes), matching the
                // Vector3 and Vector4 element sizes uploaded by SetData.
                startingNormalsGPU = new ComputeBuffer(startingNormals.Length, 3 * sizeof(float));
                startingNormalsGPU.SetData(startingNormals);
                startingTangentsGPU = new ComputeBuffer(startingTangents.Length, 4 * sizeof(float));
                startingTangentsGPU.SetData(startingTangents);

                // Each bone change entry takes eight floats; the buffer is sized from
                // boneChangeDQs so it holds one entry per element of that array.
                boneChangeDQsGPU = new ComputeBuffer(boneChangeDQs.Length, 8 * sizeof(float));
                boneChangeDQsGPU.SetData(boneChangeDQs);

                //bounds buffer
                boundsBuffer = new ComputeBuffer(1, 3 * 2 * sizeof(float));

                // Set last, after every buffer exists, so CleanupGPU can release each non-optional
                // buffer without null checks.
                _didInitGPU = true;
            }
        }

        /// <summary>
        /// Releases everything InitGPU created and nulls each field so stale handles cannot be
        /// used; does nothing unless InitGPU completed.
        /// </summary>
        protected void CleanupGPU()
        {
            if(_didInitGPU) {
                //GPU-specific mesh buffers
                vertexDataBuffer.Release();
                vertexDataBuffer = null;
                lastVertexDataBuffer.Release();
                lastVertexDataBuffer = null;
                boundsVertexDataBuffer.Release();
                boundsVertexDataBuffer = null;
                // The uv buffer and the previous-positions buffer exist only when motion vectors
                // were enabled at init, so they are released only if present.
                if (!(uvDataBuffer is null)) {
                    uvDataBuffer.Release();
                    uvDataBuffer = null;
                }
                //Motion Vectors
                if (!(lastPositionsGPU is null)) {
                    lastPositionsGPU.Release();
                    lastPositionsGPU = null;
                }

                //GPU-specific read-only buffers
                bonesPerVertexGPU.Release();
                bonesPerVertexGPU = null;
                boneWeightsGPU.Release();
                boneWeightsGPU = null;
                boneWeightsIndicesGPU.Release();
                boneWeightsIndicesGPU = null;
                startingPositionsGPU.Release();
                startingPositionsGPU = null;
                startingNormalsGPU.Release();
                startingNormalsGPU = null;
                startingTangentsGPU.Release();
                startingTangentsGPU = null;
                boneChangeDQsGPU.Release();
                boneChangeDQsGPU = null;

                //bounds buffer
                boundsBuffer.Release();
                boundsBuffer = null;
                // Cleared with the buffers so no bounds request state from before cleanup carries
                // into a later InitGPU.
                asyncGPUBoundsRequestWasScheduled = false;

                _didInitGPU = false;
            }
        }

        #region Normals and Tangents

        /// <summary>
        /// Builds the aux data from sharedMesh when one is assigned; the recalculate branch of
        /// SyncNormalsTangentsOption needs it and logs an error when it is missing.
        /// </summary>
        public void CreateAuxData()
        {
            if (sharedMesh != null){
                auxData = UltimateSkinnedMeshRendererAuxData.CreateNewAuxData(sharedMesh);
            }
        }

        public bool SkinNormals { get { return _skinNormals; } }
        public bool SkinTangents { get { return _skinTangents; } }

        /// <summary>
        /// Maps _normalsTangentsOption onto _skinNormals and _skinTangents. Any channel the mesh
        /// has that will not be skinned is reset to its starting values, so the mesh does not keep
        /// normals or tangents left over from an earlier option.
        /// </summary>
        protected void SyncNormalsTangentsOption()
        {
            //_skinNormals & _skinTangents

            switch (_normalsTangentsOption) {
                case NormalsTangentsProcessing.None:
                    _skinNormals = false;
                    _skinTangents = false;
                    if (skinnedMesh != null && MeshHasNormals) {
                        // The update flags skip bounds recalculation, index validation, user
                        // notification and bone-bound reset, so restoring a channel does only the
                        // data write.
                        skinnedMesh.SetNormals(startingNormals, 0, skinnedMesh.vertexCount, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds);
                    }
                    if (skinnedMesh != null && MeshHasTangents) {
                        skinnedMesh.SetTangents(startingTangents, 0, skinnedMesh.vertexCount, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds);
                    }
                    break;
                // Normals will be written by skinning, so only tangents are restored here.
                case NormalsTangentsProcessing.SkinNormals:
                    _skinNormals = true;
                    _skinTangents = false;
                    if (skinnedMesh != null && MeshHasTangents) {
                        skinnedMesh.SetTangents(startingTangents, 0, skinnedMesh.vertexCount, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds);
                    }
                    break;
                // Both channels are produced by skinning, so nothing is written back to the mesh.
                case NormalsTangentsProcessing.SkinNormalsAndTangents:
                    _skinNormals = true;
                    _skinTangents = true;
                    break;
                // Both skin flags are off because both channels are rebuilt from geometry instead.
                // The starting values are written first, then the recalculators are created if
                // needed.
                case NormalsTangentsProcessing.RecalculateNormalsAndTangents:
                    _skinNormals = false;
                    _skinTangents = false;
                    if (skinnedMesh != null) {
                        if (MeshHasNormals) {
                            skinnedMesh.SetNormals(startingNormals, 0, skinnedMesh.vertexCount, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds);
                        }
                        if (MeshHasTangents) {
                            skinnedMesh.SetTangents(startingTangents, 0, skinnedMesh.vertexCount, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds);
                        }
                        if (auxData != null) {
                            // Each recalculator is built only when its field is null, so later
                            // calls reuse the existing instance and keep the settings it was
                            // created with.
                            if (recalculateNormals is null) {
                                bool forceUseAngleWeightedNormals = _forceUseAngleWeightedNormals;
                                // Normals use the base-vertex quad and triangle adjacency plus the
                                // base-to-UV vertex map from the aux data, along with the process
                                // option and the angle-weighted flag.
                                recalculateNormals = new RecalculateNormals(auxData.baseQuads, auxData.baseVertQuads, auxData.baseVertQuadsOffsets, auxData.baseVertQuadsStartIndices, auxData.baseVertQuadCounts, auxData.baseTriangles, auxData.baseVertTriangles, auxData.baseVertTrianglesOffsets, auxData.baseVertTrianglesStartIndices, auxData.baseVertTriangleCounts, auxData.baseToUVVertexMap, _processOptionChoice, forceUseAngleWeightedNormals);
                                recalculateNormals.innerLoopBatchCount = innerLoopBatchCount;
                            }
                            if (recalculateTangents is null) {
                                // Tangents use the UV-vertex adjacency and the mesh's current uv
                                // array, since tangent directions depend on UV layout.
                                recalculateTangents = new RecalculateTangents(auxData.UVQuads, auxData.UVVertQuads, auxData.UVVertQuadsStartIndices, auxData.UVVertQuadCounts, auxData.UVTriangles, auxData.UVVertTriangles, auxData.UVVertTrianglesStartIndices, auxData.UVVertTriangleCounts, skinnedMesh.uv, _processOptionChoice);
                                recalculateTangents.innerLoopBatchCount = innerLoopBatchCount;
                            }
                        }
                        else {
                            Debug.LogError("Aux Data is null. Cannot recalculate normals and tangents");
                        }
                    }
                    break;
            }
        }
        #endregion

        #region BlendShapes

        /// <summary>
        /// The set and the list always change together: the set gives a fast membership test and
        /// the list keeps shapes in the order their first change arrived.
        /// </summary>
        protected void ResetChangedBlendShapes()
        {
            changedBlendShapesHash.Clear();
            changedBlendShapes.Clear();
        }

        /// <summary>
        /// Handler for each shape's SetValueChanged event. A shape is queued at most once until the
        /// pending changes are reset, however many times its value changes.
        /// </summary>
        protected void OnBlendShapeValueChanged(UltimateBlendShape ultimateBlendShape, float newValue)
        {
            if (!changedBlendShapesHash.Contains(ultimateBlendShape)) {
                changedBlendShapesHash.Add(ultimateBlendShape);
                changedBlendShapes.Add(ultimateBlendShape);
            }
        }

        /// <summary>
        /// Only in play mode, and only for a non-null bank with data that is not already loaded,
        /// creates one runtime shape per new Uid, wires its events, adds it to the lookups, links
        /// controlled-by formulas across all runtime shapes and raises blendShapesListChanged.
        /// </summary>
        public void LoadRuntimeBlendShapeDataBank(UltimateBlendShapeDataBank blendShapeDataBank)
        {
            // The existing changed-shape set and list are kept, so pending change entries
            // survive the bank load.
            HashSet<UltimateBlendShape> pendingChangedHash = changedBlendShapesHash;
            List<UltimateBlendShape> pendingChanged = changedBlendShapes;
            // Also creates runtimeBlendShapesLookup in play mode if it does not exist yet, which
            // the ContainsKey check below depends on.
            InitBlendShapesLookups();
            if (!(pendingChangedHash is null) && !(pendingChanged is null)) {
                changedBlendShapesHash = pendingChangedHash;
                changedBlendShapes = pendingChanged;
            }

            if (Application.isPlaying) {
                if (blendShapeDataBank != null && !(blendShapeDataBank.blendShapesData is null) && !runtimeBlendShapesLookup.ContainsKey(blendShapeDataBank)) {
                    Dictionary<string, UltimateBlendShape> newRuntimeBlendShapes = new Dictionary<string, UltimateBlendShape>();
                    List<UltimateBlendShape> newRuntimeBlendShapesList = new List<UltimateBlendShape>();

                    // The index advances for every entry, skipped or not, so each shape gets the
                    // position of its data in blendShapesData. With entries A, B, A the shapes get
                    // indices 0 and 1, and the second A is skipped.
                    int index = 0;
                    foreach (UltimateBlendShapeData blendShapeData in blendShapeDataBank.blendShapesData) {
                        // An entry is skipped when GetBlendShape already returns a shape for its
                        // Uid, or when the same Uid appeared earlier in this bank.
                        if (GetBlendShape(blendShapeData.Uid) == null && !newRuntimeBlendShapes.ContainsKey(blendShapeData.Uid)) {
                            UltimateBlendShape newBlendShape = new UltimateBlendShape(blendShapeDataBank, index);
                            newRuntimeBlendShapes.Add(blendShapeData.Uid, newBlendShape);
                            newRuntimeBlendShapesList.Add(newBlendShape);

                            newBlendShape.SetValueChanged += OnBlendShapeValueChanged;

                            if (_enableBlendShapeFormulas) {
                                if (newBlendShape.HasControlOtherBlendShapeFormulas) {
                                    // Formula wiring happens only when formulas are enabled, and
                                    // only for shapes that have formulas controlling other shapes.
                                    newBlendShape.SetOtherBlendShapeValue += SetBlendShapeValueById;
                                }
                            }

                            newBlendShape.InitRuntime();
                        }
                        else {
                            Debug.Log("Skipping add of blend shape " + blendShapeData.Uid + " " + blendShapeData.Name + " because it already exists");
                        }

                        index++;
                    }

                    // The bank maps to exactly the shapes created here, which is what
                    // UnloadRuntimeBlendShapeDataBank later tears down.
                    runtimeBlendShapesLookup.Add(blendShapeDataBank, newRuntimeBlendShapesList);
                    if(runtimeBlendShapeUIDToBlendShape is null) {
                        runtimeBlendShapeUIDToBlendShape = new Dictionary<string, UltimateBlendShape>();
                    }
                    if (runtimeBlendShapeNameToBlendShape is null) {
                        runtimeBlendShapeNameToBlendShape = new Dictionary<string, UltimateBlendShape>();
                    }
                    if (runtimeBlendShapeIdToBlendShape is null) {
                        runtimeBlendShapeIdToBlendShape = new Dictionary<string, UltimateBlendShape>();
                    }
                    // First one wins on each key: a name or id already taken by an earlier runtime
                    // shape is not overwritten. Id and LongId share one dictionary, and empty ids
                    // are left out.
                    foreach (UltimateBlendShape newBlendShape in newRuntimeBlendShapesList) {
                        if (!runtimeBlendShapeUIDToBlendShape.ContainsKey(newBlendShape.Uid)) {
                            runtimeBlendShapeUIDToBlendShape.Add(newBlendShape.Uid, newBlendShape);
                        }
                        if (!runtimeBlendShapeNameToBlendShape.ContainsKey(newBlendShape.Name)) {
                            runtimeBlendShapeNameToBlendShape.Add(newBlendShape.Name, newBlendShape);
                        }
                        if(!string.IsNullOrEmpty(newBlendShape.Id) && !runtimeBlendShapeIdToBlendShape.ContainsKey(newBlendShape.Id)) {
                            runtimeBlendShapeIdToBlendShape.Add(newBlendShape.Id, newBlendShape);
                        }
                        if (!string.IsNullOrEmpty(newBlendShape.LongId) && !runtimeBlendShapeIdToBlendShape.ContainsKey(newBlendShape.LongId)) {
                            runtimeBlendShapeIdToBlendShape.Add(newBlendShape.LongId, newBlendShape);
                        }
                    }
                    // Linking runs over every runtime shape, not just the new ones, so shapes from
                    // earlier banks can now reach controllers that this bank supplied. LongId is
                    // tried before the short Id; shapes whose controller is still not found stay
                    // unlinked.
                    foreach (UltimateBlendShape newBlendShape in runtimeBlendShapeUIDToBlendShape.Values) {
                        if (newBlendShape.ControlledByNeedsLink) {
                            UltimateBlendShape controlledByBlendShape = GetBlendShapeById(newBlendShape.ControlledByBlendShapeFormula.blendShapeLongId);
                            if(controlledByBlendShape == null) {
                                controlledByBlendShape = GetBlendShapeById(newBlendShape.ControlledByBlendShapeFormula.blendShapeId);
                            }
                            if (controlledByBlendShape != null) {
                                newBlendShape.LinkControlledBy(controlledByBlendShape);
                            }
                        }
                        if (newBlendShape.ControlledByNeedsSecondaryLink) {
                            UltimateBlendShape controlledByBlendShape = GetBlendShapeById(newBlendShape.ControlledBySecondaryBlendShapeFormula.blendShapeLongId);
                            if (controlledByBlendShape == null) {
                                controlledByBlendShape = GetBlendShapeById(newBlendShape.ControlledBySecondaryBlendShapeFormula.blendShapeId);
                            }
                            if (controlledByBlendShape != null) {
                                newBlendShape.LinkControlledBySecondary(controlledByBlendShape);
                            }
                        }
                    }

                    blendShapesListChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Reverses a bank load in play mode: each of its shapes is removed from the pending
        /// changes, unhooked, unlinked, disposed and dropped from the lookups, then all blend shape
        /// state is reset and listeners are notified.
        /// </summary>
        public void UnloadRuntimeBlendShapeDataBank(UltimateBlendShapeDataBank blendShapeDataBank)
        {
            if (Application.isPlaying) {
                if (blendShapeDataBank != null && !(runtimeBlendShapesLookup is null) && runtimeBlendShapesLookup.TryGetValue(blendShapeDataBank, out List<UltimateBlendShape> blendShapes)) {
                    foreach (UltimateBlendShape blendShape in blendShapes) {
                        // Removed from the list only when it was in the set, since the two always
                        // hold the same shapes.
                        if (changedBlendShapesHash.Remove(blendShape)) {
                            changedBlendShapes.Remove(blendShape);
                        }
                        blendShape.SetValueChanged -= OnBlendShapeValueChanged;

                        if (_enableBlendShapeFormulas) {
                            if (blendShape.HasControlOtherBlendShapeFormulas) {
                                blendShape.SetOtherBlendShapeValue -= SetBlendShapeValueById;
                            }
                            blendShape.UnlinkControlledBy();
                            blendShape.UnlinkControlledBySecondary();
                        }

                        blendShape.Dispose();
                        // The Uid key is removed without a check because runtime shapes are only
                        // created for Uids not already in use. Name and id keys are removed only
                        // when they still point at this exact object, since first-come insertion
                        // may have given that key to another shape.
                        runtimeBlendShapeUIDToBlendShape.Remove(blendShape.Uid);
                        if(runtimeBlendShapeNameToBlendShape.TryGetValue(blendShape.Name, out UltimateBlendShape testBlendShape) && ReferenceEquals(testBlendShape, blendShape)) {
                            runtimeBlendShapeNameToBlendShape.Remove(blendShape.Name);
                        }
                        if (!string.IsNullOrEmpty(blendShape.Id) && runtimeBlendShapeIdToBlendShape.TryGetValue(blendShape.Id, out testBlendShape) && ReferenceEquals(testBlendShape, blendShape)) {
                            runtimeBlendShapeIdToBlendShape.Remove(blendShape.Id);
                        }
                        if (!string.IsNullOrEmpty(blendShape.LongId) && runtimeBlendShapeIdToBlendShape.TryGetValue(blendShape.LongId, out testBlendShape) && ReferenceEquals(testBlendShape, blendShape)) {
                            runtimeBlendShapeIdToBlendShape.Remove(blendShape.LongId);
                        }
                    }
                    runtimeBlendShapesLookup.Remove(blendShapeDataBank);

                    // Resets the shared vertex and bone buffers and every remaining shape's
                    // calculated and applied values, so the removed shapes' contributions no
                    // longer remain in the buffers.
                    ResetBlendShapeCalculatedAndAppliedValues();

                    blendShapesListChanged?.Invoke(this);
                }
            }
        }

        protected void UnloadAllRuntimeBlendShapeDataBanks()
        {
            if (Application.isPlaying) {
                if (!(runtimeBlendShapesLookup is null)) {
                    // The keys are copied with ToList because each unload removes its bank from
                    // the dictionary, and changing a Dictionary while enumerating its Keys throws
                    // InvalidOperationException.
                    foreach (UltimateBlendShapeDataBank blendShapeDataBank in runtimeBlendShapesLookup.Keys.ToList()) {
                        UnloadRuntimeBlendShapeDataBank(blendShapeDataBank);
                    }
                }
            }
        }

        protected void InitBlendShapesLookups()
        {
            // Always replaces the pending-change set and list with new empty ones, discarding
            // earlier pending changes unless the caller restores them, as
            // LoadRuntimeBlendShapeDataBank does.
            changedBlendShapesHash = new HashSet<UltimateBlendShape>();
            changedBlendShapes = new List<UltimateBlendShape>();
            if (Application.isPlaying && runtimeBlendShapesLookup is null) {
                runtimeBlendShapesLookup = new Dictionary<UltimateBlendShapeDataBank, List<UltimateBlendShape>>();
            }
        }

        /// <summary>
        /// Prepares the mesh's own blend shapes: earlier wiring is torn down first so handlers are
        /// not subscribed twice, events are hooked, formula links are made, shapes that already
        /// differ from their applied value are queued, and the blend shape and bone-delta buffers
        /// are created from the starting data.
        /// </summary>
        protected void InitBlendShapes()
        {
            if (_blendShapesWasInit) {
                CleanupBlendShapes();
            }

            InitBlendShapesLookups();
            changedBlendShapesHash.Clear();
            changedBlendShapes.Clear();

            //init the blend shape system
            if (!(blendShapes is null)) {
                // Linking waits for a second pass so every shape has had InitRuntime before any is
                // linked to its controller; the flag skips that pass when no shape has a
                // controlled-by formula.
                bool addControlledBy = false;
                foreach (UltimateBlendShape blendShape in blendShapes) {
                    blendShape.SetValueChanged += OnBlendShapeValueChanged;

                    if (_enableBlendShapeFormulas) {
                        if (blendShape.HasControlOtherBlendShapeFormulas) {
                            blendShape.SetOtherBlendShapeValue += SetBlendShapeValueById;
                        }
                        if (blendShape.HasControlledByBlendShapeFormula) {
                            addControlledBy = true;
                        }
                    }

                    blendShape.InitRuntime();
                }

                if (addControlledBy) {
                    foreach (UltimateBlendShape blendShape in blendShapes) {
                        if (blendShape.HasControlledByBlendShapeFormula) {
                            UltimateBlendShapeData.MultiplierBlendShapeFormula multiFormula = blendShape.ControlledByBlendShapeFormula;
                            if (multiFormula != null) {
                                // The controller is looked up by LongId first and then by the
                                // short Id; if neither matches, the shape stays unlinked.
                                UltimateBlendShape controlledByBlendShape = GetBlendShapeById(multiFormula.blendShapeLongId);
                                if (controlledByBlendShape == null) {
                                    controlledByBlendShape = GetBlendShapeById(multiFormula.blendShapeId);
                                }
                                if (controlledByBlendShape != null) {
                                    blendShape.LinkControlledBy(controlledByBlendShape);
                                }
                                // The secondary controller is looked up only when the primary
                                // formula is present.
                                if (blendShape.HasControlledBySecondaryBlendShapeFormula) {
                                    UltimateBlendShapeData.SecondaryMultiplierBlendShapeFormula multiSecondaryFormula = blendShape.ControlledBySecondaryBlendShapeFormula;
                                    if (multiSecondaryFormula != null) {
                                        UltimateBlendShape controlledBySecondaryBlendShape = GetBlendShapeById(multiSecondaryFormula.blendShapeLongId);
                                        if (controlledBySecondaryBlendShape == null) {
                                            controlledBySecondaryBlendShape = GetBlendShapeById(multiSecondaryFormula.blendShapeId);
                                        }
                                        if (controlledBySecondaryBlendShape != null) {
                                            blendShape.LinkControlledBySecondary(controlledBySecondaryBlendShape);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Queues every shape whose set value differs from its applied value, so values that
            // were set before init still get applied.
            ForceCheckBlendShapeChanges();

            if(skinnedMesh != null) {
                //initialize blend shape buffers
                blendShapePositions = startingPositions.Clone() as Vector3[];
                rawBlendShapeNormals = startingNormals.Clone() as Vector3[];
                normalizedBlendShapeNormals = startingNormals.Clone() as Vector3[];
                rawBlendShapeTangents = startingTangents.Clone() as Vector4[];
                normalizedBlendShapeTangents = startingTangents.Clone() as Vector4[];

                // One entry per bone for bone-blend-shape and bone-pose-blend-shape deltas and
                // dirty markers, all starting at zero or false.
                boneBlendShapePositionDeltas = new Vector3[bones.Length];
                boneBlendShapeRotationDeltas = new Vector3[bones.Length];
                boneBlendShapeDirtyMarkers = new bool[bones.Length];
                bonePoseBlendShapePositionDeltas = new Vector3[bones.Length];
                bonePoseBlendShapeRotationDeltas = new Vector3[bones.Length];
                bonePoseBlendShapeDirtyMarkers = new bool[bones.Length];
            }

            _blendShapesWasInit = true;
        }

        /// <summary>
        /// Undoes the event and formula wiring from InitBlendShapes and disposes each shape. The
        /// init flag is cleared even when blendShapes is null.
        /// </summary>
        protected void CleanupBlendShapes()
        {
            if (_blendShapesWasInit && !(blendShapes is null)) {
                for (int i = 0; i < blendShapes.Length; i++) {
                    blendShapes[i].SetValueChanged -= OnBlendShapeValueChanged;

                    if (_enableBlendShapeFormulas) {
                        if (blendShapes[i].HasControlOtherBlendShapeFormulas) {
                            blendShapes[i].SetOtherBlendShapeValue -= SetBlendShapeValueById;
                        }
                        blendShapes[i].UnlinkControlledBy();
                        blendShapes[i].UnlinkControlledBySecondary();
                    }

                    blendShapes[i].Dispose();
                }
            }

            _blendShapesWasInit = false;
        }

        //properly clears out blend shape buffers and resets calculated/applied values for blend shapes
        protected void ResetBlendShapeCalculatedAndAppliedValues()
        {
            if (skinnedMesh != null) {
                // Tells the bone update to reapply blend shape bone offsets even though every
                // delta is about to be zero.
                forceAdjustBonesFromBlendShapes = true;

                // When jobs are initialized, the NA arrays mirror the managed buffers and must be
                // reset in the same pass. Normals and tangents are reset only when the mesh has them.
                if (_didInitJobs) {
                    // Copies every vertex back from the starting arrays into both the managed
                    // buffers and their NA counterparts, so job code and managed code see the same
                    // reset state.
                    for (int i = 0; i < skinnedMesh.vertexCount; i++) {
                        blendShapePositions[i] = startingPositions[i];
                        if (MeshHasNormals) {
                            rawBlendShapeNormals[i] = startingNormals[i];
                            normalizedBlendShapeNormals[i] = startingNormals[i];
                        }
                        if (MeshHasTangents) {
                            rawBlendShapeTangents[i] = startingTangents[i];
                            normalizedBlendShapeTangents[i] = startingTangents[i];
                        }

                        blendShapePositionsNA[i] = startingPositions[i];
                        if (MeshHasNormals) {
                            rawBlendShapeNormalsNA[i] = startingNormals[i];
                            normalizedBlendShapeNormalsNA[i] = startingNormals[i];
                        }
                        if (MeshHasTangents) {
                            rawBlendShapeTangentsNA[i] = startingTangents[i];
                            normalizedBlendShapeTangentsNA[i] = startingTangents[i];
                        }
                    }

                    for (int i = 0; i < boneBlendShapePositionDeltas.Length; i++) {
                        boneBlendShapePositionDeltas[i] = Vector3.zero;
                        boneBlendShapeRotationDeltas[i] = Vector3.zero;
                        // Bone components are cleared and dirty markers set only for bones that
                        // have a component; the position and rotation deltas are zeroed for every
                        // bone.
                        if (!(boneComponents is null) && boneComponents[i] != null) {
                            if(_enableBoneBlendShapesBoneMovement) {
                                boneComponents[i].ClearBoneBlendShape();
                            }
                            boneBlendShapeDirtyMarkers[i] = true;
                            boneBlendShapeDirtyMarkersNA[i] = true;
                        }

                        boneBlendShapePositionDeltasNA[i] = Vector3.zero;
                        boneBlendShapeRotationDeltasNA[i] = Vector3.zero;
                    }

                    for (int i = 0; i < bonePoseBlendShapePositionDeltas.Length; i++) {
                        bonePoseBlendShapePositionDeltas[i] = Vector3.zero;
                        bonePoseBlendShapeRotationDeltas[i] = Vector3.zero;
                        if (!(boneComponents is null) && boneComponents[i] != null) {
                            if (_enableBonePoseBlendShapesBoneMovement) {
                                boneComponents[i].ClearBonePoseBlendShape();
                            }
                            bonePoseBlendShapeDirtyMarkers[i] = true;
                            bonePoseBlendShapeDirtyMarkersNA[i] = true;
                        }

                        bonePoseBlendShapePositionDeltasNA[i] = Vector3.zero;
                        bonePoseBlendShapeRotationDeltasNA[i] = Vector3.zero;
                    }
                } else {
                    // Without jobs only the managed arrays exist, so the same reset runs on them
                    // alone.
                    for (int i = 0; i < skinnedMesh.vertexCount; i++) {
                        blendShapePositions[i] = startingPositions[i];
                        if (MeshHasNormals) {
                            rawBlendShapeNormals[i] = startingNormals[i];
                            normalizedBlendShapeNormals[i] = startingNormals[i];
                        }
                        if (MeshHasTangents) {
                            rawBlendShapeTangents[i] = startingTangents[i];
                            normalizedBlendShapeTangents[i] = startingTangents[i];
                        }
                    }

                    for (int i = 0; i < boneBlendShapePositionDeltas.Length; i++) {
                        boneBlendShapePositionDeltas[i] = Vector3.zero;
                        boneBlendShapeRotationDeltas[i] = Vector3.zero;
                        if (!(boneComponents is null) && boneComponents[i] != null) {
                            if(_enableBoneBlendShapesBoneMovement) {
                                boneComponents[i].ClearBoneBlendShape();
                            }
                            boneBlendShapeDirtyMarkers[i] = true;
                        }
                    }

                    for (int i = 0; i < bonePoseBlendShapePositionDeltas.Length; i++) {
                        bonePoseBlendShapePositionDeltas[i] = Vector3.zero;
                        bonePoseBlendShapeRotationDeltas[i] = Vector3.zero;
                        if (!(boneComponents is null) && boneComponents[i] != null) {
                            if (_enableBonePoseBlendShapesBoneMovement) {
                                boneComponents[i].ClearBonePoseBlendShape();
                            }
                            bonePoseBlendShapeDirtyMarkers[i] = true;
                        }
                    }
                }

                //reset blend shape values
                if (!(blendShapes is null)) {
                    // Each shape resets its own calculated and applied values after the buffers,
                    // so the next change pass starts from the rest pose.
                    for (int i = 0; i < blendShapes.Length; i++) {
                        blendShapes[i].ResetCalculatedAndAppliedValues();
                    }
                }
                //and reset runtime blend shape values (if previously was loaded any)
                if(!(runtimeBlendShapesLookup is null)) {
                    foreach(KeyValuePair<UltimateBlendShapeDataBank, List<UltimateBlendShape>> keyValuePair in runtimeBlendShapesLookup) {
                        foreach(UltimateBlendShape blendShape in keyValuePair.Value) {
                            blendShape.ResetCalculatedAndAppliedValues();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues each non-null mesh shape whose SetValue differs from AppliedValue and is not
        /// already queued. Does nothing until the pending set and list exist, and runtime bank
        /// shapes are not checked here.
        /// </summary>
        protected void ForceCheckBlendShapeChanges()
        {
            if (!(blendShapes is null) && !(changedBlendShapes is null) && !(changedBlendShapesHash is null)) {
                for (int i = 0; i < blendShapes.Length; i++) {
                    UltimateBlendShape blendShape = blendShapes[i];
                    if (blendShape != null && blendShape.SetValue != blendShape.AppliedValue && !changedBlendShapesHash.Contains(blendShape)) {
                        changedBlendShapesHash.Add(blendShape);
                        changedBlendShapes.Add(blendShape);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the UID, name and id dictionaries for the mesh's own shapes, reusing existing
        /// instances by clearing them.
        /// </summary>
        protected void BuildBlendShapeLookups()
        {
            if (blendShapeUIDToBlendShape is null) {
                blendShapeUIDToBlendShape = new Dictionary<string, UltimateBlendShape>();
            }
            else {
                blendShapeUIDToBlendShape.Clear();
            }

            if (blendShapeNameToBlendShape is null) {
                blendShapeNameToBlendShape = new Dictionary<string, UltimateBlendShape>();
            }
            else {
                blendShapeNameToBlendShape.Clear();
            }

            if (blendShapeIdToBlendShape is null) {
                blendShapeIdToBlendShape = new Dictionary<string, UltimateBlendShape>();
            }
            else {
                blendShapeIdToBlendShape.Clear();
            }

            // Null keys are skipped because Dictionary throws on a null key, and the first shape
            // to claim a key keeps it. Id and LongId go into the same dictionary, so one shape's
            // Id can block another's LongId of the same text.
            foreach (UltimateBlendShape blendShape in blendShapes) {
                if (blendShape.Uid != null && !blendShapeUIDToBlendShape.ContainsKey(blendShape.Uid)) {
                    blendShapeUIDToBlendShape.Add(blendShape.Uid, blendShape);
                }
                if (blendShape.Name != null && !blendShapeNameToBlendShape.ContainsKey(blendShape.Name)) {
                    blendShapeNameToBlendShape.Add(blendShape.Name, blendShape);
                }
                if (blendShape.Id != null && !blendShapeIdToBlendShape.ContainsKey(blendShape.Id)) {
                    blendShapeIdToBlendShape.Add(blendShape.Id, blendShape);
                }
                if (blendShape.LongId != null && !blendShapeIdToBlendShape.ContainsKey(blendShape.LongId)) {
                    blendShapeIdToBlendShape.Add(blendShape.LongId, blendShape);
                }
            }
        }

        /// <summary>
        /// Returns the dictionary's live key collection, so later loads and unloads show through
        /// it; returns an empty list when no bank lookup exists yet.
        /// </summary>
        public IEnumerable<UltimateBlendShapeDataBank> GetRuntimeBlendShapeDataBanks()
        {
            if (!(runtimeBlendShapesLookup is null)) {
                return runtimeBlendShapesLookup.Keys;
            }

            return new List<UltimateBlendShapeDataBank>();
        }

        /// <summary>
        /// An iterator, so the init check runs on the first MoveNext, not when the method is
        /// called. Yields the mesh's own shapes first, then runtime shapes in the UID dictionary's
        /// order.
        /// </summary>
        public IEnumerable<UltimateBlendShape> GetBlendShapes()
        {
            if (!_blendShapesWasInit) {
                InitBlendShapes();
            }

            foreach (UltimateBlendShape blendShape in blendShapes) {
                yield return blendShape;
            }

            if (!(runtimeBlendShapeUIDToBlendShape is null)) {
                foreach (UltimateBlendShape runtimeBlendShape in runtimeBlendShapeUIDToBlendShape.Values) {
                    yield return runtimeBlendShape;
                }
            }
        }

        /// <summary>
        /// Yields only the mesh's own shapes and, unlike GetBlendShapes, does not run
        /// InitBlendShapes first.
        /// </summary>
        public IEnumerable<UltimateBlendShape> GetIncludedBlendShapes()
        {
            foreach (UltimateBlendShape blendShape in blendShapes) {
                yield return blendShape;
            }
        }

        /// <summary>
        /// Yields runtime bank shapes only, and nothing when no bank has been loaded.
        /// </summary>
        public IEnumerable<UltimateBlendShape> GetRuntimeBlendShapes()
        {
            if (!(runtimeBlendShapeUIDToBlendShape is null)) {
                foreach (UltimateBlendShape runtimeBlendShape in runtimeBlendShapeUIDToBlendShape.Values) {
                    yield return runtimeBlendShape;
                }
            }
        }
        #endregion
    }
}
