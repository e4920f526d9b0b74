// Stand-in for the Addressables package's operation handles (UnityEngine.ResourceManagement), not the package.
// Operations here finish at once, so a handle is done as soon as it is returned.
using System;
using System.Collections;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    /// <summary>The state shared by all copies of one handle.</summary>
    internal sealed class StandInOperation
    {
        internal object result;
        internal AsyncOperationStatus status;
        internal Exception exception;
        internal bool released;
        internal GameObject instance;
    }

    /// <summary>
    /// A finished load: Status, Result, OperationException. A default handle is not valid; Release makes
    /// every copy invalid. It is an IEnumerator that is already done, so a coroutine can yield it.
    /// </summary>
    public partial struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly StandInOperation op;

        internal AsyncOperationHandle(StandInOperation op)
        {
            this.op = op;
        }

        public TObject Result => op != null && op.result is TObject t ? t : default;
        public AsyncOperationStatus Status => op != null ? op.status : AsyncOperationStatus.None;
        public bool IsDone => op != null && op.status != AsyncOperationStatus.None;
        public Exception OperationException => op?.exception;
        public Task<TObject> Task => System.Threading.Tasks.Task.FromResult(Result);

        public bool IsValid() => op != null && !op.released;

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    /// <summary>Where a key's asset is found.</summary>
    public partial interface IResourceLocation
    {
    }
}
