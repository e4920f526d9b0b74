/*
 * Skins vertex-data structs holding position and normal, using dual-quaternion blending on one
 * thread. Each vertex's bones are summed with hemisphere-aligned weights and normalized. The
 * result is used to transform the scaled position and, when skinNormals is set, to rotate the
 * normal.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
	[BurstCompile]
	public struct DualQuaternionSkinningVertexDataPositionNormalJob : IJob
	{
		public NativeArray<Structs.VertexDataPositionNormal> outData;
		[ReadOnly] public NativeArray<byte> bonesPerVertex;
		[ReadOnly] public NativeArray<BoneWeight1> boneWeights;
		[ReadOnly] public NativeArray<int> boneWeightIndices;
		[ReadOnly] public NativeArray<Vector3> startingPositions;
		[ReadOnly] public NativeArray<Vector3> startingNormals;
		[ReadOnly] public NativeArray<DualQuaternion> boneChangeDQs;
		[ReadOnly] public float uniformScale;
		/// <summary>
		/// When false, skinned vertices keep their rest normal while their positions are still
		/// deformed.
		/// </summary>
		[ReadOnly] public bool skinNormals;

		public void Execute()
		{
			for (int i = 0; i < startingPositions.Length; i++)
			{
				DualQuaternion blendDQ;
				Structs.VertexDataPositionNormal vertexData;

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

						// Flipping the weight for rotations in the opposite hemisphere keeps q and
						// -q from cancelling each other.
						if (Vector4.Dot(pivotQuat, currentDQ.qrot) < 0f)
							weight *= -1f;

						blendDQ += currentDQ * weight;
					}
					blendDQ.Normalize();
					vertexData.position = blendDQ.Transform(startingPositions[i] * uniformScale);
					// Rotate gets the unscaled rest normal; only the position uses uniformScale.
					if (skinNormals)
						vertexData.normal = blendDQ.Rotate(startingNormals[i]);
					else
						vertexData.normal = startingNormals[i];

					outData[i] = vertexData;
				}
				else
				{
					// Unskinned vertices ignore skinNormals and copy the rest normal in every
					// case.
					vertexData.position = startingPositions[i] * uniformScale;
					vertexData.normal = startingNormals[i];
					outData[i] = vertexData;
				}
			}
		}
	}
}
