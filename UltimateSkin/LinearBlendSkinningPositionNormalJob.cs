/*
 * Skins positions and normals on one thread by linear blending. Each vertex's bone matrices
 * transform the rest position as a point and the rest normal as a direction, and the results are
 * summed by weight. The normal is then renormalized.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
	[BurstCompile]
	public struct LinearBlendSkinningPositionNormalJob : IJob
	{
		public NativeArray<Vector3> outPositions;
		public NativeArray<Vector3> outNormals;
		[ReadOnly] public NativeArray<byte> bonesPerVertex;
		[ReadOnly] public NativeArray<BoneWeight1> boneWeights;
		[ReadOnly] public NativeArray<int> boneWeightIndices;
		[ReadOnly] public NativeArray<Vector3> startingPositions;
		[ReadOnly] public NativeArray<Vector3> startingNormals;
		[ReadOnly] public NativeArray<Matrix4x4> boneChangeMatrices;

		public void Execute()
		{
			for (int i = 0; i < startingPositions.Length; i++)
			{
				Vector3 finalPosition = Vector3.zero;
				Vector3 finalNormal = Vector3.zero;
				Vector3 startingPosition = startingPositions[i];
				Vector3 startingNormal = startingNormals[i];

				for (int j = 0; j < bonesPerVertex[i]; j++)
				{
					var boneWeight = boneWeights[boneWeightIndices[i] + j];
					finalPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
					// MultiplyVector ignores the matrix translation, so only rotation and scale
					// reach the normal.
					finalNormal += boneChangeMatrices[boneWeight.boneIndex].MultiplyVector(startingNormal) * boneWeight.weight;
				}
				// Blending directions shortens them, for example two opposite-ish normals at
				// weight 0.5 each. Normalizing restores unit length, and Unity's Normalize leaves
				// a near-zero vector as zero, as happens with no bone entries.
				finalNormal.Normalize();

				outPositions[i] = finalPosition;
				outNormals[i] = finalNormal;
			}
		}
	}
}
