// Stand-in for UnityEngine.Time (UnityEngine.CoreModule): real time between frames, scaled by timeScale.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Started when the class's statics are initialised, and ResetAll does not restart it, so
        /// realtimeSinceStartup counts from then rather than from application start as in Unity.
        /// </summary>
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        private static double s_lastFrame = -1;
        private static float s_deltaTime;
        private static float s_fixedAccumulator;
        internal static bool s_inFixed;

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float fixedTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float deltaTime => s_inFixed ? fixedDeltaTime : s_deltaTime;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;

        // When > 0 every frame advances by exactly this (unscaled) step instead of the real time (as in Unity).
        public static float captureDeltaTime { get; set; }

        internal static void BeginFrame()
        {
            double now = s_clock.Elapsed.TotalSeconds;
            float raw = s_lastFrame < 0 ? 1f / 60f : (float)(now - s_lastFrame);
            s_lastFrame = now;
            if (captureDeltaTime > 0f)
            {
                raw = captureDeltaTime;
            }
            if (raw > maximumDeltaTime)
            {
                raw = maximumDeltaTime;
            }
            unscaledDeltaTime = raw;
            s_deltaTime = raw * timeScale;
            time += s_deltaTime;
            unscaledTime += raw;
            frameCount++;
            s_fixedAccumulator += s_deltaTime;
        }

        internal static bool ConsumeFixedStep()
        {
            if (fixedDeltaTime <= 0f || s_fixedAccumulator < fixedDeltaTime)
            {
                return false;
            }
            s_fixedAccumulator -= fixedDeltaTime;
            fixedTime += fixedDeltaTime;
            return true;
        }

        internal static void ResetAll()
        {
            s_lastFrame = -1;
            s_deltaTime = 0f;
            s_fixedAccumulator = 0f;
            s_inFixed = false;
            time = 0f;
            unscaledTime = 0f;
            fixedTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            captureDeltaTime = 0f;
        }
    }
}
