/*
 * Computes per-vertex tangents for meshes made of quads, triangles or both. Topology, adjacency
 * tables and UVs are fixed at construction, while positions and normals are passed to each
 * Calculate call. The work has two stages. First, each face gets a pair of surface directions from
 * its first three vertices and their UV differences, stored in persistent per-face NativeArrays.
 * Then each vertex sums the directions of its adjacent faces through start/count tables, removes
 * the normal component, normalizes the result and stores a handedness sign in w. The validated
 * process option selects managed loops, Burst jobs run on the calling thread, parallel Burst jobs,
 * or the RecalculateTangentsGPU helper, and SyncProcessOption creates or disposes the resources
 * that path reads.
 */
using System;
using UnityEngine;
using Unity.Jobs;
using Unity.Collections;
using Unity.Burst;
using UltimateSkin;

namespace UltimateSkin
{
    /// <summary>
    /// Class for recalculating vertexTangents.
    /// </summary>
    public class RecalculateTangents
    {
        // Field representing <c>RecalculateTangents</c> instance properties. In the same order.
        protected bool _hasQuads;
        /// <summary>
        /// Flat quad index list with four vertex indices per quad, so quad k occupies entries 4k to
        /// 4k+3. The tangent math reads only the first three of each group; the fourth corner takes
        /// part only through the adjacency lists.
        /// </summary>
        protected int[] _quads;
        /// <summary>
        /// Concatenated per-vertex lists of quad numbers (k, not 4k). Each entry indexes the
        /// per-quad direction array, so every value must be below _quads.Length / 4.
        /// </summary>
        protected int[] _vertQuads;
        /// <summary>
        /// Offset into _vertQuads where the list for vertex i begins. Vertex i reads
        /// _vertQuads[start] up to but excluding start + count, so start 6 with count 2 reads
        /// entries 6 and 7. It needs one entry per vertex.
        /// </summary>
        protected int[] _vertQuadsStartIndices;
        /// <summary>
        /// Number of quads listed for each vertex. A count of zero leaves that vertex's quad
        /// contribution at the zero vector.
        /// </summary>
        protected int[] _vertQuadCounts;
        /// <summary>
        /// True only when _triangles is non-null and non-empty. The parallel path uses it with
        /// _hasQuads to skip an empty face stage and to choose the vertex job variant.
        /// </summary>
        protected bool _hasTriangles;
        /// <summary>
        /// Flat triangle index list with three vertex indices per triangle, so triangle k occupies
        /// entries 3k, 3k+1 and 3k+2.
        /// </summary>
        protected int[] _triangles;
        /// <summary>
        /// Concatenated per-vertex lists of triangle numbers. Each entry indexes the per-triangle
        /// direction array and must stay below _triangles.Length / 3.
        /// </summary>
        protected int[] _vertTriangles;
        /// <summary>
        /// Offset into _vertTriangles where the list for vertex i begins. It works the same way as
        /// the quad start table.
        /// </summary>
        protected int[] _vertTrianglesStartIndices;
        /// <summary>
        /// Number of triangles listed for each vertex. Zero means the vertex gets no triangle
        /// contribution.
        /// </summary>
        protected int[] _vertTriangleCounts;
        /// <summary>
        /// One SurfaceTangentDirs per quad, filled by the first stage and summed by the second. It
        /// is allocated Persistent in Init and stays alive until Release. Every path except withGPU
        /// writes into it, including the direct path, which writes from the main thread.
        /// </summary>
        protected NativeArray<SurfaceTangentDirs> _quadTangentDirsNA;
        /// <summary>
        /// One SurfaceTangentDirs per triangle, sized _triangles.Length / 3. It has the same
        /// lifetime and role as the quad array.
        /// </summary>
        protected NativeArray<SurfaceTangentDirs> _triangleTangentDirsNA;
        // Note: vertices, vertexNormals and vertexTangentsOut are not present within this class
        //  because they are not invariant between different objects.

        protected Vector2[] _uvs;
        /// <summary>
        /// True between Init and Cleanup. The Calculate overloads check it before touching the
        /// per-face arrays, so after Release they throw or, for the vertex-struct overload, return
        /// without doing anything.
        /// </summary>
        protected bool _didInit;

        /// <summary>
        /// Native copies of the managed topology, made by InitJobs because Burst jobs cannot read
        /// managed arrays. The constructor that takes a managed array copies its contents, so
        /// changes made later to the managed arrays are not visible to the jobs.
        /// </summary>
        protected NativeArray<int> _quadsNA;
        protected NativeArray<int> _vertQuadsNA;
        protected NativeArray<int> _vertQuadsStartIndicesNA;
        protected NativeArray<int> _vertQuadCountsNA;
        protected NativeArray<int> _trianglesNA;
        protected NativeArray<int> _vertTrianglesNA;
        protected NativeArray<int> _vertTrianglesStartIndicesNA;
        protected NativeArray<int> _vertTriangleCountsNA;
        /// <summary>
        /// Native copy of the per-vertex UVs, indexed by the same vertex indices as positions.
        /// </summary>
        protected NativeArray<Vector2> _uvsNA;
        /// <summary>
        /// Guards the nine native copies, so InitJobs and CleanupJobs can run repeatedly without
        /// allocating twice or disposing twice.
        /// </summary>
        protected bool _didInitJobs;

        // It is for heavy lifting of calculations on GPU if the options allow it
        protected RecalculateTangentsGPU _recalculateTangentsGPU;
        /// <summary>
        /// True only while _recalculateTangentsGPU holds a live helper. The GraphicsBuffer overload
        /// throws when this is false under the withGPU option.
        /// </summary>
        protected bool _didInitGPU;

        /// <summary>
        /// Raw user choice. The constructor overwrites it with its own parameter, which defaults to
        /// withGPU. Dispatch goes through ValidatedProcessOption, never this field directly, but
        /// exception messages print this raw value.
        /// </summary>
        protected Structs.ProcessOption _processOptionChoice = Structs.ProcessOption.scheduledParallelJobs;
        // GPU processing on GPU within job is not supported

        protected void SyncProcessOption()
        {
            // Resources are created or disposed only in play mode. Outside play mode nothing
            // happens here, so neither the native copies nor the GPU helper exist, and _didInitGPU
            // stays false.
            if (Application.isPlaying)
            {
                // Each branch keeps alive the resources its path reads and disposes the rest.
                // Options without a case, such as dryRun, leave the current resources as they are.
                switch (ValidatedProcessOption)
                {
                    case Structs.ProcessOption.direct:
                        // The direct path reads only managed arrays and the per-face NativeArrays,
                        // so both the native copies and the GPU helper can go. Jobs are only
                        // started inside Calculate and completed before it returns, so no job
                        // still references the arrays disposed here.
                        CleanupJobs();
                        CleanupGPU();
                        break;
                    case Structs.ProcessOption.scheduledJobs:
                    case Structs.ProcessOption.scheduledParallelJobs:
                        // InitJobs is guarded by _didInitJobs, so switching between the two job
                        // options reuses the existing copies instead of reallocating them.
                        InitJobs();
                        CleanupGPU();
                        break;
                    case Structs.ProcessOption.withGPU:
                        CleanupJobs();
                        // The GPU helper is created after the job copies are freed, so only one
                        // backend holds topology data at a time.
                        InitGPU();
                        break;
                }
            }
        }


        public Structs.ProcessOption ProcessOptionChoice
        {
            get { return _processOptionChoice; }
            // The resources are resynchronised only on a real change, so assigning the current
            // value again costs nothing and does not rebuild the GPU helper.
            set
            {
                if (_processOptionChoice != value)
                {
                    _processOptionChoice = value;
                    SyncProcessOption();
                }
            }
        }

        /// <summary>
        /// Structs.ValidateProcessOption maps the stored choice to the option actually used.
        /// SyncProcessOption and every Calculate overload switch on this result.
        /// </summary>
        public Structs.ProcessOption ValidatedProcessOption
        {
            get { return Structs.ValidateProcessOption(_processOptionChoice); }
        }

        // Number of loops inside a batch (has affect only on processing when ProcessOption is set to scheduledParallelJobs)
        public int innerLoopBatchCount = 32;

