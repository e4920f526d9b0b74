/*
 * Skins vertex-data structs holding position, normal and tangent with dual quaternions on one
 * thread. The bone entries of each vertex are blended into one normalized dual quaternion, which
 * always moves the scaled position. The normal and the tangent are rotated only when their own
 * flags are set, and otherwise the rest values are copied. Vertices without bones pass through
 * with only the position scaled.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
	[BurstCompile]
	public struct DualQuaternionSkinningVertexDataPositionNormalTangentJob : IJob
	{
		public NativeArray<Structs.VertexDataPositionNormalTangent> outData;
		[ReadOnly] public NativeArray<byte> bonesPerVertex;
		[ReadOnly] public NativeArray<BoneWeight1> boneWeights;
		[ReadOnly] public NativeArray<int> boneWeightIndices;
		[ReadOnly] public NativeArray<Vector3> startingPositions;
		[ReadOnly] public NativeArray<Vector3> startingNormals;
		[ReadOnly] public NativeArray<Vector4> startingTangents;
		[ReadOnly] public NativeArray<DualQuaternion> boneChangeDQs;
		[ReadOnly] public float uniformScale;
		/// <summary>
		/// skinNormals and skinTangents are independent, so tangents can be rotated while normals
		/// stay at rest, or the reverse.
		/// </summary>
		[ReadOnly] public bool skinNormals;
		[ReadOnly] public bool skinTangents;

		public void Execute()
		{
			for (int i = 0; i < startingPositions.Length; i++)
			{
				DualQuaternion blendDQ;
				Structs.VertexDataPositionNormalTangent vertexData;

				if (bonesPerVertex[i] > 0)
				{
					var boneWeight = boneWeights[boneWeightIndices[i]];
					blendDQ = boneChangeDQs[boneWeight.boneIndex] * boneWeight.weight;

					DualQuaternion pivotDQ = boneChangeDQs[boneWeight.boneIndex];
					Vector4 pivotQuat = pivotDQ.qrot;

					for (int j = 1; j < bonesPerVertex[i]; j++)
					{
						boneWeight = boneWeights[boneWeightIndices[i] + j];
						float weight = boneWeight.weight;

						DualQuaternion currentDQ = boneChangeDQs[boneWeight.boneIndex];

						// q and -q describe one rotation, so bones opposite the first in
						// hemisphere get negated weights rather than subtracting from the blend.
						if (Vector4.Dot(pivotQuat, currentDQ.qrot) < 0f)
							weight *= -1f;

						blendDQ += currentDQ * weight;
					}
					// The weighted sum is generally not unit length; normalizing it keeps
					// Transform and Rotate from scaling the result.
					blendDQ.Normalize();
					vertexData.position = blendDQ.Transform(startingPositions[i] * uniformScale);
					if (skinNormals)
						vertexData.normal = blendDQ.Rotate(startingNormals[i]);
					else
						vertexData.normal = startingNormals[i];

					// When skinTangents is false, the full rest tangent, including w, is copied.
					if (skinTangents)
					{
						vertexData.tangent = blendDQ.Rotate(startingTangents[i]);
						// Only the direction is rotated; w is restored from the rest tangent
						// because it holds the handedness sign.
						vertexData.tangent.w = startingTangents[i].w;
					}
					else
						vertexData.tangent = startingTangents[i];

					outData[i] = vertexData;
				}
				else
				{
					// With no bone entries, both flags are ignored: normal and tangent are copied
					// and the position is only scaled.
					vertexData.position = startingPositions[i] * uniformScale;
					vertexData.normal = startingNormals[i];
					vertexData.tangent = startingTangents[i];
					outData[i] = vertexData;
				}
			}
		}
	}
}
