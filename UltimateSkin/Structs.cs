using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Shared data layouts, options and constants of the skinning library. Declared in the global
/// namespace so that both <c>Structs.X</c> and <c>using static Structs;</c> reach it.
/// </summary>
public static class Structs
{
    #region Constants

    /// <summary>
    /// Index entries per face in a quad index buffer.
    /// </summary>
    public const int indicesPerQuad = 4;

    /// <summary>
    /// Index entries per face in a triangle index buffer.
    /// </summary>
    public const int indicesPerTri = 3;

    #endregion

    #region Vertex data

    /// <summary>
    /// Stream-0 vertex of a position-only mesh (12 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexDataPosition
    {
        public Vector3 position;
    }

    /// <summary>
    /// Stream-0 vertex of a position/normal mesh (24 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexDataPositionNormal
    {
        public Vector3 position;
        public Vector3 normal;
    }

    /// <summary>
    /// Stream-0 vertex of a position/normal/tangent mesh (40 bytes), the layout the GPU kernels
    /// read. The tangent's w holds the handedness of the bitangent.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexDataPositionNormalTangent
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
    }

    /// <summary>
    /// Stream-0 vertex of a position/normal/tangent/uv0 mesh (48 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexDataPositionNormalTangentUV0
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Vector2 uv0;
    }

    /// <summary>
    /// Stream-0 vertex of a position/normal/tangent/uv0/uv5 mesh (60 bytes), the layout the wrap
    /// kernel writes; uv5 carries the motion vector.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexDataPositionNormalTangentUV0UV5
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Vector2 uv0;
        public Vector3 uv5;
    }

    /// <summary>
    /// The stream-0 layout of a mesh: the longest leading run of position, normal, tangent, uv0,
    /// uv5 that it holds, or Unknown. Each layout goes by every name its callers use.
    /// </summary>
    public enum VertexBufferFormat
    {
        Unknown = 0,
        None = Unknown,
        UnsupportedForJobs = Unknown,

        Position = 1,
        VertexOnly = Position,
        PositionOnly = Position,

        PositionNormal = 2,
        VertexNormal = PositionNormal,

        PositionNormalTangent = 3,
        VertexNormalTangent = PositionNormalTangent,

        PositionNormalTangentUV0 = 4,
        VertexNormalTangentUV0 = PositionNormalTangentUV0,

        PositionNormalTangentUV0UV5 = 5,
        VertexNormalTangentUV0UV5 = PositionNormalTangentUV0UV5
    }

    /// <summary>
    /// Copies the data of vertex fromVert onto vertex toVert, as for the split duplicates of a
    /// vertex along a UV seam.
    /// </summary>
    [Serializable]
    public struct VertexMap
    {
        public int fromVert;
        public int toVert;
    }

    #endregion

    #region Process option

    /// <summary>
    /// How the work is done. Each part of the library names the same four modes its own way,
    /// so every name is an alias of one of these values: 0 nothing, 1 single-threaded managed
    /// code, 2 one job run on the calling thread, 3 parallel jobs, 4 compute shaders.
    /// </summary>
    public enum ProcessOption
    {
        Undefined = 0,
        dryRun = Undefined,

        CPU = 1,
        SingleThreadedDirect = CPU,
        direct = CPU,
        CPUOnly = CPU,
        Main = CPU,
        UsingMonobehavior = CPU,
        StandardSingleThreaded = CPU,
        WithManagedCode = CPU,

        CPUJob = 2,
        JobConvenience = CPUJob,
        scheduledJobs = CPUJob,
        GPUOnlyBoundsComputedOnCPU = CPUJob,
        DirectJobs = CPUJob,
        UsingJobs = CPUJob,
        AllowBoneHierarchyMatrixBursting = CPUJob,
        JobsWithManagedMeshSetData = CPUJob,

        CPUJobs = 3,
        JobOptimized = CPUJobs,
        scheduledParallelJobs = CPUJobs,
        GPUOnlyBoundsComputedOnGPU = CPUJobs,
        BrickJobs = CPUJobs,
        UsingParallelJobs = CPUJobs,
        AllowBoneChangeMatrixBursting = CPUJobs,
        JobsWithoutManagedMeshSetData = CPUJobs,

        GPU = 4,
        withGPU = GPU,
        GPUAndCPU = GPU,
        UsingBurstJobs = GPU,
        AllowBonesFullBursting = GPU,
        Mesh_AcquireReadOnlyMeshData = GPU
    }

    /// <summary>
    /// Maps a requested option to one that can run here: outside play mode no job or GPU
    /// resources exist, so every mode but Undefined becomes CPU; without compute shader support
    /// GPU becomes CPUJobs; a value outside the enum becomes CPU.
    /// </summary>
    public static ProcessOption ValidateProcessOption(ProcessOption option)
    {
        if (option == ProcessOption.Undefined)
        {
            return option;
        }

        if (!Application.isPlaying || option < ProcessOption.CPU || option > ProcessOption.GPU)
        {
            return ProcessOption.CPU;
        }

        if (option == ProcessOption.GPU && !SystemInfo.supportsComputeShaders)
        {
            return ProcessOption.CPUJobs;
        }

        return option;
    }

    #endregion
}
