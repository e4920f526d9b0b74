/*
 * Skins the mesh once per call by dual quaternion (DQS) or linear blend (LBS) skinning, using a
 * plain CPU call, a job-based call, a parallel-job call or, for DQS only, compute shaders. The job
 * paths write either to separate *NA position, normal and tangent arrays (Direct) or to one of
 * three vertexData* arrays picked by VertexBufferFormatChoice, and the GPU path writes to
 * vertexDataBuffer. After skinning, a path may rebuild normals and tangents, then writes motion
 * vectors, then bounds into skinnedMeshBounds, and CopyFrom can replace those bounds last. Async
 * bounds work carries state across calls through skinnedMeshBoundsJobHandle with its flag and
 * through boundsReadbackRequest with its flag, so a pending result is collected on a later call.
 * The run is timed into TIME_Skin, and no skinning work happens when _doSkin is false.
 */
using UnityEngine;

using Unity.Jobs;
using Unity.Collections;

using static Structs;
using UltimateSkin.SkinningLibrary;
using static UltimateSkin.MeshUtilities;

namespace UltimateSkin
{
    /// <summary>
    /// PUBLIC PARTIAL CLASS:
    /// UltimateSkinnedMeshRenderer.CalculateSkin.cs
    /// 
    /// Skinning calculation for the UltimateSkinnedMeshRenderer
    /// </summary>
    public partial class UltimateSkinnedMeshRenderer : MonoBehaviour
    {
        #region Protected/Private Methods

