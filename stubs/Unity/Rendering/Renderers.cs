// Stand-in for the engine's renderer components (not the engine): meshes, materials and switches
// held as plain data. Nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MotionVectorGenerationMode { Camera, Object }

    public partial class Renderer : Component
    {
        Material[] shared = new Material[0];
        [System.NonSerialized] Material[] instances;

        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set { shared = (Material[])value.Clone(); instances = null; }
        }

        /// <summary>This renderer's own copies of the shared materials, made on first use.</summary>
        public Material[] materials
        {
            get
            {
                if (instances == null)
                    instances = System.Array.ConvertAll(shared, m => m == null ? null : new Material(m));
                return (Material[])instances.Clone();
            }
            set { shared = (Material[])value.Clone(); instances = (Material[])value.Clone(); }
        }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class SkinnedMeshRenderer : Renderer
    {
        float[] blendShapeWeights = new float[0];

        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];

        public void SetBlendShapeWeight(int index, float value)
        {
            if (index >= blendShapeWeights.Length) System.Array.Resize(ref blendShapeWeights, index + 1);
            blendShapeWeights[index] = value;
        }
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// In this stub mesh is sharedMesh itself, null when unset; Unity instead duplicates the
        /// shared mesh (or makes a new one) on first read and uses that copy.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum LightProbeUsage { BlendProbes = 1 }
}
