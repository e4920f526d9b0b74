/*
 * Skins positions, normals and tangents on one thread with dual quaternions. Each vertex's bone
 * entries are blended into one normalized dual quaternion. That dual quaternion transforms the
 * scaled position and rotates the normal and tangent. Vertices without bones pass through, with
 * only the position scaled.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
	[BurstCompile]
	public struct DualQuaternionSkinningPositionNormalTangentJob : IJob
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
		[ReadOnly] public NativeArray<DualQuaternion> boneChangeDQs;
		[ReadOnly] public float uniformScale;

		public void Execute()
		{
			for (int i = 0; i < startingPositions.Length; i++)
			{
				if (bonesPerVertex[i] > 0)
				{
					DualQuaternion blendDQ;
					// Entries for vertex i run from boneWeightIndices[i] for bonesPerVertex[i]
					// items, so both arrays must cover every vertex.
					var boneWeight = boneWeights[boneWeightIndices[i]];
					blendDQ = boneChangeDQs[boneWeight.boneIndex] * boneWeight.weight;

					DualQuaternion pivotDQ = boneChangeDQs[boneWeight.boneIndex];
					Vector4 pivotQuat = pivotDQ.qrot;
					Vector4 tangent;

					for (int j = 1; j < bonesPerVertex[i]; j++)
					{
						boneWeight = boneWeights[boneWeightIndices[i] + j];
						float weight = boneWeight.weight;

						DualQuaternion currentDQ = boneChangeDQs[boneWeight.boneIndex];

						// Negating the weight of an opposite-hemisphere rotation keeps q and -q,
						// which are the same rotation, from cancelling in the sum.
						if (Vector4.Dot(pivotQuat, currentDQ.qrot) < 0f)
							weight *= -1f;

						blendDQ += currentDQ * weight;
					}
					// Normalizing after the loop turns the weighted sum back into a unit rotation
					// before any vertex data is transformed.
					blendDQ.Normalize();
					outPositions[i] = blendDQ.Transform(startingPositions[i] * uniformScale);
					outNormals[i] = blendDQ.Rotate(startingNormals[i]);
					tangent = blendDQ.Rotate(startingTangents[i]);
					// The rotation result's w is overwritten with the rest tangent's w, which
					// Unity uses as the handedness sign.
					tangent.w = startingTangents[i].w;
					outTangents[i] = tangent;
				}
				else
				{
					outPositions[i] = startingPositions[i] * uniformScale;
					outNormals[i] = startingNormals[i];
					outTangents[i] = startingTangents[i];
				}
			}
		}
	}
}
