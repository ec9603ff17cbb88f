// Stand-in for UnityEngine.Time: values advanced by the EngineLoop (FrameTime per frame, scaled by timeScale);
// inside FixedUpdate deltaTime is fixedDeltaTime, as in Unity. realtimeSinceStartup is simulated too.
namespace UnityEngine
{
    public static class Time
    {
        static double s_Time, s_Unscaled, s_Fixed, s_LevelLoad, s_SavedTime;
        static float s_DeltaTime, s_UnscaledDelta, s_SavedDelta;
        static float s_TimeScale = 1f;

        public static float deltaTime => s_DeltaTime;
        public static float time => (float)s_Time;
        internal static double timeAsDouble => s_Time;
        public static float unscaledDeltaTime => s_UnscaledDelta;
        public static float unscaledTime => (float)s_Unscaled;
        public static double unscaledTimeAsDouble => s_Unscaled;
        public static float realtimeSinceStartup => (float)s_Unscaled;
        public static float timeSinceLevelLoad => (float)(s_Time - s_LevelLoad);
        public static int frameCount { get; private set; }
        public static int renderedFrameCount => frameCount;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get => s_TimeScale;
            // Negative values become 0 and there is no upper bound; Unity accepts only 0 to 100
            // and logs an error otherwise.
            set => s_TimeScale = value < 0 ? 0 : value;
        }

        internal static void BeginFrame(float frameTime)
        {
            frameCount++;
            s_UnscaledDelta = frameTime;
            s_Unscaled += frameTime;
            // deltaTime is not capped here, whereas Unity limits it to Time.maximumDeltaTime.
            s_DeltaTime = frameTime * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        internal static void BeginFixedStep()
        {
            s_SavedDelta = s_DeltaTime;
            s_SavedTime = s_Time;
            s_Fixed += fixedDeltaTime;
            s_DeltaTime = fixedDeltaTime;
            s_Time = s_Fixed;
        }

        internal static void EndFixedStep()
        {
            s_DeltaTime = s_SavedDelta;
            s_Time = s_SavedTime;
        }

        internal static void LevelLoaded() => s_LevelLoad = s_Time;

        internal static void ResetAll()
        {
            s_Time = s_Unscaled = s_Fixed = s_LevelLoad = 0;
            s_DeltaTime = s_UnscaledDelta = 0;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
