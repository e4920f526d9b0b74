/*
 * Skins vertex-data structs holding position, normal and tangent by linear blending on one thread.
 * skinNormals and skinTangents choose one of three loops. The first blends position, normal and
 * tangent. The second blends position and normal. The third blends position only. Whatever is not
 * blended is copied from the rest data.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
	[BurstCompile]
	public struct LinearBlendSkinningVertexDataPositionNormalTangentJob : IJob
	{
		public NativeArray<Structs.VertexDataPositionNormalTangent> outData;
		[ReadOnly] public NativeArray<byte> bonesPerVertex;
		[ReadOnly] public NativeArray<BoneWeight1> boneWeights;
		[ReadOnly] public NativeArray<int> boneWeightIndices;
		[ReadOnly] public NativeArray<Vector3> startingPositions;
		[ReadOnly] public NativeArray<Vector3> startingNormals;
		[ReadOnly] public NativeArray<Vector4> startingTangents;
		[ReadOnly] public NativeArray<Matrix4x4> boneChangeMatrices;
		[ReadOnly] public bool skinNormals;
		[ReadOnly] public bool skinTangents;

		public void Execute()
		{
			for (int i = 0; i < startingPositions.Length; i++)
			{
				Structs.VertexDataPositionNormalTangent vertexData;
				Vector3 finalPosition = Vector3.zero;
				Vector3 finalNormal = Vector3.zero;
				Vector3 finalTangent = Vector3.zero;
				Vector3 startingPosition = startingPositions[i];
				Vector3 startingNormal = startingNormals[i];
				Vector3 startingTangent = startingTangents[i];

				// Tangents are blended only inside the skinNormals branch. With skinNormals false
				// and skinTangents true, the tangent is still copied from rest.
				if (skinNormals)
				{
					if (skinTangents)
					{
						// Each entry adds its bone's transformed point and directions times the
						// weight. Directions use MultiplyVector, so translation does not affect
						// them.
						for (int j = 0; j < bonesPerVertex[i]; j++)
						{
							var boneWeight = boneWeights[boneWeightIndices[i] + j];
							finalPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
							finalNormal += boneChangeMatrices[boneWeight.boneIndex].MultiplyVector(startingNormal) * boneWeight.weight;
							finalTangent += boneChangeMatrices[boneWeight.boneIndex].MultiplyVector(startingTangent) * boneWeight.weight;
						}
						finalNormal.Normalize();
						vertexData.normal = finalNormal;
						// Normalizing the tangent before assigning it to the Vector4 field leaves
						// w at 0 until the next line sets it.
						finalTangent.Normalize();
						vertexData.tangent = finalTangent;
						// The rest tangent's w is restored as the handedness sign.
						vertexData.tangent.w = startingTangents[i].w;
					}
					else
					{
						for (int j = 0; j < bonesPerVertex[i]; j++)
						{
							var boneWeight = boneWeights[boneWeightIndices[i] + j];
							finalPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
							finalNormal += boneChangeMatrices[boneWeight.boneIndex].MultiplyVector(startingNormal) * boneWeight.weight;
						}
						finalNormal.Normalize();
						vertexData.normal = finalNormal;
						// The normal is skinned but the tangent keeps its full rest value,
						// including w.
						vertexData.tangent = startingTangents[i];
					}
				}
				else
				{
					// Only positions are blended here; with no bone entries the position stays at
					// the origin.
					for (int j = 0; j < bonesPerVertex[i]; j++)
					{
						var boneWeight = boneWeights[boneWeightIndices[i] + j];
						finalPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
					}
					// Both the normal and the tangent are the rest values unchanged.
					vertexData.normal = startingNormal;
					vertexData.tangent = startingTangents[i];
				}

				vertexData.position = finalPosition;

				outData[i] = vertexData;
			}
		}
	}
}
