/*
 * Skins positions on one thread with dual quaternions and writes them into an array of vertex-data
 * structs instead of a plain Vector3 array. Each vertex's bones are blended, normalized and
 * applied to the position scaled by uniformScale.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
	[BurstCompile]
	public struct DualQuaternionSkinningVertexDataPositionJob : IJob
	{
		public NativeArray<Structs.VertexDataPosition> outData;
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
				DualQuaternion blendDQ;
				// The struct is declared without a value; each branch assigns its only written
				// field, position, before storing it.
				Structs.VertexDataPosition vertexData;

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

						// If the dot product with the first bone's rotation is negative, the
						// weight is negated. For weights 0.5 each with qrot (0,0,0,1) and
						// (0,0,0,-1), the blend is then not zero.
						if (Vector4.Dot(pivotQuat, currentDQ.qrot) < 0f)
							weight *= -1f;

						blendDQ += currentDQ * weight;
					}
					blendDQ.Normalize();
					vertexData.position = blendDQ.Transform(startingPositions[i] * uniformScale);
					outData[i] = vertexData;
				}
				else
				{
					// Without bone entries, the vertex keeps its rest position times uniformScale.
					vertexData.position = startingPositions[i] * uniformScale;
					outData[i] = vertexData;
				}
			}
		}
	}
}
