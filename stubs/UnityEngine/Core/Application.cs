// Stand-in for UnityEngine.Application and UnityEngine.Device.Application: a playing Windows player;
// Quit asks the EngineLoop to stop; persistentDataPath from env PERSISTENT_DATA_PATH, else under the home folder.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string s_PersistentDataPath;

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static string companyName { get; set; } = "DefaultCompany";
        public static string productName { get; set; } = "Game";

        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath != null) return s_PersistentDataPath;
                string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName);
                Directory.CreateDirectory(p);
                return s_PersistentDataPath = p;
            }
        }

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode) => EngineLoop.QuitRequested = true;

        internal static void ResetAll() => s_PersistentDataPath = null;
    }
}

namespace UnityEngine.Device
{
    // The scripts only name the type (an alias); none of its members is used.
    public static class Application
    {
    }
}
