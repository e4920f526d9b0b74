using UnityEngine;

namespace UltimateSkin
{
    /// <summary>
    /// GPU form of RecalculateTangents: per-face sdir/tdir from positions and UVs, then per vertex
    /// the sums over its faces, orthogonalized against the vertex normal, with the handedness in
    /// w. The kernels of the RecalculateTangentsGPU compute shader work in place on the tangents
    /// of a raw 40-byte position/normal/tangent vertex buffer. The topology and UVs are uploaded
    /// once here. Throws when the shader or one of its kernels cannot be found.
    /// </summary>
    public class RecalculateTangentsGPU : ComputeShaderPasses
    {
        #region Fields

        protected int _quadTangentDirsKernel;
        protected int _triangleTangentDirsKernel;
        protected int _vertexTangentsKernel;

        protected int _quadCount;
        protected int _triangleCount;

        #endregion

        #region Construction

        /// <summary>
        /// Takes the same topology arrays and UVs as RecalculateTangents.
        /// </summary>
        public RecalculateTangentsGPU(int[] quads, int[] vertQuads, int[] vertQuadsStartIndices, int[] vertQuadCounts,
            int[] triangles, int[] vertTriangles, int[] vertTrianglesStartIndices, int[] vertTriangleCounts, Vector2[] uvs)
            : base("RecalculateTangentsGPU")
        {
            _quadTangentDirsKernel = FindKernel("CalculateQuadTangentDirs");
            _triangleTangentDirsKernel = FindKernel("CalculateTriangleTangentDirs");
            _vertexTangentsKernel = FindKernel("CalculateVertexTangents");

            _quadCount = quads.Length / Structs.indicesPerQuad;
            _triangleCount = triangles.Length / Structs.indicesPerTri;
            _shader.SetInt("quadCount", _quadCount);
            _shader.SetInt("triangleCount", _triangleCount);

            // face pass: one sdir and one tdir (two float3) per face
            ComputeBuffer uvsGPU = Create(uvs.Length, 2 * sizeof(float));
            if (uvs.Length > 0)
            {
                uvsGPU.SetData(uvs);
            }
            ComputeBuffer quadTangentDirsGPU = Create(_quadCount, 6 * sizeof(float));
            ComputeBuffer triangleTangentDirsGPU = Create(_triangleCount, 6 * sizeof(float));
            Bind(_quadTangentDirsKernel, "uvs", uvsGPU);
            Bind(_quadTangentDirsKernel, "quads", Upload(quads));
            Bind(_quadTangentDirsKernel, "quadTangentDirs", quadTangentDirsGPU);
            Bind(_triangleTangentDirsKernel, "uvs", uvsGPU);
            Bind(_triangleTangentDirsKernel, "triangles", Upload(triangles));
            Bind(_triangleTangentDirsKernel, "triangleTangentDirs", triangleTangentDirsGPU);

            // vertex pass: sums the directions of the faces listed for each vertex
            Bind(_vertexTangentsKernel, "quadTangentDirs", quadTangentDirsGPU);
            Bind(_vertexTangentsKernel, "triangleTangentDirs", triangleTangentDirsGPU);
            Bind(_vertexTangentsKernel, "vertQuads", Upload(vertQuads));
            Bind(_vertexTangentsKernel, "vertQuadsStartIndices", Upload(vertQuadsStartIndices));
            Bind(_vertexTangentsKernel, "vertQuadCounts", Upload(vertQuadCounts));
            Bind(_vertexTangentsKernel, "vertTriangles", Upload(vertTriangles));
            Bind(_vertexTangentsKernel, "vertTrianglesStartIndices", Upload(vertTrianglesStartIndices));
            Bind(_vertexTangentsKernel, "vertTriangleCounts", Upload(vertTriangleCounts));
        }

        #endregion

        #region Processing

        /// <summary>
        /// Recomputes the tangents of the vertex buffer from its positions and normals. The
        /// face passes are dispatched before the vertex pass that reads them.
        /// </summary>
        public void RecalculateTangents(GraphicsBuffer vertexDataBuffer)
        {
            int vertexCount = vertexDataBuffer.count;
            _shader.SetInt("vertexCount", vertexCount);

            if (_quadCount > 0)
            {
                Dispatch(_quadTangentDirsKernel, vertexDataBuffer, _quadCount);
            }
            if (_triangleCount > 0)
            {
                Dispatch(_triangleTangentDirsKernel, vertexDataBuffer, _triangleCount);
            }

            Dispatch(_vertexTangentsKernel, vertexDataBuffer, vertexCount);
        }

        #endregion
    }
}
