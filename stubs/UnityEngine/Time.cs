// Stand-in for the Unity engine: Time, advanced by the host one frame at a time.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }

        /// <summary>Scale and step back to their defaults; the clocks and the frame count keep running, as the
        /// game's static fields that remember a time or a frame outlive a host reset.</summary>
        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
