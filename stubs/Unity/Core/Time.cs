// Stand-in for the Unity engine (not the engine): frame time that advances by a fixed step of 1/60 s.
namespace UnityEngine
{
    /// <summary>Simulated time: each frame lasts 1/60 s (scaled by timeScale); FixedUpdate steps by fixedDeltaTime.</summary>
    public static partial class Time
    {
        internal const double unscaledStep = 1.0 / 60.0;
        internal static double timeD, unscaledD, fixedD, fixedAccumulator;
        internal static int frames;
        internal static bool inFixed;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = (float)unscaledStep;
        public static float deltaTime => inFixed ? fixedDeltaTime : (float)(unscaledStep * timeScale);
        public static float unscaledDeltaTime => (float)unscaledStep;
        public static int frameCount => frames;

        internal static void BeginFrame()
        {
            frames++;
            unscaledD += unscaledStep;
            timeD += unscaledStep * timeScale;
        }

        internal static void Reset()
        {
            timeD = unscaledD = fixedD = fixedAccumulator = 0;
            frames = 0;
            inFixed = false;
            timeScale = 1f;
            fixedDeltaTime = (float)unscaledStep;
        }
    }
}
