// Stand-in for the Collections package's NativeArray (a managed buffer shared by every copy), not the package itself.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    /// <summary>
    /// How long a native allocation lives (recorded only: the buffer is managed memory).
    /// </summary>
    public enum Allocator
    {
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }

    /// <summary>
    /// Whether a new buffer is cleared (managed buffers always are).
    /// </summary>
    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1
    }

    /// <summary>
    /// Fixed-length array whose copies share one buffer, so a job's writes land in the caller's array.
    /// Access after Dispose throws, as the engine's safety checks do.
    /// </summary>
    public partial struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        private sealed class Buffer
        {
            public T[] items;
        }

        private Buffer m_Buffer;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0)
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            m_Buffer = new Buffer { items = new T[length] };
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            if (array == null)
                throw new ArgumentNullException(nameof(array));
            m_Buffer = new Buffer { items = (T[])array.Clone() };
        }

        public NativeArray(NativeArray<T> array, Allocator allocator)
        {
            m_Buffer = new Buffer { items = (T[])array.Items.Clone() };
        }

        private T[] Items => m_Buffer?.items ?? throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");

        public bool IsCreated => m_Buffer != null;
        public int Length => Items.Length;

        public T this[int index]
        {
            get => Items[index];
            set => Items[index] = value;
        }

        /// <summary>
        /// Frees the buffer for every copy; this copy no longer counts as created.
        /// </summary>
        public void Dispose()
        {
            if (m_Buffer == null || m_Buffer.items == null)
                throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");
            m_Buffer.items = null;
            m_Buffer = null;
        }


        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Equals(NativeArray<T> other) => m_Buffer == other.m_Buffer;
        public override bool Equals(object obj) => obj is NativeArray<T> other && Equals(other);
        public override int GetHashCode() => m_Buffer == null ? 0 : m_Buffer.GetHashCode();
    }

    /// <summary>
    /// Marks a job field as only read (a marker here).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute { }

    /// <summary>
    /// Marks a job field as only written (a marker here).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class WriteOnlyAttribute : Attribute { }

    /// <summary>
    /// Allows a parallel job to write outside its own index (a marker here).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }
}
