/*
 * Holds the state of a component that deforms a mesh by bones and blend shapes on the CPU, in jobs
 * or on the GPU, and the properties that keep that state's dependent resources in step. Most
 * setters act only when the value really changes, and then call a Sync method that creates or
 * destroys Unity components, jobs, GPU resources or render parameters to match. Materials are
 * per-instance copies in play mode, or are loaded one slot at a time from Addressables references
 * by a coroutine. SyncRenderParams rebuilds per-slot draw settings from whatever Materials
 * returns, so it has to run after any material change, which the material setters do.
 * SyncCreateMeshRendererForBounds reads skinnedMesh.bounds when it first builds its mesh, so
 * skinnedMesh has to exist by then.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Jobs;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.AddressableAssets;
using Unity.Collections;
using Unity.Jobs;
using UltimateUtilities;

namespace UltimateSkin
{
    [ExecuteInEditMode]
    public partial class UltimateSkinnedMeshRenderer : MonoBehaviour
    {
        [Tooltip("Use Bone components to get bind poses instead of SkinnedMeshRenderer. " +
            "Allows making adjustments to the bind poses and also use Bone angles to drive other things.")]
        public bool useBoneComponents;

        [Tooltip("Cleanup jobs and GPU buffers when disabled. If set to off, they will only be cleaned up when destroyed, " +
            "and will have to be re-created when enabled, which can cause a performance dip. " +
            "If you want high performance re-enable, this option should be off.")]
        public bool cleanupOnDisable;

        [Tooltip("Run on physics (fixed) update if you want to use skinned vertices to drive rigidbody, joint, collider, or other physics parameters")]
        public bool skinOnPhysicsUpdate;

        [Tooltip("If physics update is used, interpolate output vertices and normals to match rendered framerate")]
        public bool interpolateOutputs;

        // Normally the shader does this for you, but it is disabled for optimization
        // Note this is expensive, even with jobs. Only use if model will be up close to the camera.
        [SerializeField] protected bool _forceUseAngleWeightedNormals;

        public UltimateSkinnedMeshRenderer boundsUpdateSource;

        // mesh and mesh renderer if also displaying/drawing it
        [SerializeField] protected bool _useUnityMeshRenderer;
        /// <summary>
        /// Found or added by SyncUseMeshRenderer when _useUnityMeshRenderer is on; destroyed and
        /// set to null when it is off.
        /// </summary>
        protected MeshFilter meshFilter;
        /// <summary>
        /// Gets the whole Materials array and has its enabled state tied to _doDraw each time
        /// SyncUseMeshRenderer runs.
        /// </summary>
        protected MeshRenderer meshRenderer;
        // mesh renderer just to compute bounds
        [SerializeField] protected bool _createUnityMeshRendererForBounds;
        /// <summary>
        /// Hidden child object that exists only while _createUnityMeshRendererForBounds is on and
        /// _useUnityMeshRenderer is off.
        /// </summary>
        protected GameObject meshRendererGOForBounds;
        protected MeshRenderer meshRendererForBounds;
        /// <summary>
        /// Mesh with no vertices set here; only its bounds are given, copied from skinnedMesh when
        /// it is first created.
        /// </summary>
        protected Mesh meshForBounds;

        public Transform rootBone;
        public Transform[] bones;

        /// <summary>
        /// Serialized material list. In edit mode, Materials returns this very array, so
        /// SetMaterial and SetMaterials write into it directly.
        /// </summary>
        [SerializeField] protected Material[] sharedMaterials;
        /// <summary>
        /// Play-mode array sized from sharedMaterials.Length in InitMaterials. It holds copies of
        /// the shared materials, or the loaded Addressables assets themselves.
        /// </summary>
        protected Material[] materials;
        /// <summary>
        /// Restore targets used by RestoreOriginalMaterial, RestoreAllOriginalMaterials and
        /// SetMaterials. It stays null until InitMaterials or the Addressables coroutine sets it.
        /// </summary>
        protected Material[] originalMaterials;

        [SerializeField] protected bool _useAddressablesForMaterials;
        [SerializeField] protected AssetReferenceMaterial[] materialReferences;
        public bool setMaterialsFromMaterialReferencesAfterAllLoaded;
        /// <summary>
        /// One handle per material reference. Slots whose address failed to resolve keep a default
        /// handle, which reports IsValid as false.
        /// </summary>
        protected AsyncOperationHandle<Material>[] materialLoadHandles;

        public bool[] materialsEnabled;
        /// <summary>
        /// Per-slot shadow flags. A null array, or a slot past its end, counts as casting shadows
        /// in both GetMaterialsShadowCast and SyncRenderParams.
        /// </summary>
        [SerializeField] protected bool[] materialsShadowCast;

        [SerializeField] protected Mesh sharedMesh;
        protected Mesh skinnedMesh;
        protected RenderParams[] renderParams;

        protected BoneWeight[] boneWeightsLegacy; // BW struct and also old bone indices int encoding
        protected NativeArray<BoneWeight1> boneWeights;
        protected NativeArray<byte> bonesPerVertex; // 1, 2, or 4 weights per vertex depend on this value being 1, 2, or 4.

        protected Vector3[] startingPositions;
        protected Vector3[] startingNormals;
        protected Vector4[] startingTangents;

        protected Vector3[] skinnedMeshVertices;
        protected Vector3[] skinnedMeshVerticesLocal;
        protected Vector3[] skinnedMeshNormals;
        protected Vector3[] skinnedMeshNormalsLocal;
        protected Vector4[] skinnedMeshTangents;
        protected Vector4[] skinnedMeshTangentsLocal;
        protected Vector3[] skinnedMeshVerticesLast;

        protected Vector3[] skinnedMeshMotionVectors;
        protected Vector3[] skinnedMeshMotionVectorsLocal;

        protected Bounds skinnedMeshBounds;

        [SerializeField] protected bool _inflateMesh;
        [SerializeField] protected float _inflateMeshDistance = 0.04f;

        protected NativeArray<int> boneWeightsIndicesNA; // computed on the fly from boneWeightsLegacy

        // new from compute option blend shapes
        protected NativeArray<Vector3> blendShapePositionsNA;
        protected NativeArray<Vector3> rawBlendShapeNormalsNA;
        protected NativeArray<Vector3> normalizedBlendShapeNormalsNA;
        protected NativeArray<Vector4> rawBlendShapeTangentsNA;
        protected NativeArray<Vector4> normalizedBlendShapeTangentsNA;

        protected NativeArray<Vector3> boneBlendShapePositionDeltasNA;
        protected NativeArray<Vector3> boneBlendShapeRotationDeltasNA;
        protected NativeArray<bool> boneBlendShapeDirtyMarkersNA;
        protected NativeArray<Vector3> bonePoseBlendShapePositionDeltasNA;
        protected NativeArray<Vector3> bonePoseBlendShapeRotationDeltasNA;
        protected NativeArray<bool> bonePoseBlendShapeDirtyMarkersNA;

        // output from compute option
        protected NativeArray<Vector3> skinnedMeshVerticesNA;
        protected NativeArray<Vector3> skinnedMeshVerticesLocalNA;
        protected NativeArray<Vector3> skinnedMeshVerticesLastNA;
        protected NativeArray<Vector3> skinnedMeshNormalsNA;
        protected NativeArray<Vector3> skinnedMeshNormalsLocalNA;
        protected NativeArray<Vector4> skinnedMeshTangentsNA;
        protected NativeArray<Vector4> skinnedMeshTangentsLocalNA;
        protected NativeArray<Bounds> skinnedMeshBoundsNA;
        protected NativeArray<Vector3> skinnedMeshMotionVectorsNA;
        protected NativeArray<Vector3> skinnedMeshMotionVectorsLocalNA;

        protected JobHandle skinnedMeshBoundsJobHandle;
        protected bool skinnedMeshBoundsJobWasScheduled = false;

        // jobs
        protected bool _didInitJobs;

        // bounds gpu option
        protected ComputeShader GPUSkinShader;
        protected ComputeShader GPUMotionVectorsShader;
        protected ComputeShader GPUBoundsShader;

        protected const int skinThreadGroupSize = 256; // determined by 3090 tests
        protected int numSkinThreadGroups;
        
        protected int GPUSkinPositionsKernel;
        protected int GPUSkinPositionsNormalsKernel;
        protected int GPUSkinPositionsNormalsTangentsKernel;
        protected int GPUMotionVectorsKernel;
        protected int GPUBoundsKernel;

        protected bool asyncGPUBoundsRequestWasScheduled;
        protected AsyncGPUReadbackRequest boundsReadbackRequest;

        protected GraphicsBuffer vertexDataBuffer;
        protected GraphicsBuffer boundsVertexDataBuffer;
        protected GraphicsBuffer lastVertexDataBuffer;
        protected GraphicsBuffer uvDataBuffer;
        protected ComputeBuffer lastPositionsGPU;
        protected ComputeBuffer bonesPerVertexGPU;
        protected ComputeBuffer boneWeightsGPU; // BW struct and also old bone indices int encoding
        protected ComputeBuffer boneWeightsIndicesGPU; // computed on the fly
        protected ComputeBuffer startingPositionsGPU;
        protected ComputeBuffer startingNormalsGPU;
        protected ComputeBuffer startingTangentsGPU;
        protected ComputeBuffer boneChangeDQsGPU;
        protected ComputeBuffer boundsBuffer; // 64-byte unit sized buffer, will hold one Bounds structure

        protected bool _didInitGPU;

        // auxData is raw data parsed out of Unity standard componets on this object that
        // are translated into something the skinning system can work with.
        public UltimateSkinnedMeshRendererAuxData auxData;

        protected bool _skinNormals;
        protected bool _skinTangents;

        /// <summary>
        /// Receives the raw ProcessOptionChoice in SyncProcessOption. It is released and set to
        /// null whenever ForceUseAngleWeightedNormals changes.
        /// </summary>
        protected RecalculateNormals recalculateNormals;
        protected RecalculateTangents recalculateTangents;

        public List<UltimateBlendShapeDataBank> blendShapeDataBanks;

        // copied from blend shape banks and added together into one big list
        // this is just a convenience source, each blend shape has a bank it is assigned to
        // and will check the bank rather than here for it's UID
        public UltimateBlendShape[] blendShapes;

        public BlendShapesListChanged blendShapesListChanged;

        // to enable only changed blend shapes, and disable blend shapes that are changed back
        // let's keep track of changed ones so we can disable from last frame's set
        // as we disable ones from the last frame, remove it from the set
        // at the very end, add back the changed ones
        protected HashSet<UltimateBlendShape> changedBlendShapesHash;
        protected List<UltimateBlendShape> changedBlendShapes;

        protected Vector3[] blendShapePositions;
        protected Vector3[] rawBlendShapeNormals;
        protected Vector3[] normalizedBlendShapeNormals;
        protected Vector4[] rawBlendShapeTangents;
        protected Vector4[] normalizedBlendShapeTangents;

        protected Vector3[] boneBlendShapePositionDeltas;
        protected Vector3[] boneBlendShapeRotationDeltas;
        protected bool[] boneBlendShapeDirtyMarkers;

        protected Vector3[] bonePoseBlendShapePositionDeltas;
        protected Vector3[] bonePoseBlendShapeRotationDeltas;
        protected bool[] bonePoseBlendShapeDirtyMarkers;

        protected bool _blendShapesWasInit;

        protected bool forceAdjustBonesFromBlendShapes;

        protected Dictionary <string, UltimateBlendShape> blendShapeNameToBlendShape;
        protected Dictionary <string, UltimateBlendShape> blendShapeIdToBlendShape;
        protected Dictionary <string, UltimateBlendShape> runtimeBlendShapeIdToBlendShape;
        protected Dictionary <string, UltimateBlendShape> runtimeBlendShapeNameToBlendShape;
        protected Dictionary <UltimateBlendShapeDataBank, List<UltimateBlendShape>> runtimeBlendShapesLookup;
        protected Dictionary <string, UltimateBlendShape> blendShapeUIDToBlendShape;
        protected Dictionary <string, UltimateBlendShape> runtimeBlendShapeUIDToBlendShape;

        protected bool blendShapesChanged;

        protected Bone[] boneComponents;
        protected Matrix4x4[] bindPoseMatrices;
        protected Matrix4x4[] boneChangeMatrices;
        protected DualQuaternion[] boneChangeDQs;

        protected NativeArray<QuaternionUtilities.RotationOrder> boneRotationOrdersNA;

        protected UnityEngine.Jobs.TransformAccessArray boneTransformAccessArray;

        // bind pose info
        protected NativeArray<int> boneParentIndicesNA;
        protected NativeArray<Matrix4x4> bindPoseMatricesNA;
        protected NativeArray<Matrix4x4> inverseBindPoseMatricesNA;
        protected NativeArray<Vector3> bindPositionsNA;
        protected NativeArray<Vector3> bindRotationsXYZNA;
        protected NativeArray<Vector3> bindLocalPositionsNA;
        protected NativeArray<Quaternion> bindLocalRotationsNA;
        protected NativeArray<Quaternion> inverseBindLocalRotationsNA;

        // output all in GPU format
        protected NativeArray<Matrix4x4> boneChangeMatricesNA;
        protected NativeArray<DualQuaternion> boneChangeDQsNA;

        // output in CPU format (or processed later in GPU/CPU)
        protected NativeArray<Matrix4x4> boneCurrentMatricesNA; // combination of changes (change matrix and bone blend shapes)
        protected NativeArray<Quaternion> boneCurrentLocalRotationsNA;
        protected NativeArray<Vector3> boneChangeAnglesNA; // (when calling ComputeBoneTransformsCPU with computeBoneChangeAngles = true)

        protected bool _didInitBonesNA;

        protected NativeArray<Structs.VertexDataPosition> vertexDataPosition; // in the case of CPU option, these are skinned on CPU and output as positions/normals/tangents
        protected NativeArray<Structs.VertexDataPosition> vertexDataLocalPosition;
        protected NativeArray<Structs.VertexDataPositionNormal> vertexDataPositionNormal;
        protected NativeArray<Structs.VertexDataPositionNormal> vertexDataLocalPositionNormal;
        protected NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataPositionNormalTangent;
        protected NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataLocalPositionNormalTangent;

        protected bool _didInitVertexBuffers;

        /// <summary>
        /// Static, so a single stopwatch and frequency are shared by every instance of this
        /// component.
        /// </summary>
        private static System.Diagnostics.Stopwatch stopwatch = null;
        private static float frequency;

        /// <summary>
        /// Pushes the stored choice to the normals and tangents helpers, then, only in play mode,
        /// brings jobs and GPU resources in line with the validated option. CPUOnly frees both; the
        /// two GPUOnly options keep jobs and free GPU resources; GPUAndCPU initializes both. In
        /// edit mode only the helpers are updated.
        /// </summary>
        protected void SyncProcessOption()
        {
            // The helpers get the unvalidated choice, while the switch below uses
            // ValidatedProcessOption.
            if (recalculateNormals != null)
                recalculateNormals.ProcessOptionChoice = _processOptionChoice;
            if (recalculateTangents != null)
                recalculateTangents.ProcessOptionChoice = _processOptionChoice;

            if (Application.isPlaying)
            {
                // Allocation decisions follow the validated value, so a stored choice that
                // validates to another option allocates for that other option.
                switch (ValidatedProcessOption)
                {
                    case Structs.ProcessOption.CPUOnly:
                        CleanupJobs();
                        CleanupGPU();
                        break;
                    case Structs.ProcessOption.GPUOnlyBoundsComputedOnCPU:
                    case Structs.ProcessOption.GPUOnlyBoundsComputedOnGPU:
                        InitJobs();
                        CleanupGPU();
                        break;
                    case Structs.ProcessOption.GPUAndCPU:
                        InitJobs();
                        InitGPU();
                        break;
                }
                // Not sure why this is needed, but fixes true blend shape not changing values when switching between true and 1-weight keeys
                ResetBlendShapeCalculatedAndAppliedValues();
            }
        }

        public Structs.ProcessOption ProcessOptionChoice
        {
            get { return _processOptionChoice; }
            set
            {
                // Assigning the current value does nothing, so SyncProcessOption is not re-run by
                // setting the same option twice.
                if (_processOptionChoice != value)
                {
                    _processOptionChoice = value;
                    SyncProcessOption();
                }
            }
        }
        /// <summary>
        /// Recomputed on every read from the stored choice; the stored choice itself is never
        /// overwritten with the validated result.
        /// </summary>
        public Structs.ProcessOption ValidatedProcessOption
        {
            get { return Structs.ValidateProcessOption(_processOptionChoice); }
        }

        // Tooltips handled in NormalsTangentsProcessing attributes, they get copied automagically to the inspector
        public enum NormalsTangentsProcessing
        {
            None,
            SkinNormals,
            SkinNormalsAndTangents,
            RecalculateNormalsAndTangents,
            RecalculateNormalsOnly,
            RecalculateTangentsOnly
        }

        public UltimateSkinnedMeshRenderer.NormalsTangentsProcessing NormalsTangentsOption
        {
            get { return _normalsTangentsOption; }
            set
            {
                if (_normalsTangentsOption != value)
                {
                    // The value is stored before SyncNormalsTangentsOption runs, so the sync sees
                    // the new option. Blend shape values are reset afterwards.
                    _normalsTangentsOption = value;
                    SyncNormalsTangentsOption();
                    ResetBlendShapeCalculatedAndAppliedValues();
                }
            }
        }

        // Normally the shader does this for you
        public bool ForceUseAngleWeightedNormals
        {
            get { return _forceUseAngleWeightedNormals; }
            set
            {
                if (_forceUseAngleWeightedNormals != value)
                {
                    _forceUseAngleWeightedNormals = value;
                    // The existing normals recalculator is released and cleared before the sync,
                    // so it is not reused with the old angle-weighting setting.
                    if (recalculateNormals != null)
                    {
                        recalculateNormals.Release();
                        recalculateNormals = null;
                    }
                    SyncNormalsTangentsOption();
                    ResetBlendShapeCalculatedAndAppliedValues();
                }
            }
        }

        protected void DestroyObj(UnityEngine.Object obj, bool useUndo = true)
        {
            // The UnityEngine.Object comparison treats already-destroyed objects as null, so they
            // are skipped. In play mode Destroy is deferred to the end of the frame; in edit mode
            // the object is destroyed at once.
            if (obj != default)
            {
                if (Application.isPlaying)
                    UnityEngine.Object.Destroy(obj);
                else
                    UnityEngine.Object.DestroyImmediate(obj);
            }
        }

        protected GameObject AddGameObject(string name)
        {
            return new GameObject();
        }

        protected T AddComponentTo<T>(GameObject gameObject) where T : Component
        {
            return gameObject.AddComponent<T>();
        }

        /// <summary>
        /// GetComponent runs first, so components already on the GameObject are reused rather than
        /// added twice. In the off branch, any MeshFilter or MeshRenderer found on the object is
        /// destroyed, whether or not this code added it.
        /// </summary>
        protected void SyncUseMeshRenderer()
        {
            // we want a unity mesh filter and mesh renderer to draw stuff natively
            // this setup assumes you don't have a skinned mesh renderer on this gameobject first

            meshFilter = GetComponent<MeshFilter>();
            meshRenderer = GetComponent<MeshRenderer>();

            if (_useUnityMeshRenderer)
            {
                if (meshFilter == null)
                    meshFilter = AddComponentTo<MeshFilter>(gameObject);
                // The filter is hidden and not saved with the scene, while the renderer below
                // stays visible in the inspector with HideFlags.None.
                meshFilter.hideFlags = HideFlags.HideAndDontSave;
                meshFilter.mesh = skinnedMesh;

                if (meshRenderer == null)
                    meshRenderer = AddComponentTo<MeshRenderer>(gameObject);
                meshRenderer.hideFlags = HideFlags.None;
                // Materials can be null in edit mode when Addressables are used, so the renderer
                // may get a null array here.
                meshRenderer.materials = Materials;
                // DoDraw calls this method on change, and that is how drawing is toggled when the
                // Unity renderer is in use.
                meshRenderer.enabled = _doDraw;
            }
            else
            {
                if (meshRenderer != null)
                {
                    // In play mode, DestroyObj defers destruction to the end of the frame; the
                    // field is cleared at once regardless.
                    DestroyObj(meshRenderer);
                    meshRenderer = null;
                }
                if (meshFilter != null)
                {
                    DestroyObj(meshFilter);
                    meshFilter = null;
                }
            }
        }
        public bool UseUnityMeshRenderer
        {
            get { return _useUnityMeshRenderer; }
            set
            {
                // Both syncs run because the bounds-only renderer exists only while the main Unity
                // renderer is off, so toggling this flag can create or remove it.
                if (_useUnityMeshRenderer != value)
                {
                    _useUnityMeshRenderer = value;
                    SyncUseMeshRenderer();
                    SyncCreateMeshRendererForBounds();
                }
            }
        }


        /// <summary>
        /// Builds the bounds-only child on demand and reuses any pieces already made, so repeated
        /// calls do not duplicate the object, mesh or components. When the flag is off or the main
        /// Unity renderer is on, the child object is destroyed and both references are cleared.
        /// </summary>
        protected void SyncCreateMeshRendererForBounds()
        {
            // to accomplish updating Bounds and allowing objects off the screen
            // we create a dummy GO that only has mesh filter and mesh renderer with the mesh we use here

            if (_createUnityMeshRendererForBounds && !_useUnityMeshRenderer)
            {
                if (meshRendererGOForBounds == null)
                {
                    meshRendererGOForBounds = new GameObject("Bounds Mesh Renderer");
                    meshRendererGOForBounds.hideFlags = HideFlags.HideAndDontSave;
                    // SetParent keeps the local transform, and then position and rotation are set
                    // in world space. At creation the child therefore sits at the world origin
                    // with identity rotation, and afterwards it moves with its parent.
                    meshRendererGOForBounds.transform.SetParent(transform, false);
                    meshRendererGOForBounds.transform.position = Vector3.zero;
                    meshRendererGOForBounds.transform.rotation = Quaternion.identity;

                }
                if (meshForBounds == null)
                {
                    meshForBounds = new Mesh();
                    // Bounds are copied only when the mesh is first created; this method does not
                    // refresh them later.
                    meshForBounds.bounds = skinnedMesh.bounds;
                }

                MeshFilter mf = meshRendererGOForBounds.GetComponent<MeshFilter>();
                if (mf == null)
                {
                    mf = meshRendererGOForBounds.AddComponent<MeshFilter>();
                    mf.hideFlags = HideFlags.HideAndDontSave;
                }
                // The filter's mesh is reassigned on every call, even when the filter already
                // existed.
                mf.mesh = meshForBounds;

                MeshRenderer mr = meshRendererGOForBounds.GetComponent<MeshRenderer>();
                if (mr == null)
                {
                    mr = meshRendererGOForBounds.AddComponent<MeshRenderer>();
                    mr.hideFlags = HideFlags.HideAndDontSave;
                    // An empty material array means the renderer has no submeshes to draw with any
                    // material.
                    mr.materials = new Material[0];
                }
                meshRendererForBounds = mr;

            }
            else
            {
                if (meshRendererGOForBounds != null)
                {
                    // Passes false for useUndo, unlike the component removals in
                    // SyncUseMeshRenderer.
                    DestroyObj(meshRendererGOForBounds, false);
                    meshRendererGOForBounds = null;
                    meshRendererForBounds = null;
                }
            }
        }
        public bool CreateUnityMeshRendererForBounds
        {
            get { return _createUnityMeshRendererForBounds; }
            set
            {
                if (_createUnityMeshRendererForBounds != value)
                {
                    _createUnityMeshRendererForBounds = value;
                    SyncCreateMeshRendererForBounds();

                }
            }
        }

        public bool UseBlendShapes
        {
            get { return _useBlendShapes; }
            set
            {
                if (_useBlendShapes != value)
                {
                    _useBlendShapes = value;
                    // Changing any of the blend shape switches below resets the calculated and
                    // applied blend shape values. EnableBlendShapeFormulas, DoBoneChanges, DoSkin
                    // and DoMeshUpdate only store the new value.
                    ResetBlendShapeCalculatedAndAppliedValues();
                }
            }
        }
        public bool EnableBoneBlendShapesBoneMovement
        {
            get { return _enableBoneBlendShapesBoneMovement; }
            set
            {
                if (_enableBoneBlendShapesBoneMovement != value)
                {
                    _enableBoneBlendShapesBoneMovement = value;
                    ResetBlendShapeCalculatedAndAppliedValues();
                }
            }
        }
        public bool EnableBonePoseBlendShapesBoneMovement
        {
            get { return _enableBonePoseBlendShapesBoneMovement; }
            set
            {
                if (_enableBonePoseBlendShapesBoneMovement != value)
                {
                    _enableBonePoseBlendShapesBoneMovement = value;
                    ResetBlendShapeCalculatedAndAppliedValues();
                }
            }
        }
        public bool EnableBlendShapeFormulas
        {
            get { return _enableBlendShapeFormulas; }
            set
            {
                if (_enableBlendShapeFormulas != value)
                {
                    _enableBlendShapeFormulas = value;
                }
            }
        }

        public bool DoBlendShapes
        {
            get { return _doBlendShapes; }
            set
            {
                if (_doBlendShapes != value)
                {
                    _doBlendShapes = value;
                    ResetBlendShapeCalculatedAndAppliedValues();
                }
            }
        }
        public bool DoBoneChanges
        {
            get { return _doBoneChanges; }
            set
            {
                if (_doBoneChanges != value)
                {
                    _doBoneChanges = value;
                }
            }
        }

        public bool DoSkin
        {
            get { return _doSkin; }
            set
            {
                if (_doSkin != value)
                {
                    _doSkin = value;
                }
            }
        }

        public bool DoMeshUpdate
        {
            get { return _doMeshUpdate; }
            set
            {
                if (_doMeshUpdate != value)
                {
                    _doMeshUpdate = value;
                }
            }
        }

        public bool DoDraw
        {
            get { return _doDraw; }
            set
            {
                if (_doDraw != value)
                {
                    _doDraw = value;
                    // Re-running SyncUseMeshRenderer reapplies _doDraw to the renderer's enabled
                    // state; with the Unity renderer off, it only removes components again.
                    SyncUseMeshRenderer();
                }
            }
        }

        public Material[] SharedMaterials
        {
            get { return sharedMaterials; }
        }

        public bool UseAddressablesForMaterials
        {
            get { return _useAddressablesForMaterials; }
        }
        public AssetReferenceMaterial[] MaterialReferences
        {
            get { return materialReferences; }
        }

        /// <summary>
        /// Releases any earlier handles, then processes references one at a time. For each one it
        /// resolves the address first and loads only if at least one location exists, so a bad
        /// reference is logged and skipped and its slot stays unchanged. Reference index i maps to
        /// material slot i. Loaded assets are used as they are, not copied.
        /// </summary>
        protected IEnumerator LoadMaterialsFromReferencesCo()
        {
            ReleaseMaterialLoadHandles();

            // A new array replaces the released one; entries stay default until their load starts.
            materialLoadHandles = new AsyncOperationHandle<Material>[materialReferences.Length];

            // Slots that fail or are skipped stay null here, and this array later replaces
            // originalMaterials wholesale.
            Material[] origMats = new Material[materials.Length];

            for (int i = 0; i < materialReferences.Length; i++)
            {
                var validateAddress = Addressables.LoadResourceLocationsAsync(materialReferences[i], typeof(Material));

                // In a Unity coroutine, yielding an async operation handle waits until that
                // operation completes.
                yield return validateAddress;

                if (validateAddress.Status == AsyncOperationStatus.Succeeded &&
                    validateAddress.Result.Count > 0)
                {
                    materialLoadHandles[i] = Addressables.LoadAssetAsync<Material>(materialReferences[i]);

                    yield return materialLoadHandles[i];

                    // With the flag off, each material appears as soon as it loads; with it on,
                    // all slots change together in the loop below.
                    if (!setMaterialsFromMaterialReferencesAfterAllLoaded)
                    {
                        materials[i] = materialLoadHandles[i].Result;
                        origMats[i] = materials[i];
                    }
                }
                else
                {
                    UnityEngine.Debug.Log("Invalid material reference for slot " + i + " address " + materialReferences[i]);
                }
            }

            // if after all, we can replace
            if (setMaterialsFromMaterialReferencesAfterAllLoaded)
            {
                for (int i = 0; i < materialLoadHandles.Length; i++)
                {
                    // Only slots whose load was started have valid handles, so slots with failed
                    // addresses are skipped.
                    if (materialLoadHandles[i].IsValid())
                    {
                        materials[i] = materialLoadHandles[i].Result;
                        origMats[i] = materials[i];
                    }
                }
            }

            // Render params are rebuilt before originalMaterials is replaced; the restore methods
            // keep using the old originals until the next line runs.
            SyncRenderParams();

            originalMaterials = origMats;
        }
        protected void LoadMaterialsFromReferences()
        {
            StartCoroutine(LoadMaterialsFromReferencesCo());
        }

        protected void ReleaseMaterialLoadHandles()
        {
            if (materialLoadHandles != null)
            {
                for (int i = 0; i < materialLoadHandles.Length; i++)
                {
                    if (materialLoadHandles[i].IsValid())
                    {
                        Addressables.Release(materialLoadHandles[i]);
                    }

                }

            }

        }


        /// <summary>
        /// Runs only in play mode. The non-Addressables path gives each non-null shared material
        /// its own copy, so later edits do not change the shared asset. originalMaterials
        /// references those same copies. Null shared slots stay null in both arrays.
        /// </summary>
        protected void InitMaterials()
        {
            if (Application.isPlaying)
            {
                materials = new Material[sharedMaterials.Length];

                if (UseAddressablesForMaterials)
                {
                    // Loading is deferred to a callback. Until the coroutine finishes, materials
                    // holds nulls and originalMaterials may be null, so RestoreOriginalMaterial
                    // returns false.
                    AddressablesManager.AddCallAfterInit(LoadMaterialsFromReferences);
                }
                else
                {
                    originalMaterials = new Material[sharedMaterials.Length];
                    for (int i = 0; i < materials.Length; i++)
                    {
                        if (sharedMaterials[i] != null)
                        {
                            materials[i] = new Material(sharedMaterials[i]);
                            originalMaterials[i] = materials[i];
                        }
                    }
                }
            }
        }

        protected void CleanupMaterials()
        {
            ReleaseMaterialLoadHandles();
        }

        /// <summary>
        /// Returns false when there are no originals, the originals array is empty, or the slot is
        /// past its end. Otherwise it returns SetMaterial's result, which is also false when the
        /// slot already holds the original.
        /// </summary>
        public bool RestoreOriginalMaterial(int slot, bool doSyncRenderParams = true)
        {
            if (originalMaterials != null && originalMaterials.Length > 0)
            {
                if (slot >= originalMaterials.Length)
                    return false;
                return SetMaterial(slot, originalMaterials[slot], doSyncRenderParams);
            }

            return false;
        }

        /// <summary>
        /// Syncs render params once at the end instead of once per slot. A null original clears its
        /// slot.
        /// </summary>
        public void RestoreAllOriginalMaterials()
        {
            if (originalMaterials != null)
            {
                for (int i = 0; i < originalMaterials.Length; i++)
                {
                    SetMaterial(i, originalMaterials[i], false);
                }
                SyncRenderParams();
            }
        }
        /// <summary>
        /// Can be null, use SharedMaterials for getting materials in the editor
        /// </summary>
        public Material[] Materials
        {
            // Play mode returns the per-instance array, which is null before InitMaterials. Edit
            // mode returns the serialized array itself, or null when Addressables are used.
            get
            {
                if (Application.isPlaying)
                    return materials;
                else
                {
                    // Addressable case: Use materials[]
                    if (UseAddressablesForMaterials)
                        return null;
                    else
                        return sharedMaterials; // Can be null, use SharedMaterials for getting materials
                }
            }
        }
        /// <summary>
        /// Changes one slot only when it holds a different material. A null Materials array or an
        /// out-of-range slot returns false and does nothing. The Unity renderer receives the whole
        /// array, and only when it is in use.
        /// </summary>
        public bool SetMaterial(int slot, Material material, bool doSyncRenderParams = true)
        {
            Material[] materials = Materials;
            bool changed = false;

            if (materials != null)
            {
                if (materials.Length > slot)
                {
                    if (materials[slot] != material)
                    {
                        materials[slot] = material;
                        changed = true;
                    }
                }
            }

            if (changed)
            {
                if (meshRenderer != null && _useUnityMeshRenderer)
                {
                    meshRenderer.materials = materials;
                }
                if (doSyncRenderParams)
                    SyncRenderParams();
            }
            return changed;
        }

        // Allow changing with a list of materials, can be shorter or longer 
        // by setting to null or length of current materials, respectively
        public bool SetMaterials(Material[] materials, bool skipNullMaterials = false, bool setNullMaterialsToOriginal = false)
        {
            // The local is named sm because the parameter named materials hides the field of the
            // same name.
            Material[] sm = Materials;
            bool changed = false;

            if (sm != null && materials != null)
            {
                for (int i = 0; i < sm.Length; i++)
                {
                    // set slots that have changes
                    if (i < materials.Length)
                    {
                        // dont skip if not null or not flag
                        if (materials[i] != null || !skipNullMaterials)
                        {
                            if (sm[i] != materials[i])
                            {
                                sm[i] = materials[i];
                                changed = true;
                            }
                        }
                        else if (setNullMaterialsToOriginal && originalMaterials != null && sm[i] != originalMaterials[i]) // or if set to restore originals
                        {
                            sm[i] = originalMaterials[i];
                            changed = true;
                        }
                    }
                    else // remove extra materials
                    {
                        // Slots past the input's end count as null input, so they follow the same
                        // skip-or-restore rules.
                        if (!skipNullMaterials)
                        {
                            if (sm[i] != null)
                            {
                                sm[i] = null;
                                changed = true;
                            }
                        }
                        else if (setNullMaterialsToOriginal && originalMaterials != null && sm[i] != originalMaterials[i]) // or if set to restore originals
                        {
                            sm[i] = originalMaterials[i];
                            changed = true;
                        }
                    }

                }

                if (changed)
                {
                    if (meshRenderer != null && _useUnityMeshRenderer) // we don't want draw apply to this
                        meshRenderer.materials = sm;
                    SyncRenderParams();
                }
            }
            
            return changed;
        }


        public bool GetMaterialsShadowCast(int slot)
        {
            // Defaults to true when no flags exist or the slot is past the array. For example,
            // with two flags, slot 3 reads as true.
            return materialsShadowCast == null || materialsShadowCast.Length <= slot || materialsShadowCast[slot];
        }

        public void SetMaterialsShadowCast(int slot, bool shadowCast)
        {
            // Slots outside the array are ignored, and no render param resync happens for them.
            if (materialsShadowCast != null && materialsShadowCast.Length > slot)
            {
                materialsShadowCast[slot] = shadowCast;
                SyncRenderParams();
            }
        }
        

        // Can be null, use materials[]
        public Mesh SharedMesh
        {
            get { return sharedMesh; }
        }

        // Can be null, use materials[]
        public Mesh SkinnedMesh
        {
            get { return skinnedMesh; }
        }

        /// <summary>
        /// Builds render params only for the RenderMesh draw option, and clears them for every
        /// other option. Each call allocates a new array, one entry per Materials slot.
        /// </summary>
        public void SyncRenderParams()
        {
            if (_drawOption == DrawOptionType.RenderMesh)
            {
                Material[] mats = Materials;
                // The whole array is rebuilt on every call, sized by Materials. With no materials
                // array there are no render params.
                if (mats == null)
                {
                    renderParams = null;
                    return;
                }
                renderParams = new RenderParams[mats.Length];
                for (int i = 0; i < mats.Length; i++)
                {
                    // Shader keywords and passes are changed only in play mode, where Materials
                    // holds copies or loaded assets rather than the serialized list.
                    if (mats[i] != null && Application.isPlaying)
                    {
                        if (_computeMotionVectors)
                        {
                            // enable motion vectors in shader
                            mats[i].EnableKeyword("_ADD_PRECOMPUTED_VELOCITY");
                            mats[i].SetShaderPassEnabled("MOTIONVECTORS", true);

                        }
                        else
                        {
                            mats[i].DisableKeyword("_ADD_PRECOMPUTED_VELOCITY");
                            mats[i].SetShaderPassEnabled("MOTIONVECTORS", false);
                        }
                    }

                    // A null material gets a default RenderParams unless _drawNullMaterials is
                    // set; in that case it is built from the null material.
                    RenderParams rp = (mats[i] != null || _drawNullMaterials) ? new RenderParams(mats[i]) : new RenderParams();
                    rp.layer = gameObject.layer;
                    rp.receiveShadows = true;
                    // Uses the same defaults as GetMaterialsShadowCast: missing flags mean shadows
                    // are cast.
                    if (materialsShadowCast == null || i >= materialsShadowCast.Length || materialsShadowCast[i])
                        rp.shadowCastingMode = ShadowCastingMode.On;
                    else
                        rp.shadowCastingMode = ShadowCastingMode.Off;
                    rp.lightProbeUsage = LightProbeUsage.BlendProbes;
                    rp.motionVectorMode = MotionVectorGenerationMode.Object; // set to force for extra non-moving objects for realtime GI
                    renderParams[i] = rp;
                }
            }
            else
            {
                renderParams = null;
            }
        }

        public DrawOptionType DrawOption
        {
            get { return _drawOption; }
            set
            {
                if (_drawOption != value)
                {
                    _drawOption = value;
                    SyncRenderParams();
                }
            }
        }

        public bool DrawNullMaterials
        {
            get { return _drawNullMaterials; }
            set
            {
                if (_drawNullMaterials != value)
                {
                    _drawNullMaterials = value;
                    SyncRenderParams();
                }
            }
        }
        /// <summary>
        /// Notify of material changes if the materials are from resource references
        /// </summary>
        public void NotifyOfMaterialChanges()
        {
            SyncRenderParams();
        }


        public bool ComputeMotionVectors
        {
            get { return _computeMotionVectors; }
            set
            {
                if (_computeMotionVectors != value)
                {
                    // The flag is stored first so InitSkin sees it. CleanupGPU then drops GPU
                    // resources, and SyncProcessOption recreates them only in play mode and only
                    // under GPUAndCPU. Material keywords are not touched here; they follow the
                    // flag on the next SyncRenderParams call.
                    _computeMotionVectors = value;

                    InitSkin(); // to enable computation
                    CleanupGPU();

                    SyncProcessOption();
                }
            }

        }

        public OnDoUpdateComplete onDoUpdateComplete;

        protected bool _wasInit;
        protected bool justEnabled;
    }
}