        /// <summary>
        /// The arrays are stored by reference. Init reads quads.Length and tris.Length, so both
        /// must be non-null; an empty array means no faces of that kind. Adjacency tables and UVs
        /// must be sized for the same vertex count that later Calculate calls pass.
        /// </summary>
        public RecalculateTangents(int[] quads,
                                   int[] vertQuads,
                                   int[] vertQuadsStartIndices,
                                   int[] vertQuadCounts,
                                   int[] tris,
                                   int[] vertTriangles,
                                   int[] vertTrianglesStartIndices,
                                   int[] vertTriangleCounts,
                                   Vector2[] uvs,
                                   Structs.ProcessOption processOption = Structs.ProcessOption.withGPU)
        {
            _quads = quads;
            // This flag later lets the parallel path skip quad work when the mesh has no quads.
            _hasQuads = quads != null && quads.Length > 0;
            _vertQuads = vertQuads;
            _vertQuadsStartIndices = vertQuadsStartIndices;
            _vertQuadCounts = vertQuadCounts;
            _triangles = tris;
            _hasTriangles = tris != null && tris.Length > 0;
            _vertTriangles = vertTriangles;
            _vertTrianglesStartIndices = vertTrianglesStartIndices;
            _vertTriangleCounts = vertTriangleCounts;
            _uvs = uvs;
            // The option must be stored before SyncProcessOption, which reads it through
            // ValidatedProcessOption to decide what to allocate.
            _processOptionChoice = processOption;
            SyncProcessOption();
            // The per-face arrays are allocated for every option, because all CPU paths write into
            // them.
            Init();
        }

        /// <summary>
        /// Each cleanup step checks its own flag, so calling Release twice does nothing the second
        /// time. After this call Calculate can no longer compute tangents.
        /// </summary>
        public void Release()
        {
            Cleanup();
            CleanupJobs();
            CleanupGPU();
        }

        protected void Init()
        {
            if (!_didInit)
            {
                // Integer division gives the face count, so 8 quad indices give 2 entries. An
                // empty array gives a zero-length NativeArray, which the loops and the skipped
                // parallel stages never index.
                _quadTangentDirsNA = new NativeArray<SurfaceTangentDirs>(_quads.Length / 4, Allocator.Persistent);
                _triangleTangentDirsNA = new NativeArray<SurfaceTangentDirs>(_triangles.Length / 3, Allocator.Persistent);
                _didInit = true;
            }
        }

        protected void Cleanup()
        {
            if (_didInit)
            {
                // Persistent allocations are not freed automatically, so this is where the
                // per-face memory is returned.
                _quadTangentDirsNA.Dispose();
                _triangleTangentDirsNA.Dispose();
                // Clearing the flag makes later Calculate calls refuse to run instead of touching
                // disposed arrays.
                _didInit = false;
            }
        }

        protected void InitJobs()
        {
            if(!_didInitJobs)
            {
                // Each array is copied into native memory once, so per-frame calls pay no copy
                // cost for topology.
                _quadsNA = new NativeArray<int>(_quads, Allocator.Persistent);
                _vertQuadsNA = new NativeArray<int>(_vertQuads, Allocator.Persistent);
                _vertQuadsStartIndicesNA = new NativeArray<int>(_vertQuadsStartIndices, Allocator.Persistent);
                _vertQuadCountsNA = new NativeArray<int>(_vertQuadCounts, Allocator.Persistent);
                _trianglesNA = new NativeArray<int>(_triangles, Allocator.Persistent);
                _vertTrianglesNA = new NativeArray<int>(_vertTriangles, Allocator.Persistent);
                _vertTrianglesStartIndicesNA = new NativeArray<int>(_vertTrianglesStartIndices, Allocator.Persistent);
                _vertTriangleCountsNA = new NativeArray<int>(_vertTriangleCounts, Allocator.Persistent);
                _uvsNA = new NativeArray<Vector2>(_uvs, Allocator.Persistent);
                _didInitJobs = true;
            }
        }

        protected void CleanupJobs()
        {
            if (_didInitJobs)
            {
                // These arrays are independent, so the order of disposal does not matter.
                _quadsNA.Dispose();
                _vertQuadsNA.Dispose();
                _vertQuadsStartIndicesNA.Dispose();
                _vertQuadCountsNA.Dispose();
                _trianglesNA.Dispose();
                _vertTrianglesNA.Dispose();
                _vertTrianglesStartIndicesNA.Dispose();
                _vertTriangleCountsNA.Dispose();
                _uvsNA.Dispose();
                _didInitJobs = false;
            }
        }

        protected void InitGPU()
        {
            if(!_didInitGPU)
            {
                // The helper receives the managed arrays and builds whatever it needs on its own
                // side. It is freed only through its Release in CleanupGPU.
                _recalculateTangentsGPU = new RecalculateTangentsGPU(_quads,
                                                                     _vertQuads,
                                                                     _vertQuadsStartIndices,
                                                                     _vertQuadCounts,
                                                                     _triangles,
                                                                     _vertTriangles,
                                                                     _vertTrianglesStartIndices,
                                                                     _vertTriangleCounts,
                                                                     _uvs);
                _didInitGPU = true;
            }
        }

        protected void CleanupGPU()
        {
            if (_didInitGPU)
            {
                _recalculateTangentsGPU.Release();
                // Dropping the reference together with the flag keeps the GraphicsBuffer overload
                // from reaching a released helper.
                _recalculateTangentsGPU = null;
                _didInitGPU = false;
            }
        }

        // Intermediate struct to hold surface direction of tangent in 2 pieces according to paper by Lengyel
        protected struct SurfaceTangentDirs
        {
            /// <summary>
            /// sdir is the change in surface position per unit of U, so its length is world
            /// distance per UV unit. Faces with larger values weigh more in the per-vertex sum.
            /// </summary>
            public Vector3 sdir;
            /// <summary>
            /// tdir is the change in position per unit of V. The vertex stage uses it only for the
            /// sign of the handedness.
            /// </summary>
            public Vector3 tdir;
        }

        /// <summary>
        /// This job runs both face loops in one Execute and is used by the scheduledJobs option
        /// through Run. idx counts faces, so quad k lands in slot k even though i advances by four.
        /// </summary>
        [BurstCompile]
        private struct CalculateSurfaceTangentDirsJob : IJob
        {
            public NativeArray<SurfaceTangentDirs> quadTangentDirsOut;
            public NativeArray<SurfaceTangentDirs> triangleTangentDirsOut;
            [ReadOnly]
            public NativeArray<int> quads, triangles;
            [ReadOnly]
            public NativeArray<Vector2> uvs;
            [ReadOnly]
            public NativeArray<Vector3> vertexPositions;

            public void Execute()
            {
                // Loop over quads for calculating SurfaceTangentDirs
                int idx = 0;
                // Worked example: corners at (0,0,0), (1,0,0) and (0,1,0) with UVs (0,0), (1,0)
                // and (0,1) give d1=(1,0,0), d2=(0,1,0), u1=(1,0), u2=(0,1), det=1, sdir=(1,0,0)
                // and tdir=(0,1,0).
                for (int i = 0; i < quads.Length; i += 4)
                {
                    int vidx0 = quads[i];
                    int vidx1 = quads[i + 1];
                    int vidx2 = quads[i + 2];
                    Vector3 v0 = vertexPositions[vidx0];
                    Vector3 v1 = vertexPositions[vidx1];
                    Vector3 v2 = vertexPositions[vidx2];
                    Vector3 d1 = v1 - v0;
                    Vector3 d2 = v2 - v0;
                    Vector2 u1 = uvs[vidx1] - uvs[vidx0];
                    Vector2 u2 = uvs[vidx2] - uvs[vidx0];
                    // det is the 2D cross product of the UV edges, twice the signed UV area.
                    // Mirrored UVs make it negative, which flips r and with it both sdir and tdir.
                    float det = u1.x * u2.y - u2.x * u1.y;
                    // Only an exact zero is adjusted. If all three UVs are equal, u1 and u2 are
                    // zero, so r becomes 10000 but both numerators are zero, and the face adds
                    // zero to its vertices. Collinear but distinct UVs leave non-zero numerators
                    // scaled by 10000.
                    if (det == 0f)
                    {
                        // to avoid Infinity or NaN if determinate is zero we add small value
                        det += 0.0001f;
                    }
                    float r = 1.0f / det;
                    // These lines solve d1 = u1.x*S + u1.y*T and d2 = u2.x*S + u2.y*T for S and T
                    // by Cramer's rule, giving the position derivatives along U and V.
                    Vector3 sdir = r * (d1 * u2.y - d2 * u1.y);
                    Vector3 tdir = r * (d2 * u1.x - d1 * u2.x);
                    quadTangentDirsOut[idx] = new SurfaceTangentDirs { sdir = sdir, tdir = tdir };
                    idx++;
                }

                // Loop over triangles for calculating SurfaceTangentDirs
                idx = 0;
                // The triangle loop restarts idx at zero because triangles use their own output
                // array. It mirrors the quad loop with a stride of three.
                for (int i = 0; i < triangles.Length; i += 3)
                {
                    int vidx0 = triangles[i];
                    int vidx1 = triangles[i + 1];
                    int vidx2 = triangles[i + 2];
                    Vector3 v0 = vertexPositions[vidx0];
                    Vector3 v1 = vertexPositions[vidx1];
                    Vector3 v2 = vertexPositions[vidx2];
                    Vector3 d1 = v1 - v0;
                    Vector3 d2 = v2 - v0;
                    Vector2 u1 = uvs[vidx1] - uvs[vidx0];
                    Vector2 u2 = uvs[vidx2] - uvs[vidx0];
                    float det = u1.x * u2.y - u2.x * u1.y;
                    if (det == 0f)
                    {
                        // to avoid Infinity or NaN if determinate is zero we add small value
                        det += 0.0001f;
                    }
                    float r = 1.0f / det;
                    Vector3 sdir = r * (d1 * u2.y - d2 * u1.y);
                    Vector3 tdir = r * (d2 * u1.x - d1 * u2.x);
                    triangleTangentDirsOut[idx] = new SurfaceTangentDirs { sdir = sdir, tdir = tdir };
                    idx++;
                }
            }
        }

