// Stands in for the Unity engine: UnityEngine.Time (each frame lasts 1/60 s, so runs repeat exactly).
namespace UnityEngine
{
    public class Time
    {
        public const float FrameLength = 1f / 60f;

        static double scaled, unscaled;

        public static float time => (float)scaled;
        public static float deltaTime { get; private set; }
        public static float unscaledTime => (float)unscaled;
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// This is the fixed frame clock, not the wall-clock time Unity reports.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        /// <summary>
        /// This is not reset when a scene loads, unlike Unity.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameLength;
            unscaled += 1.0 / 60.0;
            deltaTime = FrameLength * timeScale;
            scaled += timeScale / 60.0;
        }
    }
}
