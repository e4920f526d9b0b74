/*
 * Uploads each frame's skinning results into the renderer's Unity Mesh and manages the native
 * arrays those results live in. InitJobs allocates persistent NativeArrays seeded from the
 * starting mesh data and builds per-vertex offsets into the bone weights. CleanupJobs completes
 * any pending bounds job before releasing those arrays, so the two must be called as a pair.
 * UpdateMesh chooses its path from the validated process option: managed arrays on the Main path,
 * native arrays or interleaved vertex buffers on the job paths, and bounds only on the GPU path.
 * When a Unity MeshRenderer draws the mesh, each stream is first converted by the inverse of this
 * object's world matrix into separate local-space buffers, which are created lazily on first use.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Rendering;
using UltimateUtilities;


namespace UltimateSkin
{
    public partial class UltimateSkinnedMeshRenderer : MonoBehaviour
    {

        #region Internal Procedures/Fuctions


        /// <summary>
        /// Copies whichever skinned data the active process option left in this component's arrays
        /// into skinnedMesh, then replaces the mesh bounds with skinnedMeshBounds. It computes no
        /// skinning itself; it only uploads whatever the arrays hold at the time of the call. When
        /// skinnedMesh is null or _doMeshUpdate is false nothing is uploaded, but TIME_UpdateMesh
        /// is still written.
        /// </summary>
        protected void UpdateMesh()
        {
            // The start time is taken before the null and flag checks, so a skipped update still
            // records a small duration rather than keeping the previous one.
            float timerStart = GetElapsedMilliseconds();

            if (skinnedMesh != null)
            {
                if (_doMeshUpdate == true)
                {
                    // Identity is the default, so the matrix only has an effect on the local-space
                    // branches; the branches that upload the arrays as they are never read it.
                    Matrix4x4 worldToLocal = Matrix4x4.identity;
                    if (_useUnityMeshRenderer)
                    {
                        // A MeshRenderer on this transform reads mesh vertices in this object's
                        // local space, so the results are multiplied by worldToLocalMatrix before
                        // upload. For example, an object at (0, 2, 0) with no rotation or scale
                        // turns a vertex at (1, 3, 0) into (1, 1, 0).
                        worldToLocal = transform.worldToLocalMatrix;
                    }

                    // The option is read once into po, so the outer switch and the DirectJobs test
                    // inside the job branch both see the same value.
                    Structs.ProcessOption po = ValidatedProcessOption;
                    // These flags skip index validation, bone bounds reset, notifying mesh users
                    // and automatic bounds recalculation on each Set call below. Bounds are
                    // instead assigned explicitly from skinnedMeshBounds at the end of every
                    // branch that uploads them.
                    MeshUpdateFlags updateFlags = MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontRecalculateBounds;
                    switch (po)
                    {
                        // The Main path reads the managed arrays skinnedMeshVertices,
                        // skinnedMeshNormals, skinnedMeshTangents and skinnedMeshMotionVectors
                        // rather than their native counterparts.
                        case Structs.ProcessOption.Main:
                            {
                                if (_useUnityMeshRenderer)
                                {
                                    //local space:
                                    InitLocalArrays();
                                    // Results are written into the separate Local arrays prepared
                                    // by InitLocalArrays, so the source arrays keep their original
                                    // values. Positions go through the point transform; normals,
                                    // tangents and motion vectors go through the vector transform.
                                    SkinningUtilities.TransformPoints(skinnedMeshVertices, skinnedMeshVerticesLocal, worldToLocal);
                                    // Only the first vertexCount entries, starting at index 0, are
                                    // uploaded, so the Local array must hold at least that many
                                    // elements.
                                    skinnedMesh.SetVertices(skinnedMeshVerticesLocal, 0, skinnedMesh.vertexCount, updateFlags);

                                    // Normals are uploaded under every option except None, and
                                    // only when the mesh actually has normals. Tangents, below,
                                    // need the stricter SkinNormalsAndTangents or
                                    // RecalculateNormalsAndTangents options as well as
                                    // MeshHasTangents.
                                    if ((_normalsTangentsOption != NormalsTangentsProcessing.None) && MeshHasNormals)
                                    {
                                        SkinningUtilities.TransformVectors(skinnedMeshNormals, skinnedMeshNormalsLocal, worldToLocal);
                                        skinnedMesh.SetNormals(skinnedMeshNormalsLocal, 0, skinnedMesh.vertexCount, updateFlags);
                                    }
                                    if (_normalsTangentsOption == NormalsTangentsProcessing.SkinNormalsAndTangents || _normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                    {
                                        if (MeshHasTangents)
                                        {
                                            SkinningUtilities.TransformVectors(skinnedMeshTangents, skinnedMeshTangentsLocal, worldToLocal);
                                            skinnedMesh.SetTangents(skinnedMeshTangentsLocal, 0, skinnedMesh.vertexCount, updateFlags);
                                        }
                                    }
                                    // Motion vectors are stored in UV channel 5. This SetUVs
                                    // overload takes no update flags, so Unity's default mesh
                                    // update behaviour applies to it.
                                    if (ShouldComputeMotionVectors)
                                    {
                                        SkinningUtilities.TransformVectors(skinnedMeshMotionVectors, skinnedMeshMotionVectorsLocal, worldToLocal);
                                        skinnedMesh.SetUVs(5, skinnedMeshMotionVectorsLocal);
                                    }

                                    // Only the Main, BrickJobs and DirectJobs bounds options
                                    // assign bounds here; any other value leaves the mesh bounds
                                    // unchanged.
                                    switch (boundsUpdateOption)
                                    {
                                        case BoundsUpdateOption.Main:
                                        case BoundsUpdateOption.BrickJobs:
                                        case BoundsUpdateOption.DirectJobs:
                                            {
                                                // Mesh bounds are read in the mesh's local space, so
                                                // the bounds are converted with the same matrix as
                                                // the vertices before being assigned.
                                                Bounds localBounds = SkinningUtilities.TransformBounds(skinnedMeshBounds, worldToLocal);
                                                skinnedMesh.bounds = localBounds;
                                                // The helper bounds object is optional: if the flag
                                                // is off or either reference is missing, this step
                                                // is skipped silently.
                                                if (_createUnityMeshRendererForBounds && meshRendererGOForBounds != null && meshForBounds != null)
                                                {
                                                    // The helper's GameObject is placed at the origin
                                                    // with no rotation so that its local space lines up
                                                    // with world space, apart from any scale. This lets
                                                    // it take the unconverted skinnedMeshBounds
                                                    // directly, while skinnedMesh receives the converted
                                                    // local bounds.
                                                    meshRendererGOForBounds.transform.position = Vector3.zero;
                                                    meshRendererGOForBounds.transform.rotation = Quaternion.identity;
                                                    meshForBounds.bounds = skinnedMeshBounds;
                                                }
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    // Without a Unity MeshRenderer the managed arrays are uploaded
                                    // unchanged, and worldToLocal stays at identity and is never
                                    // used.
                                    skinnedMesh.SetVertices(skinnedMeshVertices, 0, skinnedMesh.vertexCount, updateFlags);

                                    if ((_normalsTangentsOption != NormalsTangentsProcessing.None) && MeshHasNormals)
                                    {
                                        skinnedMesh.SetNormals(skinnedMeshNormals, 0, skinnedMesh.vertexCount, updateFlags);
                                    }
                                    if (_normalsTangentsOption == NormalsTangentsProcessing.SkinNormalsAndTangents || _normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                    {
                                        if (MeshHasTangents)
                                        {
                                            skinnedMesh.SetTangents(skinnedMeshTangents, 0, skinnedMesh.vertexCount, updateFlags);
                                        }
                                    }
                                    if (ShouldComputeMotionVectors)
                                    {
                                        skinnedMesh.SetUVs(5, skinnedMeshMotionVectors);
                                    }

                                    switch (boundsUpdateOption)
                                    {
                                        case BoundsUpdateOption.Main:
                                        case BoundsUpdateOption.BrickJobs:
                                        case BoundsUpdateOption.DirectJobs:
                                            // Same bounds rule as the local-space branch, but the
                                            // bounds are assigned without any conversion.
                                            skinnedMesh.bounds = skinnedMeshBounds;
                                            if (_createUnityMeshRendererForBounds && meshRendererGOForBounds != null && meshForBounds != null)
                                            {
                                                meshRendererGOForBounds.transform.position = Vector3.zero;
                                                meshRendererGOForBounds.transform.rotation = Quaternion.identity;
                                                meshForBounds.bounds = skinnedMeshBounds;
                                            }
                                            break;
                                    }
                                }
                            }
                            break;
                        // DirectJobs and BrickJobs share this branch and read the native arrays
                        // created by InitJobs. po is tested again inside to choose between a
                        // single-threaded Run and a parallel Schedule.
                        case Structs.ProcessOption.DirectJobs:
                        case Structs.ProcessOption.BrickJobs:
                            {
                                // Direct uploads each attribute from its own native array, while
                                // VertexBuffer writes interleaved per-vertex structs into vertex
                                // stream 0. Any other value uploads no geometry but still reaches
                                // the motion vector and bounds code below.
                                switch (meshSetDataOption)
                                {
                                    case MeshUtilities.MeshSetDataOption.Direct:
                                        if (_useUnityMeshRenderer)
                                        {
                                            //local space:
                                            InitLocalNativeArrays();
                                            // DirectJobs runs each transform job synchronously on
                                            // the calling thread through Run.
                                            if (po == Structs.ProcessOption.DirectJobs)
                                            {
                                                SkinningUtilitiesTransformPointJob job = new SkinningUtilitiesTransformPointJob()
                                                {
                                                    outPoints = skinnedMeshVerticesLocalNA,
                                                    points = skinnedMeshVerticesNA,
                                                    transform = worldToLocal
                                                };
                                                // Run returns only after every element has been
                                                // processed, so the Local array is complete before
                                                // SetVertices reads it.
                                                job.Run();

                                                skinnedMesh.SetVertices(skinnedMeshVerticesLocalNA, 0, skinnedMesh.vertexCount, updateFlags);

                                                // The normal and tangent conditions match the Main
                                                // path, so all three paths upload the same set of
                                                // attributes for a given option.
                                                if ((_normalsTangentsOption != NormalsTangentsProcessing.None) && MeshHasNormals)
                                                {
                                                    SkinningUtilitiesTransformVector3Job job2 = new SkinningUtilitiesTransformVector3Job()
                                                    {
                                                        outVectors = skinnedMeshNormalsLocalNA,
                                                        vectors = skinnedMeshNormalsNA,
                                                        transform = worldToLocal
                                                    };
                                                    job2.Run();

                                                    skinnedMesh.SetNormals(skinnedMeshNormalsLocalNA, 0, skinnedMesh.vertexCount, updateFlags);
                                                }
                                                if ((_normalsTangentsOption == NormalsTangentsProcessing.SkinNormalsAndTangents || _normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents) && MeshHasTangents)
                                                {
                                                    SkinningUtilitiesTransformVector4Job job2 = new SkinningUtilitiesTransformVector4Job()
                                                    {
                                                        outVectors = skinnedMeshTangentsLocalNA,
                                                        vectors = skinnedMeshTangentsNA,
                                                        transform = worldToLocal
                                                    };
                                                    job2.Run();

                                                    skinnedMesh.SetTangents(skinnedMeshTangentsLocalNA, 0, skinnedMesh.vertexCount, updateFlags);
                                                }
                                            }
                                            else
                                            {
                                                // BrickJobs uses the parallel-for versions of the
                                                // same jobs, split into batches of
                                                // innerLoopBatchCount indices spread across worker
                                                // threads.
                                                SkinningUtilitiesTransformPointParallelJob job = new SkinningUtilitiesTransformPointParallelJob()
                                                {
                                                    outPoints = skinnedMeshVerticesLocalNA,
                                                    points = skinnedMeshVerticesNA,
                                                    transform = worldToLocal
                                                };
                                                // The job is scheduled with no dependency and
                                                // completed at once, because SetVertices reads its
                                                // output on this thread right away. For example,
                                                // 10,000 vertices with a batch count of 64 are split
                                                // into 157 batches.
                                                JobHandle jh = job.Schedule(skinnedMeshVerticesNA.Length, innerLoopBatchCount, default);
                                                jh.Complete();

                                                skinnedMesh.SetVertices(skinnedMeshVerticesLocalNA, 0, skinnedMesh.vertexCount, updateFlags);

                                                if ((_normalsTangentsOption != NormalsTangentsProcessing.None) && MeshHasNormals)
                                                {
                                                    SkinningUtilitiesTransformVector3ParallelJob job2 = new SkinningUtilitiesTransformVector3ParallelJob()
                                                    {
                                                        outVectors = skinnedMeshNormalsLocalNA,
                                                        vectors = skinnedMeshNormalsNA,
                                                        transform = worldToLocal
                                                    };
                                                    // Each job is completed before the next one is
                                                    // created, so the normals job never runs at the same
                                                    // time as the vertex job, and it needs no dependency
                                                    // handle.
                                                    JobHandle jh2 = job2.Schedule(skinnedMeshNormalsNA.Length, innerLoopBatchCount, default);
                                                    jh2.Complete();

                                                    skinnedMesh.SetNormals(skinnedMeshNormalsLocalNA, 0, skinnedMesh.vertexCount, updateFlags);
                                                }
                                                if ((_normalsTangentsOption == NormalsTangentsProcessing.SkinNormalsAndTangents || _normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents) && MeshHasTangents)
                                                {
                                                    SkinningUtilitiesTransformVector4ParallelJob job2 = new SkinningUtilitiesTransformVector4ParallelJob()
                                                    {
                                                        outVectors = skinnedMeshTangentsLocalNA,
                                                        vectors = skinnedMeshTangentsNA,
                                                        transform = worldToLocal
                                                    };
                                                    JobHandle jh2 = job2.Schedule(skinnedMeshTangentsNA.Length, innerLoopBatchCount, default);
                                                    jh2.Complete();

                                                    skinnedMesh.SetTangents(skinnedMeshTangentsLocalNA, 0, skinnedMesh.vertexCount, updateFlags);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without a MeshRenderer the native arrays from
                                            // InitJobs go straight to the mesh, with no transform
                                            // job and no local copy.
                                            skinnedMesh.SetVertices(skinnedMeshVerticesNA, 0, skinnedMesh.vertexCount, updateFlags);

                                            if ((_normalsTangentsOption != NormalsTangentsProcessing.None) && MeshHasNormals)
                                            {
                                                skinnedMesh.SetNormals(skinnedMeshNormalsNA, 0, skinnedMesh.vertexCount, updateFlags);
                                            }
                                            if (_normalsTangentsOption == NormalsTangentsProcessing.SkinNormalsAndTangents || _normalsTangentsOption == NormalsTangentsProcessing.RecalculateNormalsAndTangents)
                                            {
                                                if (MeshHasTangents)
                                                {
                                                    skinnedMesh.SetTangents(skinnedMeshTangentsNA, 0, skinnedMesh.vertexCount, updateFlags);
                                                }
                                            }
                                        }
                                        break;
                                    case MeshUtilities.MeshSetDataOption.VertexBuffer:
                                        // SetVertexBufferData copies the structs as raw bytes, so
                                        // the layout chosen by VertexBufferFormatChoice must match
                                        // the mesh's attribute layout for stream 0. The Local
                                        // struct arrays used below are prepared by
                                        // InitLocalVertexBuffers.
                                        if (_useUnityMeshRenderer)
                                        {
                                            //local space:
                                            InitLocalVertexBuffers();
                                            // Each format has its own job pair and its own source
                                            // and Local arrays. The Run versus Schedule choice
                                            // follows po exactly as on the Direct path.
                                            switch (VertexBufferFormatChoice)
                                            {
                                                case Structs.VertexBufferFormat.Position:
                                                    if (po == Structs.ProcessOption.DirectJobs)
                                                    {
                                                        SkinningUtilitiesTransformVertexDataPositionJob job = new SkinningUtilitiesTransformVertexDataPositionJob()
                                                        {
                                                            outData = vertexDataLocalPosition,
                                                            vertexData = vertexDataPosition,
                                                            transform = worldToLocal
                                                        };
                                                        job.Run();
                                                    }
                                                    else
                                                    {
                                                        SkinningUtilitiesTransformVertexDataPositionParallelJob job = new SkinningUtilitiesTransformVertexDataPositionParallelJob()
                                                        {
                                                            outData = vertexDataLocalPosition,
                                                            vertexData = vertexDataPosition,
                                                            transform = worldToLocal
                                                        };
                                                        // The parallel job is scheduled over the full length
                                                        // of the source array and completed before the
                                                        // upload below reads the Local array.
                                                        JobHandle jh = job.Schedule(vertexDataPosition.Length, innerLoopBatchCount, default);
                                                        jh.Complete();
                                                    }

                                                    // The arguments are, in order: source start 0, mesh
                                                    // vertex start 0, vertexCount elements, and stream
                                                    // 0.
                                                    skinnedMesh.SetVertexBufferData(vertexDataLocalPosition, 0, 0, skinnedMesh.vertexCount, 0, updateFlags);
                                                    break;
                                                case Structs.VertexBufferFormat.PositionNormal:
                                                    if (po == Structs.ProcessOption.DirectJobs)
                                                    {
                                                        SkinningUtilitiesTransformVertexDataPositionNormalJob job = new SkinningUtilitiesTransformVertexDataPositionNormalJob()
                                                        {
                                                            outData = vertexDataLocalPositionNormal,
                                                            vertexData = vertexDataPositionNormal,
                                                            transform = worldToLocal
                                                        };
                                                        job.Run();
                                                    }
                                                    else
                                                    {
                                                        SkinningUtilitiesTransformVertexDataPositionNormalParallelJob job = new SkinningUtilitiesTransformVertexDataPositionNormalParallelJob()
                                                        {
                                                            outData = vertexDataLocalPositionNormal,
                                                            vertexData = vertexDataPositionNormal,
                                                            transform = worldToLocal
                                                        };
                                                        JobHandle jh = job.Schedule(vertexDataPositionNormal.Length, innerLoopBatchCount, default);
                                                        jh.Complete();
                                                    }

                                                    skinnedMesh.SetVertexBufferData(vertexDataLocalPositionNormal, 0, 0, skinnedMesh.vertexCount, 0, updateFlags);
                                                    break;
                                                case Structs.VertexBufferFormat.PositionNormalTangent:
                                                    if (po == Structs.ProcessOption.DirectJobs)
                                                    {
                                                        SkinningUtilitiesTransformVertexDataPositionNormalTangentJob job = new SkinningUtilitiesTransformVertexDataPositionNormalTangentJob()
                                                        {
                                                            outData = vertexDataLocalPositionNormalTangent,
                                                            vertexData = vertexDataPositionNormalTangent,
                                                            transform = worldToLocal
                                                        };
                                                        job.Run();
                                                    }
                                                    else
                                                    {
                                                        SkinningUtilitiesTransformVertexDataPositionNormalTangentParallelJob job = new SkinningUtilitiesTransformVertexDataPositionNormalTangentParallelJob()
                                                        {
                                                            outData = vertexDataLocalPositionNormalTangent,
                                                            vertexData = vertexDataPositionNormalTangent,
                                                            transform = worldToLocal
                                                        };
                                                        JobHandle jh = job.Schedule(vertexDataPositionNormalTangent.Length, innerLoopBatchCount, default);
                                                        jh.Complete();
                                                    }

                                                    skinnedMesh.SetVertexBufferData(vertexDataLocalPositionNormalTangent, 0, 0, skinnedMesh.vertexCount, 0, updateFlags);
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // Without a MeshRenderer the interleaved data already
                                            // held in the struct arrays is uploaded unchanged.
                                            switch (VertexBufferFormatChoice)
                                            {
                                                case Structs.VertexBufferFormat.Position:
                                                    skinnedMesh.SetVertexBufferData(vertexDataPosition, 0, 0, skinnedMesh.vertexCount, 0, updateFlags);
                                                    break;
                                                case Structs.VertexBufferFormat.PositionNormal:
                                                    skinnedMesh.SetVertexBufferData(vertexDataPositionNormal, 0, 0, skinnedMesh.vertexCount, 0, updateFlags);
                                                    break;
                                                case Structs.VertexBufferFormat.PositionNormalTangent:
                                                    skinnedMesh.SetVertexBufferData(vertexDataPositionNormalTangent, 0, 0, skinnedMesh.vertexCount, 0, updateFlags);
                                                    break;
                                            }
                                        }
                                        break;
                                }
                                // Motion vectors and bounds are handled after the geometry for
                                // both set-data options. As a result, motion vectors travel
                                // through a separate native array even on the VertexBuffer path.
                                if (_useUnityMeshRenderer)
                                {
                                    if (ShouldComputeMotionVectors)
                                    {
                                        // Only the local motion vector array is ensured here,
                                        // because the VertexBuffer path never calls
                                        // InitLocalNativeArrays. On the Direct path that call has
                                        // already created it, and the IsCreated check prevents a
                                        // second allocation.
                                        InitLocalMotionsVectorsNativeArray();
                                        if (po == Structs.ProcessOption.DirectJobs)
                                        {
                                            SkinningUtilitiesTransformVector3Job job = new SkinningUtilitiesTransformVector3Job()
                                            {
                                                outVectors = skinnedMeshMotionVectorsLocalNA,
                                                vectors = skinnedMeshMotionVectorsNA,
                                                transform = worldToLocal
                                            };
                                            job.Run();
                                        }
                                        else
                                        {
                                            SkinningUtilitiesTransformVector3ParallelJob job = new SkinningUtilitiesTransformVector3ParallelJob()
                                            {
                                                outVectors = skinnedMeshMotionVectorsLocalNA,
                                                vectors = skinnedMeshMotionVectorsNA,
                                                transform = worldToLocal
                                            };
                                            // The batch count is the same as for the geometry
                                            // jobs, and Complete must come before SetUVs reads the
                                            // Local array.
                                            JobHandle jh = job.Schedule(skinnedMeshMotionVectorsNA.Length, innerLoopBatchCount, default);
                                            jh.Complete();
                                        }
                                        skinnedMesh.SetUVs(5, skinnedMeshMotionVectorsLocalNA);
                                    }
                                    switch (boundsUpdateOption)
                                    {
                                        case BoundsUpdateOption.Main:
                                        case BoundsUpdateOption.BrickJobs:
                                        case BoundsUpdateOption.DirectJobs:
                                            {
                                                Bounds localBounds = SkinningUtilities.TransformBounds(skinnedMeshBounds, worldToLocal);
                                                skinnedMesh.bounds = localBounds;
                                                if (_createUnityMeshRendererForBounds && meshRendererGOForBounds != null && meshForBounds != null)
                                                {
                                                    meshRendererGOForBounds.transform.position = Vector3.zero;
                                                    meshRendererGOForBounds.transform.rotation = Quaternion.identity;
                                                    meshForBounds.bounds = skinnedMeshBounds;
                                                }
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    if (ShouldComputeMotionVectors)
                                    {
                                        // Native motion vectors are uploaded unchanged to UV
                                        // channel 5.
                                        skinnedMesh.SetUVs(5, skinnedMeshMotionVectorsNA);
                                    }
                                    switch (boundsUpdateOption)
                                    {
                                        case BoundsUpdateOption.Main:
                                        case BoundsUpdateOption.BrickJobs:
                                        case BoundsUpdateOption.DirectJobs:
                                            skinnedMesh.bounds = skinnedMeshBounds;
                                            if (_createUnityMeshRendererForBounds && meshRendererGOForBounds != null && meshForBounds != null)
                                            {
                                                meshRendererGOForBounds.transform.position = Vector3.zero;
                                                meshRendererGOForBounds.transform.rotation = Quaternion.identity;
                                                meshForBounds.bounds = skinnedMeshBounds;
                                            }
                                            break;
                                    }
                                }
                            }
                            break;
                        // The GPU path uploads no geometry here; only the mesh bounds and the
                        // helper bounds object are updated. The bounds are assigned without
                        // local-space conversion, even when _useUnityMeshRenderer is set.
                        case Structs.ProcessOption.GPU:
                            switch (boundsUpdateOption)
                            {
                                case BoundsUpdateOption.Main:
                                case BoundsUpdateOption.BrickJobs:
                                case BoundsUpdateOption.DirectJobs:
                                    skinnedMesh.bounds = skinnedMeshBounds;
                                    if (_createUnityMeshRendererForBounds && meshRendererGOForBounds != null && meshForBounds != null)
                                    {
                                        meshRendererGOForBounds.transform.position = Vector3.zero;
                                        meshRendererGOForBounds.transform.rotation = Quaternion.identity;
                                        meshForBounds.bounds = skinnedMeshBounds;
                                    }
                                    break;
                            }
                            break;
                    }
                }
            }

            float timerEnd = GetElapsedMilliseconds();
            // Stores the time this call spent in milliseconds, as the difference of two
            // GetElapsedMilliseconds readings.
            TIME_UpdateMesh = timerEnd - timerStart;
        }
        /// <summary>
        /// These return the NativeArray handles themselves. A NativeArray is a struct that refers
        /// to shared native memory, so callers see, and can change, the same live data. The handles
        /// are no longer usable once CleanupJobs disposes the arrays.
        /// </summary>
        public NativeArray<Vector3> SkinnedMeshVerticesNA { get { return skinnedMeshVerticesNA; } }
        public NativeArray<Vector3> SkinnedMeshNormalsNA { get { return skinnedMeshNormalsNA; } }
        public NativeArray<Vector4> SkinnedMeshTangentsNA { get { return skinnedMeshTangentsNA; } }
        public NativeArray<Vector3> SkinnedMeshMotionVectorsNA { get { return skinnedMeshMotionVectorsNA; } }
        /// <summary>
        /// Allocates the persistent native arrays the job paths work on, copied from the starting
        /// positions, normals and tangents and from the bone blend-shape arrays. It does nothing
        /// when already initialised or when startingPositions is null, so repeated calls allocate
        /// nothing new. Everything it allocates stays alive until CleanupJobs releases it.
        /// </summary>
        protected void InitJobs()
        {
            //customize NA and NBA's to held the mesh data we want right now.
            if (!_didInitJobs && startingPositions != null)
            {
                //Indices into boneWeights (generated from bonesPerVertex)
                boneWeightsIndicesNA = new NativeArray<int>(startingPositions.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                {
                    // The raw and normalized copies of the normals and tangents both start from
                    // the same starting data.
                    blendShapePositionsNA = new NativeArray<Vector3>(startingPositions, Allocator.Persistent);
                    rawBlendShapeNormalsNA = new NativeArray<Vector3>(startingNormals, Allocator.Persistent);
                    normalizedBlendShapeNormalsNA = new NativeArray<Vector3>(startingNormals, Allocator.Persistent);
                    rawBlendShapeTangentsNA = new NativeArray<Vector4>(startingTangents, Allocator.Persistent);
                    normalizedBlendShapeTangentsNA = new NativeArray<Vector4>(startingTangents, Allocator.Persistent);

                    // The NativeArray constructor copies these managed arrays, so later changes to
                    // the managed arrays are not seen by jobs until they are copied again.
                    boneBlendShapePositionDeltasNA = new NativeArray<Vector3>(boneBlendShapePositionDeltas, Allocator.Persistent);
                    boneBlendShapeRotationDeltasNA = new NativeArray<Vector3>(boneBlendShapeRotationDeltas, Allocator.Persistent);
                    boneBlendShapeDirtyMarkersNA = new NativeArray<bool>(boneBlendShapeDirtyMarkers, Allocator.Persistent);
                    bonePoseBlendShapePositionDeltasNA = new NativeArray<Vector3>(bonePoseBlendShapePositionDeltas, Allocator.Persistent);
                    bonePoseBlendShapeRotationDeltasNA = new NativeArray<Vector3>(bonePoseBlendShapeRotationDeltas, Allocator.Persistent);
                    bonePoseBlendShapeDirtyMarkersNA = new NativeArray<bool>(bonePoseBlendShapeDirtyMarkers, Allocator.Persistent);
                }
                // The current and last vertex arrays both start equal to the starting positions,
                // so they hold identical data until the first write to either one.
                skinnedMeshVerticesNA = new NativeArray<Vector3>(startingPositions, Allocator.Persistent);
                skinnedMeshVerticesLastNA = new NativeArray<Vector3>(startingPositions, Allocator.Persistent);
                skinnedMeshNormalsNA = new NativeArray<Vector3>(startingNormals, Allocator.Persistent);
                skinnedMeshTangentsNA = new NativeArray<Vector4>(startingTangents, Allocator.Persistent);
                // This single-element array holds one Bounds value. It is allocated uninitialized,
                // so its contents are undefined until something writes to it.
                skinnedMeshBoundsNA = new NativeArray<Bounds>(1, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                // Also uninitialized: the motion vectors hold arbitrary values until they are
                // first written.
                skinnedMeshMotionVectorsNA = new NativeArray<Vector3>(startingPositions.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);

                //generate indices into boneWeights using bonesPerVertex data
                int n = 0;
                // A running prefix sum: boneWeightsIndicesNA[i] is the total of bonesPerVertex
                // over all earlier vertices, which is where vertex i's weights begin in the flat
                // weight list. For example, bonesPerVertex of 2, 3, 1 gives offsets 0, 2, 5, and n
                // ends at 6. bonesPerVertex must have at least startingPositions.Length entries.
                for (int i = 0; i < startingPositions.Length; i++)
                {
                    boneWeightsIndicesNA[i] = n;
                    n += bonesPerVertex[i];
                }

                // The flag is set only after every array has been allocated. CleanupJobs uses it
                // to decide whether there is anything to dispose.
                _didInitJobs = true;
            }

        }
        /// <summary>
        /// Creates the local-space native destination arrays used on the Direct job path when a
        /// Unity MeshRenderer draws the mesh. It requires InitJobs to have run first.
        /// skinnedMeshNormalsLocalNA serves as the marker for the whole group, so the four arrays
        /// are created together the first time it is missing.
        /// </summary>
        protected void InitLocalNativeArrays()
        {
            if (_didInitJobs && skinnedMeshNormalsLocalNA.IsCreated == false)
            {
                // Seeding the arrays with the starting data only gives them the right length and
                // valid contents; the transform jobs overwrite them before each upload.
                skinnedMeshVerticesLocalNA = new NativeArray<Vector3>(startingPositions, Allocator.Persistent);
                skinnedMeshNormalsLocalNA = new NativeArray<Vector3>(startingNormals, Allocator.Persistent);
                skinnedMeshTangentsLocalNA = new NativeArray<Vector4>(startingTangents, Allocator.Persistent);

                skinnedMeshMotionVectorsLocalNA = new NativeArray<Vector3>(startingPositions.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);

            }
        }
        /// <summary>
        /// Ensures that only the local motion vector array exists, for the VertexBuffer path. It
        /// does nothing before InitJobs has run or when the array already exists.
        /// </summary>
        protected void InitLocalMotionsVectorsNativeArray()
        {
            if (_didInitJobs && skinnedMeshMotionVectorsLocalNA.IsCreated == false)
            {
                skinnedMeshMotionVectorsLocalNA = new NativeArray<Vector3>(startingPositions.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
            }
        }

        /// <summary>
        /// Releases the arrays allocated by InitJobs and by the local initialisers. A pending
        /// bounds job is completed first, because it may still be using these arrays and native
        /// memory must not be freed while a job uses it. It does nothing when InitJobs has not run.
        /// </summary>
        protected void CleanupJobs()
        {
            if (_didInitJobs)
            {
                if (skinnedMeshBoundsJobWasScheduled)
                {
                    skinnedMeshBoundsJobHandle.Complete();
                    skinnedMeshBoundsJobWasScheduled = false;
                }
                boneWeightsIndicesNA.Dispose();
                blendShapePositionsNA.Dispose();
                rawBlendShapeNormalsNA.Dispose();
                normalizedBlendShapeNormalsNA.Dispose();
                rawBlendShapeTangentsNA.Dispose();
                normalizedBlendShapeTangentsNA.Dispose();

                boneBlendShapePositionDeltasNA.Dispose();
                boneBlendShapeRotationDeltasNA.Dispose();
                boneBlendShapeDirtyMarkersNA.Dispose();
                bonePoseBlendShapePositionDeltasNA.Dispose();
                bonePoseBlendShapeRotationDeltasNA.Dispose();
                bonePoseBlendShapeDirtyMarkersNA.Dispose();
                skinnedMeshVerticesNA.Dispose();
                // The local vertex array is disposed under the normals test because
                // InitLocalNativeArrays always creates the two together.
                if (skinnedMeshNormalsLocalNA.IsCreated)
                {
                    skinnedMeshVerticesLocalNA.Dispose();
                }
                skinnedMeshVerticesLastNA.Dispose();
                skinnedMeshNormalsNA.Dispose();
                if (skinnedMeshNormalsLocalNA.IsCreated)
                {
                    skinnedMeshNormalsLocalNA.Dispose();
                }
                skinnedMeshTangentsNA.Dispose();
                if (skinnedMeshTangentsLocalNA.IsCreated)
                {
                    skinnedMeshTangentsLocalNA.Dispose();
                }
                skinnedMeshBoundsNA.Dispose();

                skinnedMeshMotionVectorsNA.Dispose();
                // The local motion vector array can exist without the other local arrays, since
                // InitLocalMotionsVectorsNativeArray creates it alone, so it has its own check.
                if (skinnedMeshMotionVectorsLocalNA.IsCreated)
                {
                    skinnedMeshMotionVectorsLocalNA.Dispose();
                }
                // Clearing the flag lets a later InitJobs call allocate a fresh set of arrays.
                _didInitJobs = false;
            }
        }

        /// <summary>
        /// These return the stored GraphicsBuffer references as they are; no buffer is created or
        /// released here.
        /// </summary>
        public GraphicsBuffer VertexDataBuffer { get { return vertexDataBuffer; } }
        public GraphicsBuffer UVDataBuffer { get { return uvDataBuffer; } }
        #endregion
    }
}