        /// <summary>
        /// This job matches the single-threaded job above but reads positions from the
        /// vertex-struct array. The face stage touches only the position field, never normal or
        /// tangent.
        /// </summary>
        [BurstCompile]
        private struct CalculateSurfaceTangentDirsJobVertexDataPositionNormalTangent : IJob
        {
            public NativeArray<SurfaceTangentDirs> quadTangentDirsOut;
            public NativeArray<SurfaceTangentDirs> triangleTangentDirsOut;
            [ReadOnly]
            public NativeArray<int> quads, triangles;
            [ReadOnly]
            public NativeArray<Vector2> uvs;
            [ReadOnly]
            public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;

            public void Execute()
            {
                // Loop over quads for calculating SurfaceTangentDirs
                int idx = 0;
                for (int i = 0; i < quads.Length; i += 4)
                {
                    int vidx0 = quads[i];
                    int vidx1 = quads[i + 1];
                    int vidx2 = quads[i + 2];
                    Vector3 v0 = vertexData[vidx0].position;
                    Vector3 v1 = vertexData[vidx1].position;
                    Vector3 v2 = vertexData[vidx2].position;
                    Vector3 d1 = v1 - v0;
                    Vector3 d2 = v2 - v0;
                    Vector2 u1 = uvs[vidx1] - uvs[vidx0];
                    Vector2 u2 = uvs[vidx2] - uvs[vidx0];
                    float det = u1.x * u2.y - u2.x * u1.y;
                    if (det == 0f)
                    {
                        // to avoid Infinity or NaN if determinate is zero we add small value
                        det += 0.0001f;
                    }
                    float r = 1.0f / det;
                    Vector3 sdir = r * (d1 * u2.y - d2 * u1.y);
                    Vector3 tdir = r * (d2 * u1.x - d1 * u2.x);
                    quadTangentDirsOut[idx] = new SurfaceTangentDirs { sdir = sdir, tdir = tdir };
                    idx++;
                }

                // Loop over triangles for calculating SurfaceTangentDirs
                idx = 0;
                for (int i = 0; i < triangles.Length; i += 3)
                {
                    int vidx0 = triangles[i];
                    int vidx1 = triangles[i + 1];
                    int vidx2 = triangles[i + 2];
                    Vector3 v0 = vertexData[vidx0].position;
                    Vector3 v1 = vertexData[vidx1].position;
                    Vector3 v2 = vertexData[vidx2].position;
                    Vector3 d1 = v1 - v0;
                    Vector3 d2 = v2 - v0;
                    Vector2 u1 = uvs[vidx1] - uvs[vidx0];
                    Vector2 u2 = uvs[vidx2] - uvs[vidx0];
                    float det = u1.x * u2.y - u2.x * u1.y;
                    // The integer 0 is promoted to float, so this is the same exact-zero test as
                    // in the other jobs.
                    if (det == 0)
                    {
                        // to avoid Infinity or NaN if determinate is zero we add small value
                        det += 0.0001f;
                    }
                    float r = 1.0f / det;
                    Vector3 sdir = r * (d1 * u2.y - d2 * u1.y);
                    Vector3 tdir = r * (d2 * u1.x - d1 * u2.x);
                    triangleTangentDirsOut[idx] = new SurfaceTangentDirs { sdir = sdir, tdir = tdir };
                    idx++;
                }
            }
        }

        // Quads - parallel
        [BurstCompile]
        private struct CalculateSurfaceTangentDirsQuadsJobs : IJobParallelFor
        {
            /// <summary>
            /// This job computes one quad per Execute call. The caller schedules it with the quad
            /// count, not the index count.
            /// </summary>
            public NativeArray<SurfaceTangentDirs> quadTangentDirsOut;
            [ReadOnly]
            public NativeArray<int> quads;
            [ReadOnly]
            public NativeArray<Vector2> uvs;
            [ReadOnly]
            public NativeArray<Vector3> vertexPositions;

            /// <summary>
            /// index is the quad number and i is its first entry, so index 5 reads _quads entries
            /// 20 to 22. Each call writes only slot index, which matches IJobParallelFor's rule
            /// that a call writes only its own element.
            /// </summary>
            public void Execute(int index)
            {
                // Calculating SurfaceTangentDirs
                int i = index * 4;
                int vidx0 = quads[i];
                int vidx1 = quads[i + 1];
                int vidx2 = quads[i + 2];
                Vector3 v0 = vertexPositions[vidx0];
                Vector3 v1 = vertexPositions[vidx1];
                Vector3 v2 = vertexPositions[vidx2];
                Vector3 d1 = v1 - v0;
                Vector3 d2 = v2 - v0;
                Vector2 u1 = uvs[vidx1] - uvs[vidx0];
                Vector2 u2 = uvs[vidx2] - uvs[vidx0];
                float det = u1.x * u2.y - u2.x * u1.y;
                if (det == 0f)
                {
                    // to avoid Infinity or NaN if determinate is zero we add small value
                    det += 0.0001f;
                }
                float r = 1.0f / det;
                Vector3 sdir = r * (d1 * u2.y - d2 * u1.y);
                Vector3 tdir = r * (d2 * u1.x - d1 * u2.x);
                quadTangentDirsOut[index] = new SurfaceTangentDirs { sdir = sdir, tdir = tdir };
            }
        }

        // Triangles - parallel
        [BurstCompile]
        private struct CalculateSurfaceTangentDirsTrianglesJobs : IJobParallelFor
        {
            /// <summary>
            /// This job is the triangle counterpart, scheduled with the triangle count.
            /// </summary>
            public NativeArray<SurfaceTangentDirs> triangleTangentDirsOut;
            [ReadOnly]
            public NativeArray<int> triangles;
            [ReadOnly]
            public NativeArray<Vector2> uvs;
            [ReadOnly]
            public NativeArray<Vector3> vertexPositions;

            /// <summary>
            /// With a stride of three, index 5 reads entries 15, 16 and 17. Reads of positions and
            /// UVs at arbitrary vertex indices are allowed because those arrays are read-only.
            /// </summary>
            public void Execute(int index)
            {
                // Calculating SurfaceTangentDirs
                int i = index * 3;
                int vidx0 = triangles[i];
                int vidx1 = triangles[i + 1];
                int vidx2 = triangles[i + 2];
                Vector3 v0 = vertexPositions[vidx0];
                Vector3 v1 = vertexPositions[vidx1];
                Vector3 v2 = vertexPositions[vidx2];
                Vector3 d1 = v1 - v0;
                Vector3 d2 = v2 - v0;
                Vector2 u1 = uvs[vidx1] - uvs[vidx0];
                Vector2 u2 = uvs[vidx2] - uvs[vidx0];
                float det = u1.x * u2.y - u2.x * u1.y;
                if (det == 0f)
                {
                    // to avoid Infinity or NaN if determinate is zero we add small value
                    det += 0.0001f;
                }
                float r = 1.0f / det;
                Vector3 sdir = r * (d1 * u2.y - d2 * u1.y);
                Vector3 tdir = r * (d2 * u1.x - d1 * u2.x);
                triangleTangentDirsOut[index] = new SurfaceTangentDirs { sdir = sdir, tdir = tdir };
            }
        }

        // Quads - parallel
        [BurstCompile]
        private struct CalculateSurfaceTangentDirsQuadsJobsVertexDataPositionNormalTangent : IJobParallelFor
        {
            /// <summary>
            /// This is the parallel quad job for vertex-struct input. Only .position is read, so
            /// concurrent calls never conflict over the struct array.
            /// </summary>
            public NativeArray<SurfaceTangentDirs> quadTangentDirsOut;
            [ReadOnly]
            public NativeArray<int> quads;
            [ReadOnly]
            public NativeArray<Vector2> uvs;
            [ReadOnly]
            public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;

