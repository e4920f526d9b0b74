// Stand-in for the Jobs and Burst packages: a job runs at once on the calling thread, in order; not the packages themselves.
using System;

namespace Unity.Jobs
{
    /// <summary>
    /// A job run once.
    /// </summary>
    public interface IJob
    {
        void Execute();
    }

    /// <summary>
    /// A job run once per index.
    /// </summary>
    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    /// <summary>
    /// Handle of a scheduled job; every job has already finished when it is returned.
    /// </summary>
    public partial struct JobHandle
    {

        public void Complete()
        {
        }
    }

    /// <summary>
    /// Run/Schedule for <see cref="IJob"/>: both execute the job at once.
    /// </summary>
    public static partial class IJobExtensions
    {
        public static void Run<T>(this T jobData) where T : struct, IJob => jobData.Execute();

        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            return default;
        }
    }

    /// <summary>
    /// Schedule for <see cref="IJobParallelFor"/>: executes every index at once, in order.
    /// </summary>
    public static partial class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++)
                jobData.Execute(i);
            return default;
        }
    }
}

namespace Unity.Burst
{
    /// <summary>
    /// Marks a job for the Burst compiler (a marker here).
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Assembly)]
    public sealed class BurstCompileAttribute : Attribute { }
}
