// Stand-in for the engine's lights and light probes, not the engine: plain data holders; nothing is lit.
namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Rectangle, Pyramid = 5, Box, Tube }
    public enum LightShadows { None, Soft = 2 }

    public partial class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float intensity = 1f;
        public bool useColorTemperature;
        public float colorTemperature = 6570f;
        public float range = 10f;
        public float spotAngle = 30f;
        public LightShadows shadows = LightShadows.None;
    }

    public static partial class LightProbes
    {
        /// <summary>Rebuilds the probe tetrahedralization after scenes change: nothing to rebuild here.</summary>
        public static void TetrahedralizeAsync() { }
    }
}
