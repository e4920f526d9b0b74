/*
 * Skins mesh positions on one thread by dual-quaternion blending. For each vertex, its bone
 * entries are weighted and summed into one dual quaternion, which is normalized and applied to the
 * rest position after it is multiplied by uniformScale.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
	[BurstCompile]
	public struct DualQuaternionSkinningPositionJob : IJob
	{
		public NativeArray<Vector3> outPositions;
		[ReadOnly] public NativeArray<byte> bonesPerVertex;
		[ReadOnly] public NativeArray<BoneWeight1> boneWeights;
		[ReadOnly] public NativeArray<int> boneWeightIndices;
		[ReadOnly] public NativeArray<Vector3> startingPositions;
		[ReadOnly] public NativeArray<DualQuaternion> boneChangeDQs;
		[ReadOnly] public float uniformScale;

		public void Execute()
		{
			for (int i = 0; i < startingPositions.Length; i++)
			{
				if (bonesPerVertex[i] > 0)
				{
					DualQuaternion blendDQ;
					// A vertex's entries sit next to each other in boneWeights, starting at
					// boneWeightIndices[i]. The first entry's bone rotation becomes the hemisphere
					// reference for the rest.
					var boneWeight = boneWeights[boneWeightIndices[i]];
					blendDQ = boneChangeDQs[boneWeight.boneIndex] * boneWeight.weight;

					DualQuaternion pivotDQ = boneChangeDQs[boneWeight.boneIndex];
					Vector4 pivotQuat = pivotDQ.qrot;

					for (int j = 1; j < bonesPerVertex[i]; j++)
					{
						boneWeight = boneWeights[boneWeightIndices[i] + j];
						float weight = boneWeight.weight;

						DualQuaternion currentDQ = boneChangeDQs[boneWeight.boneIndex];

						// q and -q are the same rotation but would cancel when summed. For
						// example, weights 0.5 and 0.5 with qrot (0,0,0,1) and (0,0,0,-1) sum to
						// zero without this flip.
						if (Vector4.Dot(pivotQuat, currentDQ.qrot) < 0f)
							weight *= -1f;

						blendDQ += currentDQ * weight;
					}
					blendDQ.Normalize();
					outPositions[i] = blendDQ.Transform(startingPositions[i] * uniformScale);
				}
				else
					outPositions[i] = startingPositions[i] * uniformScale;
			}
		}
	}
}
