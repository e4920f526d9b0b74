// Stand-in for the engine's draw calls and resource loading (not the engine): draws record nothing,
// and Resources holds only compute shaders, as stand-ins with no GPU program (the repo ships no assets).
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial struct RenderParams
    {
        public Material material;
        public int layer;
        public bool receiveShadows;
        public ShadowCastingMode shadowCastingMode;
        public LightProbeUsage lightProbeUsage;
        public MotionVectorGenerationMode motionVectorMode;

        public RenderParams(Material mat)
        {
            material = mat;
            layer = 0;
            receiveShadows = true;
            shadowCastingMode = ShadowCastingMode.On;
            lightProbeUsage = LightProbeUsage.BlendProbes;
            motionVectorMode = MotionVectorGenerationMode.Camera;
        }
    }

    public static partial class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0,
            MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true) { }

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) { }

        public static void RenderMesh(in RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4 objectToWorld, Matrix4x4? prevObjectToWorld = null) { }

        public static void CopyBuffer(GraphicsBuffer source, GraphicsBuffer dest) { }
    }

    public static partial class Resources
    {
        /// <summary>A compute shader of any name loads as a stand-in that runs nothing (there is no GPU); nothing else loads.</summary>
        public static T Load<T>(string path) where T : Object => typeof(T) == typeof(ComputeShader) ? (T)(Object)new ComputeShader { name = path } : null;
    }
}
