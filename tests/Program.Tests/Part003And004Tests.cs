/*
 * Checks that the skinning library's linear blend and dual quaternion paths agree on one
 * hand-worked vertex, whether they run over managed arrays, as one job, as parallel jobs or into a
 * packed vertex buffer. It also checks that normal and tangent recalculation and the bounds and
 * motion-vector jobs match results computed by hand. Each test copies its inputs into
 * Allocator.Temp NativeArrays through the small helpers, runs every path on the same data and
 * compares each result with Near, which allows a distance of 1e-4.
 */
using System;
using Unity.Collections;
using Unity.Jobs;
using UltimateSkin;
using UltimateSkin.SkinningLibrary;
using UnityEngine;
using Xunit;

/// <summary>
/// The skinning library (003) and its jobs (004), with expectations worked out by hand.
/// </summary>
public class Part003And004Tests
{
    /// <summary>
    /// Cosine and sine of 45 degrees, the components of a unit vector on the diagonal between two
    /// axes.
    /// </summary>
    const float Cos45 = 0.70710678f;

    /// <summary>
    /// xUnit creates a new instance for each test, so the engine loop is reset before every test.
    /// </summary>
    public Part003And004Tests() => EngineLoop.Reset();

    // One vertex at (1,0,0), normal up, tangent +z with handedness -1, weighted half and half to
    // bone 0 (identity) and bone 1 (90 degrees about z, then 2 along z).
    static readonly Vector3[] RestPositions = { new Vector3(1f, 0f, 0f) };
    static readonly Vector3[] RestNormals = { new Vector3(0f, 1f, 0f) };
    static readonly Vector4[] RestTangents = { new Vector4(0f, 0f, 1f, -1f) };
    /// <summary>
    /// Bone 1 maps (1,0,0) to (0,1,0) and then to (0,1,2), and turns the normal (0,1,0) into
    /// (-1,0,0); a rotation about z leaves the +z tangent unchanged.
    /// </summary>
    static readonly Matrix4x4[] BoneChanges = { Matrix4x4.identity, Matrix4x4.TRS(new Vector3(0f, 0f, 2f), Quaternion.Euler(0f, 0f, 90f), Vector3.one) };

    /// <summary>
    /// Each call builds a new array, so every path gets its own copy of the one vertex's two
    /// influences.
    /// </summary>
    static NativeArray<byte> BonesPerVertex() => new NativeArray<byte>(new byte[] { 2 }, Allocator.Temp);
    static NativeArray<BoneWeight1> Weights() => new NativeArray<BoneWeight1>(new[] { new BoneWeight1 { boneIndex = 0, weight = 0.5f }, new BoneWeight1 { boneIndex = 1, weight = 0.5f } }, Allocator.Temp);
    /// <summary>
    /// The job paths also take the index of each vertex's first entry in Weights, here 0; the
    /// managed-array path is called without it.
    /// </summary>
    static NativeArray<int> WeightStarts() => new NativeArray<int>(new[] { 0 }, Allocator.Temp);
    /// <summary>
    /// Copies a managed array into a Temp NativeArray of the same length.
    /// </summary>
    static NativeArray<T> NA<T>(T[] a) where T : struct => new NativeArray<T>(a, Allocator.Temp);