            /// <summary>
            /// Apart from reading .position, the indexing matches the Vector3 parallel quad job: a
            /// quad number in, one slot out.
            /// </summary>
            public void Execute(int index)
            {
                // Calculating SurfaceTangentDirs
                int i = index * 4;
                int vidx0 = quads[i];
                int vidx1 = quads[i + 1];
                int vidx2 = quads[i + 2];
                Vector3 v0 = vertexData[vidx0].position;
                Vector3 v1 = vertexData[vidx1].position;
                Vector3 v2 = vertexData[vidx2].position;
                Vector3 d1 = v1 - v0;
                Vector3 d2 = v2 - v0;
                Vector2 u1 = uvs[vidx1] - uvs[vidx0];
                Vector2 u2 = uvs[vidx2] - uvs[vidx0];
                float det = u1.x * u2.y - u2.x * u1.y;
                if (det == 0f)
                {
                    // to avoid Infinity or NaN if determinate is zero we add small value
                    det += 0.0001f;
                }
                float r = 1.0f / det;
                Vector3 sdir = r * (d1 * u2.y - d2 * u1.y);
                Vector3 tdir = r * (d2 * u1.x - d1 * u2.x);
                quadTangentDirsOut[index] = new SurfaceTangentDirs { sdir = sdir, tdir = tdir };
            }
        }

        // Triangles - parallel
        [BurstCompile]
        private struct CalculateSurfaceTangentDirsTrianglesJobsVertexDataPositionNormalTangent : IJobParallelFor
        {
            /// <summary>
            /// This is the parallel triangle job for vertex-struct input, scheduled with the
            /// triangle count.
            /// </summary>
            public NativeArray<SurfaceTangentDirs> triangleTangentDirsOut;
            [ReadOnly]
            public NativeArray<int> triangles;
            [ReadOnly]
            public NativeArray<Vector2> uvs;
            [ReadOnly]
            public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;

            /// <summary>
            /// index is the triangle number and i = index * 3 is its first entry in the triangle
            /// list.
            /// </summary>
            public void Execute(int index)
            {
                // Calculating SurfaceTangentDirs
                int i = index * 3;
                int vidx0 = triangles[i];
                int vidx1 = triangles[i + 1];
                int vidx2 = triangles[i + 2];
                Vector3 v0 = vertexData[vidx0].position;
                Vector3 v1 = vertexData[vidx1].position;
                Vector3 v2 = vertexData[vidx2].position;
                Vector3 d1 = v1 - v0;
                Vector3 d2 = v2 - v0;
                Vector2 u1 = uvs[vidx1] - uvs[vidx0];
                Vector2 u2 = uvs[vidx2] - uvs[vidx0];
                float det = u1.x * u2.y - u2.x * u1.y;
                if (det == 0f)
                {
                    // to avoid Infinity or NaN if determinate is zero we add small value
                    det += 0.0001f;
                }
                float r = 1.0f / det;
                Vector3 sdir = r * (d1 * u2.y - d2 * u1.y);
                Vector3 tdir = r * (d2 * u1.x - d1 * u2.x);
                triangleTangentDirsOut[index] = new SurfaceTangentDirs { sdir = sdir, tdir = tdir };
            }
        }

        // Method is used for direct option where no job is used
        protected void CalculateSurfaceTangentDirsDirect(Vector3[] vertexPositions)
        {
            // Loop over quads for calculating SurfaceTangentDirs
            int idx = 0;
            // The direct path runs the same formula on the main thread over managed _quads and
            // _uvs and writes into the persistent NativeArray. The vertex stage then reads it the
            // same way on every path.
            for (int i = 0; i < _quads.Length; i += 4)
            {
                int vidx0 = _quads[i];
                int vidx1 = _quads[i + 1];
                int vidx2 = _quads[i + 2];
                Vector3 v0 = vertexPositions[vidx0];
                Vector3 v1 = vertexPositions[vidx1];
                Vector3 v2 = vertexPositions[vidx2];
                Vector3 d1 = v1 - v0;
                Vector3 d2 = v2 - v0;
                Vector2 u1 = _uvs[vidx1] - _uvs[vidx0];
                Vector2 u2 = _uvs[vidx2] - _uvs[vidx0];
                float det = u1.x * u2.y - u2.x * u1.y;
                if (det == 0f)
                {
                    // to avoid Infinity or NaN if determinate is zero we add small value
                    det += 0.0001f;
                }
                float r = 1.0f / det;
                Vector3 sdir = r * (d1 * u2.y - d2 * u1.y);
                Vector3 tdir = r * (d2 * u1.x - d1 * u2.x);
                _quadTangentDirsNA[idx] = new SurfaceTangentDirs { sdir = sdir, tdir = tdir };
                idx++;
            }

            // Loop over triangles for calculating SurfaceTangentDirs
            idx = 0;
            // vertexPositions must cover every index that appears in _triangles; nothing here
            // checks the range.
            for (int i = 0; i < _triangles.Length; i += 3)
            {
                int vidx0 = _triangles[i];
                int vidx1 = _triangles[i + 1];
                int vidx2 = _triangles[i + 2];
                Vector3 v0 = vertexPositions[vidx0];
                Vector3 v1 = vertexPositions[vidx1];
                Vector3 v2 = vertexPositions[vidx2];
                Vector3 d1 = v1 - v0;
                Vector3 d2 = v2 - v0;
                Vector2 u1 = _uvs[vidx1] - _uvs[vidx0];
                Vector2 u2 = _uvs[vidx2] - _uvs[vidx0];
                float det = u1.x * u2.y - u2.x * u1.y;
                if (det == 0f)
                {
                    // to avoid Infinity or NaN if determinate is zero we add small value
                    det += 0.0001f;
                }
                float r = 1.0f / det;
                Vector3 sdir = r * (d1 * u2.y - d2 * u1.y);
                Vector3 tdir = r * (d2 * u1.x - d1 * u2.x);
                _triangleTangentDirsNA[idx] = new SurfaceTangentDirs { sdir = sdir, tdir = tdir };
                idx++;
            }
        }

        /// <summary>
        /// This job builds the tangent for every vertex in one Execute and is used by scheduledJobs
        /// after the face job has run. The vertex count comes from vertexTangentsOut.Length, so
        /// normals and both start/count tables need at least that many entries.
        /// </summary>
        [BurstCompile]
        private struct CalculateVertexTangentsJob : IJob
        {
            public NativeArray<Vector4> vertexTangentsOut;
            [ReadOnly]
            public NativeArray<int> vertQuads;
            [ReadOnly]
            public NativeArray<int> vertQuadsStartIndices;
            [ReadOnly]
            public NativeArray<int> vertQuadCounts;
            [ReadOnly]
            public NativeArray<SurfaceTangentDirs> quadTangentDirs;
            [ReadOnly]
            public NativeArray<int> vertTriangles;
            [ReadOnly]
            public NativeArray<int> vertTrianglesStartIndices;
            [ReadOnly]
            public NativeArray<int> vertTriangleCounts;
            [ReadOnly]
            public NativeArray<SurfaceTangentDirs> triangleTangentDirs;
            [ReadOnly]
            public NativeArray<Vector3> vertexNormals;

            public void Execute()
            {
                // Vertex i uses only its own adjacency ranges, so the result does not depend on
                // loop order.
                for (int i = 0; i < vertexTangentsOut.Length; i++)
                {
                    // Loop to calculate vertex tangents (orthonormalized per vertex tangent)
                    Vector3 n = vertexNormals[i];
                    Vector3 sdir = Vector3.zero;
                    Vector3 tdir = Vector3.zero;
                    // First sdir and tdir by neighbouring quads
                    int startIdx = vertQuadsStartIndices[i];
                    // length is an exclusive end index, not a count. Start 4 with count 3 gives j
                    // = 4, 5, 6.
                    int length = startIdx + vertQuadCounts[i];
                    for (int j = startIdx; j < length; j++)
                    {
                        int quadIdx = vertQuads[j];
                        // The face directions are summed without normalization, so each face's
                        // weight is the magnitude of its own sdir and tdir.
                        sdir += quadTangentDirs[quadIdx].sdir;
                        tdir += quadTangentDirs[quadIdx].tdir;
                    }
                    // Second sdir and tdir by neighbouring triangles
                    startIdx = vertTrianglesStartIndices[i];
                    length = startIdx + vertTriangleCounts[i];
                    for (int j = startIdx; j < length; j++)
                    {
                        int triangleIdx = vertTriangles[j];
                        sdir += triangleTangentDirs[triangleIdx].sdir;
                        tdir += triangleTangentDirs[triangleIdx].tdir;
                    }
                    // This Gram-Schmidt step removes the part of sdir along the normal. With
                    // n=(0,0,1) and sdir=(1,0,0.5) it subtracts (0,0,0.5), leaving (1,0,0). If
                    // sdir is zero or parallel to n, as for a vertex with no listed faces, Unity's
                    // normalized returns the zero vector.
                    Vector3 tan1 = (sdir - n * Vector3.Dot(n, sdir)).normalized;
                    // The sign compares cross(n, sdir) with the summed tdir. With n=(0,0,1) and
                    // sdir=(1,0,0) the cross product is (0,1,0), so tdir=(0,1,0) gives +1, and a
                    // mirrored tdir=(0,-1,0) gives -1.
                    float handedness = (Vector3.Dot(Vector3.Cross(n, sdir), tdir) < 0f) ? -1f : 1f;
                    Vector4 vertexTangent;
                    vertexTangent.x = tan1.x;
                    vertexTangent.y = tan1.y;
                    vertexTangent.z = tan1.z;
                    // Storing the sign in w follows Unity's tangent convention, where the
                    // bitangent is cross(normal, tangent.xyz) * w.
                    vertexTangent.w = handedness;
                    vertexTangentsOut[i] = vertexTangent;
                }
            }
        }

