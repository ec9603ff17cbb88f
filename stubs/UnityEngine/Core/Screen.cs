// Stand-in for UnityEngine.Screen, Resolution, FullScreenMode, Cursor, QualitySettings and SystemInfo:
// stored values (a 1920x1080 60 Hz display by default); nothing is shown, so a quality level changes nothing. The
// window's size and mode are kept in PlayerPrefs, so they are written with it when the application quits and come
// back on the next run.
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

    public static class Screen
    {
        const string WidthKey = "Screen.width", HeightKey = "Screen.height", ModeKey = "Screen.fullScreenMode";

        public static int width => PlayerPrefs.GetInt(WidthKey, 1920);
        public static int height => PlayerPrefs.GetInt(HeightKey, 1080);
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
        public static FullScreenMode fullScreenMode
        {
            get => (FullScreenMode)PlayerPrefs.GetInt(ModeKey, (int)FullScreenMode.FullScreenWindow);
            set => PlayerPrefs.SetInt(ModeKey, (int)value);
        }
        /// <summary>
        /// The setter is public here, and so is the one on resolutions below, but both properties
        /// are read-only in Unity.
        /// </summary>
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, 0);

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, preferredRefreshRate);

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) => SetResolution(width, height, fullscreenMode, 0);

        /// <summary>
        /// The preferred refresh rate is ignored, and the new size shows at once; Unity switches
        /// resolution only when the current frame is finished.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            PlayerPrefs.SetInt(WidthKey, width);
            PlayerPrefs.SetInt(HeightKey, height);
            fullScreenMode = fullscreenMode;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int maxQueuedFrames { get; set; } = 2;
        public static void SetQualityLevel(int index) { }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { }
    }

    public static partial class SystemInfo
    {
        /// <summary>
        /// All SystemInfo values are settable in this stub; Unity's are read-only.
        /// </summary>
        public static string deviceName { get; set; } = Environment.MachineName;
        public static string graphicsDeviceName { get; set; } = "Stand-in GPU";
        public static bool graphicsUVStartsAtTop { get; set; } = true;
    }
}
