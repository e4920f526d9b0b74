/*
 * Skins positions on one thread by linear blending and stores them in vertex-data structs. Each
 * position is the weighted sum of the rest point transformed by each referenced bone matrix.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
	[BurstCompile]
	public struct LinearBlendSkinningVertexDataPositionJob : IJob
	{
		public NativeArray<Structs.VertexDataPosition> outData;
		[ReadOnly] public NativeArray<byte> bonesPerVertex;
		[ReadOnly] public NativeArray<BoneWeight1> boneWeights;
		[ReadOnly] public NativeArray<int> boneWeightIndices;
		[ReadOnly] public NativeArray<Vector3> startingPositions;
		[ReadOnly] public NativeArray<Matrix4x4> boneChangeMatrices;

		public void Execute()
		{
			for (int i = 0; i < startingPositions.Length; i++)
			{
				// The struct is assigned field by field; position is its only field written here.
				Structs.VertexDataPosition vertexData;
				// Starting from zero means a vertex with no bone entries is written at the origin.
				Vector3 finalPosition = Vector3.zero;
				Vector3 startingPosition = startingPositions[i];

				for (int j = 0; j < bonesPerVertex[i]; j++)
				{
					var boneWeight = boneWeights[boneWeightIndices[i] + j];
					finalPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
				}

				vertexData.position = finalPosition;
				outData[i] = vertexData;
			}
		}
	}
}
