// Stand-in for the engine's GPU buffers and compute shaders (not the engine): buffers hold their
// bytes as plain data, compute shaders find their kernels by name, and nothing is dispatched
// (SystemInfo.supportsComputeShaders is false).
using System;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    public partial class ComputeBuffer
    {
        internal byte[] data;

        public int count { get; }
        public int stride { get; }

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
            this.stride = stride;
            data = new byte[count * stride];
        }

        public void SetData<T>(T[] values) where T : struct => MemoryMarshal.AsBytes<T>(values).CopyTo(data);

        public void SetData<T>(NativeArray<T> values) where T : struct
        {
            T[] a = new T[values.Length];
            for (int i = 0; i < a.Length; i++) a[i] = values[i];
            SetData(a);
        }

        public void GetData<T>(T[] values, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct
            => MemoryMarshal.Cast<byte, T>(data).Slice(computeBufferStartIndex, count).CopyTo(values.AsSpan(managedBufferStartIndex));

        public void Release() { }
    }

    public partial class GraphicsBuffer
    {
        [Flags]
        public enum Target
        {
            Vertex = 1, CopySource = 4, CopyDestination = 8, Raw = 32,
        }

        public int count { get; }
        public int stride { get; }

        public GraphicsBuffer(Target target, int count, int stride)
        {
            this.count = count;
            this.stride = stride;
        }

        public void Release() { }
    }

    public partial class ComputeShader : Object
    {
        readonly System.Collections.Generic.List<string> kernels = new System.Collections.Generic.List<string>();

        /// <summary>No program is compiled here: each kernel name asked for gets the next index, and a dispatch does nothing.</summary>
        public int FindKernel(string name)
        {
            if (!kernels.Contains(name)) kernels.Add(name);
            return kernels.IndexOf(name);
        }
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { }
        public void SetBuffer(int kernelIndex, string name, GraphicsBuffer buffer) { }
        public void SetFloat(string name, float val) { }
        public void SetInt(string name, int val) { }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>With no GPU, a readback is complete at once and holds the buffer's bytes.</summary>
    public partial struct AsyncGPUReadbackRequest
    {
        readonly byte[] data;
        internal AsyncGPUReadbackRequest(byte[] data) { this.data = data; }

        public bool done => true;
        public bool hasError => data == null;

        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
            => new NativeArray<T>(MemoryMarshal.Cast<byte, T>(data).ToArray(), Allocator.Temp);
    }

    public static partial class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(ComputeBuffer src) => new AsyncGPUReadbackRequest((byte[])src.data.Clone());
    }
}