        /// <summary>
        /// This variant takes normals from the vertex structs and writes the tangent back into the
        /// same array.
        /// </summary>
        [BurstCompile]
        private struct CalculateVertexTangentsJobVertexDataPositionNormalTangent : IJob
        {
            public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;
            [ReadOnly]
            public NativeArray<int> vertQuads;
            [ReadOnly]
            public NativeArray<int> vertQuadsStartIndices;
            [ReadOnly]
            public NativeArray<int> vertQuadCounts;
            [ReadOnly]
            public NativeArray<SurfaceTangentDirs> quadTangentDirs;
            [ReadOnly]
            public NativeArray<int> vertTriangles;
            [ReadOnly]
            public NativeArray<int> vertTrianglesStartIndices;
            [ReadOnly]
            public NativeArray<int> vertTriangleCounts;
            [ReadOnly]
            public NativeArray<SurfaceTangentDirs> triangleTangentDirs;

            public void Execute()
            {
                for (int i = 0; i < vertexData.Length; i++)
                {
                    // Loop to calculate vertex tangents (orthonormalized per vertex tangent)
                    Structs.VertexDataPositionNormalTangent vData = vertexData[i];
                    // The NativeArray indexer returned a copy, so vData is local until it is
                    // written back below.
                    Vector3 n = vData.normal;
                    Vector3 sdir = Vector3.zero;
                    Vector3 tdir = Vector3.zero;
                    // First sdir and tdir by neighbouring quads
                    int startIdx = vertQuadsStartIndices[i];
                    int length = startIdx + vertQuadCounts[i];
                    for (int j = startIdx; j < length; j++)
                    {
                        int quadIdx = vertQuads[j];
                        sdir += quadTangentDirs[quadIdx].sdir;
                        tdir += quadTangentDirs[quadIdx].tdir;
                    }
                    // Second sdir and tdir by neighbouring triangles
                    startIdx = vertTrianglesStartIndices[i];
                    length = startIdx + vertTriangleCounts[i];
                    for (int j = startIdx; j < length; j++)
                    {
                        int triangleIdx = vertTriangles[j];
                        sdir += triangleTangentDirs[triangleIdx].sdir;
                        tdir += triangleTangentDirs[triangleIdx].tdir;
                    }
                    Vector3 tan1 = (sdir - n * Vector3.Dot(n, sdir)).normalized;
                    float handedness = (Vector3.Dot(Vector3.Cross(n, sdir), tdir) < 0f) ? -1f : 1f;
                    Vector4 vertexTangent;
                    vertexTangent.x = tan1.x;
                    vertexTangent.y = tan1.y;
                    vertexTangent.z = tan1.z;
                    vertexTangent.w = handedness;
                    // Setting vData.tangent changes only the local copy. The assignment on the
                    // next line stores it in the array.
                    vData.tangent = vertexTangent;
                    vertexData[i] = vData;
                }
            }
        }

        /// <summary>
        /// This parallel job computes one vertex per Execute call and is scheduled with
        /// outTangents.Length. It is used when both face kinds exist, and each call writes only its
        /// own slot i.
        /// </summary>
        [BurstCompile]
        private struct CalculateVertexTangentsQuadsAndTrianglesJobs : IJobParallelFor
        {
            public NativeArray<Vector4> vertexTangentsOut;
            [ReadOnly]
            public NativeArray<int> vertQuads;
            [ReadOnly]
            public NativeArray<int> vertQuadsStartIndices;
            [ReadOnly]
            public NativeArray<int> vertQuadCounts;
            [ReadOnly]
            public NativeArray<SurfaceTangentDirs> quadTangentDirs;
            [ReadOnly]
            public NativeArray<int> vertTriangles;
            [ReadOnly]
            public NativeArray<int> vertTrianglesStartIndices;
            [ReadOnly]
            public NativeArray<int> vertTriangleCounts;
            [ReadOnly]
            public NativeArray<SurfaceTangentDirs> triangleTangentDirs;
            [ReadOnly]
            public NativeArray<Vector3> vertexNormals;

            public void Execute(int i)
            {
                // Loop to calculate vertex tangents (orthonormalized per vertex tangent)
                Vector3 n = vertexNormals[i];
                Vector3 sdir = Vector3.zero;
                Vector3 tdir = Vector3.zero;
                // First sdir and tdir by neighbouring quads
                int startIdx = vertQuadsStartIndices[i];
                // A vertex shared by quads and triangles accumulates both kinds into the same sdir
                // and tdir before orthogonalization.
                int length = startIdx + vertQuadCounts[i];
                for (int j = startIdx; j < length; j++)
                {
                    int quadIdx = vertQuads[j];
                    sdir += quadTangentDirs[quadIdx].sdir;
                    tdir += quadTangentDirs[quadIdx].tdir;
                }
                // Second sdir and tdir by neighbouring triangles
                startIdx = vertTrianglesStartIndices[i];
                length = startIdx + vertTriangleCounts[i];
                for (int j = startIdx; j < length; j++)
                {
                    int triangleIdx = vertTriangles[j];
                    sdir += triangleTangentDirs[triangleIdx].sdir;
                    tdir += triangleTangentDirs[triangleIdx].tdir;
                }
                Vector3 tan1 = (sdir - n * Vector3.Dot(n, sdir)).normalized;
                float handedness = (Vector3.Dot(Vector3.Cross(n, sdir), tdir) < 0f) ? -1f : 1f;
                Vector4 vertexTangent;
                vertexTangent.x = tan1.x;
                vertexTangent.y = tan1.y;
                vertexTangent.z = tan1.z;
                vertexTangent.w = handedness;
                vertexTangentsOut[i] = vertexTangent;
            }
        }

        /// <summary>
        /// This quad-only variant is used when _hasTriangles is false. It has no triangle fields,
        /// so the empty triangle arrays are never bound.
        /// </summary>
        [BurstCompile]
        private struct CalculateVertexTangentsQuadsJobs : IJobParallelFor
        {
            public NativeArray<Vector4> vertexTangentsOut;
            [ReadOnly]
            public NativeArray<int> vertQuads;
            [ReadOnly]
            public NativeArray<int> vertQuadsStartIndices;
            [ReadOnly]
            public NativeArray<int> vertQuadCounts;
            [ReadOnly]
            public NativeArray<SurfaceTangentDirs> quadTangentDirs;
            [ReadOnly]
            public NativeArray<Vector3> vertexNormals;

            public void Execute(int i)
            {
                // Loop to calculate vertex tangents (orthonormalized per vertex tangent)
                Vector3 n = vertexNormals[i];
                Vector3 sdir = Vector3.zero;
                Vector3 tdir = Vector3.zero;
                // First sdir and tdir by neighbouring quads
                int startIdx = vertQuadsStartIndices[i];
                int length = startIdx + vertQuadCounts[i];
                for (int j = startIdx; j < length; j++)
                {
                    int quadIdx = vertQuads[j];
                    sdir += quadTangentDirs[quadIdx].sdir;
                    tdir += quadTangentDirs[quadIdx].tdir;
                }
                // With only quads, a vertex that has no listed quads gets a zero xyz tangent and w
                // = +1, because the dot product is zero, which is not below zero.
                Vector3 tan1 = (sdir - n * Vector3.Dot(n, sdir)).normalized;
                float handedness = (Vector3.Dot(Vector3.Cross(n, sdir), tdir) < 0f) ? -1f : 1f;
                Vector4 vertexTangent;
                vertexTangent.x = tan1.x;
                vertexTangent.y = tan1.y;
                vertexTangent.z = tan1.z;
                vertexTangent.w = handedness;
                vertexTangentsOut[i] = vertexTangent;
            }
        }

