// Stand-in for the Unity engine (not the engine): Application, Debug, Random and SystemInfo.
using System;

namespace UnityEngine
{
    /// <summary>The running application: always playing and focused; Quit ends the player loop.</summary>
    public static partial class Application
    {
        internal static bool quitRequested, quitSent;

        public static bool isPlaying => true;
        public static bool isFocused => true;

        /// <summary>Ends EngineLoop.Run after the current frame.</summary>
        public static void Quit() => quitRequested = true;
    }

    /// <summary>Logging: each call prints one line to the console.</summary>
    public static partial class Debug
    {
        static void Write(string kind, object message) => Console.WriteLine(kind + (message == null ? "Null" : message.ToString()));

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }

    /// <summary>Random numbers from one seeded generator (reseeded by EngineLoop.Reset).</summary>
    public static partial class Random
    {
        static System.Random generator = new System.Random(0);

        /// <summary>A float in [min, max].</summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);

        internal static void Reset() => generator = new System.Random(0);
    }

    /// <summary>The device: no compute shaders, so the code takes its CPU paths.</summary>
    public static partial class SystemInfo
    {
        public static bool supportsComputeShaders => false;
    }
}
