// Stand-in for UnityEngine.Time (working: simulated time that the player loop advances by a fixed frame
// step, with fixed steps of fixedDeltaTime).
namespace UnityEngine
{
    public static class Time
    {
        private const float DefaultFixedDeltaTime = 0.02f;

        // Accumulated in double, so fixed steps stay in step with frames over long runs.
        private static float s_frameDeltaTime;
        private static double s_frameTime;
        private static double s_fixedTime;
        private static bool s_inFixedStep;

        public static float fixedDeltaTime { get; set; } = DefaultFixedDeltaTime;

        public static float time => (float)(s_inFixedStep ? s_fixedTime : s_frameTime);

        public static float deltaTime => s_inFixedStep ? fixedDeltaTime : s_frameDeltaTime;

        public static float unscaledTime => (float)s_frameTime;

        public static float unscaledDeltaTime => s_frameDeltaTime;

        public static int frameCount { get; private set; }

        public static double realtimeSinceStartupAsDouble => s_frameTime;

        internal static void BeginFrame(float frameDeltaTime)
        {
            frameCount++;
            s_frameDeltaTime = frameDeltaTime;
            s_frameTime += frameDeltaTime;
        }

        /// <summary>
        /// Enters the next fixed step if one is due in this frame.
        /// </summary>
        internal static bool BeginFixedStep()
        {
            if (s_fixedTime + fixedDeltaTime > s_frameTime + 1e-6)
            {
                return false;
            }

            s_fixedTime += fixedDeltaTime;
            s_inFixedStep = true;
            return true;
        }

        internal static void EndFixedSteps() => s_inFixedStep = false;

        internal static void Reset()
        {
            frameCount = 0;
            s_frameDeltaTime = 0f;
            s_frameTime = 0;
            s_fixedTime = 0;
            s_inFixedStep = false;
            fixedDeltaTime = DefaultFixedDeltaTime;
        }
    }
}
