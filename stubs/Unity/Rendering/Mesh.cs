// Stand-in for the engine's Mesh (not the engine): vertex attributes, submeshes, skin and blend shapes
// held as plain data in serializable fields (so Instantiate copies them). Nothing is uploaded or drawn.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4 }

    public partial class Mesh : Object
    {
        [Serializable] class Channel { public Vector4[] data; public int dimension; }
        [Serializable] class SubMesh { public int[] indices = new int[0]; public MeshTopology topology; }
        [Serializable] class Frame { public float weight; public Vector3[] dv, dn, dt; }
        [Serializable] class BlendShape { public string name; public List<Frame> frames = new List<Frame>(); }

        static readonly int[] defaultDimensions = { 3, 3, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 };

        // Attributes by VertexAttribute value (Position .. TexCoord7); null where absent.
        Channel[] channels = new Channel[12];
        SubMesh[] subMeshes = { new SubMesh() };
        byte[] bonesPerVertexData = new byte[0];
        BoneWeight1[] boneWeightsData = new BoneWeight1[0];
        Matrix4x4[] bindposesData = new Matrix4x4[0];
        List<BlendShape> blendShapes = new List<BlendShape>();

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
            => channels[attribute] == null ? new T[0] : Array.ConvertAll(channels[attribute].data, v => convert(v));

        /// <summary>Writes values[0..length) at start; an empty list removes the attribute.</summary>
        void Set<T>(int attribute, IList<T> values, int start, int length, Func<T, Vector4> convert, int dimension = 0)
        {
            if (values == null || values.Count == 0) { channels[attribute] = null; return; }
            Channel c = channels[attribute] ??= new Channel { dimension = defaultDimensions[attribute] };
            if (dimension > 0) c.dimension = dimension;
            // A normal, tangent, colour or UV array of a length other than vertexCount is still
            // taken here, and the channel spans max(vertexCount, start + length) with old values
            // kept past the array. Unity rejects a whole-array set whose length does not match the
            // vertex count.
            int size = attribute == 0 && start == 0 ? length : Math.Max(vertexCount, start + length);
            Vector4[] a = new Vector4[size];
            if (c.data != null) Array.Copy(c.data, a, Math.Min(size, c.data.Length));
            for (int i = 0; i < length; i++) a[start + i] = convert(values[i]);
            c.data = a;
        }

        void SetPositions(IList<Vector3> values, int start, int length, MeshUpdateFlags flags)
        {
            Set(0, values, start, length, v => (Vector4)v);
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) RecalculateBounds();
        }

        static T[] ToArray<T>(NativeArray<T> data) where T : struct
        {
            T[] a = new T[data.Length];
            for (int i = 0; i < a.Length; i++) a[i] = data[i];
            return a;
        }
        #endregion

        #region Vertex attributes
        public int vertexCount => channels[0] == null ? 0 : channels[0].data.Length;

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
            set => Set(3, value, 0, value?.Length ?? 0, c => new Vector4(c.r, c.g, c.b, c.a));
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
        public void SetVertices(NativeArray<Vector3> inVertices, int start, int length, MeshUpdateFlags flags = 0) => SetPositions(ToArray(inVertices), start, length, flags);
        public void SetNormals(Vector3[] inNormals, int start, int length, MeshUpdateFlags flags = 0) => Set(1, inNormals, start, length, v => (Vector4)v);
        public void SetNormals(NativeArray<Vector3> inNormals, int start, int length, MeshUpdateFlags flags = 0) => Set(1, ToArray(inNormals), start, length, v => (Vector4)v);
        public void SetTangents(Vector4[] inTangents, int start, int length, MeshUpdateFlags flags = 0) => Set(2, inTangents, start, length, v => v);
        public void SetTangents(NativeArray<Vector4> inTangents, int start, int length, MeshUpdateFlags flags = 0) => Set(2, ToArray(inTangents), start, length, v => v);
        public void SetUVs(int channel, Vector3[] uvs) => Set(4 + channel, uvs, 0, uvs.Length, v => (Vector4)v, 3);
        public void SetUVs(int channel, NativeArray<Vector3> uvs) => Set(4 + channel, ToArray(uvs), 0, uvs.Length, v => (Vector4)v, 3);

        void RecalculateBounds()
        {
            Vector3[] p = vertices;
            Bounds b = new Bounds(p.Length > 0 ? p[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 v in p) b.Encapsulate(v);
            bounds = b;
        }

        public void Clear()
        {
            channels = new Channel[12];
            subMeshes = new[] { new SubMesh() };
            bonesPerVertexData = new byte[0];
            boneWeightsData = new BoneWeight1[0];
            blendShapes = new List<BlendShape>();
        }
        #endregion

        #region Vertex buffers
        /// <summary>
        /// Streams follow the engine's layout: a skinned mesh keeps position, normal and tangent in
        /// stream 0 and its other attributes in stream 1; any other mesh keeps all in stream 0.
        /// </summary>
        int StreamOf(int attribute) => attribute > 2 && bonesPerVertexData.Length > 0 ? 1 : 0;

        IEnumerable<int> StreamAttributes(int stream)
        {
            for (int a = 0; a < channels.Length; a++)
                if (channels[a] != null && StreamOf(a) == stream) yield return a;
        }

        int StreamFloats(int stream)
        {
            int floats = 0;
            foreach (int a in StreamAttributes(stream)) floats += channels[a].dimension;
            return floats;
        }

        public VertexAttributeDescriptor[] GetVertexAttributes()
        {
            List<VertexAttributeDescriptor> list = new List<VertexAttributeDescriptor>();
            for (int a = 0; a < channels.Length; a++)
                if (channels[a] != null)
                    list.Add(new VertexAttributeDescriptor((VertexAttribute)a, VertexAttributeFormat.Float32, channels[a].dimension, StreamOf(a)));
            return list.ToArray();
        }

        /// <summary>The stream's vertices, interleaved as the engine lays them out.</summary>
        float[] ReadStream(int stream)
        {
            float[] data = new float[StreamFloats(stream) * vertexCount];
            for (int v = 0, o = 0; v < vertexCount; v++)
                foreach (int a in StreamAttributes(stream))
                    for (int k = 0; k < channels[a].dimension; k++) data[o++] = Component(channels[a].data[v], k);
            return data;
        }

        /// <summary>
        /// The returned buffer carries only count and stride, with no copy of the vertex data.
        /// Unity returns the mesh's own GPU vertex buffer, so here the data has to be read through
        /// AcquireReadOnlyMeshData.
        /// </summary>
        public GraphicsBuffer GetVertexBuffer(int index) => new GraphicsBuffer(vertexBufferTarget, vertexCount, StreamFloats(index) * sizeof(float));

        /// <summary>Writes vertices laid out as the stream is into the mesh's attributes.</summary>
        public void SetVertexBufferData<T>(NativeArray<T> data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = 0) where T : struct
        {
            T[] items = new T[count];
            for (int i = 0; i < count; i++) items[i] = data[dataStart + i];
            ReadOnlySpan<float> f = MemoryMarshal.Cast<T, float>(items);
            for (int v = 0, o = 0; v < count; v++)
                foreach (int a in StreamAttributes(stream))
                    for (int k = 0; k < channels[a].dimension; k++) SetComponent(ref channels[a].data[meshBufferStart + v], k, f[o++]);
        }

        public static MeshDataArray AcquireReadOnlyMeshData(Mesh mesh) => new MeshDataArray(mesh);

        public partial struct MeshDataArray : IDisposable
        {
            readonly Mesh mesh;
            internal MeshDataArray(Mesh mesh) { this.mesh = mesh; }
            /// <summary>
            /// Any index gives the one mesh here, while Unity's array from one mesh holds a single
            /// element and treats any other index as out of range.
            /// </summary>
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
                SubMesh[] s = new SubMesh[value];
                for (int i = 0; i < value; i++) s[i] = i < subMeshes.Length ? subMeshes[i] : new SubMesh();
                subMeshes = s;
            }
        }

        public MeshTopology GetTopology(int submesh) => subMeshes[submesh].topology;
        public int[] GetIndices(int submesh) => (int[])subMeshes[submesh].indices.Clone();

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            // A submesh index past the end grows subMeshCount here, whereas Unity reports the
            // submesh index as out of bounds and sets nothing.
            if (submesh >= subMeshes.Length) subMeshCount = submesh + 1;
            // The indices are stored without being checked against vertexCount, and
            // calculateBounds is ignored. Unity validates the indices and can recompute the
            // bounds.
            subMeshes[submesh] = new SubMesh { indices = Array.ConvertAll(indices, i => i + baseVertex), topology = topology };
        }

        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
            => SetIndices(indices.ToArray(), topology, submesh, calculateBounds, baseVertex);

        /// <summary>Triangles of a submesh; a quad (a, b, c, d) gives (a, b, c) and (a, c, d).</summary>
        public int[] GetTriangles(int submesh)
        {
            SubMesh s = subMeshes[submesh];
            if (s.topology == MeshTopology.Triangles) return (int[])s.indices.Clone();
            if (s.topology != MeshTopology.Quads) return new int[0];
            int[] i = s.indices, t = new int[i.Length / 4 * 6];
            for (int q = 0, o = 0; q + 3 < i.Length; q += 4)
            {
                t[o++] = i[q]; t[o++] = i[q + 1]; t[o++] = i[q + 2];
                t[o++] = i[q]; t[o++] = i[q + 2]; t[o++] = i[q + 3];
            }
            return t;
        }

        public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh);

        /// <summary>Replaces all submeshes with one triangle submesh.</summary>
        public int[] triangles
        {
            set
            {
                subMeshes = new SubMesh[0];
                // Unity's triangles setter also recalculates the bounds, but here bounds stay as
                // they were.
                SetIndices(value, MeshTopology.Triangles, 0);
            }
        }
        #endregion

        #region Skin
        public NativeArray<byte> GetBonesPerVertex() => new NativeArray<byte>(bonesPerVertexData, Allocator.Temp);
        public NativeArray<BoneWeight1> GetAllBoneWeights() => new NativeArray<BoneWeight1>(boneWeightsData, Allocator.Temp);

        public void SetBoneWeights(NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> weights)
        {
            bonesPerVertexData = ToArray(bonesPerVertex);
            boneWeightsData = ToArray(weights);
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
                    int n = bonesPerVertexData[v];
                    BoneWeight1 W(int k) => k < n ? boneWeightsData[o + k] : default;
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
            Frame f = blendShapes[shapeIndex].frames[frameIndex];
            void Copy(Vector3[] from, Vector3[] to)
            {
                if (to == null) return;
                if (from != null) Array.Copy(from, to, from.Length);
                else Array.Clear(to);
            }
            Copy(f.dv, deltaVertices);
            Copy(f.dn, deltaNormals);
            Copy(f.dt, deltaTangents);
        }

        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            BlendShape shape = blendShapes.Find(s => s.name == shapeName);
            if (shape == null) blendShapes.Add(shape = new BlendShape { name = shapeName });
            // Frames are appended without checks, while Unity rejects a frame whose weight is not
            // above the shape's last frame or whose delta arrays do not match the vertex count.
            shape.frames.Add(new Frame { weight = frameWeight, dv = (Vector3[])deltaVertices?.Clone(), dn = (Vector3[])deltaNormals?.Clone(), dt = (Vector3[])deltaTangents?.Clone() });
        }
        #endregion
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt32 = 1 }

    [Flags]
    public enum MeshUpdateFlags
    {
        DontValidateIndices = 1, DontResetBoneBounds = 2, DontNotifyMeshUsers = 4, DontRecalculateBounds = 8,
    }

    public enum VertexAttribute
    {
        Position, Normal, Tangent, TexCoord0 = 4, TexCoord5 = 9,
    }

    public enum VertexAttributeFormat { Float32 }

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
