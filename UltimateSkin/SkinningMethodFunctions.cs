/*
 * Deforms mesh vertices on worker threads: each struct is a Burst-compiled parallel-for job whose
 * Execute runs once per vertex index and writes only that vertex's slot in its output. The caller
 * fills the shared inputs first: starting positions, and where used normals and tangents, plus a
 * flat boneWeights array and per-bone change transforms. Each vertex reads its weights as a run in
 * boneWeights that starts at boneWeightIndices[index] and holds bonesPerVertex[index] entries. The
 * linear-blend jobs sum each bone's matrix applied to the vertex, weighted, while the
 * dual-quaternion job blends the bones' dual quaternions first and transforms each vertex once.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;

namespace UltimateSkin
{
    [BurstCompile]
    public struct LinearBlendSkinningPositionParallelJob : IJobParallelFor
    {
        /// <summary>
        /// Written only at the vertex index being executed. This array and every per-vertex input
        /// must hold at least as many entries as the job's iteration count.
        /// </summary>
        public NativeArray<Vector3> outPositions;
        /// <summary>
        /// Bone count for each vertex; being a byte, it caps one vertex at 255 influences.
        /// </summary>
        [ReadOnly]
        public NativeArray<byte> bonesPerVertex;
        [ReadOnly]
        public NativeArray<BoneWeight1> boneWeights;
        /// <summary>
        /// Start offset of each vertex's run in boneWeights. Example: offsets [0,2,3] with counts
        /// [2,1,4] mean vertex 1 reads only boneWeights[2].
        /// </summary>
        [ReadOnly]
        public NativeArray<int> boneWeightIndices;
        [ReadOnly]
        public NativeArray<Vector3> startingPositions;
        /// <summary>
        /// Indexed by BoneWeight1.boneIndex, so it needs an entry for every bone index the weights
        /// name.
        /// </summary>
        [ReadOnly]
        public NativeArray<Matrix4x4> boneChangeMatrices;

        /// <summary>
        /// Each call writes only outPositions[index], which is what lets the output array stay
        /// writable while the job runs in parallel.
        /// </summary>
        public void Execute(int index)
        {
            Vector3 outPosition = Vector3.zero;
            Vector3 startingPosition = startingPositions[index];
            // MultiplyPoint3x4 applies the bone's rotation, scale and translation to the point,
            // and the result is scaled by that bone's weight. With weights 0.75 and 0.25 and bones
            // moving the point to (4,0,0) and (0,0,0), the sum is (3,0,0).
            for (int i = 0; i < bonesPerVertex[index]; i++)
            {
                BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index] + i];
                outPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
            }
            
            outPositions[index] = outPosition;
        }
    }

    [BurstCompile]
    public struct LinearBlendSkinningPositionNormalParallelJob : IJobParallelFor
    {
        public NativeArray<Vector3> outPositions;
        public NativeArray<Vector3> outNormals;
        [ReadOnly]
        public NativeArray<byte> bonesPerVertex;
        [ReadOnly]
        public NativeArray<BoneWeight1> boneWeights;
        [ReadOnly]
        public NativeArray<int> boneWeightIndices;
        [ReadOnly]
        public NativeArray<Vector3> startingPositions;
        [ReadOnly]
        public NativeArray<Vector3> startingNormals;
        [ReadOnly]
        public NativeArray<Matrix4x4> boneChangeMatrices;

        public void Execute(int index)
        {
            Vector3 outPosition = Vector3.zero;
            Vector3 outNormal = Vector3.zero;
            
            Vector3 startingPosition = startingPositions[index];
            Vector3 startingNormal = startingNormals[index];
            
            for (int i = 0; i < bonesPerVertex[index]; i++)
            {
                BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index] + i];
                outPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
                // Normals go through MultiplyVector, which leaves out the translation, because a
                // direction must not shift with a bone's offset.
                outNormal += boneChangeMatrices[boneWeight.boneIndex].MultiplyVector(startingNormal) * boneWeight.weight;
            }
            // A weighted sum of unit directions is usually shorter than unit length, so it is
            // rescaled; Unity's Normalize gives zero for a near-zero vector.
            outNormal.Normalize();

            outPositions[index] = outPosition;
            outNormals[index] = outNormal;
        }
    }

    [BurstCompile]
    public struct LinearBlendSkinningPositionNormalTangentParallelJob : IJobParallelFor
    {
        public NativeArray<Vector3> outPositions;
        public NativeArray<Vector3> outNormals;
        public NativeArray<Vector4> outTangents;
        [ReadOnly]
        public NativeArray<byte> bonesPerVertex;
        [ReadOnly]
        public NativeArray<BoneWeight1> boneWeights;
        [ReadOnly]
        public NativeArray<int> boneWeightIndices;
        [ReadOnly]
        public NativeArray<Vector3> startingPositions;
        [ReadOnly]
        public NativeArray<Vector3> startingNormals;
        [ReadOnly]
        public NativeArray<Vector4> startingTangents;
        [ReadOnly]
        public NativeArray<Matrix4x4> boneChangeMatrices;

        public void Execute(int index)
        {
            Vector3 outPosition = Vector3.zero;
            Vector3 outNormal = Vector3.zero;
            Vector3 outTangent = Vector3.zero;

            Vector3 startingPosition = startingPositions[index];
            Vector3 startingNormal = startingNormals[index];
            // Assigning the Vector4 to a Vector3 drops w, so only the direction part is blended.
            Vector3 startingTangent = startingTangents[index];

            for (int i = 0; i < bonesPerVertex[index]; i++)
            {
                BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index] + i];
                outPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
                outNormal += boneChangeMatrices[boneWeight.boneIndex].MultiplyVector(startingNormal) * boneWeight.weight;
                outTangent += boneChangeMatrices[boneWeight.boneIndex].MultiplyVector(startingTangent) * boneWeight.weight;
            }
            outNormal.Normalize();
            outTangent.Normalize();

            // The Vector3-to-Vector4 conversion sets w to 0, so the starting tangent's w, which is
            // not a direction component, is copied back in.
            Vector4 outTangent4 = outTangent;
            outTangent4.w = startingTangents[index].w;

            outPositions[index] = outPosition;
            outNormals[index] = outNormal;
            outTangents[index] = outTangent4;
        }
    }

    [BurstCompile]
    public struct LinearBlendSkinningVertexDataPositionParallelJob : IJobParallelFor
    {
        /// <summary>
        /// Results are packed into one struct per vertex instead of separate position, normal and
        /// tangent arrays.
        /// </summary>
        public NativeArray<Structs.VertexDataPosition> outData;
        [ReadOnly]
        public NativeArray<byte> bonesPerVertex;
        [ReadOnly]
        public NativeArray<BoneWeight1> boneWeights;
        [ReadOnly]
        public NativeArray<int> boneWeightIndices;
        [ReadOnly]
        public NativeArray<Vector3> startingPositions;
        [ReadOnly]
        public NativeArray<Matrix4x4> boneChangeMatrices;

        public void Execute(int index)
        {
            Structs.VertexDataPosition outVertexData;
            Vector3 outPosition = Vector3.zero;

            Vector3 startingPosition = startingPositions[index];
            
            for (int i = 0; i < bonesPerVertex[index]; i++)
            {
                BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index] + i];
                outPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
            }

            outVertexData.position = outPosition;
            outData[index] = outVertexData;
        }
    }

    [BurstCompile]
    public struct LinearBlendSkinningVertexDataPositionNormalParallelJob : IJobParallelFor
    {
        public NativeArray<Structs.VertexDataPositionNormal> outData;
        [ReadOnly]
        public NativeArray<byte> bonesPerVertex;
        [ReadOnly]
        public NativeArray<BoneWeight1> boneWeights;
        [ReadOnly]
        public NativeArray<int> boneWeightIndices;
        [ReadOnly]
        public NativeArray<Vector3> startingPositions;
        [ReadOnly]
        public NativeArray<Vector3> startingNormals;
        [ReadOnly]
        public NativeArray<Matrix4x4> boneChangeMatrices;
        /// <summary>
        /// When false, normals are copied from startingNormals unchanged and only positions are
        /// skinned.
        /// </summary>
        [ReadOnly]
        public bool skinNormals;

        public void Execute(int index)
        {
            Structs.VertexDataPositionNormal outVertexData;
            Vector3 outPosition = Vector3.zero;
            Vector3 normal = Vector3.zero;

            Vector3 startingPosition = startingPositions[index];
            Vector3 startingNormal = startingNormals[index];

            // The flag is tested once per vertex outside the bone loop, so each branch carries its
            // own copy of the loop.
            if (skinNormals)
            {
                for (int i = 0; i < bonesPerVertex[index]; i++)
                {
                    BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index] + i];
                    outPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
                    normal += boneChangeMatrices[boneWeight.boneIndex].MultiplyVector(startingNormal) * boneWeight.weight;
                }
                normal.Normalize();
                outVertexData.normal = normal;
            }
            else
            {
                for (int i = 0; i < bonesPerVertex[index]; i++)
                {
                    BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index] + i];
                    outPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
                }
                outVertexData.normal = startingNormal;
            }

            outVertexData.position = outPosition;
            outData[index] = outVertexData;
        }
    }

    [BurstCompile]
    public struct LinearBlendSkinningVertexDataPositionNormalTangentParallelJob : IJobParallelFor
    {
        public NativeArray<Structs.VertexDataPositionNormalTangent> outData;
        [ReadOnly]
        public NativeArray<byte> bonesPerVertex;
        [ReadOnly]
        public NativeArray<BoneWeight1> boneWeights;
        [ReadOnly]
        public NativeArray<int> boneWeightIndices;
        [ReadOnly]
        public NativeArray<Vector3> startingPositions;
        [ReadOnly]
        public NativeArray<Vector3> startingNormals;
        [ReadOnly]
        public NativeArray<Vector4> startingTangents;
        [ReadOnly]
        public NativeArray<Matrix4x4> boneChangeMatrices;
        [ReadOnly]
        public bool skinNormals;
        [ReadOnly]
        public bool skinTangents;

        public void Execute(int index)
        {
            Structs.VertexDataPositionNormalTangent outVertexData = new Structs.VertexDataPositionNormalTangent();
            Vector3 outPosition = Vector3.zero;
            Vector3 normal = Vector3.zero;
            Vector3 tangent = Vector3.zero;

            Vector3 startingPosition = startingPositions[index];
            Vector3 startingNormal = startingNormals[index];
            Vector3 startingTangent = startingTangents[index];

            // skinTangents is only looked at when skinNormals is true. With skinNormals false,
            // both normal and tangent are copied through even if skinTangents is set.
            if (skinNormals)
            {
                if (skinTangents)
                {
                    for (int i = 0; i < bonesPerVertex[index]; i++)
                    {
                        BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index] + i];
                        outPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
                        normal += boneChangeMatrices[boneWeight.boneIndex].MultiplyVector(startingNormal) * boneWeight.weight;
                        tangent += boneChangeMatrices[boneWeight.boneIndex].MultiplyVector(startingTangent) * boneWeight.weight;
                    }
                    normal.Normalize();
                    outVertexData.normal = normal;
                    tangent.Normalize();
                    outVertexData.tangent = tangent;
                    // Storing the Vector3 tangent left w at 0, so the starting tangent's w is
                    // restored here.
                    outVertexData.tangent.w = startingTangents[index].w;
                }
                else
                {
                    for (int i = 0; i < bonesPerVertex[index]; i++)
                    {
                        BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index] + i];
                        outPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
                        normal += boneChangeMatrices[boneWeight.boneIndex].MultiplyVector(startingNormal) * boneWeight.weight;
                    }
                    normal.Normalize();
                    outVertexData.normal = normal;
                    // Copies the whole Vector4, w included.
                    outVertexData.tangent = startingTangents[index];
                }
            }
            else
            {
                for (int i = 0; i < bonesPerVertex[index]; i++)
                {
                    BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index] + i];
                    outPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
                }
                outVertexData.normal = startingNormal;
                outVertexData.tangent = startingTangents[index];
            }

            outVertexData.position = outPosition;
            outData[index] = outVertexData;
        }
    }

    [BurstCompile]
    public struct DualQuaternionSkinningVertexDataPositionNormalTangentParallelJob : IJobParallelFor
    {
        /// <summary>
        /// Unlike the linear jobs, this blends the bone transforms themselves rather than the
        /// transformed points, then applies the single blended transform to the vertex.
        /// </summary>
        public NativeArray<Structs.VertexDataPositionNormalTangent> outData;

        [ReadOnly]
        public NativeArray<byte> bonesPerVertex;
        [ReadOnly]
        public NativeArray<BoneWeight1> boneWeights;
        [ReadOnly]
        public NativeArray<int> boneWeightIndices;
        [ReadOnly]
        public NativeArray<Vector3> startingPositions;
        [ReadOnly]
        public NativeArray<Vector3> startingNormals;
        [ReadOnly]
        public NativeArray<Vector4> startingTangents;
        /// <summary>
        /// One dual quaternion per bone, indexed by BoneWeight1.boneIndex.
        /// </summary>
        [ReadOnly]
        public NativeArray<DualQuaternion> boneChangeDQs;
        /// <summary>
        /// Multiplies the starting position before the blended transform is applied; normals and
        /// tangents are not scaled.
        /// </summary>
        [ReadOnly]
        public float uniformScale;
        /// <summary>
        /// Here the two flags are independent, unlike the linear job, so tangents can be skinned
        /// while normals are copied.
        /// </summary>
        [ReadOnly]
        public bool skinNormals;
        [ReadOnly]
        public bool skinTangents;

        public void Execute(int index)
        {
            // A vertex with no influences skips blending and takes the else branch, which returns
            // the scaled starting data.
            if (bonesPerVertex[index] > 0)
            {
                Structs.VertexDataPositionNormalTangent vertexData;

                BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index]];

                // The first influence seeds the sum, and its rotation part becomes the sign
                // reference for every later bone.
                DualQuaternion blendDQ = boneChangeDQs[boneWeight.boneIndex] * boneWeight.weight;
                DualQuaternion dq0 = boneChangeDQs[boneWeight.boneIndex];

                Vector4 firstQrot = dq0.qrot;

                // Starts at 1 because the first influence is already in blendDQ.
                for (int i = 1; i < bonesPerVertex[index]; i++)
                {
                    boneWeight = boneWeights[boneWeightIndices[index] + i];

                    float weight = boneWeight.weight;
                    DualQuaternion dq1 = boneChangeDQs[boneWeight.boneIndex];

                    // A rotation quaternion and its negation describe the same rotation, but
                    // adding opposite-sign copies cancels them out. Flipping the weight of any
                    // bone whose rotation points away from the first keeps every term in one
                    // hemisphere. Example: first qrot (0,0,0,1) and another (0,0,0,-1) give a dot
                    // of -1, so weight 0.3 becomes -0.3 and adds +0.3 of the first rotation.
                    if (Vector4.Dot(firstQrot, dq1.qrot) < 0f)
                    {
                        weight = weight * -1f;
                    }
                    blendDQ += dq1 * weight;
                }

                // The weighted sum is generally not unit length, and Transform and Rotate are only
                // used on the normalized result.
                blendDQ.Normalize();

                // Transform is used for the point and Rotate for directions, matching how the
                // linear jobs use MultiplyPoint3x4 and MultiplyVector.
                vertexData.position = blendDQ.Transform(startingPositions[index] * uniformScale);
                if (skinNormals)
                {
                    vertexData.normal = blendDQ.Rotate(startingNormals[index]);
                }
                else
                {
                    vertexData.normal = startingNormals[index];
                }
                if (skinTangents)
                {
                    vertexData.tangent = blendDQ.Rotate(startingTangents[index]);
                    // The tangent's w is copied from the source rather than taken from the
                    // rotation.
                    vertexData.tangent.w = startingTangents[index].w;
                }
                else
                {
                    vertexData.tangent = startingTangents[index];
                }

                outData[index] = vertexData;
            }
            else
            {
                Structs.VertexDataPositionNormalTangent outVertexData;
                // uniformScale is applied here too, so vertices without bones are scaled like
                // skinned ones; a scale of 2 turns (1,0,0) into (2,0,0).
                outVertexData.position = startingPositions[index] * uniformScale;
                outVertexData.normal = startingNormals[index];
                outVertexData.tangent = startingTangents[index];
                outData[index] = outVertexData;
            }
        }
    }
}
