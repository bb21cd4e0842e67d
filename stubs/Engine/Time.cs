// Stand-in for UnityEngine.Time: simulated time, advanced only by Simulation.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeValue;
        static double unscaledTimeValue;
        static float delta;
        static float unscaledDelta;
        static float scale = 1f;
        static int frames;

        public static float time { get { return (float)timeValue; } }

        public static float deltaTime { get { return delta; } }

        /// <summary>
        /// Not smoothed: the same as deltaTime, unlike Unity's average over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return delta; } }

        public static float unscaledDeltaTime { get { return unscaledDelta; } }

        /// <summary>
        /// Simulated seconds summed from each Step, not wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)unscaledTimeValue; } }

        public static int frameCount { get { return frames; } }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float step)
        {
            frames++;
            unscaledDelta = step;
            // Unity caps deltaTime at Time.maximumDeltaTime, but no cap applies here, so Step(1f)
            // gives a deltaTime of 1.
            delta = step * scale;
            timeValue += delta;
            unscaledTimeValue += step;
        }

        internal static void ResetState()
        {
            timeValue = 0;
            unscaledTimeValue = 0;
            delta = 0f;
            unscaledDelta = 0f;
            scale = 1f;
            frames = 0;
        }
    }
}
