/*
 * Skins a mesh on the CPU in three variants: positions only, positions with normals, or positions
 * with normals and tangents. Each vertex's output is the weight-scaled sum of its rest value
 * passed through the change matrix of each bone it lists. One running index walks the flat weight
 * array, so the weight runs must be stored in vertex order. The bounds come from the finished
 * positions, so the output arrays need at least startingPositions.Length elements and at least one
 * vertex.
 */
using Unity.Collections;
using UnityEngine;

namespace UltimateSkin
{
    /// <summary>
    /// Linear blend skinning of managed arrays on the calling thread, with the bounds of the
    /// skinned positions. Weights follow the flat layout: vertex i owns the next bonesPerVertex[i]
    /// entries of boneWeights. As in the linear blend jobs, a vertex without bones ends at zero.
    /// </summary>
    public static class LinearBlendSkinning
    {
        public static void LinearBlendSkinningPositionNormalTangent(Vector3[] outPositions, Vector3[] outNormals, Vector4[] outTangents, out Bounds bounds,
            Vector3[] startingPositions, Vector3[] startingNormals, Vector4[] startingTangents, NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights,
            Matrix4x4[] boneChangeMatrices)
        {
            // Start of vertex i's run in boneWeights; for example, bonesPerVertex {2, 1, 3} gives
            // starts 0, 2 and 3.
            int weightIndex = 0;
            for (int i = 0; i < startingPositions.Length; i++)
            {
                Vector3 finalPosition = Vector3.zero;
                Vector3 finalNormal = Vector3.zero;
                Vector3 finalTangent = Vector3.zero;
                for (int j = 0; j < bonesPerVertex[i]; j++)
                {
                    BoneWeight1 boneWeight = boneWeights[weightIndex + j];
                    Matrix4x4 m = boneChangeMatrices[boneWeight.boneIndex];
                    // MultiplyPoint3x4 applies the translation, while MultiplyVector skips it for
                    // directions. Weights are not renormalized here: identity matrices with
                    // weights summing to 0.5 land the point at half its rest position.
                    finalPosition += m.MultiplyPoint3x4(startingPositions[i]) * boneWeight.weight;
                    finalNormal += m.MultiplyVector(startingNormals[i]) * boneWeight.weight;
                    finalTangent += m.MultiplyVector(startingTangents[i]) * boneWeight.weight;
                }
                weightIndex += bonesPerVertex[i];
                // A zero sum stays zero when normalized. The Vector3-to-Vector4 conversion sets w
                // to 0, which the next line replaces.
                Vector4 tangent = finalTangent.normalized;
                // w is the handedness, kept from the rest tangent
                tangent.w = startingTangents[i].w;
                outPositions[i] = finalPosition;
                outNormals[i] = finalNormal.normalized;
                outTangents[i] = tangent;
            }
            // BoundsOf starts from outPositions[0], so an empty output array throws.
            bounds = SkinningUtilities.BoundsOf(outPositions);
        }

        public static void LinearBlendSkinningPositionNormal(Vector3[] outPositions, Vector3[] outNormals, out Bounds bounds,
            Vector3[] startingPositions, Vector3[] startingNormals, NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights,
            Matrix4x4[] boneChangeMatrices)
        {
            // Same walk as the tangent variant, without tangents.
            int weightIndex = 0;
            for (int i = 0; i < startingPositions.Length; i++)
            {
                Vector3 finalPosition = Vector3.zero;
                Vector3 finalNormal = Vector3.zero;
                for (int j = 0; j < bonesPerVertex[i]; j++)
                {
                    BoneWeight1 boneWeight = boneWeights[weightIndex + j];
                    Matrix4x4 m = boneChangeMatrices[boneWeight.boneIndex];
                    finalPosition += m.MultiplyPoint3x4(startingPositions[i]) * boneWeight.weight;
                    finalNormal += m.MultiplyVector(startingNormals[i]) * boneWeight.weight;
                }
                weightIndex += bonesPerVertex[i];
                outPositions[i] = finalPosition;
                outNormals[i] = finalNormal.normalized;
            }
            // The bounds span every element of outPositions.
            bounds = SkinningUtilities.BoundsOf(outPositions);
        }

        public static void LinearBlendSkinningPosition(Vector3[] outPositions, out Bounds bounds,
            Vector3[] startingPositions, NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights,
            Matrix4x4[] boneChangeMatrices)
        {
            int weightIndex = 0;
            for (int i = 0; i < startingPositions.Length; i++)
            {
                Vector3 finalPosition = Vector3.zero;
                // Same per-vertex walk as the other variants, but only the point is transformed.
                for (int j = 0; j < bonesPerVertex[i]; j++)
                {
                    BoneWeight1 boneWeight = boneWeights[weightIndex + j];
                    finalPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPositions[i]) * boneWeight.weight;
                }
                weightIndex += bonesPerVertex[i];
                outPositions[i] = finalPosition;
            }
            // The bounds are built after all positions are written.
            bounds = SkinningUtilities.BoundsOf(outPositions);
        }
    }
}
