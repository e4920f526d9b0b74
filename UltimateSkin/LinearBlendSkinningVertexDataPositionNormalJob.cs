/*
 * Skins vertex-data structs holding position and normal by linear blending on one thread.
 * skinNormals chooses between two loops: one blends positions and normals together, and the other
 * blends positions only and keeps the rest normal.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
	[BurstCompile]
	public struct LinearBlendSkinningVertexDataPositionNormalJob : IJob
	{
		public NativeArray<Structs.VertexDataPositionNormal> outData;
		[ReadOnly] public NativeArray<byte> bonesPerVertex;
		[ReadOnly] public NativeArray<BoneWeight1> boneWeights;
		[ReadOnly] public NativeArray<int> boneWeightIndices;
		[ReadOnly] public NativeArray<Vector3> startingPositions;
		[ReadOnly] public NativeArray<Vector3> startingNormals;
		[ReadOnly] public NativeArray<Matrix4x4> boneChangeMatrices;
		/// <summary>
		/// Checked once per vertex outside the bone loop, so the normal math is skipped entirely
		/// when it is false.
		/// </summary>
		[ReadOnly] public bool skinNormals;

		public void Execute()
		{
			for (int i = 0; i < startingPositions.Length; i++)
			{
				Structs.VertexDataPositionNormal vertexData;
				Vector3 finalPosition = Vector3.zero;
				Vector3 finalNormal = Vector3.zero;
				Vector3 startingPosition = startingPositions[i];
				Vector3 startingNormal = startingNormals[i];

				// Both branches compute the same position sum; only the normal handling differs.
				if (skinNormals)
				{
					for (int j = 0; j < bonesPerVertex[i]; j++)
					{
						var boneWeight = boneWeights[boneWeightIndices[i] + j];
						finalPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
						finalNormal += boneChangeMatrices[boneWeight.boneIndex].MultiplyVector(startingNormal) * boneWeight.weight;
					}
					// The blended normal is normalized because a weighted sum of directions is
					// usually shorter than unit length. With no bone entries it stays zero.
					finalNormal.Normalize();
					vertexData.normal = finalNormal;
				}
				else
				{
					for (int j = 0; j < bonesPerVertex[i]; j++)
					{
						var boneWeight = boneWeights[boneWeightIndices[i] + j];
						finalPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
					}
					// The rest normal is kept even though the position has been deformed.
					vertexData.normal = startingNormal;
				}

				vertexData.position = finalPosition;

				outData[i] = vertexData;
			}
		}
	}
}
