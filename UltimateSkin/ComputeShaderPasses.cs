using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateSkin
{
    /// <summary>
    /// What RecalculateNormalsGPU and RecalculateTangentsGPU share: the compute shader loaded by
    /// name from Resources, its kernels, and the buffers made for it, which Release frees.
    /// Throws when the shader or one of its kernels cannot be found.
    /// </summary>
    public abstract class ComputeShaderPasses
    {
        #region Fields

        protected const int threadGroupSize = 64;

        protected readonly string _shaderName;
        protected ComputeShader _shader;

        /// <summary>
        /// Every buffer made here, so Release frees them all.
        /// </summary>
        protected readonly List<ComputeBuffer> _buffers = new List<ComputeBuffer>();

        #endregion

        #region Construction

        protected ComputeShaderPasses(string shaderName)
        {
            _shaderName = shaderName;
            _shader = Resources.Load<ComputeShader>(shaderName);
            if (_shader == null)
            {
                throw new Exception(shaderName + " compute shader could not be found");
            }
        }

        #endregion

        #region Processing

        /// <summary>
        /// Frees every buffer; the object cannot be used afterwards.
        /// </summary>
        public void Release()
        {
            foreach (ComputeBuffer buffer in _buffers)
            {
                buffer.Release();
            }
            _buffers.Clear();
        }

        #endregion

        #region Helpers

        protected int FindKernel(string name)
        {
            int kernel = _shader.FindKernel(name);
            if (kernel == -1)
            {
                throw new Exception(name + " kernel not found in " + _shaderName + " compute shader");
            }
            return kernel;
        }

        protected void Bind(int kernel, string name, ComputeBuffer buffer) => _shader.SetBuffer(kernel, name, buffer);

        /// <summary>
        /// A buffer of at least one element (a compute buffer cannot be empty).
        /// </summary>
        protected ComputeBuffer Create(int count, int stride)
        {
            ComputeBuffer buffer = new ComputeBuffer(Math.Max(count, 1), stride);
            _buffers.Add(buffer);
            return buffer;
        }

        protected ComputeBuffer Upload(int[] data)
        {
            ComputeBuffer buffer = Create(data.Length, sizeof(int));
            if (data.Length > 0)
            {
                buffer.SetData(data);
            }
            return buffer;
        }

        protected static int ThreadGroups(int count) => (count + threadGroupSize - 1) / threadGroupSize;

        /// <summary>
        /// Runs the kernel over count items, on the vertex buffer.
        /// </summary>
        protected void Dispatch(int kernel, GraphicsBuffer vertexDataBuffer, int count)
        {
            _shader.SetBuffer(kernel, "vertexData", vertexDataBuffer);
            _shader.Dispatch(kernel, ThreadGroups(count), 1, 1);
        }

        #endregion
    }
}
