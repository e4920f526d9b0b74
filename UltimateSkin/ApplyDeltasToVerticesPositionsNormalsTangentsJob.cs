using UnityEngine;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace UltimateSkin
{
    /// <summary>
    /// Apply the blend shape deltas to the vertices.
    /// Delta apply to Positions/Normals/Tangents.
    /// </summary>
    [BurstCompileAttribute]
    public struct ApplyDeltasToVerticesPositionsNormalsTangentsJob : IJob
    {
        /// <summary>
        /// The output positions.
        /// </summary>
        public NativeArray<Vector3> outPositions;
        /// <summary>
        /// The output normals.
        /// </summary>
        public NativeArray<Vector3> outNormals;
        /// <summary>
        /// The output tangents.
        /// </summary>
        public NativeArray<Vector4> outTangents;

        /// <summary>
        /// The input calculated blend shape deltas.
        /// </summary>
        [ReadOnly]
        public NativeArray<UltimateBlendShapeVertexDeltas> calculatedVertexDeltas;

        /// <summary>
        /// Deltas are added onto whatever the output arrays already hold, so those arrays need to
        /// start from the base mesh values. Entries that share a vertexIndex stack.
        /// </summary>
        public void Execute()
        {
            for (int i = 0; i < calculatedVertexDeltas.Length; i++)
            {
                outPositions[calculatedVertexDeltas[i].vertexIndex] += calculatedVertexDeltas[i].positionDelta;
                outNormals[calculatedVertexDeltas[i].vertexIndex] += calculatedVertexDeltas[i].normalDelta;
                // The cast gives w = 0, so the handedness stored in the tangent's w is left
                // unchanged.
                outTangents[calculatedVertexDeltas[i].vertexIndex] += (Vector4)calculatedVertexDeltas[i].tangentDelta;
            }
        }
    }
}
