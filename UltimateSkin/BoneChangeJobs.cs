/*
 * Burst jobs that compute, for each bone, a change matrix equal to its current world matrix times
 * its bind pose matrix, together with the same transform as a dual quaternion. Serial and parallel
 * variants exist. Two of the jobs also report change angles in degrees: the current local rotation
 * taken relative to the bind local rotation, decomposed in the bone's own rotation order. The
 * transform variant reads current matrices and rotations straight from the scheduled transforms
 * instead of from arrays.
 */
using UnityEngine;
using UnityEngine.Jobs;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace UltimateSkin
{
    [BurstCompile]
    internal struct BoneChangeJob : IJob
    {
        public NativeArray<Matrix4x4> boneChangeMatrices;
        public NativeArray<DualQuaternion> boneChangeDualQuaternions;

        [ReadOnly]
        public NativeArray<Matrix4x4> bindPoseMatrices;

        [ReadOnly]
        public NativeArray<Matrix4x4> boneCurrentMatrices;

        public void Execute()
        {
            for (int i = 0; i < boneCurrentMatrices.Length; ++i)
            {
                // When the current matrix equals the inverse of the bind pose matrix, as it does
                // for a bone at rest, the product is identity.
                boneChangeMatrices[i] = boneCurrentMatrices[i] * bindPoseMatrices[i];
                boneChangeDualQuaternions[i] = new DualQuaternion(boneChangeMatrices[i]);
            }
        }
    }

    [BurstCompile]
    internal struct BoneChangeParallelJob : IJobParallelFor
    {
        /// <summary>
        /// Each Execute call writes only its own index, so the parallel batches never write the
        /// same slot.
        /// </summary>
        public NativeArray<Matrix4x4> boneChangeMatrices;
        public NativeArray<DualQuaternion> boneChangeDualQuaternions;

        [ReadOnly]
        public NativeArray<Matrix4x4> bindPoseMatrices;

        [ReadOnly]
        public NativeArray<Matrix4x4> boneCurrentMatrices;

        public void Execute(int index)
        {
            boneChangeMatrices[index] = boneCurrentMatrices[index] * bindPoseMatrices[index];
            boneChangeDualQuaternions[index] = new DualQuaternion(boneChangeMatrices[index]);
        }
    }

    [BurstCompile]
    internal struct BoneComponentChangeJob : IJob
    {
        public NativeArray<Matrix4x4> boneChangeMatrices;
        public NativeArray<DualQuaternion> boneChangeDualQuaternions;
        public NativeArray<Vector3> boneChangeAngles;

        [ReadOnly]
        public NativeArray<Matrix4x4> bindPoseMatrices;

        [ReadOnly]
        public NativeArray<Matrix4x4> boneCurrentMatrices;

        [ReadOnly]
        public NativeArray<Quaternion> inverseBindLocalRotations;

        [ReadOnly]
        public NativeArray<Quaternion> boneCurrentLocalRotations;

        [ReadOnly]
        public NativeArray<QuaternionUtilities.RotationOrder> boneRotationOrders;

        public void Execute()
        {
            for (int i = 0; i < boneCurrentMatrices.Length; ++i)
            {
                boneChangeMatrices[i] = boneCurrentMatrices[i] * bindPoseMatrices[i];
                boneChangeDualQuaternions[i] = new DualQuaternion(boneChangeMatrices[i]);
                // Multiplying by the inverse bind local rotation removes the bind orientation. A
                // bone still at its bind rotation gives identity and therefore angles of (0,0,0).
                // Radians are converted to degrees at the end.
                boneChangeAngles[i] = QuaternionUtilities.GetAnglesRadians(inverseBindLocalRotations[i] * boneCurrentLocalRotations[i], boneRotationOrders[i]) * Mathf.Rad2Deg;
            }
        }
    }

    [BurstCompile]
    internal struct BoneTransformArrayChangeParallelJob : IJobParallelForTransform
    {
        public NativeArray<Matrix4x4> boneChangeMatrices;
        public NativeArray<DualQuaternion> boneChangeDualQuaternions;
        public NativeArray<Vector3> boneChangeAngles;

        [ReadOnly]
        public NativeArray<Matrix4x4> bindPoseMatrices;

        [ReadOnly]
        public NativeArray<Quaternion> inverseBindLocalRotations;

        
        [ReadOnly]
        public NativeArray<QuaternionUtilities.RotationOrder> boneRotationOrders;

        public void Execute(int index, TransformAccess transform)
        {
            // The transform's localToWorldMatrix takes the place of boneCurrentMatrices.
            boneChangeMatrices[index] = transform.localToWorldMatrix * bindPoseMatrices[index];
            boneChangeDualQuaternions[index] = new DualQuaternion(boneChangeMatrices[index]);
            // Local rotation is relative to the parent, which matches the parent-relative bind
            // local rotations.
            boneChangeAngles[index] = QuaternionUtilities.GetAnglesRadians(inverseBindLocalRotations[index] * transform.localRotation, boneRotationOrders[index]) * Mathf.Rad2Deg;
        }
    }
}
