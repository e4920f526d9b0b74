/*
 * Turns a mesh whose vertices are split at UV seams into a base mesh with one vertex per position,
 * and builds the lookup tables that go with it. A vertex that exactly matches the position of a
 * lower-indexed vertex is treated as a UV copy. BuildUVVertexMaps and
 * BuildUVVertexMapsAssumeUVAfterBase find these copies, either with the Burst job UVVertexJob or
 * with a serial loop, and return a set of copies plus maps in both directions.
 * ConvertUVMeshToBaseMesh uses the second builder to keep a prefix of the vertex array, rewrite
 * each triangle and quad index through the map and optionally carry bone weights along. Further
 * helpers build per-vertex face lookups, copy meshes with or without new bone weights, classify a
 * mesh's stream 0 layout, rebind a skinned renderer to another skeleton by bone name, and
 * triangulate quad submeshes.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using static Structs;

namespace UltimateSkin
{
    /// <summary>
    /// Component form of the tools. ConvertInputMeshToBaseMesh reads inputMesh and useJobSystem,
    /// then writes outputMesh and the optional render targets. Every other method is static and
    /// needs no instance.
    /// </summary>
    public class MeshUtilities : MonoBehaviour
    {
        /// <summary>
        /// Only changes logging in GetMeshVertexBufferFormat. VertexBuffer logs a warning for each
        /// mismatched slot, while Direct stays quiet about them.
        /// </summary>
        public enum MeshSetDataOption
        {
            Direct,
            VertexBuffer
        }

        /// <summary>
        /// Source mesh for ConvertInputMeshToBaseMesh; the conversion only reads from it.
        /// </summary>
        public Mesh inputMesh = null;
        /// <summary>
        /// Replaced by a newly created Mesh on each ConvertInputMeshToBaseMesh call.
        /// </summary>
        public Mesh outputMesh = null;
        /// <summary>
        /// Optional; when set, its sharedMesh receives outputMesh.
        /// </summary>
        public MeshFilter outputMeshFilter = null;
        /// <summary>
        /// Optional; when set, it receives outputMesh and its material list is replaced by a single
        /// empty slot.
        /// </summary>
        public SkinnedMeshRenderer outputSkinnedMeshRenderer = null;
        /// <summary>
        /// Passed to BuildUVVertexMapsAssumeUVAfterBase to choose between UVVertexJob and the
        /// serial loop; both give the same mapping.
        /// </summary>
        public bool useJobSystem = true;

        /// <summary>
        /// For one vertex i, finds the lowest index j below i with exactly the same position and
        /// records i as a copy of j; otherwise it marks i as a base vertex with -1. Each Execute
        /// writes only slot i of the two outputs, which is what lets the job run in parallel
        /// batches. The work is quadratic: vertex i compares against all i earlier vertices, so n
        /// vertices cost about n*n/2 comparisons.
        /// </summary>
        [BurstCompile]
        public struct UVVertexJob : IJobParallelFor
        {
            /// <summary>
            /// True when some earlier vertex has the same position.
            /// </summary>
            [WriteOnly]
            public NativeArray<bool> isUVVertex;
            /// <summary>
            /// Index of the lowest earlier vertex at this position, or -1 for a base vertex.
            /// </summary>
            [WriteOnly]
            public NativeArray<int> UVVertexToBaseVertexMap;
            /// <summary>
            /// Compared component by component with ==, so a match needs exact float equality;
            /// nearly equal positions stay separate vertices.
            /// </summary>
            [ReadOnly]
            public NativeArray<Vector3> vertices;

            public void Execute(int i)
            {
                // Scanning upward from 0 makes the first match the lowest index at this position.
                // That lowest vertex has no earlier match, so it is a base vertex and copies never
                // point at other copies. Example: positions A, B, A, A give 2->0 and 3->0, not
                // 3->2.
                for (int j = 0; j < i; j++)
                {
                    Vector3 vi = vertices[i];
                    Vector3 vj = vertices[j];
                    if (vi.x == vj.x && vi.y == vj.y && vi.z == vj.z)
                    {
                        isUVVertex[i] = true;
                        UVVertexToBaseVertexMap[i] = j;
                        return;
                    }
                }
                // Vertex 0 always lands here, since the loop has nothing to scan.
                isUVVertex[i] = false;
                UVVertexToBaseVertexMap[i] = -1;
            }
        }

        /// <summary>
        /// Classifies the stream 0 layout as the longest matching prefix of Position (3 floats),
        /// Normal (3), Tangent (4), TexCoord0 (2) and TexCoord5 (3), or else Unknown. Each slot
        /// upgrades the result only if the previous slot reached the level just before it, so a
        /// missing or wrong attribute leaves everything after it Unknown. Example: Position,
        /// Normal, TexCoord0 gives Unknown because slot 2 is not Tangent, while Position and Normal
        /// alone give VertexNormal.
        /// </summary>
        static public VertexBufferFormat GetMeshVertexBufferFormat(Mesh mesh, MeshSetDataOption meshSetDataOption, bool debug = false)
        {
            VertexBufferFormat vertexBufferFormat = VertexBufferFormat.Unknown;

            VertexAttributeDescriptor[] attDescs = mesh.GetVertexAttributes();
            for (int index = 0; index < attDescs.Length; index++)
            {
                VertexAttributeDescriptor attDesc = attDescs[index];
                if (debug)
                {
                    Debug.Log("Mesh descriptor " + index + " " + attDesc.attribute + " " + attDesc.dimension + " " + attDesc.format + " " + attDesc.stream);
                }
                // Attributes in other streams are skipped, but index still counts them, so the
                // slot cases below refer to the attribute's position in the full descriptor list.
                // A stream 1 attribute at index 1 means no slot 1 check runs, and a following
                // Tangent then finds VertexOnly and falls to Unknown.
                if (attDesc.stream == 0)
                {
                    switch(index)
                    {
                        // Slot 0 starts the chain; on a mismatch the result simply stays at its
                        // initial Unknown.
                        case 0:
                            if (attDesc.attribute == VertexAttribute.Position && attDesc.dimension == 3 && attDesc.format == VertexAttributeFormat.Float32)
                            {
                                vertexBufferFormat = VertexBufferFormat.VertexOnly;
                            }
                            else if (meshSetDataOption == MeshSetDataOption.VertexBuffer)
                            {
                                Debug.LogWarning("Slot 0 vertex attribute issue: Expected attribute Position with dimension 3 format Float32. Found attribute " + attDesc.attribute + " dimension " + attDesc.dimension + " format " + attDesc.format);
                            }
                            break;
                        case 1:
                            if (attDesc.attribute == VertexAttribute.Normal && attDesc.dimension == 3 && attDesc.format == VertexAttributeFormat.Float32)
                            {
                                // A valid Normal only upgrades VertexOnly; after a bad slot 0 the
                                // result stays Unknown.
                                if (vertexBufferFormat == VertexBufferFormat.VertexOnly)
                                {
                                    vertexBufferFormat = VertexBufferFormat.VertexNormal;
                                }
                            }
                            else 
                            {
                                if (meshSetDataOption == MeshSetDataOption.VertexBuffer)
                                {
                                    Debug.LogWarning("Slot 1 vertex attribute issue: Expected attribute Normal with dimension 3 format Float32. Found attribute " + attDesc.attribute + " dimension " + attDesc.dimension + " format " + attDesc.format);
                                }
                                vertexBufferFormat = VertexBufferFormat.Unknown;
                            }
                            break;
                        case 2:
                            if (attDesc.attribute == VertexAttribute.Tangent && attDesc.dimension == 4 && attDesc.format == VertexAttributeFormat.Float32)
                            {
                                if (vertexBufferFormat == VertexBufferFormat.VertexNormal)
                                {
                                    vertexBufferFormat = VertexBufferFormat.VertexNormalTangent;
                                }
                                else
                                {
                                    vertexBufferFormat = VertexBufferFormat.Unknown;
                                }
                            }
                            else 
                            {
                                if (meshSetDataOption == MeshSetDataOption.VertexBuffer)
                                {
                                    Debug.LogWarning("Slot 2 vertex attribute issue: Expected attribute Tangent with dimension 3 format Float32. Found attribute " + attDesc.attribute + " dimension " + attDesc.dimension + " format " + attDesc.format);
                                }
                                vertexBufferFormat = VertexBufferFormat.Unknown;
                            }
                            break;
                        case 3:
                            if (attDesc.attribute == VertexAttribute.TexCoord0 && attDesc.dimension == 2 && attDesc.format == VertexAttributeFormat.Float32)
                            {
                                if (vertexBufferFormat == VertexBufferFormat.VertexNormalTangent)
                                {
                                    vertexBufferFormat = VertexBufferFormat.VertexNormalTangentUV0;
                                }
                                else
                                {
                                    vertexBufferFormat = VertexBufferFormat.Unknown;
                                }
                            }
                            else 
                            {
                                if (meshSetDataOption == MeshSetDataOption.VertexBuffer)
                                {
                                    Debug.LogWarning("Slot 3 vertex attribute issue: Expected attribute TexCoord0 with dimension 2 format Float32. Found attribute " + attDesc.attribute + " dimension " + attDesc.dimension + " format " + attDesc.format);
                                }
                                vertexBufferFormat = VertexBufferFormat.Unknown;
                            }
                            break;
                        case 4:
                            if (attDesc.attribute == VertexAttribute.TexCoord5 && attDesc.dimension == 3 && attDesc.format == VertexAttributeFormat.Float32)
                            {
                                if (vertexBufferFormat == VertexBufferFormat.VertexNormalTangentUV0)
                                {
                                    vertexBufferFormat = VertexBufferFormat.VertexNormalTangentUV0UV5;
                                }
                                else
                                {
                                    vertexBufferFormat = VertexBufferFormat.Unknown;
                                }
                            }
                            else 
                            {
                                if (meshSetDataOption == MeshSetDataOption.VertexBuffer)
                                {
                                    Debug.LogWarning("Slot 4 vertex attribute issue: Expected attribute TexCoord5 with dimension 3 format Float32. Found attribute " + attDesc.attribute + " dimension " + attDesc.dimension + " format " + attDesc.format);
                                }
                                vertexBufferFormat = VertexBufferFormat.Unknown;
                            }
                            break;
                        // Any stream 0 attribute past slot 4 makes the layout Unknown, even when
                        // the first five matched.
                        default:
                            if (meshSetDataOption == MeshSetDataOption.VertexBuffer)
                            {
                                Debug.LogWarning("Slot " + index + " vertex attribute issue: Found extra unknown attribute " + attDesc.attribute + " dimension " + attDesc.dimension + " format " + attDesc.format);
                            }
                            vertexBufferFormat = VertexBufferFormat.Unknown;
                            break;
                    }
                }
            }
            // Logged for every Unknown result whatever meshSetDataOption is, unlike the per-slot
            // warnings.
            if (vertexBufferFormat == VertexBufferFormat.Unknown)
            {
                Debug.LogWarning("Mesh vertex buffer format is unknown");
            }
            return vertexBufferFormat;
        }
        /// <summary>
        /// Flattens the base-to-copies dictionary into one VertexMap per copy, with fromVert the
        /// base vertex and toVert the copy. Pairs come out in the dictionary's enumeration order,
        /// and in list order within one base. Example: {0: [4, 7], 2: [5]} gives (0,4), (0,7),
        /// (2,5) when enumerated in that order. An empty list adds nothing, so bases whose copies
        /// were all removed leave no entries.
        /// </summary>
        static public VertexMap[] ConvertBaseToUVVertexMap(Dictionary<int, List<int>> baseVertexToUVVertexMap)
        {
            List<VertexMap> vertexMapList = new List<VertexMap>();

            foreach (KeyValuePair<int, List<int>> baseVert in baseVertexToUVVertexMap)
            {
                int fromVert = baseVert.Key;
                List<int> toVerts = baseVert.Value;
                for (int i = 0; i < toVerts.Count; i++)
                {
                    VertexMap vertexMap = default(VertexMap);
                    vertexMap.fromVert = fromVert;
                    vertexMap.toVert = toVerts[i];
                    vertexMapList.Add(vertexMap);
                }
            }
            return vertexMapList.ToArray();
        }
        /// <summary>
        /// Finds UV copies the same way as BuildUVVertexMaps and returns a split point. Vertices
        /// below the split are base vertices to keep. Every vertex at or above it is a copy whose
        /// base lies below it. When copies sit among base vertices, no such split exists for them,
        /// so those interleaved copies are dropped from all three outputs and treated as base
        /// vertices.
        /// </summary>
        static public int BuildUVVertexMapsAssumeUVAfterBase(Vector3[] vertices,
            out HashSet<int> isUVVertex,
            out Dictionary<int, List<int>> baseVertexToUVVertexMap,
            out Dictionary<int, int> UVVertexToBaseVertexMap,
            bool useJobSystem = true)
        {
            // The outputs are created fresh on each call, so a mesh without copies yields empty
            // collections rather than null.
            isUVVertex = new HashSet<int>();
            baseVertexToUVVertexMap = new Dictionary<int, List<int>>();
            UVVertexToBaseVertexMap = new Dictionary<int, int>();
            // Sentinel meaning no copy has been seen yet; it is tested again after both branches.
            int firstUVVertex = 1000000000;
            // Highest index that is not a copy; stays -1 for an empty array.
            int lastBaseVertex = -1;

            if (useJobSystem)
            {
                NativeArray<Vector3> verticesNative = new NativeArray<Vector3>(vertices, Allocator.TempJob);
                // Both outputs start zeroed, but the job overwrites every slot, since each Execute
                // writes its own index on both paths.
                NativeArray<bool> isUVVertexNative = new NativeArray<bool>(vertices.Length, Allocator.TempJob, NativeArrayOptions.ClearMemory);
                NativeArray<int> UVVertexToBaseVertexMapNative = new NativeArray<int>(vertices.Length, Allocator.TempJob, NativeArrayOptions.ClearMemory);
                UVVertexJob job = new UVVertexJob();
                job.isUVVertex = isUVVertexNative;
                job.UVVertexToBaseVertexMap = UVVertexToBaseVertexMapNative;
                job.vertices = verticesNative;
                // Batches of 64 indices per worker. Complete blocks until every Execute has run,
                // and it must come before the native arrays are read below.
                JobHandle jobHandle = job.Schedule(vertices.Length, 64);
                jobHandle.Complete();
                // Serial pass that moves the job's per-index results into the managed set and
                // maps. It runs in ascending index order, so each base's list comes out sorted.
                for (int i = 0; i < vertices.Length; i++)
                {
                    if (isUVVertexNative[i] == true)
                    {
                        if (i < firstUVVertex)
                        {
                            firstUVVertex = i;
                        }
                        isUVVertex.Add(i);
                        int baseVertex = UVVertexToBaseVertexMapNative[i];
                        List<int> list;
                        // A base gets its list on its first copy, so bases without copies never
                        // appear as keys.
                        if (baseVertexToUVVertexMap.TryGetValue(baseVertex, out list) == false)
                        {
                            list = new List<int>();
                            baseVertexToUVVertexMap.Add(baseVertex, list);
                        }
                        list.Add(i);
                        UVVertexToBaseVertexMap.Add(i, baseVertex);
                    }
                    else
                    {
                        // Every non-copy index is a base vertex, so after the loop this holds the
                        // highest one.
                        lastBaseVertex = i;
                    }
                }
                // The TempJob allocations are released only after their contents have been copied
                // into managed collections.
                verticesNative.Dispose();
                isUVVertexNative.Dispose();
                UVVertexToBaseVertexMapNative.Dispose();
            }
            else
            {
                // This gives the same mapping as the job path. Vertices already found as copies
                // are skipped as v, so each copy maps to the first vertex at its position. The
                // last vertex is visited as v only to record it as a base vertex, since nothing
                // follows it.
                for (int v = 0; v < vertices.Length; v++)
                {
                    if (isUVVertex.Contains(v) == false)
                    {
                        lastBaseVertex = v;
                        for (int u = v + 1; u < vertices.Length; u++)
                        {
                            Vector3 vvertex = vertices[v];
                            Vector3 uvertex = vertices[u];

                            if (vvertex.x == uvertex.x && vvertex.y == uvertex.y && vvertex.z == uvertex.z)
                            {
                                if (u < firstUVVertex)
                                {
                                    firstUVVertex = u;
                                }
                                isUVVertex.Add(u);
                                List<int> list;
                                if (baseVertexToUVVertexMap.TryGetValue(v, out list) == false)
                                {
                                    list = new List<int>();
                                    baseVertexToUVVertexMap.Add(v, list);
                                }
                                list.Add(u);
                                UVVertexToBaseVertexMap.Add(u, v);
                            }
                        }
                    }
                }
            }
            // Three outcomes follow. With no copies the whole array is base and the result is its
            // length. With copies only after the last base vertex, the result is the first copy.
            // Otherwise the split moves to just past the last base vertex.
            if (firstUVVertex == 1000000000)
            {
                // no UV vertices found
                firstUVVertex = vertices.Length;
            }
            else if (firstUVVertex < lastBaseVertex)
            {
                // if first uv is < last base then uv vertices are not contiguous at the end of the array 
                firstUVVertex = lastBaseVertex + 1;
                // Example: positions A, B, A, C give copy 2 and last base 3. Since 2 < 3 the split
                // becomes 4 and index 2 is removed from the maps, so all four vertices are kept
                // and nothing is remapped. With A, B, A, B the copies are 2 and 3, the last base
                // is 1, and the split is 2. Removed copies leave their base's key in
                // baseVertexToUVVertexMap, possibly with an empty list. The copies that remain
                // still map to a base at or below lastBaseVertex, so each remaining mapping points
                // into the kept prefix.
                for (int v = 0; v < firstUVVertex; v++)
                {
                    if (isUVVertex.Contains(v))
                    {
                        int baseVertex;
                        UVVertexToBaseVertexMap.TryGetValue(v, out baseVertex);
                        UVVertexToBaseVertexMap.Remove(v);
                        List<int> list;
                        baseVertexToUVVertexMap.TryGetValue(baseVertex, out list);
                        list.Remove(v);
                        isUVVertex.Remove(v);
                    }
                }
            }
            // Equals vertices.Length when no copy remains past the last base vertex.
            return firstUVVertex;
        }
        /// <summary>
        /// Records each vertex whose position exactly matches a lower-indexed vertex as a copy of
        /// the lowest such index, with no assumption about where copies sit in the array.
        /// isUVVertex holds the copies, baseVertexToUVVertexMap lists each base's copies in
        /// ascending order, and UVVertexToBaseVertexMap gives the reverse link. Base vertices
        /// without copies appear in neither map.
        /// </summary>
        static public void BuildUVVertexMaps(Vector3[] vertices,
            out HashSet<int> isUVVertex, 
            out Dictionary<int, List<int>> baseVertexToUVVertexMap,
            out Dictionary<int, int> UVVertexToBaseVertexMap,
            bool useJobSystem = true)
        {
            isUVVertex = new HashSet<int>();
            baseVertexToUVVertexMap = new Dictionary<int, List<int>>();
            UVVertexToBaseVertexMap = new Dictionary<int, int>();
            // Both branches give the same mapping. The job path runs UVVertexJob in parallel,
            // while the serial path scans forward from each base vertex.
            if (useJobSystem)
            {
                NativeArray<Vector3> verticesNative = new NativeArray<Vector3>(vertices, Allocator.TempJob);
                NativeArray<bool> isUVVertexNative = new NativeArray<bool>(vertices.Length, Allocator.TempJob, NativeArrayOptions.ClearMemory);
                NativeArray<int> UVVertexToBaseVertexMapNative = new NativeArray<int>(vertices.Length, Allocator.TempJob, NativeArrayOptions.ClearMemory);
                UVVertexJob job = new UVVertexJob();
                job.isUVVertex = isUVVertexNative;
                job.UVVertexToBaseVertexMap = UVVertexToBaseVertexMapNative;
                job.vertices = verticesNative;
                JobHandle jobHandle = job.Schedule(vertices.Length, 64);
                jobHandle.Complete();
                for (int i = 0; i < vertices.Length; i++)
                {
                    if (isUVVertexNative[i] == true)
                    {
                        isUVVertex.Add(i);
                        int baseVertex = UVVertexToBaseVertexMapNative[i];
                        List<int> list;
                        if (baseVertexToUVVertexMap.TryGetValue(baseVertex, out list) == false)
                        {
                            list = new List<int>();
                            baseVertexToUVVertexMap.Add(baseVertex, list);
                        }
                        list.Add(i);
                        UVVertexToBaseVertexMap.Add(i, baseVertex);
                    }
                }
                verticesNative.Dispose();
                isUVVertexNative.Dispose();
                UVVertexToBaseVertexMapNative.Dispose();
            }
            else
            {
                // The last vertex has nothing after it to match, so the loop stops one short, and
                // an empty array runs no iterations. Vertices already marked as copies are skipped
                // as starting points. This keeps each copy pointing at the lowest index and never
                // adds the same key to UVVertexToBaseVertexMap twice.
                for (int v = 0; v < vertices.Length - 1; v++)
                {
                    if (isUVVertex.Contains(v) == false)
                    {
                        for (int u = v + 1; u < vertices.Length; u++)
                        {
                            Vector3 vvertex = vertices[v];
                            Vector3 uvertex = vertices[u];

                            if (vvertex.x == uvertex.x && vvertex.y == uvertex.y && vvertex.z == uvertex.z)
                            {
                                isUVVertex.Add(u);
                                List<int> list;
                                if (baseVertexToUVVertexMap.TryGetValue(v, out list) == false)
                                {
                                    list = new List<int>();
                                    baseVertexToUVVertexMap.Add(v, list);
                                }
                                list.Add(u);
                                UVVertexToBaseVertexMap.Add(u, v);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rewrites a triangle index buffer so each copy index is replaced by its base vertex,
        /// keeping the buffer's length and order; indices that are not copies pass through
        /// unchanged. The indices still refer to the full input vertex array. It always uses the
        /// job path of BuildUVVertexMaps and also returns the maps it built. Example: with vertex 5
        /// a copy of 1, indices 0, 5, 3 become 0, 1, 3.
        /// </summary>
        static public void CreateBaseMeshTriangles(int[] inputTriangles, 
            Vector3[] inputVertices,
            out int[] newTriangles, 
            out HashSet<int> isUVVertex,
            out Dictionary<int, List<int>> baseVertexToUVVertexMap,
            out Dictionary<int, int> UVVertexToBaseVertexMap)
        {
            newTriangles = new int[inputTriangles.Length];
            BuildUVVertexMaps(inputVertices, out isUVVertex, out baseVertexToUVVertexMap, out UVVertexToBaseVertexMap);

            for (int i = 0; i < inputTriangles.Length; i++)
            {
                int baseVertex;
                if (UVVertexToBaseVertexMap.TryGetValue(inputTriangles[i], out baseVertex) == false)
                {
                    baseVertex = inputTriangles[i];
                }
                newTriangles[i] = baseVertex;
            }
        }
        /// <summary>
        /// Builds a compact vertex-to-triangle lookup. vertTriangleCounts[v] is how many triangle
        /// corners use v, vertTrianglesStartIndices[v] is where v's run begins in vertTriangles,
        /// and that run lists the triangle numbers in ascending order. Every index must be below
        /// numVertices. Example: triangles 0,1,2 and 2,1,3 with four vertices give counts 1,2,2,1,
        /// starts 0,1,3,5 and vertTriangles 0,0,1,0,1,1.
        /// </summary>
        static public void CreateVertTrianglesArrays(int[] inputTriangles, int numVertices, out int[] vertTriangles, out int[] vertTrianglesStartIndices, out int[] vertTriangleCounts)
        {
            // Integer division ignores any trailing indices that do not form a whole triangle.
            int numTriangles = inputTriangles.Length / 3;
            vertTriangleCounts = new int[numVertices];
            List<int>[] vertInfo = new List<int>[numVertices];
            // First pass: counts uses and collects triangle numbers for each vertex. A triangle
            // that repeats a vertex is listed once per repeat. Lists are created only for vertices
            // that are used.
            for (int i = 0; i < numTriangles; i++)
            {
                int startI = i * 3;
                int v = inputTriangles[startI];
                vertTriangleCounts[v]++;
                if(vertInfo[v] == null)
                {
                    vertInfo[v] = new List<int>();
                }
                vertInfo[v].Add(i);
                v = inputTriangles[startI + 1];
                vertTriangleCounts[v]++;
                if (vertInfo[v] == null)
                {
                    vertInfo[v] = new List<int>();
                }
                vertInfo[v].Add(i);
                v = inputTriangles[startI + 2];
                vertTriangleCounts[v]++;
                if (vertInfo[v] == null)
                {
                    vertInfo[v] = new List<int>();
                }
                vertInfo[v].Add(i);
            }
            // Together the runs hold exactly one entry per corner, numTriangles * 3 in all.
            vertTriangles = new int[numTriangles * 3];
            vertTrianglesStartIndices = new int[numVertices];
            int vertTrianglesNextStartIndex = 0;
            // Second pass: a running prefix sum of the counts lays the runs out back to back. An
            // unused vertex gets a start equal to the next vertex's start and a count of 0, so its
            // null list is never read.
            for (int v = 0; v < numVertices; v++)
            {
                int vertCount = vertTriangleCounts[v];
                vertTrianglesStartIndices[v] = vertTrianglesNextStartIndex;
                for (int t = 0; t < vertCount; t++)
                {
                    vertTriangles[vertTrianglesNextStartIndex] = vertInfo[v][t];
                    vertTrianglesNextStartIndex++;
                }
            }
        }
        /// <summary>
        /// Gathers the index buffers of all quad submeshes into one array and of all triangle
        /// submeshes into another, then makes base versions of both with copies replaced by their
        /// base vertices. The uv arrays keep the original indices. The base arrays index the same
        /// full vertex array, only with copies redirected. Submeshes with other topologies are
        /// ignored, and submesh boundaries are not kept.
        /// </summary>
        static public void CreateMeshQuadsAndTriangles(Mesh inputMesh, 
            out int[] baseQuads,
            out int[] baseTriangles,
            out int[] uvQuads,
            out int[] uvTriangles,
            out HashSet<int> isUVVertex,
            out Dictionary<int, List<int>> baseVertexToUVVertexMap,
            out Dictionary<int, int> UVVertexToBaseVertexMap)
        {
            List<int> quads = new List<int>();
            List<int> triangles = new List<int>();
            for (int i = 0; i < inputMesh.subMeshCount; i++)
            {
                if (inputMesh.GetTopology(i) == MeshTopology.Quads)
                {
                    int[] subIndices = inputMesh.GetIndices(i);
                    for (int j = 0; j < subIndices.Length; j++)
                    {
                        quads.Add(subIndices[j]);
                    }
                }
                else if (inputMesh.GetTopology(i) == MeshTopology.Triangles)
                {
                    int[] subIndices = inputMesh.GetIndices(i);
                    for (int j = 0; j < subIndices.Length; j++)
                    {
                        triangles.Add(subIndices[j]);
                    }
                }
            }
            uvQuads = quads.ToArray();
            uvTriangles = triangles.ToArray();

            // No useJobSystem value is passed, so the default job path is used.
            BuildUVVertexMaps(inputMesh.vertices,
                out isUVVertex,
                out baseVertexToUVVertexMap,
                out UVVertexToBaseVertexMap
            );

            baseQuads = new int[uvQuads.Length];
            for (int i = 0; i < uvQuads.Length; i++)
            {
                int baseVertex;
                if (UVVertexToBaseVertexMap.TryGetValue(uvQuads[i], out baseVertex) == false)
                {
                    baseVertex = uvQuads[i];
                }
                baseQuads[i] = baseVertex;
            }

            baseTriangles = new int[uvTriangles.Length];
            for (int i = 0; i < uvTriangles.Length; i++)
            {
                int baseVertex;
                if (UVVertexToBaseVertexMap.TryGetValue(uvTriangles[i], out baseVertex) == false)
                {
                    baseVertex = uvTriangles[i];
                }
                baseTriangles[i] = baseVertex;
            }
        }

        /// <summary>
        /// Builds the same lookup as CreateVertTrianglesArrays, once for quads and once for
        /// triangles. It adds an offsets array giving the corner the vertex occupies in each listed
        /// face, 0 to 3 for quads and 0 to 2 for triangles. A face number and its offset share a
        /// position, so inputQuads[vertQuads[k] * 4 + vertQuadsOffsets[k]] is the vertex whose run
        /// contains k. Example: one quad 4, 7, 9, 2 lists quad 0 for vertex 9 with offset 2.
        /// </summary>
        static public void CreateVertQuadsAndTrianglesArrays(int[] inputQuads, int[] inputTriangles, int numVertices,
            out int[] vertQuads, out int[] vertQuadsOffsets, out int[] vertQuadsStartIndices, out int[] vertQuadCounts,
            out int[] vertTriangles, out int[] vertTrianglesOffsets, out int[] vertTrianglesStartIndices, out int[] vertTriangleCounts)
        {
            int numQuads = inputQuads.Length / 4;
            vertQuadCounts = new int[numVertices];
            List<int>[] vertInfo = new List<int>[numVertices];
            List<int>[] vertInfoOffsets = new List<int>[numVertices];
            // Offsets are appended in step with face numbers, so a vertex's two lists stay aligned
            // entry for entry.
            for (int i = 0; i < numQuads; i++)
            {
                int startI = i * 4;
                int v = inputQuads[startI];
                vertQuadCounts[v]++;
                if (vertInfo[v] == null)
                {
                    vertInfo[v] = new List<int>();
                }
                vertInfo[v].Add(i);
                if (vertInfoOffsets[v] == null)
                {
                    vertInfoOffsets[v] = new List<int>();
                }
                vertInfoOffsets[v].Add(0);
                v = inputQuads[startI + 1];
                vertQuadCounts[v]++;
                if (vertInfo[v] == null)
                {
                    vertInfo[v] = new List<int>();
                }
                vertInfo[v].Add(i);
                if (vertInfoOffsets[v] == null)
                {
                    vertInfoOffsets[v] = new List<int>();
                }
                vertInfoOffsets[v].Add(1);
                v = inputQuads[startI + 2];
                vertQuadCounts[v]++;
                if (vertInfo[v] == null)
                {
                    vertInfo[v] = new List<int>();
                }
                vertInfo[v].Add(i);
                if (vertInfoOffsets[v] == null)
                {
                    vertInfoOffsets[v] = new List<int>();
                }
                vertInfoOffsets[v].Add(2);
                v = inputQuads[startI + 3];
                vertQuadCounts[v]++;
                if (vertInfo[v] == null)
                {
                    vertInfo[v] = new List<int>();
                }
                vertInfo[v].Add(i);
                if (vertInfoOffsets[v] == null)
                {
                    vertInfoOffsets[v] = new List<int>();
                }
                vertInfoOffsets[v].Add(3);
            }
            vertQuads = new int[numQuads * 4];
            vertQuadsOffsets = new int[numQuads * 4];
            vertQuadsStartIndices = new int[numVertices];
            int vertQuadsNextStartIndex = 0;
            // Same prefix-sum layout as in CreateVertTrianglesArrays; vertQuads and
            // vertQuadsOffsets are filled at the same positions.
            for (int v = 0; v < numVertices; v++)
            {
                int vertCount = vertQuadCounts[v];
                vertQuadsStartIndices[v] = vertQuadsNextStartIndex;
                for (int t = 0; t < vertCount; t++)
                {
                    vertQuads[vertQuadsNextStartIndex] = vertInfo[v][t];
                    vertQuadsOffsets[vertQuadsNextStartIndex] = vertInfoOffsets[v][t];
                    vertQuadsNextStartIndex++;
                }
            }

            // The triangle pass replaces the temporary list arrays with fresh ones, so it starts
            // with no entries from the quad pass.
            int numTriangles = inputTriangles.Length / 3;
            vertTriangleCounts = new int[numVertices];
            vertInfo = new List<int>[numVertices];
            vertInfoOffsets = new List<int>[numVertices];
            for (int i = 0; i < numTriangles; i++)
            {
                int startI = i * 3;
                int v = inputTriangles[startI];
                vertTriangleCounts[v]++;
                if (vertInfo[v] == null)
                {
                    vertInfo[v] = new List<int>();
                }
                vertInfo[v].Add(i);
                if (vertInfoOffsets[v] == null)
                {
                    vertInfoOffsets[v] = new List<int>();
                }
                vertInfoOffsets[v].Add(0);
                v = inputTriangles[startI + 1];
                vertTriangleCounts[v]++;
                if (vertInfo[v] == null)
                {
                    vertInfo[v] = new List<int>();
                }
                vertInfo[v].Add(i);
                if (vertInfoOffsets[v] == null)
                {
                    vertInfoOffsets[v] = new List<int>();
                }
                vertInfoOffsets[v].Add(1);
                v = inputTriangles[startI + 2];
                vertTriangleCounts[v]++;
                if (vertInfo[v] == null)
                {
                    vertInfo[v] = new List<int>();
                }
                vertInfo[v].Add(i);
                if (vertInfoOffsets[v] == null)
                {
                    vertInfoOffsets[v] = new List<int>();
                }
                vertInfoOffsets[v].Add(2);
            }
            vertTriangles = new int[numTriangles * 3];
            vertTrianglesOffsets = new int[numTriangles * 3];
            vertTrianglesStartIndices = new int[numVertices];
            int vertTrianglesNextStartIndex = 0;
            for (int v = 0; v < numVertices; v++)
            {
                int vertCount = vertTriangleCounts[v];
                vertTrianglesStartIndices[v] = vertTrianglesNextStartIndex;
                for (int t = 0; t < vertCount; t++)
                {
                    vertTriangles[vertTrianglesNextStartIndex] = vertInfo[v][t];
                    vertTrianglesOffsets[vertTrianglesNextStartIndex] = vertInfoOffsets[v][t];
                    vertTrianglesNextStartIndex++;
                }
            }
        }

        /// <summary>
        /// Builds a new mesh that keeps the first firstUVVertex vertices and normals of inputMesh
        /// and rewrites each triangle and quad index so copies point at their base vertex.
        /// BuildUVVertexMapsAssumeUVAfterBase guarantees each copy at or past the split has its
        /// base below it, so every output index fits the shorter vertex array. Only positions,
        /// normals and indices are set, plus bone weights and bind poses when transferSkin is on.
        /// UVs, tangents, colors and blend shapes are not carried over.
        /// </summary>
        static public Mesh ConvertUVMeshToBaseMesh(Mesh inputMesh, bool transferSkin = false, bool useJobSystem = true)
        {
            Mesh newMesh = new Mesh();
            Vector3[] inputVertices = inputMesh.vertices;
            Vector3[] inputNormals = inputMesh.normals;
            HashSet<int> isUVVertex;
            Dictionary<int, List<int>> baseVertexToUVVertexMap;
            Dictionary<int, int> UVVertexToBaseVertexMap;
            int firstUVVertex = BuildUVVertexMapsAssumeUVAfterBase(
                inputVertices,
                out isUVVertex,
                out baseVertexToUVVertexMap,
                out UVVertexToBaseVertexMap,
                useJobSystem
            );

            // Copying a prefix works because, after the split is found, the indices below
            // firstUVVertex are exactly the base vertices.
            Vector3[] outputVertices = new Vector3[firstUVVertex];
            Vector3[] outputNormals = new Vector3[firstUVVertex];
            for (int i = 0; i < firstUVVertex; i++)
            {
                outputVertices[i] = inputVertices[i];
                outputNormals[i] = inputNormals[i];
            }
            newMesh.vertices = outputVertices;
            newMesh.normals = outputNormals;
            // A 16-bit index buffer can address at most 65536 vertices, so only larger counts
            // switch to 32-bit indices. The switch happens before SetIndices is called below.
            if (outputVertices.Length > 65536)
            {
                newMesh.indexFormat = IndexFormat.UInt32;
            }
            // The new mesh keeps the same submesh count and order, with one index buffer per input
            // submesh.
            newMesh.subMeshCount = inputMesh.subMeshCount;

            for (int k = 0; k < inputMesh.subMeshCount; k++)
            {
                int[] inputSubmeshIndices = inputMesh.GetIndices(k);
                MeshTopology meshTopology = inputMesh.GetTopology(k);
                List<int> outputIndices = new List<int>();
                if (meshTopology == MeshTopology.Triangles)
                {
                    for (int i = 0; i < inputSubmeshIndices.Length; i += 3)
                    {
                        int vertA = inputSubmeshIndices[i];
                        int vertB = inputSubmeshIndices[i + 1];
                        int vertC = inputSubmeshIndices[i + 2];
                        // isUVVertex is checked first, so vertices outside the maps keep their
                        // index. A copy removed as interleaved is no longer in the set and stays
                        // as it is.
                        if (isUVVertex.Contains(vertA))
                        {
                            UVVertexToBaseVertexMap.TryGetValue(vertA, out vertA);
                        }
                        if (isUVVertex.Contains(vertB))
                        {
                            UVVertexToBaseVertexMap.TryGetValue(vertB, out vertB);
                        }
                        if (isUVVertex.Contains(vertC))
                        {
                            UVVertexToBaseVertexMap.TryGetValue(vertC, out vertC);
                        }
                        outputIndices.Add(vertA);
                        outputIndices.Add(vertB);
                        outputIndices.Add(vertC);
                    }
                    newMesh.SetIndices(outputIndices.ToArray(), MeshTopology.Triangles, k);
                }
                else if (meshTopology == MeshTopology.Quads)
                {
                    for (int i = 0; i < inputSubmeshIndices.Length; i += 4)
                    {
                        int vertA = inputSubmeshIndices[i];
                        int vertB = inputSubmeshIndices[i + 1];
                        int vertC = inputSubmeshIndices[i + 2];
                        int vertD = inputSubmeshIndices[i + 3];
                        if (isUVVertex.Contains(vertA))
                        {
                            UVVertexToBaseVertexMap.TryGetValue(vertA, out vertA);
                        }
                        if (isUVVertex.Contains(vertB))
                        {
                            UVVertexToBaseVertexMap.TryGetValue(vertB, out vertB);
                        }
                        if (isUVVertex.Contains(vertC))
                        {
                            UVVertexToBaseVertexMap.TryGetValue(vertC, out vertC);
                        }
                        if (isUVVertex.Contains(vertD))
                        {
                            UVVertexToBaseVertexMap.TryGetValue(vertD, out vertD);
                        }
                        outputIndices.Add(vertA);
                        outputIndices.Add(vertB);
                        outputIndices.Add(vertC);
                        outputIndices.Add(vertD);
                    }
                    newMesh.SetIndices(outputIndices.ToArray(), MeshTopology.Quads, k);
                }
                else
                {
                    // Lines, points and any other topology stop the conversion with an exception,
                    // so no mesh is returned.
                    throw new System.Exception("Mesh topology " + meshTopology + " is not supported in conversion to base mesh");
                }           
            }
            NativeArray<byte> bonesPerVertex = inputMesh.GetBonesPerVertex();
            // Skin is transferred only on request and only when the input has per-vertex bone
            // counts.
            if (transferSkin && bonesPerVertex.Length > 0)
            {
                NativeArray<BoneWeight1> boneWeights = inputMesh.GetAllBoneWeights();
                byte[] outputBonesPerVertex = new byte[firstUVVertex];
                List<BoneWeight1> outputBoneWeights = new List<BoneWeight1>();
                // Bone weights are stored back to back, vertex by vertex, so walking the kept
                // prefix uses up exactly a prefix of the flat weight array. Example: counts 2, 1,
                // 3 for the first three vertices take weights 0-1, 2 and 3-5.
                int inputBoneWeightIndex = 0;
                for (int i = 0; i < firstUVVertex; i++)
                {
                    byte bonesForThisVertex = bonesPerVertex[i];
                    outputBonesPerVertex[i] = bonesForThisVertex;
                    for (int boneIndex = 0; boneIndex < bonesForThisVertex; boneIndex++)
                    {
                        outputBoneWeights.Add(boneWeights[inputBoneWeightIndex]);
                        inputBoneWeightIndex++;
                    }
                }
                // Both arrays are built in the Temp allocator and handed straight to
                // SetBoneWeights.
                newMesh.SetBoneWeights(new NativeArray<byte>(outputBonesPerVertex, Allocator.Temp), new NativeArray<BoneWeight1>(outputBoneWeights.ToArray(), Allocator.Temp));
                newMesh.bindposes = inputMesh.bindposes;
            }
            return newMesh;
        }

        /// <summary>
        /// Creates a new mesh with srcMesh's positions, submeshes, normals, tangents, all eight UV
        /// channels, colors, bounds, blend shape frames and bind poses, but with bone weights from
        /// the arguments. bonesPerVertex holds a count per vertex and boneWeights holds every
        /// vertex's weights back to back, the layout SetBoneWeights takes.
        /// </summary>
        static public Mesh CopyMeshWithNewBoneWeights(Mesh srcMesh, NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> boneWeights)
        {
            Mesh dstMesh = new Mesh();

            // The index format is set before any indices are assigned, so meshes with 32-bit
            // indices copy over.
            dstMesh.indexFormat = srcMesh.indexFormat;
            dstMesh.vertices = srcMesh.vertices;
            // subMeshCount is set before SetIndices is called for each submesh.
            dstMesh.subMeshCount = srcMesh.subMeshCount;
            for (int i = 0; i < srcMesh.subMeshCount; i++)
            {
                dstMesh.SetIndices(srcMesh.GetIndices(i), srcMesh.GetTopology(i), i);
            }
            dstMesh.normals = srcMesh.normals;
            dstMesh.tangents = srcMesh.tangents;
            dstMesh.uv = srcMesh.uv;
            dstMesh.uv2 = srcMesh.uv2;
            dstMesh.uv3 = srcMesh.uv3;
            dstMesh.uv4 = srcMesh.uv4;
            dstMesh.uv5 = srcMesh.uv5;
            dstMesh.uv6 = srcMesh.uv6;
            dstMesh.uv7 = srcMesh.uv7;
            dstMesh.uv8 = srcMesh.uv8;
            dstMesh.colors = srcMesh.colors;
            dstMesh.bounds = srcMesh.bounds;
            // Scratch arrays sized to the vertex count. Each blend shape frame's deltas are read
            // into them and passed to AddBlendShapeFrame before the next frame reuses them.
            Vector3[] vertices = new Vector3[srcMesh.vertexCount];
            Vector3[] normals = new Vector3[srcMesh.vertexCount];
            Vector3[] tangents = new Vector3[srcMesh.vertexCount];
            // Frames are added in source order, so shape names, frame order and frame weights
            // match srcMesh.
            for (int i = 0; i < srcMesh.blendShapeCount; i++)
            {
                string blendShapeName = srcMesh.GetBlendShapeName(i);
                for (int j = 0; j < srcMesh.GetBlendShapeFrameCount(i); j++)
                {
                    float weight = srcMesh.GetBlendShapeFrameWeight(i, j);
                    srcMesh.GetBlendShapeFrameVertices(i, j, vertices, normals, tangents);
                    dstMesh.AddBlendShapeFrame(blendShapeName,
                        weight,
                        vertices,
                        normals,
                        tangents);
                }
            }

            dstMesh.SetBoneWeights(bonesPerVertex, boneWeights);
            dstMesh.bindposes = srcMesh.bindposes;

            return dstMesh;
        }
        /// <summary>
        /// Overwrites dstMesh in place with a copy of srcMesh, including blend shapes, bone weights
        /// and bind poses, so existing references to dstMesh see the new data. Clear runs first to
        /// drop dstMesh's current vertex and index data before the new attributes are assigned.
        /// </summary>
        static public void CopyMeshToMesh(Mesh srcMesh, Mesh dstMesh)
        {
            dstMesh.Clear();
            dstMesh.indexFormat = srcMesh.indexFormat;
            dstMesh.vertices = srcMesh.vertices;
            dstMesh.subMeshCount = srcMesh.subMeshCount;
            for(int i = 0; i < srcMesh.subMeshCount; i++)
            {
                dstMesh.SetIndices(srcMesh.GetIndices(i), srcMesh.GetTopology(i), i);
            }
            dstMesh.normals = srcMesh.normals;
            dstMesh.tangents = srcMesh.tangents;
            dstMesh.uv = srcMesh.uv;
            dstMesh.uv2 = srcMesh.uv2;
            dstMesh.uv3 = srcMesh.uv3;
            dstMesh.uv4 = srcMesh.uv4;
            dstMesh.uv5 = srcMesh.uv5;
            dstMesh.uv6 = srcMesh.uv6;
            dstMesh.uv7 = srcMesh.uv7;
            dstMesh.uv8 = srcMesh.uv8;
            dstMesh.colors = srcMesh.colors;
            dstMesh.bounds = srcMesh.bounds;
            Vector3[] vertices = new Vector3[srcMesh.vertexCount];
            Vector3[] normals = new Vector3[srcMesh.vertexCount];
            Vector3[] tangents = new Vector3[srcMesh.vertexCount];
            for(int i = 0; i < srcMesh.blendShapeCount; i++)
            {
                string blendShapeName = srcMesh.GetBlendShapeName(i);
                for(int j = 0; j < srcMesh.GetBlendShapeFrameCount(i); j ++)
                {
                    float weight = srcMesh.GetBlendShapeFrameWeight(i, j);
                    srcMesh.GetBlendShapeFrameVertices(i, j, vertices, normals, tangents);
                    dstMesh.AddBlendShapeFrame(blendShapeName,
                        weight,
                        vertices,
                        normals,
                        tangents);
                }
            }
            
            // The source bone weights are passed through unchanged.
            NativeArray<byte> bonesPerVertex = srcMesh.GetBonesPerVertex();
            NativeArray<BoneWeight1> boneWeights = srcMesh.GetAllBoneWeights();
            dstMesh.SetBoneWeights(bonesPerVertex, boneWeights);
            dstMesh.bindposes = srcMesh.bindposes;
        }

        /// <summary>
        /// Walks the hierarchy depth first, parent before children and children in sibling order,
        /// adding each transform under its name. When names repeat, the first one reached is kept,
        /// so a transform higher in the tree or earlier among its siblings wins. The root itself is
        /// included.
        /// </summary>
        protected static void PopulateNameToTransformLookup(Transform hierarchy, Dictionary<string, Transform> nameToTransform)
        {
            if (nameToTransform.ContainsKey(hierarchy.name) == false)
            {
                nameToTransform.Add(hierarchy.name, hierarchy);
            }
            foreach (Transform child in hierarchy)
            {
                PopulateNameToTransformLookup(child, nameToTransform);
            }
        }

        /// <summary>
        /// Rebinds the renderer to the transforms under newHierarchy that have the same names as
        /// its current bones and root bone. It is all or nothing: each missing name is logged, and
        /// bones and rootBone are assigned only when every lookup succeeded, in which case it
        /// returns true. Bone order is preserved, so the mesh's bone indices keep referring to the
        /// same slots.
        /// </summary>
        public static bool MoveSkinnedMeshRendererToNewBoneHierarchy(SkinnedMeshRenderer skinnedMeshRenderer, Transform newHierarchy)
        {
            Transform[] oldBones = skinnedMeshRenderer.bones;
            Dictionary<string, Transform> newHierarchyNameTransformLookup = new Dictionary<string, Transform>();
            PopulateNameToTransformLookup(newHierarchy, newHierarchyNameTransformLookup);

            bool resultIsOK = true;
            // The loop continues after a miss so that every missing bone is reported in one call.
            for (int i = 0; i < oldBones.Length; i++)
            {
                Transform transformInNewHierarchy;
                if (newHierarchyNameTransformLookup.TryGetValue(oldBones[i].name, out transformInNewHierarchy) == true)
                {
                    oldBones[i] = transformInNewHierarchy;
                }
                else
                {
                    Debug.LogError("Missing bone " + oldBones[i].name + " in new hierarchy");
                    resultIsOK = false;
                }
            }
            Transform newRootBone;
            if (newHierarchyNameTransformLookup.TryGetValue(skinnedMeshRenderer.rootBone.name, out newRootBone) == false)
            {
                Debug.LogError("Missing root bone " + skinnedMeshRenderer.rootBone.name + " in new hierarchy");
                resultIsOK = false;
            }

            // Nothing is written to the renderer unless every bone and the root bone were found.
            if (resultIsOK)
            {
                skinnedMeshRenderer.bones = oldBones;
                skinnedMeshRenderer.rootBone = newRootBone;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs ConvertUVMeshToBaseMesh on inputMesh with skin transfer on, stores the result in
        /// outputMesh and assigns it to whichever render targets are set.
        /// </summary>
        public void ConvertInputMeshToBaseMesh()
        {
            outputMesh = ConvertUVMeshToBaseMesh(inputMesh, true, useJobSystem);
            if (outputMeshFilter != null)
            {
                outputMeshFilter.sharedMesh = outputMesh;
            }
            if (outputSkinnedMeshRenderer != null)
            {
                outputSkinnedMeshRenderer.sharedMesh = outputMesh;
                // The renderer gets a material array of length one that holds a single null entry.
                outputSkinnedMeshRenderer.sharedMaterials = new Material[1];
            }
        }

        /// <summary>
        /// Returns true as soon as one submesh has Quads topology; a mesh with no quad submesh
        /// gives false.
        /// </summary>
        public static bool IsQuadMesh(Mesh mesh)
        {
            bool quads = false;
            for (int sm = 0; sm < mesh.subMeshCount; sm++)
            {
                if (mesh.GetTopology(sm) == MeshTopology.Quads)
                {
                    quads = true;
                    break;
                }
            }
            return quads;
        }
        /// <summary>
        /// Rewrites each quad submesh of the mesh in place as triangles and leaves other submeshes
        /// alone. GetTriangles returns a quad submesh as a triangle list with two triangles per
        /// quad, and SetTriangles stores that list back with Triangles topology under the same
        /// submesh index.
        /// </summary>
        public static void ConvertQuadMeshToTriangleMesh(Mesh mesh)
        {
            for (int sm = 0; sm < mesh.subMeshCount; sm++)
            {
                if (mesh.GetTopology(sm) == MeshTopology.Quads)
                {
                    int[] triangles = mesh.GetTriangles(sm);
                    mesh.SetTriangles(triangles, sm);
                }
            }
        }
    }
}
