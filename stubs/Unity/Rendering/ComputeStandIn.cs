// Stand-in for the engine's compute shaders and GPU buffers (not the engine): buffers are plain
// data, nothing is compiled or dispatched (SystemInfo.supportsComputeShaders is false), and
// Resources holds no compute shader, so the code's GPU paths are never reached.
namespace UnityEngine
{
    public partial class ComputeBuffer
    {
        public int count { get; }
        public int stride { get; }

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
            this.stride = stride;
            data = new byte[count * stride];
        }

        public void SetData<T>(T[] values) where T : struct => System.Runtime.InteropServices.MemoryMarshal.AsBytes<T>(values).CopyTo(data);
        public void Release() { }
    }

    public partial class GraphicsBuffer
    {
        public int count { get; }
        public int stride { get; }
    }

    public partial class ComputeShader : Object
    {
        /// <summary>No kernel is compiled here, so none is found.</summary>
        public int FindKernel(string name) => -1;
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { }
        public void SetBuffer(int kernelIndex, string name, GraphicsBuffer buffer) { }
        public void SetInt(string name, int val) { }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }

    public static partial class Resources
    {
        /// <summary>The repo ships no assets, so nothing is found.</summary>
        public static T Load<T>(string path) where T : Object => null;
    }
}
