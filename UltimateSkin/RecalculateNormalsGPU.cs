using UnityEngine;

namespace UltimateSkin
{
    /// <summary>
    /// GPU form of RecalculateNormals: the same passes (face normals with optional corner angles,
    /// per-vertex sums over the faces around each vertex, then the seam copies of the vertex map)
    /// run as kernels of the RecalculateNormalsGPU compute shader, in place on the normals of a
    /// raw 40-byte position/normal/tangent vertex buffer. The topology is uploaded once here.
    /// Throws when the shader or one of its kernels cannot be found.
    /// </summary>
    public class RecalculateNormalsGPU : ComputeShaderPasses
    {
        #region Fields

        protected int _quadNormalsKernel;
        protected int _triangleNormalsKernel;
        protected int _vertexNormalsKernel;
        protected int _mapVerticesKernel;

        protected int _quadCount;
        protected int _triangleCount;
        protected int _mapCount;

        #endregion

        #region Construction

        /// <summary>
        /// Takes the same topology arrays as RecalculateNormals. The offset arrays are only
        /// uploaded when useAngleWeighted is set; the map may be null.
        /// </summary>
        public RecalculateNormalsGPU(int[] quads, int[] vertQuads, int[] vertQuadsOffsets, int[] vertQuadsStartIndices, int[] vertQuadCounts,
            int[] triangles, int[] vertTriangles, int[] vertTrianglesOffsets, int[] vertTrianglesStartIndices, int[] vertTriangleCounts,
            Structs.VertexMap[] baseToUVVertexMap, bool useAngleWeighted)
            : base("RecalculateNormalsGPU")
        {
            string variant = useAngleWeighted ? "AngleWeighted" : "";
            _quadNormalsKernel = FindKernel("CalculateQuadNormals" + variant);
            _triangleNormalsKernel = FindKernel("CalculateTriangleNormals" + variant);
            _vertexNormalsKernel = FindKernel("CalculateVertexNormals" + variant);
            _mapVerticesKernel = FindKernel("MapVertices");

            _quadCount = quads.Length / Structs.indicesPerQuad;
            _triangleCount = triangles.Length / Structs.indicesPerTri;
            _mapCount = baseToUVVertexMap == null ? 0 : baseToUVVertexMap.Length;
            _shader.SetInt("quadCount", _quadCount);
            _shader.SetInt("triangleCount", _triangleCount);
            _shader.SetInt("mapCount", _mapCount);

            // face pass: index buffers in, one normal per face (and one angle per corner) out
            ComputeBuffer quadsGPU = Upload(quads);
            ComputeBuffer trianglesGPU = Upload(triangles);
            ComputeBuffer quadNormalsGPU = Create(_quadCount, 3 * sizeof(float));
            ComputeBuffer triangleNormalsGPU = Create(_triangleCount, 3 * sizeof(float));
            Bind(_quadNormalsKernel, "quads", quadsGPU);
            Bind(_quadNormalsKernel, "quadNormals", quadNormalsGPU);
            Bind(_triangleNormalsKernel, "triangles", trianglesGPU);
            Bind(_triangleNormalsKernel, "triangleNormals", triangleNormalsGPU);

            // vertex pass: sums the normals of the faces listed for each vertex
            Bind(_vertexNormalsKernel, "quadNormals", quadNormalsGPU);
            Bind(_vertexNormalsKernel, "triangleNormals", triangleNormalsGPU);
            Bind(_vertexNormalsKernel, "vertQuads", Upload(vertQuads));
            Bind(_vertexNormalsKernel, "vertQuadsStartIndices", Upload(vertQuadsStartIndices));
            Bind(_vertexNormalsKernel, "vertQuadCounts", Upload(vertQuadCounts));
            Bind(_vertexNormalsKernel, "vertTriangles", Upload(vertTriangles));
            Bind(_vertexNormalsKernel, "vertTrianglesStartIndices", Upload(vertTrianglesStartIndices));
            Bind(_vertexNormalsKernel, "vertTriangleCounts", Upload(vertTriangleCounts));

            if (useAngleWeighted)
            {
                ComputeBuffer quadAnglesGPU = Create(quads.Length, sizeof(float));
                ComputeBuffer triangleAnglesGPU = Create(triangles.Length, sizeof(float));
                Bind(_quadNormalsKernel, "quadAngles", quadAnglesGPU);
                Bind(_triangleNormalsKernel, "triangleAngles", triangleAnglesGPU);
                Bind(_vertexNormalsKernel, "quadAngles", quadAnglesGPU);
                Bind(_vertexNormalsKernel, "triangleAngles", triangleAnglesGPU);
                Bind(_vertexNormalsKernel, "vertQuadsOffsets", Upload(vertQuadsOffsets));
                Bind(_vertexNormalsKernel, "vertTrianglesOffsets", Upload(vertTrianglesOffsets));
            }

            if (_mapCount > 0)
            {
                ComputeBuffer mapGPU = Create(_mapCount, 2 * sizeof(int));
                mapGPU.SetData(baseToUVVertexMap);
                Bind(_mapVerticesKernel, "baseToUVVertexMap", mapGPU);
            }
        }

        #endregion

        #region Processing

        /// <summary>
        /// Recomputes the normals of the vertex buffer from its positions. The passes are
        /// dispatched in order, so each kernel sees the results of the one before.
        /// </summary>
        public void RecalculateNormals(GraphicsBuffer vertexDataBuffer)
        {
            int vertexCount = vertexDataBuffer.count;
            _shader.SetInt("vertexCount", vertexCount);

            if (_quadCount > 0)
            {
                Dispatch(_quadNormalsKernel, vertexDataBuffer, _quadCount);
            }
            if (_triangleCount > 0)
            {
                Dispatch(_triangleNormalsKernel, vertexDataBuffer, _triangleCount);
            }

            Dispatch(_vertexNormalsKernel, vertexDataBuffer, vertexCount);

            // seam copies last, so they take the finished normals
            if (_mapCount > 0)
            {
                Dispatch(_mapVerticesKernel, vertexDataBuffer, _mapCount);
            }
        }

        #endregion
    }
}
