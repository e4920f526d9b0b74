using UnityEngine;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace UltimateSkin
{
    /// <summary>
    /// Normalize vertex normals.
    /// </summary>
    [BurstCompileAttribute]
    public struct NormalizeVertexNormalsJob : IJob
    {
        /// <summary>
        /// The output normals.
        /// </summary>
        public NativeArray<Vector3> outNormals;
        /// <summary>
        /// The input normals.
        /// </summary>
        [ReadOnly]
        public NativeArray<Vector3> inNormals;

        /// <summary>
        /// The loop runs over inNormals.Length, so outNormals must be at least that long.
        /// Vector3.normalized returns zero for vectors too short to normalise, so a normal whose
        /// deltas cancel it out comes back as (0,0,0).
        /// </summary>
        public void Execute()
        {
            for (int i = 0; i < inNormals.Length; i++)
            {
                outNormals[i] = inNormals[i].normalized;
            }
        }
    }

    /// <summary>
    /// Normalize vertex normals.
    /// </summary>
    [BurstCompileAttribute]
    public struct NormalizeVertexNormalsParallelJob : IJobParallelFor
    {
        /// <summary>
        /// The output normals.
        /// </summary>
        public NativeArray<Vector3> outNormals;
        /// <summary>
        /// The input normals.
        /// </summary>
        [ReadOnly]
        public NativeArray<Vector3> inNormals;

        /// <summary>
        /// Each index reads and writes only its own element, which is what lets the work be split
        /// across workers.
        /// </summary>
        public void Execute(int index)
        {
            outNormals[index] = inNormals[index].normalized;
        }
    }

    /// <summary>
    /// Normalize vertex normals, and Normalize vertex Tangents(and keep the handedness in the w component.).
    /// </summary>
    [BurstCompileAttribute]
    public struct NormalizeVertexNormalsTangentsJob : IJob
    {
        /// <summary>
        /// The output normals.
        /// </summary>
        public NativeArray<Vector3> outNormals;
        /// <summary>
        /// The input normals.
        /// </summary>
        [ReadOnly]
        public NativeArray<Vector3> inNormals;
        /// <summary>
        /// The output tangents.
        /// </summary>
        public NativeArray<Vector4> outTangents;
        /// <summary>
        /// The input tangents.
        /// </summary>
        [ReadOnly]
        public NativeArray<Vector4> inTangents;

        /// <summary>
        /// The tangent arrays are read with the same count as inNormals, so they need at least that
        /// many elements.
        /// </summary>
        public void Execute()
        {
            for (int i = 0; i < inNormals.Length; i++)
            {
                outNormals[i] = inNormals[i].normalized;

                // Casting to Vector3 drops w before normalising, and assigning back gives w = 0,
                // so the next line restores it. Example: (3, 4, 0, -1) becomes (0.6, 0.8, 0, -1).
                Vector4 normalizedTangent = ((Vector3)inTangents[i]).normalized;
                normalizedTangent.w = inTangents[i].w;
                outTangents[i] = normalizedTangent;
            }
        }
    }

    /// <summary>
    /// Normalize vertex normals, and Normalize vertex Tangents(and keep the handedness in the w component.).
    /// </summary>
    [BurstCompileAttribute]
    public struct NormalizeVertexNormalsTangentsParallelJob : IJobParallelFor
    {
        /// <summary>
        /// The output normals.
        /// </summary>
        public NativeArray<Vector3> outNormals;
        /// <summary>
        /// The input normals.
        /// </summary>
        [ReadOnly]
        public NativeArray<Vector3> inNormals;
        /// <summary>
        /// The output tangents.
        /// </summary>
        public NativeArray<Vector4> outTangents;
        /// <summary>
        /// The input tangents.
        /// </summary>
        [ReadOnly]
        public NativeArray<Vector4> inTangents;

        public void Execute(int index)
        {
            outNormals[index] = inNormals[index].normalized;

            // Same as the serial job: w holds the handedness and must come through unscaled.
            Vector4 normalizedTangent = ((Vector3)inTangents[index]).normalized;
            normalizedTangent.w = inTangents[index].w;
            outTangents[index] = normalizedTangent;
        }
    }
}
