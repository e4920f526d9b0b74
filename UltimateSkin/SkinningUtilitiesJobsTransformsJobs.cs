/*
 * Applies one Matrix4x4 to arrays of points, direction vectors, tangents or vertex-data structs,
 * in serial and per-index parallel forms. Positions go through MultiplyPoint3x4, which includes
 * translation but skips the projective row. Normals and other directions go through
 * MultiplyVector, which uses only the 3x3 part, so translation has no effect on them. Tangents
 * keep their original w. Output arrays must be at least as long as the inputs, and element i of an
 * output is computed only from input i.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
#region Transforms
	[BurstCompile]
	public struct SkinningUtilitiesTransformPointJob : IJob
	{
		public NativeArray<Vector3> outPoints;
		[ReadOnly] public NativeArray<Vector3> points;
		/// <summary>
		/// The matrix is stored by value in the job struct, so it is copied when the job is set up.
		/// </summary>
		[ReadOnly] public Matrix4x4 transform;

		public void Execute()
		{
			for(int i = 0; i < points.Length; i++)
			{
				// Example: a matrix that translates by (0,5,0) maps point (1,0,0) to (1,5,0),
				// while MultiplyVector would leave the vector (1,0,0) unchanged.
				outPoints[i] = transform.MultiplyPoint3x4(points[i]);
			}
		}
	}

	[BurstCompile]
	public struct SkinningUtilitiesTransformVector3Job : IJob
	{
		public NativeArray<Vector3> outVectors;
		[ReadOnly] public NativeArray<Vector3> vectors;
		[ReadOnly] public Matrix4x4 transform;

		public void Execute()
		{
			for(int i = 0; i < vectors.Length; i++)
			{
				outVectors[i] = transform.MultiplyVector(vectors[i]);
			}
		}
	}

	/// <summary>
	/// Tangent-style variant: xyz is transformed as a direction, and w is passed through.
	/// </summary>
	[BurstCompile]
	public struct SkinningUtilitiesTransformVector4Job : IJob
	{
		public NativeArray<Vector4> outVectors;
		[ReadOnly] public NativeArray<Vector4> vectors;
		[ReadOnly] public Matrix4x4 transform;

		public void Execute()
		{
			for(int i = 0; i < vectors.Length; i++)
			{
				// MultiplyVector takes a Vector3, so the Vector4 is implicitly narrowed to xyz and
				// the result widens back with w set to 0. The next line restores the input w,
				// which for tangents is the handedness sign.
				Vector4 v = transform.MultiplyVector(vectors[i]);
				v.w = vectors[i].w;
				outVectors[i] = v;
			}
		}
	}

	/// <summary>
	/// Parallel counterpart; the iteration count passed at scheduling should not exceed the length
	/// of points.
	/// </summary>
	[BurstCompile]
	public struct SkinningUtilitiesTransformPointParallelJob : IJobParallelFor
	{
		public NativeArray<Vector3> outPoints;
		[ReadOnly] public NativeArray<Vector3> points;
		[ReadOnly] public Matrix4x4 transform;

		public void Execute(int index)
		{
			outPoints[index] = transform.MultiplyPoint3x4(points[index]);
		}
	}

	[BurstCompile]
	public struct SkinningUtilitiesTransformVector3ParallelJob : IJobParallelFor
	{
		public NativeArray<Vector3> outVectors;
		[ReadOnly] public NativeArray<Vector3> vectors;
		[ReadOnly] public Matrix4x4 transform;

		public void Execute(int index)
		{
			outVectors[index] = transform.MultiplyVector(vectors[index]);
		}
	}

	[BurstCompile]
	public struct SkinningUtilitiesTransformVector4ParallelJob : IJobParallelFor
	{
		public NativeArray<Vector4> outVectors;
		[ReadOnly] public NativeArray<Vector4> vectors;
		[ReadOnly] public Matrix4x4 transform;

		public void Execute(int index)
		{
			Vector4 v = transform.MultiplyVector(vectors[index]);
			v.w = vectors[index].w;
			outVectors[index] = v;
		}
	}

	/// <summary>
	/// Builds a fresh struct per vertex and assigns it whole, since NativeArray elements can't be
	/// modified in place through the indexer.
	/// </summary>
	[BurstCompile]
	public struct SkinningUtilitiesTransformVertexDataPositionJob : IJob
	{
		public NativeArray<Structs.VertexDataPosition> outData;
		[ReadOnly] public NativeArray<Structs.VertexDataPosition> vertexData;
		[ReadOnly] public Matrix4x4 transform;

		public void Execute()
		{
			for(int i = 0; i < vertexData.Length; i++)
			{
				Structs.VertexDataPosition v;
				v.position = transform.MultiplyPoint3x4(vertexData[i].position);
				outData[i] = v;
			}
		}
	}

	[BurstCompile]
	public struct SkinningUtilitiesTransformVertexDataPositionNormalJob : IJob
	{
		public NativeArray<Structs.VertexDataPositionNormal> outData;
		[ReadOnly] public NativeArray<Structs.VertexDataPositionNormal> vertexData;
		[ReadOnly] public Matrix4x4 transform;

		public void Execute()
		{
			for(int i = 0; i < vertexData.Length; i++)
			{
				Structs.VertexDataPositionNormal v;
				v.position = transform.MultiplyPoint3x4(vertexData[i].position);
				// The normal takes the 3x3 part only, so any translation in the matrix doesn't
				// shift it.
				v.normal = transform.MultiplyVector(vertexData[i].normal);
				outData[i] = v;
			}
		}
	}

	[BurstCompile]
	public struct SkinningUtilitiesTransformVertexDataPositionNormalTangentJob : IJob
	{
		public NativeArray<Structs.VertexDataPositionNormalTangent> outData;
		[ReadOnly] public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;
		[ReadOnly] public Matrix4x4 transform;

		public void Execute()
		{
			for(int i = 0; i < vertexData.Length; i++)
			{
				Structs.VertexDataPositionNormalTangent v;
				v.position = transform.MultiplyPoint3x4(vertexData[i].position);
				v.normal = transform.MultiplyVector(vertexData[i].normal);
				// Same w restore as the Vector4 job: x, y and z are transformed, and the input w
				// is copied back.
				Vector4 t = transform.MultiplyVector(vertexData[i].tangent);
				t.w = vertexData[i].tangent.w;
				v.tangent = t;
				outData[i] = v;
			}
		}
	}

	/// <summary>
	/// Per-index forms of the three vertex-data jobs above, with the same math per element.
	/// </summary>
	[BurstCompile]
	public struct SkinningUtilitiesTransformVertexDataPositionParallelJob : IJobParallelFor
	{
		public NativeArray<Structs.VertexDataPosition> outData;
		[ReadOnly] public NativeArray<Structs.VertexDataPosition> vertexData;
		[ReadOnly] public Matrix4x4 transform;

		public void Execute(int index)
		{
			Structs.VertexDataPosition v;
			v.position = transform.MultiplyPoint3x4(vertexData[index].position);
			outData[index] = v;
		}
	}

	[BurstCompile]
	public struct SkinningUtilitiesTransformVertexDataPositionNormalParallelJob : IJobParallelFor
	{
		public NativeArray<Structs.VertexDataPositionNormal> outData;
		[ReadOnly] public NativeArray<Structs.VertexDataPositionNormal> vertexData;
		[ReadOnly] public Matrix4x4 transform;

		public void Execute(int index)
		{
			Structs.VertexDataPositionNormal v;
			v.position = transform.MultiplyPoint3x4(vertexData[index].position);
			// As in the serial job, the normal skips translation.
			v.normal = transform.MultiplyVector(vertexData[index].normal);
			outData[index] = v;
		}
	}

	[BurstCompile]
	public struct SkinningUtilitiesTransformVertexDataPositionNormalTangentParallelJob : IJobParallelFor
	{
		public NativeArray<Structs.VertexDataPositionNormalTangent> outData;
		[ReadOnly] public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;
		[ReadOnly] public Matrix4x4 transform;

		public void Execute(int index)
		{
			Structs.VertexDataPositionNormalTangent v;
			v.position = transform.MultiplyPoint3x4(vertexData[index].position);
			v.normal = transform.MultiplyVector(vertexData[index].normal);
			// Tangent w is restored from the input, as in the serial job.
			Vector4 t = transform.MultiplyVector(vertexData[index].tangent);
			t.w = vertexData[index].tangent.w;
			v.tangent = t;
			outData[index] = v;
		}
	}
#endregion
}