        /// <summary>
        /// This triangle-only variant is used when _hasQuads is false. It has no quad fields.
        /// </summary>
        [BurstCompile]
        private struct CalculateVertexTangentsTrianglesJobs : IJobParallelFor
        {
            public NativeArray<Vector4> vertexTangentsOut;
            [ReadOnly]
            public NativeArray<int> vertTriangles;
            [ReadOnly]
            public NativeArray<int> vertTrianglesStartIndices;
            [ReadOnly]
            public NativeArray<int> vertTriangleCounts;
            [ReadOnly]
            public NativeArray<SurfaceTangentDirs> triangleTangentDirs;
            [ReadOnly]
            public NativeArray<Vector3> vertexNormals;

            public void Execute(int i)
            {
                // Loop to calculate vertex tangents (orthonormalized per vertex tangent)
                Vector3 n = vertexNormals[i];
                Vector3 sdir = Vector3.zero;
                Vector3 tdir = Vector3.zero;
                // sdir and tdir by neighbouring triangles
                int startIdx = vertTrianglesStartIndices[i];
                int length = startIdx + vertTriangleCounts[i];
                for (int j = startIdx; j < length; j++)
                {
                    int triangleIdx = vertTriangles[j];
                    sdir += triangleTangentDirs[triangleIdx].sdir;
                    tdir += triangleTangentDirs[triangleIdx].tdir;
                }
                Vector3 tan1 = (sdir - n * Vector3.Dot(n, sdir)).normalized;
                float handedness = (Vector3.Dot(Vector3.Cross(n, sdir), tdir) < 0f) ? -1f : 1f;
                Vector4 vertexTangent;
                vertexTangent.x = tan1.x;
                vertexTangent.y = tan1.y;
                vertexTangent.z = tan1.z;
                vertexTangent.w = handedness;
                vertexTangentsOut[i] = vertexTangent;
            }
        }

        /// <summary>
        /// This parallel vertex-struct job uses both face kinds. Each call reads and writes only
        /// element i of vertexData, so the whole array can stay writable under IJobParallelFor.
        /// </summary>
        [BurstCompile]
        private struct CalculateVertexTangentsQuadsAndTrianglesJobsVertexDataPositionNormalTangent : IJobParallelFor
        {
            public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;
            [ReadOnly]
            public NativeArray<int> vertQuads;
            [ReadOnly]
            public NativeArray<int> vertQuadsStartIndices;
            [ReadOnly]
            public NativeArray<int> vertQuadCounts;
            [ReadOnly]
            public NativeArray<SurfaceTangentDirs> quadTangentDirs;
            [ReadOnly]
            public NativeArray<int> vertTriangles;
            [ReadOnly]
            public NativeArray<int> vertTrianglesStartIndices;
            [ReadOnly]
            public NativeArray<int> vertTriangleCounts;
            [ReadOnly]
            public NativeArray<SurfaceTangentDirs> triangleTangentDirs;

            public void Execute(int i)
            {
                // Loop to calculate vertex tangents (orthonormalized per vertex tangent)
                Structs.VertexDataPositionNormalTangent vData = vertexData[i];
                Vector3 n = vData.normal;
                Vector3 sdir = Vector3.zero;
                Vector3 tdir = Vector3.zero;
                // First sdir and tdir by neighbouring quads
                int startIdx = vertQuadsStartIndices[i];
                int length = startIdx + vertQuadCounts[i];
                for (int j = startIdx; j < length; j++)
                {
                    int quadIdx = vertQuads[j];
                    sdir += quadTangentDirs[quadIdx].sdir;
                    tdir += quadTangentDirs[quadIdx].tdir;
                }
                // Second sdir and tdir by neighbouring triangles
                startIdx = vertTrianglesStartIndices[i];
                length = startIdx + vertTriangleCounts[i];
                for (int j = startIdx; j < length; j++)
                {
                    int triangleIdx = vertTriangles[j];
                    sdir += triangleTangentDirs[triangleIdx].sdir;
                    tdir += triangleTangentDirs[triangleIdx].tdir;
                }
                Vector3 tan1 = (sdir - n * Vector3.Dot(n, sdir)).normalized;
                float handedness = (Vector3.Dot(Vector3.Cross(n, sdir), tdir) < 0f) ? -1f : 1f;
                Vector4 vertexTangent;
                vertexTangent.x = tan1.x;
                vertexTangent.y = tan1.y;
                vertexTangent.z = tan1.z;
                vertexTangent.w = handedness;
                // Only the tangent field changes; position and normal are written back unchanged
                // with the struct.
                vData.tangent = vertexTangent;
                vertexData[i] = vData;
            }
        }

        /// <summary>
        /// This quad-only parallel variant for vertex-struct input is chosen when the mesh has no
        /// triangles.
        /// </summary>
        [BurstCompile]
        private struct CalculateVertexTangentsQuadsJobsVertexDataPositionNormalTangent : IJobParallelFor
        {
            public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;
            [ReadOnly]
            public NativeArray<int> vertQuads;
            [ReadOnly]
            public NativeArray<int> vertQuadsStartIndices;
            [ReadOnly]
            public NativeArray<int> vertQuadCounts;
            [ReadOnly]
            public NativeArray<SurfaceTangentDirs> quadTangentDirs;

            public void Execute(int i)
            {
                // Loop to calculate vertex tangents (orthonormalized per vertex tangent)
                Structs.VertexDataPositionNormalTangent vData = vertexData[i];
                Vector3 n = vData.normal;
                Vector3 sdir = Vector3.zero;
                Vector3 tdir = Vector3.zero;
                // First sdir and tdir by neighbouring quads
                int startIdx = vertQuadsStartIndices[i];
                int length = startIdx + vertQuadCounts[i];
                for (int j = startIdx; j < length; j++)
                {
                    int quadIdx = vertQuads[j];
                    sdir += quadTangentDirs[quadIdx].sdir;
                    tdir += quadTangentDirs[quadIdx].tdir;
                }
                Vector3 tan1 = (sdir - n * Vector3.Dot(n, sdir)).normalized;
                float handedness = (Vector3.Dot(Vector3.Cross(n, sdir), tdir) < 0f) ? -1f : 1f;
                Vector4 vertexTangent;
                vertexTangent.x = tan1.x;
                vertexTangent.y = tan1.y;
                vertexTangent.z = tan1.z;
                vertexTangent.w = handedness;
                vData.tangent = vertexTangent;
                vertexData[i] = vData;
            }
        }

        /// <summary>
        /// This triangle-only parallel variant for vertex-struct input is chosen when the mesh has
        /// no quads.
        /// </summary>
        [BurstCompile]
        private struct CalculateVertexTangentsTrianglesJobsVertexDataPositionNormalTangent : IJobParallelFor
        {
            public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;
            [ReadOnly]
            public NativeArray<int> vertTriangles;
            [ReadOnly]
            public NativeArray<int> vertTrianglesStartIndices;
            [ReadOnly]
            public NativeArray<int> vertTriangleCounts;
            [ReadOnly]
            public NativeArray<SurfaceTangentDirs> triangleTangentDirs;

            public void Execute(int i)
            {
                // Loop to calculate vertex tangents (orthonormalized per vertex tangent)
                Structs.VertexDataPositionNormalTangent vData = vertexData[i];
                Vector3 n = vData.normal;
                Vector3 sdir = Vector3.zero;
                Vector3 tdir = Vector3.zero;
                // sdir and tdir by neighbouring triangles
                int startIdx = vertTrianglesStartIndices[i];
                int length = startIdx + vertTriangleCounts[i];
                for (int j = startIdx; j < length; j++)
                {
                    int triangleIdx = vertTriangles[j];
                    sdir += triangleTangentDirs[triangleIdx].sdir;
                    tdir += triangleTangentDirs[triangleIdx].tdir;
                }
                Vector3 tan1 = (sdir - n * Vector3.Dot(n, sdir)).normalized;
                float handedness = (Vector3.Dot(Vector3.Cross(n, sdir), tdir) < 0f) ? -1f : 1f;
                Vector4 vertexTangent;
                vertexTangent.x = tan1.x;
                vertexTangent.y = tan1.y;
                vertexTangent.z = tan1.z;
                vertexTangent.w = handedness;
                vData.tangent = vertexTangent;
                vertexData[i] = vData;
            }
        }

