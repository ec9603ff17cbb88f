// Stand-in for UnityEngine.Screen, Resolution, FullScreenMode, Cursor, QualitySettings and SystemInfo:
// stored values (a 1920x1080 60 Hz display by default); nothing is shown.
using System;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Screen
    {
        static int s_Width = 1920, s_Height = 1080;

        public static int width { get => s_Width; set => s_Width = value; }
        public static int height { get => s_Height; set => s_Height = value; }
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, 0);

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, preferredRefreshRate);

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) => SetResolution(width, height, fullscreenMode, 0);

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            s_Width = width;
            s_Height = height;
            fullScreenMode = fullscreenMode;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class QualitySettings
    {
        static int s_Level;
        public static int vSyncCount { get; set; } = 1;
        public static int maxQueuedFrames { get; set; } = 2;
        public static int antiAliasing { get; set; }
        public static string[] names { get; set; } = { "Low", "Medium", "High" };
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) => s_Level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_Level = index;
    }

    public static partial class SystemInfo
    {
        public static string deviceName { get; set; } = Environment.MachineName;
        public static string deviceModel { get; set; } = "PC";
        public static string deviceUniqueIdentifier { get; set; } = "0";
        public static string graphicsDeviceName { get; set; } = "Stand-in GPU";
        public static bool graphicsUVStartsAtTop { get; set; } = true;
        public static int systemMemorySize { get; set; } = 16384;
        public static int graphicsMemorySize { get; set; } = 4096;
        public static int processorCount => Environment.ProcessorCount;
        public static string operatingSystem => Environment.OSVersion.ToString();
    }
}
