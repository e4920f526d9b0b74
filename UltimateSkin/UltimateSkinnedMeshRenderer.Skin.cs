/*
 * Builds and tears down a per-instance copy of the shared mesh for skinning. InitSkin clones the
 * mesh and may push its vertices out along the normals, convert quads to triangles and fix its
 * bounds. It then reads bone weights into persistent native arrays and captures the starting
 * positions, normals and tangents, plus working arrays that later skinning writes into.
 * InitLocalArrays makes a second cloned set of the working arrays. CleanupSkin destroys the copy,
 * disposes the native arrays and releases the recalculation objects; changing the inflation
 * settings calls Init(true).
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
    public partial class UltimateSkinnedMeshRenderer : MonoBehaviour
    {
        /// <summary>
        /// Requires play mode, the RenderMesh draw option and the flag; InitSkin checks it to
        /// decide whether to write UV channel 5.
        /// </summary>
        public bool ShouldComputeMotionVectors => Application.isPlaying && _drawOption == DrawOptionType.RenderMesh && _computeMotionVectors;

        public bool MeshHasNormals { get; protected set; } = false;
        public bool MeshHasTangents { get; protected set; } = false;


        /// <summary>
        /// Each of these returns the live array itself, so callers see later writes into it.
        /// </summary>
        public Vector3[] SkinnedMeshVertices => skinnedMeshVertices;
        public Vector3[] SkinnedMeshNormals => skinnedMeshNormals;
        public Vector4[] SkinnedMeshTangents => skinnedMeshTangents;
        public Vector3[] SkinnedMeshMotionVectors => skinnedMeshMotionVectors;

        public Bounds SkinnedMeshBounds => skinnedMeshBounds;

        public bool InflateMesh
        {
            get => _inflateMesh;
            set
            {
                if (_inflateMesh != value)
                {
                    _inflateMesh = value;
                    // Inflation is baked into the mesh copy during InitSkin, so any change needs a
                    // rebuild.
                    Init(true);
                }
            }
        }

        public float InflateMeshDistance
        {
            get => _inflateMeshDistance;
            set
            {
                if (_inflateMeshDistance != value)
                {
                    _inflateMeshDistance = value;
                    // The distance has no effect while inflation is off, so the rebuild is skipped
                    // then.
                    if (_inflateMesh)
                    {
                        Init(true);
                    }
                }
            }
        }

        protected void InitSkin()
        {
            if (sharedMesh != null)
            {
                // Existing per-submesh flags survive a reinit when the count still matches;
                // otherwise all are reset to true, e.g. three submeshes with a stored length of
                // two gives three true entries.
                if (materialsEnabled == null || materialsEnabled.Length != sharedMesh.subMeshCount)
                {
                    materialsEnabled = new bool[sharedMesh.subMeshCount];
                    for (int i = 0; i < sharedMesh.subMeshCount; i++)
                    {
                        materialsEnabled[i] = true;
                    }
                }
                if (materialsShadowCast == null || materialsShadowCast.Length != sharedMesh.subMeshCount)
                {
                    materialsShadowCast = new bool[sharedMesh.subMeshCount];
                    for (int i = 0; i < sharedMesh.subMeshCount; i++)
                    {
                        materialsShadowCast[i] = true;
                    }
                }

                // Edits go to this copy, leaving sharedMesh untouched.
                skinnedMesh = Instantiate(sharedMesh);

                if (_inflateMesh)
                {
                    // Inflate the mesh
                    Vector3[] vertices = skinnedMesh.vertices;
                    Vector3[] normals = skinnedMesh.normals;
                    // Bounded by both arrays, so a mesh without normals is left unchanged; with
                    // distance 0.01 and normal (0,1,0) a vertex moves up 0.01.
                    for (int i = 0; i < vertices.Length && i < normals.Length; i++)
                    {
                        vertices[i] += normals[i] * _inflateMeshDistance;
                    }
                    skinnedMesh.vertices = vertices;
                }

                if (convertQuadMeshToTriangleMesh && MeshUtilities.IsQuadMesh(skinnedMesh))
                {
                    MeshUtilities.ConvertQuadMeshToTriangleMesh(skinnedMesh);
                }

                if (boundsUpdateOption == BoundsUpdateOption.BoundsFixed)
                {
                    // A 100-unit box centred on the origin, reaching 50 units each way.
                    skinnedMeshBounds = new Bounds(Vector3.zero, new Vector3(100f, 100f, 100f));
                    skinnedMesh.bounds = skinnedMeshBounds;
                }

                SyncUseMeshRenderer();
                SyncCreateMeshRendererForBounds();
                SyncRenderParams();

                boneWeightsLegacy = skinnedMesh.boneWeights;
                // Persistent allocations must be freed in CleanupSkin.
                boneWeights = new NativeArray<BoneWeight1>(skinnedMesh.GetAllBoneWeights(), Allocator.Persistent);
                bonesPerVertex = new NativeArray<byte>(skinnedMesh.GetBonesPerVertex(), Allocator.Persistent);

                // Read after inflation and quad conversion, so the rest pose includes both.
                startingPositions = skinnedMesh.vertices;
                startingNormals = skinnedMesh.normals;
                // An empty array means the mesh has no such channel.
                MeshHasNormals = startingNormals.Length > 0;
                startingTangents = skinnedMesh.tangents;
                MeshHasTangents = startingTangents.Length > 0;

                skinnedMeshVertices = skinnedMesh.vertices;
                skinnedMeshNormals = skinnedMesh.normals;
                skinnedMeshTangents = skinnedMesh.tangents;

                // A separate clone so previous-frame positions are not overwritten with the
                // current ones; motion vectors start at zero.
                skinnedMeshVerticesLast = (Vector3[])skinnedMeshVertices.Clone();
                skinnedMeshMotionVectors = new Vector3[skinnedMeshVertices.Length];
                if (ShouldComputeMotionVectors)
                {
                    skinnedMesh.SetUVs(5, skinnedMeshMotionVectors);
                }

                SyncNormalsTangentsOption();
            }
        }

        protected void InitLocalArrays()
        {
            // Reallocates only when missing or when the vertex count changed; assumes InitSkin has
            // already filled the normal, tangent and motion vector arrays.
            if (skinnedMeshVertices != null && (skinnedMeshVerticesLocal == null || skinnedMeshVerticesLocal.Length != skinnedMeshVertices.Length))
            {
                skinnedMeshVerticesLocal = (Vector3[])skinnedMeshVertices.Clone();
                skinnedMeshNormalsLocal = (Vector3[])skinnedMeshNormals.Clone();
                skinnedMeshTangentsLocal = (Vector4[])skinnedMeshTangents.Clone();

                skinnedMeshMotionVectorsLocal = (Vector3[])skinnedMeshMotionVectors.Clone();
            }
        }

        protected void CleanupSkin()
        {
            if (skinnedMesh != null)
            {
                // Destroy is deferred and meant for play mode; edit mode needs DestroyImmediate.
                if (Application.isPlaying)
                {
                    Destroy(skinnedMesh);
                }
                else
                {
                    DestroyImmediate(skinnedMesh);
                }
                skinnedMesh = null;

                // Disposed inside this check because the native arrays are created in the same
                // InitSkin branch as the mesh copy.
                boneWeights.Dispose();
                bonesPerVertex.Dispose();
            }
            if (recalculateNormals != null)
            {
                recalculateNormals.Release();
                // Nulling after release stops a second cleanup from releasing again.
                recalculateNormals = null;
            }
            if (recalculateTangents != null)
            {
                recalculateTangents.Release();
                recalculateTangents = null;
            }
        }
    }
}