        /// <summary>
        /// Call DQS or LBS Skinning with the specified process option.
        ///      ProcessOption.CPU will use cpu outer loop style skinning
        ///      ProcessOption.CPUJob will use fast job based skinning
        ///      ProcessOption.CPUJobs will use maximum performance parallel jobs skinning
        ///      ProcessOption.GPU will use compute shader based Dual Quaternion Skinning (DQS only)
        /// </summary>
        protected void CalculateSkin()
        {
            #region Calculate Skin

            // start timing skinning calculation
            float skin_t1 = GetElapsedMilliseconds();

            // world scale of the root bone (uniform, so x is used)
            float worldScale = 1.0f;

            // Only lossyScale.x is used, so the skeleton is treated as uniformly scaled. With no
            // root bone the scale stays 1. Only the DQS calls receive this value; the LBS calls
            // take no scale.
            if (rootBone != null)
                worldScale = rootBone.lossyScale.x;


            // calculate skinned mesh if requested (to avoid caching the skins)
            if (_doSkin)
            {
                #region Choose Skinning Algorythm

                // perform warning about using vertex buffers if we don't know the format
                if (meshSetDataOption == MeshSetDataOption.VertexBuffer && VertexBufferFormatChoice == VertexBufferFormat.Unknown)
                {
                    // Writing the member switches this renderer to Direct from now on. The warning
                    // therefore appears only on the call that makes the switch, until the option
                    // is set back to VertexBuffer.
                    Debug.LogWarning("Mesh Set Data Option of VertexBuffer is not supported with this mesh due to unknown format of the vertex buffer. Switching to Direct option. There is a slight performance disadvantage with Direct vs VertexBuffer.");
                    // The assignment comes before any switch reads meshSetDataOption, so this same
                    // call already takes the Direct branch on the CPUJob and CPUJobs paths. The
                    // test runs whatever the skin method or process option is. A renderer on the
                    // CPU or GPU path never reads meshSetDataOption, but it still logs the warning
                    // and has its option rewritten the first time it is called with VertexBuffer
                    // and an Unknown format.
                    meshSetDataOption = MeshSetDataOption.Direct;
                }

                // check the desired skinning calculation option, then run the function
                ProcessOption processOption = ValidatedProcessOption;

                // Each skin method picks a process option. The job paths then pick a data layout,
                // and the vertex buffer layout picks a vertex format. Every leaf skins first, then
                // optionally recalculates normals and tangents, then computes motion vectors, then
                // updates bounds, in that order.
                switch (skinMethod)
                {
                    // DQS passes boneChangeDQs or boneChangeDQsNA together with worldScale on all
                    // four process options. Example: a root bone whose lossyScale is (2, 2, 2)
                    // passes worldScale 2 to the library call on the CPU and job paths, and to the
                    // uniformScale shader value on the GPU path. A non-uniform scale such as (2,
                    // 1, 1) still passes 2, because only the x component is read.
                    case SkinMethod.DQS:
                        #region DQS
                        // processOption is read once from ValidatedProcessOption before this
                        // switch, so every branch in this call sees the same value. A value that
                        // matches none of the four cases skips skinning, motion vectors and bounds
                        // for this call. Only the CopyFrom step after the skinning switch can then
                        // change skinnedMeshBounds.
                        switch (processOption)
                        {
                            // The plain CPU path gets its bounds from the skinning call through
                            // the out argument. Update and UpdateAsync have no effect here;
                            // CopyFrom, applied after the switch, still overrides the result.
                            case ProcessOption.CPU:
                                #region DQS.CPU

                                // process skinned mesh on cpu
                                SkinningLibrary.SkinningLibrary.CalculateSkinDQSCPU
                                (
                                    skinnedMeshVertices,
                                    skinnedMeshNormals,
                                    skinnedMeshTangents,
                                    out skinnedMeshBounds,
                                    blendShapePositions,
                                    normalizedBlendShapeNormals,
                                    normalizedBlendShapeTangents,
                                    bonesPerVertex,
                                    boneWeights,
                                    boneChangeDQs,
                                    worldScale,
                                    _skinNormals,
                                    MeshHasNormals,
                                    _skinTangents,
                                    MeshHasTangents
                                );

                                // recalculate (internally calculates if user requests recalc)
                                if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                {
                                    // need to make our own tangents since recalc only does normals
                                    recalculateNormals.Calculate(skinnedMeshVertices, skinnedMeshNormals);
                                    // Tangents are built from the normals recalculated on the line
                                    // above, so this step must stay after the normals step.
                                    recalculateTangents.Calculate(skinnedMeshVertices, skinnedMeshNormals, skinnedMeshTangents);
                                }


                                // compute motion vectors
                                if (ShouldComputeMotionVectors)
                                    SkinningUtilities.ComputeMotionVectors(skinnedMeshVerticesLast, skinnedMeshVertices, skinnedMeshMotionVectors);

                                #endregion
                                // The CPU branch reads and writes only the managed arrays, such as
                                // skinnedMeshVertices and skinnedMeshVerticesLast, and none of the
                                // *NA arrays used by the job branches. The two sets of buffers
                                // therefore hold separate skinned results and separate previous
                                // positions for motion vectors. Switching between CPU and a job
                                // option between calls does not carry vertices from one set to the
                                // other.
                                break;
                            // CPUJob hands skinning to the library's job-based call, then runs the
                            // motion-vector and bounds jobs with Run on this thread; only
                            // UpdateAsync schedules the bounds job instead. The job branches take
                            // the *NA copies of the blend shape and bone data plus
                            // boneWeightsIndicesNA. bonesPerVertex and boneWeights are the same
                            // fields that the CPU branch passes.
                            case ProcessOption.CPUJob:
                                #region DQS.CPUJob
                                // A bounds job scheduled with UpdateAsync on an earlier call still
                                // reads the vertex arrays that the skinning below writes.
                                // Completing it first keeps the job system from rejecting that
                                // write and collects its result.
                                if (skinnedMeshBoundsJobWasScheduled)
                                {
                                    // Complete blocks the main thread until the scheduled bounds
                                    // job has finished, and returns at once if the job is already
                                    // done. The handle is completed only while the flag is set, so
                                    // a handle that no Schedule call has assigned is never
                                    // completed here.
                                    skinnedMeshBoundsJobHandle.Complete();
                                    // These bounds were computed from the previous call's
                                    // vertices, so UpdateAsync bounds on the job paths always
                                    // trail the mesh by one call.
                                    skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                    // Worked trace with UpdateAsync: call 1 schedules a job on its
                                    // vertices and sets the flag. Call 2 completes it here, stores
                                    // call 1's bounds, clears the flag, skins, then schedules
                                    // again and sets the flag. Between calls the flag is therefore
                                    // true whenever the last job-path call used UpdateAsync, and
                                    // false after Update or CopyFrom.
                                    skinnedMeshBoundsJobWasScheduled = false;
                                }

                                // set the vertex and normal positions to their respective arrays in the skinning job
                                // process vertex skinning on cpu with jobs
                                switch (meshSetDataOption)
                                {
                                    // Direct runs whenever meshSetDataOption is Direct, including
                                    // after the Unknown-format fallback at the top has switched
                                    // it. Only the Direct library calls receive MeshHasNormals and
                                    // MeshHasTangents next to the _skinNormals and _skinTangents
                                    // flags. The vertex-buffer calls receive the skin flags alone,
                                    // and only those that match their format's channels.
                                    case MeshSetDataOption.Direct:
                                        #region DQS.CPUJob.Direct

                                        // The Direct layout writes positions, normals and tangents
                                        // into the separate skinnedMesh*NA arrays. The
                                        // recalculation, motion-vector and bounds steps below read
                                        // those same arrays.
                                        SkinningLibrary.SkinningLibrary.CalculateSkinDQSCPUJobDirect
                                        (
                                            skinnedMeshVerticesNA,
                                            skinnedMeshNormalsNA,
                                            skinnedMeshTangentsNA,
                                            blendShapePositionsNA,
                                            normalizedBlendShapeNormalsNA,
                                            normalizedBlendShapeTangentsNA,
                                            bonesPerVertex,
                                            boneWeights,
                                            boneWeightsIndicesNA,
                                            boneChangeDQsNA,
                                            worldScale,
                                            _skinNormals,
                                            MeshHasNormals,
                                            _skinTangents,
                                            MeshHasTangents
                                        );


                                        // recalculate (internally calculates if user requests recalc)
                                        if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                        {
                                            // need to make our own tangents since recalc only does normals
                                            recalculateNormals.Calculate(skinnedMeshVerticesNA, skinnedMeshNormalsNA);
                                            // This step is gated only by _normalsTangentsOption,
                                            // not by _skinNormals or _skinTangents. It therefore
                                            // runs whenever the option asks for recalculation,
                                            // even if the skinning call above was told not to skin
                                            // normals or tangents. It works on the same
                                            // skinnedMeshVerticesNA, skinnedMeshNormalsNA and
                                            // skinnedMeshTangentsNA arrays that the skinning call
                                            // was given.
                                            recalculateTangents.Calculate(skinnedMeshVerticesNA, skinnedMeshNormalsNA, skinnedMeshTangentsNA);
                                        }



                                        // compute motion vectors
                                        if (ShouldComputeMotionVectors)
                                        {
                                            // Run executes the job on the calling thread, so the
                                            // motion vectors are complete before the bounds step
                                            // starts.
                                            new SkinningUtilitiesMotionVectorsJob()
                                            {
                                                // vertexPositions holds this call's skinned
                                                // positions, and lastPositions has to hold the
                                                // positions from the previous call for each vector
                                                // to span one call of movement. This method reads
                                                // skinnedMeshVerticesLastNA on every job branch but
                                                // never writes it, so the previous positions must
                                                // already be in it when this job runs.
                                                vertexPositions = skinnedMeshVerticesNA,
                                                lastPositions = skinnedMeshVerticesLastNA,
                                                motionVectors = skinnedMeshMotionVectorsNA
                                            }.Run();
                                        }

                                        // Options other than Update and UpdateAsync leave
                                        // skinnedMeshBounds untouched here. CopyFrom is handled
                                        // after the skinning switch.
                                        switch (boundsUpdateOption)
                                        {
                                            // Update gives bounds that match this call's vertices.
                                            // The cost is that the bounds pass runs on the main
                                            // thread before the method returns, on top of the
                                            // skinning and motion-vector work above.
                                            case BoundsUpdateOption.Update:
                                                // The bounds job writes its single result into
                                                // element 0 of skinnedMeshBoundsNA. That element is
                                                // read right after Run returns.
                                                new SkinningUtilitiesBoundsJob()
                                                {
                                                    outBounds = skinnedMeshBoundsNA,
                                                    vertexPositions = skinnedMeshVerticesNA
                                                }.Run();
                                                // Element 0 is the only slot read, so
                                                // skinnedMeshBoundsNA needs a length of at least
                                                // one. The Update and UpdateAsync cases share this
                                                // one slot, and so do the DQS and LBS branches.
                                                skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                // Leaving here skips the UpdateAsync case. Any job
                                                // scheduled on an earlier call was already completed
                                                // at the top of this branch, so after Update no
                                                // bounds job is pending and the flag stays false.
                                                break;
                                            // With UpdateAsync, skinnedMeshBounds keeps the value
                                            // it held after the completion step at the top of this
                                            // branch, or its older value if nothing was pending.
                                            // The job created below computes the bounds that the
                                            // next job-path call will collect.
                                            case BoundsUpdateOption.UpdateAsync:
                                                // No dependency is passed to Schedule, so the vertex
                                                // array must already hold its final values for this
                                                // call when the job is created.
                                                SkinningUtilitiesBoundsJob skinningUtilitiesBoundsJob = new SkinningUtilitiesBoundsJob()
                                                {
                                                    outBounds = skinnedMeshBoundsNA,
                                                    vertexPositions = skinnedMeshVerticesNA
                                                };

                                                // The handle is kept and completed at the top of the
                                                // next CPUJob or CPUJobs call. Nothing in this
                                                // method completes it on the CPU or GPU paths.
                                                skinnedMeshBoundsJobHandle = skinningUtilitiesBoundsJob.Schedule();
                                                // The DQS and LBS job branches all test this same
                                                // flag and complete this same handle. A job
                                                // scheduled here is therefore collected by the next
                                                // CPUJob or CPUJobs call even if skinMethod has
                                                // changed to LBS in between.
                                                skinnedMeshBoundsJobWasScheduled = true;
                                                break;
                                        }
                                        #endregion
                                        break;
                                    // skinnedMeshVerticesNA, skinnedMeshNormalsNA and
                                    // skinnedMeshTangentsNA are not passed to the vertex-buffer
                                    // skinning calls. The skinned data is written to the
                                    // vertexData* array for the chosen format, and the Direct
                                    // arrays keep whatever they held before.
                                    case MeshSetDataOption.VertexBuffer:
                                        #region DQS.CPUJob.VertexBuffer

                                        // The fallback near the top of this method turns
                                        // VertexBuffer with an Unknown format into Direct, so
                                        // Unknown never reaches this switch.
                                        switch (VertexBufferFormatChoice)
                                        {      
                                            case VertexBufferFormat.Position:
                                                #region DQS.CPUJob.VertexBuffer.Position

                                                // The position-only format carries no normals or
                                                // tangents, so neither skinning flag is passed and
                                                // the recalculation step does not run on this
                                                // branch.
                                                SkinningLibrary.SkinningLibrary.CalculateSkinDQSCPUJobVertexBufferPosition
                                                (
                                                    blendShapePositionsNA,
                                                    bonesPerVertex,
                                                    boneWeights,
                                                    boneWeightsIndicesNA,
                                                    boneChangeDQsNA,
                                                    worldScale,
                                                    vertexDataPosition
                                                );



                                                // compute motion vectors
                                                if (ShouldComputeMotionVectors)
                                                {
                                                    // On the vertex-buffer paths the skinned positions
                                                    // live in the vertexData* arrays. The motion-vector
                                                    // and bounds jobs therefore read that array rather
                                                    // than skinnedMeshVerticesNA.
                                                    new SkinningUtilitiesMotionVectorsVertexDataPositionJob()
                                                    {
                                                        // vertexDataPosition supplies this call's positions
                                                        // and skinnedMeshVerticesLastNA supplies the
                                                        // previous ones. The two arrays have to line up
                                                        // index for index, so that each motion vector
                                                        // compares the same vertex across calls.
                                                        vertexData = vertexDataPosition,
                                                        lastPositions = skinnedMeshVerticesLastNA,
                                                        motionVectors = skinnedMeshMotionVectorsNA
                                                    }.Run();
                                                }

                                                // This bounds switch mirrors the Direct one. The
                                                // only difference is the job type, which takes
                                                // vertexData instead of vertexPositions. With
                                                // CopyFrom neither case runs, and the copy after the
                                                // skinning switch supplies the bounds.
                                                switch (boundsUpdateOption)
                                                {
                                                    case BoundsUpdateOption.Update:
                                                        // Run executes the job on the calling thread, so
                                                        // skinnedMeshBoundsNA[0] already holds this call's
                                                        // bounds when the next line reads it.
                                                        new SkinningUtilitiesBoundsVertexDataPositionJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPosition
                                                        }.Run();
                                                        skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                        break;
                                                    case BoundsUpdateOption.UpdateAsync:
                                                        // Every bounds job writes into the same
                                                        // skinnedMeshBoundsNA, so only one of them may be
                                                        // pending at a time. The completion step at the top
                                                        // of this CPUJob branch makes sure the earlier job
                                                        // has finished before this one is created and
                                                        // scheduled.
                                                        SkinningUtilitiesBoundsVertexDataPositionJob skinningUtilitiesBoundsVDPJob = new SkinningUtilitiesBoundsVertexDataPositionJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPosition
                                                        };

                                                        // Schedule with no dependency queues the job for a
                                                        // worker thread and returns at once. The returned
                                                        // handle replaces the one completed at the top of
                                                        // this branch, so only the newest job is tracked.
                                                        skinnedMeshBoundsJobHandle = skinningUtilitiesBoundsVDPJob.Schedule();
                                                        skinnedMeshBoundsJobWasScheduled = true;
                                                        break;
                                                }
                                                #endregion
                                                break;
                                            // Tangents are neither skinned nor recalculated on
                                            // this branch. The library call receives
                                            // normalizedBlendShapeNormalsNA and _skinNormals, but
                                            // no tangent data or tangent flag.
                                            case VertexBufferFormat.PositionNormal:
                                                #region DQS.CPUJob.VertexBuffer.PositionNormal

                                                SkinningLibrary.SkinningLibrary.CalculateSkinDQSCPUJobVertexBufferPositionNormal
                                                (
                                                    blendShapePositionsNA,
                                                    normalizedBlendShapeNormalsNA,
                                                    bonesPerVertex,
                                                    boneWeights,
                                                    boneWeightsIndicesNA,
                                                    boneChangeDQsNA,
                                                    worldScale,
                                                    _skinNormals,
                                                    vertexDataPositionNormal
                                                );
                                                // The position-and-normal format has no tangent
                                                // channel, so only normals are recalculated.
                                                if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                                {
                                                    // This overload takes the vertex data array alone,
                                                    // so the positions it reads and the normals it
                                                    // rebuilds both belong to vertexDataPositionNormal.
                                                    // The separate skinnedMesh*NA arrays take no part in
                                                    // it.
                                                    recalculateNormals.Calculate(vertexDataPositionNormal);
                                                }


                                                // compute motion vectors
                                                if (ShouldComputeMotionVectors)
                                                {
                                                    // The motion vectors still go to
                                                    // skinnedMeshMotionVectorsNA, the same output array
                                                    // used by the Direct branch and the other
                                                    // vertex-buffer branches. Only the source of the
                                                    // current positions changes with the format.
                                                    new SkinningUtilitiesMotionVectorsVertexDataPositionNormalJob()
                                                    {
                                                        vertexData = vertexDataPositionNormal,
                                                        lastPositions = skinnedMeshVerticesLastNA,
                                                        motionVectors = skinnedMeshMotionVectorsNA
                                                    }.Run();
                                                }

                                                switch (boundsUpdateOption)
                                                {
                                                    case BoundsUpdateOption.Update:
                                                        new SkinningUtilitiesBoundsVertexDataPositionNormalJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormal
                                                        }.Run();
                                                        skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                        break;
                                                    case BoundsUpdateOption.UpdateAsync:
                                                        SkinningUtilitiesBoundsVertexDataPositionNormalJob boundsVDPNJob = new SkinningUtilitiesBoundsVertexDataPositionNormalJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormal
                                                        };

                                                        skinnedMeshBoundsJobHandle = boundsVDPNJob.Schedule();
                                                        skinnedMeshBoundsJobWasScheduled = true;
                                                        break;
                                                }
                                                #endregion
                                                break;
                                            // Only this format carries tangents. It is therefore
                                            // the one vertex-buffer layout where
                                            // normalizedBlendShapeTangentsNA and _skinTangents
                                            // reach the library call, and where tangents can be
                                            // recalculated.
                                            case VertexBufferFormat.PositionNormalTangent:
                                                #region DQS.CPUJob.VertexBuffer.PositionNormalTangent

                                                SkinningLibrary.SkinningLibrary.CalculateSkinDQSCPUJobVertexBufferPositionNormalTangent
                                                (
                                                    blendShapePositionsNA,
                                                    normalizedBlendShapeNormalsNA,
                                                    normalizedBlendShapeTangentsNA,
                                                    bonesPerVertex,
                                                    boneWeights,
                                                    boneWeightsIndicesNA,
                                                    boneChangeDQsNA,
                                                    worldScale,
                                                    _skinNormals,
                                                    _skinTangents,
                                                    vertexDataPositionNormalTangent
                                                );
                                                // Tangents are recalculated after normals, from the
                                                // same vertex data, so they use the fresh normals.
                                                if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                                {
                                                    recalculateNormals.Calculate(vertexDataPositionNormalTangent);
                                                    recalculateTangents.Calculate(vertexDataPositionNormalTangent);
                                                }


                                                // compute motion vectors
                                                if (ShouldComputeMotionVectors)
                                                {
                                                    new SkinningUtilitiesMotionVectorsVertexDataPositionNormalTangentJob()
                                                    {
                                                        vertexData = vertexDataPositionNormalTangent,
                                                        lastPositions = skinnedMeshVerticesLastNA,
                                                        motionVectors = skinnedMeshMotionVectorsNA
                                                    }.Run();
                                                }

                                                switch (boundsUpdateOption)
                                                {
                                                    case BoundsUpdateOption.Update:
                                                        new SkinningUtilitiesBoundsVertexDataPositionNormalTangentJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormalTangent
                                                        }.Run();
                                                        skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                        break;
                                                    case BoundsUpdateOption.UpdateAsync:
                                                        SkinningUtilitiesBoundsVertexDataPositionNormalTangentJob boundsVDPNTJob = new SkinningUtilitiesBoundsVertexDataPositionNormalTangentJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormalTangent
                                                        };

                                                        // Each format has its own bounds job type, but all
                                                        // three write to element 0 of skinnedMeshBoundsNA.
                                                        // The value collected at the top of the next
                                                        // job-path call therefore does not depend on which
                                                        // format scheduled the job.
                                                        skinnedMeshBoundsJobHandle = boundsVDPNTJob.Schedule();
                                                        skinnedMeshBoundsJobWasScheduled = true;
                                                        break;
                                                }
                                                #endregion
                                                break;
                                        }

