// Stand-in for the engine's transform jobs (not the engine): a job over transforms runs at once,
// in order, on the calling thread.
using System;
using Unity.Jobs;

namespace UnityEngine.Jobs
{
    public partial struct TransformAccessArray : IDisposable
    {
        internal Transform[] transforms;

        public TransformAccessArray(Transform[] transforms, int desiredJobCount = -1) { this.transforms = (Transform[])transforms.Clone(); }

        public void Dispose() { transforms = null; }
    }

    /// <summary>A view of one transform, as a transform job sees it.</summary>
    public partial struct TransformAccess
    {
        readonly Transform transform;
        internal TransformAccess(Transform transform) { this.transform = transform; }

        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;
        public Quaternion localRotation => transform.localRotation;
    }

    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public static partial class IJobParallelForTransformExtensions
    {
        public static JobHandle ScheduleReadOnly<T>(this T jobData, TransformAccessArray transforms, int batchSize, JobHandle dependsOn = default)
            where T : struct, IJobParallelForTransform
        {
            for (int i = 0; i < transforms.transforms.Length; i++)
                jobData.Execute(i, new TransformAccess(transforms.transforms[i]));
            return default;
        }
    }
}
