/*
 * Skins positions on one thread by linear blending. Each vertex's rest position is transformed by
 * every bone matrix it references, and the results are summed according to their weights.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
	[BurstCompile]
	public struct LinearBlendSkinningPositionJob : IJob
	{
		public NativeArray<Vector3> outPositions;
		[ReadOnly] public NativeArray<byte> bonesPerVertex;
		[ReadOnly] public NativeArray<BoneWeight1> boneWeights;
		[ReadOnly] public NativeArray<int> boneWeightIndices;
		[ReadOnly] public NativeArray<Vector3> startingPositions;
		[ReadOnly] public NativeArray<Matrix4x4> boneChangeMatrices;

		public void Execute()
		{
			for (int i = 0; i < startingPositions.Length; i++)
			{
				// The sum starts at zero, so a vertex with no bone entries ends up at the origin
				// rather than its rest position. No uniform scale is applied in this job.
				Vector3 finalPosition = Vector3.zero;
				Vector3 startingPosition = startingPositions[i];

				for (int j = 0; j < bonesPerVertex[i]; j++)
				{
					var boneWeight = boneWeights[boneWeightIndices[i] + j];
					// For example, weights 0.75 and 0.25 give 0.75·A + 0.25·B, where A and B are
					// the point transformed by each bone. Weights are used as given and are not
					// renormalized.
					finalPosition += boneChangeMatrices[boneWeight.boneIndex].MultiplyPoint3x4(startingPosition) * boneWeight.weight;
				}

				outPositions[i] = finalPosition;
			}
		}
	}
}
