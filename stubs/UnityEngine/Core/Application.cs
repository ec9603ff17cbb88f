// Stand-in for UnityEngine.Application and UnityEngine.Device.Application: a playing Windows player;
// Quit asks the EngineLoop to stop; persistentDataPath from env PERSISTENT_DATA_PATH, else under the home folder.
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage { English = 10, Unknown = 42 }

    public static class Application
    {
        static string s_PersistentDataPath;

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isBatchMode => false;
        public static bool isFocused => true;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        public static string companyName { get; set; } = "DefaultCompany";
        public static string productName { get; set; } = "Game";
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "2021.3.0f1";
        public static string identifier => "com." + companyName + "." + productName;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string temporaryCachePath => Path.GetTempPath();

        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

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

        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) return;
            EngineLoop.QuitRequested = true;
        }

        internal static void ResetAll() => s_PersistentDataPath = null;

        internal static void RaiseQuitting()
        {
            if (quitting != null) EngineLoop.Invoke(quitting);
        }

        public static void OpenURL(string url) { }
    }
}

namespace UnityEngine.Device
{
    public static class Application
    {
        public static bool isPlaying => UnityEngine.Application.isPlaying;
        public static bool isEditor => UnityEngine.Application.isEditor;
        public static bool isFocused => UnityEngine.Application.isFocused;
        public static bool isMobilePlatform => UnityEngine.Application.isMobilePlatform;
        public static bool isConsolePlatform => UnityEngine.Application.isConsolePlatform;
        public static RuntimePlatform platform => UnityEngine.Application.platform;
        public static int targetFrameRate { get => UnityEngine.Application.targetFrameRate; set => UnityEngine.Application.targetFrameRate = value; }
        public static bool runInBackground { get => UnityEngine.Application.runInBackground; set => UnityEngine.Application.runInBackground = value; }
        public static string companyName => UnityEngine.Application.companyName;
        public static string productName => UnityEngine.Application.productName;
        public static string version => UnityEngine.Application.version;
        public static string unityVersion => UnityEngine.Application.unityVersion;
        public static string identifier => UnityEngine.Application.identifier;
        public static SystemLanguage systemLanguage => UnityEngine.Application.systemLanguage;
        public static string dataPath => UnityEngine.Application.dataPath;
        public static string streamingAssetsPath => UnityEngine.Application.streamingAssetsPath;
        public static string temporaryCachePath => UnityEngine.Application.temporaryCachePath;
        public static string persistentDataPath => UnityEngine.Application.persistentDataPath;
        public static void Quit() => UnityEngine.Application.Quit();
        public static void Quit(int exitCode) => UnityEngine.Application.Quit(exitCode);
        public static void OpenURL(string url) => UnityEngine.Application.OpenURL(url);
    }
}
