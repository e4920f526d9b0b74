// Stand-in for the engine's screen and quality settings, not the engine: a fixed display held as data.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public partial struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
    }

    public partial struct Resolution
    {
        public int width;
        public int height;
        public RefreshRate refreshRateRatio;
    }

    /// <summary>A 1920x1080 60 Hz display; SetResolution changes the window's size and mode.</summary>
    public static partial class Screen
    {
        static readonly RefreshRate hz60 = new RefreshRate { numerator = 60, denominator = 1 };

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRateRatio = hz60 },
            new Resolution { width = 1920, height = 1080, refreshRateRatio = hz60 },
        };
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRateRatio = hz60 };
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public static partial class QualitySettings
    {
        public static int vSyncCount = 1;
    }
}
