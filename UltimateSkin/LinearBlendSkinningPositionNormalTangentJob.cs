/*
 * Skins positions, normals and tangents on one thread by linear blending. Points go through each
 * bone matrix with translation and directions go through without it. Each result is summed by
 * weight. Normal and tangent are then renormalized, and the tangent's w is taken back from the
 * rest tangent.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
	[BurstCompile]
	public struct LinearBlendSkinningPositionNormalTangentJob : IJob
	{
		public NativeArray<Vector3> outPositions;
		public NativeArray<Vector3> outNormals;
		public NativeArray<Vector4> outTangents;
		[ReadOnly] public NativeArray<byte> bonesPerVertex;
		[ReadOnly] public NativeArray<BoneWeight1> boneWeights;
		[ReadOnly] public NativeArray<int> boneWeightIndices;
		[ReadOnly] public NativeArray<Vector3> startingPositions;
		[ReadOnly] public NativeArray<Vector3> startingNormals;
		[ReadOnly] public NativeArray<Vector4> startingTangents;
		[ReadOnly] public NativeArray<Matrix4x4> boneChangeMatrices;

		public void Execute()
		{
			for (int i = 0; i < startingPositions.Length; i++)
			{
				Vector3 finalPosition = Vector3.zero;
				Vector3 finalNormal = Vector3.zero;
				Vector3 finalTangent = Vector3.zero;
				Vector3 startingPosition = startingPositions[i];
				Vector3 startingNormal = startingNormals[i];
				// Assigning the Vector4 tangent to a Vector3 drops w, so MultiplyVector sees only
				// the direction.
				Vector3 startingTangent = startingTangents[i];

				for (int j = 0; j < bonesPerVertex[i]; j++)
				{
					var boneWeight = boneWeights[boneWeightIndices[i] + j];
					finalPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
					finalNormal += boneChangeMatrices[boneWeight.boneIndex].MultiplyVector(startingNormal) * boneWeight.weight;
					finalTangent += boneChangeMatrices[boneWeight.boneIndex].MultiplyVector(startingTangent) * boneWeight.weight;
				}
				finalNormal.Normalize();
				// As with the normal, blending shortens the tangent, so it is normalized before w
				// is set.
				finalTangent.Normalize();
				// Converting back to Vector4 sets w to 0; the next line restores the rest
				// tangent's handedness sign.
				Vector4 tangent = finalTangent;
				tangent.w = startingTangents[i].w;

				outPositions[i] = finalPosition;
				outNormals[i] = finalNormal;
				outTangents[i] = tangent;
			}
		}
	}
}
