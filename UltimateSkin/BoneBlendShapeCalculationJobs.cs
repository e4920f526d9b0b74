/*
 * Two Burst jobs rebuild bind-pose data for bones whose blend shape deltas have changed, using a
 * per-bone dirty marker array that both jobs share. The first builds each dirty bone's world bind
 * matrix and its inverse from the bind values plus the deltas. The second reads those matrices, so
 * it has to run after the first. It turns each matrix into a position and rotation relative to the
 * bone's parent, and it marks a bone dirty when its parent is dirty. Every array is indexed by
 * bone and must be at least as long as the marker array.
 */
using UnityEngine;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace UltimateSkin
{
    [BurstCompile]
    internal struct BoneBlendShapeCalculateBindMatricesJob : IJob
    {
        public NativeArray<bool> boneBlendShapeDirtyMarkers;
        public NativeArray<Matrix4x4> boneBlendShapeBindMatrices;
        public NativeArray<Matrix4x4> inverseBoneBlendShapeBindMatrices;

        [ReadOnly]
        public NativeArray<Vector3> bindPositions;

        [ReadOnly]
        public NativeArray<Vector3> bindRotationsXYZ;

        [ReadOnly]
        public NativeArray<Vector3> boneBlendShapePositionDeltas;

        [ReadOnly]
        public NativeArray<Vector3> boneBlendShapeRotationDeltas;

        public void Execute()
        {
            for(int i=0; i < boneBlendShapeDirtyMarkers.Length; ++i)
            {
                if (boneBlendShapeDirtyMarkers[i])
                {
                    // Rotation deltas are added to the Euler angles before conversion, always in
                    // XYZ order, and scale is fixed at one. For example, a bind rotation of
                    // (10,0,0) with a delta of (5,0,0) gives a 15-degree X rotation.
                    boneBlendShapeBindMatrices[i] = Matrix4x4.TRS(bindPositions[i] + boneBlendShapePositionDeltas[i], QuaternionUtilities.EulerToQuaternion(bindRotationsXYZ[i] + boneBlendShapeRotationDeltas[i], QuaternionUtilities.RotationOrder.XYZ), Vector3.one);
                    // The inverse is stored so the local job can express children relative to this
                    // bone without inverting again.
                    inverseBoneBlendShapeBindMatrices[i] = Matrix4x4.Inverse(boneBlendShapeBindMatrices[i]);
                }
            }
        }
    }

    [BurstCompile]
    internal struct BoneBlendShapeCalculateBindLocalJob : IJob
    {
        public NativeArray<bool> boneBlendShapeDirtyMarkers;
        public NativeArray<Vector3> bindLocalPositions;
        public NativeArray<Quaternion> bindLocalRotations;
        public NativeArray<Quaternion> inverseBindLocalRotations;

        [ReadOnly]
        public NativeArray<Matrix4x4> boneBlendShapeBindMatrices;

        [ReadOnly]
        public NativeArray<Matrix4x4> inverseBoneBlendShapeBindMatrices;

        [ReadOnly]
        public NativeArray<int> boneParentIndices;

        public void Execute()
        {
            for(int i=0; i < boneBlendShapeDirtyMarkers.Length; ++i)
            {
                var parentIndex = boneParentIndices[i];

                var localParentIsDirty = boneBlendShapeDirtyMarkers[i];
                // Root bones, whose parent index is -1, keep identity here, so their local bind
                // equals their world bind.
                var inverseParentBindMatrix = Matrix4x4.identity;
                if (parentIndex != -1)
                {
                    // Markers are set to true as the loop runs. Dirtiness therefore spreads down a
                    // whole chain in one pass only when each parent's index is lower than its
                    // child's.
                    localParentIsDirty = localParentIsDirty || boneBlendShapeDirtyMarkers[parentIndex];
                    if (localParentIsDirty)
                    {
                        inverseParentBindMatrix = inverseBoneBlendShapeBindMatrices[parentIndex];
                    }
                }

                if(localParentIsDirty)
                {
                    boneBlendShapeDirtyMarkers[i] = true;

                    // Worked example: a parent at (0,1,0) with no rotation and a child at (0,3,0)
                    // give a local position of (0,2,0).
                    var boneBlendShapeLocalBindMatrix = inverseParentBindMatrix * boneBlendShapeBindMatrices[i];
                    bindLocalPositions[i] = boneBlendShapeLocalBindMatrix.GetPosition();
                    bindLocalRotations[i] = boneBlendShapeLocalBindMatrix.rotation;
                    // The inverse rotation is what the angle-reporting change jobs multiply by to
                    // measure rotation away from the bind pose.
                    inverseBindLocalRotations[i] = Quaternion.Inverse(bindLocalRotations[i]);
                }
            }
        }
    }
}
