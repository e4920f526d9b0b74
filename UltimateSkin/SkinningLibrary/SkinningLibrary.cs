/*
 * Skins mesh vertices on the CPU with either dual-quaternion skinning (DQS, driven by
 * DualQuaternion bone changes plus a uniform scale) or linear blend skinning (LBS, driven by
 * Matrix4x4 bone changes). Each algorithm comes in three execution styles: static helper calls on
 * managed arrays, single jobs run at once on the calling thread, and IJobParallelFor jobs that are
 * scheduled and then completed. Every method picks one helper or job struct, fills it with the
 * caller's arrays and invokes it, and the per-vertex work is delegated to that callee. The
 * "Direct" and managed-array methods choose the position, position+normal or
 * position+normal+tangent variant from the requested and available channels. The VertexBuffer
 * methods write into an interleaved Structs vertex array and pass the skin flags on to the job.
 * The class holds no fields, and every method blocks until its skinning work has finished.
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin.SkinningLibrary
{
    /// <summary>
    /// Stateless dispatcher. Callers own every array passed in, and no method allocates, caches or
    /// disposes any of them, so lifetime and disposal of the NativeArrays stay with the caller.
    /// </summary>
    public static class SkinningLibrary
    {
        /// <summary>
        /// Managed-array DQS path. Unlike the job paths it takes no bone-weight index array, and it
        /// is the only DQS entry point that returns bounds; each branch passes skinnedMeshBounds as
        /// an out argument to the helper it calls, which satisfies C# definite assignment of the
        /// out parameter on every path.
        /// </summary>
        public static void CalculateSkinDQSCPU(Vector3[] skinnedMeshVertices, Vector3[] skinnedMeshNormals, Vector4[] skinnedMeshTangents, out Bounds skinnedMeshBounds, Vector3[] blendShapePositions, Vector3[] normalizedBlendShapeNormals, Vector4[] normalizedBlendShapeTangents, NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, DualQuaternion[] boneChangeDQs, float uniformScale, bool skinNormals, bool meshHasNormals, bool skinTangents, bool meshHasTangents)
        {
            // A channel is skinned only when it is both requested and present in the mesh. For
            // example, skinNormals=true with meshHasNormals=false falls through to the
            // position-only helper, and skinnedMeshNormals and skinnedMeshTangents are not passed
            // on at all.
            if (skinNormals && meshHasNormals)
            {
                // The tangent test is nested inside the normal test, so tangents are never skinned
                // without normals. With skinNormals=false and skinTangents=true,
                // meshHasTangents=true, the else branch runs and only positions are produced.
                if (skinTangents && meshHasTangents)
                {
                    // All three output arrays and all three starting arrays go to the helper,
                    // together with uniformScale, which every DQS variant receives and LBS does
                    // not.
                    DualQuaternionSkinning.DualQuaternionSkinningPositionNormalTangent(skinnedMeshVertices, skinnedMeshNormals, skinnedMeshTangents, out skinnedMeshBounds,
                        blendShapePositions, normalizedBlendShapeNormals, normalizedBlendShapeTangents, bonesPerVertex, boneWeights, boneChangeDQs, uniformScale);
                }
                else
                {
                    // Normals are requested and present, but tangents are not (or were not
                    // requested). skinnedMeshTangents and normalizedBlendShapeTangents are ignored
                    // here, so any values already in the tangent output stay as they were.
                    DualQuaternionSkinning.DualQuaternionSkinningPositionNormal(skinnedMeshVertices, skinnedMeshNormals, out skinnedMeshBounds,
                        blendShapePositions, normalizedBlendShapeNormals, bonesPerVertex, boneWeights, boneChangeDQs, uniformScale);
                }
            }
            else
            {
                // Position-only variant. The normal and tangent arrays, both output and starting,
                // are not passed on, so they may be unused or empty placeholders on this path.
                DualQuaternionSkinning.DualQuaternionSkinningPosition(skinnedMeshVertices, out skinnedMeshBounds,
                    blendShapePositions, bonesPerVertex, boneWeights, boneChangeDQs, uniformScale);
            }
        }

        /// <summary>
        /// Job-based counterpart of CalculateSkinDQSCPU that works on NativeArrays and produces no
        /// bounds. It additionally forwards boneWeightsIndicesNA as the job's boneWeightIndices,
        /// and it uses the same requested-and-present branching, with the tangent check nested
        /// inside the normal check.
        /// </summary>
        public static void CalculateSkinDQSCPUJobDirect(NativeArray<Vector3> skinnedMeshVerticesNA, NativeArray<Vector3> skinnedMeshNormalsNA, NativeArray<Vector4> skinnedMeshTangentsNA,
            NativeArray<Vector3> blendShapePositionsNA, NativeArray<Vector3> normalizedBlendShapeNormalsNA, NativeArray<Vector4> normalizedBlendShapeTangentsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<DualQuaternion> boneChangeDQsNA,
            float uniformScale, bool skinNormals, bool meshHasNormals, bool skinTangents, bool meshHasTangents)
        {
            // Same selection as the managed path: for example, skinNormals=true,
            // meshHasNormals=true, skinTangents=true, meshHasTangents=false picks
            // DualQuaternionSkinningPositionNormalJob.
            if (skinNormals && meshHasNormals)
            {
                if (skinTangents && meshHasTangents)
                {
                    // Output arrays are assigned to the out* fields and the blend-shape arrays to
                    // the starting* fields, so the job reads the starting data and writes the
                    // skinned data into the caller's arrays.
                    var calculateSkinJob = new DualQuaternionSkinningPositionNormalTangentJob
                    {
                        outPositions = skinnedMeshVerticesNA,
                        outNormals = skinnedMeshNormalsNA,
                        outTangents = skinnedMeshTangentsNA,
                        boneChangeDQs = boneChangeDQsNA,
                        bonesPerVertex = bonesPerVertex,
                        boneWeightIndices = boneWeightsIndicesNA,
                        boneWeights = boneWeights,
                        startingPositions = blendShapePositionsNA,
                        startingNormals = normalizedBlendShapeNormalsNA,
                        startingTangents = normalizedBlendShapeTangentsNA,
                        uniformScale = uniformScale
                    };
                    // Run executes the job immediately on the calling thread, so the outputs are
                    // filled when this line returns and no JobHandle needs completing.
                    calculateSkinJob.Run();
                }
                else
                {
                    // Tangent arrays are not assigned to this job, so skinnedMeshTangentsNA keeps
                    // whatever it held before the call.
                    var calculateSkinJob = new DualQuaternionSkinningPositionNormalJob
                    {
                        outPositions = skinnedMeshVerticesNA,
                        outNormals = skinnedMeshNormalsNA,
                        boneChangeDQs = boneChangeDQsNA,
                        bonesPerVertex = bonesPerVertex,
                        boneWeightIndices = boneWeightsIndicesNA,
                        boneWeights = boneWeights,
                        startingPositions = blendShapePositionsNA,
                        startingNormals = normalizedBlendShapeNormalsNA,
                        uniformScale = uniformScale
                    };
                    // Synchronous run: the position and normal outputs are ready on return.
                    calculateSkinJob.Run();
                }
            }
            else
            {
                // Only positions are skinned. The normal and tangent NativeArray parameters are
                // not handed to any job on this path.
                var calculateSkinJob = new DualQuaternionSkinningPositionJob
                {
                    outPositions = skinnedMeshVerticesNA,
                    boneChangeDQs = boneChangeDQsNA,
                    bonesPerVertex = bonesPerVertex,
                    boneWeightIndices = boneWeightsIndicesNA,
                    boneWeights = boneWeights,
                    startingPositions = blendShapePositionsNA,
                    uniformScale = uniformScale
                };
                // Blocks until the job has finished writing outPositions.
                calculateSkinJob.Run();
            }
        }

        /// <summary>
        /// Called from mono thread - i.e. not burst compiled/with IJobParallelFor: 
        /// </summary>
        public static void CalculateSkinDQSCPUJobVertexBufferPosition(
            NativeArray<Vector3> blendShapePositionsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<DualQuaternion> boneChangeDQsNA,
            float uniformScale, NativeArray<Structs.VertexDataPosition> vertexDataPosition)
        {
            // Writes skinned positions into an interleaved VertexDataPosition array rather than a
            // separate positions array. No skin flags apply because position is the only channel.
            var calculateSkinJob = new DualQuaternionSkinningVertexDataPositionJob
            {
                outData = vertexDataPosition,
                boneChangeDQs = boneChangeDQsNA,
                bonesPerVertex = bonesPerVertex,
                boneWeightIndices = boneWeightsIndicesNA,
                boneWeights = boneWeights,
                startingPositions = blendShapePositionsNA,
                uniformScale = uniformScale
            };

            // Runs immediately on the calling thread. On return, vertexDataPosition holds the
            // skinned result.
            calculateSkinJob.Run();
        }

        /// <summary>
        /// Called from mono thread - i.e. not burst compiled/with IJobParallelFor: 
        /// </summary>
        public static void CalculateSkinDQSCPUJobVertexBufferPositionNormal(
            NativeArray<Vector3> blendShapePositionsNA, NativeArray<Vector3> normalizedBlendShapeNormalsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<DualQuaternion> boneChangeDQsNA,
            float uniformScale, bool skinNormals, 
            NativeArray<Structs.VertexDataPositionNormal> vertexDataPositionNormal)
        {
            // Normals are always assigned to the job, and the skinNormals flag is forwarded
            // unchanged. No meshHasNormals check happens here, so the job itself receives the flag
            // and decides how to use it.
            var calculateSkinJob = new DualQuaternionSkinningVertexDataPositionNormalJob
            {
                outData = vertexDataPositionNormal,
                boneChangeDQs = boneChangeDQsNA,
                bonesPerVertex = bonesPerVertex,
                boneWeightIndices = boneWeightsIndicesNA,
                boneWeights = boneWeights,
                startingPositions = blendShapePositionsNA,
                startingNormals = normalizedBlendShapeNormalsNA,
                skinNormals = skinNormals,
                uniformScale = uniformScale
            };

            // Synchronous execution: vertexDataPositionNormal is fully written when this returns.
            calculateSkinJob.Run();
        }

        /// <summary>
        /// Called from mono thread - i.e. not burst compiled/with IJobParallelFor: 
        /// </summary>
        public static void CalculateSkinDQSCPUJobVertexBufferPositionNormalTangent(
            NativeArray<Vector3> blendShapePositionsNA, NativeArray<Vector3> normalizedBlendShapeNormalsNA, NativeArray<Vector4> normalizedBlendShapeTangentsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<DualQuaternion> boneChangeDQsNA,
            float uniformScale, bool skinNormals, bool skinTangents, 
            NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataPositionNormalTangent)
        {
            // Both skinNormals and skinTangents are forwarded as given, with no mesh-availability
            // checks and no nesting of the tangent flag under the normal flag, unlike the Direct
            // variants.
            var calculateSkinJob = new DualQuaternionSkinningVertexDataPositionNormalTangentJob
            {
                outData = vertexDataPositionNormalTangent,
                boneChangeDQs = boneChangeDQsNA,
                bonesPerVertex = bonesPerVertex,
                boneWeightIndices = boneWeightsIndicesNA,
                boneWeights = boneWeights,
                startingPositions = blendShapePositionsNA,
                startingNormals = normalizedBlendShapeNormalsNA,
                startingTangents = normalizedBlendShapeTangentsNA,
                skinNormals = skinNormals,
                skinTangents = skinTangents,
                uniformScale = uniformScale
            };

            // Runs on the calling thread and returns only after the interleaved output is written.
            calculateSkinJob.Run();
        }

        /// <summary>
        /// Called from mono thread - i.e. not burst compiled:
        /// </summary>
        public static void CalculateSkinDQSCPUJobsDirect(NativeArray<Vector3> skinnedMeshVerticesNA, NativeArray<Vector3> skinnedMeshNormalsNA, NativeArray<Vector4> skinnedMeshTangentsNA,
            NativeArray<Vector3> blendShapePositionsNA, NativeArray<Vector3> normalizedBlendShapeNormalsNA, NativeArray<Vector4> normalizedBlendShapeTangentsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<DualQuaternion> boneChangeDQsNA,
            float uniformScale, bool skinNormals, bool meshHasNormals, bool skinTangents, bool meshHasTangents, int innerLoopBatchCount)
        {
            // Declared before the branches so that each branch assigns its own handle and a single
            // Complete call at the end covers whichever job was scheduled.
            JobHandle calculateSkinJobHandle;
            // Channel selection matches the other Direct methods. Only the job type changes, here
            // to the ParallelJob variants.
            if (skinNormals && meshHasNormals)
            {
                if (skinTangents && meshHasTangents)
                {
                    // Same fields as the single-job variant. Only the struct type differs, so that
                    // it can be scheduled across worker threads.
                    var calculateSkinJob = new DualQuaternionSkinningPositionNormalTangentParallelJob
                    {
                        outPositions = skinnedMeshVerticesNA,
                        outNormals = skinnedMeshNormalsNA,
                        outTangents = skinnedMeshTangentsNA,
                        boneChangeDQs = boneChangeDQsNA,
                        bonesPerVertex = bonesPerVertex,
                        boneWeightIndices = boneWeightsIndicesNA,
                        boneWeights = boneWeights,
                        startingPositions = blendShapePositionsNA,
                        startingNormals = normalizedBlendShapeNormalsNA,
                        startingTangents = normalizedBlendShapeTangentsNA,
                        uniformScale = uniformScale
                    };
                    // The iteration count comes from the output positions array, so
                    // skinnedMeshVerticesNA.Length sets how many vertices are processed. For
                    // example, 1000 vertices with innerLoopBatchCount 64 are split into batches of
                    // 64 indices, ceil(1000/64) = 16 batches.
                    calculateSkinJobHandle = calculateSkinJob.Schedule(skinnedMeshVerticesNA.Length, innerLoopBatchCount);
                }
                else
                {
                    // Position and normal variant. Tangent arrays are left out of the job, so the
                    // tangent output is not written.
                    var calculateSkinJob = new DualQuaternionSkinningPositionNormalParallelJob
                    {
                        outPositions = skinnedMeshVerticesNA,
                        outNormals = skinnedMeshNormalsNA,
                        boneChangeDQs = boneChangeDQsNA,
                        bonesPerVertex = bonesPerVertex,
                        boneWeightIndices = boneWeightsIndicesNA,
                        boneWeights = boneWeights,
                        startingPositions = blendShapePositionsNA,
                        startingNormals = normalizedBlendShapeNormalsNA,
                        uniformScale = uniformScale
                    };
                    // The work size is again taken from the positions output, so the normal arrays
                    // are indexed over the same range.
                    calculateSkinJobHandle = calculateSkinJob.Schedule(skinnedMeshVerticesNA.Length, innerLoopBatchCount);
                }
            }
            else
            {
                // Position-only parallel job. It is chosen whenever normals are not both requested
                // and present, whatever the tangent flags are.
                var calculateSkinJob = new DualQuaternionSkinningPositionParallelJob
                {
                    outPositions = skinnedMeshVerticesNA,
                    boneChangeDQs = boneChangeDQsNA,
                    bonesPerVertex = bonesPerVertex,
                    boneWeightIndices = boneWeightsIndicesNA,
                    boneWeights = boneWeights,
                    startingPositions = blendShapePositionsNA,
                    uniformScale = uniformScale
                };
                // A larger innerLoopBatchCount gives fewer, larger batches. For example, 1000
                // vertices with a batch count of 1000 become one batch run by a single worker.
                calculateSkinJobHandle = calculateSkinJob.Schedule(skinnedMeshVerticesNA.Length, innerLoopBatchCount);
            }

            // Complete blocks the calling thread until the scheduled job has finished. Without it
            // the method would return while workers were still writing the caller's arrays, and
            // the caller could read partial results or hit job-safety errors when touching those
            // arrays.
            calculateSkinJobHandle.Complete();
        }

        /// <summary>
        /// Called from mono thread - i.e. not burst compiled:
        /// </summary>
        public static void CalculateSkinDQSCPUJobsVertexBufferPosition(NativeArray<Vector3> blendShapePositionsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<DualQuaternion> boneChangeDQsNA,
            float uniformScale, NativeArray<Structs.VertexDataPosition> vertexDataPosition, int innerLoopBatchCount)
        {
            // Parallel version of the interleaved position writer, with the same field mapping as
            // CalculateSkinDQSCPUJobVertexBufferPosition.
            var calculateSkinJob = new DualQuaternionSkinningVertexDataPositionParallelJob
            {
                outData = vertexDataPosition,
                boneChangeDQs = boneChangeDQsNA,
                bonesPerVertex = bonesPerVertex,
                boneWeightIndices = boneWeightsIndicesNA,
                boneWeights = boneWeights,
                startingPositions = blendShapePositionsNA,
                uniformScale = uniformScale
            };
            // The work size is the length of the interleaved output, not of the starting
            // positions. For example, 500 entries with innerLoopBatchCount 32 give ceil(500/32) =
            // 16 batches.
            JobHandle calculateSkinJobHandle = calculateSkinJob.Schedule(vertexDataPosition.Length, innerLoopBatchCount);

            // Waits for all batches to finish before returning, so vertexDataPosition is complete
            // on return.
            calculateSkinJobHandle.Complete();
        }

        /// <summary>
        /// Called from mono thread - i.e. not burst compiled:
        /// </summary>
        public static void CalculateSkinDQSCPUJobsVertexBufferPositionNormal(NativeArray<Vector3> blendShapePositionsNA, NativeArray<Vector3> normalizedBlendShapeNormalsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<DualQuaternion> boneChangeDQsNA,
            float uniformScale, bool skinNormals,
            NativeArray<Structs.VertexDataPositionNormal> vertexDataPositionNormal, int innerLoopBatchCount)
        {
            // skinNormals is forwarded unchanged, and the normal source array is always assigned,
            // whatever the value of the flag.
            var calculateSkinJob = new DualQuaternionSkinningVertexDataPositionNormalParallelJob
            {
                outData = vertexDataPositionNormal,
                boneChangeDQs = boneChangeDQsNA,
                bonesPerVertex = bonesPerVertex,
                boneWeightIndices = boneWeightsIndicesNA,
                boneWeights = boneWeights,
                startingPositions = blendShapePositionsNA,
                startingNormals = normalizedBlendShapeNormalsNA,
                skinNormals = skinNormals,
                uniformScale = uniformScale
            };
            // Iterates over every element of vertexDataPositionNormal, so that array's length sets
            // how many vertices are skinned.
            JobHandle calculateSkinJobHandle = calculateSkinJob.Schedule(vertexDataPositionNormal.Length, innerLoopBatchCount);

            // Synchronous from the caller's view: the scheduled work is completed before the
            // method returns.
            calculateSkinJobHandle.Complete();
        }


        /// <summary>
        /// Called from mono thread - i.e. not burst compiled:
        /// </summary>
        public static void CalculateSkinDQSCPUJobsVertexBufferPositionNormalTangent(NativeArray<Vector3> blendShapePositionsNA, NativeArray<Vector3> normalizedBlendShapeNormalsNA, NativeArray<Vector4> normalizedBlendShapeTangentsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<DualQuaternion> boneChangeDQsNA,
            float uniformScale, bool skinNormals, bool skinTangents,
            NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataPositionNormalTangent, int innerLoopBatchCount)
        {
            // Both flags are forwarded independently to the job, so any combination of skinNormals
            // and skinTangents reaches it as given.
            var calculateSkinJob = new DualQuaternionSkinningVertexDataPositionNormalTangentParallelJob
            {
                outData = vertexDataPositionNormalTangent,
                boneChangeDQs = boneChangeDQsNA,
                bonesPerVertex = bonesPerVertex,
                boneWeightIndices = boneWeightsIndicesNA,
                boneWeights = boneWeights,
                startingPositions = blendShapePositionsNA,
                startingNormals = normalizedBlendShapeNormalsNA,
                startingTangents = normalizedBlendShapeTangentsNA,
                skinNormals = skinNormals,
                skinTangents = skinTangents,
                uniformScale = uniformScale
            };
            // Work size comes from the interleaved output length, and batches of
            // innerLoopBatchCount indices are spread across workers.
            JobHandle calculateSkinJobHandle = calculateSkinJob.Schedule(vertexDataPositionNormalTangent.Length, innerLoopBatchCount);

            // Blocks until every batch has written its part of vertexDataPositionNormalTangent.
            calculateSkinJobHandle.Complete();
        }

        /// <summary>
        /// Managed-array LBS path. It mirrors CalculateSkinDQSCPU but takes bone-change matrices
        /// and no uniform scale. Bounds come back through the out argument that each branch passes
        /// to its LinearBlendSkinning helper.
        /// </summary>
        public static void CalculateSkinLBSCPU(Vector3[] skinnedMeshVertices, Vector3[] skinnedMeshNormals, Vector4[] skinnedMeshTangents, out Bounds skinnedMeshBounds, Vector3[] blendShapePositions, Vector3[] normalizedBlendShapeNormals, Vector4[] normalizedBlendShapeTangents, NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, Matrix4x4[] boneChangeMatrices, bool skinNormals, bool meshHasNormals, bool skinTangents, bool meshHasTangents)
        {
            // Normals are skinned only when requested and present. Otherwise the position-only
            // helper runs and the normal and tangent arrays are ignored.
            if (skinNormals && meshHasNormals)
            {
                // Nested tangent check: tangents require the normal condition to hold first. For
                // example, skinNormals=true, meshHasNormals=true, skinTangents=false picks the
                // position+normal helper.
                if (skinTangents && meshHasTangents)
                {
                    // All channels are skinned. The three output arrays receive the results, and
                    // skinnedMeshBounds is assigned by the helper.
                    LinearBlendSkinning.LinearBlendSkinningPositionNormalTangent(skinnedMeshVertices, skinnedMeshNormals, skinnedMeshTangents, out skinnedMeshBounds,
                        blendShapePositions, normalizedBlendShapeNormals, normalizedBlendShapeTangents, bonesPerVertex, boneWeights, boneChangeMatrices);
                }
                else
                {
                    // Tangent inputs and outputs are not passed to the helper, so
                    // skinnedMeshTangents is left as it was.
                    LinearBlendSkinning.LinearBlendSkinningPositionNormal(skinnedMeshVertices, skinnedMeshNormals, out skinnedMeshBounds,
                        blendShapePositions, normalizedBlendShapeNormals, bonesPerVertex, boneWeights, boneChangeMatrices);
                }
            }
            else
            {
                // Only the position and bounds outputs are passed to the helper on this path.
                LinearBlendSkinning.LinearBlendSkinningPosition(skinnedMeshVertices, out skinnedMeshBounds,
                    blendShapePositions, bonesPerVertex, boneWeights, boneChangeMatrices);
            }
        }

        /// <summary>
        /// Job-based LBS counterpart with no bounds output. boneChangeMatricesNA becomes the job's
        /// boneChangeMatrices, and boneWeightsIndicesNA is forwarded as boneWeightIndices, as on
        /// the DQS side.
        /// </summary>
        public static void CalculateSkinLBSCPUJobDirect(NativeArray<Vector3> skinnedMeshVerticesNA, NativeArray<Vector3> skinnedMeshNormalsNA, NativeArray<Vector4> skinnedMeshTangentsNA,
            NativeArray<Vector3> blendShapePositionsNA, NativeArray<Vector3> normalizedBlendShapeNormalsNA, NativeArray<Vector4> normalizedBlendShapeTangentsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<Matrix4x4> boneChangeMatricesNA,
            bool skinNormals, bool meshHasNormals, bool skinTangents, bool meshHasTangents)
        {
            // Same requested-and-present gating as every Direct method: a channel missing from the
            // mesh is never assigned to the job.
            if (skinNormals && meshHasNormals)
            {
                if (skinTangents && meshHasTangents)
                {
                    // Full position, normal and tangent job. Unlike the DQS jobs, no uniformScale
                    // field is set.
                    var calculateSkinJob = new LinearBlendSkinningPositionNormalTangentJob
                    {
                        outPositions = skinnedMeshVerticesNA,
                        outNormals = skinnedMeshNormalsNA,
                        outTangents = skinnedMeshTangentsNA,
                        boneChangeMatrices = boneChangeMatricesNA,
                        bonesPerVertex = bonesPerVertex,
                        boneWeightIndices = boneWeightsIndicesNA,
                        boneWeights = boneWeights,
                        startingPositions = blendShapePositionsNA,
                        startingNormals = normalizedBlendShapeNormalsNA,
                        startingTangents = normalizedBlendShapeTangentsNA
                    };
                    // Executes immediately on the calling thread, so the three outputs are written
                    // before the next statement.
                    calculateSkinJob.Run();
                }
                else
                {
                    // The tangent arrays are not wired into this job, so the tangent output keeps
                    // its previous contents.
                    var calculateSkinJob = new LinearBlendSkinningPositionNormalJob
                    {
                        outPositions = skinnedMeshVerticesNA,
                        outNormals = skinnedMeshNormalsNA,
                        boneChangeMatrices = boneChangeMatricesNA,
                        bonesPerVertex = bonesPerVertex,
                        boneWeightIndices = boneWeightsIndicesNA,
                        boneWeights = boneWeights,
                        startingPositions = blendShapePositionsNA,
                        startingNormals = normalizedBlendShapeNormalsNA
                    };
                    // Synchronous run: positions and normals are ready on return.
                    calculateSkinJob.Run();
                }
            }
            else
            {
                // Position-only LBS job, chosen whenever the normal condition fails, whatever the
                // tangent flags are.
                var calculateSkinJob = new LinearBlendSkinningPositionJob
                {
                    outPositions = skinnedMeshVerticesNA,
                    boneChangeMatrices = boneChangeMatricesNA,
                    bonesPerVertex = bonesPerVertex,
                    boneWeightIndices = boneWeightsIndicesNA,
                    boneWeights = boneWeights,
                    startingPositions = blendShapePositionsNA
                };
                // Runs on the calling thread and completes before the method returns.
                calculateSkinJob.Run();
            }
        }

        /// <summary>
        /// Called from mono thread - i.e. not burst compiled/with IJobParallelFor: 
        /// </summary>
        public static void CalculateSkinLBSCPUJobVertexBufferPosition(NativeArray<Vector3> blendShapePositionsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<Matrix4x4> boneChangeMatricesNA,
            NativeArray<Structs.VertexDataPosition> vertexDataPosition)
        {
            // Interleaved position output with matrix-based skinning. There are no flags because
            // position is the only channel.
            var calculateSkinJob = new LinearBlendSkinningVertexDataPositionJob
            {
                outData = vertexDataPosition,
                boneChangeMatrices = boneChangeMatricesNA,
                bonesPerVertex = bonesPerVertex,
                boneWeightIndices = boneWeightsIndicesNA,
                boneWeights = boneWeights,
                startingPositions = blendShapePositionsNA
            };

            // Immediate execution: vertexDataPosition holds the skinned positions on return.
            calculateSkinJob.Run();
        }

        /// <summary>
        /// Called from mono thread - i.e. not burst compiled/with IJobParallelFor: 
        /// </summary>
        public static void CalculateSkinLBSCPUJobVertexBufferPositionNormal(NativeArray<Vector3> blendShapePositionsNA, NativeArray<Vector3> normalizedBlendShapeNormalsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<Matrix4x4> boneChangeMatricesNA,
            bool skinNormals,
            NativeArray<Structs.VertexDataPositionNormal> vertexDataPositionNormal)
        {
            // skinNormals is forwarded as given and the normal source is always assigned, as in
            // the DQS VertexBuffer variant.
            var calculateSkinJob = new LinearBlendSkinningVertexDataPositionNormalJob
            {
                outData = vertexDataPositionNormal,
                boneChangeMatrices = boneChangeMatricesNA,
                bonesPerVertex = bonesPerVertex,
                boneWeightIndices = boneWeightsIndicesNA,
                boneWeights = boneWeights,
                startingPositions = blendShapePositionsNA,
                startingNormals = normalizedBlendShapeNormalsNA,
                skinNormals = skinNormals
            };

            // Blocks until the job has filled vertexDataPositionNormal.
            calculateSkinJob.Run();
        }


        /// <summary>
        /// Called from mono thread - i.e. not burst compiled/with IJobParallelFor: 
        /// </summary>
        public static void CalculateSkinLBSCPUJobVertexBufferPositionNormalTangent(NativeArray<Vector3> blendShapePositionsNA, NativeArray<Vector3> normalizedBlendShapeNormalsNA, NativeArray<Vector4> normalizedBlendShapeTangentsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<Matrix4x4> boneChangeMatricesNA,
            bool skinNormals, bool skinTangents,
            NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataPositionNormalTangent)
        {
            // Both flags are passed through independently. The caller's arrays are assigned to the
            // job whatever the flag values are.
            var calculateSkinJob = new LinearBlendSkinningVertexDataPositionNormalTangentJob
            {
                outData = vertexDataPositionNormalTangent,
                boneChangeMatrices = boneChangeMatricesNA,
                bonesPerVertex = bonesPerVertex,
                boneWeightIndices = boneWeightsIndicesNA,
                boneWeights = boneWeights,
                startingPositions = blendShapePositionsNA,
                startingNormals = normalizedBlendShapeNormalsNA,
                startingTangents = normalizedBlendShapeTangentsNA,
                skinNormals = skinNormals,
                skinTangents = skinTangents
            };

            // Runs on the calling thread and returns once the interleaved buffer is written.
            calculateSkinJob.Run();
        }


        /// <summary>
        /// Called from mono thread - i.e. not burst compiled:
        /// </summary>
        public static void CalculateSkinLBSCPUJobsDirect(NativeArray<Vector3> skinnedMeshVerticesNA, NativeArray<Vector3> skinnedMeshNormalsNA, NativeArray<Vector4> skinnedMeshTangentsNA,
            NativeArray<Vector3> blendShapePositionsNA, NativeArray<Vector3> normalizedBlendShapeNormalsNA, NativeArray<Vector4> normalizedBlendShapeTangentsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<Matrix4x4> boneChangeMatricesNA,
            bool skinNormals, bool meshHasNormals, bool skinTangents, bool meshHasTangents, int innerLoopBatchCount)
        {
            // A single handle shared by all three branches, so that one Complete call waits for
            // whichever job was scheduled.
            JobHandle calculateSkinJobHandle;
            // Selects the parallel LBS job with the same nested checks used throughout: tangents
            // only when normals are both requested and present.
            if (skinNormals && meshHasNormals)
            {
                if (skinTangents && meshHasTangents)
                {
                    // Full-channel parallel job. Its fields mirror the single-job variant, minus
                    // any scale factor.
                    var calculateSkinJob = new LinearBlendSkinningPositionNormalTangentParallelJob
                    {
                        outPositions = skinnedMeshVerticesNA,
                        outNormals = skinnedMeshNormalsNA,
                        outTangents = skinnedMeshTangentsNA,
                        boneChangeMatrices = boneChangeMatricesNA,
                        bonesPerVertex = bonesPerVertex,
                        boneWeightIndices = boneWeightsIndicesNA,
                        boneWeights = boneWeights,
                        startingPositions = blendShapePositionsNA,
                        startingNormals = normalizedBlendShapeNormalsNA,
                        startingTangents = normalizedBlendShapeTangentsNA
                    };
                    // Processes skinnedMeshVerticesNA.Length indices in batches of
                    // innerLoopBatchCount. For example, 2048 vertices with a batch count of 128
                    // give 16 batches.
                    calculateSkinJobHandle = calculateSkinJob.Schedule(skinnedMeshVerticesNA.Length, innerLoopBatchCount);
                }
                else
                {
                    // Position and normal parallel job. Tangent arrays are not assigned to it.
                    var calculateSkinJob = new LinearBlendSkinningPositionNormalParallelJob
                    {
                        outPositions = skinnedMeshVerticesNA,
                        outNormals = skinnedMeshNormalsNA,
                        boneChangeMatrices = boneChangeMatricesNA,
                        bonesPerVertex = bonesPerVertex,
                        boneWeightIndices = boneWeightsIndicesNA,
                        boneWeights = boneWeights,
                        startingPositions = blendShapePositionsNA,
                        startingNormals = normalizedBlendShapeNormalsNA
                    };
                    // The work size comes from the positions output, as in every Direct parallel
                    // branch.
                    calculateSkinJobHandle = calculateSkinJob.Schedule(skinnedMeshVerticesNA.Length, innerLoopBatchCount);
                }
            }
            else
            {
                // Position-only parallel job. The normal and tangent arrays are not handed to it.
                var calculateSkinJob = new LinearBlendSkinningPositionParallelJob
                {
                    outPositions = skinnedMeshVerticesNA,
                    boneChangeMatrices = boneChangeMatricesNA,
                    bonesPerVertex = bonesPerVertex,
                    boneWeightIndices = boneWeightsIndicesNA,
                    boneWeights = boneWeights,
                    startingPositions = blendShapePositionsNA
                };
                // Each index is one vertex taken from the positions array length.
                calculateSkinJobHandle = calculateSkinJob.Schedule(skinnedMeshVerticesNA.Length, innerLoopBatchCount);
            }

            // Waits on the calling thread so that the caller never sees the outputs while jobs are
            // still writing them.
            calculateSkinJobHandle.Complete();
        }

        /// <summary>
        /// Called from mono thread - i.e. not burst compiled:
        /// </summary>
        public static void CalculateSkinLBSCPUJobsVertexBufferPosition(NativeArray<Vector3> blendShapePositionsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<Matrix4x4> boneChangeMatricesNA,
            NativeArray<Structs.VertexDataPosition> vertexDataPosition, int innerLoopBatchCount)
        {
            // Parallel interleaved position writer for LBS, with the same field mapping as its
            // single-job counterpart.
            var calculateSkinJob = new LinearBlendSkinningVertexDataPositionParallelJob
            {
                outData = vertexDataPosition,
                boneChangeMatrices = boneChangeMatricesNA,
                bonesPerVertex = bonesPerVertex,
                boneWeightIndices = boneWeightsIndicesNA,
                boneWeights = boneWeights,
                startingPositions = blendShapePositionsNA
            };
            // The work size is the interleaved output length. For example, 300 entries with
            // innerLoopBatchCount 100 form 3 batches.
            JobHandle calculateSkinJobHandle = calculateSkinJob.Schedule(vertexDataPosition.Length, innerLoopBatchCount);

            // Completion makes the method synchronous, so vertexDataPosition is final when it
            // returns.
            calculateSkinJobHandle.Complete();
        }

        /// <summary>
        /// Called from mono thread - i.e. not burst compiled:
        /// </summary>
        public static void CalculateSkinLBSCPUJobsVertexBufferPositionNormal(NativeArray<Vector3> blendShapePositionsNA, NativeArray<Vector3> normalizedBlendShapeNormalsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<Matrix4x4> boneChangeMatricesNA,
            bool skinNormals,
            NativeArray<Structs.VertexDataPositionNormal> vertexDataPositionNormal, int innerLoopBatchCount)
        {
            // skinNormals is forwarded unchanged, and the normal source array is assigned
            // regardless of the flag.
            var calculateSkinJob = new LinearBlendSkinningVertexDataPositionNormalParallelJob
            {
                outData = vertexDataPositionNormal,
                boneChangeMatrices = boneChangeMatricesNA,
                bonesPerVertex = bonesPerVertex,
                boneWeightIndices = boneWeightsIndicesNA,
                boneWeights = boneWeights,
                startingPositions = blendShapePositionsNA,
                startingNormals = normalizedBlendShapeNormalsNA,
                skinNormals = skinNormals
            };
            // Iterates once per element of vertexDataPositionNormal, in batches of
            // innerLoopBatchCount.
            JobHandle calculateSkinJobHandle = calculateSkinJob.Schedule(vertexDataPositionNormal.Length, innerLoopBatchCount);

            // Blocks until every batch is done before control returns to the caller.
            calculateSkinJobHandle.Complete();
        }


        /// <summary>
        /// Called from mono thread - i.e. not burst compiled:
        /// </summary>
        public static void CalculateSkinLBSCPUJobsVertexBufferPositionNormalTangent(NativeArray<Vector3> blendShapePositionsNA, NativeArray<Vector3> normalizedBlendShapeNormalsNA, NativeArray<Vector4> normalizedBlendShapeTangentsNA,
            NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights, NativeArray<int> boneWeightsIndicesNA, NativeArray<Matrix4x4> boneChangeMatricesNA,
            bool skinNormals, bool skinTangents,
            NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataPositionNormalTangent, int innerLoopBatchCount)
        {
            // Both skin flags reach the job as given, with no mesh-availability check at this
            // level.
            var calculateSkinJob = new LinearBlendSkinningVertexDataPositionNormalTangentParallelJob
            {
                outData = vertexDataPositionNormalTangent,
                boneChangeMatrices = boneChangeMatricesNA,
                bonesPerVertex = bonesPerVertex,
                boneWeightIndices = boneWeightsIndicesNA,
                boneWeights = boneWeights,
                startingPositions = blendShapePositionsNA,
                startingNormals = normalizedBlendShapeNormalsNA,
                startingTangents = normalizedBlendShapeTangentsNA,
                skinNormals = skinNormals,
                skinTangents = skinTangents
            };
            // The work size is taken from vertexDataPositionNormalTangent.Length, so that array
            // sets the vertex count for this pass.
            JobHandle calculateSkinJobHandle = calculateSkinJob.Schedule(vertexDataPositionNormalTangent.Length, innerLoopBatchCount);

            // Completing here keeps the caller from touching the output or input arrays while
            // workers still hold them.
            calculateSkinJobHandle.Complete();
        }
    }
}
