/*
 * Produces each vertex's displacement since the previous run and stores the current positions for
 * the next run. It comes in serial IJob and per-index IJobParallelFor forms, for raw positions and
 * for each vertex-data struct. lastPositions is state carried across runs: each run reads it and
 * then overwrites it, so the caller has to keep the same array alive between runs. lastPositions
 * and motionVectors must be at least as long as the vertex input.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
#region Motion Vectors
	/// <summary>
	/// Serial form; one Execute call loops over every vertex.
	/// </summary>
	[BurstCompile]
	public struct SkinningUtilitiesMotionVectorsJob : IJob
	{
		/// <summary>
		/// Persists between runs. Before the first run it holds whatever the caller filled in; if
		/// that is zeros, the first motion vectors equal the positions themselves.
		/// </summary>
		public NativeArray<Vector3> lastPositions;
		public NativeArray<Vector3> motionVectors;
		[ReadOnly] public NativeArray<Vector3> vertexPositions;

		public void Execute()
		{
			for(int i = 0; i < vertexPositions.Length; i++)
			{
				// The difference has to be taken before the overwrite below; swapping the two
				// lines would make every motion vector zero. Example: last (1,0,0) and current
				// (1.5,0,0) give (0.5,0,0).
				motionVectors[i] = vertexPositions[i] - lastPositions[i];
				lastPositions[i] = vertexPositions[i];
			}
		}
	}

	/// <summary>
	/// Reads only position from each struct; the rest of the vertex data is ignored.
	/// </summary>
	[BurstCompile]
	public struct SkinningUtilitiesMotionVectorsVertexDataPositionJob : IJob
	{
		public NativeArray<Vector3> lastPositions;
		public NativeArray<Vector3> motionVectors;
		[ReadOnly] public NativeArray<Structs.VertexDataPosition> vertexData;

		public void Execute()
		{
			for(int i = 0; i < vertexData.Length; i++)
			{
				motionVectors[i] = vertexData[i].position - lastPositions[i];
				lastPositions[i] = vertexData[i].position;
			}
		}
	}

	[BurstCompile]
	public struct SkinningUtilitiesMotionVectorsVertexDataPositionNormalJob : IJob
	{
		public NativeArray<Vector3> lastPositions;
		public NativeArray<Vector3> motionVectors;
		[ReadOnly] public NativeArray<Structs.VertexDataPositionNormal> vertexData;

		public void Execute()
		{
			for(int i = 0; i < vertexData.Length; i++)
			{
				motionVectors[i] = vertexData[i].position - lastPositions[i];
				lastPositions[i] = vertexData[i].position;
			}
		}
	}

	[BurstCompile]
	public struct SkinningUtilitiesMotionVectorsVertexDataPositionNormalTangentJob : IJob
	{
		public NativeArray<Vector3> lastPositions;
		public NativeArray<Vector3> motionVectors;
		[ReadOnly] public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;

		public void Execute()
		{
			for(int i = 0; i < vertexData.Length; i++)
			{
				motionVectors[i] = vertexData[i].position - lastPositions[i];
				lastPositions[i] = vertexData[i].position;
			}
		}
	}

	/// <summary>
	/// Parallel form: Execute runs once per index, and each call reads and writes only that index
	/// of every array, which the job system's per-index write rule allows.
	/// </summary>
	[BurstCompile]
	public struct SkinningUtilitiesMotionVectorsParallelJob : IJobParallelFor
	{
		public NativeArray<Vector3> lastPositions;
		public NativeArray<Vector3> motionVectors;
		[ReadOnly] public NativeArray<Vector3> vertexPositions;

		public void Execute(int index)
		{
			// Same order as the serial form: the motion vector is read against the old position
			// before that position is replaced.
			motionVectors[index] = vertexPositions[index] - lastPositions[index];
			lastPositions[index] = vertexPositions[index];
		}
	}

	/// <summary>
	/// Per-index counterpart of the position vertex-data job.
	/// </summary>
	[BurstCompile]
	public struct SkinningUtilitiesMotionVectorsVertexDataPositionParallelJob : IJobParallelFor
	{
		public NativeArray<Vector3> lastPositions;
		public NativeArray<Vector3> motionVectors;
		[ReadOnly] public NativeArray<Structs.VertexDataPosition> vertexData;

		public void Execute(int index)
		{
			motionVectors[index] = vertexData[index].position - lastPositions[index];
			lastPositions[index] = vertexData[index].position;
		}
	}

	[BurstCompile]
	public struct SkinningUtilitiesMotionVectorsVertexDataPositionNormalParallelJob : IJobParallelFor
	{
		public NativeArray<Vector3> lastPositions;
		public NativeArray<Vector3> motionVectors;
		[ReadOnly] public NativeArray<Structs.VertexDataPositionNormal> vertexData;

		public void Execute(int index)
		{
			motionVectors[index] = vertexData[index].position - lastPositions[index];
			lastPositions[index] = vertexData[index].position;
		}
	}

	/// <summary>
	/// Tangent variant; it still uses only position.
	/// </summary>
	[BurstCompile]
	public struct SkinningUtilitiesMotionVectorsVertexDataPositionNormalTangentParallelJob : IJobParallelFor
	{
		public NativeArray<Vector3> lastPositions;
		public NativeArray<Vector3> motionVectors;
		[ReadOnly] public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;

		public void Execute(int index)
		{
			motionVectors[index] = vertexData[index].position - lastPositions[index];
			lastPositions[index] = vertexData[index].position;
		}
	}

#endregion
}
