/*
 * Deforms mesh vertices with dual-quaternion skinning, one vertex per IJobParallelFor index.
 * Variants output positions alone, positions with normals, positions with normals and tangents, or
 * the same data packed into vertex-data structs. For each vertex, its bone influences are found
 * through boneWeightIndices and bonesPerVertex, and the matching DualQuaternion entries are summed
 * by weight. The sum is normalized, then applied through Transform to the scaled rest position and
 * through Rotate to the rest normal and tangent. Vertices with no influences keep their scaled
 * rest position and their unmodified normal and tangent.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
#region Dual Quaternion Skinning
	[BurstCompile]
	public struct DualQuaternionSkinningPositionParallelJob : IJobParallelFor
	{
		/// <summary>
		/// Each call writes only this vertex's element.
		/// </summary>
		public NativeArray<Vector3> outPositions;
		/// <summary>
		/// Influence count per vertex. A vertex's BoneWeight1 entries are the bonesPerVertex[index]
		/// consecutive elements of boneWeights that start at boneWeightIndices[index].
		/// </summary>
		[ReadOnly] public NativeArray<byte> bonesPerVertex;
		[ReadOnly] public NativeArray<BoneWeight1> boneWeights;
		[ReadOnly] public NativeArray<int> boneWeightIndices;
		[ReadOnly] public NativeArray<Vector3> startingPositions;
		/// <summary>
		/// Indexed by BoneWeight1.boneIndex, so it needs an entry for every bone index that appears
		/// in boneWeights.
		/// </summary>
		[ReadOnly] public NativeArray<DualQuaternion> boneChangeDQs;
		/// <summary>
		/// Multiplies the rest position before skinning; normals and tangents are never scaled.
		/// </summary>
		[ReadOnly] public float uniformScale;

		public void Execute(int index)
		{
			// A zero count leaves no entry to seed the blend from, so the vertex takes the
			// pass-through branch below.
			if(bonesPerVertex[index] > 0)
			{
				DualQuaternion blendedDQ;
				BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index]];
				// Seeds the sum with the first influence at its raw weight; that bone's rotation
				// part becomes the reference for the sign checks.
				blendedDQ = boneChangeDQs[boneWeight.boneIndex] * boneWeight.weight;

				DualQuaternion dq = boneChangeDQs[boneWeight.boneIndex];
				Vector4 previousQuaternion = dq.qrot;
				for(int i = 1; i < bonesPerVertex[index]; i++)
				{
					boneWeight = boneWeights[boneWeightIndices[index] + i];
					float weight = boneWeight.weight;
					dq = boneChangeDQs[boneWeight.boneIndex];
					// q and -q encode the same rotation. A negative dot product with the first
					// bone's rotation therefore flips this weight, keeping all contributions in
					// one hemisphere so they don't cancel or blend the long way round.
					// previousQuaternion is never reassigned, so every later bone is compared with
					// the first one.
					if(Vector4.Dot(previousQuaternion, dq.qrot) < 0)
					{
						weight = -weight;
					}
					blendedDQ = blendedDQ + dq * weight;
				}

				// A weighted sum of unit dual quaternions is generally not unit length, so it is
				// normalized before being applied.
				blendedDQ.Normalize();
				// Scale is applied to the rest position before the blended transform, so it acts
				// in the starting space rather than after deformation.
				outPositions[index] = blendedDQ.Transform(startingPositions[index] * uniformScale);
			} else
			{
				// Unskinned vertex: only the scaled rest position is output.
				outPositions[index] = startingPositions[index] * uniformScale;
			}
		}
	}

	[BurstCompile]
	public struct DualQuaternionSkinningPositionNormalParallelJob : IJobParallelFor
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

		public void Execute(int index)
		{
			if(bonesPerVertex[index] > 0)
			{
				DualQuaternion blendedDQ;
				BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index]];
				blendedDQ = boneChangeDQs[boneWeight.boneIndex] * boneWeight.weight;

				DualQuaternion dq = boneChangeDQs[boneWeight.boneIndex];
				Vector4 previousQuaternion = dq.qrot;
				for(int i = 1; i < bonesPerVertex[index]; i++)
				{
					boneWeight = boneWeights[boneWeightIndices[index] + i];
					float weight = boneWeight.weight;
					dq = boneChangeDQs[boneWeight.boneIndex];
					if(Vector4.Dot(previousQuaternion, dq.qrot) < 0)
					{
						weight = -weight;
					}
					blendedDQ = blendedDQ + dq * weight;
				}

				blendedDQ.Normalize();
				outPositions[index] = blendedDQ.Transform(startingPositions[index] * uniformScale);
				// Normals go through Rotate, not Transform, and are not multiplied by
				// uniformScale.
				outNormals[index] = blendedDQ.Rotate(startingNormals[index]);
			} else
			{
				outPositions[index] = startingPositions[index] * uniformScale;
				outNormals[index] = startingNormals[index];
			}
		}
	}

	[BurstCompile]
	public struct DualQuaternionSkinningPositionNormalTangentParallelJob : IJobParallelFor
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

		public void Execute(int index)
		{
			if(bonesPerVertex[index] > 0)
			{
				DualQuaternion blendedDQ;
				BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index]];
				blendedDQ = boneChangeDQs[boneWeight.boneIndex] * boneWeight.weight;

				DualQuaternion dq = boneChangeDQs[boneWeight.boneIndex];
				Vector4 previousQuaternion = dq.qrot;
				for(int i = 1; i < bonesPerVertex[index]; i++)
				{
					boneWeight = boneWeights[boneWeightIndices[index] + i];
					float weight = boneWeight.weight;
					dq = boneChangeDQs[boneWeight.boneIndex];
					if(Vector4.Dot(previousQuaternion, dq.qrot) < 0)
					{
						weight = -weight;
					}
					blendedDQ = blendedDQ + dq * weight;
				}

				blendedDQ.Normalize();
				outPositions[index] = blendedDQ.Transform(startingPositions[index] * uniformScale);
				outNormals[index] = blendedDQ.Rotate(startingNormals[index]);
				// The rotated result's w is then overwritten with the input w, so the tangent's
				// handedness sign is kept.
				Vector4 t = blendedDQ.Rotate(startingTangents[index]);
				t.w = startingTangents[index].w;
				outTangents[index] = t;
			} else
			{
				outPositions[index] = startingPositions[index] * uniformScale;
				outNormals[index] = startingNormals[index];
				outTangents[index] = startingTangents[index];
			}
		}
	}

	/// <summary>
	/// Packs positions into vertex-data structs. A local struct is filled and assigned whole,
	/// because a NativeArray element's fields can't be set through the indexer.
	/// </summary>
	[BurstCompile]
	public struct DualQuaternionSkinningVertexDataPositionParallelJob : IJobParallelFor
	{
		public NativeArray<Structs.VertexDataPosition> outData;
		[ReadOnly] public NativeArray<byte> bonesPerVertex;
		[ReadOnly] public NativeArray<BoneWeight1> boneWeights;
		[ReadOnly] public NativeArray<int> boneWeightIndices;
		[ReadOnly] public NativeArray<Vector3> startingPositions;
		[ReadOnly] public NativeArray<DualQuaternion> boneChangeDQs;
		[ReadOnly] public float uniformScale;

		public void Execute(int index)
		{
			if(bonesPerVertex[index] > 0)
			{
				DualQuaternion blendedDQ;
				BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index]];
				blendedDQ = boneChangeDQs[boneWeight.boneIndex] * boneWeight.weight;

				DualQuaternion dq = boneChangeDQs[boneWeight.boneIndex];
				Vector4 previousQuaternion = dq.qrot;
				for(int i = 1; i < bonesPerVertex[index]; i++)
				{
					boneWeight = boneWeights[boneWeightIndices[index] + i];
					float weight = boneWeight.weight;
					dq = boneChangeDQs[boneWeight.boneIndex];
					if(Vector4.Dot(previousQuaternion, dq.qrot) < 0)
					{
						weight = -weight;
					}
					blendedDQ = blendedDQ + dq * weight;
				}

				blendedDQ.Normalize();

				Structs.VertexDataPosition vd;
				vd.position = blendedDQ.Transform(startingPositions[index] * uniformScale);
				outData[index] = vd;
			} else
			{
				Structs.VertexDataPosition vd;
				vd.position = startingPositions[index] * uniformScale;
				outData[index] = vd;
			}
		}
	}

	[BurstCompile]
	public struct DualQuaternionSkinningVertexDataPositionNormalParallelJob : IJobParallelFor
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
		/// Only this variant has it: when false, skinned vertices keep their rest normal while
		/// their positions are still deformed.
		/// </summary>
		[ReadOnly] public bool skinNormals;

		public void Execute(int index)
		{
			if(bonesPerVertex[index] > 0)
			{
				DualQuaternion blendedDQ;
				BoneWeight1 boneWeight = boneWeights[boneWeightIndices[index]];
				blendedDQ = boneChangeDQs[boneWeight.boneIndex] * boneWeight.weight;

				DualQuaternion dq = boneChangeDQs[boneWeight.boneIndex];
				Vector4 previousQuaternion = dq.qrot;
				for(int i = 1; i < bonesPerVertex[index]; i++)
				{
					boneWeight = boneWeights[boneWeightIndices[index] + i];
					float weight = boneWeight.weight;
					dq = boneChangeDQs[boneWeight.boneIndex];
					if(Vector4.Dot(previousQuaternion, dq.qrot) < 0)
					{
						weight = -weight;
					}
					blendedDQ = blendedDQ + dq * weight;
				}

				blendedDQ.Normalize();

				Structs.VertexDataPositionNormal vd;
				vd.position = blendedDQ.Transform(startingPositions[index] * uniformScale);
				if(skinNormals)
				{
					vd.normal = blendedDQ.Rotate(startingNormals[index]);
				} else
				{
					vd.normal = startingNormals[index];
				}
				outData[index] = vd;
			} else
			{
				Structs.VertexDataPositionNormal vd;
				vd.position = startingPositions[index] * uniformScale;
				vd.normal = startingNormals[index];
				outData[index] = vd;
			}
		}
	}
#endregion
}