    /// <summary>
    /// Compares the Euclidean distance, so one large component error fails even when the others
    /// match.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected:F4}, got {actual:F4}");
    static void Near(Vector4 expected, Vector4 actual) => Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected:F4}, got {actual:F4}");

    /// <summary>Checks every path's result against one expectation.</summary>
    static void AllNear(Vector3 position, Vector3 normal, Vector4 tangent, params (Vector3 p, Vector3 n, Vector4 t)[] results)
    {
        // Every path's tuple is checked against the same expected position, normal and tangent.
        foreach ((Vector3 p, Vector3 n, Vector4 t) in results)
        {
            Near(position, p);
            Near(normal, n);
            Near(tangent, t);
        }
    }

    [Fact]
    public void LinearBlendSkinningAveragesTheBoneTransformsOnEveryPath()
    {
        Vector3[] positions = new Vector3[1], normals = new Vector3[1];
        Vector4[] tangents = new Vector4[1];
        // Only the managed-array path returns bounds, which are checked after the per-vertex
        // results.
        SkinningLibrary.CalculateSkinLBSCPU(positions, normals, tangents, out Bounds bounds, RestPositions, RestNormals, RestTangents, BonesPerVertex(), Weights(), BoneChanges, true, true, true, true);
        NativeArray<Vector3> p1 = NA(new Vector3[1]), n1 = NA(new Vector3[1]), p2 = NA(new Vector3[1]), n2 = NA(new Vector3[1]);
        NativeArray<Vector4> t1 = NA(new Vector4[1]), t2 = NA(new Vector4[1]);
        SkinningLibrary.CalculateSkinLBSCPUJobDirect(p1, n1, t1, NA(RestPositions), NA(RestNormals), NA(RestTangents), BonesPerVertex(), Weights(), WeightStarts(), NA(BoneChanges), true, true, true, true);
        SkinningLibrary.CalculateSkinLBSCPUJobsDirect(p2, n2, t2, NA(RestPositions), NA(RestNormals), NA(RestTangents), BonesPerVertex(), Weights(), WeightStarts(), NA(BoneChanges), true, true, true, true, 32);

        // ½(1,0,0) + ½(0,1,2); the normals (0,1,0) and (-1,0,0) average to the diagonal
        AllNear(new Vector3(0.5f, 0.5f, 1f), new Vector3(-Cos45, Cos45, 0f), RestTangents[0], (positions[0], normals[0], tangents[0]), (p1[0], n1[0], t1[0]), (p2[0], n2[0], t2[0]));
        // With a single skinned point, the centre of the bounds is that point.
        Near(new Vector3(0.5f, 0.5f, 1f), bounds.center);
    }

    [Fact]
    public void LinearBlendPackedJobKeepsTheRestTangentHandednessWhenOnlyNormalsAreSkinned()
    {
        NativeArray<Structs.VertexDataPositionNormalTangent> data = NA(new Structs.VertexDataPositionNormalTangent[1]);
        // Per the test name, the two flags skin normals but not tangents, so the packed tangent
        // must keep the rest value, including w = -1.
        SkinningLibrary.CalculateSkinLBSCPUJobVertexBufferPositionNormalTangent(NA(RestPositions), NA(RestNormals), NA(RestTangents), BonesPerVertex(), Weights(), WeightStarts(), NA(BoneChanges), true, false, data);

        // The normal is still blended: (0,1,0) and (-1,0,0) average to (-0.5,0.5,0), which
        // normalises to the diagonal.
        Near(new Vector3(-Cos45, Cos45, 0f), data[0].normal);
        Near(RestTangents[0], data[0].tangent);
    }

    [Fact]
    public void DualQuaternionSkinningBlendsToTheHalfwayScrewOnEveryPath()
    {
        // Each bone matrix is turned into a dual quaternion, which the DQS paths take in place of
        // matrices.
        DualQuaternion[] dqs = { new DualQuaternion(BoneChanges[0]), new DualQuaternion(BoneChanges[1]) };
        Vector3[] positions = new Vector3[1], normals = new Vector3[1];
        Vector4[] tangents = new Vector4[1];
        SkinningLibrary.CalculateSkinDQSCPU(positions, normals, tangents, out Bounds bounds, RestPositions, RestNormals, RestTangents, BonesPerVertex(), Weights(), dqs, 1f, true, true, true, true);
        NativeArray<Vector3> p1 = NA(new Vector3[1]), n1 = NA(new Vector3[1]), p2 = NA(new Vector3[1]), n2 = NA(new Vector3[1]);
        NativeArray<Vector4> t1 = NA(new Vector4[1]), t2 = NA(new Vector4[1]);
        SkinningLibrary.CalculateSkinDQSCPUJobDirect(p1, n1, t1, NA(RestPositions), NA(RestNormals), NA(RestTangents), BonesPerVertex(), Weights(), WeightStarts(), NA(dqs), 1f, true, true, true, true);
        SkinningLibrary.CalculateSkinDQSCPUJobsDirect(p2, n2, t2, NA(RestPositions), NA(RestNormals), NA(RestTangents), BonesPerVertex(), Weights(), WeightStarts(), NA(dqs), 1f, true, true, true, true, 32);
        NativeArray<Structs.VertexDataPositionNormalTangent> data = NA(new Structs.VertexDataPositionNormalTangent[1]);
        SkinningLibrary.CalculateSkinDQSCPUJobsVertexBufferPositionNormalTangent(NA(RestPositions), NA(RestNormals), NA(RestTangents), BonesPerVertex(), Weights(), WeightStarts(), NA(dqs), 1f, true, true, data, 32);

        // half of the screw: 45 degrees about z and 1 along z, so the point stays on the unit circle
        AllNear(new Vector3(Cos45, Cos45, 1f), new Vector3(-Cos45, Cos45, 0f), RestTangents[0],
            (positions[0], normals[0], tangents[0]), (p1[0], n1[0], t1[0]), (p2[0], n2[0], t2[0]), (data[0].position, data[0].normal, data[0].tangent));
        // Linear blending put the point at (0.5,0.5,1), inside the circle. The screw blend keeps
        // it at radius 1 and lifts it halfway, to z = 1.
        Near(new Vector3(Cos45, Cos45, 1f), bounds.center);
    }

    // Two unit quads folded along the z axis: quad 0 lies in y = 0 facing up, quad 1 in x = 0
    // facing -x. Vertex 6 is a seam copy of vertex 0 that belongs to no face.
    static readonly Vector3[] FoldPositions = { new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 0, 0), new Vector3(0, -1, 0), new Vector3(0, -1, 1), new Vector3(0, 0, 0) };
    /// <summary>
    /// Vertices 0 and 1 lie on the fold, so up and left average to the diagonal. Vertex 6 touches
    /// no face and gets vertex 0's normal only through the seam map.
    /// </summary>
    static readonly Vector3[] FoldNormals = { new Vector3(-Cos45, Cos45, 0), new Vector3(-Cos45, Cos45, 0), Vector3.up, Vector3.up, Vector3.left, Vector3.left, new Vector3(-Cos45, Cos45, 0) };

    /// <summary>
    /// The seven-entry arrays line up with the seven vertices; 2,2,1,1,1,1,0 matches how many quads
    /// touch each vertex. The single VertexMap from 0 to 6 carries the seam copy, and the option
    /// chooses which code path runs.
    /// </summary>
    static RecalculateNormals FoldNormalsCalculator(Structs.ProcessOption option) => new RecalculateNormals(
        new[] { 0, 1, 2, 3, 4, 5, 1, 0 }, new[] { 0, 1, 0, 1, 0, 0, 1, 1 }, new[] { 0, 3, 1, 2, 2, 3, 0, 1 }, new[] { 0, 2, 4, 5, 6, 7, 8 }, new[] { 2, 2, 1, 1, 1, 1, 0 },
        new int[0], new int[0], new int[0], new int[7], new int[7], new[] { new Structs.VertexMap { fromVert = 0, toVert = 6 } }, option);

    [Fact]
    public void RecalculateNormalsAveragesTheFacesAroundEachVertexAndCopiesSeams()
    {
        RecalculateNormals direct = FoldNormalsCalculator(Structs.ProcessOption.SingleThreadedDirect);
        Vector3[] normals = new Vector3[7];
        // The direct path writes into the managed normals array.
        direct.Calculate(FoldPositions, normals);
        RecalculateNormals jobs = FoldNormalsCalculator(Structs.ProcessOption.JobOptimized);
        NativeArray<Structs.VertexDataPositionNormal> data = NA(Array.ConvertAll(FoldPositions, p => new Structs.VertexDataPositionNormal { position = p }));
        // The job path writes the normal field of each packed vertex, and the positions already
        // set there are its only input.
        jobs.Calculate(data);

        for (int i = 0; i < FoldNormals.Length; i++)
        {
            Near(FoldNormals[i], normals[i]);
            Near(FoldNormals[i], data[i].normal);
        }
        // A calculator built for the job path throws when called with managed arrays, and after
        // Release it throws on the packed overload too.
        Assert.Throws<Exception>(() => jobs.Calculate(FoldPositions, normals));
        jobs.Release();
        Assert.Throws<Exception>(() => jobs.Calculate(data));
    }

    [Fact]
    public void RecalculateTangentsFollowsTheUDirectionWithItsHandedness()
    {
        // one quad facing up, u along +x and v along +z: n x sdir = -z opposes tdir, so w = -1
        Vector3[] positions = { new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 0, 0) };
        Vector3[] normals = { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
        Vector2[] uvs = { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
        // A local factory, so both runs use the same quad and UVs and differ only in the process
        // option.
        RecalculateTangents Calculator(Structs.ProcessOption option) => new RecalculateTangents(new[] { 0, 1, 2, 3 }, new[] { 0, 0, 0, 0 }, new[] { 0, 1, 2, 3 }, new[] { 1, 1, 1, 1 },
            new int[0], new int[0], new int[4], new int[4], uvs, option);

        Vector4[] tangents = new Vector4[4];
        // The option names are lower case here, unlike those used for RecalculateNormals, and are
        // used as they stand.
        Calculator(Structs.ProcessOption.direct).Calculate(positions, normals, tangents);
        NativeArray<Structs.VertexDataPositionNormalTangent> data = NA(new Structs.VertexDataPositionNormalTangent[4]);
        // The packed vertices get positions and normals only; their tangents start at zero, so a
        // match proves the job wrote them.
        for (int i = 0; i < 4; i++)
            data[i] = new Structs.VertexDataPositionNormalTangent { position = positions[i], normal = normals[i] };
        Calculator(Structs.ProcessOption.scheduledParallelJobs).Calculate(data);

        for (int i = 0; i < 4; i++)
        {
            Near(new Vector4(1f, 0f, 0f, -1f), tangents[i]);
            Near(new Vector4(1f, 0f, 0f, -1f), data[i].tangent);
        }
    }

    [Fact]
    public void BoundsAndMotionVectorJobsMeasureTheSkinnedPoints()
    {
        // Min (-2,0,-1) and max (4,1,1) give centre (1,0.5,0) and size (6,1,2).
        NativeArray<Vector3> points = NA(new[] { new Vector3(-2f, 0f, 1f), new Vector3(4f, 1f, -1f) });
        NativeArray<Bounds> bounds = NA(new Bounds[1]);
        new SkinningUtilitiesBoundsJob { outBounds = bounds, vertexPositions = points }.Run();
        NativeArray<Vector3> last = NA(new[] { new Vector3(-2f, 0f, 0f), Vector3.zero }), motion = NA(new Vector3[2]);
        // Two items with an inner batch of one; Complete is needed before the results are read.
        new SkinningUtilitiesMotionVectorsParallelJob { lastPositions = last, motionVectors = motion, vertexPositions = points }.Schedule(2, 1).Complete();

        Near(new Vector3(1f, 0.5f, 0f), bounds[0].center);
        Near(new Vector3(6f, 1f, 2f), bounds[0].size);
        // Motion is current minus last: (-2,0,1) - (-2,0,0) = (0,0,1); the second point had a last
        // position of zero, so its motion equals the point.
        Near(new Vector3(0f, 0f, 1f), motion[0]);
        Near(points[1], motion[1]);
        // The job also overwrites lastPositions with the current points, ready for the next frame.
        Near(points[0], last[0]);
    }
}
