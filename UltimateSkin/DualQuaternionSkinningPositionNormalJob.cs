/*
 * Skins positions and normals on one thread with dual quaternions. Each vertex's bones are blended
 * into one normalized dual quaternion. That dual quaternion transforms the scaled rest position
 * and rotates the rest normal.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
	[BurstCompile]
	public struct DualQuaternionSkinningPositionNormalJob : IJob
	{
		public NativeArray<Vector3> outPositions;
		public NativeArray<Vector3> outNormals;
		[ReadOnly] public NativeArray<byte> bonesPerVertex;
		[ReadOnly] public NativeArray<BoneWeight1> boneWeights;
		[ReadOnly] public NativeArray<int> boneWeightIndices;
		[ReadOnly] public NativeArray<Vector3> startingPositions;
		[ReadOnly] public NativeArray<Vector3> startingNormals;
		[ReadOnly] public NativeArray<DualQuaternion> boneChangeDQs;
		[ReadOnly] public float uniformScale;

		public void Execute()
		{
			for (int i = 0; i < startingPositions.Length; i++)
			{
				// With zero bone entries, the position is only scaled and the normal is copied
				// unchanged.
				if (bonesPerVertex[i] > 0)
				{
					DualQuaternion blendDQ;
					var boneWeight = boneWeights[boneWeightIndices[i]];
					blendDQ = boneChangeDQs[boneWeight.boneIndex] * boneWeight.weight;

					DualQuaternion pivotDQ = boneChangeDQs[boneWeight.boneIndex];
					Vector4 pivotQuat = pivotDQ.qrot;

					for (int j = 1; j < bonesPerVertex[i]; j++)
					{
						boneWeight = boneWeights[boneWeightIndices[i] + j];
						float weight = boneWeight.weight;

						DualQuaternion currentDQ = boneChangeDQs[boneWeight.boneIndex];

						// A bone whose rotation lies in the opposite hemisphere from the first
						// bone gets its weight negated. A sign-flipped quaternion then adds to the
						// blend instead of cancelling it; the first bone is never flipped.
						if (Vector4.Dot(pivotQuat, currentDQ.qrot) < 0f)
							weight *= -1f;

						blendDQ += currentDQ * weight;
					}
					// A weighted sum of unit dual quaternions is generally not unit length, so the
					// blend is normalized before it is applied.
					blendDQ.Normalize();
					outPositions[i] = blendDQ.Transform(startingPositions[i] * uniformScale);
					// The normal goes through Rotate with no uniformScale, unlike the position.
					outNormals[i] = blendDQ.Rotate(startingNormals[i]);
				}
				else
				{
					outPositions[i] = startingPositions[i] * uniformScale;
					outNormals[i] = startingNormals[i];
				}
			}
		}
	}
}
