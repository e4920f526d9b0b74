/*
 * Skins each vertex by blending the dual quaternions of its bones, scaling the rest position by
 * uniformScale before the blend moves it. All three variants walk vertices in order with one
 * running weightIndex, which BlendBones advances through the flat weight list. A vertex with no
 * bones keeps its scaled rest position and its rest normal and tangent. The output arrays must
 * hold at least startingPositions.Length elements.
 */
using Unity.Collections;
using UnityEngine;

namespace UltimateSkin
{
    /// <summary>
    /// Dual-quaternion skinning of managed arrays on the calling thread, with the bounds of the
    /// skinned positions. Weights follow the flat layout: vertex i owns the next bonesPerVertex[i]
    /// entries of boneWeights. The maths is the same as the dual-quaternion jobs'.
    /// </summary>
    public static class DualQuaternionSkinning
    {
        public static void DualQuaternionSkinningPositionNormalTangent(Vector3[] outPositions, Vector3[] outNormals, Vector4[] outTangents, out Bounds bounds,
            Vector3[] startingPositions, Vector3[] startingNormals, Vector4[] startingTangents, NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights,
            DualQuaternion[] boneChangeDQs, float uniformScale)
        {
            // Weights are consumed in vertex order, so this cursor must start at 0 and no vertex
            // may be skipped, or later vertices would read another vertex's weights.
            int weightIndex = 0;
            for (int i = 0; i < startingPositions.Length; i++)
            {
                if (BlendBones(bonesPerVertex[i], ref weightIndex, boneWeights, boneChangeDQs, out DualQuaternion blendDQ))
                {
                    // Uniform scale is applied in rest space, about the mesh origin, before
                    // rotation and translation. Normals need no scaling because a uniform scale
                    // does not change their direction.
                    outPositions[i] = blendDQ.Transform(startingPositions[i] * uniformScale);
                    outNormals[i] = blendDQ.Rotate(startingNormals[i]);
                    // Rotate takes a Vector3, so the tangent's w is dropped on the way in and
                    // comes back as 0.
                    Vector4 tangent = blendDQ.Rotate(startingTangents[i]);
                    // w is the handedness, kept from the rest tangent
                    tangent.w = startingTangents[i].w;
                    outTangents[i] = tangent;
                }
                else
                {
                    // Scaled like skinned vertices, so an unweighted vertex stays in the same
                    // space as its neighbours.
                    outPositions[i] = startingPositions[i] * uniformScale;
                    outNormals[i] = startingNormals[i];
                    outTangents[i] = startingTangents[i];
                }
            }
            // BoundsOf reads the first point, so the mesh needs at least one vertex.
            bounds = SkinningUtilities.BoundsOf(outPositions);
        }

        public static void DualQuaternionSkinningPositionNormal(Vector3[] outPositions, Vector3[] outNormals, out Bounds bounds,
            Vector3[] startingPositions, Vector3[] startingNormals, NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights,
            DualQuaternion[] boneChangeDQs, float uniformScale)
        {
            int weightIndex = 0;
            for (int i = 0; i < startingPositions.Length; i++)
            {
                if (BlendBones(bonesPerVertex[i], ref weightIndex, boneWeights, boneChangeDQs, out DualQuaternion blendDQ))
                {
                    outPositions[i] = blendDQ.Transform(startingPositions[i] * uniformScale);
                    outNormals[i] = blendDQ.Rotate(startingNormals[i]);
                }
                else
                {
                    outPositions[i] = startingPositions[i] * uniformScale;
                    outNormals[i] = startingNormals[i];
                }
            }
            bounds = SkinningUtilities.BoundsOf(outPositions);
        }

        public static void DualQuaternionSkinningPosition(Vector3[] outPositions, out Bounds bounds,
            Vector3[] startingPositions, NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights,
            DualQuaternion[] boneChangeDQs, float uniformScale)
        {
            int weightIndex = 0;
            for (int i = 0; i < startingPositions.Length; i++)
            {
                outPositions[i] = BlendBones(bonesPerVertex[i], ref weightIndex, boneWeights, boneChangeDQs, out DualQuaternion blendDQ)
                    ? blendDQ.Transform(startingPositions[i] * uniformScale)
                    : startingPositions[i] * uniformScale;
            }
            bounds = SkinningUtilities.BoundsOf(outPositions);
        }

        /// <summary>
        /// Weighted sum of the vertex's bone dual quaternions, normalized; a bone whose rotation
        /// opposes the first one's is added with a negated weight. Advances weightIndex past the
        /// vertex's entries. False (and no blend) for a vertex without bones.
        /// </summary>
        private static bool BlendBones(int boneCount, ref int weightIndex, NativeArray<BoneWeight1> boneWeights, DualQuaternion[] boneChangeDQs, out DualQuaternion blendDQ)
        {
            blendDQ = default;
            if (boneCount == 0)
            {
                return false;
            }

            BoneWeight1 boneWeight = boneWeights[weightIndex];
            // q and -q give the same rotation, so each bone is flipped into the first bone's
            // hemisphere before summing. With a pivot of (0,0,0,1) and another bone at (0,0,0,-1),
            // both weighted 0.5, the dot is -1 and the sum is (0,0,0,1). Without the flip it would
            // be zero and Normalize would divide by zero.
            Vector4 pivotQuat = boneChangeDQs[boneWeight.boneIndex].qrot;
            blendDQ = boneChangeDQs[boneWeight.boneIndex] * boneWeight.weight;
            for (int j = 1; j < boneCount; j++)
            {
                boneWeight = boneWeights[weightIndex + j];
                DualQuaternion currentDQ = boneChangeDQs[boneWeight.boneIndex];
                float weight = Vector4.Dot(pivotQuat, currentDQ.qrot) < 0f ? -boneWeight.weight : boneWeight.weight;
                blendDQ += currentDQ * weight;
            }
            // The weights need not sum to 1, because dividing by the rotation length rescales the
            // blend anyway.
            blendDQ.Normalize();
            // A vertex without bones returns before this line, which is correct because it owns no
            // weight entries.
            weightIndex += boneCount;
            return true;
        }
    }
}
