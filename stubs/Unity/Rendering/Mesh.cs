// Stand-in for the engine's Mesh (not the engine): vertex attributes, submeshes, skin and blend shapes
// held as plain data. Nothing is uploaded or drawn. Every change replaces the stored arrays, so a
// copy made by Instantiate never shares edits with its source.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    /// <summary>Legacy four-bone weight.</summary>
    public partial struct BoneWeight
    {
        public float weight0, weight1, weight2, weight3;
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
    }

    public partial class Mesh : Object
    {
        // Attributes by VertexAttribute value (Position .. TexCoord7), with their float dimensions.
        Vector4[][] attributes = new Vector4[12][];
        int[] dimensions = { 3, 3, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 };
        (int[] indices, MeshTopology topology)[] subMeshes = { (new int[0], MeshTopology.Triangles) };
        byte[] bonesPerVertexData = new byte[0];
        BoneWeight1[] boneWeightsData = new BoneWeight1[0];
        Matrix4x4[] bindposesData = new Matrix4x4[0];
        List<(string name, List<(float weight, Vector3[] dv, Vector3[] dn, Vector3[] dt)> frames)> blendShapes = new();

        public Bounds bounds { get; set; }
        public IndexFormat indexFormat { get; set; }
        public GraphicsBuffer.Target vertexBufferTarget { get; set; } = GraphicsBuffer.Target.Vertex;

        #region Attribute helpers
        static float Component(Vector4 v, int k) => k == 0 ? v.x : k == 1 ? v.y : k == 2 ? v.z : v.w;

        static void SetComponent(ref Vector4 v, int k, float f)
        {
            if (k == 0) v.x = f; else if (k == 1) v.y = f; else if (k == 2) v.z = f; else v.w = f;
        }

        T[] Get<T>(int attribute, Func<Vector4, T> convert)
        {
            Vector4[] a = attributes[attribute];
            return a == null ? new T[0] : Array.ConvertAll(a, v => convert(v));
        }

        void Set<T>(int attribute, IList<T> values, int start, int length, Func<T, Vector4> convert, int dimension = -1)
        {
            if (dimension > 0) dimensions[attribute] = dimension;
            if (values == null || values.Count == 0) { attributes[attribute] = null; return; }
            Vector4[] a = new Vector4[attribute == 0 && start == 0 ? length : Math.Max(vertexCount, start + length)];
            if (attributes[attribute] != null) Array.Copy(attributes[attribute], a, Math.Min(a.Length, attributes[attribute].Length));
            for (int i = 0; i < length; i++) a[start + i] = convert(values[i]);
            attributes[attribute] = a;
        }

        void SetPositions(IList<Vector3> values, int start, int length, MeshUpdateFlags flags)
        {
            Set(0, values, start, length, v => (Vector4)v);
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) RecalculateBounds();
        }

        static IList<T> List<T>(NativeArray<T> data) where T : struct
        {
            T[] a = new T[data.Length];
            for (int i = 0; i < a.Length; i++) a[i] = data[i];
            return a;
        }

        static Vector4 FromColor(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        #endregion

        #region Vertex attributes
        public int vertexCount => attributes[0] == null ? 0 : attributes[0].Length;

        public Vector3[] vertices
        {
            get => Get(0, v => (Vector3)v);
            set => SetPositions(value, 0, value == null ? 0 : value.Length, 0);
        }
        public Vector3[] normals { get => Get(1, v => (Vector3)v); set => Set(1, value, 0, value?.Length ?? 0, v => (Vector4)v); }
        public Vector4[] tangents { get => Get(2, v => v); set => Set(2, value, 0, value?.Length ?? 0, v => v); }
        public Color[] colors
        {
            get => Get(3, v => new Color(v.x, v.y, v.z, v.w));
            set => Set(3, value, 0, value?.Length ?? 0, FromColor);
        }
        public Vector2[] uv { get => GetUV(0); set => SetUV(0, value); }
        public Vector2[] uv2 { get => GetUV(1); set => SetUV(1, value); }
        public Vector2[] uv3 { get => GetUV(2); set => SetUV(2, value); }
        public Vector2[] uv4 { get => GetUV(3); set => SetUV(3, value); }
        public Vector2[] uv5 { get => GetUV(4); set => SetUV(4, value); }
        public Vector2[] uv6 { get => GetUV(5); set => SetUV(5, value); }
        public Vector2[] uv7 { get => GetUV(6); set => SetUV(6, value); }
        public Vector2[] uv8 { get => GetUV(7); set => SetUV(7, value); }
        Vector2[] GetUV(int channel) => Get(4 + channel, v => (Vector2)v);
        void SetUV(int channel, Vector2[] value) => Set(4 + channel, value, 0, value?.Length ?? 0, v => (Vector4)v, 2);

        public void SetVertices(List<Vector3> inVertices) => SetPositions(inVertices, 0, inVertices.Count, 0);
        public void SetVertices(Vector3[] inVertices, int start, int length, MeshUpdateFlags flags = 0) => SetPositions(inVertices, start, length, flags);
        public void SetVertices(NativeArray<Vector3> inVertices, int start, int length, MeshUpdateFlags flags = 0) => SetPositions(List(inVertices), start, length, flags);
        public void SetNormals(Vector3[] inNormals, int start, int length, MeshUpdateFlags flags = 0) => Set(1, inNormals, start, length, v => (Vector4)v);
        public void SetNormals(NativeArray<Vector3> inNormals, int start, int length, MeshUpdateFlags flags = 0) => Set(1, List(inNormals), start, length, v => (Vector4)v);
        public void SetTangents(Vector4[] inTangents, int start, int length, MeshUpdateFlags flags = 0) => Set(2, inTangents, start, length, v => v);
        public void SetTangents(NativeArray<Vector4> inTangents, int start, int length, MeshUpdateFlags flags = 0) => Set(2, List(inTangents), start, length, v => v);
        public void SetUVs(int channel, Vector3[] uvs) => Set(4 + channel, uvs, 0, uvs.Length, v => (Vector4)v, 3);
        public void SetUVs(int channel, NativeArray<Vector3> uvs) => Set(4 + channel, List(uvs), 0, uvs.Length, v => (Vector4)v, 3);

        public void RecalculateBounds()
        {
            Vector4[] p = attributes[0];
            if (p == null || p.Length == 0) { bounds = default; return; }
            Bounds b = new Bounds((Vector3)p[0], Vector3.zero);
            foreach (Vector4 v in p) b.Encapsulate((Vector3)v);
            bounds = b;
        }

        public void Clear()
        {
            attributes = new Vector4[12][];
            subMeshes = new[] { (new int[0], MeshTopology.Triangles) };
            bonesPerVertexData = new byte[0];
            boneWeightsData = new BoneWeight1[0];
            blendShapes = new();
        }
        #endregion

        #region Vertex buffers
        /// <summary>
        /// Streams follow the engine's layout: a skinned mesh keeps position, normal and tangent in
        /// stream 0 and its other attributes in stream 1; any other mesh keeps all in stream 0.
        /// </summary>
        int StreamOf(int attribute) => attribute > 2 && bonesPerVertexData.Length > 0 ? 1 : 0;

        public VertexAttributeDescriptor[] GetVertexAttributes()
        {
            List<VertexAttributeDescriptor> list = new List<VertexAttributeDescriptor>();
            for (int a = 0; a < attributes.Length; a++)
            {
                if (attributes[a] != null)
                    list.Add(new VertexAttributeDescriptor((VertexAttribute)a, VertexAttributeFormat.Float32, dimensions[a], StreamOf(a)));
            }
            return list.ToArray();
        }

        int StreamStride(int stream)
        {
            int floats = 0;
            for (int a = 0; a < attributes.Length; a++)
                if (attributes[a] != null && StreamOf(a) == stream) floats += dimensions[a];
            return floats;
        }

        float[] ReadStream(int stream)
        {
            int stride = StreamStride(stream), n = vertexCount;
            float[] data = new float[stride * n];
            for (int v = 0, o = 0; v < n; v++)
                for (int a = 0; a < attributes.Length; a++)
                    if (attributes[a] != null && StreamOf(a) == stream)
                        for (int k = 0; k < dimensions[a]; k++) data[o++] = Component(attributes[a][v], k);
            return data;
        }

        public GraphicsBuffer GetVertexBuffer(int index) => new GraphicsBuffer(vertexBufferTarget, vertexCount, StreamStride(index) * sizeof(float));

        /// <summary>Writes vertices laid out as the stream is into the mesh's attributes.</summary>
        public void SetVertexBufferData<T>(NativeArray<T> data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = 0) where T : struct
        {
            T[] items = new T[count];
            for (int i = 0; i < count; i++) items[i] = data[dataStart + i];
            ReadOnlySpan<float> f = MemoryMarshal.Cast<T, float>(items);
            int stride = StreamStride(stream);
            for (int a = 0; a < attributes.Length; a++)
                if (attributes[a] != null) attributes[a] = (Vector4[])attributes[a].Clone();
            for (int v = 0, o = 0; v < count; v++)
                for (int a = 0; a < attributes.Length; a++)
                    if (attributes[a] != null && StreamOf(a) == stream)
                        for (int k = 0; k < dimensions[a]; k++) SetComponent(ref attributes[a][meshBufferStart + v], k, f[o++]);
        }

        public static MeshDataArray AcquireReadOnlyMeshData(Mesh mesh) => new MeshDataArray(mesh);

        public partial struct MeshDataArray : IDisposable
        {
            readonly Mesh mesh;
            internal MeshDataArray(Mesh mesh) { this.mesh = mesh; }
            public MeshData this[int index] => new MeshData(mesh);
            public void Dispose() { }
        }

        public partial struct MeshData
        {
            readonly Mesh mesh;
            internal MeshData(Mesh mesh) { this.mesh = mesh; }

            public NativeArray<T> GetVertexData<T>(int stream = 0) where T : struct
                => new NativeArray<T>(MemoryMarshal.Cast<float, T>(mesh.ReadStream(stream)).ToArray(), Allocator.Temp);
        }
        #endregion

        #region Submeshes
        public int subMeshCount
        {
            get => subMeshes.Length;
            set
            {
                var s = new (int[], MeshTopology)[value];
                for (int i = 0; i < value; i++) s[i] = i < subMeshes.Length ? subMeshes[i] : (new int[0], MeshTopology.Triangles);
                subMeshes = s;
            }
        }

        public MeshTopology GetTopology(int submesh) => subMeshes[submesh].topology;
        public int[] GetIndices(int submesh) => (int[])subMeshes[submesh].indices.Clone();

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (submesh >= subMeshes.Length) subMeshCount = submesh + 1;
            var s = ((int, MeshTopology)[])subMeshes.Clone();
            s[submesh] = (Array.ConvertAll(indices, i => i + baseVertex), topology);
            subMeshes = s;
        }

        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
            => SetIndices(indices.ToArray(), topology, submesh, calculateBounds, baseVertex);

        /// <summary>Triangles of a submesh; a quad (a, b, c, d) gives (a, b, c) and (a, c, d).</summary>
        public int[] GetTriangles(int submesh)
        {
            var (indices, topology) = subMeshes[submesh];
            if (topology == MeshTopology.Triangles) return (int[])indices.Clone();
            if (topology != MeshTopology.Quads) return new int[0];
            int[] t = new int[indices.Length / 4 * 6];
            for (int q = 0, o = 0; q + 3 < indices.Length; q += 4)
            {
                t[o++] = indices[q]; t[o++] = indices[q + 1]; t[o++] = indices[q + 2];
                t[o++] = indices[q]; t[o++] = indices[q + 2]; t[o++] = indices[q + 3];
            }
            return t;
        }

        public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh);

        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                for (int i = 0; i < subMeshes.Length; i++) all.AddRange(GetTriangles(i));
                return all.ToArray();
            }
            set
            {
                subMeshes = new (int[], MeshTopology)[0];
                SetIndices(value, MeshTopology.Triangles, 0);
            }
        }
        #endregion

        #region Skin
        public NativeArray<byte> GetBonesPerVertex() => new NativeArray<byte>(bonesPerVertexData, Allocator.Temp);
        public NativeArray<BoneWeight1> GetAllBoneWeights() => new NativeArray<BoneWeight1>(boneWeightsData, Allocator.Temp);

        public void SetBoneWeights(NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> weights)
        {
            bonesPerVertexData = (byte[])List(bonesPerVertex);
            boneWeightsData = (BoneWeight1[])List(weights);
        }

        public Matrix4x4[] bindposes { get => (Matrix4x4[])bindposesData.Clone(); set => bindposesData = (Matrix4x4[])value.Clone(); }

        /// <summary>The first four weights of each vertex, in the legacy form.</summary>
        public BoneWeight[] boneWeights
        {
            get
            {
                BoneWeight[] result = new BoneWeight[bonesPerVertexData.Length];
                for (int v = 0, o = 0; v < result.Length; o += bonesPerVertexData[v++])
                {
                    BoneWeight1 W(int k) => k < bonesPerVertexData[v] ? boneWeightsData[o + k] : default;
                    result[v] = new BoneWeight
                    {
                        boneIndex0 = W(0).boneIndex, weight0 = W(0).weight, boneIndex1 = W(1).boneIndex, weight1 = W(1).weight,
                        boneIndex2 = W(2).boneIndex, weight2 = W(2).weight, boneIndex3 = W(3).boneIndex, weight3 = W(3).weight,
                    };
                }
                return result;
            }
        }
        #endregion

        #region Blend shapes
        public int blendShapeCount => blendShapes.Count;
        public string GetBlendShapeName(int shapeIndex) => blendShapes[shapeIndex].name;
        public int GetBlendShapeFrameCount(int shapeIndex) => blendShapes[shapeIndex].frames.Count;
        public float GetBlendShapeFrameWeight(int shapeIndex, int frameIndex) => blendShapes[shapeIndex].frames[frameIndex].weight;

        public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            var f = blendShapes[shapeIndex].frames[frameIndex];
            void Copy(Vector3[] from, Vector3[] to)
            {
                if (to != null) { if (from != null) Array.Copy(from, to, from.Length); else Array.Clear(to); }
            }
            Copy(f.dv, deltaVertices);
            Copy(f.dn, deltaNormals);
            Copy(f.dt, deltaTangents);
        }

        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            var shapes = new List<(string, List<(float, Vector3[], Vector3[], Vector3[])>)>(blendShapes);
            int i = shapes.FindIndex(s => s.Item1 == shapeName);
            var frames = i < 0 ? new List<(float, Vector3[], Vector3[], Vector3[])>() : new List<(float, Vector3[], Vector3[], Vector3[])>(shapes[i].Item2);
            frames.Add((frameWeight, (Vector3[])deltaVertices?.Clone(), (Vector3[])deltaNormals?.Clone(), (Vector3[])deltaTangents?.Clone()));
            if (i < 0) shapes.Add((shapeName, frames)); else shapes[i] = (shapeName, frames);
            blendShapes = shapes;
        }
        #endregion
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }

    [Flags]
    public enum MeshUpdateFlags
    {
        Default = 0, DontValidateIndices = 1, DontResetBoneBounds = 2, DontNotifyMeshUsers = 4, DontRecalculateBounds = 8,
    }

    public enum VertexAttribute
    {
        Position, Normal, Tangent, Color, TexCoord0, TexCoord1, TexCoord2, TexCoord3, TexCoord4, TexCoord5, TexCoord6, TexCoord7,
        BlendWeight, BlendIndices,
    }

    public enum VertexAttributeFormat { Float32, Float16, UNorm8, SNorm8, UNorm16, SNorm16, UInt8, SInt8, UInt16, SInt16, UInt32, SInt32 }

    public partial struct VertexAttributeDescriptor
    {
        public VertexAttribute attribute { get; set; }
        public VertexAttributeFormat format { get; set; }
        public int dimension { get; set; }
        public int stream { get; set; }

        public VertexAttributeDescriptor(VertexAttribute attribute = VertexAttribute.Position, VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3, int stream = 0)
        {
            this.attribute = attribute;
            this.format = format;
            this.dimension = dimension;
            this.stream = stream;
        }
    }
}