        // Method is used for direct option where no job is used
        protected void CalculateVertexTangentsDirect(Vector4[] vertexTangentsOut, Vector3[] vertexNormals)
        {
            // This must run after CalculateSurfaceTangentDirsDirect in the same call, because it
            // reads the per-face arrays that method fills. The loop bound is outTangents.Length,
            // so inNormals and the start/count tables need at least that many entries.
            for (int i = 0; i < vertexTangentsOut.Length; i++)
            {
                // Loop to calculate vertex tangents (orthonormalized per vertex tangent)
                Vector3 n = vertexNormals[i];
                Vector3 sdir = Vector3.zero;
                Vector3 tdir = Vector3.zero;
                // First sdir and tdir by neighbouring quads
                int startIdx = _vertQuadsStartIndices[i];
                int length = startIdx + _vertQuadCounts[i];
                for (int j = startIdx; j < length; j++)
                {
                    int quadIdx = _vertQuads[j];
                    sdir += _quadTangentDirsNA[quadIdx].sdir;
                    tdir += _quadTangentDirsNA[quadIdx].tdir;
                }
                // Second sdir and tdir by neighbouring triangles
                startIdx = _vertTrianglesStartIndices[i];
                length = startIdx + _vertTriangleCounts[i];
                for (int j = startIdx; j < length; j++)
                {
                    int triangleIdx = _vertTriangles[j];
                    sdir += _triangleTangentDirsNA[triangleIdx].sdir;
                    tdir += _triangleTangentDirsNA[triangleIdx].tdir;
                }
                // This uses the same projection and handedness rule as the jobs, so switching
                // between direct and job options does not change the results.
                Vector3 tan1 = (sdir - n * Vector3.Dot(n, sdir)).normalized;
                float handedness = (Vector3.Dot(Vector3.Cross(n, sdir), tdir) < 0f) ? -1f : 1f;
                Vector4 vertexTangent;
                vertexTangent.x = tan1.x;
                vertexTangent.y = tan1.y;
                vertexTangent.z = tan1.z;
                vertexTangent.w = handedness;
                vertexTangentsOut[i] = vertexTangent;
            }
        }

        public void Calculate(Vector3[] inPositions,
                              Vector3[] inNormals,
                              Vector4[] outTangents)
        {
            // Calculate refuses to run once Release has disposed the per-face arrays.
            if (_didInit)
            {
                // The managed-array overload serves only the direct option, because the other
                // options need native or GPU data.
                switch (ValidatedProcessOption)
                {
                    case Structs.ProcessOption.direct:
                        // The order matters: the face stage fills the per-face arrays that the
                        // vertex stage sums.
                        CalculateSurfaceTangentDirsDirect(inPositions);
                        CalculateVertexTangentsDirect(outTangents, inNormals);
                        break;
                    case Structs.ProcessOption.scheduledJobs:
                    case Structs.ProcessOption.scheduledParallelJobs:
                    case Structs.ProcessOption.withGPU:
                        // Options whose data lives in native or GPU memory throw here. The message
                        // shows the raw choice, not the validated one.
                        throw new Exception("RecalculateTangents was called with wrong method for process option " + _processOptionChoice.ToString());
                    // Any other validated option, such as dryRun, returns with outTangents
                    // unchanged.
                    default:
                        break;
                }
            }
            else
            {
                throw new Exception("RecalculateTangents was released and cannot be used");
            }
        }

        // Public method for use with vertices data stored in NativeArray
        public void Calculate(NativeArray<Vector3> inPositions,
                              NativeArray<Vector3> inNormals,
                              NativeArray<Vector4> outTangents)
        {
            // Calculate checks _didInit before any job reads the disposed per-face arrays.
            if (_didInit)
            {
                switch (ValidatedProcessOption)
                {
                    case Structs.ProcessOption.scheduledJobs:
                        {

                            // Unlike the job options, this path builds both stages from the native
                            // copies made in InitJobs, not from the managed fields.
                            var processOuterLoop = new CalculateSurfaceTangentDirsJob
                            {
                                quadTangentDirsOut = _quadTangentDirsNA,
                                triangleTangentDirsOut = _triangleTangentDirsNA,
                                quads = _quadsNA,
                                triangles = _trianglesNA,
                                uvs = _uvsNA,
                                vertexPositions = inPositions
                            };

                            // Run executes the Burst job synchronously on the calling thread, so
                            // both per-face arrays are complete before the second job is built.
                            processOuterLoop.Run();

                            var normalsProcess = new CalculateVertexTangentsJob
                            {
                                vertexTangentsOut = outTangents,
                                vertQuads = _vertQuadsNA,
                                vertQuadsStartIndices = _vertQuadsStartIndicesNA,
                                vertQuadCounts = _vertQuadCountsNA,
                                quadTangentDirs = _quadTangentDirsNA,
                                vertTriangles = _vertTrianglesNA,
                                vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
                                vertTriangleCounts = _vertTriangleCountsNA,
                                triangleTangentDirs = _triangleTangentDirsNA,
                                vertexNormals = inNormals
                            };

                            // This second Run also finishes before returning, so outTangents is
                            // fully written when Calculate returns.
                            normalsProcess.Run();
                        }
                        break;
                    case Structs.ProcessOption.scheduledParallelJobs:
                        {
                            // One handle is reused for each stage, and each stage is completed
                            // before the next is scheduled, instead of being chained as a
                            // dependency.
                            JobHandle jobHandle;

                            // Skipping the quad stage when there are no quads avoids scheduling a
                            // zero-length job.
                            if (_hasQuads)
                            {
                                var processQuadsInnerLoops = new CalculateSurfaceTangentDirsQuadsJobs
                                {
                                    quadTangentDirsOut = _quadTangentDirsNA,
                                    quads = _quadsNA,
                                    uvs = _uvsNA,
                                    vertexPositions = inPositions
                                };

                                // The length is the quad count, split into batches of
                                // innerLoopBatchCount. For example, 1000 quads with a batch of 32
                                // give 32 batches: 31 full batches and one of 8.
                                jobHandle = processQuadsInnerLoops.Schedule(_quadTangentDirsNA.Length, innerLoopBatchCount);
                                // Complete blocks until every batch is done. The vertex stage
                                // reads _quadTangentDirsNA, and no dependency handle is passed to
                                // it.
                                jobHandle.Complete();
                            }

                            // The triangle stage writes a separate array, so running it after the
                            // quad stage does not overwrite any quad results.
                            if (_hasTriangles)
                            {
                                var processTrianglesInnerLoops = new CalculateSurfaceTangentDirsTrianglesJobs
                                {
                                    triangleTangentDirsOut = _triangleTangentDirsNA,
                                    triangles = _trianglesNA,
                                    uvs = _uvsNA,
                                    vertexPositions = inPositions
                                };

                                // The length is the triangle count, not the index count.
                                jobHandle = processTrianglesInnerLoops.Schedule(_triangleTangentDirsNA.Length, innerLoopBatchCount);
                                jobHandle.Complete();
                            }

                            // The vertex job is chosen by which face kinds exist. With neither, no
                            // vertex job runs and outTangents keeps its previous contents.
                            if (_hasQuads && _hasTriangles)
                            {
                                var vertexProcessQTF = new CalculateVertexTangentsQuadsAndTrianglesJobs
                                {
                                    vertexTangentsOut = outTangents,
                                    vertQuads = _vertQuadsNA,
                                    vertQuadsStartIndices = _vertQuadsStartIndicesNA,
                                    vertQuadCounts = _vertQuadCountsNA,
                                    quadTangentDirs = _quadTangentDirsNA,
                                    vertTriangles = _vertTrianglesNA,
                                    vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
                                    vertTriangleCounts = _vertTriangleCountsNA,
                                    triangleTangentDirs = _triangleTangentDirsNA,
                                    vertexNormals = inNormals
                                };
                                // The vertex count comes from outTangents.Length, so inNormals and
                                // the start/count tables must cover at least that many vertices.
                                jobHandle = vertexProcessQTF.Schedule(outTangents.Length, innerLoopBatchCount);
                                // Completing here means no job still holds outTangents or
                                // inNormals when the caller gets them back.
                                jobHandle.Complete();
                            }
                            else if (_hasQuads)
                            {
                                var vertexProcessQ = new CalculateVertexTangentsQuadsJobs
                                {
                                    vertexTangentsOut = outTangents,
                                    vertQuads = _vertQuadsNA,
                                    vertQuadsStartIndices = _vertQuadsStartIndicesNA,
                                    vertQuadCounts = _vertQuadCountsNA,
                                    quadTangentDirs = _quadTangentDirsNA,
                                    vertexNormals = inNormals
                                };
                                // This branch runs when there are no triangles, so only quad
                                // adjacency is read.
                                jobHandle = vertexProcessQ.Schedule(outTangents.Length, innerLoopBatchCount);
                                jobHandle.Complete();
                            }
                            else if (_hasTriangles)
                            {
                                var vertexProcessT = new CalculateVertexTangentsTrianglesJobs
                                {
                                    vertexTangentsOut = outTangents,
                                    vertTriangles = _vertTrianglesNA,
                                    vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
                                    vertTriangleCounts = _vertTriangleCountsNA,
                                    triangleTangentDirs = _triangleTangentDirsNA,
                                    vertexNormals = inNormals
                                };
                                // This branch runs when there are no quads, so only triangle
                                // adjacency is read.
                                jobHandle = vertexProcessT.Schedule(outTangents.Length, innerLoopBatchCount);
                                jobHandle.Complete();
                            }
                        }
                        break;
                    case Structs.ProcessOption.direct:
                    case Structs.ProcessOption.withGPU:
                        // This NativeArray overload serves only the two job options; the direct
                        // and withGPU options throw.
                        throw new Exception("RecalculateTangents was called with wrong method for process option " + _processOptionChoice.ToString());
                    // dryRun and any other validated option return without touching outTangents.
                    default:
                        break;
                }
            }
            else
            {
                throw new Exception("RecalculateTangents was released and cannot be used");
            }
        }

