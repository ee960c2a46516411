// Stand-in for the Unity engine: Time advances once per frame of EngineLoop.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static double s_LastFrame;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;

        internal static void Advance()
        {
            double now = s_Clock.Elapsed.TotalSeconds;
            float real = (float)(now - s_LastFrame);
            s_LastFrame = now;
            float unscaled = frameCount == 0 ? fixedDeltaTime : real;
            unscaledTime += unscaled;
            // The cap of 1/3 s is fixed here; Unity takes it from Time.maximumDeltaTime, whose
            // default is the same.
            deltaTime = Math.Min(unscaled, 1f / 3f) * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }
}
