// Stand-in for Unity: Time, on a fixed 1/60 s frame clock.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal const double Frame = 1.0 / 60.0;
        internal static double timeD, unscaledD;
        static float scale = 1f;

        public static float time => (float)timeD;
        public static float deltaTime { get; private set; } = (float)Frame;
        public static float unscaledDeltaTime { get; private set; } = (float)Frame;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)realtimeD;
        /// <summary>
        /// Counts frames at 1/60 s rather than wall-clock time as in Unity, so it moves only when
        /// Advance runs.
        /// </summary>
        internal static double realtimeD => frameCount * Frame;

        public static float timeScale
        {
            get => scale;
            set => scale = Math.Max(0f, value);
        }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = (float)Frame;
            deltaTime = (float)(Frame * scale);
            timeD += Frame * scale;
            unscaledD += Frame;
        }

        internal static void Reset()
        {
            timeD = unscaledD = 0;
            frameCount = 0;
            scale = 1f;
            deltaTime = unscaledDeltaTime = (float)Frame;
        }
    }
}
