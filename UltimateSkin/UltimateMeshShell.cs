/*
 * Builds a shell mesh that follows an UltimateSkinnedMeshRenderer. Each vertex of a static mesh is
 * bound to one skinned source vertex, and while DoUpdate is set, that vertex's skinned position,
 * normal, tangent and motion vector are copied over whenever the source finishes an update. Wrap
 * runs a one-off nearest-vertex search, with normal-based tie breaking, and stores the result in
 * wrapToIndices. Init then clones the mesh, allocates native and GPU buffers and subscribes to the
 * source's onDoUpdateComplete event, and Cleanup undoes all of that. CalculateWrap picks a
 * managed, job-based, vertex-buffer or compute-shader copy path, and LateUpdate draws the clone
 * itself per submesh, because Wrap disables the MeshRenderer.
 */
using UnityEngine;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine.Rendering;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace UltimateSkin
{
    /// <summary>
    /// Runs in edit mode too, so OnEnable, OnDisable and LateUpdate build and draw the shell in the
    /// editor. There CalculateWrap always takes the managed path and Materials returns the
    /// serialized sharedMaterials array.
    /// </summary>
    [ExecuteInEditMode]
    public class UltimateMeshShell : MonoBehaviour
    {
        /// <summary>
        /// Selects how LateUpdate submits each submesh. DrawMesh calls Graphics.DrawMesh with the
        /// slot's material directly. RenderMesh calls Graphics.RenderMesh with the RenderParams
        /// cached by SyncRenderParams, which only builds that cache for this option.
        /// </summary>
        public enum DrawOptionType
        {
            DrawMesh,
            RenderMesh,
        }

        /// <summary>
        /// Skinned renderer whose per-update data is sampled. After reassigning it, the event
        /// subscription and wrapToIndices still refer to the old source until Init runs again,
        /// through Wrap or a re-enable.
        /// </summary>
        public UltimateSkinnedMeshRenderer wrapTo;
        /// <summary>
        /// Mesh whose vertices are bound to the source. The MeshRenderer setter fills it from the
        /// sibling MeshFilter, and Init works on a clone of it, so this class does not write to the
        /// mesh held here.
        /// </summary>
        public Mesh meshToWrap;
        public bool DoUpdate { get =>_doUpdate;
            set
            {
                if(_doUpdate != value)
                {
                    _doUpdate = value;
                }
            }
        }
        [HideInInspector]
        public int highlightVertexIndex = -1;

        /// <summary>
        /// Only consulted in the VertexBuffer branch of CalculateWrap. True schedules the Burst
        /// jobs; false runs the same per-vertex copy in a managed loop on the main thread.
        /// </summary>
        public bool useJobs = true;

        /// <summary>
        /// Read by Init only, so changing it takes effect after the next Init, through Wrap or a
        /// re-enable.
        /// </summary>
        [Tooltip("Enabling this can give better performance")]
        public bool convertQuadMeshToTriangleMesh = true;

        /// <summary>
        /// Checked only in the PositionNormalTangentUV0 vertex-buffer branch, where it gates the
        /// separate SetUVs(5) upload. The other paths follow wrapTo.ShouldComputeMotionVectors
        /// alone.
        /// </summary>
        public bool useMotionVectors = true;

        /// <summary>
        /// Distance each wrapped vertex is pushed along its source vertex's skinned normal. For
        /// example, source position (0, 1, 0) with normal (0, 0, 1) and offset 0.0001 gives (0, 1,
        /// 0.0001).
        /// </summary>
        public float normalOffset = 0.0001f;

        /// <summary>
        /// Tie window for WrapJob. Candidates whose distance exceeds the nearest one's by less than
        /// this are compared by normal direction instead of distance.
        /// </summary>
        public float wrapDistanceThreshold = 0.00012f;

        /// <summary>
        /// Serialized backing for DoUpdate. When it is false, source updates are ignored and
        /// LateUpdate skips drawing, so after Wrap has disabled the MeshRenderer, nothing of the
        /// shell is drawn by this component.
        /// </summary>
        [SerializeField]
        protected bool _doUpdate = true;

        /// <summary>
        /// Serialized result of Wrap. Entry i is the source vertex index for meshToWrap vertex i,
        /// or -1 if the source mesh had no vertices. Init only builds the clone when this array is
        /// non-empty.
        /// </summary>
        [HideInInspector]
        public int[] wrapToIndices;

        /// <summary>
        /// Runtime clone of meshToWrap that CalculateWrap rewrites and LateUpdate draws. It is
        /// created in Init and destroyed in Cleanup.
        /// </summary>
        protected Mesh wrappedMesh;

        /// <summary>
        /// Rebinds the shell from scratch and needs wrapTo, its SharedMesh, meshToWrap and the
        /// MeshRenderer to be set. The search scans every source vertex five times for each shell
        /// vertex, so its cost grows with the product of the two vertex counts; the elapsed time is
        /// logged.
        /// </summary>
        public void Wrap()
        {
            if (wrapTo != null && _meshRenderer != null)
            {
                // Cleanup disposes buffers sized for the previous binding, destroys the old clone
                // and unsubscribes from wrapTo, so the Init at the end subscribes only once.
                Cleanup();

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                // Positions and normals come from wrapTo.SharedMesh, not from the skinned output
                // arrays that CalculateWrap reads later.
                Vector3[] sourceVertices = wrapTo.SharedMesh.vertices;
                Vector3[] meshToWrapVertices = meshToWrap.vertices;
                Vector3[] sourceNormals = wrapTo.SharedMesh.normals;
                Vector3[] meshToWrapNormals = meshToWrap.normals;

                // Each TempJob array holds its own copy of the managed data for the job. All five
                // are disposed right after the job completes.
                NativeArray<Vector3> sourceVerticesNA = new NativeArray<Vector3>(sourceVertices, Allocator.TempJob);
                NativeArray<Vector3> meshToWrapVerticesNA = new NativeArray<Vector3>(meshToWrapVertices, Allocator.TempJob);
                NativeArray<Vector3> sourceNormalsNA = new NativeArray<Vector3>(sourceNormals, Allocator.TempJob);
                NativeArray<Vector3> meshToWrapNormalsNA = new NativeArray<Vector3>(meshToWrapNormals, Allocator.TempJob);
                // UninitializedMemory is enough here because Execute writes every element, one per
                // shell vertex.
                NativeArray<int> indicesNA = new NativeArray<int>(meshToWrapVertices.Length, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);

                WrapJob job = new WrapJob
                {
                    sourceVertices = sourceVerticesNA,
                    meshToWrapVertices = meshToWrapVerticesNA,
                    sourceNormals = sourceNormalsNA,
                    meshToWrapNormals = meshToWrapNormalsNA,
                    indices = indicesNA,
                    wrapDistanceThreshold = wrapDistanceThreshold
                };
                // One Execute runs per shell vertex, in batches of 64. Complete blocks the main
                // thread until all are done, because the results are read straight away.
                JobHandle handle = job.Schedule(meshToWrapVertices.Length, 64);
                handle.Complete();

                sourceVerticesNA.Dispose();
                meshToWrapVerticesNA.Dispose();
                sourceNormalsNA.Dispose();
                meshToWrapNormalsNA.Dispose();

                // The results are copied into a managed array because indicesNA is a TempJob
                // allocation, while wrapToIndices must persist and be serialized.
                wrapToIndices = new int[meshToWrapVertices.Length];
                for (int i = 0; i < wrapToIndices.Length; i++)
                {
                    wrapToIndices[i] = indicesNA[i];
                }

                indicesNA.Dispose();

                stopwatch.Stop();
                Debug.Log("Wrap time for " + name + ": " + stopwatch.ElapsedMilliseconds +" ms");

                // The MeshRenderer is turned off because LateUpdate draws the wrapped clone
                // directly; leaving it on would also render the mesh held by its MeshFilter.
                if (_meshRenderer != null)
                {
                    _meshRenderer.enabled = false;
                }

                // Init rebuilds the clone, buffers and subscription from the new wrapToIndices.
                Init();
            }
        }

        /// <summary>
        /// For one shell vertex, finds the nearest source vertex and then the next four nearest,
        /// each by a full pass that excludes earlier winners. If the second nearest is within
        /// wrapDistanceThreshold of the nearest, the candidates inside that window, up to five in
        /// order of distance, compete on the dot product of their normal with the shell vertex's
        /// normal. The most aligned candidate is stored.
        /// </summary>
        [BurstCompile]
        private struct WrapJob : IJobParallelFor
        {
            [ReadOnly]
            public NativeArray<Vector3> sourceVertices;
            [ReadOnly]
            public NativeArray<Vector3> meshToWrapVertices;
            [ReadOnly]
            public NativeArray<Vector3> sourceNormals;
            [ReadOnly]
            public NativeArray<Vector3> meshToWrapNormals;
            public NativeArray<int> indices;
            public float wrapDistanceThreshold;

            public void Execute(int index)
            {
                // The strict comparison keeps the lowest index among equal distances. With an
                // empty source array the loop never runs and the stored index stays -1.
                float shortestDistance = float.MaxValue;
                int indexOfShortest = -1;

                for (int i = 0; i < sourceVertices.Length; i++)
                {
                    float distance = Vector3.Distance(meshToWrapVertices[index], sourceVertices[i]);
                    if (distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        indexOfShortest = i;
                    }
                }
                indices[index] = indexOfShortest;

                // every vertex in a mesh with the same positions (each position has more than one vertex) will have the same index, so check if the second shortest distance wrap is could be better based on dot products of vertex normals. Only do this if the distances are very close (we could need to adjust this value depending on mesh scale of different models)

                float secondShortestDistance = float.MaxValue;
                int indexOfSecondShortest = -1;

                // Each later pass repeats the scan but skips indices already chosen, so duplicates
                // at one position are picked up one after another at equal distance. When there
                // are fewer source vertices than passes, the extra passes leave MaxValue and -1.
                for (int i = 0; i < sourceVertices.Length; i++)
                {
                    float distance = Vector3.Distance(meshToWrapVertices[index], sourceVertices[i]);
                    if (distance < secondShortestDistance && i != indexOfShortest)
                    {
                        secondShortestDistance = distance;
                        indexOfSecondShortest = i;
                    }
                }

                float thirdShortestDistance = float.MaxValue;
                int indexOfThirdShortest = -1;

                for (int i = 0; i < sourceVertices.Length; i++)
                {
                    float distance = Vector3.Distance(meshToWrapVertices[index], sourceVertices[i]);
                    if (distance < thirdShortestDistance && i != indexOfShortest && i != indexOfSecondShortest)
                    {
                        thirdShortestDistance = distance;
                        indexOfThirdShortest = i;
                    }
                }

                float fourthShortestDistance = float.MaxValue;
                int indexOfFourthShortest = -1;

                for (int i = 0; i < sourceVertices.Length; i++)
                {
                    float distance = Vector3.Distance(meshToWrapVertices[index], sourceVertices[i]);
                    if (distance < fourthShortestDistance && i != indexOfShortest && i != indexOfSecondShortest && i != indexOfThirdShortest)
                    {
                        fourthShortestDistance = distance;
                        indexOfFourthShortest = i;
                    }
                }

                float fifthShortestDistance = float.MaxValue;
                int indexOfFifthShortest = -1;

                for (int i = 0; i < sourceVertices.Length; i++)
                {
                    float distance = Vector3.Distance(meshToWrapVertices[index], sourceVertices[i]);
                    if (distance < fifthShortestDistance && i != indexOfShortest && i != indexOfSecondShortest && i != indexOfThirdShortest && i!= indexOfFourthShortest)
                    {
                        fifthShortestDistance = distance;
                        indexOfFifthShortest = i;
                    }
                }

                // The window only grows in order: a candidate is considered only if every nearer
                // one was. A difference against MaxValue never falls under the threshold, so a -1
                // index is never used for a normal lookup. Example: distances 0.00005, 0.00010 and
                // 0.00030 with threshold 0.00012 give differences 0.00005 and 0.00025, so only the
                // first two are compared by normal.
                if (secondShortestDistance - shortestDistance < wrapDistanceThreshold)
                {
                    if (thirdShortestDistance - shortestDistance < wrapDistanceThreshold)
                    {
                        if (fourthShortestDistance - shortestDistance < wrapDistanceThreshold)
                        {
                            if (fifthShortestDistance - shortestDistance < wrapDistanceThreshold)
                            {
                                float dot1 = Vector3.Dot(meshToWrapNormals[index], sourceNormals[indexOfShortest]);
                                float dot2 = Vector3.Dot(meshToWrapNormals[index], sourceNormals[indexOfSecondShortest]);
                                float dot3 = Vector3.Dot(meshToWrapNormals[index], sourceNormals[indexOfThirdShortest]);
                                float dot4 = Vector3.Dot(meshToWrapNormals[index], sourceNormals[indexOfFourthShortest]);
                                float dot5 = Vector3.Dot(meshToWrapNormals[index], sourceNormals[indexOfFifthShortest]);


                                // A candidate wins only by being strictly greater than every other
                                // dot product. If the top value is shared, the chain falls through
                                // to the last branch, here the fifth nearest.
                                if (dot1 > dot2 && dot1 > dot3 && dot1 > dot4 && dot1 > dot5)
                                {
                                    indices[index] = indexOfShortest;
                                }
                                else if (dot2 > dot1 && dot2 > dot3 && dot2 > dot4 && dot2 > dot5)
                                {
                                    indices[index] = indexOfSecondShortest;
                                }
                                else if (dot3 > dot1 && dot3 > dot2 && dot3 > dot4 && dot3 > dot5)
                                {
                                    indices[index] = indexOfThirdShortest;
                                }
                                else if (dot4 > dot1 && dot4 > dot2 && dot4 > dot3 && dot4 > dot5)
                                {
                                    indices[index] = indexOfFourthShortest;
                                }
                                else
                                {
                                    indices[index] = indexOfFifthShortest;
                                }
                            }
                            else
                            {
                                float dot1 = Vector3.Dot(meshToWrapNormals[index], sourceNormals[indexOfShortest]);
                                float dot2 = Vector3.Dot(meshToWrapNormals[index], sourceNormals[indexOfSecondShortest]);
                                float dot3 = Vector3.Dot(meshToWrapNormals[index], sourceNormals[indexOfThirdShortest]);
                                float dot4 = Vector3.Dot(meshToWrapNormals[index], sourceNormals[indexOfFourthShortest]);

                                // Four-candidate case; a shared top dot product falls through to
                                // the fourth nearest.
                                if (dot1 > dot2 && dot1 > dot3 && dot1 > dot4)
                                {
                                    indices[index] = indexOfShortest;
                                }
                                else if (dot2 > dot1 && dot2 > dot3 && dot2 > dot4)
                                {
                                    indices[index] = indexOfSecondShortest;
                                }
                                else if (dot3 > dot1 && dot3 > dot2 && dot3 > dot4)
                                {
                                    indices[index] = indexOfThirdShortest;
                                }
                                else
                                {
                                    indices[index] = indexOfFourthShortest;
                                }
                            }
                        }
                        else
                        {
                            float dot1 = Vector3.Dot(meshToWrapNormals[index], sourceNormals[indexOfShortest]);
                            float dot2 = Vector3.Dot(meshToWrapNormals[index], sourceNormals[indexOfSecondShortest]);
                            float dot3 = Vector3.Dot(meshToWrapNormals[index], sourceNormals[indexOfThirdShortest]);

                            // Three-candidate case; a shared top dot product falls through to the
                            // third nearest.
                            if (dot1 > dot2 && dot1 > dot3)
                            {
                                indices[index] = indexOfShortest;
                            }
                            else if (dot2 > dot1 && dot2 > dot3)
                            {
                                indices[index] = indexOfSecondShortest;
                            }
                            else
                            {
                                indices[index] = indexOfThirdShortest;
                            }
                        }
                    }
                    else
                    {
                        float dot1 = Vector3.Dot(meshToWrapNormals[index], sourceNormals[indexOfShortest]);
                        float dot2 = Vector3.Dot(meshToWrapNormals[index], sourceNormals[indexOfSecondShortest]);

                        // Two-candidate case; equal dot products pick the second nearest.
                        if (dot1 > dot2)
                        {
                            indices[index] = indexOfShortest;
                        }
                        else
                        {
                            indices[index] = indexOfSecondShortest;
                        }
                    }
                }
            }
        }

        public Mesh WrappedMesh { get => wrappedMesh; }

        /// <summary>
        /// Managed copies of the clone's streams, filled in Init and rewritten on each update by
        /// the managed and Direct paths. wrappedMeshMotionVectors also seeds
        /// wrappedMeshMotionVectorsNA in InitVertexBuffers.
        /// </summary>
        protected Vector3[] wrappedMeshVertices;
        protected Vector3[] wrappedMeshNormals;
        protected Vector4[] wrappedMeshTangents;
        protected Vector3[] wrappedMeshMotionVectors;

        /// <summary>
        /// Set in Init from whether the clone has any normals or tangents. The managed copy loops
        /// skip a stream whose flag is false, because its array is then empty.
        /// </summary>
        public bool MeshHasNormals { get; protected set; }
        public bool MeshHasTangents { get; protected set; }

        /// <summary>
        /// Snapshot of the MeshRenderer's materials, taken in the MeshRenderer setter. In edit mode
        /// this is the array Materials returns and the material setters write into.
        /// </summary>
        [SerializeField]
        protected Material[] sharedMaterials;
        /// <summary>
        /// Per-instance copies made by InitMaterials in play mode. originalMaterials keeps those
        /// copies so RestoreOriginalMaterial can put them back after a slot is swapped. Both arrays
        /// stay null until InitMaterials runs in play mode.
        /// </summary>
        protected Material[] originalMaterials;
        protected Material[] materials;
        /// <summary>
        /// Per-slot draw flags, indexed by submesh in LateUpdate; submeshes past the end of the
        /// array count as enabled.
        /// </summary>
        [SerializeField]
        protected bool[] materialsEnabled;
        /// <summary>
        /// A non-zero entry is written to that slot's material renderQueue every frame in the
        /// RenderMesh draw path; 0 means the material keeps its own queue.
        /// </summary>
        [SerializeField]
        public int[] materialsRenderQueueOverride;
        /// <summary>
        /// Assign it through the MeshRenderer property so materials and meshToWrap are refreshed.
        /// Wrap does nothing while it is null.
        /// </summary>
        [SerializeField]
        protected MeshRenderer _meshRenderer;
        [SerializeField, HideInInspector]
        protected DrawOptionType _drawOption = DrawOptionType.RenderMesh;
        [SerializeField, HideInInspector]
        protected bool _drawNullMaterials = true;

        /// <summary>
        /// Per-slot draw settings built by SyncRenderParams. Null unless the draw option is
        /// RenderMesh and Materials is non-null.
        /// </summary>
        protected RenderParams[] renderParams;

        public Material[] SharedMaterials { get => sharedMaterials; }
        /// <summary>
        /// Writes through SetMaterial and SetMaterials go to the per-instance array in play mode
        /// and to the serialized array in edit mode.
        /// </summary>
        public Material[] Materials
        {
            get
            {
                if (Application.isPlaying)
                {
                    return materials;
                }
                else
                {
                    return sharedMaterials;
                }
            }
        }

        /// <summary>
        /// Acts only in play mode. Each non-null shared material is cloned, so keyword and render
        /// queue changes made later affect the copy; null slots stay null in both arrays. Calling
        /// it again replaces the earlier copies, dropping any slot swaps made since.
        /// </summary>
        protected void InitMaterials()
        {
            if (Application.isPlaying)
            {
                materials = new Material[sharedMaterials.Length];
                originalMaterials = new Material[sharedMaterials.Length];
                for (int j = 0; j < sharedMaterials.Length; j++)
                {
                    if (sharedMaterials[j] != null)
                    {
                        materials[j] = new Material(sharedMaterials[j]);
                        originalMaterials[j] = materials[j];
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the slot exists and held a different material. Pass
        /// doSyncRenderParams false when changing several slots, then call SyncRenderParams once,
        /// as RestoreAllOriginalMaterials does.
        /// </summary>
        public bool SetMaterial(int slot, Material material, bool doSyncRenderParams = true)
        {
            Material[] materials = Materials;
            bool didSetMaterial = false;
            if (materials != null)
            {
                if (materials.Length > slot)
                {
                    if (materials[slot] != material)
                    {
                        materials[slot] = material;
                        didSetMaterial = true;
                    }
                }
            }
            if (didSetMaterial)
            {
                if (doSyncRenderParams)
                {
                    SyncRenderParams();
                }
            }
            return didSetMaterial;
        }

        /// <summary>
        /// Walks every slot of the current array, not of the input. Example with three slots and
        /// input {A, null}: with both flags true, slot 0 becomes A and slots 1 and 2 return to
        /// their originals; with both flags false, slots 1 and 2 become null; with only
        /// skipNullMaterials set, slots 1 and 2 stay unchanged. A null input changes nothing and
        /// returns false.
        /// </summary>
        public bool SetMaterials(Material[] materials, bool skipNullMaterials = false, bool setNullMaterialsToOriginal = false)
        {
            Material[] thisMaterials = Materials;
            bool didChange = false;
            if (thisMaterials != null)
            {
                if (materials != null)
                {
                    for (int j = 0; j < thisMaterials.Length; j++)
                    {
                        if (j < materials.Length)
                        {
                            if (materials[j] != null || skipNullMaterials == false)
                            {
                                if (thisMaterials[j] != materials[j])
                                {
                                    thisMaterials[j] = materials[j];
                                    didChange = true;
                                }
                            }
                            else
                            {
                                if (setNullMaterialsToOriginal)
                                {
                                    if (originalMaterials != null)
                                    {
                                        if (thisMaterials[j] != originalMaterials[j])
                                        {
                                            thisMaterials[j] = originalMaterials[j];
                                            didChange = true;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (skipNullMaterials == false)
                            {
                                if (thisMaterials[j] != null)
                                {
                                    thisMaterials[j] = null;
                                    didChange = true;
                                }
                            }
                            else if (setNullMaterialsToOriginal)
                            {
                                if (originalMaterials != null)
                                {
                                    if (thisMaterials[j] != originalMaterials[j])
                                    {
                                        thisMaterials[j] = originalMaterials[j];
                                        didChange = true;
                                    }
                                }
                            }
                        }
                    }
                    if (didChange)
                    {
                        SyncRenderParams();
                    }
                }
            }
            return didChange;
        }

        /// <summary>
        /// Returns false while originalMaterials is null, that is, until InitMaterials has run in
        /// play mode. A slot beyond the originals is logged and rejected; otherwise the call goes
        /// to SetMaterial, which returns false if the slot already holds its original.
        /// </summary>
        public bool RestoreOriginalMaterial(int slot, bool doSyncRenderParams = true)
        {
            if (originalMaterials != null)
            {
                if (slot >= originalMaterials.Length)
                {
                    Debug.LogError("Tried to restore material on " + name + " in slot " + slot + " that is out of range of " + originalMaterials.Length);
                    return false;
                }
                return SetMaterial(slot, originalMaterials[slot], doSyncRenderParams);
            }
            return false;
        }

        /// <summary>
        /// Restores every slot without per-slot syncing, then rebuilds the RenderParams once at the
        /// end, even if nothing changed.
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

        public bool[] MaterialsEnabled { get => materialsEnabled; }

        public int[] MaterialsRenderQueueOverride { get => materialsRenderQueueOverride; }

        /// <summary>
        /// Reads from the same array as Materials, so the value includes any override LateUpdate
        /// has already written. Returns 0 for a slot beyond the array.
        /// </summary>
        public int GetMaterialRenderQueue(int slot)
        {
            Material[] materials = Materials;
            if (materials!=null)
            {
                if(materials.Length >slot)
                {
                    return materials[slot].renderQueue;
                }
            }
            return 0;
        }

        /// <summary>
        /// Assigning a different renderer takes a fresh snapshot of its materials, resets every
        /// slot to enabled with no render queue override, and takes meshToWrap from its MeshFilter
        /// if it has one. Assigning null keeps the old arrays but still reruns InitMaterials and
        /// SyncRenderParams. Assigning the same renderer does nothing.
        /// </summary>
        public MeshRenderer MeshRenderer {
            get => _meshRenderer;
            set
            {
                if(_meshRenderer != value)
                {
                    _meshRenderer = value;
                    if (_meshRenderer != null)
                    {
                        sharedMaterials = _meshRenderer.sharedMaterials.Clone() as Material[];
                        materialsEnabled = new bool[sharedMaterials.Length];
                        materialsRenderQueueOverride = new int[sharedMaterials.Length];
                        for (int i = 0; i < sharedMaterials.Length; i++)
                        {
                            materialsEnabled[i] = true;
                        }
                        MeshFilter meshFilter = _meshRenderer.GetComponent<MeshFilter>();
                        if (meshFilter != null)
                        {
                            meshToWrap = meshFilter.sharedMesh;
                        }
                    }
                    InitMaterials();
                    SyncRenderParams();
                }
            }
        }

        /// <summary>
        /// LateUpdate only reads the cached values, so this must run after any change to Materials,
        /// the draw option, DrawNullMaterials, the GameObject layer or wrapTo's motion vector
        /// setting. The array is rebuilt from scratch each time, sized to the slot count.
        /// </summary>
        public void SyncRenderParams()
        {
            if (_drawOption == DrawOptionType.RenderMesh)
            {
                Material[] materials = Materials;
                if(materials != null)
                {
                    renderParams = new RenderParams[materials.Length];
                    for (int i = 0; i < materials.Length; i++)
                    {
                        // Keyword and pass toggles are only applied in play mode, to whatever
                        // Materials holds there, so the serialized materials are not changed by
                        // this method in edit mode.
                        if (materials[i] != null && Application.isPlaying)
                        {
                            if (ShouldComputeMotionVectors)
                            {
                                materials[i].EnableKeyword("_ADD_PRECOMPUTED_VELOCITY");
                                materials[i].SetShaderPassEnabled("MOTIONVECTORS", true);
                            }
                            else
                            {
                                materials[i].DisableKeyword("_ADD_PRECOMPUTED_VELOCITY");
                                materials[i].SetShaderPassEnabled("MOTIONVECTORS", false);
                            }
                        }
                        // With DrawNullMaterials set, a null slot still gets RenderParams built
                        // from its null material; otherwise it gets a default RenderParams. Both
                        // kinds receive the settings below.
                        if (materials[i] != null || _drawNullMaterials)
                        {
                            renderParams[i] = new RenderParams(materials[i]);
                        }
                        else
                        {
                            renderParams[i] = new RenderParams();
                        }                        
                        // The layer is captured at this point, so moving the GameObject to another
                        // layer takes effect only after the next sync. On this path shadows are
                        // received but not cast, and object motion vectors are requested for every
                        // slot.
                        renderParams[i].layer = gameObject.layer;
                        renderParams[i].receiveShadows = true;
                        renderParams[i].shadowCastingMode = ShadowCastingMode.Off;
                        renderParams[i].lightProbeUsage = LightProbeUsage.BlendProbes;
                        renderParams[i].motionVectorMode = MotionVectorGenerationMode.Object;
                    }
                }
                else
                {
                    renderParams = null;
                }
            }
            else
            {
                renderParams = null;
            }
        }

        /// <summary>
        /// Switching to RenderMesh builds the cache and switching away clears it, which is why
        /// changes should go through this setter rather than the serialized field.
        /// </summary>
        public DrawOptionType DrawOption { get => _drawOption;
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
            get => _drawNullMaterials;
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
        /// For callers that edit material arrays or properties directly; it only rebuilds the
        /// RenderParams cache.
        /// </summary>
        public void NotifyOfMaterialChanges()
        {
            SyncRenderParams();
        }

        /// <summary>
        /// False when there is no source, so a shell without wrapTo turns the motion vector keyword
        /// and pass off in play mode.
        /// </summary>
        protected bool ShouldComputeMotionVectors { get => wrapTo!=null && wrapTo.ShouldComputeMotionVectors; }

        /// <summary>
        /// Layout of the clone's stream 0 as reported by MeshUtilities and chosen in
        /// InitVertexBuffers. It decides which of the five native arrays is allocated and, in
        /// CalculateWrap, which job writes into it.
        /// </summary>
        public Structs.VertexBufferFormat VertexBufferFormatChoice { get; protected set; }

        /// <summary>
        /// Copies stream 0 of the clone into a persistent native array of the matching struct,
        /// because the read-only MeshDataArray is disposed at the end of the using block. These
        /// copies keep each vertex's uv0, which the vertex-buffer paths read back and preserve.
        /// _didInitVertexBuffers is set even for an unsupported format, since the motion vector and
        /// index arrays are still allocated.
        /// </summary>
        protected void InitVertexBuffers()
        {
            if (wrappedMesh != null)
            {
                VertexBufferFormatChoice = MeshUtilities.GetMeshVertexBufferFormat(wrappedMesh, wrapTo.meshSetDataOption);
                if(VertexBufferFormatChoice != Structs.VertexBufferFormat.UnsupportedForJobs)
                {
                    using (Mesh.MeshDataArray meshDataArray = Mesh.AcquireReadOnlyMeshData(wrappedMesh))
                    {
                        Mesh.MeshData meshData = meshDataArray[0];
                        switch (VertexBufferFormatChoice)
                        {
                            case Structs.VertexBufferFormat.PositionOnly:
                                // GetVertexData reinterprets stream 0 as the given struct, so the
                                // struct must match the layout MeshUtilities reported. The loop
                                // copies the data out before the MeshDataArray is disposed.
                                NativeArray<Structs.VertexDataPosition> vertexDataPositionNAOrig = meshData.GetVertexData<Structs.VertexDataPosition>();
                                vertexDataPositionNA = new NativeArray<Structs.VertexDataPosition>(vertexDataPositionNAOrig.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                                for (int i = 0; i < vertexDataPositionNAOrig.Length; i++)
                                {
                                    vertexDataPositionNA[i] = vertexDataPositionNAOrig[i];
                                }
                                break;
                            case Structs.VertexBufferFormat.PositionNormal:
                                NativeArray<Structs.VertexDataPositionNormal> vertexDataPositionNormalNAOrig = meshData.GetVertexData<Structs.VertexDataPositionNormal>();
                                vertexDataPositionNormalNA = new NativeArray<Structs.VertexDataPositionNormal>(vertexDataPositionNormalNAOrig.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                                for (int i = 0; i < vertexDataPositionNormalNAOrig.Length; i++)
                                {
                                    vertexDataPositionNormalNA[i] = vertexDataPositionNormalNAOrig[i];
                                }
                                break;
                            case Structs.VertexBufferFormat.PositionNormalTangent:
                                NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataPositionNormalTangentNAOrig = meshData.GetVertexData<Structs.VertexDataPositionNormalTangent>();
                                vertexDataPositionNormalTangentNA = new NativeArray<Structs.VertexDataPositionNormalTangent>(vertexDataPositionNormalTangentNAOrig.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                                for (int i = 0; i < vertexDataPositionNormalTangentNAOrig.Length; i++)
                                {
                                    vertexDataPositionNormalTangentNA[i] = vertexDataPositionNormalTangentNAOrig[i];
                                }
                                break;
                            case Structs.VertexBufferFormat.PositionNormalTangentUV0:
                                NativeArray<Structs.VertexDataPositionNormalTangentUV0> vertexDataPositionNormalTangentUV0NAOrig = meshData.GetVertexData<Structs.VertexDataPositionNormalTangentUV0>();
                                vertexDataPositionNormalTangentUV0NA = new NativeArray<Structs.VertexDataPositionNormalTangentUV0>(vertexDataPositionNormalTangentUV0NAOrig.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                                for (int i = 0; i < vertexDataPositionNormalTangentUV0NAOrig.Length; i++)
                                {
                                    vertexDataPositionNormalTangentUV0NA[i] = vertexDataPositionNormalTangentUV0NAOrig[i];
                                }
                                break;
                            case Structs.VertexBufferFormat.PositionNormalTangentUV0UV5:
                                NativeArray<Structs.VertexDataPositionNormalTangentUV0UV5> vertexDataPositionNormalTangentUV0UV5NAOrig = meshData.GetVertexData<Structs.VertexDataPositionNormalTangentUV0UV5>();
                                vertexDataPositionNormalTangentUV0UV5NA = new NativeArray<Structs.VertexDataPositionNormalTangentUV0UV5>(vertexDataPositionNormalTangentUV0UV5NAOrig.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                                for (int i = 0; i < vertexDataPositionNormalTangentUV0UV5NAOrig.Length; i++)
                                {
                                    vertexDataPositionNormalTangentUV0UV5NA[i] = vertexDataPositionNormalTangentUV0UV5NAOrig[i];
                                }
                                break;
                        }
                    }
                }
                // The motion vector array starts as a copy of the zeroed managed array, and the
                // indices are copied from the serialized wrapToIndices. Both stay allocated until
                // CleanupVertexBuffers.
                wrappedMeshMotionVectorsNA = new NativeArray<Vector3>(wrappedMeshMotionVectors, Allocator.Persistent);
                wrapToIndicesNA = new NativeArray<int>(wrapToIndices, Allocator.Persistent);

                _didInitVertexBuffers = true;
            }
        }

        /// <summary>
        /// Disposes only the vertex array that matches VertexBufferFormatChoice, so that property
        /// must not change between InitVertexBuffers and this call. For UnsupportedForJobs, only
        /// the motion vector and index arrays are released.
        /// </summary>
        protected void CleanupVertexBuffers()
        {
            if (_didInitVertexBuffers)
            {
                switch (VertexBufferFormatChoice)
                {
                    case Structs.VertexBufferFormat.PositionOnly:
                        vertexDataPositionNA.Dispose();
                        break;
                    case Structs.VertexBufferFormat.PositionNormal:
                        vertexDataPositionNormalNA.Dispose();
                        break;
                    case Structs.VertexBufferFormat.PositionNormalTangent:
                        vertexDataPositionNormalTangentNA.Dispose();
                        break;
                    case Structs.VertexBufferFormat.PositionNormalTangentUV0:
                        vertexDataPositionNormalTangentUV0NA.Dispose();
                        break;
                    case Structs.VertexBufferFormat.PositionNormalTangentUV0UV5:
                        vertexDataPositionNormalTangentUV0UV5NA.Dispose();
                        break;
                }
                wrappedMeshMotionVectorsNA.Dispose();
                wrapToIndicesNA.Dispose();
                _didInitVertexBuffers = false;
            }
        }

        /// <summary>
        /// The flag prevents double disposal. InitVertexBuffers allocates one of the five vertex
        /// arrays below, the one named by VertexBufferFormatChoice.
        /// </summary>
        protected bool _didInitVertexBuffers = false;
        protected NativeArray<Structs.VertexDataPosition> vertexDataPositionNA;
        protected NativeArray<Structs.VertexDataPositionNormal> vertexDataPositionNormalNA;
        protected NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataPositionNormalTangentNA;
        protected NativeArray<Structs.VertexDataPositionNormalTangentUV0> vertexDataPositionNormalTangentUV0NA;
        protected NativeArray<Structs.VertexDataPositionNormalTangentUV0UV5> vertexDataPositionNormalTangentUV0UV5NA;
        protected NativeArray<Vector3> wrappedMeshMotionVectorsNA;
        protected NativeArray<int> wrapToIndicesNA;

        /// <summary>
        /// State for the compute path: the WrapGPU shader and kernel, the group count for one
        /// thread per shell vertex, the clone's own vertex buffer that the kernel writes, and a GPU
        /// copy of wrapToIndices.
        /// </summary>
        protected ComputeShader GPUWrapShader;
        protected const int wrapThreadGroupSize = 256;
        protected int numWrapThreadGroups;
        protected int GPUWrapKernel;

        protected GraphicsBuffer vertexDataBuffer;
        protected ComputeBuffer wrapToIndicesBuffer;

        protected bool _didInitGPU = false;

        /// <summary>
        /// Loads the shader from Resources, works out the group count and binds the clone's stream
        /// 0 as a raw buffer, so the kernel can write vertices in place. It throws if the shader or
        /// kernel is missing or the stride is not 60 bytes, releasing the buffer it just obtained
        /// first. It is attempted on every Init that produced vertices, whichever process option
        /// CalculateWrap uses later.
        /// </summary>
        protected void InitGPU()
        {
            if (_didInitGPU == false && wrappedMeshVertices != null)
            {
                GPUWrapShader = Resources.Load<ComputeShader>("WrapGPU");
                if (GPUWrapShader == null)
                {
                    throw new Exception("WrapGPU compute shader could not be found");
                }

                GPUWrapKernel = GPUWrapShader.FindKernel("CalculateWrapPositionNormalTangentUV0UV5");
                if (GPUWrapKernel == -1)
                {
                    throw new Exception("CalculateWrapPositionNormalTangentUV0UV5 kernel could not be found in WrapGPU compute shader");
                }

                // Ceiling division: 1000 vertices give 1000 / 256 = 3 with remainder 232, so 4
                // groups covering 1024 threads.
                numWrapThreadGroups = wrappedMeshVertices.Length / wrapThreadGroupSize;
                if (wrappedMeshVertices.Length % wrapThreadGroupSize != 0)
                {
                    numWrapThreadGroups++;
                }

                // The target flags are set before GetVertexBuffer so the returned buffer can be
                // bound as a raw compute buffer and used as a copy source.
                wrappedMesh.vertexBufferTarget = GraphicsBuffer.Target.Vertex | GraphicsBuffer.Target.CopySource | GraphicsBuffer.Target.Raw;
                vertexDataBuffer = wrappedMesh.GetVertexBuffer(0);

                int vertexDataBufferStride = vertexDataBuffer.stride;
                if (vertexDataBufferStride != 60)
                {
                    vertexDataBuffer.Release();
                    vertexDataBuffer = null;
                    MeshUtilities.GetMeshVertexBufferFormat(wrappedMesh, wrapTo.meshSetDataOption, true); // print for user troubleshooting
                    throw new Exception("GPU Wrap Shader expects vertex buffer (stream 0) to be in position/normal/tangent/uv0/uv5 format with 60 bytes stride, but stride is " + vertexDataBufferStride + ". See debug print before this error for information on mesh vertex buffer formats");
                }

                // Stride 4 holds one int per shell vertex. The data comes from wrapToIndicesNA, so
                // InitVertexBuffers must have run before this.
                wrapToIndicesBuffer = new ComputeBuffer(wrapToIndicesNA.Length, 4);
                wrapToIndicesBuffer.SetData(wrapToIndicesNA);

                _didInitGPU = true;
            }
        }

        /// <summary>
        /// Releases both GPU buffers only if InitGPU completed; the shader asset stays loaded.
        /// </summary>
        protected void CleanupGPU()
        {
            if (_didInitGPU)
            {
                vertexDataBuffer.Release();
                vertexDataBuffer = null;

                wrapToIndicesBuffer.Release();
                wrapToIndicesBuffer = null;

                _didInitGPU = false;
            }
        }

        /// <summary>
        /// Order matters here. The clone and its arrays must exist before InitVertexBuffers copies
        /// from them, and InitVertexBuffers must run before InitGPU, which reads wrapToIndicesNA.
        /// Each call adds one handler to wrapTo, so every Init must be paired with a Cleanup to
        /// avoid duplicate handlers.
        /// </summary>
        protected void Init()
        {
            if (wrapTo != null)
            {
                wrapTo.onDoUpdateComplete += WrapToUpdateComplete;
            }
            // Falls back to the sibling MeshRenderer through the property setter, which also
            // snapshots materials and may set meshToWrap.
            if (_meshRenderer == null)
            {
                MeshRenderer = GetComponent<MeshRenderer>();
            }
            if (meshToWrap != null && wrapToIndices != null && wrapToIndices.Length > 0)
            {
                // Instantiate makes a separate Mesh, so quad conversion, UV5 writes and per-update
                // vertex writes land on the clone instead of the mesh in meshToWrap.
                wrappedMesh = Instantiate(meshToWrap);
                if (convertQuadMeshToTriangleMesh)
                {
                    MeshUtilities.ConvertQuadMeshToTriangleMesh(WrappedMesh);
                }
                wrappedMeshVertices = wrappedMesh.vertices;
                wrappedMeshNormals = wrappedMesh.normals;
                if (wrappedMeshNormals != null && wrappedMeshNormals.Length > 0)
                {
                    MeshHasNormals = true;
                }
                else
                {
                    MeshHasNormals = false;
                }

                wrappedMeshTangents = wrappedMesh.tangents;
                if (wrappedMeshTangents != null && wrappedMeshTangents.Length > 0)
                {
                    MeshHasTangents = true;
                }
                else
                {
                    MeshHasTangents = false;
                }

                wrappedMeshMotionVectors = new Vector3[wrappedMeshVertices.Length];
                // Adds a zeroed UV5 channel up front, so the clone's vertex layout already
                // includes channel 5 before its format is read in InitVertexBuffers.
                wrappedMesh.SetUVs(5, wrappedMeshMotionVectors);
            }
            InitVertexBuffers();
            InitMaterials();
            SyncRenderParams();
            InitGPU();
        }

        /// <summary>
        /// Mirror of Init: it unsubscribes, destroys the clone, then frees the native and GPU
        /// buffers. DestroyImmediate is used outside play mode, where Destroy is not allowed.
        /// </summary>
        protected void Cleanup()
        {
            if (wrapTo != null)
            {
                wrapTo.onDoUpdateComplete -= WrapToUpdateComplete;
            }
            if (wrappedMesh != null)
            {
                if (Application.isPlaying)
                {
                    Destroy(wrappedMesh);
                }
                else
                {
                    DestroyImmediate(wrappedMesh);
                }
                wrappedMesh = null;
            }
            CleanupVertexBuffers();
            CleanupGPU();
        }

        /// <summary>
        /// Handler for the source's update completion. A call from a renderer other than the
        /// current wrapTo means wrapTo was reassigned after subscribing, so the handler detaches
        /// from that old source.
        /// </summary>
        protected void WrapToUpdateComplete(UltimateSkinnedMeshRenderer ultimateSkinnedMeshRenderer)
        {
            if (ultimateSkinnedMeshRenderer == wrapTo)
            {
                if (_doUpdate)
                {
                    CalculateWrap();
                }
            }
            else
            {
                ultimateSkinnedMeshRenderer.onDoUpdateComplete -= WrapToUpdateComplete;
            }
        }

        /// <summary>
        /// Edit mode always uses the managed path; play mode follows wrapTo.ValidatedProcessOption,
        /// so the shell reads the kind of data the source produced. The CPU and job paths copy the
        /// source data at wrapToIndices[i] into shell vertex i, offset the position by normalOffset
        /// along the source normal, and carry the source motion vector toward UV5.
        /// </summary>
        protected void CalculateWrap()
        {
            if (wrapTo != null)
            {
                Structs.ProcessOption processOptionChoice;
                if (Application.isPlaying)
                {
                    processOptionChoice = wrapTo.ValidatedProcessOption;
                }
                else
                {
                    processOptionChoice = Structs.ProcessOption.WithManagedCode;
                }
                switch (processOptionChoice)
                {
                    case Structs.ProcessOption.WithManagedCode:
                        Vector3[] skinnedMeshVertices = wrapTo.SkinnedMeshVertices;
                        Vector3[] skinnedMeshNormals = wrapTo.SkinnedMeshNormals;
                        Vector4[] skinnedMeshTangents = wrapTo.SkinnedMeshTangents;
                        Vector3[] skinnedMeshMotionVectors = wrapTo.SkinnedMeshMotionVectors;
                        for (int i = 0; i < wrapToIndices.Length; i++)
                        {
                            // The offset uses the source normal even when the clone has no normals
                            // of its own.
                            wrappedMeshVertices[i] = skinnedMeshVertices[wrapToIndices[i]] + skinnedMeshNormals[wrapToIndices[i]] * normalOffset;
                            if (MeshHasNormals)
                            {
                                wrappedMeshNormals[i] = skinnedMeshNormals[wrapToIndices[i]];
                            }
                            if (MeshHasTangents)
                            {
                                wrappedMeshTangents[i] = skinnedMeshTangents[wrapToIndices[i]];
                            }
                            wrappedMeshMotionVectors[i] = skinnedMeshMotionVectors[wrapToIndices[i]];
                        }
                        // SetVertices has no DontRecalculateBounds flag, so the bounds are
                        // recalculated, while the normal and tangent uploads skip that. The bounds
                        // may then be replaced by the source's skinned bounds below.
                        wrappedMesh.SetVertices(wrappedMeshVertices, 0, wrappedMesh.vertexCount, MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds);
                        // Normals and tangents are uploaded only if the source skins them;
                        // otherwise the clone keeps the ones it got from meshToWrap.
                        if (wrapTo.SkinNormals && MeshHasNormals)
                        {
                            wrappedMesh.SetNormals(wrappedMeshNormals, 0, wrappedMesh.vertexCount, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds);
                        }
                        if (wrapTo.SkinTangents && MeshHasTangents)
                        {
                            wrappedMesh.SetTangents(wrappedMeshTangents, 0, wrappedMesh.vertexCount, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds);
                        }
                        if (wrapTo.ShouldComputeMotionVectors)
                        {
                            wrappedMesh.SetUVs(5, wrappedMeshMotionVectors);
                        }
                        if (wrapTo.boundsUpdateOption != UltimateSkinnedMeshRenderer.BoundsUpdateOption.Disable)
                        {
                            wrappedMesh.bounds = wrapTo.SkinnedMeshBounds;
                        }
                        break;
                    // Both job-based process options share this branch. The shell's copy method is
                    // chosen by the source's meshSetDataOption, not by the process option.
                    case Structs.ProcessOption.JobsWithManagedMeshSetData:
                    case Structs.ProcessOption.JobsWithoutManagedMeshSetData:
                        NativeArray<Vector3> skinnedMeshMotionVectorsNA = wrapTo.SkinnedMeshMotionVectorsNA;
                        switch (wrapTo.meshSetDataOption)
                        {
                            // Direct performs the same per-vertex copy as the managed path, but
                            // reads the source's native arrays on the main thread. Motion vectors
                            // go into the persistent native array and are uploaded from it.
                            case MeshUtilities.MeshSetDataOption.Direct:
                                NativeArray<Vector3> skinnedMeshVerticesNA = wrapTo.SkinnedMeshVerticesNA;
                                NativeArray<Vector3> skinnedMeshNormalsNA = wrapTo.SkinnedMeshNormalsNA;
                                NativeArray<Vector4> skinnedMeshTangentsNA = wrapTo.SkinnedMeshTangentsNA;
                                for (int i = 0; i < wrapToIndices.Length; i++)
                                {
                                    wrappedMeshVertices[i] = skinnedMeshVerticesNA[wrapToIndices[i]] + skinnedMeshNormalsNA[wrapToIndices[i]] * normalOffset;
                                    if (MeshHasNormals)
                                    {
                                        wrappedMeshNormals[i] = skinnedMeshNormalsNA[wrapToIndices[i]];
                                    }
                                    if (MeshHasTangents)
                                    {
                                        wrappedMeshTangents[i] = skinnedMeshTangentsNA[wrapToIndices[i]];
                                    }
                                    wrappedMeshMotionVectorsNA[i] = skinnedMeshMotionVectorsNA[wrapToIndices[i]];
                                }
                                wrappedMesh.SetVertices(wrappedMeshVertices, 0, wrappedMesh.vertexCount, MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds);
                                if (wrapTo.SkinNormals && MeshHasNormals) 
                                {
                                    wrappedMesh.SetNormals(wrappedMeshNormals, 0, wrappedMesh.vertexCount, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds);
                                }
                                if (wrapTo.SkinTangents && MeshHasTangents)
                                {
                                    wrappedMesh.SetTangents(wrappedMeshTangents, 0, wrappedMesh.vertexCount, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds);
                                }
                                if (wrapTo.ShouldComputeMotionVectors)
                                {
                                    wrappedMesh.SetUVs(5, wrappedMeshMotionVectorsNA);
                                }
                                break;
                            // Only a source with PositionNormalTangent layout is handled here, and
                            // only when this shell's layout is one of the three with normal and
                            // tangent. Any other combination leaves the clone's vertices unchanged
                            // for this update.
                            case MeshUtilities.MeshSetDataOption.VertexBuffer:
                                switch (wrapTo.VertexBufferFormatChoice)
                                {
                                    case Structs.VertexBufferFormat.PositionNormalTangent:
                                        NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataPositionNormalTangents = wrapTo.VertexDataPositionNormalTangents;
                                        switch (VertexBufferFormatChoice)
                                        {
                                            case Structs.VertexBufferFormat.PositionNormalTangent:
                                                if (useJobs)
                                                {
                                                    CalculateWrapJobPositionNormalTangent calculateWrapJobPositionNormalTangent = new CalculateWrapJobPositionNormalTangent
                                                    {
                                                        wrapToIndicesNA = wrapToIndicesNA,
                                                        wrapToVertexDataPositionNormalTangents = vertexDataPositionNormalTangents,
                                                        skinnedMeshMotionVectorsNA = skinnedMeshMotionVectorsNA,
                                                        vertexDataPositionNormalTangentNA = vertexDataPositionNormalTangentNA,
                                                        wrappedMeshMotionVectorsNA = wrappedMeshMotionVectorsNA,
                                                        normalOffset = normalOffset
                                                    };
                                                    // Scheduled over the shell's array length and
                                                    // completed at once, because SetVertexBufferData
                                                    // below reads the array on the main thread.
                                                    JobHandle handle = calculateWrapJobPositionNormalTangent.Schedule(vertexDataPositionNormalTangentNA.Length, 64);
                                                    handle.Complete();
                                                }
                                                else
                                                {
                                                    for(int i=0;i< wrapToIndices.Length; i++)
                                                    {
                                                        // The source struct has the same type as the
                                                        // shell's, so it is copied whole and only its
                                                        // position is replaced.
                                                        Structs.VertexDataPositionNormalTangent tempVertexData = vertexDataPositionNormalTangents[wrapToIndices[i]];
                                                        tempVertexData.position = vertexDataPositionNormalTangents[wrapToIndices[i]].position + vertexDataPositionNormalTangents[wrapToIndices[i]].normal * normalOffset;
                                                        vertexDataPositionNormalTangentNA[i] = tempVertexData;
                                                        wrappedMeshMotionVectorsNA[i] = skinnedMeshMotionVectorsNA[wrapToIndices[i]];
                                                    }
                                                }
                                                wrappedMesh.SetVertexBufferData(vertexDataPositionNormalTangentNA, 0, 0, vertexDataPositionNormalTangentNA.Length, 0, MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds);
                                                if (wrapTo.ShouldComputeMotionVectors)
                                                {
                                                    wrappedMesh.SetUVs(5, wrappedMeshMotionVectorsNA);
                                                }
                                                break;
                                            case Structs.VertexBufferFormat.PositionNormalTangentUV0:
                                                if (useJobs)
                                                {
                                                    CalculateWrapJobPositionNormalTangentUV0 calculateWrapJobPositionNormalTangentUV0 = new CalculateWrapJobPositionNormalTangentUV0
                                                    {
                                                        wrapToIndicesNA = wrapToIndicesNA,
                                                        wrapToVertexDataPositionNormalTangents = vertexDataPositionNormalTangents,
                                                        skinnedMeshMotionVectorsNA = skinnedMeshMotionVectorsNA,
                                                        vertexDataPositionNormalTangentUV0NA = vertexDataPositionNormalTangentUV0NA,
                                                        wrappedMeshMotionVectorsNA = wrappedMeshMotionVectorsNA,
                                                        normalOffset = normalOffset
                                                    };
                                                    JobHandle handle = calculateWrapJobPositionNormalTangentUV0.Schedule(vertexDataPositionNormalTangentUV0NA.Length, 64);
                                                    handle.Complete();
                                                }
                                                else
                                                {
                                                    for (int i = 0; i < wrapToIndices.Length; i++)
                                                    {
                                                        Structs.VertexDataPositionNormalTangentUV0 tempVertexData = new Structs.VertexDataPositionNormalTangentUV0();
                                                        tempVertexData.position = vertexDataPositionNormalTangents[wrapToIndices[i]].position + vertexDataPositionNormalTangents[wrapToIndices[i]].normal * normalOffset;
                                                        tempVertexData.normal = vertexDataPositionNormalTangents[wrapToIndices[i]].normal;
                                                        tempVertexData.tangent = vertexDataPositionNormalTangents[wrapToIndices[i]].tangent;
                                                        // uv0 is read back from the shell's own array, which
                                                        // keeps the UVs copied from the clone in
                                                        // InitVertexBuffers.
                                                        tempVertexData.uv0 = vertexDataPositionNormalTangentUV0NA[i].uv0;
                                                        vertexDataPositionNormalTangentUV0NA[i] = tempVertexData;
                                                        wrappedMeshMotionVectorsNA[i] = skinnedMeshMotionVectorsNA[wrapToIndices[i]];
                                                    }
                                                }
                                                wrappedMesh.SetVertexBufferData(vertexDataPositionNormalTangentUV0NA, 0, 0, vertexDataPositionNormalTangentUV0NA.Length, 0, MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds);
                                                // In this layout the motion vectors live outside
                                                // stream 0 and are uploaded separately; the upload
                                                // is also gated by useMotionVectors.
                                                if (wrapTo.ShouldComputeMotionVectors && useMotionVectors)
                                                {
                                                    wrappedMesh.SetUVs(5, wrappedMeshMotionVectorsNA);
                                                }
                                                break;
                                            // This layout stores the motion vector in each
                                            // vertex's uv5 field, so the single
                                            // SetVertexBufferData upload carries it and no
                                            // separate SetUVs call is made.
                                            case Structs.VertexBufferFormat.PositionNormalTangentUV0UV5:
                                                if (useJobs)
                                                {
                                                    CalculateWrapJobPositionNormalTangentUV0UV5 calculateWrapJobPositionNormalTangentUV0UV5 = new CalculateWrapJobPositionNormalTangentUV0UV5
                                                    {
                                                        wrapToIndicesNA = wrapToIndicesNA,
                                                        wrapToVertexDataPositionNormalTangents = vertexDataPositionNormalTangents,
                                                        skinnedMeshMotionVectorsNA = skinnedMeshMotionVectorsNA,
                                                        vertexDataPositionNormalTangentUV0UV5NA = vertexDataPositionNormalTangentUV0UV5NA,
                                                        normalOffset = normalOffset
                                                    };
                                                    JobHandle handle = calculateWrapJobPositionNormalTangentUV0UV5.Schedule(vertexDataPositionNormalTangentUV0UV5NA.Length, 64);
                                                    handle.Complete();
                                                }
                                                else
                                                {
                                                    for (int i = 0; i < wrapToIndices.Length; i++)
                                                    {
                                                        Structs.VertexDataPositionNormalTangentUV0UV5 tempVertexData = new Structs.VertexDataPositionNormalTangentUV0UV5();
                                                        tempVertexData.position = vertexDataPositionNormalTangents[wrapToIndices[i]].position + vertexDataPositionNormalTangents[wrapToIndices[i]].normal * normalOffset;
                                                        tempVertexData.normal = vertexDataPositionNormalTangents[wrapToIndices[i]].normal;
                                                        tempVertexData.tangent = vertexDataPositionNormalTangents[wrapToIndices[i]].tangent;
                                                        tempVertexData.uv0 = vertexDataPositionNormalTangentUV0UV5NA[i].uv0;
                                                        tempVertexData.uv5 = skinnedMeshMotionVectorsNA[wrapToIndices[i]];
                                                        vertexDataPositionNormalTangentUV0UV5NA[i] = tempVertexData;
                                                    }
                                                }
                                                wrappedMesh.SetVertexBufferData(vertexDataPositionNormalTangentUV0UV5NA, 0, 0, vertexDataPositionNormalTangentUV0UV5NA.Length, 0, MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds);
                                                break;
                                        }
                                        break;
                                }
                                break;
                        }
                        // Shared by both job options and every meshSetDataOption case; it runs
                        // even when the vertex-buffer branch wrote nothing.
                        if (wrapTo.boundsUpdateOption != UltimateSkinnedMeshRenderer.BoundsUpdateOption.Disable)
                        {
                            wrappedMesh.bounds = wrapTo.SkinnedMeshBounds;
                        }
                        break;
                    // The kernel reads the source's vertex and UV buffers and writes straight into
                    // the clone's vertex buffer, so no vertex data is copied back to the CPU. It
                    // runs only if InitGPU succeeded and the source exposes both buffers. The
                    // buffer and property names bound here must match those declared in WrapGPU.
                    case Structs.ProcessOption.Mesh_AcquireReadOnlyMeshData:
                        if (_didInitGPU)
                        {
                            GraphicsBuffer vertexDataInBuffer = wrapTo.VertexDataBuffer;
                            GraphicsBuffer uvDataInBuffer = wrapTo.UVDataBuffer;
                            if (vertexDataInBuffer != null && uvDataInBuffer != null)
                            {
                                GPUWrapShader.SetBuffer(GPUWrapKernel, "vertexDataOutUV0UV5", vertexDataBuffer);
                                GPUWrapShader.SetBuffer(GPUWrapKernel, "wrapToIndices", wrapToIndicesBuffer);
                                GPUWrapShader.SetBuffer(GPUWrapKernel, "vertexDataIn", vertexDataInBuffer);
                                GPUWrapShader.SetBuffer(GPUWrapKernel, "uvDataIn", uvDataInBuffer);

                                GPUWrapShader.SetFloat("normalOffset", normalOffset);

                                // One thread per shell vertex in groups of 256, so the last group
                                // can contain threads past the vertex count.
                                GPUWrapShader.Dispatch(GPUWrapKernel, numWrapThreadGroups, 1, 1);
                            }
                        }
                        if (wrapTo.boundsUpdateOption != UltimateSkinnedMeshRenderer.BoundsUpdateOption.Disable)
                        {
                            wrappedMesh.bounds = wrapTo.SkinnedMeshBounds;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Enable and disable bracket the subscription and all allocations, so toggling the
        /// component rebuilds the shell from the serialized wrapToIndices.
        /// </summary>
        private void OnEnable()
        {
            Init();
        }
        private void OnDisable()
        {
            Cleanup();
        }

        /// <summary>
        /// Submits each submesh every frame with identity matrices, so the clone's vertex positions
        /// are drawn as they are, without this GameObject's transform. Nothing is drawn while
        /// DoUpdate is false or before Init has produced a clone.
        /// </summary>
        private void LateUpdate()
        {
            if (_doUpdate)
            {
                Material[] materials = Materials;
                if (wrappedMeshVertices != null && wrappedMesh != null && materials != null)
                {
                    for (int subMeshIndex = 0; subMeshIndex < wrappedMesh.subMeshCount; subMeshIndex++)
                    {
                        // Slots are drawn by default: a missing flags array or a submesh past its
                        // end counts as enabled.
                        if (materialsEnabled == null || subMeshIndex >= materialsEnabled.Length || materialsEnabled[subMeshIndex])
                        {
                            if (_drawOption == DrawOptionType.DrawMesh)
                            {
                                Material material = materials[subMeshIndex];
                                if (material != null || _drawNullMaterials)
                                {
                                    // Called with shadow casting off and shadow receiving on, the
                                    // same settings the RenderParams path uses.
                                    Graphics.DrawMesh(wrappedMesh, Matrix4x4.identity, material, gameObject.layer, null, subMeshIndex, null, false, true);
                                }
                            }
                            else
                            {
                                // Submeshes beyond the RenderParams cache are skipped, so a clone
                                // with more submeshes than material slots draws only as many
                                // submeshes as there are slots.
                                if (subMeshIndex < renderParams.Length)
                                {
                                    RenderParams rp = renderParams[subMeshIndex];
                                    // The override is written onto the material itself each frame;
                                    // in edit mode that material is the one in the serialized
                                    // array.
                                    if (materialsRenderQueueOverride[subMeshIndex] != 0)
                                    {
                                        materials[subMeshIndex].renderQueue = materialsRenderQueueOverride[subMeshIndex];
                                    }
                                    Graphics.RenderMesh(ref rp, wrappedMesh, subMeshIndex, Matrix4x4.identity, Matrix4x4.identity);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-vertex Burst job for a PositionNormalTangent shell. It copies the bound source
        /// vertex's position (offset along its normal), normal and tangent, plus the source motion
        /// vector. Each Execute writes only its own index, as IJobParallelFor requires, while the
        /// ReadOnly inputs may be read at any index.
        /// </summary>
        [BurstCompile]
        private struct CalculateWrapJobPositionNormalTangent : IJobParallelFor
        {
            [ReadOnly]
            public NativeArray<Structs.VertexDataPositionNormalTangent> wrapToVertexDataPositionNormalTangents;
            [ReadOnly]
            public NativeArray<Vector3> skinnedMeshMotionVectorsNA;
            [ReadOnly]
            public NativeArray<int> wrapToIndicesNA;

            public NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataPositionNormalTangentNA;
            public NativeArray<Vector3> wrappedMeshMotionVectorsNA;

            public float normalOffset;

            public void Execute(int index)
            {
                // Several shell vertices can share one source index; this is fine because source
                // data is only read.
                int wrappedIndex = wrapToIndicesNA[index];

                Structs.VertexDataPositionNormalTangent tempVertexData = new Structs.VertexDataPositionNormalTangent();
                tempVertexData.position = wrapToVertexDataPositionNormalTangents[wrappedIndex].position + wrapToVertexDataPositionNormalTangents[wrappedIndex].normal * normalOffset;
                tempVertexData.normal = wrapToVertexDataPositionNormalTangents[wrappedIndex].normal;
                tempVertexData.tangent = wrapToVertexDataPositionNormalTangents[wrappedIndex].tangent;

                vertexDataPositionNormalTangentNA[index] = tempVertexData;
                wrappedMeshMotionVectorsNA[index] = skinnedMeshMotionVectorsNA[wrappedIndex];
            }
        }

        /// <summary>
        /// Same as the job above, but for a layout with uv0, which is read from the shell's array
        /// at the same index and written back unchanged.
        /// </summary>
        [BurstCompile]
        private struct CalculateWrapJobPositionNormalTangentUV0 : IJobParallelFor
        {
            [ReadOnly]
            public NativeArray<Structs.VertexDataPositionNormalTangent> wrapToVertexDataPositionNormalTangents;
            [ReadOnly]
            public NativeArray<Vector3> skinnedMeshMotionVectorsNA;
            [ReadOnly]
            public NativeArray<int> wrapToIndicesNA;

            public NativeArray<Structs.VertexDataPositionNormalTangentUV0> vertexDataPositionNormalTangentUV0NA;
            public NativeArray<Vector3> wrappedMeshMotionVectorsNA;

            public float normalOffset;

            public void Execute(int index)
            {
                int wrappedIndex = wrapToIndicesNA[index];

                Structs.VertexDataPositionNormalTangentUV0 tempVertexData = new Structs.VertexDataPositionNormalTangentUV0();
                tempVertexData.position = wrapToVertexDataPositionNormalTangents[wrappedIndex].position + wrapToVertexDataPositionNormalTangents[wrappedIndex].normal * normalOffset;
                tempVertexData.normal = wrapToVertexDataPositionNormalTangents[wrappedIndex].normal;
                tempVertexData.tangent = wrapToVertexDataPositionNormalTangents[wrappedIndex].tangent;
                // Read before the write below, so the shell keeps its own UVs.
                tempVertexData.uv0 = vertexDataPositionNormalTangentUV0NA[index].uv0;

                vertexDataPositionNormalTangentUV0NA[index] = tempVertexData;
                wrappedMeshMotionVectorsNA[index] = skinnedMeshMotionVectorsNA[wrappedIndex];
            }
        }

        /// <summary>
        /// Variant whose vertex struct carries the motion vector in uv5, so it has no separate
        /// motion vector output array.
        /// </summary>
        [BurstCompile]
        private struct CalculateWrapJobPositionNormalTangentUV0UV5 : IJobParallelFor
        {
            [ReadOnly]
            public NativeArray<Structs.VertexDataPositionNormalTangent> wrapToVertexDataPositionNormalTangents;
            [ReadOnly]
            public NativeArray<Vector3> skinnedMeshMotionVectorsNA;
            [ReadOnly]
            public NativeArray<int> wrapToIndicesNA;

            public NativeArray<Structs.VertexDataPositionNormalTangentUV0UV5> vertexDataPositionNormalTangentUV0UV5NA;

            public float normalOffset;

            public void Execute(int index)
            {
                int wrappedIndex = wrapToIndicesNA[index];

                Structs.VertexDataPositionNormalTangentUV0UV5 tempVertexData = new Structs.VertexDataPositionNormalTangentUV0UV5();
                tempVertexData.position = wrapToVertexDataPositionNormalTangents[wrappedIndex].position + wrapToVertexDataPositionNormalTangents[wrappedIndex].normal * normalOffset;
                tempVertexData.normal = wrapToVertexDataPositionNormalTangents[wrappedIndex].normal;
                tempVertexData.tangent = wrapToVertexDataPositionNormalTangents[wrappedIndex].tangent;
                tempVertexData.uv0 = vertexDataPositionNormalTangentUV0UV5NA[index].uv0;
                tempVertexData.uv5 = skinnedMeshMotionVectorsNA[wrappedIndex];

                vertexDataPositionNormalTangentUV0UV5NA[index] = tempVertexData;
            }
        }
    }
}
