// Stand-in for UnityEngine.Time: simulated time, one frame = 1/30 s.
namespace UnityEngine
{
    public static partial class Time
    {
        public const float FrameSeconds = 1f / 30f;
        static double s_Time, s_Unscaled;
        static float s_Delta, s_UnscaledDelta;
        public static float time => (float)s_Time;
        public static float deltaTime => s_Delta;
        public static float smoothDeltaTime => s_Delta;
        public static float unscaledTime => (float)s_Unscaled;
        public static float unscaledDeltaTime => s_UnscaledDelta;
        /// <summary>
        /// Returns simulated unscaled time, advancing 1/30 s per frame, unlike Unity, where this
        /// reads wall-clock seconds since startup.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_Unscaled;
        static double s_LevelLoad;
        static double s_Fixed;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Advance()
        {
            frameCount++;
            s_UnscaledDelta = FrameSeconds;
            s_Delta = FrameSeconds * timeScale;
            s_Unscaled += FrameSeconds;
            s_Time += s_Delta;
        }
        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0 || s_Fixed + fixedDeltaTime > s_Time + 1e-6) return false;
            s_Fixed += fixedDeltaTime; return true;
        }
        internal static void MarkLevelLoad() { s_LevelLoad = s_Time; }
        internal static void Reset()
        {
            s_Time = s_Unscaled = s_LevelLoad = s_Fixed = 0; s_Delta = s_UnscaledDelta = 0; frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
        }
    }
}
