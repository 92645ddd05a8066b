// Stand-in for UnityEngine's Time (engine stand-in): advanced one fixed step (1/60 s) per EngineLoop.Frame so runs repeat.
namespace UnityEngine
{
    public static class Time
    {
        internal const float Step = 1f / 60f;
        internal static double s_Time;
        internal static double s_Unscaled;
        internal static int s_Frame;

        public static float time => (float)s_Time;

        public static float deltaTime => Step * timeScale;

        public static float unscaledTime => (float)s_Unscaled;

        public static float unscaledDeltaTime => Step;

        /// <summary>
        /// Unity reports wall-clock seconds since startup here, whereas this stub gives the same
        /// frame-stepped value as unscaledTime.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_Unscaled;

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static int frameCount => s_Frame;

        internal static void Advance()
        {
            s_Time += Step * timeScale;
            s_Unscaled += Step;
        }

        internal static void Reset()
        {
            s_Time = 0;
            s_Unscaled = 0;
            s_Frame = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
