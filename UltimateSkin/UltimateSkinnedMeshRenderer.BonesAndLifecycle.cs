/*
 * Deforms a mesh on the CPU from its bones, and manages the native buffers and per-frame order
 * that this deformation needs. Init first tears down any earlier state, then builds materials,
 * skin, blend shapes, bones and vertex buffers in a fixed order. Cleanup releases them, and the
 * _wasInit flag makes each of these passes run only once. Each frame DoUpdate runs blend shapes,
 * then bone change matrices (plus dual quaternions for DQS), then skinning, and UpdateMesh follows
 * from Update or, in physics-driven mode, from FixedUpdate. LateUpdate then submits one draw per
 * submesh unless Unity's own renderer is used, and a separate ScriptableObject holds quad,
 * triangle and per-vertex lookup data derived from a mesh.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;
using System;
using Unity.Burst.Intrinsics;
using Quaternion = UnityEngine.Quaternion;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;
using static Structs;

namespace UltimateSkin
{
    public partial class UltimateSkinnedMeshRenderer : MonoBehaviour
    {
        /// <summary>
        /// Chooses which outputs CalculateBoneChanges keeps current. LBS paths only need change
        /// matrices, while DQS paths also keep each bone's dual quaternion in step with its final
        /// change matrix.
        /// </summary>
        public enum SkinMethod
        {
            LBS,
            DQS
        }
        [Tooltip("LBS - Linear Blend Skinning Job\nDQS - Dual Quaternion Skinning")]
        public SkinMethod skinMethod = SkinMethod.DQS;
        [Tooltip("Enabling this can give better performance")]
        public bool convertQuadMeshToTriangleMesh = true;
        /// <summary>
        /// CalculateBoneChanges does not read this field directly; it reads ValidatedProcessOption.
        /// </summary>
        [SerializeField] protected ProcessOption _processOptionChoice = ProcessOption.AllowBoneHierarchyMatrixBursting;
        [Tooltip("For tuning of Unity Jobs system")]
        public int innerLoopBatchCount = 32;
        [Tooltip("Direct - use mesh.SetVertices and mesh.SetNormals methods\nVertexBuffer - uses mesh.SetVertexBufferData - this is faster but only works with meshes in specific format. If mesh is not in that format, warning will be issued and Direct will be used instead")]
        public MeshUtilities.MeshSetDataOption meshSetDataOption = MeshUtilities.MeshSetDataOption.VertexBuffer;
        [Tooltip("None - no normals or tangents will be processed\nSkinNormals - only normals will be processed\nSkinNormalsAndTangents - normals and tangents will be processed\nRecalculateNormalsAndTangents - normals and tangents will be recalculated\nRecommended to SkinNormalsAndTangents or RecalculateNormalsAndTangents for accurate lighting")]
        [SerializeField] protected NormalsTangentsProcessing _normalsTangentsOption = NormalsTangentsProcessing.SkinNormalsAndTangents;
        /// <summary>
        /// The last four members are aliases that share the values of the first ones (Disable is
        /// None, Main is Update, BrickJobs is UpdateAsync, DirectJobs is CopyFrom). Either name
        /// selects the same value, and a switch cannot list both names of one pair as separate
        /// cases.
        /// </summary>
        public enum BoundsUpdateOption
        {
            None,
            Update,
            UpdateAsync,
            CopyFrom,
            BoundsFixed,
            Disable = None,
            Main = Update,
            BrickJobs = UpdateAsync,
            DirectJobs = CopyFrom
        }
        [Tooltip("Update bounds (recommended) for accurate lighting when using light probes and also for proper occlusion culling")]
        public BoundsUpdateOption boundsUpdateOption = BoundsUpdateOption.UpdateAsync;
        [SerializeField] protected bool _useBlendShapes = true;
        private bool _enableBoneBlendShapesBoneMovementBase = true;
        [SerializeField] private bool _enableBoneBlendShapesBoneMovement = true;
        private bool _enableBonePoseBlendShapesBoneMovementBase = true;
        [SerializeField] private bool _enableBonePoseBlendShapesBoneMovement = true;
        [SerializeField] private bool _enableBlendShapeFormulas = true;
        /// <summary>
        /// These are per-stage switches. With _doBoneChanges off, the previous change matrices are
        /// left as they were; with _doDraw off, LateUpdate submits no draws.
        /// </summary>
        [SerializeField] protected bool _doBlendShapes = true;
        [SerializeField] protected bool _doBoneChanges = true;
        [SerializeField] protected bool _doSkin = true;
        [SerializeField] protected bool _doMeshUpdate = true;
        [SerializeField] protected bool _doDraw = true;
        /// <summary>
        /// Selects the Graphics call that LateUpdate makes for each submesh. DrawMesh is passed the
        /// material, layer and shadow flag directly, while RenderMesh uses the prebuilt
        /// renderParams entry for that submesh.
        /// </summary>
        public enum DrawOptionType
        {
            DrawMesh,
            RenderMesh
        }
        [SerializeField] protected DrawOptionType _drawOption = DrawOptionType.RenderMesh;
        [SerializeField] protected bool _drawNullMaterials = true;
        [SerializeField] protected bool _computeMotionVectors = true;

        #region Bones

        /// <summary>
        /// Releases every native bone buffer in one pass and clears _didInitBonesNA, so a second
        /// call does nothing. The release happens only while playing and only when that flag is
        /// set.
        /// </summary>
        protected void CleanupBones()
        {
            if (Application.isPlaying && _didInitBonesNA)
            {
                boneRotationOrdersNA.Dispose();
                boneTransformAccessArray.Dispose();
                boneParentIndicesNA.Dispose();
                bindPoseMatricesNA.Dispose();
                inverseBindPoseMatricesNA.Dispose();
                bindPositionsNA.Dispose();
                bindRotationsXYZNA.Dispose();
                bindLocalPositionsNA.Dispose();
                bindLocalRotationsNA.Dispose();
                inverseBindLocalRotationsNA.Dispose();
                boneChangeMatricesNA.Dispose();
                boneChangeDQsNA.Dispose();
                boneCurrentMatricesNA.Dispose();
                boneCurrentLocalRotationsNA.Dispose();
                boneChangeAnglesNA.Dispose();
                _didInitBonesNA = false;
            }
        }

        /// <summary>
        /// Computes one change matrix per bone, in most paths the bone's current localToWorldMatrix
        /// times its bind pose, plus a dual quaternion for DQS. It picks job-based or
        /// single-threaded code from the skin method and the validated process option. The elapsed
        /// time is stored in TIME_CalculateBoneChanges even when _doBoneChanges is off; then it is
        /// close to zero and the earlier outputs stay untouched.
        /// </summary>
        private void CalculateBoneChanges()
        {
            float startTime = GetElapsedMilliseconds();
            if (_doBoneChanges)
            {
                // The option is read once, so the whole pass uses one value. The three bursting
                // options share one path and StandardSingleThreaded has the other; any other value
                // writes nothing.
                ProcessOption processOption = ValidatedProcessOption;
                switch (skinMethod)
                {
                    case SkinMethod.LBS:
                        switch (processOption)
                        {
                            case ProcessOption.AllowBoneHierarchyMatrixBursting:
                            case ProcessOption.AllowBoneChangeMatrixBursting:
                            case ProcessOption.AllowBonesFullBursting:
                                if (useBoneComponents)
                                {
                                    // The loop below reads boneChangeAnglesNA and may overwrite
                                    // boneChangeMatricesNA, so this job runs over the transform
                                    // access array and must finish before that loop.
                                    BoneTransformArrayChangeParallelJob boc = new BoneTransformArrayChangeParallelJob()
                                    {
                                        bindPoseMatrices = bindPoseMatricesNA,
                                        boneChangeAngles = boneChangeAnglesNA,
                                        boneChangeDualQuaternions = boneChangeDQsNA,
                                        boneChangeMatrices = boneChangeMatricesNA,
                                        boneRotationOrders = boneRotationOrdersNA,
                                        inverseBindLocalRotations = inverseBindLocalRotationsNA
                                    };
                                    // ScheduleReadOnly only reads the transforms, and Complete
                                    // blocks the main thread until every bone has been processed.
                                    JobHandle jh = boc.ScheduleReadOnly(boneTransformAccessArray, 5);
                                    jh.Complete();
                                    // Walks boneComponents rather than bones and skips null slots.
                                    // A bone without a component keeps whatever the job produced
                                    // for it.
                                    for (int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                                    {
                                        if (boneComponents[boneIndex] != null)
                                        {
                                            Vector3 anglesChange = boneChangeAnglesNA[boneIndex];
                                            // For right-handed bones the Y and Z angles are
                                            // negated before they go to the component. For
                                            // example, a change of (10, 20, 30) degrees is stored
                                            // as (10, -20, -30).
                                            if (boneComponents[boneIndex].handedness == Bone.Handedness.Right)
                                            {
                                                anglesChange.y = -anglesChange.y;
                                                anglesChange.z = -anglesChange.z;
                                            }

                                            boneComponents[boneIndex].CurrentAnglesDegrees = anglesChange;

                                            // The job's matrix is replaced by the component's
                                            // ChangeMatrix only when limits are on and
                                            // CheckAndFixLimits returns true; otherwise the job
                                            // output stands.
                                            if (boneComponents[boneIndex].useLimits)
                                            {
                                                if(boneComponents[boneIndex].CheckAndFixLimits())
                                                {
                                                    boneChangeMatricesNA[boneIndex] = boneComponents[boneIndex].ChangeMatrix;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Without bone components, the matrices are built on the main
                                    // thread, one product per bone of localToWorldMatrix and the
                                    // managed bindPoseMatrices entry. bindPoseMatrices therefore
                                    // needs an entry for every bone.
                                    for (int boneIndex = 0; boneIndex < bones.Length; boneIndex++)
                                    {
                                        boneChangeMatricesNA[boneIndex] = bones[boneIndex].localToWorldMatrix * bindPoseMatrices[boneIndex];
                                    }
                                }
                                break;
                            // This path writes the managed boneChangeMatrices array instead of
                            // boneChangeMatricesNA, so it and the bursting path keep separate
                            // outputs.
                            case ProcessOption.StandardSingleThreaded:
                            {
                                // Each component runs UpdateTest, PrepCalculate, Calculate and
                                // CheckAndFixLimits in that order before its ChangeMatrix is
                                // taken. A null component slot falls back to the plain transform
                                // product, so every index up to boneComponents.Length gets a
                                // matrix.
                                if (useBoneComponents)
                                {
                                    for (int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                                    {
                                        if (boneComponents[boneIndex] != null)
                                        {
                                            boneComponents[boneIndex].UpdateTest();
                                            boneComponents[boneIndex].PrepCalculate();
                                            boneComponents[boneIndex].Calculate();

                                            boneComponents[boneIndex].CheckAndFixLimits();

                                            boneChangeMatrices[boneIndex] = boneComponents[boneIndex].ChangeMatrix;
                                        }
                                        else
                                        {
                                            boneChangeMatrices[boneIndex] = bones[boneIndex].localToWorldMatrix * bindPoseMatrices[boneIndex];
                                        }
                                    }
                                }
                                else
                                {
                                    for (int boneIndex = 0; boneIndex < bones.Length; boneIndex++)
                                    {
                                        boneChangeMatrices[boneIndex] = bones[boneIndex].localToWorldMatrix * bindPoseMatrices[boneIndex];
                                    }
                                }
                                break;
                            }
                        }
                        break;
                    // Repeats the LBS cases, but wherever a change matrix is replaced, that bone's
                    // dual quaternion is rebuilt so the two stay consistent.
                    case SkinMethod.DQS:
                        switch (processOption)
                        {
                            case ProcessOption.AllowBoneHierarchyMatrixBursting:
                            case ProcessOption.AllowBoneChangeMatrixBursting:
                            case ProcessOption.AllowBonesFullBursting:
                                if (useBoneComponents)
                                {
                                    BoneTransformArrayChangeParallelJob boc = new BoneTransformArrayChangeParallelJob()
                                    {
                                        bindPoseMatrices = bindPoseMatricesNA,
                                        boneChangeAngles = boneChangeAnglesNA,
                                        boneChangeDualQuaternions = boneChangeDQsNA,
                                        boneChangeMatrices = boneChangeMatricesNA,
                                        boneRotationOrders = boneRotationOrdersNA,
                                        inverseBindLocalRotations = inverseBindLocalRotationsNA
                                    };
                                    
                                    // Same job and same schedule-then-complete order as in the LBS
                                    // branch; the limit correction below must see the job's
                                    // finished output.
                                    JobHandle jh = boc.ScheduleReadOnly(boneTransformAccessArray, 5);

                                    jh.Complete();
                                    for(int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                                    {
                                        if(boneComponents[boneIndex] != null)
                                        {
                                            Vector3 anglesChange = boneChangeAnglesNA[boneIndex];
                                            if (boneComponents[boneIndex].handedness == Bone.Handedness.Right)
                                            {
                                                anglesChange.y = -anglesChange.y;
                                                anglesChange.z = -anglesChange.z;
                                            }
                                            boneComponents[boneIndex].CurrentAnglesDegrees = anglesChange;                                            

                                            if (boneComponents[boneIndex].useLimits)
                                            { 
                                                if(boneComponents[boneIndex].CheckAndFixLimits())
                                                { 
                                                    boneChangeMatricesNA[boneIndex] = boneComponents[boneIndex].ChangeMatrix;
                                                    // A limit correction has replaced the matrix, so the
                                                    // dual quaternion is rebuilt from it. The
                                                    // NativeArray indexer hands out a copy of the
                                                    // element, so the value is read into a local, Set is
                                                    // called on that copy, and the copy is written back.
                                                    DualQuaternion dq = boneChangeDQsNA[boneIndex];
                                                    dq.Set(boneChangeMatricesNA[boneIndex]);
                                                    boneChangeDQsNA[boneIndex] = dq;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A Transform cannot be read inside a Burst job. So each
                                    // bone's localToWorldMatrix is first copied into
                                    // boneCurrentMatricesNA on the main thread, then passed with
                                    // the bind poses and both output arrays to BoneChangeJob.
                                    for (int boneIndex = 0; boneIndex < bones.Length; boneIndex++)
                                    {
                                        boneCurrentMatricesNA[boneIndex] = bones[boneIndex].localToWorldMatrix;
                                    }
                                    BoneChangeJob boc = new BoneChangeJob()
                                    {
                                        bindPoseMatrices = bindPoseMatricesNA,
                                        boneChangeDualQuaternions = boneChangeDQsNA,
                                        boneChangeMatrices = boneChangeMatricesNA,
                                        boneCurrentMatrices = boneCurrentMatricesNA
                                    };
                                    // Run executes the job synchronously on the calling thread, so
                                    // its results are in place when this method returns and there
                                    // is no handle to complete.
                                    boc.Run();
                                }
                                break;
                            case ProcessOption.StandardSingleThreaded:
                            {
                                if (useBoneComponents)
                                {
                                    for (int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                                    {
                                        if (boneComponents[boneIndex] != null)
                                        {
                                            boneComponents[boneIndex].UpdateTest();
                                            boneComponents[boneIndex].PrepCalculate();
                                            boneComponents[boneIndex].Calculate();

                                            boneComponents[boneIndex].CheckAndFixLimits();

                                            boneChangeMatrices[boneIndex] = boneComponents[boneIndex].ChangeMatrix;
                                            // The dual quaternion is refreshed from the matrix
                                            // just written, for component-driven and fallback
                                            // bones alike.
                                            boneChangeDQs[boneIndex].Set(boneChangeMatrices[boneIndex]);
                                        }
                                        else
                                        {
                                            boneChangeMatrices[boneIndex] = bones[boneIndex].localToWorldMatrix * bindPoseMatrices[boneIndex];
                                            boneChangeDQs[boneIndex].Set(boneChangeMatrices[boneIndex]);
                                        }
                                    }
                                }
                                else
                                {
                                    for (int boneIndex = 0; boneIndex < bones.Length; boneIndex++)
                                    {
                                        boneChangeMatrices[boneIndex] = bones[boneIndex].localToWorldMatrix * bindPoseMatrices[boneIndex];
                                        boneChangeDQs[boneIndex].Set(boneChangeMatrices[boneIndex]);
                                    }
                                }
                                break;
                            }
                        }
                        break;
                }
            }
            float sinceStartTime = GetElapsedMilliseconds();
            TIME_CalculateBoneChanges = sinceStartTime - startTime;
        }

        #endregion

        #region Mesh

        /// <summary>
        /// Set by InitVertexBuffers from the mesh's vertex layout and meshSetDataOption. A value of
        /// None means no vertex-buffer copy exists and none of the three arrays below is created.
        /// </summary>
        public VertexBufferFormat VertexBufferFormatChoice { get; protected set; }

        /// <summary>
        /// Each property returns its backing array, and only the one that matches
        /// VertexBufferFormatChoice is allocated. Callers should check IsCreated or the format
        /// before use.
        /// </summary>
        public NativeArray<VertexDataPosition> VertexDataPositions { get => vertexDataPosition; }
        public NativeArray<VertexDataPositionNormal> VertexDataPositionNormals { get => vertexDataPositionNormal; }
        public NativeArray<VertexDataPositionNormalTangent> VertexDataPositionNormalTangents { get => vertexDataPositionNormalTangent; }

        /// <summary>
        /// Copies the mesh's raw vertex stream into a persistent NativeArray whose struct matches
        /// the detected layout, so the data outlives the read-only mesh data. _didInitVertexBuffers
        /// becomes true whenever a mesh exists, even when the format is None and nothing was
        /// allocated.
        /// </summary>
        protected void InitVertexBuffers()
        {
            if(skinnedMesh != null)
            {
                VertexBufferFormatChoice = MeshUtilities.GetMeshVertexBufferFormat(skinnedMesh, meshSetDataOption, false);

                if(VertexBufferFormatChoice != VertexBufferFormat.None)
                {
                    // The MeshDataArray must be disposed, and arrays from GetVertexData are valid
                    // only until then. That is why each case copies element by element into its
                    // own allocation inside this using block.
                    using (Mesh.MeshDataArray meshDataArray = Mesh.AcquireReadOnlyMeshData(skinnedMesh))
                    {
                        // A single mesh was passed to AcquireReadOnlyMeshData, so the array holds
                        // exactly one MeshData.
                        Mesh.MeshData meshDat = meshDataArray[0];

                        switch (VertexBufferFormatChoice)
                        {
                            case VertexBufferFormat.Position:
                            {
                                NativeArray<Structs.VertexDataPosition> vbd = meshDat.GetVertexData<Structs.VertexDataPosition>();
                                vertexDataPosition = new NativeArray<VertexDataPosition>(vbd.Length, Allocator.Persistent);
                                for (int vertIndex = 0; vertIndex < vbd.Length; vertIndex++)
                                {
                                    vertexDataPosition[vertIndex] = vbd[vertIndex];
                                }
                            }
                            break;
                            case VertexBufferFormat.PositionNormal:
                            {
                                NativeArray<Structs.VertexDataPositionNormal> vbd = meshDat.GetVertexData<Structs.VertexDataPositionNormal>();
                                vertexDataPositionNormal = new NativeArray<VertexDataPositionNormal>(vbd.Length, Allocator.Persistent);
                                for (int vertIndex = 0; vertIndex < vbd.Length; vertIndex++)
                                {
                                    vertexDataPositionNormal[vertIndex] = vbd[vertIndex];
                                }
                            }
                            break;
                            case VertexBufferFormat.PositionNormalTangent:
                            {
                                NativeArray<Structs.VertexDataPositionNormalTangent> vbd = meshDat.GetVertexData<Structs.VertexDataPositionNormalTangent>();
                                vertexDataPositionNormalTangent = new NativeArray<VertexDataPositionNormalTangent>(vbd.Length, Allocator.Persistent);
                                for (int vertIndex = 0; vertIndex < vbd.Length; vertIndex++)
                                {
                                    vertexDataPositionNormalTangent[vertIndex] = vbd[vertIndex];
                                }
                            }
                            break;
                        }
                    }
                }

                _didInitVertexBuffers = true;
            }
        }

        /// <summary>
        /// Makes a second persistent copy of whichever vertex array InitVertexBuffers filled. If
        /// that copy already exists, a repeat call leaves it untouched. Nothing happens before
        /// InitVertexBuffers has run or when the format is None.
        /// </summary>
        protected void InitLocalVertexBuffers()
        {
            if(_didInitVertexBuffers && VertexBufferFormatChoice != VertexBufferFormat.None)
            {
                switch(VertexBufferFormatChoice)
                {
                    case VertexBufferFormat.Position:
                        if (!vertexDataLocalPosition.IsCreated)
                        {
                            vertexDataLocalPosition = new NativeArray<VertexDataPosition>(vertexDataPosition.Length, Allocator.Persistent);
                            for(int i = 0; i < vertexDataPosition.Length; i++)
                            {
                                vertexDataLocalPosition[i] = vertexDataPosition[i];
                            }
                        }
                        break;
                    case VertexBufferFormat.PositionNormal:
                        if (!vertexDataLocalPositionNormal.IsCreated)
                        {
                            vertexDataLocalPositionNormal = new NativeArray<VertexDataPositionNormal>(vertexDataPositionNormal.Length, Allocator.Persistent);
                            for (int i = 0; i < vertexDataPositionNormal.Length; i++)
                            {
                                vertexDataLocalPositionNormal[i] = vertexDataPositionNormal[i];
                            }
                        }
                        break;
                    case VertexBufferFormat.PositionNormalTangent:
                        if (!vertexDataLocalPositionNormalTangent.IsCreated)
                        {
                            vertexDataLocalPositionNormalTangent = new NativeArray<VertexDataPositionNormalTangent>(vertexDataPositionNormalTangent.Length, Allocator.Persistent);
                            for (int i = 0; i < vertexDataPositionNormalTangent.Length; i++)
                            {
                                vertexDataLocalPositionNormalTangent[i] = vertexDataPositionNormalTangent[i];
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Disposes the source vertex array for the recorded format, and its local copy if one was
        /// created. With format None nothing is disposed, but the flag is still cleared. The switch
        /// chooses which array to free from VertexBufferFormatChoice, so that property must still
        /// hold the format used at init.
        /// </summary>
        protected void CleanupVertexBuffers()
        {
            if(_didInitVertexBuffers)
            {
                switch(VertexBufferFormatChoice)
                {
                    case VertexBufferFormat.Position:
                        vertexDataPosition.Dispose();
                        if(vertexDataLocalPosition.IsCreated) vertexDataLocalPosition.Dispose();
                        break;
                    case VertexBufferFormat.PositionNormal:
                        vertexDataPositionNormal.Dispose();
                        if (vertexDataLocalPositionNormal.IsCreated) vertexDataLocalPositionNormal.Dispose();
                        break;
                    case VertexBufferFormat.PositionNormalTangent:
                        vertexDataPositionNormalTangent.Dispose();
                        if (vertexDataLocalPositionNormalTangent.IsCreated) vertexDataLocalPositionNormalTangent.Dispose();
                        break;
                }
                _didInitVertexBuffers = false;
            }
        }

        #endregion

        /// <summary>
        /// Converts the shared stopwatch's ticks to milliseconds using the factor set in
        /// InitProfiling. With a 10,000,000 Hz clock the factor is 0.0001, so 25,000 ticks read as
        /// 2.5 ms. Returns 0 before InitProfiling has created the stopwatch, which happens only in
        /// play mode, so timings then read 0.
        /// </summary>
        private static float GetElapsedMilliseconds()
        {
            if (stopwatch != null)
            {
                return stopwatch.ElapsedTicks * frequency;
            }
            else
            {
                return 0.0f;
            }
        }

        /// <summary>
        /// Creates a single stopwatch, shared by every instance, on the first play-mode call and
        /// starts it, so readings from different renderers share one origin. frequency holds
        /// milliseconds per tick.
        /// </summary>
        protected void InitProfiling()
        {
            if (Application.isPlaying && stopwatch == null)
            {
                stopwatch = new System.Diagnostics.Stopwatch();
                stopwatch.Start();
                frequency = (1000.0f) / (float)(System.Diagnostics.Stopwatch.Frequency);
            }
        }

        /// <summary>
        /// Milliseconds taken by the latest CalculateBoneChanges call, measured as the difference
        /// of two GetElapsedMilliseconds readings.
        /// </summary>
        public float TIME_CalculateBoneChanges { get; protected set; }
        public float TIME_Skin { get; protected set; }
        public float TIME_UpdateMesh { get; protected set; }

        #region Blend Shapes

        public delegate void BlendShapesListChanged(UltimateSkinnedMeshRenderer ultimateSkinnedMeshRenderer);

        #endregion

        /// <summary>
        /// Builds all runtime state once, or again when force is true. Cleanup runs first, so a
        /// forced rebuild frees the earlier buffers before allocating new ones. _wasInit is set
        /// last, which tells Cleanup there is something to free.
        /// </summary>
        protected void Init(bool force = false)
        {
            if (!_wasInit || force)
            {
                Cleanup();
                InitProfiling();
                InitMaterials();
                InitSkin();
                InitBlendShapes();
                InitBones();
                InitVertexBuffers();
                SyncProcessOption();
                _wasInit = true;
            }
        }

        /// <summary>
        /// Tears everything down only if Init completed. Otherwise blend shapes may still have been
        /// set up on their own, as tracked by _blendShapesWasInit, and only they are released.
        /// </summary>
        protected void Cleanup()
        {
            if (_wasInit)
            {
                CleanupBlendShapes();
                CleanupBones();
                CleanupMaterials();
                CleanupSkin();
                CleanupJobs();
                CleanupVertexBuffers();
                CleanupGPU();
                _wasInit = false;
            }
            else if(_blendShapesWasInit)
            {
                CleanupBlendShapes();
            }
        }

        /// <summary>
        /// Initialises without forcing, so re-enabling an already initialised renderer keeps its
        /// buffers. In play mode it also sets justEnabled, and LateUpdate then skips drawing for
        /// this frame.
        /// </summary>
        private void OnEnable()
        {
            Init(false);
            if (Application.isPlaying)
            {
                justEnabled = true;
            }
        }

        /// <summary>
        /// Outside play mode, state is always released on disable. While playing it is kept unless
        /// cleanupOnDisable is set, so a disable followed by an enable avoids a full rebuild.
        /// </summary>
        private void OnDisable()
        {
            if (!Application.isPlaying || cleanupOnDisable)
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Always releases state, then unloads any runtime blend shape data banks.
        /// </summary>
        private void OnDestroy()
        {
            Cleanup();
            UnloadAllRuntimeBlendShapeDataBanks();
        }

        public delegate void OnDoUpdateComplete(UltimateSkinnedMeshRenderer ultimateSkinnedMeshRenderer);

        /// <summary>
        /// Runs one deformation step in a fixed order: blend shapes, bone changes, skinning, then
        /// the onDoUpdateComplete callback. It does not call UpdateMesh, so each caller decides
        /// when the mesh is written. Nothing runs without a skinnedMesh.
        /// </summary>
        private void DoUpdate()
        {
            if(skinnedMesh != null)
            {
                CalculateBlendShapes();
                CalculateBoneChanges();
                CalculateSkin();
                onDoUpdateComplete?.Invoke(this);
            }
        }

        /// <summary>
        /// In physics-driven mode, skins once per fixed step once Init is done, and calls
        /// UpdateMesh here only when interpolateOutputs is off.
        /// </summary>
        private void FixedUpdate()
        {
            if(skinOnPhysicsUpdate && _wasInit)
            {
                DoUpdate();
                if (!interpolateOutputs)
                {
                    UpdateMesh();
                }
            }
        }
        /// <summary>
        /// While playing with skinOnPhysicsUpdate, skinning is left to FixedUpdate. Otherwise a
        /// full step plus UpdateMesh runs each frame once Init is done; this includes edit mode,
        /// where the first test fails whatever the flag says.
        /// </summary>
        private void Update()
        {
            if (Application.isPlaying && skinOnPhysicsUpdate)
            {
                if (interpolateOutputs)
                {
                    throw new System.NotImplementedException("Interpolate outputs is not yet implemented");
                }
            }
            else if (_wasInit)
            {
                DoUpdate();
                UpdateMesh();
            }
        }

        /// <summary>
        /// Submits draws unless Unity's own renderer is used, the mesh or materials are missing,
        /// drawing is off, or the component was enabled this frame. justEnabled is cleared at the
        /// end in every case.
        /// </summary>
        private void LateUpdate()
        {
            Material[] ms = Materials;
            if(!_useUnityMeshRenderer && skinnedMesh != null && !justEnabled && _doDraw && ms != null)
            {
                for(int submeshIndex = 0; submeshIndex < skinnedMesh.subMeshCount; submeshIndex++)
                {
                    // A missing or shorter materialsEnabled or materialsShadowCast array counts as
                    // true. For example, with materialsEnabled of length 2 and 3 submeshes,
                    // submesh 2 is still drawn.
                    if (materialsEnabled == null || submeshIndex >= materialsEnabled.Length || materialsEnabled[submeshIndex])
                    {
                        bool shadowCast = materialsShadowCast == null || submeshIndex >= materialsShadowCast.Length || materialsShadowCast[submeshIndex];
                        if (_drawOption == DrawOptionType.DrawMesh)
                        {
                            // ms is indexed per submesh, so it needs an entry for each one. A null
                            // material is drawn only when _drawNullMaterials is set, and the mesh
                            // is drawn at the identity matrix, so the object's own transform is
                            // not applied here.
                            Material m = ms[submeshIndex];
                            if (m != null || _drawNullMaterials)
                            {
                                Graphics.DrawMesh(skinnedMesh, Matrix4x4.identity, m, gameObject.layer, null, submeshIndex, null, shadowCast);
                            }
                        }
                        else
                        {
                            // RenderMesh takes its material, layer and shadow settings from
                            // renderParams, so this path ignores shadowCast and
                            // _drawNullMaterials. renderParams needs an entry for every enabled
                            // submesh.
                            RenderParams rp = renderParams[submeshIndex];
                            Graphics.RenderMesh(rp, skinnedMesh, submeshIndex, Matrix4x4.identity);
                        }
                    }
                }
            }
            justEnabled = false;
        }
    }

    /// <summary>
    /// A ScriptableObject holding topology derived from one mesh, in a base form and a UV form.
    /// Each form has quads, triangles, and per-vertex quad and triangle lookups stored as index
    /// lists with offsets, start indices and counts, plus a base-to-UV vertex map.
    /// </summary>
    public class UltimateSkinnedMeshRendererAuxData : ScriptableObject
    {
        [HideInInspector] public int[] baseQuads;
        [HideInInspector] public int[] baseTriangles;
        public Structs.VertexMap[] baseToUVVertexMap;
        [HideInInspector] public int[] baseVertQuads;
        [HideInInspector] public int[] baseVertQuadsOffsets;
        [HideInInspector] public int[] baseVertQuadsStartIndices;
        [HideInInspector] public int[] baseVertQuadCounts;
        [HideInInspector] public int[] baseVertTriangles;
        [HideInInspector] public int[] baseVertTrianglesOffsets;
        [HideInInspector] public int[] baseVertTrianglesStartIndices;
        [HideInInspector] public int[] baseVertTriangleCounts;
        [HideInInspector] public int[] UVQuads;
        [HideInInspector] public int[] UVTriangles;
        [HideInInspector] public int[] UVVertQuads;
        [HideInInspector] public int[] UVVertQuadsOffsets;
        [HideInInspector] public int[] UVVertQuadsStartIndices;
        [HideInInspector] public int[] UVVertQuadCounts;
        [HideInInspector] public int[] UVVertTriangles;
        [HideInInspector] public int[] UVVertTrianglesOffsets;
        [HideInInspector] public int[] UVVertTrianglesStartIndices;
        [HideInInspector] public int[] UVVertTriangleCounts;

        /// <summary>
        /// Creates a fresh in-memory instance and fills it from the mesh. Saving it as an asset is
        /// left to the caller.
        /// </summary>
        public static UltimateSkinnedMeshRendererAuxData CreateNewAuxData(Mesh mesh)
        {
            UltimateSkinnedMeshRendererAuxData userd = CreateInstance<UltimateSkinnedMeshRendererAuxData>();
            userd.SetDataFromMesh(mesh);
            return userd;
        }

        /// <summary>
        /// Fills every field from one mesh in three calls. MeshUtilities first splits the mesh into
        /// base and UV quads and triangles and builds a base-to-UV vertex map. The per-vertex
        /// lookups are then built once for the base set and once for the UV set.
        /// </summary>
        public void SetDataFromMesh(Mesh mesh)
        {
            MeshUtilities.CreateMeshQuadsAndTriangles(mesh, out int[] baseQuads, out int[] baseTriangles, out int[] UVQuads, out int[] UVTriangles, out HashSet<int> UVInvalidBaseIndices, out Dictionary<int, List<int>> baseToUVVertIndexMap, out Dictionary<int, int> UVToBaseVertIndexMap);
            this.baseQuads = baseQuads;
            this.baseTriangles = baseTriangles;
            // The map comes back as a Dictionary, which Unity does not serialize, so it is stored
            // as a VertexMap array instead.
            baseToUVVertexMap = MeshUtilities.ConvertBaseToUVVertexMap(baseToUVVertIndexMap);
            this.UVQuads = UVQuads;
            this.UVTriangles = UVTriangles;
            MeshUtilities.CreateVertQuadsAndTrianglesArrays(baseQuads, baseTriangles, mesh.vertices.Length, out int[] baseVertQuads, out int[] baseVertQuadsOffsets, out int[] baseVertQuadsStartIndices, out int[] baseVertQuadCounts, out int[] baseVertTriangles, out int[] baseVertTrianglesOffsets, out int[] baseVertTrianglesStartIndices, out int[] baseVertTriangleCounts);
            this.baseVertQuads = baseVertQuads;
            this.baseVertQuadsOffsets = baseVertQuadsOffsets;
            this.baseVertQuadsStartIndices = baseVertQuadsStartIndices;
            this.baseVertQuadCounts = baseVertQuadCounts;
            this.baseVertTriangles = baseVertTriangles;
            this.baseVertTrianglesOffsets = baseVertTrianglesOffsets;
            this.baseVertTrianglesStartIndices = baseVertTrianglesStartIndices;
            this.baseVertTriangleCounts = baseVertTriangleCounts;
            // The same builder runs on the UV quads and triangles to fill the UV lookups. These
            // are also sized by mesh.vertices.Length, the same count used for the base lookups.
            MeshUtilities.CreateVertQuadsAndTrianglesArrays(UVQuads, UVTriangles, mesh.vertices.Length, out int[] UVVertQuads, out int[] UVVertQuadsOffsets, out int[] UVVertQuadsStartIndices, out int[] UVVertQuadCounts, out int[] UVVertTriangles, out int[] UVVertTrianglesOffsets, out int[] UVVertTrianglesStartIndices, out int[] UVVertTriangleCounts);
            this.UVVertQuads = UVVertQuads;
            this.UVVertQuadsOffsets = UVVertQuadsOffsets;
            this.UVVertQuadsStartIndices = UVVertQuadsStartIndices;
            this.UVVertQuadCounts = UVVertQuadCounts;
            this.UVVertTriangles = UVVertTriangles;
            this.UVVertTrianglesOffsets = UVVertTrianglesOffsets;
            this.UVVertTrianglesStartIndices = UVVertTrianglesStartIndices;
            this.UVVertTriangleCounts = UVVertTriangleCounts;
        }
    }
}
