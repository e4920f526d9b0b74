// Stand-in for the engine's screen and quality settings, not the engine: a fixed display held as data.
namespace UnityEngine
{
    public enum FullScreenMode { FullScreenWindow = 1, Windowed = 3 }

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

    /// <summary>A windowed 1920x1080 60 Hz display; SetResolution changes the window's size and mode.</summary>
    public static partial class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; }
        static readonly RefreshRate hz60 = new RefreshRate { numerator = 60, denominator = 1 };

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRateRatio = hz60 },
            new Resolution { width = 1920, height = 1080, refreshRateRatio = hz60 },
        };
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRateRatio = hz60 };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }
    }

    public static partial class QualitySettings
    {
        public static int vSyncCount;
    }

    /// <summary>Puts the display, quality, XR view and XR loader state back to their start values on EngineLoop.Reset.</summary>
    static partial class DisplayStateReset
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            EngineLoop.Resetting += Reset;
            Reset();
        }

        static void Reset()
        {
            Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
            QualitySettings.vSyncCount = 1;
            Rendering.TextureXR.maxViews = 1;
            XR.Management.XRGeneralSettings.s_Instance = null;
        }
    }
}