        // Public method for use with vertices data stored in NativeArray of Structs.VertexDataPositionNormalTangent elements
        public void Calculate(NativeArray<Structs.VertexDataPositionNormalTangent> vertexData)
        {
            // Unlike the other overloads, there is no else branch, so after Release this method
            // returns without computing anything.
            if (_didInit)
            {
                switch (ValidatedProcessOption)
                {
                    case Structs.ProcessOption.scheduledJobs:
                        {
                            // The same vertexData array is bound read-only here and read-write in
                            // the next job. Run finishes this job before the next one starts, so
                            // they never overlap.
                            var normalsProcess = new CalculateSurfaceTangentDirsJobVertexDataPositionNormalTangent
                            {
                                quadTangentDirsOut = _quadTangentDirsNA,
                                triangleTangentDirsOut = _triangleTangentDirsNA,
                                quads = _quadsNA,
                                triangles = _trianglesNA,
                                uvs = _uvsNA,
                                vertexData = vertexData
                            };

                            // Run executes synchronously, so both per-face arrays are filled
                            // before the vertex stage reads them.
                            normalsProcess.Run();

                            var vertexStructProcess = new CalculateVertexTangentsJobVertexDataPositionNormalTangent
                            {
                                vertexData = vertexData,
                                vertQuads = _vertQuadsNA,
                                vertQuadsStartIndices = _vertQuadsStartIndicesNA,
                                vertQuadCounts = _vertQuadCountsNA,
                                quadTangentDirs = _quadTangentDirsNA,
                                vertTriangles = _vertTrianglesNA,
                                vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
                                vertTriangleCounts = _vertTriangleCountsNA,
                                triangleTangentDirs = _triangleTangentDirsNA
                            };

                            // When this Run returns, the tangent field of every element in
                            // vertexData has been rewritten in place.
                            vertexStructProcess.Run();
                        }
                        break;
                    case Structs.ProcessOption.scheduledParallelJobs:
                        {
                            JobHandle jobHandle;

                            // Each face stage is skipped when its face kind is absent, as in the
                            // Vector3 overload.
                            if (_hasQuads)
                            {
                                var processQuadsInnerLoops = new CalculateSurfaceTangentDirsQuadsJobsVertexDataPositionNormalTangent
                                {
                                    quadTangentDirsOut = _quadTangentDirsNA,
                                    quads = _quadsNA,
                                    uvs = _uvsNA,
                                    vertexData = vertexData
                                };

                                // The job reads only .position from vertexData, so other fields
                                // are untouched during the face stage.
                                jobHandle = processQuadsInnerLoops.Schedule(_quadTangentDirsNA.Length, innerLoopBatchCount);
                                // Completion is needed before the vertex stage, which both reads
                                // these results and writes into vertexData.
                                jobHandle.Complete();
                            }

                            if (_hasTriangles)
                            {
                                var processTrianglesInnerLoops = new CalculateSurfaceTangentDirsTrianglesJobsVertexDataPositionNormalTangent
                                {
                                    triangleTangentDirsOut = _triangleTangentDirsNA,
                                    triangles = _trianglesNA,
                                    uvs = _uvsNA,
                                    vertexData = vertexData
                                };

                                // The triangle stage is sized by the triangle count and completed
                                // before any vertex job is scheduled.
                                jobHandle = processTrianglesInnerLoops.Schedule(_triangleTangentDirsNA.Length, innerLoopBatchCount);
                                jobHandle.Complete();
                            }

                            // The vertex job is chosen by the face kinds present. With neither
                            // kind, the tangent fields stay unchanged.
                            if (_hasQuads && _hasTriangles)
                            {
                                var vertexStructProcessQT = new CalculateVertexTangentsQuadsAndTrianglesJobsVertexDataPositionNormalTangent
                                {
                                    vertexData = vertexData,
                                    vertQuads = _vertQuadsNA,
                                    vertQuadsStartIndices = _vertQuadsStartIndicesNA,
                                    vertQuadCounts = _vertQuadCountsNA,
                                    quadTangentDirs = _quadTangentDirsNA,
                                    vertTriangles = _vertTrianglesNA,
                                    vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
                                    vertTriangleCounts = _vertTriangleCountsNA,
                                    triangleTangentDirs = _triangleTangentDirsNA
                                };

                                // The vertex count here is vertexData.Length, so the start/count
                                // tables must have at least that many entries.
                                jobHandle = vertexStructProcessQT.Schedule(vertexData.Length, innerLoopBatchCount);
                                jobHandle.Complete();
                            }
                            else if (_hasQuads)
                            {
                                var vertexStructProcessQT = new CalculateVertexTangentsQuadsJobsVertexDataPositionNormalTangent
                                {
                                    vertexData = vertexData,
                                    vertQuads = _vertQuadsNA,
                                    vertQuadsStartIndices = _vertQuadsStartIndicesNA,
                                    vertQuadCounts = _vertQuadCountsNA,
                                    quadTangentDirs = _quadTangentDirsNA
                                };

                                jobHandle = vertexStructProcessQT.Schedule(vertexData.Length, innerLoopBatchCount);
                                jobHandle.Complete();
                            }
                            else if (_hasTriangles)
                            {
                                var vertexStructProcessQT = new CalculateVertexTangentsTrianglesJobsVertexDataPositionNormalTangent
                                {
                                    vertexData = vertexData,
                                    vertTriangles = _vertTrianglesNA,
                                    vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
                                    vertTriangleCounts = _vertTriangleCountsNA,
                                    triangleTangentDirs = _triangleTangentDirsNA
                                };

                                jobHandle = vertexStructProcessQT.Schedule(vertexData.Length, innerLoopBatchCount);
                                jobHandle.Complete();
                            }
                        }
                        break;
                    case Structs.ProcessOption.direct:
                    case Structs.ProcessOption.withGPU:
                        // The vertex-struct native overload also rejects the direct and withGPU
                        // options.
                        throw new Exception("RecalculateTangents was called with wrong method for process option " + _processOptionChoice.ToString());
                    // dryRun and other validated options leave vertexData unchanged.
                    default:
                        break;
                }
            }
        }

        // Public method for use with vertices data stored in GraphicsBuffer of Structs.VertexDataPositionNormalTangent elements
        public void Calculate(GraphicsBuffer vertexDataBuffer)
        {
            // The per-face arrays are not used on the GPU path, but a released instance is still
            // refused.
            if (_didInit)
            {
                switch (ValidatedProcessOption)
                {
                    // dryRun returns before any work, so the buffer is left as it is.
                    case Structs.ProcessOption.dryRun:
                        return;
                    case Structs.ProcessOption.direct:
                    case Structs.ProcessOption.scheduledJobs:
                    case Structs.ProcessOption.scheduledParallelJobs:
                        // The CPU options cannot read a GraphicsBuffer, so they are rejected here.
                        throw new Exception("RecalculateTangents was called with wrong method for process option " + _processOptionChoice.ToString());
                    case Structs.ProcessOption.withGPU:
                        // _didInitGPU is set only by InitGPU, which only SyncProcessOption calls
                        // in play mode. Outside play mode this branch throws.
                        if (_didInitGPU)
                        {
                            // The GPU helper works from the topology it received in InitGPU and
                            // updates the buffer passed in.
                            _recalculateTangentsGPU.RecalculateTangents(vertexDataBuffer);
                        }
                        else
                        {
                            throw new Exception("RecalculateTangents was no configured for GPU");
                        }
                        break;
                    // Any other validated option returns without touching the buffer.
                    default:
                        break;
                }
            }
            else
            {
                throw new Exception("RecalculateTangents was released and cannot be used");
            }
        }
    }
}
