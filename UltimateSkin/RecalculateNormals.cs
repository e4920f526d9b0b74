/*
 * Recomputes one unit normal per vertex for a mesh built from quads and triangles, in two stages.
 * The first stage turns vertex positions into one unit face normal per quad and per triangle; with
 * angle weighting it also stores each corner's interior angle. The second stage sums, for each
 * vertex, the face normals its adjacency ranges list (weighted by corner angle if enabled),
 * normalizes the sum, and can then copy normals between vertex pairs from an optional map.
 * SyncProcessOption builds job-side NativeArray copies or a RecalculateNormalsGPU helper to match
 * the chosen ProcessOption. Each Calculate overload accepts only some options and throws for the
 * rest, and Release must be called to free the persistent native buffers.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
	public class RecalculateNormals
	{
		/// <summary>
		/// Batch size passed as the inner-loop count to every IJobParallelFor.Schedule call in the
		/// JobOptimized path. It is read at each Calculate call, so a change takes effect on the
		/// next call.
		/// </summary>
		public int innerLoopBatchCount = 32;
		/// <summary>
		/// The constructor always overwrites this initial value with its processOption argument,
		/// whose default is GPU, so JobOptimized here never survives construction.
		/// </summary>
		protected Structs.ProcessOption _processOptionChoice = Structs.ProcessOption.JobOptimized;

		/// <summary>
		/// Index arrays are flattened: quads hold four vertex indices per face and tris three,
		/// while per-vertex tables give, for vertex v, a start and a count into
		/// vertQuads/vertTriangles listing the faces that touch v. The offsets arrays, read only
		/// when angle weighting is on, give at that same position which corner of the face v is.
		/// The arrays are stored by reference, not copied; InitJobs makes its own snapshots later.
		/// </summary>
		public RecalculateNormals(int[] quads, int[] vertQuads, int[] vertQuadsOffsets, int[] vertQuadsStartIndices,
			int[] vertQuadCounts,
			int[] tris, int[] vertTriangles, int[] vertTrianglesOffsets, int[] vertTrianglesStartIndices,
			int[] vertTriangleCounts,
			Structs.VertexMap[] baseToUVVertexMap = null,
			Structs.ProcessOption processOption = Structs.ProcessOption.GPU,
			bool useAngleWeighted = false)
		{
			_quads = quads;
			// The has-flags only decide which face and vertex jobs the JobOptimized path
			// schedules; the other paths simply loop zero times over an empty array.
			_hasQuads = _quads != null && _quads.Length > 0;
			_vertQuads = vertQuads;
			_vertQuadsOffsets = vertQuadsOffsets;
			_vertQuadsStartIndices = vertQuadsStartIndices;
			_vertQuadCounts = vertQuadCounts;
			_triangles = tris;
			_hasTriangles = _triangles != null && _triangles.Length > 0;
			_vertTriangles = vertTriangles;
			_vertTrianglesOffsets = vertTrianglesOffsets;
			_vertTrianglesStartIndices = vertTrianglesStartIndices;
			_vertTriangleCounts = vertTriangleCounts;
			// Null means no normal copying after the vertex pass; every path and both job
			// init/cleanup methods test this same field.
			_baseToUVVertexMap = baseToUVVertexMap;

			// Stored before SyncProcessOption runs, because that method reads it through
			// ValidatedProcessOption.
			_processOptionChoice = processOption;
			// Fixed for the object's lifetime: Init, Cleanup, InitJobs and CleanupJobs all branch
			// on it, so allocation and disposal stay matched only while it does not change.
			_useAngleWeighted = useAngleWeighted;

			// Allocates job copies or the GPU helper for the chosen option. Outside play mode
			// SyncProcessOption does nothing, so neither is created at construction.
			SyncProcessOption();
			// Allocates the face-normal buffers that every CPU and job path writes; the _didInit
			// guard makes a second call a no-op.
			Init();
		}

		/// <summary>
		/// Frees all allocations held by this object.
		/// </summary>
		public void Release()
		{
			// Cleanup clears _didInit, which makes every later Calculate overload throw instead of
			// touching disposed buffers.
			Cleanup();
			// Each cleanup returns early when its own flag is false, so calling Release twice, or
			// releasing parts that were never created, does nothing extra.
			CleanupJobs();
			CleanupGPU();
		}

		/// <summary>
		/// When true, corner angles are computed and used as weights, and the offset tables are
		/// copied for jobs.
		/// </summary>
		protected bool _useAngleWeighted;
		/// <summary>
		/// True only when _quads is non-null and non-empty; the triangle flag below follows the
		/// same rule.
		/// </summary>
		protected bool _hasQuads;
		protected int[] _quads;
		protected int[] _vertQuads;
		protected int[] _vertQuadsOffsets;
		protected int[] _vertQuadsStartIndices;
		protected int[] _vertQuadCounts;
		protected bool _hasTriangles;
		protected int[] _triangles;
		protected int[] _vertTriangles;
		protected int[] _vertTrianglesOffsets;
		protected int[] _vertTrianglesStartIndices;
		protected int[] _vertTriangleCounts;
		/// <summary>
		/// Pairs of vertex indices; after normals are computed, each entry's fromVert normal is
		/// copied onto its toVert.
		/// </summary>
		protected Structs.VertexMap[] _baseToUVVertexMap;

		// only used once per rig, could free up during runtime if needed.
		protected NativeArray<float> _quadAnglesNA;
		/// <summary>
		/// One angle per entry of _triangles, so the angle for triangle t, corner c sits at t * 3 +
		/// c; the quad angle buffer uses the same layout with stride four.
		/// </summary>
		protected NativeArray<float> _triangleAnglesNA;
		/// <summary>
		/// One unit normal per quad, indexed by quad number (quad q starts at _quads[q * 4]); the
		/// triangle buffer below works the same way with stride three.
		/// </summary>
		protected NativeArray<Vector3> _quadNormalsNA;
		protected NativeArray<Vector3> _triNormalsNA;

		/// <summary>
		/// True between Init and Cleanup; every Calculate overload checks it first.
		/// </summary>
		protected bool _didInit;

		// Jobs data
		protected NativeArray<int> _quadsNA;
		/// <summary>
		/// Each job-data array is a persistent NativeArray copy of the managed array with the same
		/// name, made in InitJobs so Burst jobs can read them.
		/// </summary>
		protected NativeArray<int> _vertQuadsNA;
		protected NativeArray<int> _vertQuadsOffsetsNA;
		protected NativeArray<int> _vertQuadsStartIndicesNA;
		protected NativeArray<int> _vertQuadCountsNA;
		protected NativeArray<int> _trianglesNA;
		protected NativeArray<int> _vertTrianglesNA;
		protected NativeArray<int> _vertTrianglesOffsetsNA;
		protected NativeArray<int> _vertTrianglesStartIndicesNA;
		protected NativeArray<int> _vertTriangleCountsNA;
		/// <summary>
		/// Exists only when _baseToUVVertexMap is non-null; both InitJobs and CleanupJobs use that
		/// same test.
		/// </summary>
		protected NativeArray<Structs.VertexMap> _baseToUVVertexMapNA;
		/// <summary>
		/// True while the job copies exist; InitJobs and CleanupJobs check it so they are safe to
		/// call repeatedly.
		/// </summary>
		protected bool _didInitJobs;

		/// <summary>
		/// Owns all GPU-side state; it is non-null exactly while _didInitGPU is true.
		/// </summary>
		protected RecalculateNormalsGPU _recalculateNormalsGPU;
		protected bool _didInitGPU;

		/// <summary>
		/// Brings allocations in line with the validated option: direct processing needs neither
		/// job copies nor the GPU helper, both job modes need the copies, GPU needs only the
		/// helper. Because each Init/Cleanup pair is guarded by a flag, switching repeatedly never
		/// double-allocates or double-frees.
		/// </summary>
		protected void SyncProcessOption()
		{
			// Outside play mode nothing is allocated or freed here, so job copies and the GPU
			// helper exist only if this ran while playing.
			if (Application.isPlaying)
			{
				// The switch has no default, so a validated value other than the four listed cases
				// (for example Undefined) leaves current allocations as they are.
				switch (ValidatedProcessOption)
				{
					case Structs.ProcessOption.SingleThreadedDirect:
						CleanupJobs();
						CleanupGPU();
						break;
					// JobConvenience and JobOptimized share the same copies, so switching between
					// them keeps the existing arrays because InitJobs returns early.
					case Structs.ProcessOption.JobConvenience:
					case Structs.ProcessOption.JobOptimized:
						InitJobs();
						CleanupGPU();
						break;
					// Job copies are freed before the GPU helper is built, so a switch from a job
					// mode holds both sets only briefly.
					case Structs.ProcessOption.GPU:
						CleanupJobs();
						InitGPU();
						break;
				}
			}
		}

		/// <summary>
		/// Sets the process option for the RecalculateNormals object.
		/// Will sync the state of allocations to match the chosen process option.
		/// </summary>
		public Structs.ProcessOption ProcessOptionChoice
		{
			// use when a one off update is needed
			get => _processOptionChoice;
			// Assigning the value already set does nothing; any other value triggers
			// SyncProcessOption, which may free and allocate native or GPU resources at that
			// moment.
			set
			{
				if (_processOptionChoice != value)
				{
					_processOptionChoice = value;
					SyncProcessOption();
				}
			}
		}
		
		// used when processing to ensure we do not reach an undefined process option state
		public Structs.ProcessOption ValidatedProcessOption => Structs.ValidateProcessOption(_processOptionChoice);

		/// <summary>
		/// Face-normal buffer sizes come from integer division: 8 quad indices give 2 quad normals
		/// and 9 triangle indices give 3 triangle normals. Any trailing indices that do not form a
		/// full face get no slot.
		/// </summary>
		protected void Init()
		{
			if (_didInit)
			{
				return;
			}

			// Angle buffers hold one float per index entry, not per face (8 quad indices give 8
			// angles), because each corner of a face has its own angle.
			if (_useAngleWeighted)
			{
				_quadAnglesNA = new NativeArray<float>(_quads.Length, Allocator.Persistent);
				_triangleAnglesNA = new NativeArray<float>(_triangles.Length, Allocator.Persistent);
			}

			// Init reads _quads.Length and _triangles.Length directly; only the has-flags tolerate
			// null arrays.
			_quadNormalsNA = new NativeArray<Vector3>(_quads.Length / 4, Allocator.Persistent);
			_triNormalsNA = new NativeArray<Vector3>(_triangles.Length / 3, Allocator.Persistent);

			// Set last, so Calculate sees the object as usable only after both normal buffers
			// exist.
			_didInit = true;
		}

		/// <summary>
		/// Mirrors Init and frees the same buffers under the same _useAngleWeighted condition.
		/// </summary>
		protected void Cleanup()
		{
			if (!_didInit)
			{
				return;
			}

			if (_useAngleWeighted)
			{
				_triangleAnglesNA.Dispose();
				_quadAnglesNA.Dispose();
			}

			_quadNormalsNA.Dispose();
			_triNormalsNA.Dispose();

			// Once false, Calculate throws, and a later Init call (as in the constructor) would
			// allocate fresh buffers.
			_didInit = false;
		}

		/// <summary>
		/// Each managed array is copied into a persistent NativeArray. The copies are snapshots:
		/// changing the managed arrays afterwards affects the direct path, which reads _quads and
		/// the other managed fields, but not the job paths until CleanupJobs and InitJobs run
		/// again.
		/// </summary>
		protected void InitJobs()
		{
			if (_didInitJobs)
			{
				return;
			}

			// Start-index and count arrays are copied unconditionally because both the weighted
			// and unweighted vertex jobs read them.
			_quadsNA = new NativeArray<int>(_quads, Allocator.Persistent);
			_vertQuadsNA = new NativeArray<int>(_vertQuads, Allocator.Persistent);
			_vertQuadsStartIndicesNA = new NativeArray<int>(_vertQuadsStartIndices, Allocator.Persistent);
			_vertQuadCountsNA = new NativeArray<int>(_vertQuadCounts, Allocator.Persistent);
			_trianglesNA = new NativeArray<int>(_triangles, Allocator.Persistent);
			_vertTrianglesNA = new NativeArray<int>(_vertTriangles, Allocator.Persistent);
			_vertTrianglesStartIndicesNA = new NativeArray<int>(_vertTrianglesStartIndices, Allocator.Persistent);
			_vertTriangleCountsNA = new NativeArray<int>(_vertTriangleCounts, Allocator.Persistent);
			// The map copy is made only when a map exists; the job paths check the same field
			// before scheduling the map job.
			if (_baseToUVVertexMap != null)
			{
				_baseToUVVertexMapNA = new NativeArray<Structs.VertexMap>(_baseToUVVertexMap, Allocator.Persistent);
			}

			// Offset tables are read only by the angle-weighted vertex jobs, so they are copied
			// only in that mode.
			if (_useAngleWeighted)
			{
				_vertQuadsOffsetsNA = new NativeArray<int>(_vertQuadsOffsets, Allocator.Persistent);
				_vertTrianglesOffsetsNA = new NativeArray<int>(_vertTrianglesOffsets, Allocator.Persistent);
			}

			// Set after all copies, so CleanupJobs disposes only what this method created.
			_didInitJobs = true;
		}

		/// <summary>
		/// Disposes in the same conditional pattern InitJobs allocated, so each Dispose matches
		/// exactly one allocation.
		/// </summary>
		protected void CleanupJobs()
		{
			if (!_didInitJobs)
			{
				return;
			}

			_quadsNA.Dispose();
			_vertQuadsNA.Dispose();
			_vertQuadsStartIndicesNA.Dispose();
			_vertQuadCountsNA.Dispose();
			_trianglesNA.Dispose();
			_vertTrianglesNA.Dispose();
			_vertTrianglesStartIndicesNA.Dispose();
			_vertTriangleCountsNA.Dispose();
			// Tests the managed map rather than the native copy, because the native copy exists
			// exactly when the managed map is non-null.
			if (_baseToUVVertexMap != null)
			{
				_baseToUVVertexMapNA.Dispose();
			}

			if (_useAngleWeighted)
			{
				_vertQuadsOffsetsNA.Dispose();
				_vertTrianglesOffsetsNA.Dispose();
			}

			_didInitJobs = false;
		}

		/// <summary>
		/// The GPU helper takes the managed arrays and the weighting flag; how it builds and fills
		/// its buffers is inside RecalculateNormalsGPU.
		/// </summary>
		protected void InitGPU()
		{
			if (_didInitGPU)
			{
				return;
			}

			// Unlike InitJobs, no copies are made here; the helper receives the same array
			// references this object holds.
			_recalculateNormalsGPU = new RecalculateNormalsGPU(
				_quads, _vertQuads, _vertQuadsOffsets, _vertQuadsStartIndices, _vertQuadCounts,
				_triangles, _vertTriangles, _vertTrianglesOffsets, _vertTrianglesStartIndices, _vertTriangleCounts,
				_baseToUVVertexMap, _useAngleWeighted
			);
			_didInitGPU = true;
		}

		protected void CleanupGPU()
		{
			if (!_didInitGPU)
			{
				return;
			}

			// The helper's own Release frees its GPU-side resources; the reference is then dropped
			// so a later InitGPU builds a new helper.
			_recalculateNormalsGPU.Release();
			_recalculateNormalsGPU = null;

			_didInitGPU = false;
		}
		
		/// <summary>
		/// does direct calculation from job pass
		/// </summary>
		/// <param name="vertexPositions"></param>
		protected void CalculateSurfaceNormalsDirect(Vector3[] vertexPositions)
		{
			// quads
			int d = 0;
			// Steps one quad at a time while d counts quads, so i = 8 maps to quad normal slot d =
			// 2. Only the first three corners are read: a non-planar quad gets the normal of the
			// triangle formed by its first three corners, and the fourth index is ignored.
			for (int i = 0; i < _quads.Length; i += Structs.indicesPerQuad)
			{
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;

				Vector3 v1 = vertexPositions[_quads[a1]];
				Vector3 v2 = vertexPositions[_quads[a2]];
				Vector3 v3 = vertexPositions[_quads[a3]];

				// The cross product's length is about twice the triangle's area and tiny faces can
				// fall under Unity's normalize cutoff, so normalized would return zero. With edges
				// of 0.001 the cross length is near 1e-6, while scaled it is about 0.1 and
				// normalizes correctly. Collinear corners still give zero. Swapping the corner
				// order flips the normal.
				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) *
				                 100000f; // adding scale to prevent precision based vector3 clamp
				_quadNormalsNA[d] = normal.normalized;
				d++;
			}

			// tris
			d = 0;
			// d restarts at zero because triangle normals live in their own buffer, indexed by
			// triangle number.
			for (int i = 0; i < _triangles.Length; i += Structs.indicesPerTri)
			{
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;

				Vector3 v1 = vertexPositions[_triangles[a1]];
				Vector3 v2 = vertexPositions[_triangles[a2]];
				Vector3 v3 = vertexPositions[_triangles[a3]];

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;
				_triNormalsNA[d] = normal.normalized;
				d++;
			}
		}

		/// <summary>
		/// Same face normals as CalculateSurfaceNormalsDirect, plus each corner's interior angle in
		/// degrees from Vector3.Angle (0 to 180). Each angle is stored at the same index its corner
		/// has in the index array, so the vertex pass can find it as faceIndex * stride + corner.
		/// </summary>
		protected void CalculateSurfaceNormalsAngleWeightedDirect(Vector3[] vertexPositions)
		{
			// quads
			int d = 0;
			for (int i = 0; i < _quads.Length; i += Structs.indicesPerQuad)
			{
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;
				int a4 = i + 3;

				Vector3 v1 = vertexPositions[_quads[a1]];
				Vector3 v2 = vertexPositions[_quads[a2]];
				Vector3 v3 = vertexPositions[_quads[a3]];
				Vector3 v4 = vertexPositions[_quads[a4]];

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;
				_quadNormalsNA[d] = normal.normalized;

				// Each corner's two edges run to its neighbours in the ring order 1-2-3-4: corner
				// 1 uses the edges to v2 and v4, and corner 3 uses the edges to v4 and v2. A
				// planar square gives 90 at each corner.
				_quadAnglesNA[a1] = Vector3.Angle(v2 - v1, v4 - v1);
				_quadAnglesNA[a2] = Vector3.Angle(v3 - v2, v1 - v2);
				_quadAnglesNA[a3] = Vector3.Angle(v4 - v3, v2 - v3);
				_quadAnglesNA[a4] = Vector3.Angle(v1 - v4, v3 - v4);
				d++;
			}

			// tris
			d = 0;
			for (int i = 0; i < _triangles.Length; i += Structs.indicesPerTri)
			{
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;

				Vector3 v1 = vertexPositions[_triangles[a1]];
				Vector3 v2 = vertexPositions[_triangles[a2]];
				Vector3 v3 = vertexPositions[_triangles[a3]];

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;
				_triNormalsNA[d] = normal.normalized;

				// Triangle corners follow the same rule with a three-vertex ring; an equilateral
				// triangle gives 60, 60, 60.
				_triangleAnglesNA[a1] = Vector3.Angle(v2 - v1, v3 - v1);
				_triangleAnglesNA[a2] = Vector3.Angle(v3 - v2, v1 - v2);
				_triangleAnglesNA[a3] = Vector3.Angle(v1 - v3, v2 - v3);
				d++;
			}
		}
		
		/// <summary>
		/// does direct calculation from job pass
		/// </summary>
		/// <param name="vertexNormalsOut"></param>
		protected void CalculateVertexNormalsDirect(Vector3[] vertexNormalsOut)
		{
			// The vertex count comes from vertexNormalsOut.Length, so the output must not be
			// longer than the per-vertex start and count tables. Each adjacent face adds its unit
			// normal with equal weight, so faces (0,1,0) and (1,0,0) give (1,1,0), which
			// normalizes to about (0.707,0.707,0).
			for (int baseIndex = 0; baseIndex < vertexNormalsOut.Length; baseIndex++)
			{
				Vector3 normal = Vector3.zero;

				// accumulate quad normals
				int vertQuadStart = _vertQuadsStartIndices[baseIndex];
				int vertQuadEnd = vertQuadStart + _vertQuadCounts[baseIndex];
				// A count of zero skips the loop, so a vertex with no faces keeps Vector3.zero and
				// its output normal is zero.
				for (int index = vertQuadStart; index < vertQuadEnd; index++)
				{
					int vertQuadIndex = _vertQuads[index];
					normal += _quadNormalsNA[vertQuadIndex];
				}

				// accumulate tri normals
				int vertTriStart = _vertTrianglesStartIndices[baseIndex];
				// The quad-end variable is reused here to hold the end of this vertex's triangle
				// range.
				vertQuadEnd = vertTriStart + _vertTriangleCounts[baseIndex];
				for (int index = vertTriStart; index < vertQuadEnd; index++)
				{
					int vertTriIndex = _vertTriangles[index];
					normal += _triNormalsNA[vertTriIndex];
				}

				// Triangle and quad contributions are summed before a single normalize, so a
				// vertex shared by both face types blends them in one average.
				vertexNormalsOut[baseIndex] = normal.normalized;
			}
		}
		
		/// <summary>
		/// does direct calculation from job pass
		/// </summary>
		/// <param name="vertexNormalsOut"></param>
		protected void CalculateVertexNormalsAngleWeightedDirect(Vector3[] vertexNormalsOut)
		{
			// Like CalculateVertexNormalsDirect, but each face normal is scaled by this vertex's
			// corner angle in that face, so wide corners pull harder. Faces (0,1,0) at 90 degrees
			// and (1,0,0) at 45 degrees sum to (45,90,0), which normalizes to about
			// (0.447,0.894,0).
			for (int baseIndex = 0; baseIndex < vertexNormalsOut.Length; baseIndex++)
			{
				Vector3 normal = Vector3.zero;

				// accumulate quad normals
				int vertQuadStart = _vertQuadsStartIndices[baseIndex];
				int vertQuadEnd = vertQuadStart + _vertQuadCounts[baseIndex];
				for (int index = vertQuadStart; index < vertQuadEnd; index++)
				{
					int vertQuadIndex = _vertQuads[index];
					// The offset sits at the same position as the face index in the adjacency list
					// and must be 0 to 3 for quads (0 to 2 for triangles), or the angle lookup
					// reads a neighbouring face's corner.
					int vertIndexOffset = _vertQuadsOffsets[index];
					// Quad 5, corner 2 gives 5 * 4 + 2 = 22, which is that corner's position in
					// _quads and therefore in _quadAnglesNA.
					int angleIndex = vertQuadIndex * Structs.indicesPerQuad + vertIndexOffset;
					float angle = _quadAnglesNA[angleIndex];
					// Weights are in degrees, not radians; only the direction survives the final
					// normalize, so the unit does not matter.
					normal += (_quadNormalsNA[vertQuadIndex] * angle);
				}

				// accumulate tri normals
				int vertTriStart = _vertTrianglesStartIndices[baseIndex];
				vertQuadEnd = vertTriStart + _vertTriangleCounts[baseIndex];
				for (int index = vertTriStart; index < vertQuadEnd; index++)
				{
					int vertTriIndex = _vertTriangles[index];
					int vertIndexOffset = _vertTrianglesOffsets[index];
					// Same lookup with stride three: triangle 7, corner 1 gives 7 * 3 + 1 = 22.
					int angleIndex = vertTriIndex * Structs.indicesPerTri + vertIndexOffset;
					float angle = _triangleAnglesNA[angleIndex];
					normal += (_triNormalsNA[vertTriIndex] * angle);
				}

				vertexNormalsOut[baseIndex] = normal.normalized;
			}
		}
		
		/// <summary>
		/// Returns the result of an original normal direction with a surface normal added to it. 
		/// </summary>
		/// <param name="inNormal"></param>
		/// <param name="surfaceNormals"></param>
		/// <param name="vertSurfaces"></param>
		/// <param name="vertSurfacesStartIndices"></param>
		/// <param name="vertSurfaceCounts"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Vector3 AccumulateSurfaceNormal(
			Vector3 inNormal,
			NativeArray<Vector3> surfaceNormals,
			NativeArray<int> vertSurfaces,
			NativeArray<int> vertSurfacesStartIndices,
			NativeArray<int> vertSurfaceCounts,
			int index)
		{
			// Starting from inNormal rather than zero lets callers chain calls: jobs pass
			// Vector3.zero for quads, then feed that sum in for triangles. The sum is returned
			// unnormalized; callers normalize once at the end. This method is static and uses
			// NativeArray parameters so Burst-compiled jobs can call it.
			Vector3 normal = inNormal;
			int vertSurfaceStart = vertSurfacesStartIndices[index];
			// index is the vertex number; its faces are vertSurfaces[start] through
			// vertSurfaces[start + count - 1].
			int vertSurfaceEnd = vertSurfaceStart + vertSurfaceCounts[index];
			for (int offsetIndex = vertSurfaceStart; offsetIndex < vertSurfaceEnd; offsetIndex++)
			{
				// Although named for quads, this holds the face index of whatever face type the
				// caller passed in.
				int vertQuadIndex = vertSurfaces[offsetIndex];
				normal += surfaceNormals[vertQuadIndex];
			}

			// With a zero count, the returned value is inNormal unchanged.
			return normal;
		}

		/// <summary>
		/// Returns the result of an original normal direction with an angle weighted surface normal added to it. 
		/// </summary>
		/// <param name="inNormal"></param>
		/// <param name="surfaceNormals"></param>
		/// <param name="surfaceAngles"></param>
		/// <param name="vertSurfaces"></param>
		/// <param name="vertSurfacesOffsets"></param>
		/// <param name="vertSurfacesStartIndices"></param>
		/// <param name="vertSurfaceCounts"></param>
		/// <param name="index"></param>
		/// <param name="indicesPerSurface"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Vector3 AccumulateSurfaceNormalAngleWeighted(
			Vector3 inNormal,
			NativeArray<Vector3> surfaceNormals,
			NativeArray<float> surfaceAngles,
			NativeArray<int> vertSurfaces,
			NativeArray<int> vertSurfacesOffsets,
			NativeArray<int> vertSurfacesStartIndices,
			NativeArray<int> vertSurfaceCounts,
			int index, int indicesPerSurface)
		{
			// indicesPerSurface selects the stride (Structs.indicesPerQuad or
			// Structs.indicesPerTri) that turns a face index and corner offset into an angle
			// index. It must match the face type of surfaceAngles, or the lookup lands on the
			// wrong corner.
			Vector3 normal = inNormal;
			int vertSurfaceStart = vertSurfacesStartIndices[index];
			int vertSurfaceEnd = vertSurfaceStart + vertSurfaceCounts[index];
			for (int offsetIndex = vertSurfaceStart; offsetIndex < vertSurfaceEnd; offsetIndex++)
			{
				int vertQuadIndex = vertSurfaces[offsetIndex];
				int vertIndexOffset = vertSurfacesOffsets[offsetIndex];
				// With stride 4, face 3 and offset 1 give index 13; with stride 3 the same pair
				// gives 10.
				int angleIndex = vertQuadIndex * indicesPerSurface + vertIndexOffset;
				float angle = surfaceAngles[angleIndex];
				// As in the unweighted version, the sum is unnormalized so the quad and triangle
				// calls can be chained.
				normal += (surfaceNormals[vertQuadIndex] * angle);
			}

			return normal;
		}

		/// <summary>
		/// used to duplicated calculated normals over the mapped from vertices to their to vertex points.
		/// </summary>
		/// <param name="vertexNormalsOut"></param>
		protected void MapVertices(Vector3[] vertexNormalsOut)
		{
			// Runs after the vertex pass and overwrites each toVert normal with the fromVert
			// normal. Entries run in array order, so when an earlier entry writes a vertex that a
			// later entry reads as fromVert, the later entry copies the value just written.
			if (_baseToUVVertexMap != null)
			{
				for (int i = 0; i < _baseToUVVertexMap.Length; i++)
				{
					Structs.VertexMap v = _baseToUVVertexMap[i];
					// Both indices must lie inside vertexNormalsOut.
					vertexNormalsOut[v.toVert] = vertexNormalsOut[v.fromVert];
				}
			}
		}

		// Option 1 - single threaded version without jobs or advanced arrays
		public void Calculate(Vector3[] inPositions, Vector3[] outNormals)
		{
			// Released objects are rejected here because the face-normal buffers they would write
			// were already disposed.
			if (_didInit == false)
			{
				throw new Exception("RecalculateNormals was released and cannot be used");
			}

			// Branches on the validated option, so a choice that Structs.ValidateProcessOption
			// maps elsewhere runs as the mapped option.
			Structs.ProcessOption processOption = ValidatedProcessOption;
			switch (processOption)
			{
				// use defined process option;
				case Structs.ProcessOption.Undefined:
					// Undefined leaves outNormals untouched and returns without error.
					break;
				case Structs.ProcessOption.SingleThreadedDirect:
					// The surface method must run first because the vertex method reads the face
					// normals, and angles, it just filled. The direct path uses the managed index
					// arrays, so it needs no job copies or GPU helper.
					if (_useAngleWeighted)
					{
						CalculateSurfaceNormalsAngleWeightedDirect(inPositions);
						CalculateVertexNormalsAngleWeightedDirect(outNormals);
					}
					else
					{
						CalculateSurfaceNormalsDirect(inPositions);
						CalculateVertexNormalsDirect(outNormals);
					}

					// Mapping runs last so copied normals are final and not overwritten by the
					// vertex pass.
					MapVertices(outNormals);
					break;
				// GPU Based processing only
				case Structs.ProcessOption.GPU:
				// job based processing only
				case Structs.ProcessOption.JobConvenience:
				// Job and GPU modes need native or GPU inputs, so this overload throws. The
				// message names the raw chosen option, not the validated one.
				case Structs.ProcessOption.JobOptimized:
					throw new Exception("RecalculateNormals was called with wrong method for process option " +
					                    _processOptionChoice.ToString());
				default:
					// Any other option value returns without writing output.
					return;
			}
		}

		// Option 2 - single core job's version with high level unity function usages (.ToArray() for example)
		public void Calculate(NativeArray<Vector3> inPositions, NativeArray<Vector3> outNormals)
		{
			// Serves both job modes; inPositions is read only and outNormals is written. Both must
			// be NativeArrays the caller owns and keeps alive until this call returns, which is
			// after every job has completed.
			if (_didInit == false)
			{
				throw new Exception("RecalculateNormals was released and cannot be used");
			}

			Structs.ProcessOption processOption = ValidatedProcessOption;
			switch (processOption)
			{
				// use defined process option;
				case Structs.ProcessOption.Undefined:
					// Undefined falls out of the switch and returns without writing.
					break;
				// Option 1 - single threaded version without jobs or advanced arrays
				case Structs.ProcessOption.SingleThreadedDirect:
				// GPU Based processing only
				case Structs.ProcessOption.GPU:
					// These options need Vector3[] or GraphicsBuffer input, so this overload
					// rejects them.
					throw new Exception("RecalculateNormals was called with wrong method for process option " +
					                    _processOptionChoice.ToString());
				// Option 2 - single core job's version with high level unity function usages (.ToArray() for example)
				case Structs.ProcessOption.JobConvenience:
					// JobConvenience uses single-threaded IJob structs that each loop over all
					// faces or all vertices. Run() executes them at once on the calling thread, so
					// the surface job finishes before the vertex job reads its buffers.
					if (_useAngleWeighted)
					{
						// One job fills both quad and triangle normals and angles; with no quads
						// or no triangles that loop just runs zero times.
						CalculateSurfaceNormalsAngleWeightedJob calcSurfaceJob =
							new CalculateSurfaceNormalsAngleWeightedJob()
							{
								quadNormalsOut = _quadNormalsNA,
								triNormalsOut = _triNormalsNA,
								quadAnglesOut = _quadAnglesNA,
								triAnglesOut = _triangleAnglesNA,
								vertexPositions = inPositions,
								quads = _quadsNA,
								triangles = _trianglesNA,
							};
						calcSurfaceJob.Run();

						// The offset tables used here exist only because InitJobs copied them in
						// angle-weighted mode.
						CalculateVertexNormalsAngleWeightedJob calcVertexJob =
							new CalculateVertexNormalsAngleWeightedJob()
							{
								vertexNormalsOut = outNormals,
								quadNormals = _quadNormalsNA,
								quadAngles = _quadAnglesNA,
								vertQuads = _vertQuadsNA,
								vertQuadsOffsets = _vertQuadsOffsetsNA,
								vertQuadsStartIndices = _vertQuadsStartIndicesNA,
								vertQuadCounts = _vertQuadCountsNA,
								triNormals = _triNormalsNA,
								triAngles = _triangleAnglesNA,
								vertTriangles = _vertTrianglesNA,
								vertTrianglesOffsets = _vertTrianglesOffsetsNA,
								vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
								vertTriangleCounts = _vertTriangleCountsNA
							};
						calcVertexJob.Run();
					}
					else
					{
						// Unweighted variant: only face normals are produced and read, so the
						// angle buffers and offset tables are never touched.
						CalculateSurfaceNormalsJob calcSurfaceJob = new CalculateSurfaceNormalsJob()
						{
							quadNormalsOut = _quadNormalsNA,
							triNormalsOut = _triNormalsNA,
							vertexPositions = inPositions,
							quads = _quadsNA,
							triangles = _trianglesNA,
						};
						calcSurfaceJob.Run();

						// Writes one normalized sum per element of outNormals, so
						// outNormals.Length sets the vertex count.
						CalculateVertexNormalsJob calcVertexJob = new CalculateVertexNormalsJob()
						{
							vertexNormalsOut = outNormals,
							quadNormals = _quadNormalsNA,
							vertQuads = _vertQuadsNA,
							vertQuadsStartIndices = _vertQuadsStartIndicesNA,
							vertQuadCounts = _vertQuadCountsNA,
							triNormals = _triNormalsNA,
							vertTriangles = _vertTrianglesNA,
							vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
							vertTriangleCounts = _vertTriangleCountsNA
						};
						calcVertexJob.Run();
					}

					// Map job runs after the vertex job, since it copies final normals.
					if (_baseToUVVertexMap != null)
					{
						// Sequential IJob, so entries apply in array order, matching MapVertices.
						MapVerticesJob mapJob = new MapVerticesJob()
						{
							vertexNormalsOut = outNormals,
							vertexMappingIn = _baseToUVVertexMapNA,
						};
						mapJob.Run();
					}
					// Falls through to the end of the method.
					break;
				// Option 3 - full job's version using scheduling and jobs optimized code for batching from the get go without CPU/GPU copy back
				case Structs.ProcessOption.JobOptimized:
					// JobOptimized splits each stage into IJobParallelFor work over faces or
					// vertices. Every stage is completed right after scheduling, so the next stage
					// reads finished buffers, at the cost of blocking the caller on each stage.
					JobHandle jobHandle;
					if (_useAngleWeighted)
					{
						// Face jobs are scheduled only for face types that exist.
						if (_hasQuads)
						{
							CalculateSurfaceNormalsQuadsAngleWeightedJobs calculateSurfaceNormalsAngleWeightedJobs =
								new CalculateSurfaceNormalsQuadsAngleWeightedJobs()
								{
									quadNormalsOut = _quadNormalsNA,
									quadAnglesOut = _quadAnglesNA,
									vertexPositions = inPositions,
									quads = _quadsNA
								};
							// Iteration count is the number of quads (the normal buffer length),
							// so each Execute handles one quad.
							jobHandle = calculateSurfaceNormalsAngleWeightedJobs.Schedule(_quadNormalsNA.Length,
								innerLoopBatchCount);
							// Must finish before the vertex job reads quad normals and angles.
							jobHandle.Complete();
						}

						if (_hasTriangles)
						{
							CalculateSurfaceNormalsTrianglesAngleWeightedJobs calcAngleSurfaceTriJob =
								new CalculateSurfaceNormalsTrianglesAngleWeightedJobs()
								{
									triNormalsOut = _triNormalsNA,
									triAnglesOut = _triangleAnglesNA,
									vertexPositions = inPositions,
									triangles = _trianglesNA
								};
							jobHandle = calcAngleSurfaceTriJob.Schedule(_triNormalsNA.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}

						// Picks a vertex job that reads only the face types present. If neither
						// quads nor triangles exist, no vertex job runs and outNormals keeps its
						// incoming values.
						if (_hasQuads && _hasTriangles)
						{
							CalculateVertexNormalsQuadsAndTrisWeightedJobs calcAngleVertexQuadsAndTrisJob =
								new CalculateVertexNormalsQuadsAndTrisWeightedJobs()
								{
									vertexNormalsOut = outNormals,
									quadNormals = _quadNormalsNA,
									quadAngles = _quadAnglesNA,
									vertQuads = _vertQuadsNA,
									vertQuadsOffsets = _vertQuadsOffsetsNA,
									vertQuadsStartIndices = _vertQuadsStartIndicesNA,
									vertQuadCounts = _vertQuadCountsNA,
									triNormals = _triNormalsNA,
									triAngles = _triangleAnglesNA,
									vertTriangles = _vertTrianglesNA,
									vertTrianglesOffsets = _vertTrianglesOffsetsNA,
									vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
									vertTriangleCounts = _vertTriangleCountsNA
								};
							// One Execute per vertex, so outNormals.Length must not exceed the
							// per-vertex tables.
							jobHandle = calcAngleVertexQuadsAndTrisJob.Schedule(outNormals.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
						else if (_hasQuads)
						{
							// Quads-only variant: triangle tables are never bound, so they may be
							// empty.
							CalculateVertexNormalsQuadsWeightedJobs calcAngleVertexQuadJob =
								new CalculateVertexNormalsQuadsWeightedJobs()
								{
									vertexNormalsOut = outNormals,
									quadNormals = _quadNormalsNA,
									quadAngles = _quadAnglesNA,
									vertQuads = _vertQuadsNA,
									vertQuadsOffsets = _vertQuadsOffsetsNA,
									vertQuadsStartIndices = _vertQuadsStartIndicesNA,
									vertQuadCounts = _vertQuadCountsNA,
								};
							jobHandle = calcAngleVertexQuadJob.Schedule(outNormals.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
						else if (_hasTriangles)
						{
							// Triangles-only variant, the mirror of the quads-only case.
							CalculateVertexNormalsTrisWeightedJobs calcAngleVertexTrisJob =
								new CalculateVertexNormalsTrisWeightedJobs()
								{
									vertexNormalsOut = outNormals,
									triNormals = _triNormalsNA,
									triAngles = _triangleAnglesNA,
									vertTriangles = _vertTrianglesNA,
									vertTrianglesOffsets = _vertTrianglesOffsetsNA,
									vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
									vertTriangleCounts = _vertTriangleCountsNA
								};
							jobHandle = calcAngleVertexTrisJob.Schedule(outNormals.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
					}
					else
					{
						// Unweighted JobOptimized path has the same face-then-vertex structure but
						// no angle buffers.
						if (_hasQuads)
						{
							CalculateSurfaceNormalsQuadsJobs calcSurfaceQuadsJob = new CalculateSurfaceNormalsQuadsJobs
							{
								quadNormalsOut = _quadNormalsNA,
								vertexPositions = inPositions,
								quads = _quadsNA
							};
							// Each Execute writes only its own quad slot, as the parallel-for
							// write rule requires.
							jobHandle = calcSurfaceQuadsJob.Schedule(_quadNormalsNA.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}

						if (_hasTriangles)
						{
							CalculateSurfaceNormalsTrianglesJobs calcSurfaceTrisJob =
								new CalculateSurfaceNormalsTrianglesJobs()
								{
									triNormalsOut = _triNormalsNA,
									vertexPositions = inPositions,
									triangles = _trianglesNA
								};
							jobHandle = calcSurfaceTrisJob.Schedule(_triNormalsNA.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}

						// Same variant choice as the weighted branch, using
						// AccumulateSurfaceNormal without angles.
						if (_hasQuads && _hasTriangles)
						{
							CalculateVertexNormalsQuadsAndTrisJobs calcVertexQuadsAndTrisJob =
								new CalculateVertexNormalsQuadsAndTrisJobs()
								{
									vertexNormalsOut = outNormals,
									quadNormals = _quadNormalsNA,
									vertQuads = _vertQuadsNA,
									vertQuadsStartIndices = _vertQuadsStartIndicesNA,
									vertQuadCounts = _vertQuadCountsNA,
									triNormals = _triNormalsNA,
									vertTriangles = _vertTrianglesNA,
									vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
									vertTriangleCounts = _vertTriangleCountsNA
								};
							jobHandle = calcVertexQuadsAndTrisJob.Schedule(outNormals.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
						else if (_hasQuads)
						{
							CalculateVertexNormalsQuadsJobs calcVertexQuadJob = new CalculateVertexNormalsQuadsJobs()
							{
								vertexNormalsOut = outNormals,
								quadNormals = _quadNormalsNA,
								vertQuads = _vertQuadsNA,
								vertQuadsStartIndices = _vertQuadsStartIndicesNA,
								vertQuadCounts = _vertQuadCountsNA,
							};
							jobHandle = calcVertexQuadJob.Schedule(outNormals.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
						else if (_hasTriangles)
						{
							CalculateVertexNormalsTrisJobs calcVertexTrisJob = new CalculateVertexNormalsTrisJobs()
							{
								vertexNormalsOut = outNormals,
								triNormals = _triNormalsNA,
								vertTriangles = _vertTrianglesNA,
								vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
								vertTriangleCounts = _vertTriangleCountsNA
							};
							jobHandle = calcVertexTrisJob.Schedule(outNormals.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
					}

					// The map job runs after every vertex variant and is scheduled in parallel
					// over map entries.
					if (_baseToUVVertexMap != null)
					{
						MapVerticesJobs mapVertJob = new MapVerticesJobs()
						{
							vertexNormalsOut = outNormals,
							vertexMappingIn = _baseToUVVertexMapNA,
						};
						// Entries run in no fixed order, so results match the sequential map pass
						// only when no entry's fromVert is also some entry's toVert.
						jobHandle = mapVertJob.Schedule(_baseToUVVertexMapNA.Length, innerLoopBatchCount);
						jobHandle.Complete();
					}
					// All stages are complete by now, so the caller may read outNormals right
					// away.
					break;
				default:
					// Any other value returns without writing.
					return;
			}
		}
		
		// Option 4 - single job version that reads directly and outputs directly from the vertex data (could have pcn or pcnt)
		public void Calculate(NativeArray<Structs.VertexDataPositionNormal> vertexData)
		{
			// Reads each element's position and writes its normal field back into the same array,
			// so vertexData is both input and output. Surface jobs mark it ReadOnly and complete
			// before the vertex jobs write it, so the two never overlap.
			if (_didInit == false)
			{
				throw new Exception("RecalculateNormals was released and cannot be used");
			}

			// Same option handling as the NativeArray<Vector3> overload: Undefined does nothing,
			// and direct or GPU options throw.
			Structs.ProcessOption processOption = ValidatedProcessOption;
			switch (processOption)
			{
				// use defined process option;
				case Structs.ProcessOption.Undefined:
					break;
				// Option 1 - single threaded version without jobs or advanced arrays
				case Structs.ProcessOption.SingleThreadedDirect:
				// GPU Based processing only
				case Structs.ProcessOption.GPU:
					throw new Exception("RecalculateNormals was called with wrong method for process option " +
					                    _processOptionChoice.ToString());
				// Option 2 - single core job's version
				case Structs.ProcessOption.JobConvenience:
					// Weighted and unweighted branches pair a surface job with a vertex job
					// exactly as in the Vector3 overload, only taking positions from the struct.
					if (_useAngleWeighted)
					{
						// Reads .position from each element; the element's other fields are not
						// used here.
						CalculateSurfaceNormalsAngleWeightedJobVertexDataPositionNormal calcSurfaceJob =
							new CalculateSurfaceNormalsAngleWeightedJobVertexDataPositionNormal()
							{
								quadNormalsOut = _quadNormalsNA,
								triNormalsOut = _triNormalsNA,
								quadAnglesOut = _quadAnglesNA,
								triAnglesOut = _triangleAnglesNA,
								vertexData = vertexData,
								quads = _quadsNA,
								triangles = _trianglesNA,
							};
						// Runs synchronously; the face buffers are full before the vertex job
						// below starts.
						calcSurfaceJob.Run();

						// Replaces only the normal field of each element; the job copies the
						// element, sets the normal and writes it back.
						CalculateVertexNormalsAngleWeightedJobVertexDataPositionNormal calcVertexJob =
							new CalculateVertexNormalsAngleWeightedJobVertexDataPositionNormal()
							{
								vertexDataOut = vertexData,
								quadNormals = _quadNormalsNA,
								quadAngles = _quadAnglesNA,
								vertQuads = _vertQuadsNA,
								vertQuadsOffsets = _vertQuadsOffsetsNA,
								vertQuadsStartIndices = _vertQuadsStartIndicesNA,
								vertQuadCounts = _vertQuadCountsNA,
								triNormals = _triNormalsNA,
								triAngles = _triangleAnglesNA,
								vertTriangles = _vertTrianglesNA,
								vertTrianglesOffsets = _vertTrianglesOffsetsNA,
								vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
								vertTriangleCounts = _vertTriangleCountsNA
							};
						// Finishes writing normals before the map job copies between elements.
						calcVertexJob.Run();
					}
					else
					{
						CalculateSurfaceNormalsJobVertexDataPositionNormal calcSurfaceJob =
							new CalculateSurfaceNormalsJobVertexDataPositionNormal()
							{
								quadNormalsOut = _quadNormalsNA,
								triNormalsOut = _triNormalsNA,
								vertexData = vertexData,
								quads = _quadsNA,
								triangles = _trianglesNA,
							};
						calcSurfaceJob.Run();

						CalculateVertexNormalsJobVertexDataPositionNormal calcVertexJob =
							new CalculateVertexNormalsJobVertexDataPositionNormal()
							{
								vertexDataOut = vertexData,
								quadNormals = _quadNormalsNA,
								vertQuads = _vertQuadsNA,
								vertQuadsStartIndices = _vertQuadsStartIndicesNA,
								vertQuadCounts = _vertQuadCountsNA,
								triNormals = _triNormalsNA,
								vertTriangles = _vertTrianglesNA,
								vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
								vertTriangleCounts = _vertTriangleCountsNA
							};
						calcVertexJob.Run();
					}

					// Copies only the normal field from fromVert to toVert, leaving the toVert
					// element's position untouched.
					if (_baseToUVVertexMap != null)
					{
						MapVerticesJobVertexDataPositionNormal mapJob = new MapVerticesJobVertexDataPositionNormal()
						{
							vertexDataOut = vertexData,
							vertexMappingIn = _baseToUVVertexMapNA,
						};
						mapJob.Run();
					}
					break;
				// Option 3 - full job's version using scheduling and jobs optimized code for batching from the get go without CPU/GPU copy back
				case Structs.ProcessOption.JobOptimized:
					// Same staged schedule-then-complete flow as the Vector3 overload, with
					// struct-based job variants.
					JobHandle jobHandle;
					if (_useAngleWeighted)
					{
						if (_hasQuads)
						{
							// Iteration count is the quad count, so each Execute writes one quad
							// normal and its four corner angles.
							CalculateSurfaceNormalsQuadsAngleWeightedJobsVertexDataPositionNormal
								calculateSurfaceNormalsAngleWeightedJobs =
									new CalculateSurfaceNormalsQuadsAngleWeightedJobsVertexDataPositionNormal()
									{
										quadNormalsOut = _quadNormalsNA,
										quadAnglesOut = _quadAnglesNA,
										vertexData = vertexData,
										quads = _quadsNA
									};
							jobHandle = calculateSurfaceNormalsAngleWeightedJobs.Schedule(_quadNormalsNA.Length,
								innerLoopBatchCount);
							jobHandle.Complete();
						}

						if (_hasTriangles)
						{
							CalculateSurfaceNormalsTrianglesAngleWeightedJobsVertexDataPositionNormal
								calcAngleSurfaceTriJob =
									new
										CalculateSurfaceNormalsTrianglesAngleWeightedJobsVertexDataPositionNormal()
										{
											triNormalsOut = _triNormalsNA,
											triAnglesOut = _triangleAnglesNA,
											vertexData = vertexData,
											triangles = _trianglesNA
										};
							jobHandle = calcAngleSurfaceTriJob.Schedule(_triNormalsNA.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}

						// Quads-and-triangles variant; the else branches below cover single face
						// types.
						if (_hasQuads && _hasTriangles)
						{
							CalculateVertexNormalsQuadsAndTrisAngleWeightedJobsVertexDataPositionNormal
								calcAngleVertexQuadsAndTrisJob =
									new
										CalculateVertexNormalsQuadsAndTrisAngleWeightedJobsVertexDataPositionNormal()
										{
											vertexDataOut = vertexData,
											quadNormals = _quadNormalsNA,
											quadAngles = _quadAnglesNA,
											vertQuads = _vertQuadsNA,
											vertQuadsOffsets = _vertQuadsOffsetsNA,
											vertQuadsStartIndices = _vertQuadsStartIndicesNA,
											vertQuadCounts = _vertQuadCountsNA,
											triNormals = _triNormalsNA,
											triAngles = _triangleAnglesNA,
											vertTriangles = _vertTrianglesNA,
											vertTrianglesOffsets = _vertTrianglesOffsetsNA,
											vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
											vertTriangleCounts = _vertTriangleCountsNA
										};
							// Iterates over vertexData.Length, which therefore must not exceed the
							// per-vertex tables.
							jobHandle = calcAngleVertexQuadsAndTrisJob.Schedule(vertexData.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
						else if (_hasQuads)
						{
							CalculateVertexNormalsQuadsAngleWeightedJobsVertexDataPositionNormal calcAngleVertexQuadJob =
								new CalculateVertexNormalsQuadsAngleWeightedJobsVertexDataPositionNormal()
								{
									vertexDataOut = vertexData,
									quadNormals = _quadNormalsNA,
									quadAngles = _quadAnglesNA,
									vertQuads = _vertQuadsNA,
									vertQuadsOffsets = _vertQuadsOffsetsNA,
									vertQuadsStartIndices = _vertQuadsStartIndicesNA,
									vertQuadCounts = _vertQuadCountsNA,
								};
							jobHandle = calcAngleVertexQuadJob.Schedule(vertexData.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
						else if (_hasTriangles)
						{
							CalculateVertexNormalsTrisAngleWeightedJobsVertexDataPositionNormal
								calcAngleVertexTrisJob =
									new CalculateVertexNormalsTrisAngleWeightedJobsVertexDataPositionNormal()
									{
										vertexDataOut = vertexData,
										triNormals = _triNormalsNA,
										triAngles = _triangleAnglesNA,
										vertTriangles = _vertTrianglesNA,
										vertTrianglesOffsets = _vertTrianglesOffsetsNA,
										vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
										vertTriangleCounts = _vertTriangleCountsNA
									};
							jobHandle = calcAngleVertexTrisJob.Schedule(vertexData.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
					}
					else
					{
						// Unweighted branch of the struct path; angles are neither computed nor
						// read.
						if (_hasQuads)
						{
							CalculateSurfaceNormalsQuadsJobsVertexDataPositionNormal calcSurfaceQuadsJob =
								new CalculateSurfaceNormalsQuadsJobsVertexDataPositionNormal
								{
									quadNormalsOut = _quadNormalsNA,
									vertexData = vertexData,
									quads = _quadsNA
								};
							jobHandle = calcSurfaceQuadsJob.Schedule(_quadNormalsNA.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}

						if (_hasTriangles)
						{
							CalculateSurfaceNormalsTrianglesJobsVertexDataPositionNormal calcSurfaceTrisJob =
								new CalculateSurfaceNormalsTrianglesJobsVertexDataPositionNormal()
								{
									triNormalsOut = _triNormalsNA,
									vertexData = vertexData,
									triangles = _trianglesNA
								};
							jobHandle = calcSurfaceTrisJob.Schedule(_triNormalsNA.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}

						if (_hasQuads && _hasTriangles)
						{
							CalculateVertexNormalsQuadsAndTrisJobsVertexDataPositionNormal calcVertexQuadsAndTrisJob =
								new CalculateVertexNormalsQuadsAndTrisJobsVertexDataPositionNormal()
								{
									vertexDataOut = vertexData,
									quadNormals = _quadNormalsNA,
									vertQuads = _vertQuadsNA,
									vertQuadsStartIndices = _vertQuadsStartIndicesNA,
									vertQuadCounts = _vertQuadCountsNA,
									triNormals = _triNormalsNA,
									vertTriangles = _vertTrianglesNA,
									vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
									vertTriangleCounts = _vertTriangleCountsNA
								};
							jobHandle = calcVertexQuadsAndTrisJob.Schedule(vertexData.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
						else if (_hasQuads)
						{
							CalculateVertexNormalsQuadsJobsVertexDataPositionNormal calcVertexQuadJob =
								new CalculateVertexNormalsQuadsJobsVertexDataPositionNormal()
								{
									vertexDataOut = vertexData,
									quadNormals = _quadNormalsNA,
									vertQuads = _vertQuadsNA,
									vertQuadsStartIndices = _vertQuadsStartIndicesNA,
									vertQuadCounts = _vertQuadCountsNA,
								};
							jobHandle = calcVertexQuadJob.Schedule(vertexData.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
						else if (_hasTriangles)
						{
							CalculateVertexNormalsTrisJobsVertexDataPositionNormal calcVertexTrisJob =
								new CalculateVertexNormalsTrisJobsVertexDataPositionNormal()
								{
									vertexDataOut = vertexData,
									triNormals = _triNormalsNA,
									vertTriangles = _vertTrianglesNA,
									vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
									vertTriangleCounts = _vertTriangleCountsNA
								};
							jobHandle = calcVertexTrisJob.Schedule(vertexData.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
					}

					// Map pass on the struct array, parallel over entries, with the same ordering
					// caveat as the Vector3 overload.
					if (_baseToUVVertexMap != null)
					{
						MapVerticesJobsVertexDataPositionNormal mapVertJob = new MapVerticesJobsVertexDataPositionNormal()
						{
							vertexDataOut = vertexData,
							vertexMappingIn = _baseToUVVertexMapNA,
						};
						// Iteration count is the number of map entries, not the number of
						// vertices.
						jobHandle = mapVertJob.Schedule(_baseToUVVertexMapNA.Length, innerLoopBatchCount);
						jobHandle.Complete();
					}
					break;
				default:
					return;
			}
		}
		
		// Option 5 - single job version that reads directly and outputs directly from the vertex data (could have pcnt only)
		public void Calculate(NativeArray<Structs.VertexDataPositionNormalTangent> vertexData)
		{
			// Identical flow to the position-normal overload for a layout that also carries
			// tangents. Each write copies the whole element and changes only its normal, so
			// tangents come through unchanged rather than being recomputed.
			if (_didInit == false)
			{
				throw new Exception("RecalculateNormals was released and cannot be used");
			}

			Structs.ProcessOption processOption = ValidatedProcessOption;
			switch (processOption)
			{
				// use defined process option;
				case Structs.ProcessOption.Undefined:
					break;
				// Option 1 - single threaded version without jobs or advanced arrays
				case Structs.ProcessOption.SingleThreadedDirect:
				// GPU Based processing only
				case Structs.ProcessOption.GPU:
					throw new Exception("RecalculateNormals was called with wrong method for process option " +
					                    _processOptionChoice.ToString());
				// Option 2 - single core job's version
				case Structs.ProcessOption.JobConvenience:
					// Single-threaded job pair, as in the other overloads, using the
					// tangent-layout job structs.
					if (_useAngleWeighted)
					{
						CalculateSurfaceNormalsAngleWeightedJobVertexDataPositionNormalTangent calcSurfaceJob =
							new CalculateSurfaceNormalsAngleWeightedJobVertexDataPositionNormalTangent()
							{
								quadNormalsOut = _quadNormalsNA,
								triNormalsOut = _triNormalsNA,
								quadAnglesOut = _quadAnglesNA,
								triAnglesOut = _triangleAnglesNA,
								vertexData = vertexData,
								quads = _quadsNA,
								triangles = _trianglesNA,
							};
						calcSurfaceJob.Run();

						// Writes normals back element by element; positions and tangents in each
						// element keep their values.
						CalculateVertexNormalsAngleWeightedJobVertexDataPositionNormalTangent calcVertexJob =
							new CalculateVertexNormalsAngleWeightedJobVertexDataPositionNormalTangent()
							{
								vertexDataOut = vertexData,
								quadNormals = _quadNormalsNA,
								quadAngles = _quadAnglesNA,
								vertQuads = _vertQuadsNA,
								vertQuadsOffsets = _vertQuadsOffsetsNA,
								vertQuadsStartIndices = _vertQuadsStartIndicesNA,
								vertQuadCounts = _vertQuadCountsNA,
								triNormals = _triNormalsNA,
								triAngles = _triangleAnglesNA,
								vertTriangles = _vertTrianglesNA,
								vertTrianglesOffsets = _vertTrianglesOffsetsNA,
								vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
								vertTriangleCounts = _vertTriangleCountsNA
							};
						// Completes synchronously before the optional map job.
						calcVertexJob.Run();
					}
					else
					{
						CalculateSurfaceNormalsJobVertexDataPositionNormalTangent calcSurfaceJob =
							new CalculateSurfaceNormalsJobVertexDataPositionNormalTangent()
							{
								quadNormalsOut = _quadNormalsNA,
								triNormalsOut = _triNormalsNA,
								vertexData = vertexData,
								quads = _quadsNA,
								triangles = _trianglesNA,
							};
						calcSurfaceJob.Run();

						CalculateVertexNormalsJobVertexDataPositionNormalTangent calcVertexJob =
							new CalculateVertexNormalsJobVertexDataPositionNormalTangent()
							{
								vertexDataOut = vertexData,
								quadNormals = _quadNormalsNA,
								vertQuads = _vertQuadsNA,
								vertQuadsStartIndices = _vertQuadsStartIndicesNA,
								vertQuadCounts = _vertQuadCountsNA,
								triNormals = _triNormalsNA,
								vertTriangles = _vertTrianglesNA,
								vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
								vertTriangleCounts = _vertTriangleCountsNA
							};
						calcVertexJob.Run();
					}

					// Map job copies only the normal field; the toVert element's tangent is kept.
					if (_baseToUVVertexMap != null)
					{
						MapVerticesJobVertexDataPositionNormalTangent mapJob = new MapVerticesJobVertexDataPositionNormalTangent()
						{
							vertexDataOut = vertexData,
							vertexMappingIn = _baseToUVVertexMapNA,
						};
						mapJob.Run();
					}
					break;
				// Option 3 - full job's version using scheduling and jobs optimized code for batching from the get go without CPU/GPU copy back
				case Structs.ProcessOption.JobOptimized:
					// Parallel staged flow, where each Schedule is followed at once by Complete.
					JobHandle jobHandle;
					if (_useAngleWeighted)
					{
						if (_hasQuads)
						{
							// Quad face job for the tangent layout; it writes one normal and four
							// angles per quad.
							CalculateSurfaceNormalsQuadsAngleWeightedJobsVertexDataPositionNormalTangent
								calculateSurfaceNormalsAngleWeightedJobs =
									new CalculateSurfaceNormalsQuadsAngleWeightedJobsVertexDataPositionNormalTangent()
									{
										quadNormalsOut = _quadNormalsNA,
										quadAnglesOut = _quadAnglesNA,
										vertexData = vertexData,
										quads = _quadsNA
									};
							jobHandle = calculateSurfaceNormalsAngleWeightedJobs.Schedule(_quadNormalsNA.Length,
								innerLoopBatchCount);
							jobHandle.Complete();
						}

						if (_hasTriangles)
						{
							CalculateSurfaceNormalsTrianglesAngleWeightedJobsVertexDataPositionNormalTangent
								calcAngleSurfaceTriJob =
									new
										CalculateSurfaceNormalsTrianglesAngleWeightedJobsVertexDataPositionNormalTangent()
										{
											triNormalsOut = _triNormalsNA,
											triAnglesOut = _triangleAnglesNA,
											vertexData = vertexData,
											triangles = _trianglesNA
										};
							jobHandle = calcAngleSurfaceTriJob.Schedule(_triNormalsNA.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}

						// Chooses the vertex variant from which face types exist; with none,
						// vertexData normals stay as given.
						if (_hasQuads && _hasTriangles)
						{
							CalculateVertexNormalsQuadsAndTrisAngleWeightedJobsVertexDataPositionNormalTangent
								calcAngleVertexQuadsAndTrisJob =
									new
										CalculateVertexNormalsQuadsAndTrisAngleWeightedJobsVertexDataPositionNormalTangent()
										{
											vertexDataOut = vertexData,
											quadNormals = _quadNormalsNA,
											quadAngles = _quadAnglesNA,
											vertQuads = _vertQuadsNA,
											vertQuadsOffsets = _vertQuadsOffsetsNA,
											vertQuadsStartIndices = _vertQuadsStartIndicesNA,
											vertQuadCounts = _vertQuadCountsNA,
											triNormals = _triNormalsNA,
											triAngles = _triangleAnglesNA,
											vertTriangles = _vertTrianglesNA,
											vertTrianglesOffsets = _vertTrianglesOffsetsNA,
											vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
											vertTriangleCounts = _vertTriangleCountsNA
										};
							// One Execute per element of vertexData.
							jobHandle = calcAngleVertexQuadsAndTrisJob.Schedule(vertexData.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
						else if (_hasQuads)
						{
							CalculateVertexNormalsQuadsAngleWeightedJobsVertexDataPositionNormalTangent
								calcAngleVertexQuadJob =
									new CalculateVertexNormalsQuadsAngleWeightedJobsVertexDataPositionNormalTangent()
									{
										vertexDataOut = vertexData,
										quadNormals = _quadNormalsNA,
										quadAngles = _quadAnglesNA,
										vertQuads = _vertQuadsNA,
										vertQuadsOffsets = _vertQuadsOffsetsNA,
										vertQuadsStartIndices = _vertQuadsStartIndicesNA,
										vertQuadCounts = _vertQuadCountsNA,
									};
							jobHandle = calcAngleVertexQuadJob.Schedule(vertexData.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
						else if (_hasTriangles)
						{
							CalculateVertexNormalsTrisAngleWeightedJobsVertexDataPositionNormalTangent
								calcAngleVertexTrisJob =
									new CalculateVertexNormalsTrisAngleWeightedJobsVertexDataPositionNormalTangent()
									{
										vertexDataOut = vertexData,
										triNormals = _triNormalsNA,
										triAngles = _triangleAnglesNA,
										vertTriangles = _vertTrianglesNA,
										vertTrianglesOffsets = _vertTrianglesOffsetsNA,
										vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
										vertTriangleCounts = _vertTriangleCountsNA
									};
							jobHandle = calcAngleVertexTrisJob.Schedule(vertexData.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
					}
					else
					{
						// Unweighted branch for the tangent layout.
						if (_hasQuads)
						{
							CalculateSurfaceNormalsQuadsJobsVertexDataPositionNormalTangent calcSurfaceQuadsJob =
								new CalculateSurfaceNormalsQuadsJobsVertexDataPositionNormalTangent
								{
									quadNormalsOut = _quadNormalsNA,
									vertexData = vertexData,
									quads = _quadsNA
								};
							jobHandle = calcSurfaceQuadsJob.Schedule(_quadNormalsNA.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}

						if (_hasTriangles)
						{
							CalculateSurfaceNormalsTrianglesJobsVertexDataPositionNormalTangent calcSurfaceTrisJob =
								new CalculateSurfaceNormalsTrianglesJobsVertexDataPositionNormalTangent()
								{
									triNormalsOut = _triNormalsNA,
									vertexData = vertexData,
									triangles = _trianglesNA
								};
							jobHandle = calcSurfaceTrisJob.Schedule(_triNormalsNA.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}

						if (_hasQuads && _hasTriangles)
						{
							CalculateVertexNormalsQuadsAndTrisJobsVertexDataPositionNormalTangent calcVertexQuadsAndTrisJob =
								new CalculateVertexNormalsQuadsAndTrisJobsVertexDataPositionNormalTangent()
								{
									vertexDataOut = vertexData,
									quadNormals = _quadNormalsNA,
									vertQuads = _vertQuadsNA,
									vertQuadsStartIndices = _vertQuadsStartIndicesNA,
									vertQuadCounts = _vertQuadCountsNA,
									triNormals = _triNormalsNA,
									vertTriangles = _vertTrianglesNA,
									vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
									vertTriangleCounts = _vertTriangleCountsNA
								};
							jobHandle = calcVertexQuadsAndTrisJob.Schedule(vertexData.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
						else if (_hasQuads)
						{
							CalculateVertexNormalsQuadsJobsVertexDataPositionNormalTangent calcVertexQuadJob =
								new CalculateVertexNormalsQuadsJobsVertexDataPositionNormalTangent()
								{
									vertexDataOut = vertexData,
									quadNormals = _quadNormalsNA,
									vertQuads = _vertQuadsNA,
									vertQuadsStartIndices = _vertQuadsStartIndicesNA,
									vertQuadCounts = _vertQuadCountsNA,
								};
							jobHandle = calcVertexQuadJob.Schedule(vertexData.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
						else if (_hasTriangles)
						{
							CalculateVertexNormalsTrisJobsVertexDataPositionNormalTangent calcVertexTrisJob =
								new CalculateVertexNormalsTrisJobsVertexDataPositionNormalTangent()
								{
									vertexDataOut = vertexData,
									triNormals = _triNormalsNA,
									vertTriangles = _vertTrianglesNA,
									vertTrianglesStartIndices = _vertTrianglesStartIndicesNA,
									vertTriangleCounts = _vertTriangleCountsNA
								};
							jobHandle = calcVertexTrisJob.Schedule(vertexData.Length, innerLoopBatchCount);
							jobHandle.Complete();
						}
					}

					// Final parallel map pass over entries.
					if (_baseToUVVertexMap != null)
					{
						MapVerticesJobsVertexDataPositionNormalTangent mapVertJob = new MapVerticesJobsVertexDataPositionNormalTangent()
						{
							vertexDataOut = vertexData,
							vertexMappingIn = _baseToUVVertexMapNA,
						};
						jobHandle = mapVertJob.Schedule(_baseToUVVertexMapNA.Length, innerLoopBatchCount);
						jobHandle.Complete();
					}
					break;
				default:
					return;
			}
		}

		// Option 6 - recalculates from a graphics buffer directly using GPU
		public void Calculate(GraphicsBuffer vertexDataBuffer)
		{
			// GPU-only overload: the buffer is handed to the GPU helper, which recomputes normals
			// there.
			if (_didInit == false)
			{
				throw new Exception("RecalculateNormals was released and cannot be used");
			}

			// Only the validated GPU option reaches the helper; the CPU and job options throw,
			// since this overload has no CPU-side data to work on.
			Structs.ProcessOption processOption = ValidatedProcessOption;
			switch (processOption)
			{
				// Returns at once here, whereas the other overloads break out of the switch;
				// either way nothing is written.
				case Structs.ProcessOption.Undefined:
					return;
				case Structs.ProcessOption.SingleThreadedDirect:
				case Structs.ProcessOption.JobConvenience:
				case Structs.ProcessOption.JobOptimized:
					throw new Exception("RecalculateNormals was called with wrong method for process option " +
					                    _processOptionChoice.ToString());
				case Structs.ProcessOption.GPU:
					// Breaks out so the helper call below runs.
					break;
				default:
					return;
			}
			
			// The helper exists only if SyncProcessOption ran with GPU selected during play mode;
			// otherwise this throws rather than dereferencing a null helper.
			if (_didInitGPU == false)
			{
				throw new Exception("RecalculateNormals was not configured for GPU");
			}
			// How the buffer is read and written is up to RecalculateNormalsGPU; this object only
			// forwards the buffer.
			_recalculateNormalsGPU.RecalculateNormals(vertexDataBuffer);
		}

		/// <summary>
		/// Single-threaded Burst job used by JobConvenience. It repeats
		/// CalculateSurfaceNormalsDirect over native arrays, filling all quad normals and then all
		/// triangle normals in one Execute.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsJob : IJob
		{
			/// <summary>
			/// Sized to quads.Length / 4 by Init; slot d is quad number d.
			/// </summary>
			public NativeArray<Vector3> quadNormalsOut;
			public NativeArray<Vector3> triNormalsOut;

			/// <summary>
			/// ReadOnly lets the job system allow other readers of these arrays at the same time
			/// and rejects writes from this job.
			/// </summary>
			[ReadOnly] public NativeArray<Vector3> vertexPositions;
			[ReadOnly] public NativeArray<int> quads;
			[ReadOnly] public NativeArray<int> triangles;

			public void Execute()
			{
				// quads
				int d = 0;
				// Steps four indices per quad and uses only the first three corners for the
				// normal.
				for (int i = 0; i < quads.Length; i += Structs.indicesPerQuad)
				{
					int a1 = i + 0;
					int a2 = i + 1;
					int a3 = i + 2;

					Vector3 v1 = vertexPositions[quads[a1]];
					Vector3 v2 = vertexPositions[quads[a2]];
					Vector3 v3 = vertexPositions[quads[a3]];

					Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) *
					                 100000f; // adding scale to prevent precision based vector3 clamp
					quadNormalsOut[d] = normal.normalized;
					d++;
				}

				// tris
				d = 0;
				// The triangle slot counter restarts at zero because triNormalsOut is indexed by
				// triangle number.
				for (int i = 0; i < triangles.Length; i += Structs.indicesPerTri)
				{
					int a1 = i + 0;
					int a2 = i + 1;
					int a3 = i + 2;

					Vector3 v1 = vertexPositions[triangles[a1]];
					Vector3 v2 = vertexPositions[triangles[a2]];
					Vector3 v3 = vertexPositions[triangles[a3]];

					Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;
					triNormalsOut[d] = normal.normalized;
					d++;
				}
			}
		}

		/// <summary>
		/// Single-threaded job for weighted JobConvenience, producing face normals plus one
		/// interior angle per corner, in degrees.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsAngleWeightedJob : IJob
		{
			public NativeArray<Vector3> quadNormalsOut;
			public NativeArray<Vector3> triNormalsOut;
			/// <summary>
			/// Indexed like the quad index array: the corner at quads[k] has its angle at
			/// quadAnglesOut[k].
			/// </summary>
			public NativeArray<float> quadAnglesOut;
			public NativeArray<float> triAnglesOut;

			[ReadOnly] public NativeArray<Vector3> vertexPositions;
			[ReadOnly] public NativeArray<int> quads;
			[ReadOnly] public NativeArray<int> triangles;

			public void Execute()
			{
				// quads
				int d = 0;
				for (int i = 0; i < quads.Length; i += Structs.indicesPerQuad)
				{
					int a1 = i + 0;
					int a2 = i + 1;
					int a3 = i + 2;
					int a4 = i + 3;

					Vector3 v1 = vertexPositions[quads[a1]];
					Vector3 v2 = vertexPositions[quads[a2]];
					Vector3 v3 = vertexPositions[quads[a3]];
					Vector3 v4 = vertexPositions[quads[a4]];

					Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;
					quadNormalsOut[d] = normal.normalized;

					// Each corner measures the angle between the edges to its ring neighbours,
					// e.g. corner 1 between the edges to v2 and v4.
					quadAnglesOut[a1] = Vector3.Angle(v2 - v1, v4 - v1);
					quadAnglesOut[a2] = Vector3.Angle(v3 - v2, v1 - v2);
					quadAnglesOut[a3] = Vector3.Angle(v4 - v3, v2 - v3);
					quadAnglesOut[a4] = Vector3.Angle(v1 - v4, v3 - v4);
					d++;
				}

				// tris
				d = 0;
				for (int i = 0; i < triangles.Length; i += Structs.indicesPerTri)
				{
					int a1 = i + 0;
					int a2 = i + 1;
					int a3 = i + 2;

					Vector3 v1 = vertexPositions[triangles[a1]];
					Vector3 v2 = vertexPositions[triangles[a2]];
					Vector3 v3 = vertexPositions[triangles[a3]];

					Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;
					triNormalsOut[d] = normal.normalized;

					// Triangle corners use the same rule; the three angles sum to 180 for a
					// non-degenerate triangle.
					triAnglesOut[a1] = Vector3.Angle(v2 - v1, v3 - v1);
					triAnglesOut[a2] = Vector3.Angle(v3 - v2, v1 - v2);
					triAnglesOut[a3] = Vector3.Angle(v1 - v3, v2 - v3);
					d++;
				}
			}
		}

		/// <summary>
		/// Same as CalculateSurfaceNormalsJob, but reads positions out of VertexDataPositionNormal
		/// elements.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsJobVertexDataPositionNormal : IJob
		{
			public NativeArray<Vector3> quadNormalsOut;
			public NativeArray<Vector3> triNormalsOut;

			[ReadOnly] public NativeArray<Structs.VertexDataPositionNormal> vertexData;
			[ReadOnly] public NativeArray<int> quads;
			[ReadOnly] public NativeArray<int> triangles;

			public void Execute()
			{
				// quads
				int d = 0;
				for (int i = 0; i < quads.Length; i += Structs.indicesPerQuad)
				{
					int a1 = i + 0;
					int a2 = i + 1;
					int a3 = i + 2;

					// Each indexer read copies the whole struct; only .position is used.
					var vertexData1 = vertexData[quads[a1]];
					var vertexData2 = vertexData[quads[a2]];
					var vertexData3 = vertexData[quads[a3]];
					Vector3 v1 = vertexData1.position;
					Vector3 v2 = vertexData2.position;
					Vector3 v3 = vertexData3.position;

					Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) *
					                 100000f; // adding scale to prevent precision based vector3 clamp
					quadNormalsOut[d] = normal.normalized;
					d++;
				}

				// tris
				d = 0;
				for (int i = 0; i < triangles.Length; i += Structs.indicesPerTri)
				{
					int a1 = i + 0;
					int a2 = i + 1;
					int a3 = i + 2;

					var vertexData1 = vertexData[triangles[a1]];
					var vertexData2 = vertexData[triangles[a2]];
					var vertexData3 = vertexData[triangles[a3]];
					Vector3 v1 = vertexData1.position;
					Vector3 v2 = vertexData2.position;
					Vector3 v3 = vertexData3.position;

					Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;
					triNormalsOut[d] = normal.normalized;
					d++;
				}
			}
		}

		/// <summary>
		/// Weighted single-threaded face job that reads positions from VertexDataPositionNormal
		/// elements.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsAngleWeightedJobVertexDataPositionNormal : IJob
		{
			public NativeArray<Vector3> quadNormalsOut;
			public NativeArray<Vector3> triNormalsOut;
			public NativeArray<float> quadAnglesOut;
			public NativeArray<float> triAnglesOut;

			[ReadOnly] public NativeArray<Structs.VertexDataPositionNormal> vertexData;
			[ReadOnly] public NativeArray<int> quads;
			[ReadOnly] public NativeArray<int> triangles;

			public void Execute()
			{
				// quads
				int d = 0;
				for (int i = 0; i < quads.Length; i += Structs.indicesPerQuad)
				{
					int a1 = i + 0;
					int a2 = i + 1;
					int a3 = i + 2;
					int a4 = i + 3;

					// Four element reads per quad, since all four corners are needed for the
					// angles.
					var vertexData1 = vertexData[quads[a1]];
					var vertexData2 = vertexData[quads[a2]];
					var vertexData3 = vertexData[quads[a3]];
					var vertexData4 = vertexData[quads[a4]];
					Vector3 v1 = vertexData1.position;
					Vector3 v2 = vertexData2.position;
					Vector3 v3 = vertexData3.position;
					Vector3 v4 = vertexData4.position;

					Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;
					quadNormalsOut[d] = normal.normalized;

					quadAnglesOut[a1] = Vector3.Angle(v2 - v1, v4 - v1);
					quadAnglesOut[a2] = Vector3.Angle(v3 - v2, v1 - v2);
					quadAnglesOut[a3] = Vector3.Angle(v4 - v3, v2 - v3);
					quadAnglesOut[a4] = Vector3.Angle(v1 - v4, v3 - v4);
					d++;
				}

				// tris
				d = 0;
				for (int i = 0; i < triangles.Length; i += Structs.indicesPerTri)
				{
					int a1 = i + 0;
					int a2 = i + 1;
					int a3 = i + 2;

					var vertexData1 = vertexData[triangles[a1]];
					var vertexData2 = vertexData[triangles[a2]];
					var vertexData3 = vertexData[triangles[a3]];
					Vector3 v1 = vertexData1.position;
					Vector3 v2 = vertexData2.position;
					Vector3 v3 = vertexData3.position;

					Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;
					triNormalsOut[d] = normal.normalized;

					triAnglesOut[a1] = Vector3.Angle(v2 - v1, v3 - v1);
					triAnglesOut[a2] = Vector3.Angle(v3 - v2, v1 - v2);
					triAnglesOut[a3] = Vector3.Angle(v1 - v3, v2 - v3);
					d++;
				}
			}
		}

		/// <summary>
		/// Same single-threaded face-normal pass over VertexDataPositionNormalTangent elements.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsJobVertexDataPositionNormalTangent : IJob
		{
			public NativeArray<Vector3> quadNormalsOut;
			public NativeArray<Vector3> triNormalsOut;

			[ReadOnly] public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;
			[ReadOnly] public NativeArray<int> quads;
			[ReadOnly] public NativeArray<int> triangles;

			public void Execute()
			{
				// quads
				int d = 0;
				for (int i = 0; i < quads.Length; i += Structs.indicesPerQuad)
				{
					int a1 = i + 0;
					int a2 = i + 1;
					int a3 = i + 2;

					// Only position is read; tangent and normal fields are ignored here.
					var vertexData1 = vertexData[quads[a1]];
					var vertexData2 = vertexData[quads[a2]];
					var vertexData3 = vertexData[quads[a3]];
					Vector3 v1 = vertexData1.position;
					Vector3 v2 = vertexData2.position;
					Vector3 v3 = vertexData3.position;

					Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) *
					                 100000f; // adding scale to prevent precision based vector3 clamp
					quadNormalsOut[d] = normal.normalized;
					d++;
				}

				// tris
				d = 0;
				for (int i = 0; i < triangles.Length; i += Structs.indicesPerTri)
				{
					int a1 = i + 0;
					int a2 = i + 1;
					int a3 = i + 2;

					var vertexData1 = vertexData[triangles[a1]];
					var vertexData2 = vertexData[triangles[a2]];
					var vertexData3 = vertexData[triangles[a3]];
					Vector3 v1 = vertexData1.position;
					Vector3 v2 = vertexData2.position;
					Vector3 v3 = vertexData3.position;

					Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;
					triNormalsOut[d] = normal.normalized;
					d++;
				}
			}
		}

		/// <summary>
		/// Weighted single-threaded face job for the tangent layout.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsAngleWeightedJobVertexDataPositionNormalTangent : IJob
		{
			public NativeArray<Vector3> quadNormalsOut;
			public NativeArray<Vector3> triNormalsOut;
			public NativeArray<float> quadAnglesOut;
			public NativeArray<float> triAnglesOut;

			[ReadOnly] public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;
			[ReadOnly] public NativeArray<int> quads;
			[ReadOnly] public NativeArray<int> triangles;

			public void Execute()
			{
				// quads
				int d = 0;
				for (int i = 0; i < quads.Length; i += Structs.indicesPerQuad)
				{
					int a1 = i + 0;
					int a2 = i + 1;
					int a3 = i + 2;
					int a4 = i + 3;

					// The fourth corner is read only to compute angles; the face normal still uses
					// the first three.
					var vertexData1 = vertexData[quads[a1]];
					var vertexData2 = vertexData[quads[a2]];
					var vertexData3 = vertexData[quads[a3]];
					var vertexData4 = vertexData[quads[a4]];
					Vector3 v1 = vertexData1.position;
					Vector3 v2 = vertexData2.position;
					Vector3 v3 = vertexData3.position;
					Vector3 v4 = vertexData4.position;

					Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;
					quadNormalsOut[d] = normal.normalized;

					quadAnglesOut[a1] = Vector3.Angle(v2 - v1, v4 - v1);
					quadAnglesOut[a2] = Vector3.Angle(v3 - v2, v1 - v2);
					quadAnglesOut[a3] = Vector3.Angle(v4 - v3, v2 - v3);
					quadAnglesOut[a4] = Vector3.Angle(v1 - v4, v3 - v4);
					d++;
				}

				// tris
				d = 0;
				for (int i = 0; i < triangles.Length; i += Structs.indicesPerTri)
				{
					int a1 = i + 0;
					int a2 = i + 1;
					int a3 = i + 2;

					var vertexData1 = vertexData[triangles[a1]];
					var vertexData2 = vertexData[triangles[a2]];
					var vertexData3 = vertexData[triangles[a3]];
					Vector3 v1 = vertexData1.position;
					Vector3 v2 = vertexData2.position;
					Vector3 v3 = vertexData3.position;

					Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;
					triNormalsOut[d] = normal.normalized;

					triAnglesOut[a1] = Vector3.Angle(v2 - v1, v3 - v1);
					triAnglesOut[a2] = Vector3.Angle(v3 - v2, v1 - v2);
					triAnglesOut[a3] = Vector3.Angle(v1 - v3, v2 - v3);
					d++;
				}
			}
		}

		/// <summary>
		/// Parallel quad-normal job: Execute(index) handles quad number index. It is scheduled with
		/// the quad count, so index 3 reads quad entries 12 to 14.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsQuadsJobs : IJobParallelFor
		{
			public NativeArray<Vector3> quadNormalsOut;

			[ReadOnly] public NativeArray<Vector3> vertexPositions;
			[ReadOnly] public NativeArray<int> quads;

			/// <summary>
			/// Reads three vertex indices and writes only slot index, so iterations never share an
			/// output slot.
			/// </summary>
			public void Execute(int index)
			{
				// Converts the quad number into the position of its first index in the flattened
				// quad array.
				int i = index * Structs.indicesPerQuad;
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;

				Vector3 v1 = vertexPositions[quads[a1]];
				Vector3 v2 = vertexPositions[quads[a2]];
				Vector3 v3 = vertexPositions[quads[a3]];

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;

				// Writing only at index keeps within the default parallel-for write rule for this
				// array.
				quadNormalsOut[index] = normal.normalized;
			}
		}

		/// <summary>
		/// Parallel quad job that also writes four corner angles per quad.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsQuadsAngleWeightedJobs : IJobParallelFor
		{
			public NativeArray<Vector3> quadNormalsOut;

			/// <summary>
			/// Angle writes go to index * 4 + 0..3, not to index, so the parallel-for check is
			/// turned off. Each iteration still writes four slots no other iteration touches.
			/// </summary>
			[NativeDisableParallelForRestriction] public NativeArray<float> quadAnglesOut;

			[ReadOnly] public NativeArray<Vector3> vertexPositions;
			[ReadOnly] public NativeArray<int> quads;

			public void Execute(int index)
			{
				// Quad 2 writes angle slots 8 to 11.
				int i = index * Structs.indicesPerQuad;
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;
				int a4 = i + 3;

				Vector3 v1 = vertexPositions[quads[a1]];
				Vector3 v2 = vertexPositions[quads[a2]];
				Vector3 v3 = vertexPositions[quads[a3]];
				Vector3 v4 = vertexPositions[quads[a4]];

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;

				quadNormalsOut[index] = normal.normalized;

				// Corner angle order follows the quad ring, matching the direct and
				// single-threaded versions.
				quadAnglesOut[a1] = Vector3.Angle(v2 - v1, v4 - v1);
				quadAnglesOut[a2] = Vector3.Angle(v3 - v2, v1 - v2);
				quadAnglesOut[a3] = Vector3.Angle(v4 - v3, v2 - v3);
				quadAnglesOut[a4] = Vector3.Angle(v1 - v4, v3 - v4);
			}
		}

		/// <summary>
		/// Parallel triangle-normal job: Execute(index) handles triangle number index.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsTrianglesJobs : IJobParallelFor
		{
			public NativeArray<Vector3> triNormalsOut;

			[ReadOnly] public NativeArray<Vector3> vertexPositions;
			[ReadOnly] public NativeArray<int> triangles;

			public void Execute(int index)
			{
				// Triangle 4 starts at entry 12 of the triangle index array.
				int i = index * Structs.indicesPerTri;
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;

				Vector3 v1 = vertexPositions[triangles[a1]];
				Vector3 v2 = vertexPositions[triangles[a2]];
				Vector3 v3 = vertexPositions[triangles[a3]];

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;

				triNormalsOut[index] = normal.normalized;
			}
		}

		/// <summary>
		/// Parallel triangle job with three corner angles per triangle.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsTrianglesAngleWeightedJobs : IJobParallelFor
		{
			public NativeArray<Vector3> triNormalsOut;
			/// <summary>
			/// Writes at index * 3 + 0..2, a range each iteration owns alone, so disabling the
			/// restriction causes no overlap.
			/// </summary>
			[NativeDisableParallelForRestriction] public NativeArray<float> triAnglesOut;

			[ReadOnly] public NativeArray<Vector3> vertexPositions;
			[ReadOnly] public NativeArray<int> triangles;

			public void Execute(int index)
			{
				int i = index * Structs.indicesPerTri;
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;

				Vector3 v1 = vertexPositions[triangles[a1]];
				Vector3 v2 = vertexPositions[triangles[a2]];
				Vector3 v3 = vertexPositions[triangles[a3]];

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;

				triNormalsOut[index] = normal.normalized;

				// Each triangle corner uses the edges to its two neighbours, as in the other angle
				// passes.
				triAnglesOut[a1] = Vector3.Angle(v2 - v1, v3 - v1);
				triAnglesOut[a2] = Vector3.Angle(v3 - v2, v1 - v2);
				triAnglesOut[a3] = Vector3.Angle(v1 - v3, v2 - v3);
			}
		}

		/// <summary>
		/// Parallel quad-normal job that reads positions from VertexDataPositionNormal elements.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsQuadsJobsVertexDataPositionNormal : IJobParallelFor
		{
			public NativeArray<Vector3> quadNormalsOut;
			[ReadOnly] public NativeArray<Structs.VertexDataPositionNormal> vertexData;
			[ReadOnly] public NativeArray<int> quads;

			public void Execute(int index)
			{
				int i = index * Structs.indicesPerQuad;
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;

				var vertexData1 = vertexData[quads[a1]];
				var vertexData2 = vertexData[quads[a2]];
				var vertexData3 = vertexData[quads[a3]];
				Vector3 v1 = vertexData1.position;
				Vector3 v2 = vertexData2.position;
				Vector3 v3 = vertexData3.position;

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;

				quadNormalsOut[index] = normal.normalized;
			}
		}

		/// <summary>
		/// Parallel weighted quad job for VertexDataPositionNormal; each iteration owns angle slots
		/// index * 4 to index * 4 + 3.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsQuadsAngleWeightedJobsVertexDataPositionNormal : IJobParallelFor
		{
			public NativeArray<Vector3> quadNormalsOut;

			[NativeDisableParallelForRestriction] public NativeArray<float> quadAnglesOut;

			[ReadOnly] public NativeArray<Structs.VertexDataPositionNormal> vertexData;
			[ReadOnly] public NativeArray<int> quads;

			public void Execute(int index)
			{
				int i = index * Structs.indicesPerQuad;
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;
				int a4 = i + 3;

				var vertexData1 = vertexData[quads[a1]];
				var vertexData2 = vertexData[quads[a2]];
				var vertexData3 = vertexData[quads[a3]];
				var vertexData4 = vertexData[quads[a4]];
				Vector3 v1 = vertexData1.position;
				Vector3 v2 = vertexData2.position;
				Vector3 v3 = vertexData3.position;
				Vector3 v4 = vertexData4.position;

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;

				quadNormalsOut[index] = normal.normalized;

				quadAnglesOut[a1] = Vector3.Angle(v2 - v1, v4 - v1);
				quadAnglesOut[a2] = Vector3.Angle(v3 - v2, v1 - v2);
				quadAnglesOut[a3] = Vector3.Angle(v4 - v3, v2 - v3);
				quadAnglesOut[a4] = Vector3.Angle(v1 - v4, v3 - v4);
			}
		}

		/// <summary>
		/// Parallel triangle-normal job reading VertexDataPositionNormal positions.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsTrianglesJobsVertexDataPositionNormal : IJobParallelFor
		{
			public NativeArray<Vector3> triNormalsOut;

			[ReadOnly] public NativeArray<Structs.VertexDataPositionNormal> vertexData;
			[ReadOnly] public NativeArray<int> triangles;

			public void Execute(int index)
			{
				int i = index * Structs.indicesPerTri;
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;

				var vertexData1 = vertexData[triangles[a1]];
				var vertexData2 = vertexData[triangles[a2]];
				var vertexData3 = vertexData[triangles[a3]];
				Vector3 v1 = vertexData1.position;
				Vector3 v2 = vertexData2.position;
				Vector3 v3 = vertexData3.position;

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;

				triNormalsOut[index] = normal.normalized;
			}
		}

		/// <summary>
		/// Parallel weighted triangle job for VertexDataPositionNormal; each iteration owns angle
		/// slots index * 3 to index * 3 + 2.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsTrianglesAngleWeightedJobsVertexDataPositionNormal : IJobParallelFor
		{
			public NativeArray<Vector3> triNormalsOut;
			[NativeDisableParallelForRestriction] public NativeArray<float> triAnglesOut;

			[ReadOnly] public NativeArray<Structs.VertexDataPositionNormal> vertexData;
			[ReadOnly] public NativeArray<int> triangles;

			public void Execute(int index)
			{
				int i = index * Structs.indicesPerTri;
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;

				var vertexData1 = vertexData[triangles[a1]];
				var vertexData2 = vertexData[triangles[a2]];
				var vertexData3 = vertexData[triangles[a3]];
				Vector3 v1 = vertexData1.position;
				Vector3 v2 = vertexData2.position;
				Vector3 v3 = vertexData3.position;

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;

				triNormalsOut[index] = normal.normalized;

				triAnglesOut[a1] = Vector3.Angle(v2 - v1, v3 - v1);
				triAnglesOut[a2] = Vector3.Angle(v3 - v2, v1 - v2);
				triAnglesOut[a3] = Vector3.Angle(v1 - v3, v2 - v3);
			}
		}

		/// <summary>
		/// Parallel quad-normal job for the tangent layout; only positions are read.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsQuadsJobsVertexDataPositionNormalTangent : IJobParallelFor
		{
			public NativeArray<Vector3> quadNormalsOut;
			[ReadOnly] public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;
			[ReadOnly] public NativeArray<int> quads;

			public void Execute(int index)
			{
				int i = index * Structs.indicesPerQuad;
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;

				var vertexData1 = vertexData[quads[a1]];
				var vertexData2 = vertexData[quads[a2]];
				var vertexData3 = vertexData[quads[a3]];
				Vector3 v1 = vertexData1.position;
				Vector3 v2 = vertexData2.position;
				Vector3 v3 = vertexData3.position;

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;

				quadNormalsOut[index] = normal.normalized;
			}
		}

		/// <summary>
		/// Parallel weighted quad job for the tangent layout, using the same angle slot layout as
		/// the Vector3 version.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsQuadsAngleWeightedJobsVertexDataPositionNormalTangent : IJobParallelFor
		{
			public NativeArray<Vector3> quadNormalsOut;

			[NativeDisableParallelForRestriction] public NativeArray<float> quadAnglesOut;

			[ReadOnly] public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;
			[ReadOnly] public NativeArray<int> quads;

			public void Execute(int index)
			{
				int i = index * Structs.indicesPerQuad;
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;
				int a4 = i + 3;

				var vertexData1 = vertexData[quads[a1]];
				var vertexData2 = vertexData[quads[a2]];
				var vertexData3 = vertexData[quads[a3]];
				var vertexData4 = vertexData[quads[a4]];
				Vector3 v1 = vertexData1.position;
				Vector3 v2 = vertexData2.position;
				Vector3 v3 = vertexData3.position;
				Vector3 v4 = vertexData4.position;

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;

				quadNormalsOut[index] = normal.normalized;

				quadAnglesOut[a1] = Vector3.Angle(v2 - v1, v4 - v1);
				quadAnglesOut[a2] = Vector3.Angle(v3 - v2, v1 - v2);
				quadAnglesOut[a3] = Vector3.Angle(v4 - v3, v2 - v3);
				quadAnglesOut[a4] = Vector3.Angle(v1 - v4, v3 - v4);
			}
		}

		/// <summary>
		/// Parallel triangle-normal job for the tangent layout.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsTrianglesJobsVertexDataPositionNormalTangent : IJobParallelFor
		{
			public NativeArray<Vector3> triNormalsOut;

			[ReadOnly] public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;
			[ReadOnly] public NativeArray<int> triangles;

			public void Execute(int index)
			{
				int i = index * Structs.indicesPerTri;
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;

				var vertexData1 = vertexData[triangles[a1]];
				var vertexData2 = vertexData[triangles[a2]];
				var vertexData3 = vertexData[triangles[a3]];
				Vector3 v1 = vertexData1.position;
				Vector3 v2 = vertexData2.position;
				Vector3 v3 = vertexData3.position;

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;

				triNormalsOut[index] = normal.normalized;
			}
		}

		/// <summary>
		/// Parallel weighted triangle job for the tangent layout.
		/// </summary>
		[BurstCompile]
		private struct CalculateSurfaceNormalsTrianglesAngleWeightedJobsVertexDataPositionNormalTangent : IJobParallelFor
		{
			public NativeArray<Vector3> triNormalsOut;
			[NativeDisableParallelForRestriction] public NativeArray<float> triAnglesOut;

			[ReadOnly] public NativeArray<Structs.VertexDataPositionNormalTangent> vertexData;
			[ReadOnly] public NativeArray<int> triangles;

			public void Execute(int index)
			{
				int i = index * Structs.indicesPerTri;
				int a1 = i + 0;
				int a2 = i + 1;
				int a3 = i + 2;

				var vertexData1 = vertexData[triangles[a1]];
				var vertexData2 = vertexData[triangles[a2]];
				var vertexData3 = vertexData[triangles[a3]];
				Vector3 v1 = vertexData1.position;
				Vector3 v2 = vertexData2.position;
				Vector3 v3 = vertexData3.position;

				Vector3 normal = Vector3.Cross(v2 - v1, v3 - v2) * 100000f;

				triNormalsOut[index] = normal.normalized;

				triAnglesOut[a1] = Vector3.Angle(v2 - v1, v3 - v1);
				triAnglesOut[a2] = Vector3.Angle(v3 - v2, v1 - v2);
				triAnglesOut[a3] = Vector3.Angle(v1 - v3, v2 - v3);
			}
		}

		/// <summary>
		/// Single-threaded vertex pass for unweighted JobConvenience: it loops over all vertices
		/// and sums adjacent quad and triangle normals through AccumulateSurfaceNormal.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsJob : IJob
		{
			public NativeArray<Vector3> vertexNormalsOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute()
			{
				// The vertex count is the output length; the per-vertex tables must be at least
				// that long.
				for (int i = 0; i < vertexNormalsOut.Length; i++)
				{
					// Starts from zero for quads, then passes the quad sum into the triangle call
					// so both face types add into one vector.
					Vector3 normal = RecalculateNormals.AccumulateSurfaceNormal(Vector3.zero, quadNormals, vertQuads,
						vertQuadsStartIndices, vertQuadCounts, i);
					normal = RecalculateNormals.AccumulateSurfaceNormal(normal, triNormals, vertTriangles,
						vertTrianglesStartIndices, vertTriangleCounts, i);
					// A vertex with no adjacent faces gets a zero normal, since normalizing a zero
					// vector returns zero.
					vertexNormalsOut[i] = normal.normalized;
				}
			}
		}

		/// <summary>
		/// Single-threaded weighted vertex pass: each face normal is scaled by this vertex's corner
		/// angle before summing.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsAngleWeightedJob : IJob
		{
			public NativeArray<Vector3> vertexNormalsOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<float> quadAngles;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsOffsets;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<float> triAngles;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesOffsets;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute()
			{
				for (int i = 0; i < vertexNormalsOut.Length; i++)
				{
					// Stride Structs.indicesPerQuad turns quad index and corner offset into an
					// angle index, e.g. quad 5, corner 2 gives 22 if the stride is four.
					Vector3 normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(Vector3.zero, quadNormals,
						quadAngles, vertQuads, vertQuadsOffsets,
						vertQuadsStartIndices, vertQuadCounts, i,
						Structs.indicesPerQuad);
					// Triangle call with the triangle stride, continuing from the weighted quad
					// sum.
					normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(normal, triNormals, triAngles,
						vertTriangles,
						vertTrianglesOffsets, vertTrianglesStartIndices, vertTriangleCounts, i, Structs.indicesPerTri);
					vertexNormalsOut[i] = normal.normalized;
				}
			}
		}

		/// <summary>
		/// Single-threaded unweighted vertex pass that writes into the normal field of
		/// VertexDataPositionNormal elements.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsJobVertexDataPositionNormal : IJob
		{
			public NativeArray<Structs.VertexDataPositionNormal> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute()
			{
				for (int i = 0; i < vertexDataOut.Length; i++)
				{
					Vector3 normal = RecalculateNormals.AccumulateSurfaceNormal(Vector3.zero, quadNormals, vertQuads,
						vertQuadsStartIndices, vertQuadCounts, i);
					normal = RecalculateNormals.AccumulateSurfaceNormal(normal, triNormals, vertTriangles,
						vertTrianglesStartIndices, vertTriangleCounts, i);
					// The indexer returns a copy of the struct, so it is edited and stored back.
					// Setting the field on the returned value alone would leave the array
					// unchanged.
					var vertexData = vertexDataOut[i];
					vertexData.normal = normal.normalized;
					vertexDataOut[i] = vertexData;
				}
			}
		}

		/// <summary>
		/// Weighted single-threaded vertex pass for VertexDataPositionNormal, using the same
		/// read-modify-write of each element.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsAngleWeightedJobVertexDataPositionNormal : IJob
		{
			public NativeArray<Structs.VertexDataPositionNormal> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<float> quadAngles;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsOffsets;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<float> triAngles;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesOffsets;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute()
			{
				for (int i = 0; i < vertexDataOut.Length; i++)
				{
					Vector3 normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(Vector3.zero, quadNormals,
						quadAngles, vertQuads, vertQuadsOffsets,
						vertQuadsStartIndices, vertQuadCounts, i,
						Structs.indicesPerQuad);
					normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(normal, triNormals, triAngles,
						vertTriangles,
						vertTrianglesOffsets, vertTrianglesStartIndices, vertTriangleCounts, i, Structs.indicesPerTri);
					// Only normal is replaced; position stays as read.
					var vertexData = vertexDataOut[i];
					vertexData.normal = normal.normalized;
					vertexDataOut[i] = vertexData;
				}
			}
		}

		/// <summary>
		/// Unweighted single-threaded vertex pass for the tangent layout; tangents pass through
		/// unchanged in the copied element.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsJobVertexDataPositionNormalTangent : IJob
		{
			public NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute()
			{
				for (int i = 0; i < vertexDataOut.Length; i++)
				{
					Vector3 normal = RecalculateNormals.AccumulateSurfaceNormal(Vector3.zero, quadNormals, vertQuads,
						vertQuadsStartIndices, vertQuadCounts, i);
					normal = RecalculateNormals.AccumulateSurfaceNormal(normal, triNormals, vertTriangles,
						vertTrianglesStartIndices, vertTriangleCounts, i);
					var vertexData = vertexDataOut[i];
					vertexData.normal = normal.normalized;
					vertexDataOut[i] = vertexData;
				}
			}
		}

		/// <summary>
		/// Weighted single-threaded vertex pass for the tangent layout.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsAngleWeightedJobVertexDataPositionNormalTangent : IJob
		{
			public NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<float> quadAngles;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsOffsets;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<float> triAngles;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesOffsets;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute()
			{
				for (int i = 0; i < vertexDataOut.Length; i++)
				{
					Vector3 normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(Vector3.zero, quadNormals,
						quadAngles, vertQuads, vertQuadsOffsets,
						vertQuadsStartIndices, vertQuadCounts, i,
						Structs.indicesPerQuad);
					normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(normal, triNormals, triAngles,
						vertTriangles,
						vertTrianglesOffsets, vertTrianglesStartIndices, vertTriangleCounts, i, Structs.indicesPerTri);
					var vertexData = vertexDataOut[i];
					vertexData.normal = normal.normalized;
					vertexDataOut[i] = vertexData;
				}
			}
		}

		/// <summary>
		/// Parallel unweighted vertex job over both face types; Execute(i) handles vertex i.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsQuadsAndTrisJobs : IJobParallelFor
		{
			public NativeArray<Vector3> vertexNormalsOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;


			/// <summary>
			/// Writes only vertexNormalsOut[i], so no write restriction needs disabling; all other
			/// arrays are read only.
			/// </summary>
			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormal(Vector3.zero, quadNormals, vertQuads,
					vertQuadsStartIndices,
					vertQuadCounts, i);
				normal = RecalculateNormals.AccumulateSurfaceNormal(normal, triNormals, vertTriangles,
					vertTrianglesStartIndices,
					vertTriangleCounts, i);
				vertexNormalsOut[i] = normal.normalized;
			}
		}

		/// <summary>
		/// Quads-only parallel vertex job, scheduled when the mesh has no triangles, so no triangle
		/// tables are bound.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsQuadsJobs : IJobParallelFor
		{
			public NativeArray<Vector3> vertexNormalsOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormal(Vector3.zero, quadNormals, vertQuads,
					vertQuadsStartIndices,
					vertQuadCounts, i);
				vertexNormalsOut[i] = normal.normalized;
			}
		}

		/// <summary>
		/// Triangles-only parallel vertex job, scheduled when the mesh has no quads.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsTrisJobs : IJobParallelFor
		{
			public NativeArray<Vector3> vertexNormalsOut;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormal(Vector3.zero, triNormals, vertTriangles,
					vertTrianglesStartIndices,
					vertTriangleCounts, i);
				vertexNormalsOut[i] = normal.normalized;
			}
		}

		/// <summary>
		/// Parallel angle-weighted vertex job over both face types.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsQuadsAndTrisWeightedJobs : IJobParallelFor
		{
			public NativeArray<Vector3> vertexNormalsOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<float> quadAngles;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsOffsets;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<float> triAngles;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesOffsets;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;


			public void Execute(int i)
			{
				// Quad angles are looked up with the quad stride and triangle angles with the
				// triangle stride; mixing them would read the wrong corners.
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(Vector3.zero, quadNormals,
					quadAngles,
					vertQuads, vertQuadsOffsets, vertQuadsStartIndices, vertQuadCounts, i,
					Structs.indicesPerQuad);
				normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(normal, triNormals, triAngles,
					vertTriangles, vertTrianglesOffsets, vertTrianglesStartIndices, vertTriangleCounts, i,
					Structs.indicesPerTri);
				vertexNormalsOut[i] = normal.normalized;
			}
		}

		/// <summary>
		/// Parallel angle-weighted job for meshes with only quads.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsQuadsWeightedJobs : IJobParallelFor
		{
			public NativeArray<Vector3> vertexNormalsOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<float> quadAngles;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsOffsets;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(Vector3.zero, quadNormals,
					quadAngles,
					vertQuads, vertQuadsOffsets, vertQuadsStartIndices, vertQuadCounts, i,
					Structs.indicesPerQuad);
				vertexNormalsOut[i] = normal.normalized;
			}
		}

		/// <summary>
		/// Parallel angle-weighted job for meshes with only triangles.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsTrisWeightedJobs : IJobParallelFor
		{
			public NativeArray<Vector3> vertexNormalsOut;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<float> triAngles;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesOffsets;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(Vector3.zero, triNormals,
					triAngles,
					vertTriangles, vertTrianglesOffsets, vertTrianglesStartIndices, vertTriangleCounts, i,
					Structs.indicesPerTri);
				vertexNormalsOut[i] = normal.normalized;
			}
		}

		/// <summary>
		/// Parallel unweighted vertex job over both face types, writing into
		/// VertexDataPositionNormal elements.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsQuadsAndTrisJobsVertexDataPositionNormal : IJobParallelFor
		{
			public NativeArray<Structs.VertexDataPositionNormal> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormal(Vector3.zero, quadNormals, vertQuads,
					vertQuadsStartIndices, vertQuadCounts, i);
				normal = RecalculateNormals.AccumulateSurfaceNormal(normal, triNormals, vertTriangles,
					vertTrianglesStartIndices, vertTriangleCounts, i);
				// Copy, set normal, store back, so the element keeps its position.
				var vertexData = vertexDataOut[i];
				vertexData.normal = normal.normalized;
				vertexDataOut[i] = vertexData;
			}
		}

		/// <summary>
		/// Quads-only parallel vertex job for VertexDataPositionNormal.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsQuadsJobsVertexDataPositionNormal : IJobParallelFor
		{
			public NativeArray<Structs.VertexDataPositionNormal> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormal(Vector3.zero, quadNormals, vertQuads,
					vertQuadsStartIndices,
					vertQuadCounts, i);
				var vertexData = vertexDataOut[i];
				vertexData.normal = normal.normalized;
				vertexDataOut[i] = vertexData;
			}
		}

		/// <summary>
		/// Triangles-only parallel vertex job for VertexDataPositionNormal.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsTrisJobsVertexDataPositionNormal : IJobParallelFor
		{
			public NativeArray<Structs.VertexDataPositionNormal> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormal(Vector3.zero, triNormals, vertTriangles,
					vertTrianglesStartIndices,
					vertTriangleCounts, i);
				var vertexData = vertexDataOut[i];
				vertexData.normal = normal.normalized;
				vertexDataOut[i] = vertexData;
			}
		}

		/// <summary>
		/// Parallel angle-weighted vertex job over both face types for VertexDataPositionNormal.
		/// </summary>
		[BurstCompile]
		private struct
			CalculateVertexNormalsQuadsAndTrisAngleWeightedJobsVertexDataPositionNormal : IJobParallelFor
		{
			public NativeArray<Structs.VertexDataPositionNormal> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<float> quadAngles;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsOffsets;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<float> triAngles;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesOffsets;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(Vector3.zero, quadNormals,
					quadAngles,
					vertQuads, vertQuadsOffsets, vertQuadsStartIndices, vertQuadCounts, i,
					Structs.indicesPerQuad);
				normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(normal, triNormals, triAngles,
					vertTriangles, vertTrianglesOffsets, vertTrianglesStartIndices, vertTriangleCounts, i,
					Structs.indicesPerTri);
				var vertexData = vertexDataOut[i];
				vertexData.normal = normal.normalized;
				vertexDataOut[i] = vertexData;
			}
		}

		/// <summary>
		/// Quads-only angle-weighted parallel vertex job for VertexDataPositionNormal.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsQuadsAngleWeightedJobsVertexDataPositionNormal : IJobParallelFor
		{
			public NativeArray<Structs.VertexDataPositionNormal> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<float> quadAngles;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsOffsets;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(Vector3.zero, quadNormals,
					quadAngles,
					vertQuads, vertQuadsOffsets, vertQuadsStartIndices, vertQuadCounts, i,
					Structs.indicesPerQuad);
				var vertexData = vertexDataOut[i];
				vertexData.normal = normal.normalized;
				vertexDataOut[i] = vertexData;
			}
		}

		/// <summary>
		/// Triangles-only angle-weighted parallel vertex job for VertexDataPositionNormal.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsTrisAngleWeightedJobsVertexDataPositionNormal : IJobParallelFor
		{
			public NativeArray<Structs.VertexDataPositionNormal> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<float> triAngles;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesOffsets;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(Vector3.zero, triNormals,
					triAngles,
					vertTriangles, vertTrianglesOffsets, vertTrianglesStartIndices, vertTriangleCounts, i,
					Structs.indicesPerTri);
				var vertexData = vertexDataOut[i];
				vertexData.normal = normal.normalized;
				vertexDataOut[i] = vertexData;
			}
		}

		/// <summary>
		/// Parallel unweighted vertex job over both face types for the tangent layout.
		/// </summary>
		[BurstCompile]
		private struct
			CalculateVertexNormalsQuadsAndTrisJobsVertexDataPositionNormalTangent : IJobParallelFor
		{
			public NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormal(Vector3.zero, quadNormals, vertQuads,
					vertQuadsStartIndices,
					vertQuadCounts, i);
				normal = RecalculateNormals.AccumulateSurfaceNormal(normal, triNormals, vertTriangles,
					vertTrianglesStartIndices,
					vertTriangleCounts, i);
				var vertexData = vertexDataOut[i];
				vertexData.normal = normal.normalized;
				vertexDataOut[i] = vertexData;
			}
		}

		/// <summary>
		/// Quads-only parallel vertex job for the tangent layout.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsQuadsJobsVertexDataPositionNormalTangent : IJobParallelFor
		{
			public NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormal(Vector3.zero, quadNormals, vertQuads,
					vertQuadsStartIndices,
					vertQuadCounts, i);
				var vertexData = vertexDataOut[i];
				vertexData.normal = normal.normalized;
				vertexDataOut[i] = vertexData;
			}
		}

		/// <summary>
		/// Triangles-only parallel vertex job for the tangent layout.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsTrisJobsVertexDataPositionNormalTangent : IJobParallelFor
		{
			public NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormal(Vector3.zero, triNormals, vertTriangles,
					vertTrianglesStartIndices,
					vertTriangleCounts, i);
				var vertexData = vertexDataOut[i];
				vertexData.normal = normal.normalized;
				vertexDataOut[i] = vertexData;
			}
		}

		/// <summary>
		/// Parallel angle-weighted vertex job over both face types for the tangent layout.
		/// </summary>
		[BurstCompile]
		private struct
			CalculateVertexNormalsQuadsAndTrisAngleWeightedJobsVertexDataPositionNormalTangent : IJobParallelFor
		{
			public NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<float> quadAngles;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsOffsets;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<float> triAngles;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesOffsets;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(Vector3.zero, quadNormals,
					quadAngles,
					vertQuads, vertQuadsOffsets, vertQuadsStartIndices, vertQuadCounts, i,
					Structs.indicesPerQuad);
				normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(normal, triNormals, triAngles,
					vertTriangles, vertTrianglesOffsets, vertTrianglesStartIndices, vertTriangleCounts, i,
					Structs.indicesPerTri);
				var vertexData = vertexDataOut[i];
				vertexData.normal = normal.normalized;
				vertexDataOut[i] = vertexData;
			}
		}

		/// <summary>
		/// Quads-only angle-weighted parallel vertex job for the tangent layout.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsQuadsAngleWeightedJobsVertexDataPositionNormalTangent : IJobParallelFor
		{
			public NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> quadNormals;
			[ReadOnly] public NativeArray<float> quadAngles;
			[ReadOnly] public NativeArray<int> vertQuads;
			[ReadOnly] public NativeArray<int> vertQuadsOffsets;
			[ReadOnly] public NativeArray<int> vertQuadsStartIndices;
			[ReadOnly] public NativeArray<int> vertQuadCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(Vector3.zero, quadNormals,
					quadAngles,
					vertQuads, vertQuadsOffsets, vertQuadsStartIndices, vertQuadCounts, i,
					Structs.indicesPerQuad);
				var vertexData = vertexDataOut[i];
				vertexData.normal = normal.normalized;
				vertexDataOut[i] = vertexData;
			}
		}

		/// <summary>
		/// Triangles-only angle-weighted parallel vertex job for the tangent layout.
		/// </summary>
		[BurstCompile]
		private struct CalculateVertexNormalsTrisAngleWeightedJobsVertexDataPositionNormalTangent : IJobParallelFor
		{
			public NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataOut;

			[ReadOnly] public NativeArray<Vector3> triNormals;
			[ReadOnly] public NativeArray<float> triAngles;
			[ReadOnly] public NativeArray<int> vertTriangles;
			[ReadOnly] public NativeArray<int> vertTrianglesOffsets;
			[ReadOnly] public NativeArray<int> vertTrianglesStartIndices;
			[ReadOnly] public NativeArray<int> vertTriangleCounts;

			public void Execute(int i)
			{
				Vector3 normal = RecalculateNormals.AccumulateSurfaceNormalAngleWeighted(Vector3.zero, triNormals,
					triAngles,
					vertTriangles, vertTrianglesOffsets, vertTrianglesStartIndices, vertTriangleCounts, i,
					Structs.indicesPerTri);
				var vertexData = vertexDataOut[i];
				vertexData.normal = normal.normalized;
				vertexDataOut[i] = vertexData;
			}
		}

		/// <summary>
		/// Sequential map job for JobConvenience; it is the job form of MapVertices.
		/// </summary>
		[BurstCompile]
		private struct MapVerticesJob : IJob
		{
			public NativeArray<Vector3> vertexNormalsOut;
			[ReadOnly] public NativeArray<Structs.VertexMap> vertexMappingIn;

			public void Execute()
			{
				// Array order is kept, so a chain such as entry A writing vertex 7 and a later
				// entry B reading vertex 7 copies A's result.
				for (int i = 0; i < vertexMappingIn.Length; i++)
				{
					Structs.VertexMap v = vertexMappingIn[i];
					// Both indices must be inside vertexNormalsOut.
					vertexNormalsOut[v.toVert] = vertexNormalsOut[v.fromVert];
				}
			}
		}

		/// <summary>
		/// Sequential map job for VertexDataPositionNormal; it copies only the normal between
		/// elements.
		/// </summary>
		[BurstCompile]
		private struct MapVerticesJobVertexDataPositionNormal : IJob
		{
			public NativeArray<Structs.VertexDataPositionNormal> vertexDataOut;
			[ReadOnly] public NativeArray<Structs.VertexMap> vertexMappingIn;

			public void Execute()
			{
				for (int i = 0; i < vertexMappingIn.Length; i++)
				{
					Structs.VertexMap vertexMap = vertexMappingIn[i];
					// The destination element is read first so its position survives when only the
					// normal is replaced.
					var vertexData = vertexDataOut[vertexMap.toVert];
					var mappedData = vertexDataOut[vertexMap.fromVert];
					// Only the normal moves; fromVert's position is not copied.
					vertexData.normal = mappedData.normal;
					vertexDataOut[vertexMap.toVert] = vertexData;
				}
			}
		}

		/// <summary>
		/// Sequential map job for the tangent layout; the destination keeps its position and
		/// tangent.
		/// </summary>
		[BurstCompile]
		private struct MapVerticesJobVertexDataPositionNormalTangent : IJob
		{
			public NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataOut;
			[ReadOnly] public NativeArray<Structs.VertexMap> vertexMappingIn;

			public void Execute()
			{
				for (int i = 0; i < vertexMappingIn.Length; i++)
				{
					Structs.VertexMap vertexMap = vertexMappingIn[i];
					var vertexData = vertexDataOut[vertexMap.toVert];
					var mappedData = vertexDataOut[vertexMap.fromVert];
					vertexData.normal = mappedData.normal;
					vertexDataOut[vertexMap.toVert] = vertexData;
				}
			}
		}

		/// <summary>
		/// Parallel map job for JobOptimized: Execute(i) handles map entry i, not vertex i.
		/// </summary>
		[BurstCompile]
		private struct MapVerticesJobs : IJobParallelFor
		{
			/// <summary>
			/// Writes land at toVert rather than at i, so the parallel-for write check is disabled.
			/// Correctness then depends on entries not sharing a toVert and no toVert being another
			/// entry's fromVert.
			/// </summary>
			[NativeDisableParallelForRestriction] public NativeArray<Vector3> vertexNormalsOut;

			[ReadOnly] public NativeArray<Structs.VertexMap> vertexMappingIn;

			public void Execute(int i)
			{
				Structs.VertexMap v = vertexMappingIn[i];
				// The normal is read and written within one iteration; no other state is kept
				// between iterations.
				vertexNormalsOut[v.toVert] = vertexNormalsOut[v.fromVert];
			}
		}

		/// <summary>
		/// Parallel map job for VertexDataPositionNormal, copying only the normal field.
		/// </summary>
		[BurstCompile]
		private struct MapVerticesJobsVertexDataPositionNormal : IJobParallelFor
		{
			/// <summary>
			/// Writes go to arbitrary toVert elements, so the write restriction is lifted; the same
			/// entry rules apply as in MapVerticesJobs.
			/// </summary>
			[NativeDisableParallelForRestriction] public NativeArray<Structs.VertexDataPositionNormal> vertexDataOut;
			[ReadOnly] public NativeArray<Structs.VertexMap> vertexMappingIn;

			public void Execute(int i)
			{
				Structs.VertexMap vertexMap = vertexMappingIn[i];
				var vertexData = vertexDataOut[vertexMap.toVert];
				var mappedData = vertexDataOut[vertexMap.fromVert];
				vertexData.normal = mappedData.normal;
				vertexDataOut[vertexMap.toVert] = vertexData;
			}
		}

		/// <summary>
		/// Parallel map job for the tangent layout; the destination's position and tangent are
		/// kept.
		/// </summary>
		[BurstCompile]
		private struct MapVerticesJobsVertexDataPositionNormalTangent : IJobParallelFor
		{
			/// <summary>
			/// The restriction is lifted for the same reason as in the other parallel map jobs:
			/// writes land at toVert, not at the iteration index.
			/// </summary>
			[NativeDisableParallelForRestriction] public NativeArray<Structs.VertexDataPositionNormalTangent> vertexDataOut;
			[ReadOnly] public NativeArray<Structs.VertexMap> vertexMappingIn;

			public void Execute(int i)
			{
				Structs.VertexMap vertexMap = vertexMappingIn[i];
				var vertexData = vertexDataOut[vertexMap.toVert];
				var mappedData = vertexDataOut[vertexMap.fromVert];
				vertexData.normal = mappedData.normal;
				vertexDataOut[vertexMap.toVert] = vertexData;
			}
		}
	}
}
