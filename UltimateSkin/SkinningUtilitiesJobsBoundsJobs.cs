/*
 * Computes an axis-aligned bounding box over a set of vertex positions on a worker thread. Four
 * Burst-compiled jobs do this, and they differ only in what they read: plain Vector3 positions, or
 * one of three vertex-data structs whose position field is used. Each job makes one pass that
 * keeps a running minimum and maximum per axis. It then turns those into a center and a size and
 * writes a single Bounds to element 0 of outBounds, which the caller reads after completing the
 * job.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
#region Bounds
	/// <summary>
	/// Job for raw position arrays. vertexPositions must hold at least one vertex, because element
	/// 0 is read to seed the extremes before the length is ever checked.
	/// </summary>
	[BurstCompile]
	public struct SkinningUtilitiesBoundsJob : IJob
	{
		/// <summary>
		/// Result holder; only index 0 is written, so a one-element array is enough.
		/// </summary>
		public NativeArray<Bounds> outBounds;
		/// <summary>
		/// Marked ReadOnly so the job safety system lets other jobs read the same array
		/// concurrently.
		/// </summary>
		[ReadOnly] public NativeArray<Vector3> vertexPositions;

		public void Execute()
		{
			// Seeding from the first vertex, rather than from infinities, is why the loop starts
			// at 1; a single-vertex input gives a zero-size box centered on that vertex.
			float boundsMinX = vertexPositions[0].x;
			float boundsMinY = vertexPositions[0].y;
			float boundsMinZ = vertexPositions[0].z;
			float boundsMaxX = vertexPositions[0].x;
			float boundsMaxY = vertexPositions[0].y;
			float boundsMaxZ = vertexPositions[0].z;

			// Each axis is tracked on its own, so the minimum x and the minimum y may come from
			// different vertices.
			for(int i = 1; i < vertexPositions.Length; i++)
			{
				boundsMinX = Mathf.Min(boundsMinX, vertexPositions[i].x);
				boundsMinY = Mathf.Min(boundsMinY, vertexPositions[i].y);
				boundsMinZ = Mathf.Min(boundsMinZ, vertexPositions[i].z);
				boundsMaxX = Mathf.Max(boundsMaxX, vertexPositions[i].x);
				boundsMaxY = Mathf.Max(boundsMaxY, vertexPositions[i].y);
				boundsMaxZ = Mathf.Max(boundsMaxZ, vertexPositions[i].z);
			}

			Vector3 center;
			// Center is the per-axis midpoint and size is the full extent. For example, x from 0
			// to 2 and y from -1 to 3 give center x 1, y 1 and size x 2, y 4.
			center.x = (boundsMinX + boundsMaxX) * 0.5f;
			center.y = (boundsMinY + boundsMaxY) * 0.5f;
			center.z = (boundsMinZ + boundsMaxZ) * 0.5f;
			Vector3 size;
			size.x = boundsMaxX - boundsMinX;
			size.y = boundsMaxY - boundsMinY;
			size.z = boundsMaxZ - boundsMinZ;
			// The Bounds constructor takes the full size and stores half of it as extents.
			Bounds bounds = new Bounds(center, size);

			outBounds[0] = bounds;
		}
	}

	/// <summary>
	/// Same min/max pass as the job above, reading only the position field of each element.
	/// Requires at least one element, for the same reason.
	/// </summary>
	[BurstCompile] 
	public struct SkinningUtilitiesBoundsVertexDataPositionJob : IJob
	{
		public NativeArray<Bounds> outBounds;
		[ReadOnly] public NativeArray<Structs.VertexDataPosition> vertexData;

		public void Execute()
		{
			float boundsMinX = vertexData[0].position.x;
			float boundsMinY = vertexData[0].position.y;
			float boundsMinZ = vertexData[0].position.z;
			float boundsMaxX = vertexData[0].position.x;
			float boundsMaxY = vertexData[0].position.y;
			float boundsMaxZ = vertexData[0].position.z;

			for(int i = 1; i < vertexData.Length; i++)
			{
				boundsMinX = Mathf.Min(boundsMinX, vertexData[i].position.x);
				boundsMinY = Mathf.Min(boundsMinY, vertexData[i].position.y);
				boundsMinZ = Mathf.Min(boundsMinZ, vertexData[i].position.z);
				boundsMaxX = Mathf.Max(boundsMaxX, vertexData[i].position.x);
				boundsMaxY = Mathf.Max(boundsMaxY, vertexData[i].position.y);
				boundsMaxZ = Mathf.Max(boundsMaxZ, vertexData[i].position.z);
			}

			Vector3 center;
			center.x = (boundsMinX + boundsMaxX) * 0.5f;
			center.y = (boundsMinY + boundsMaxY) * 0.5f;
			center.z = (boundsMinZ + boundsMaxZ) * 0.5f;
			Vector3 size;
			size.x = boundsMaxX - boundsMinX;
			size.y = boundsMaxY - boundsMinY;
			size.z = boundsMaxZ - boundsMinZ;
			Bounds bounds = new Bounds(center, size);

			outBounds[0] = bounds;
		}
	}

	/// <summary>
	/// Position-normal variant: the normals play no part in the box.
	/// </summary>
	[BurstCompile]
	public struct SkinningUtilitiesBoundsVertexDataPositionNormalJob : IJob
	{
		public NativeArray<Bounds> outBounds;
		[ReadOnly] public NativeArray<Structs.VertexDataPositionNormal> vertexData;

		public void Execute()
		{
			float boundsMinX = vertexData[0].position.x;
			float boundsMinY = vertexData[0].position.y;
			float boundsMinZ = vertexData[0].position.z;
			float boundsMaxX = vertexData[0].position.x;
			float boundsMaxY = vertexData[0].position.y;
			float boundsMaxZ = vertexData[0].position.z;

			for(int i = 1; i < vertexData.Length; i++)
			{
				boundsMinX = Mathf.Min(boundsMinX, vertexData[i].position.x);
				boundsMinY = Mathf.Min(boundsMinY, vertexData[i].position.y);
				boundsMinZ = Mathf.Min(boundsMinZ, vertexData[i].position.z);
				boundsMaxX = Mathf.Max(boundsMaxX, vertexData[i].position.x);
				boundsMaxY = Mathf.Max(boundsMaxY, vertexData[i].position.y);
				boundsMaxZ = Mathf.Max(boundsMaxZ, vertexData[i].position.z);
			}

			Vector3 center;
			center.x = (boundsMinX + boundsMaxX) * 0.5f;
			center.y = (boundsMinY + boundsMaxY) * 0.5f;
			center.z = (boundsMinZ + boundsMaxZ) * 0.5f;
			Vector3 size;
			size.x = boundsMaxX - boundsMinX;
			size.y = boundsMaxY - boundsMinY;
			size.z = boundsMaxZ - boundsMinZ;
			Bounds bounds = new Bounds(center, size);

			outBounds[0] = bounds;
		}
	}

	/// <summary>
	/// Position-normal-tangent variant with identical arithmetic; only position is read.
	/// </summary>
	[BurstCompile]
	public struct SkinningUtilitiesBoundsVertexDataPositionNormalTangentJob : IJob
	{
		public NativeArray<Bounds> outBounds;
		[ReadOnly] public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;

		public void Execute()
		{
			float boundsMinX = vertexData[0].position.x;
			float boundsMinY = vertexData[0].position.y;
			float boundsMinZ = vertexData[0].position.z;
			float boundsMaxX = vertexData[0].position.x;
			float boundsMaxY = vertexData[0].position.y;
			float boundsMaxZ = vertexData[0].position.z;

			for(int i = 1; i < vertexData.Length; i++)
			{
				boundsMinX = Mathf.Min(boundsMinX, vertexData[i].position.x);
				boundsMinY = Mathf.Min(boundsMinY, vertexData[i].position.y);
				boundsMinZ = Mathf.Min(boundsMinZ, vertexData[i].position.z);
				boundsMaxX = Mathf.Max(boundsMaxX, vertexData[i].position.x);
				boundsMaxY = Mathf.Max(boundsMaxY, vertexData[i].position.y);
				boundsMaxZ = Mathf.Max(boundsMaxZ, vertexData[i].position.z);
			}

			Vector3 center;
			center.x = (boundsMinX + boundsMaxX) * 0.5f;
			center.y = (boundsMinY + boundsMaxY) * 0.5f;
			center.z = (boundsMinZ + boundsMaxZ) * 0.5f;
			Vector3 size;
			size.x = boundsMaxX - boundsMinX;
			size.y = boundsMaxY - boundsMinY;
			size.z = boundsMaxZ - boundsMinZ;
			Bounds bounds = new Bounds(center, size);

			outBounds[0] = bounds;
		}
	}
#endregion
}