                                        #endregion
                                        break;
                                }
                                #endregion
                                // Leaving the CPUJob case goes straight to the CopyFrom check. A
                                // bounds job scheduled above is still running at that point, and
                                // it may still be running when the method returns.
                                break;
                            // CPUJobs differs from CPUJob in two ways. It passes
                            // innerLoopBatchCount to the skinning call, and it schedules the
                            // motion-vector job as a parallel job that is completed at once
                            // instead of running a single job.
                            case ProcessOption.CPUJobs:
                                #region DQS.CPUJobs

                                // As on the single-job path, a pending async bounds job must
                                // finish before the parallel skinning writes the arrays it reads.
                                if (skinnedMeshBoundsJobWasScheduled)
                                {
                                    // This is the same completion step as in CPUJob. Both branches
                                    // use one handle and one flag, so a job scheduled by a CPUJob
                                    // call is collected by a following CPUJobs call, and the other
                                    // way round.
                                    skinnedMeshBoundsJobHandle.Complete();
                                    skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                    skinnedMeshBoundsJobWasScheduled = false;
                                }

                                switch (meshSetDataOption)
                                {
                                    case MeshSetDataOption.Direct:
                                        #region DQS.CPUJobs.Direct

                                        // innerLoopBatchCount sets how many vertices each worker
                                        // takes per batch in the parallel skinning jobs.
                                        SkinningLibrary.SkinningLibrary.CalculateSkinDQSCPUJobsDirect
                                        (
                                            skinnedMeshVerticesNA,
                                            skinnedMeshNormalsNA,
                                            skinnedMeshTangentsNA,
                                            blendShapePositionsNA,
                                            normalizedBlendShapeNormalsNA,
                                            normalizedBlendShapeTangentsNA,
                                            bonesPerVertex,
                                            boneWeights,
                                            boneWeightsIndicesNA,
                                            boneChangeDQsNA,
                                            worldScale,
                                            _skinNormals,
                                            MeshHasNormals,
                                            _skinTangents,
                                            MeshHasTangents,
                                            innerLoopBatchCount
                                        );


                                        // recalculate (internally calculates if user requests recalc)
                                        if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                        {
                                            // need to make our own tangents since recalc only does normals
                                            recalculateNormals.Calculate(skinnedMeshVerticesNA, skinnedMeshNormalsNA);
                                            // The recalculation calls read skinnedMeshVerticesNA
                                            // as soon as the parallel library call returns. That
                                            // call therefore has to leave the skinned positions
                                            // complete when it returns, with no workers still
                                            // writing them.
                                            recalculateTangents.Calculate(skinnedMeshVerticesNA, skinnedMeshNormalsNA, skinnedMeshTangentsNA);
                                        }



                                        // compute motion vectors
                                        if (ShouldComputeMotionVectors)
                                        {
                                            // Schedule spreads the work across worker threads, but
                                            // the immediate Complete blocks until it finishes. The
                                            // vectors are therefore ready before the bounds step
                                            // reads the same vertex array.
                                            new SkinningUtilitiesMotionVectorsParallelJob()
                                            {
                                                // Worked example: with 10,000 vertices and
                                                // innerLoopBatchCount 64, Schedule splits the range
                                                // into 157 batches, 156 of 64 and one of 16. Workers
                                                // take whole batches, and Complete returns only
                                                // after the last batch is done.
                                                vertexPositions = skinnedMeshVerticesNA,
                                                lastPositions = skinnedMeshVerticesLastNA,
                                                motionVectors = skinnedMeshMotionVectorsNA
                                            }.Schedule(skinnedMeshVerticesNA.Length, innerLoopBatchCount).Complete();
                                        }

                                        switch (boundsUpdateOption)
                                        {
                                            case BoundsUpdateOption.Update:
                                                // The bounds step stays a single job even on the
                                                // parallel path. The Update case runs it on the
                                                // calling thread.
                                                new SkinningUtilitiesBoundsJob()
                                                {
                                                    outBounds = skinnedMeshBoundsNA,
                                                    vertexPositions = skinnedMeshVerticesNA
                                                }.Run();
                                                skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                break;
                                            case BoundsUpdateOption.UpdateAsync:
                                                SkinningUtilitiesBoundsJob skinningUtilitiesBoundsJob = new SkinningUtilitiesBoundsJob()
                                                {
                                                    outBounds = skinnedMeshBoundsNA,
                                                    vertexPositions = skinnedMeshVerticesNA
                                                };

                                                skinnedMeshBoundsJobHandle = skinningUtilitiesBoundsJob.Schedule();
                                                skinnedMeshBoundsJobWasScheduled = true;
                                                break;
                                        }
                                        #endregion
                                        break;
                                    // The parallel vertex-buffer branches write to the same
                                    // vertexData* arrays as the CPUJob ones. Switching between
                                    // CPUJob and CPUJobs between calls keeps the output, the
                                    // motion vectors and the bounds slot in the same place.
                                    case MeshSetDataOption.VertexBuffer:
                                        #region DQS.CPUJobs.VertexBuffer

                                        switch (VertexBufferFormatChoice)
                                        {
                                            case VertexBufferFormat.Position:
                                                #region DQS.CPUJobs.VertexBuffer.Position

                                                // As on the single-job Position branch, the parallel
                                                // position-only call gets neither normal nor tangent
                                                // data nor any skinning flag. Its only extra
                                                // argument is innerLoopBatchCount.
                                                SkinningLibrary.SkinningLibrary.CalculateSkinDQSCPUJobsVertexBufferPosition
                                                (
                                                    blendShapePositionsNA,
                                                    bonesPerVertex,
                                                    boneWeights,
                                                    boneWeightsIndicesNA,
                                                    boneChangeDQsNA,
                                                    worldScale,
                                                    vertexDataPosition,
                                                    innerLoopBatchCount
                                                );

                                                // compute motion vectors
                                                if (ShouldComputeMotionVectors)
                                                {
                                                    // The iteration count comes from
                                                    // skinnedMeshVerticesNA, so that array must have the
                                                    // same length as vertexDataPosition.
                                                    new SkinningUtilitiesMotionVectorsVertexDataPositionParallelJob()
                                                    {
                                                        vertexData = vertexDataPosition,
                                                        lastPositions = skinnedMeshVerticesLastNA,
                                                        motionVectors = skinnedMeshMotionVectorsNA
                                                    }.Schedule(skinnedMeshVerticesNA.Length, innerLoopBatchCount).Complete();
                                                }

                                                switch (boundsUpdateOption)
                                                {
                                                    case BoundsUpdateOption.Update:
                                                        new SkinningUtilitiesBoundsVertexDataPositionJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPosition
                                                        }.Run();
                                                        skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                        break;
                                                    case BoundsUpdateOption.UpdateAsync:
                                                        SkinningUtilitiesBoundsVertexDataPositionJob skinningUtilitiesBoundsVDPJob = new SkinningUtilitiesBoundsVertexDataPositionJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPosition
                                                        };

                                                        skinnedMeshBoundsJobHandle = skinningUtilitiesBoundsVDPJob.Schedule();
                                                        skinnedMeshBoundsJobWasScheduled = true;
                                                        break;
                                                }
                                                #endregion
                                                break;
                                            case VertexBufferFormat.PositionNormal:
                                                #region DQS.CPUJobs.VertexBuffer.PositionNormal

                                                SkinningLibrary.SkinningLibrary.CalculateSkinDQSCPUJobsVertexBufferPositionNormal
                                                (
                                                    blendShapePositionsNA,
                                                    normalizedBlendShapeNormalsNA,
                                                    bonesPerVertex,
                                                    boneWeights,
                                                    boneWeightsIndicesNA,
                                                    boneChangeDQsNA,
                                                    worldScale,
                                                    _skinNormals,
                                                    vertexDataPositionNormal,
                                                    innerLoopBatchCount
                                                );
                                                if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                                {
                                                    recalculateNormals.Calculate(vertexDataPositionNormal);
                                                }


                                                // compute motion vectors
                                                if (ShouldComputeMotionVectors)
                                                {
                                                    // The count again comes from skinnedMeshVerticesNA,
                                                    // which must match the length of
                                                    // vertexDataPositionNormal.
                                                    new SkinningUtilitiesMotionVectorsVertexDataPositionNormalParallelJob()
                                                    {
                                                        vertexData = vertexDataPositionNormal,
                                                        lastPositions = skinnedMeshVerticesLastNA,
                                                        motionVectors = skinnedMeshMotionVectorsNA
                                                    }.Schedule(skinnedMeshVerticesNA.Length, innerLoopBatchCount).Complete();
                                                }

                                                switch (boundsUpdateOption)
                                                {
                                                    case BoundsUpdateOption.Update:
                                                        new SkinningUtilitiesBoundsVertexDataPositionNormalJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormal
                                                        }.Run();
                                                        skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                        break;
                                                    case BoundsUpdateOption.UpdateAsync:
                                                        SkinningUtilitiesBoundsVertexDataPositionNormalJob boundsVDPNJob = new SkinningUtilitiesBoundsVertexDataPositionNormalJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormal
                                                        };

                                                        skinnedMeshBoundsJobHandle = boundsVDPNJob.Schedule();
                                                        skinnedMeshBoundsJobWasScheduled = true;
                                                        break;
                                                }
                                                #endregion
                                                break;
                                            case VertexBufferFormat.PositionNormalTangent:
                                                #region DQS.CPUJobs.VertexBuffer.PositionNormalTangent

                                                SkinningLibrary.SkinningLibrary.CalculateSkinDQSCPUJobsVertexBufferPositionNormalTangent
                                                (
                                                    blendShapePositionsNA,
                                                    normalizedBlendShapeNormalsNA,
                                                    normalizedBlendShapeTangentsNA,
                                                    bonesPerVertex,
                                                    boneWeights,
                                                    boneWeightsIndicesNA,
                                                    boneChangeDQsNA,
                                                    worldScale,
                                                    _skinNormals,
                                                    _skinTangents,
                                                    vertexDataPositionNormalTangent,
                                                    innerLoopBatchCount
                                                );
                                                if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                                {
                                                    recalculateNormals.Calculate(vertexDataPositionNormalTangent);
                                                    recalculateTangents.Calculate(vertexDataPositionNormalTangent);
                                                }


                                                // compute motion vectors
                                                if (ShouldComputeMotionVectors)
                                                {
                                                    // The count again comes from skinnedMeshVerticesNA,
                                                    // which must match the length of
                                                    // vertexDataPositionNormalTangent.
                                                    new SkinningUtilitiesMotionVectorsVertexDataPositionNormalTangentParallelJob()
                                                    {
                                                        vertexData = vertexDataPositionNormalTangent,
                                                        lastPositions = skinnedMeshVerticesLastNA,
                                                        motionVectors = skinnedMeshMotionVectorsNA
                                                    }.Schedule(skinnedMeshVerticesNA.Length, innerLoopBatchCount).Complete();
                                                }

                                                switch (boundsUpdateOption)
                                                {
                                                    case BoundsUpdateOption.Update:
                                                        new SkinningUtilitiesBoundsVertexDataPositionNormalTangentJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormalTangent
                                                        }.Run();
                                                        skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                        break;
                                                    case BoundsUpdateOption.UpdateAsync:
                                                        SkinningUtilitiesBoundsVertexDataPositionNormalTangentJob boundsVDPNTJob = new SkinningUtilitiesBoundsVertexDataPositionNormalTangentJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormalTangent
                                                        };

                                                        skinnedMeshBoundsJobHandle = boundsVDPNTJob.Schedule();
                                                        skinnedMeshBoundsJobWasScheduled = true;
                                                        break;
                                                }
                                                #endregion
                                                break;
                                        }
                                        #endregion
                                        break;
                                }
                                #endregion
                                break;
                            // Only DQS reaches the compute shaders. The LBS branch has no GPU
                            // work.
                            case ProcessOption.GPU:
                                #region DQS.GPU

                                // process GPU
                                if (_didInitGPU)
                                {
                                    // choose the skinning kernel based on if we are computing normals
                                    int skinKernel = -1;

                                    // set the current kernel
                                    switch (_normalsTangentsOption)
                                    {
                                        // Each case picks the kernel whose outputs match the
                                        // normals and tangents option.
                                        case NormalsTangentsProcessing.None:
                                            // With None, only positions are skinned.
                                            // startingNormalsGPU and startingTangentsGPU are
                                            // neither filled nor bound for this kernel, so any
                                            // values left in them from earlier calls are not read
                                            // through this binding.
                                            skinKernel = GPUSkinPositionsKernel;
                                            break;
                                        case NormalsTangentsProcessing.SkinNormals:
                                            // The normals upload happens only in the two cases
                                            // that skin normals. SetData copies
                                            // normalizedBlendShapeNormalsNA into
                                            // startingNormalsGPU on each of those calls, so the
                                            // kernel starts from the current contents of that
                                            // array each time.
                                            skinKernel = GPUSkinPositionsNormalsKernel;

                                            // set the normals that this algorythm has to output
                                            startingNormalsGPU.SetData(normalizedBlendShapeNormalsNA);
                                            // Compute shader buffer bindings belong to one kernel,
                                            // so the binding is made on the kernel chosen here.
                                            GPUSkinShader.SetBuffer(skinKernel, "startingNormals", startingNormalsGPU);
                                            break;
                                        case NormalsTangentsProcessing.SkinNormalsAndTangents:
                                            // This is the only case that fills and binds
                                            // startingTangentsGPU. The normals upload is repeated
                                            // here because it applies to a different kernel from
                                            // the SkinNormals case.
                                            skinKernel = GPUSkinPositionsNormalsTangentsKernel;

                                            // set the normals that this algorythm has to output
                                            startingNormalsGPU.SetData(normalizedBlendShapeNormalsNA);
                                            GPUSkinShader.SetBuffer(skinKernel, "startingNormals", startingNormalsGPU);

                                            // set the tangents that this algorythm has to output
                                            startingTangentsGPU.SetData(normalizedBlendShapeTangentsNA);
                                            GPUSkinShader.SetBuffer(skinKernel, "startingTangents", startingTangentsGPU);
                                            break;
                                        case NormalsTangentsProcessing.RecalculateNormalsAndTangents:
                                            // Recalculation uses the positions-only kernel because
                                            // normals and tangents are rebuilt from the skinned
                                            // positions after the dispatch.
                                            skinKernel = GPUSkinPositionsKernel;
                                            // A value matching none of the four cases leaves
                                            // skinKernel at -1. That index is then handed to every
                                            // SetBuffer call and to the Dispatch that follows.
                                            break;
                                    }


                                    // set stuff in the compute buffer
                                    GPUSkinShader.SetBuffer(skinKernel, "vertexDataOut", vertexDataBuffer);
                                    // vertexDataOut is where the kernel writes its results. The
                                    // recalculation, motion-vector and bounds steps below all work
                                    // on this same vertexDataBuffer, so they have to come after
                                    // the skinning dispatch.
                                    GPUSkinShader.SetBuffer(skinKernel, "bonesPerVertex", bonesPerVertexGPU);
                                    // The strings passed to SetBuffer, such as "boneWeights" and
                                    // "boneWeightIndices", have to match the buffer names declared
                                    // in the compute shader. Otherwise the kernel does not see the
                                    // data bound here.
                                    GPUSkinShader.SetBuffer(skinKernel, "boneWeights", boneWeightsGPU);
                                    // bonesPerVertexGPU, boneWeightsGPU and boneWeightsIndicesGPU
                                    // are bound here, but this method never fills them. They must
                                    // already hold this mesh's weight data before the first GPU
                                    // call, while the starting positions and bone dual quaternions
                                    // are uploaded anew on every call.
                                    GPUSkinShader.SetBuffer(skinKernel, "boneWeightIndices", boneWeightsIndicesGPU);

                                    // set the positions that this algorythm has to output
                                    startingPositionsGPU.SetData(blendShapePositionsNA);
                                    GPUSkinShader.SetBuffer(skinKernel, "startingPositions", startingPositionsGPU);

                                    // set the dqs data for this algorythm because it needs that
                                    boneChangeDQsGPU.SetData(boneChangeDQsNA);
                                    // boneChangeDQsGPU is refilled from boneChangeDQsNA on each
                                    // call. Next, the uniform scale is set and the kernel is
                                    // dispatched with numSkinThreadGroups groups along x. SetFloat
                                    // is not tied to one kernel, so uniformScale applies to every
                                    // kernel of GPUSkinShader. numSkinThreadGroups times the
                                    // kernel's thread-group size has to reach the vertex count for
                                    // every vertex to be skinned.
                                    GPUSkinShader.SetBuffer(skinKernel, "boneChangeDQs", boneChangeDQsGPU);


                                    // set the world scale of the skeleton
                                    GPUSkinShader.SetFloat("uniformScale", worldScale);


                                    // dispatch the skinning shader
                                    GPUSkinShader.Dispatch(skinKernel, numSkinThreadGroups, 1, 1);


                                    // recalculate (internally calculates if user requests recalc)
                                    if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                    {
                                        // Recalculation works on the GPU vertex buffer after the
                                        // skinning dispatch and before the motion-vector and
                                        // bounds kernels read it.
                                        recalculateNormals.Calculate(vertexDataBuffer);
                                        // Both recalculation calls take only vertexDataBuffer.
                                        // Whatever they rebuild is therefore in the buffer that
                                        // the motion-vector and bounds kernels below read.
                                        recalculateTangents.Calculate(vertexDataBuffer);
                                    }


                                    // compute motion vectors
                                    if (ShouldComputeMotionVectors)
                                    {
                                        // The motion vectors are written into uvDataBuffer, from
                                        // the difference between the last and current vertex data.
                                        GPUMotionVectorsShader.SetBuffer(GPUMotionVectorsKernel, "uvDataOut", uvDataBuffer);
                                        // lastVertexDataBuffer has to hold the previous call's
                                        // vertex data for each vector to span one call of
                                        // movement. The CopyBuffer after the dispatch below
                                        // refreshes it with this call's data.
                                        GPUMotionVectorsShader.SetBuffer(GPUMotionVectorsKernel, "lastVertexData", lastVertexDataBuffer);
                                        // The copy into lastVertexDataBuffer happens only inside
                                        // this block, so it is not refreshed while
                                        // ShouldComputeMotionVectors is false. On the first call
                                        // after it turns true again, the vectors are measured
                                        // against the data from the last call that computed them,
                                        // not from the previous call.
                                        GPUMotionVectorsShader.SetBuffer(GPUMotionVectorsKernel, "currentVertexData", vertexDataBuffer);
                                        // This uses the same group count as the skinning dispatch,
                                        // so it covers the same vertices.
                                        GPUMotionVectorsShader.Dispatch(GPUMotionVectorsKernel, numSkinThreadGroups, 1, 1);

                                        // copy new buffer to the last buffer
                                        Graphics.CopyBuffer(vertexDataBuffer, lastVertexDataBuffer);
                                    }


                                    // perform bounds update if it is requested
                                    // (skipped while a previous async bounds readback is still pending)
                                    switch (true)
                                    {
                                        // switch (true) with its single case true acts as a block
                                        // that break can leave early. The break in the else branch
                                        // below jumps past the bounds-option switch to the end of
                                        // this block, so nothing else in it runs.
                                        case true:
                                            // While an async readback from an earlier call is
                                            // still in flight, no new bounds dispatch is made.
                                            // This keeps boundsBuffer from being overwritten
                                            // before the request has copied it, and
                                            // skinnedMeshBounds keeps its older value. The check
                                            // comes before the option switch, so it also holds
                                            // when boundsUpdateOption has since been set to
                                            // Update.
                                            if (asyncGPUBoundsRequestWasScheduled)
                                            {
                                                // A finished request that reports an error leaves
                                                // skinnedMeshBounds unchanged. The flag is still
                                                // cleared below, so a fresh dispatch can be issued
                                                // in this same call.
                                                if (boundsReadbackRequest.done)
                                                {
                                                    // Reading done does not wait for the GPU; it only
                                                    // reports whether the readback has finished. An
                                                    // unfinished request sends control to the else
                                                    // branch, and the check repeats on the next GPU
                                                    // call.
                                                    if (!boundsReadbackRequest.hasError)
                                                    {
                                                        // GetData<Bounds> reads the copied bytes of
                                                        // boundsBuffer as Bounds values. The kernel must
                                                        // therefore write element 0 in the same layout as
                                                        // the Bounds struct for the value taken here to be
                                                        // meaningful.
                                                        var gpuNativeData = boundsReadbackRequest.GetData<Bounds>();
                                                        // The length test keeps the previous bounds when the
                                                        // request returns no elements, instead of indexing
                                                        // past the end.
                                                        if (gpuNativeData.Length > 0)
                                                            skinnedMeshBounds = gpuNativeData[0];
                                                    }

                                                    // Clearing the flag on completion, with or without
                                                    // an error, lets the option switch below run in this
                                                    // call.
                                                    asyncGPUBoundsRequestWasScheduled = false;
                                                }
                                                else
                                                    break;
                                            }
                                            // Other bounds options dispatch nothing on the GPU.
                                            // CopyFrom is applied after the skinning switch.
                                            switch (boundsUpdateOption)
                                            {
                                                // Update dispatches the bounds kernel and reads its
                                                // result back in the same call. skinnedMeshBounds
                                                // then matches this call's vertices, unlike
                                                // UpdateAsync, whose result arrives on a later call.
                                                case BoundsUpdateOption.Update:
                                                    #region Compute Bounds

                                                    // Dispatches are carried out in the order they were
                                                    // issued. The bounds kernel therefore reads
                                                    // vertexDataBuffer after the skinning dispatch and
                                                    // the motion-vector dispatch of this call.
                                                    GPUBoundsShader.SetBuffer(GPUBoundsKernel, "currentVertexData", vertexDataBuffer);
                                                    GPUBoundsShader.SetBuffer(GPUBoundsKernel, "outBounds", boundsBuffer);

                                                    // count is the number of elements in
                                                    // vertexDataBuffer, which is the vertex count, not a
                                                    // size in bytes.
                                                    GPUBoundsShader.SetInt("vertexCount", vertexDataBuffer.count);

                                                    // Only one thread group is dispatched, so that
                                                    // single group has to cover every vertex counted by
                                                    // vertexCount.
                                                    GPUBoundsShader.Dispatch(GPUBoundsKernel, 1, 1, 1);

                                                    // A one-element managed array is allocated on every
                                                    // call to receive the readback.
                                                    Bounds[] localBounds = new Bounds[1];
                                                    // GetData on a ComputeBuffer waits for the queued
                                                    // skinning and bounds dispatches to finish, so
                                                    // Update on the GPU path stalls the main thread on
                                                    // every call. The arguments copy one element from
                                                    // buffer index 0 into array index 0.
                                                    boundsBuffer.GetData(localBounds, 0, 0, 1);

                                                    // localBounds[0] now holds bounds for this call's
                                                    // vertices, and only that value is kept. The
                                                    // one-element array is dropped when the method
                                                    // returns.
                                                    skinnedMeshBounds = localBounds[0];

                                                    #endregion
                                                    break;
                                                case BoundsUpdateOption.UpdateAsync:
                                                    #region Compute Bounds Async

                                                    // The async case dispatches the same bounds kernel
                                                    // and differs only in how the result is read back.
                                                    GPUBoundsShader.SetBuffer(GPUBoundsKernel, "currentVertexData", vertexDataBuffer);
                                                    GPUBoundsShader.SetBuffer(GPUBoundsKernel, "outBounds", boundsBuffer);

                                                    // vertexDataBuffer.count is read on each dispatch,
                                                    // so vertexCount follows the buffer's element count
                                                    // even if the buffer is recreated with another size.
                                                    GPUBoundsShader.SetInt("vertexCount", vertexDataBuffer.count);

                                                    GPUBoundsShader.Dispatch(GPUBoundsKernel, 1, 1, 1);

                                                    // The request copies boundsBuffer after the GPU has
                                                    // run the bounds kernel. Its result is read only on
                                                    // a later call, through the check above, so bounds
                                                    // from this path trail the skinned vertices by at
                                                    // least one call.
                                                    boundsReadbackRequest = UnityEngine.Rendering.AsyncGPUReadback.Request(boundsBuffer);
                                                    // The flag is the only record that a request is in
                                                    // flight. The check at the top of this block reads
                                                    // it on the next GPU call. The CPU and job paths
                                                    // leave both this flag and boundsReadbackRequest
                                                    // untouched, so a request made here waits until the
                                                    // GPU path runs again.
                                                    asyncGPUBoundsRequestWasScheduled = true;

                                                    #endregion
                                                    break;
                                            }
                                            // This break leaves the switch (true) block. The early
                                            // break taken while a request is still pending lands
                                            // at the same point, so both routes continue with the
                                            // end of the GPU case.
                                            break;
                                    }
                                }
                                else
                                {
                                    // This error is logged on every call while the GPU resources
                                    // are not initialised, and the mesh is not skinned.
                                    Debug.LogError("GPU was not init properly. Cannot dispatch GPU compute shader.");
                                }
                                #endregion
                                break;
                        }
                        #endregion
                        // End of DQS: control continues to the CopyFrom check, which runs after
                        // every process option, including a GPU call that reported its
                        // initialisation error.
                        break;
                    // The LBS branches share every output with the DQS branches: the Direct
                    // arrays, the vertexData* arrays, the motion-vector arrays, the bounds slot,
                    // and the job handle and its flag. Switching skinMethod between calls keeps
                    // the same outputs and the same pending bounds job.
                    case SkinMethod.LBS:
                        #region LBS

                        // call the appopriate LBS skinning function
                        switch (processOption)
                        {
                            // LBS on the CPU uses bone matrices and receives no worldScale. As on
                            // the DQS CPU path, its bounds come through the out argument.
                            case ProcessOption.CPU:
                                #region LBS.CPU

                                // process skinned mesh on cpu
                                SkinningLibrary.SkinningLibrary.CalculateSkinLBSCPU
                                (
                                    skinnedMeshVertices,
                                    skinnedMeshNormals,
                                    skinnedMeshTangents,
                                    out skinnedMeshBounds,
                                    blendShapePositions,
                                    normalizedBlendShapeNormals,
                                    normalizedBlendShapeTangents,
                                    bonesPerVertex,
                                    boneWeights,
                                    boneChangeMatrices,
                                    _skinNormals,
                                    MeshHasNormals,
                                    _skinTangents,
                                    MeshHasTangents
                                );

                                // recalculate (internally calculates if user requests recalc)
                                if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                {
                                    // need to make our own tangents since recalc only does normals
                                    recalculateNormals.Calculate(skinnedMeshVertices, skinnedMeshNormals);
                                    recalculateTangents.Calculate(skinnedMeshVertices, skinnedMeshNormals, skinnedMeshTangents);
                                }


                                // compute motion vectors
                                if (ShouldComputeMotionVectors)
                                    SkinningUtilities.ComputeMotionVectors(skinnedMeshVerticesLast, skinnedMeshVertices, skinnedMeshMotionVectors);

                                #endregion
                                // The out argument must be assigned by the call, so
                                // skinnedMeshBounds is replaced on each LBS CPU call whatever
                                // boundsUpdateOption is. The only later change in this call is
                                // CopyFrom with a non-null source.
                                break;
                            case ProcessOption.CPUJob:
                                #region LBS.CPUJob

                                // A bounds job pending from an earlier call must finish before the
                                // LBS skinning writes the vertex arrays it reads.
                                if (skinnedMeshBoundsJobWasScheduled)
                                {
                                    skinnedMeshBoundsJobHandle.Complete();
                                    skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                    // Once the flag is cleared, no bounds job is pending. The LBS
                                    // skinning below may then write skinnedMeshVerticesNA or the
                                    // vertexData* arrays that the finished job was reading.
                                    skinnedMeshBoundsJobWasScheduled = false;
                                }

                                // set the vertex and normal positions to their respective arrays in the skinning job
                                // process vertex skinning on cpu with jobs
                                switch (meshSetDataOption)
                                {
                                    case MeshSetDataOption.Direct:
                                        #region LBS.CPUJob.Direct

                                        // The LBS job paths take boneChangeMatricesNA where DQS
                                        // takes dual quaternions, and they have no scale argument.
                                        SkinningLibrary.SkinningLibrary.CalculateSkinLBSCPUJobDirect
                                        (
                                            skinnedMeshVerticesNA,
                                            skinnedMeshNormalsNA,
                                            skinnedMeshTangentsNA,
                                            blendShapePositionsNA,
                                            normalizedBlendShapeNormalsNA,
                                            normalizedBlendShapeTangentsNA,
                                            bonesPerVertex,
                                            boneWeights,
                                            boneWeightsIndicesNA,
                                            boneChangeMatricesNA,
                                            _skinNormals,
                                            MeshHasNormals,
                                            _skinTangents,
                                            MeshHasTangents
                                        );


                                        // recalculate (internally calculates if user requests recalc)
                                        if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                        {
                                            // need to make our own tangents since recalc only does normals
                                            recalculateNormals.Calculate(skinnedMeshVerticesNA, skinnedMeshNormalsNA);
                                            recalculateTangents.Calculate(skinnedMeshVerticesNA, skinnedMeshNormalsNA, skinnedMeshTangentsNA);
                                        }



                                        // compute motion vectors
                                        if (ShouldComputeMotionVectors)
                                        {
                                            // The single-job motion-vector step on LBS uses the
                                            // same job type and the same arrays as on DQS. Only
                                            // the skinning that produced skinnedMeshVerticesNA
                                            // differs.
                                            new SkinningUtilitiesMotionVectorsJob()
                                            {
                                                vertexPositions = skinnedMeshVerticesNA,
                                                lastPositions = skinnedMeshVerticesLastNA,
                                                motionVectors = skinnedMeshMotionVectorsNA
                                            }.Run();
                                        }

                                        switch (boundsUpdateOption)
                                        {
                                            case BoundsUpdateOption.Update:
                                                new SkinningUtilitiesBoundsJob()
                                                {
                                                    outBounds = skinnedMeshBoundsNA,
                                                    vertexPositions = skinnedMeshVerticesNA
                                                }.Run();
                                                skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                break;
                                            case BoundsUpdateOption.UpdateAsync:
                                                SkinningUtilitiesBoundsJob skinningUtilitiesBoundsJob = new SkinningUtilitiesBoundsJob()
                                                {
                                                    outBounds = skinnedMeshBoundsNA,
                                                    vertexPositions = skinnedMeshVerticesNA
                                                };

                                                skinnedMeshBoundsJobHandle = skinningUtilitiesBoundsJob.Schedule();
                                                skinnedMeshBoundsJobWasScheduled = true;
                                                break;
                                        }
                                        #endregion
                                        break;
                                    case MeshSetDataOption.VertexBuffer:
                                        #region LBS.CPUJob.VertexBuffer

                                        switch (VertexBufferFormatChoice)
                                        {
                                            case VertexBufferFormat.Position:
                                                #region LBS.CPUJob.VertexBuffer.Position

                                                // The LBS position-only format carries no normals or
                                                // tangents, so there is no recalculation step here.
                                                SkinningLibrary.SkinningLibrary.CalculateSkinLBSCPUJobVertexBufferPosition
                                                (
                                                    blendShapePositionsNA,
                                                    bonesPerVertex,
                                                    boneWeights,
                                                    boneWeightsIndicesNA,
                                                    boneChangeMatricesNA,
                                                    vertexDataPosition
                                                );


                                                // compute motion vectors
                                                if (ShouldComputeMotionVectors)
                                                {
                                                    new SkinningUtilitiesMotionVectorsVertexDataPositionJob()
                                                    {
                                                        vertexData = vertexDataPosition,
                                                        lastPositions = skinnedMeshVerticesLastNA,
                                                        motionVectors = skinnedMeshMotionVectorsNA
                                                    }.Run();
                                                }

                                                switch (boundsUpdateOption)
                                                {
                                                    case BoundsUpdateOption.Update:
                                                        new SkinningUtilitiesBoundsVertexDataPositionJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPosition
                                                        }.Run();
                                                        skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                        break;
                                                    case BoundsUpdateOption.UpdateAsync:
                                                        SkinningUtilitiesBoundsVertexDataPositionJob skinningUtilitiesBoundsVDPJob = new SkinningUtilitiesBoundsVertexDataPositionJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPosition
                                                        };

                                                        skinnedMeshBoundsJobHandle = skinningUtilitiesBoundsVDPJob.Schedule();
                                                        skinnedMeshBoundsJobWasScheduled = true;
                                                        break;
                                                }
                                                #endregion
                                                break;
                                            // As on DQS, RecalculateNormalsAndTangents rebuilds
                                            // only normals with this format. Rebuilt tangents come
                                            // only from the Direct and PositionNormalTangent
                                            // layouts, and from the CPU path.
                                            case VertexBufferFormat.PositionNormal:
                                                #region LBS.CPUJob.VertexBuffer.PositionNormal

                                                SkinningLibrary.SkinningLibrary.CalculateSkinLBSCPUJobVertexBufferPositionNormal
                                                (
                                                    blendShapePositionsNA,
                                                    normalizedBlendShapeNormalsNA,
                                                    bonesPerVertex,
                                                    boneWeights,
                                                    boneWeightsIndicesNA,
                                                    boneChangeMatricesNA,
                                                    _skinNormals,
                                                    vertexDataPositionNormal
                                                );
                                                if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                                {
                                                    recalculateNormals.Calculate(vertexDataPositionNormal);
                                                }


                                                // compute motion vectors
                                                if (ShouldComputeMotionVectors)
                                                {
                                                    new SkinningUtilitiesMotionVectorsVertexDataPositionNormalJob()
                                                    {
                                                        vertexData = vertexDataPositionNormal,
                                                        lastPositions = skinnedMeshVerticesLastNA,
                                                        motionVectors = skinnedMeshMotionVectorsNA
                                                    }.Run();
                                                }

                                                switch (boundsUpdateOption)
                                                {
                                                    case BoundsUpdateOption.Update:
                                                        new SkinningUtilitiesBoundsVertexDataPositionNormalJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormal
                                                        }.Run();
                                                        skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                        break;
                                                    case BoundsUpdateOption.UpdateAsync:
                                                        SkinningUtilitiesBoundsVertexDataPositionNormalJob boundsVDPNJob = new SkinningUtilitiesBoundsVertexDataPositionNormalJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormal
                                                        };

                                                        skinnedMeshBoundsJobHandle = boundsVDPNJob.Schedule();
                                                        skinnedMeshBoundsJobWasScheduled = true;
                                                        break;
                                                }
                                                #endregion
                                                break;
                                            case VertexBufferFormat.PositionNormalTangent:
                                                #region LBS.CPUJob.VertexBuffer.PositionNormalTangent

                                                SkinningLibrary.SkinningLibrary.CalculateSkinLBSCPUJobVertexBufferPositionNormalTangent
                                                (
                                                    blendShapePositionsNA,
                                                    normalizedBlendShapeNormalsNA,
                                                    normalizedBlendShapeTangentsNA,
                                                    bonesPerVertex,
                                                    boneWeights,
                                                    boneWeightsIndicesNA,
                                                    boneChangeMatricesNA,
                                                    _skinNormals,
                                                    _skinTangents,
                                                    vertexDataPositionNormalTangent
                                                );
                                                if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                                {
                                                    recalculateNormals.Calculate(vertexDataPositionNormalTangent);
                                                    recalculateTangents.Calculate(vertexDataPositionNormalTangent);
                                                }


                                                // compute motion vectors
                                                if (ShouldComputeMotionVectors)
                                                {
                                                    new SkinningUtilitiesMotionVectorsVertexDataPositionNormalTangentJob()
                                                    {
                                                        vertexData = vertexDataPositionNormalTangent,
                                                        lastPositions =skinnedMeshVerticesLastNA,
                                                        motionVectors = skinnedMeshMotionVectorsNA
                                                    }.Run();
                                                }

                                                switch (boundsUpdateOption)
                                                {
                                                    case BoundsUpdateOption.Update:
                                                        new SkinningUtilitiesBoundsVertexDataPositionNormalTangentJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormalTangent
                                                        }.Run();
                                                        skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                        break;
                                                    case BoundsUpdateOption.UpdateAsync:
                                                        SkinningUtilitiesBoundsVertexDataPositionNormalTangentJob boundsVDPNTJob = new SkinningUtilitiesBoundsVertexDataPositionNormalTangentJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormalTangent
                                                        };

                                                        skinnedMeshBoundsJobHandle = boundsVDPNTJob.Schedule();
                                                        skinnedMeshBoundsJobWasScheduled = true;
                                                        break;
                                                }
                                                #endregion
                                                break;
                                        }
                                        #endregion
                                        break;
                                }
                                #endregion
                                break;
                            // The LBS parallel branch sizes its vertex-buffer motion-vector jobs
                            // by the vertexData* array lengths, while the DQS parallel branch uses
                            // skinnedMeshVerticesNA.Length. The Direct branches of both use
                            // skinnedMeshVerticesNA.Length.
                            case ProcessOption.CPUJobs:
                                #region LBS.CPUJobs

                                // As on the other job paths, a pending bounds job is completed and
                                // its result taken before the skinning overwrites its input.
                                if (skinnedMeshBoundsJobWasScheduled)
                                {
                                    skinnedMeshBoundsJobHandle.Complete();
                                    skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                    skinnedMeshBoundsJobWasScheduled = false;
                                }

                                switch (meshSetDataOption)
                                {
                                    case MeshSetDataOption.Direct:
                                        #region LBS.CPUJobs.Direct

                                        SkinningLibrary.SkinningLibrary.CalculateSkinLBSCPUJobsDirect
                                        (
                                            skinnedMeshVerticesNA,
                                            skinnedMeshNormalsNA,
                                            skinnedMeshTangentsNA,
                                            blendShapePositionsNA,
                                            normalizedBlendShapeNormalsNA,
                                            normalizedBlendShapeTangentsNA,
                                            bonesPerVertex,
                                            boneWeights,
                                            boneWeightsIndicesNA,
                                            boneChangeMatricesNA,
                                            _skinNormals,
                                            MeshHasNormals,
                                            _skinTangents,
                                            MeshHasTangents,
                                            innerLoopBatchCount
                                        );


                                        // recalculate (internally calculates if user requests recalc)
                                        if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                        {
                                            // need to make our own tangents since recalc only does normals
                                            recalculateNormals.Calculate(skinnedMeshVerticesNA, skinnedMeshNormalsNA);
                                            recalculateTangents.Calculate(skinnedMeshVerticesNA, skinnedMeshNormalsNA, skinnedMeshTangentsNA);
                                        }



                                        // compute motion vectors
                                        if (ShouldComputeMotionVectors)
                                        {
                                            new SkinningUtilitiesMotionVectorsParallelJob()
                                            {
                                                vertexPositions = skinnedMeshVerticesNA,
                                                lastPositions = skinnedMeshVerticesLastNA,
                                                motionVectors = skinnedMeshMotionVectorsNA
                                            }.Schedule(skinnedMeshVerticesNA.Length, innerLoopBatchCount).Complete();
                                        }

                                        switch (boundsUpdateOption)
                                        {
                                            case BoundsUpdateOption.Update:
                                                new SkinningUtilitiesBoundsJob()
                                                {
                                                    outBounds = skinnedMeshBoundsNA,
                                                    vertexPositions = skinnedMeshVerticesNA
                                                }.Run();
                                                skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                break;
                                            case BoundsUpdateOption.UpdateAsync:
                                                SkinningUtilitiesBoundsJob skinningUtilitiesBoundsJob = new SkinningUtilitiesBoundsJob()
                                                {
                                                    outBounds = skinnedMeshBoundsNA,
                                                    vertexPositions = skinnedMeshVerticesNA
                                                };

                                                skinnedMeshBoundsJobHandle = skinningUtilitiesBoundsJob.Schedule();
                                                skinnedMeshBoundsJobWasScheduled = true;
                                                break;
                                        }
                                        #endregion
                                        break;
                                    case MeshSetDataOption.VertexBuffer:
                                        #region LBS.CPUJobs.VertexBuffer

                                        switch (VertexBufferFormatChoice)
                                        {
                                            // Worked example: if vertexDataPosition holds 5,000
                                            // entries and innerLoopBatchCount is 32, the
                                            // motion-vector job below runs 157 batches, 156 of 32
                                            // and one of 8. Complete then blocks until all of them
                                            // are done.
                                            case VertexBufferFormat.Position:
                                                #region LBS.CPUJobs.VertexBuffer.Position

                                                SkinningLibrary.SkinningLibrary.CalculateSkinLBSCPUJobsVertexBufferPosition
                                                (
                                                    blendShapePositionsNA,
                                                    bonesPerVertex,
                                                    boneWeights,
                                                    boneWeightsIndicesNA,
                                                    boneChangeMatricesNA,
                                                    vertexDataPosition,
                                                    innerLoopBatchCount
                                                );


                                                // compute motion vectors
                                                if (ShouldComputeMotionVectors)
                                                {
                                                    // Here the count comes from vertexDataPosition
                                                    // itself, the same array the job reads.
                                                    new SkinningUtilitiesMotionVectorsVertexDataPositionParallelJob()
                                                    {
                                                        vertexData = vertexDataPosition,
                                                        lastPositions = skinnedMeshVerticesLastNA,
                                                        motionVectors = skinnedMeshMotionVectorsNA
                                                    }.Schedule(vertexDataPosition.Length, innerLoopBatchCount).Complete();
                                                }

                                                switch (boundsUpdateOption)
                                                {
                                                    case BoundsUpdateOption.Update:
                                                        new SkinningUtilitiesBoundsVertexDataPositionJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPosition
                                                        }.Run();
                                                        skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                        break;
                                                    case BoundsUpdateOption.UpdateAsync:
                                                        SkinningUtilitiesBoundsVertexDataPositionJob skinningUtilitiesBoundsVDPJob = new SkinningUtilitiesBoundsVertexDataPositionJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPosition
                                                        };

                                                        skinnedMeshBoundsJobHandle = skinningUtilitiesBoundsVDPJob.Schedule();
                                                        skinnedMeshBoundsJobWasScheduled = true;
                                                        break;
                                                }
                                                #endregion
                                                break;
                                            case VertexBufferFormat.PositionNormal:
                                                #region LBS.CPUJobs.VertexBuffer.PositionNormal

                                                SkinningLibrary.SkinningLibrary.CalculateSkinLBSCPUJobsVertexBufferPositionNormal
                                                (
                                                    blendShapePositionsNA,
                                                    normalizedBlendShapeNormalsNA,
                                                    bonesPerVertex,
                                                    boneWeights,
                                                    boneWeightsIndicesNA,
                                                    boneChangeMatricesNA,
                                                    _skinNormals,
                                                    vertexDataPositionNormal,
                                                    innerLoopBatchCount
                                                );
                                                if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                                {
                                                    recalculateNormals.Calculate(vertexDataPositionNormal);
                                                }


                                                // compute motion vectors
                                                if (ShouldComputeMotionVectors)
                                                {
                                                    // The count comes from the vertex data array that
                                                    // the job reads.
                                                    new SkinningUtilitiesMotionVectorsVertexDataPositionNormalParallelJob()
                                                    {
                                                        vertexData = vertexDataPositionNormal,
                                                        lastPositions = skinnedMeshVerticesLastNA,
                                                        motionVectors = skinnedMeshMotionVectorsNA
                                                    }.Schedule(vertexDataPositionNormal.Length, innerLoopBatchCount).Complete();
                                                }

                                                switch (boundsUpdateOption)
                                                {
                                                    case BoundsUpdateOption.Update:
                                                        new SkinningUtilitiesBoundsVertexDataPositionNormalJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormal
                                                        }.Run();
                                                        skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                        break;
                                                    case BoundsUpdateOption.UpdateAsync:
                                                        SkinningUtilitiesBoundsVertexDataPositionNormalJob boundsVDPNJob = new SkinningUtilitiesBoundsVertexDataPositionNormalJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormal
                                                        };

                                                        skinnedMeshBoundsJobHandle = boundsVDPNJob.Schedule();
                                                        skinnedMeshBoundsJobWasScheduled = true;
                                                        break;
                                                }
                                                #endregion
                                                break;
                                            case VertexBufferFormat.PositionNormalTangent:
                                                #region LBS.CPUJobs.VertexBuffer.PositionNormalTangent

                                                SkinningLibrary.SkinningLibrary.CalculateSkinLBSCPUJobsVertexBufferPositionNormalTangent
                                                (
                                                    blendShapePositionsNA,
                                                    normalizedBlendShapeNormalsNA,
                                                    normalizedBlendShapeTangentsNA,
                                                    bonesPerVertex,
                                                    boneWeights,
                                                    boneWeightsIndicesNA,
                                                    boneChangeMatricesNA,
                                                    _skinNormals,
                                                    _skinTangents,
                                                    vertexDataPositionNormalTangent,
                                                    innerLoopBatchCount
                                                );
                                                if (_normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                                {
                                                    recalculateNormals.Calculate(vertexDataPositionNormalTangent);
                                                    recalculateTangents.Calculate(vertexDataPositionNormalTangent);
                                                }


                                                // compute motion vectors
                                                if (ShouldComputeMotionVectors)
                                                {
                                                    new SkinningUtilitiesMotionVectorsVertexDataPositionNormalTangentParallelJob()
                                                    {
                                                        vertexData = vertexDataPositionNormalTangent,
                                                        lastPositions = skinnedMeshVerticesLastNA,
                                                        motionVectors = skinnedMeshMotionVectorsNA
                                                    }.Schedule(vertexDataPositionNormalTangent.Length, innerLoopBatchCount).Complete();
                                                }

                                                switch (boundsUpdateOption)
                                                {
                                                    case BoundsUpdateOption.Update:
                                                        new SkinningUtilitiesBoundsVertexDataPositionNormalTangentJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormalTangent
                                                        }.Run();
                                                        skinnedMeshBounds = skinnedMeshBoundsNA[0];
                                                        break;
                                                    case BoundsUpdateOption.UpdateAsync:
                                                        SkinningUtilitiesBoundsVertexDataPositionNormalTangentJob boundsVDPNTJob = new SkinningUtilitiesBoundsVertexDataPositionNormalTangentJob()
                                                        {
                                                            outBounds = skinnedMeshBoundsNA,
                                                            vertexData = vertexDataPositionNormalTangent
                                                        };

                                                        skinnedMeshBoundsJobHandle = boundsVDPNTJob.Schedule();
                                                        skinnedMeshBoundsJobWasScheduled = true;
                                                        break;
                                                }
                                                #endregion
                                                break;
                                        }
                                        #endregion
                                        break;
                                }
                                #endregion
                                break;
                            // LBS with the GPU option skins nothing and leaves the bounds as they
                            // were. Only CopyFrom below can still change them on this call.
                            case ProcessOption.GPU:
                                // this process is not supported on the GPU
                                break;
                        }
                        #endregion
                        // Both skin methods end here, and what follows runs for DQS and LBS alike,
                        // whichever process option and layout was taken.
                        break;
                }

                // if copying bounds then we do that here
                if (boundsUpdateOption == BoundsUpdateOption.CopyFrom && boundsUpdateSource != null)
                {
                    // This reads SkinnedMeshBounds from boundsUpdateSource at this moment, so the
                    // copy reflects whatever bounds the source held when this line runs. If
                    // CopyFrom is set but the source is null, the CPU path still keeps the bounds
                    // from its out argument, while the job and GPU paths keep the value from an
                    // earlier call.
                    skinnedMeshBounds = boundsUpdateSource.SkinnedMeshBounds;
                }

                #endregion
            }


            // we are finished skinning, so get the time
            float skin_t2 = GetElapsedMilliseconds();

            // On the GPU path this measures command submission, plus the wait in a synchronous
            // bounds readback. A scheduled bounds job or a pending async readback is not counted.
            // When skinning is switched off, the time is close to zero.
            TIME_Skin = skin_t2 - skin_t1;

            #endregion
        }
        #endregion
    }
}
