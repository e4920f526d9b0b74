using UnityEngine;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace UltimateSkin
{
    /// <summary>
    /// Apply the blend shape deltas to the bones.
    /// Delta apply to Positions/Rotations.
    /// </summary>
    [BurstCompileAttribute]
    public struct ApplyDeltasToBoneJob : IJob
    {
        /// <summary>
        /// The output bone blend shape positions.
        /// </summary>
        public NativeArray<Vector3> outBoneBlendShapePositionDeltas;
        /// <summary>
        /// The output bone blend shape rotations.
        /// </summary>
        public NativeArray<Vector3> outBoneBlendShapeRotationDeltas;
        /// <summary>
        /// The output bone blend shape dirty markers.
        /// </summary>
        public NativeArray<bool> outBoneBlendShapeDirtyMarkers;

        /// <summary>
        /// The input calculated blend shape deltas.
        /// </summary>
        [ReadOnly]
        public NativeArray<UltimateBlendShapeBoneDeltas> calculatedBoneDeltas;

        /// <summary>
        /// Each entry adds onto the bone's existing deltas, so several entries for one boneIndex
        /// sum together.
        /// </summary>
        public void Execute()
        {
            for (int i = 0; i < calculatedBoneDeltas.Length; i++)
            {
                outBoneBlendShapePositionDeltas[calculatedBoneDeltas[i].boneIndex] += calculatedBoneDeltas[i].positionDelta;
                outBoneBlendShapeRotationDeltas[calculatedBoneDeltas[i].boneIndex] += calculatedBoneDeltas[i].rotationDelta;

                // Markers are only ever set here, never cleared, so only bones touched by some
                // delta become true. Resetting them is up to whoever owns the array.
                outBoneBlendShapeDirtyMarkers[calculatedBoneDeltas[i].boneIndex] = true;
            }
        }
    }
}
