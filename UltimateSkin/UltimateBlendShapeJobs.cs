/*
 * Burst-compiled jobs that turn stored blend shape deltas into weighted deltas and add them onto
 * mesh data. The Calculate jobs multiply each entry of vertexDeltas or boneDeltas by valueToApply
 * into a separate calculated array at the same index; the Apply jobs then add the weighted
 * position (and normal) deltas into outPositions and outNormals at each entry's vertexIndex. Each
 * Calculate job has an IJob form looping over all entries and an IJobParallelFor form handling one
 * index per call, with the same result. A Calculate job must finish, or be a dependency, before an
 * Apply job reads its output.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;
using UnityEngine.Animations;
using Unity.Mathematics;
using UnityEngine.Video;

namespace UltimateSkin
{
    /// <summary>
    /// The output array must be at least as long as vertexDeltas; output entry i matches input
    /// entry i, not vertex i. Example: positionDelta (0, 0.02, 0) with valueToApply 0.5 becomes (0,
    /// 0.01, 0).
    /// </summary>
    [BurstCompile]
    public struct CalculateBlendShapeDeltasLitePositionsJob : IJob
    {
        public NativeArray<UltimateBlendShapeVertexDeltasLite> calculatedVertexDeltas;
        [ReadOnly]
        public NativeArray<UltimateBlendShapeVertexDeltasLite> vertexDeltas;
        public float valueToApply;
        public void Execute()
        {
			for (int i = 0; i < vertexDeltas.Length; i++)
			{
                UltimateBlendShapeVertexDeltasLite calculatedDelta = new UltimateBlendShapeVertexDeltasLite();
                calculatedDelta.vertexIndex = vertexDeltas[i].vertexIndex;
                calculatedDelta.positionDelta = vertexDeltas[i].positionDelta * valueToApply;
                calculatedVertexDeltas[i] = calculatedDelta;
            }
        }
    }

    /// <summary>
    /// Each Execute call reads and writes only its own index, which IJobParallelFor permits by
    /// default, so the schedule length should equal vertexDeltas.Length.
    /// </summary>
    [BurstCompile]
    public struct CalculateBlendShapeDeltasLitePositionsParallelJob : IJobParallelFor
    {
        public NativeArray<UltimateBlendShapeVertexDeltasLite> calculatedVertexDeltas;
        [ReadOnly]
        public NativeArray<UltimateBlendShapeVertexDeltasLite> vertexDeltas;
        public float valueToApply;

        public void Execute(int index)
        {
            UltimateBlendShapeVertexDeltasLite calculatedDelta = new UltimateBlendShapeVertexDeltasLite();
            calculatedDelta.vertexIndex = vertexDeltas[index].vertexIndex;
            calculatedDelta.positionDelta = vertexDeltas[index].positionDelta * valueToApply;
            calculatedVertexDeltas[index] = calculatedDelta;
        }
    }

    /// <summary>
    /// Positions only: normal and tangent deltas are written as zero even when the source has them,
    /// so the output carries positions alone.
    /// </summary>
    [BurstCompile]
    public struct CalculateBlendShapeDeltasPositionsJob : IJob
    {
        public NativeArray<UltimateBlendShapeVertexDeltas> calculatedVertexDeltas;
        [ReadOnly]
        public NativeArray<UltimateBlendShapeVertexDeltas> vertexDeltas;
        public float valueToApply;

        public void Execute()
        {
            for (int i = 0; i < vertexDeltas.Length; i++)
            {
                UltimateBlendShapeVertexDeltas calculatedDelta = new UltimateBlendShapeVertexDeltas();
                calculatedDelta.vertexIndex = vertexDeltas[i].vertexIndex;
                calculatedDelta.positionDelta = vertexDeltas[i].positionDelta * valueToApply;
                calculatedDelta.normalDelta = Vector3.zero;
                calculatedDelta.tangentDelta = Vector4.zero;
                calculatedVertexDeltas[i] = calculatedDelta;
            }
        }
    }


    [BurstCompile]
    public struct CalculateBlendShapeDeltasPositionsParallelJob : IJobParallelFor
    {
        public NativeArray<UltimateBlendShapeVertexDeltas> calculatedVertexDeltas;
        [ReadOnly]
        public NativeArray<UltimateBlendShapeVertexDeltas> vertexDeltas;
        public float valueToApply;

        public void Execute(int index)
        {
            UltimateBlendShapeVertexDeltas calculatedDelta = new UltimateBlendShapeVertexDeltas();
            calculatedDelta.vertexIndex = vertexDeltas[index].vertexIndex;
            calculatedDelta.positionDelta = vertexDeltas[index].positionDelta * valueToApply;
            calculatedDelta.normalDelta = Vector3.zero;
            calculatedDelta.tangentDelta = Vector4.zero;
            calculatedVertexDeltas[index] = calculatedDelta;
        }
    }

    /// <summary>
    /// Scales positions and normals by the weight; tangents are written as zero.
    /// </summary>
    [BurstCompile]
    public struct CalculateBlendShapeDeltasPositionsNormalsJob : IJob
    {
        public NativeArray<UltimateBlendShapeVertexDeltas> calculatedVertexDeltas;
        [ReadOnly]
        public NativeArray<UltimateBlendShapeVertexDeltas> vertexDeltas;
        public float valueToApply;

        public void Execute()
        {
            for (int i = 0; i < vertexDeltas.Length; i++)
            {
                UltimateBlendShapeVertexDeltas calculatedDelta = new UltimateBlendShapeVertexDeltas();
                calculatedDelta.vertexIndex = vertexDeltas[i].vertexIndex;
                calculatedDelta.positionDelta = vertexDeltas[i].positionDelta * valueToApply;
                calculatedDelta.normalDelta = vertexDeltas[i].normalDelta * valueToApply;
                calculatedDelta.tangentDelta = Vector4.zero;
                calculatedVertexDeltas[i] = calculatedDelta;
            }
        }
    }

    [BurstCompile]
    public struct CalculateBlendShapeDeltasPositionsNormalsParallelJob : IJobParallelFor
    {
        public NativeArray<UltimateBlendShapeVertexDeltas> calculatedVertexDeltas;
        [ReadOnly]
        public NativeArray<UltimateBlendShapeVertexDeltas> vertexDeltas;
        public float valueToApply;

        public void Execute(int index)
        {
            UltimateBlendShapeVertexDeltas calculatedDelta = new UltimateBlendShapeVertexDeltas();
            calculatedDelta.vertexIndex = vertexDeltas[index].vertexIndex;
            calculatedDelta.positionDelta = vertexDeltas[index].positionDelta * valueToApply;
            calculatedDelta.normalDelta = vertexDeltas[index].normalDelta * valueToApply;
            calculatedDelta.tangentDelta = Vector4.zero;
            calculatedVertexDeltas[index] = calculatedDelta;
        }
    }

    /// <summary>
    /// Scales all three channels by the same weight, so weight 0 gives all-zero deltas and weight 1
    /// copies the input.
    /// </summary>
    [BurstCompile]
    public struct CalculateBlendShapeDeltasPositionsNormalsTangentsJob : IJob
    {
        public NativeArray<UltimateBlendShapeVertexDeltas> calculatedVertexDeltas;
        [ReadOnly]
        public NativeArray<UltimateBlendShapeVertexDeltas> vertexDeltas;
        public float valueToApply;

        public void Execute()
        {
            for (int i = 0; i < vertexDeltas.Length; i++)
            {
                UltimateBlendShapeVertexDeltas calculatedDelta = new UltimateBlendShapeVertexDeltas();
                calculatedDelta.vertexIndex = vertexDeltas[i].vertexIndex;
                calculatedDelta.positionDelta = vertexDeltas[i].positionDelta * valueToApply;
                calculatedDelta.normalDelta = vertexDeltas[i].normalDelta * valueToApply;
                calculatedDelta.tangentDelta = vertexDeltas[i].tangentDelta * valueToApply;
                calculatedVertexDeltas[i] = calculatedDelta;
            }
        }
    }

    [BurstCompile]
    public struct CalculateBlendShapeDeltasPositionsNormalsTangentsParallelJob : IJobParallelFor
    {
        public NativeArray<UltimateBlendShapeVertexDeltas> calculatedVertexDeltas;
        [ReadOnly]
        public NativeArray<UltimateBlendShapeVertexDeltas> vertexDeltas;
        public float valueToApply;

        public void Execute(int index)
        {
            UltimateBlendShapeVertexDeltas calculatedDelta = new UltimateBlendShapeVertexDeltas();
            calculatedDelta.vertexIndex = vertexDeltas[index].vertexIndex;
            calculatedDelta.positionDelta = vertexDeltas[index].positionDelta * valueToApply;
            calculatedDelta.normalDelta = vertexDeltas[index].normalDelta * valueToApply;
            calculatedDelta.tangentDelta = vertexDeltas[index].tangentDelta * valueToApply;
            calculatedVertexDeltas[index] = calculatedDelta;
        }
    }

    /// <summary>
    /// As built by CreateFromMeshAndTransformCompare, rotationDelta holds per-axis degrees, so
    /// scaling it interpolates each Euler angle on its own rather than along a single arc.
    /// </summary>
    [BurstCompile]
    public struct CalculateBlendShapeDeltasBoneJob : IJob
    {
        public NativeArray<UltimateBlendShapeBoneDeltas> calculatedBoneDeltas;
        [ReadOnly]
        public NativeArray<UltimateBlendShapeBoneDeltas> boneDeltas;
        public float valueToApply;
        public void Execute()
        {
            for (int i = 0; i < boneDeltas.Length; i++)
            {
                UltimateBlendShapeBoneDeltas calculatedDelta = new UltimateBlendShapeBoneDeltas();
                calculatedDelta.boneIndex = boneDeltas[i].boneIndex;
                calculatedDelta.positionDelta = boneDeltas[i].positionDelta * valueToApply;
                calculatedDelta.rotationDelta = boneDeltas[i].rotationDelta * valueToApply;
                calculatedBoneDeltas[i] = calculatedDelta;
            }
        }
    }

    /// <summary>
    /// Parallel form of the bone calculation, with identical output per index.
    /// </summary>
    [BurstCompile]
    public struct CalculateBlendShapeDeltasBoneParallelJob : IJobParallelFor
    {
        public NativeArray<UltimateBlendShapeBoneDeltas> calculatedBoneDeltas;
        [ReadOnly]
        public NativeArray<UltimateBlendShapeBoneDeltas> boneDeltas;
        public float valueToApply;

        public void Execute(int index)
        {
            UltimateBlendShapeBoneDeltas calculatedDelta = new UltimateBlendShapeBoneDeltas();
            calculatedDelta.boneIndex = boneDeltas[index].boneIndex;
            calculatedDelta.positionDelta = boneDeltas[index].positionDelta * valueToApply;
            calculatedDelta.rotationDelta = boneDeltas[index].rotationDelta * valueToApply;
            calculatedBoneDeltas[index] = calculatedDelta;
        }
    }

    /// <summary>
    /// Adds onto existing values rather than overwriting, so outPositions must already hold base
    /// positions (or positions offset by other shapes), and running twice applies the delta twice.
    /// Every vertexIndex must lie inside outPositions.
    /// </summary>
    [BurstCompile]
    public struct ApplyDeltasLiteToVerticesPositionsJob : IJob
    {
        public NativeArray<Vector3> outPositions;
        [ReadOnly]
        public NativeArray<UltimateBlendShapeVertexDeltasLite> calculatedVertexDeltas;

        public void Execute()
        {
            // Writes go to vertexIndex rather than the loop index, which IJobParallelFor safety
            // does not allow by default; this stays a single IJob.
            for (int i = 0; i < calculatedVertexDeltas.Length; i++)
            {
                outPositions[calculatedVertexDeltas[i].vertexIndex] += calculatedVertexDeltas[i].positionDelta;
            }
        }
    }

    [BurstCompile]
    public struct ApplyDeltasToVerticesPositionsJob : IJob
    {
        public NativeArray<Vector3> outPositions;
        [ReadOnly]
        public NativeArray<UltimateBlendShapeVertexDeltas> calculatedVertexDeltas;

        public void Execute()
        {
            for (int i = 0; i < calculatedVertexDeltas.Length; i++)
            {
                outPositions[calculatedVertexDeltas[i].vertexIndex] += calculatedVertexDeltas[i].positionDelta;
            }
        }
    }

    /// <summary>
    /// The normal delta is added straight onto outNormals without renormalizing, so the summed
    /// normals are in general not unit length.
    /// </summary>
    [BurstCompile]
    public struct ApplyDeltasToVerticesPositionsNormalsJob : IJob
    {
        public NativeArray<Vector3> outPositions;
        public NativeArray<Vector3> outNormals;
        [ReadOnly]
        public NativeArray<UltimateBlendShapeVertexDeltas> calculatedVertexDeltas;

        public void Execute()
        {
            for (int i = 0; i < calculatedVertexDeltas.Length; i++)
            {
                outPositions[calculatedVertexDeltas[i].vertexIndex] += calculatedVertexDeltas[i].positionDelta;
                outNormals[calculatedVertexDeltas[i].vertexIndex] += calculatedVertexDeltas[i].normalDelta;
            }
        }
    }
}
