// Stand-in for the Unity engine: Application, Screen and Debug (paths, quit request, a fixed
// 1920x1080 screen, log lines on standard error).
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>The running application.</summary>
    public static class Application
    {
        static string s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");

        /// <summary>
        /// Folder for data kept between runs (it exists when read). Defaults to a folder under the
        /// temp dir. Host side: the setter picks another folder (tests use a fresh temp folder);
        /// <see cref="PlayerPrefs"/> then come from that folder.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set
            {
                if (string.IsNullOrEmpty(value)) throw new ArgumentException("persistentDataPath needs a folder", nameof(value));
                s_PersistentDataPath = Path.GetFullPath(value);
            }
        }

        /// <summary>The StreamingAssets folder beside the program: &lt;AppContext.BaseDirectory&gt;/StreamingAssets.</summary>
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>Always true: the stand-in is always playing.</summary>
        public static bool isPlaying => true;

        /// <summary>Asks the host to end; sets <see cref="QuitRequested"/>.</summary>
        public static void Quit() => QuitRequested = true;

        /// <summary>Host side: true once <see cref="Quit"/> has been called (the host ends its loop).</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The platform the game runs on: LinuxPlayer here; a test may set it (host side).</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
    }

    /// <summary>The screen: a fixed 1920x1080 in the stand-in.</summary>
    public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13, Switch = 32 }

    public static class Screen
    {
        /// <summary>Screen width in pixels: 1920.</summary>
        public static int width => 1920;

        /// <summary>Screen height in pixels: 1080.</summary>
        public static int height => 1080;

        /// <summary>The area not covered by notches or rounded corners: the whole screen unless the host sets it.</summary>
        public static Rect safeArea { get; set; } = new Rect(0f, 0f, 1920f, 1080f);
    }

    /// <summary>Log lines go to standard error with a prefix; drawing does nothing.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write("[Log] ", message);

        public static void LogWarning(object message) => Write("[Warning] ", message);

        public static void LogError(object message) => Write("[Error] ", message);

        /// <summary>Draws nothing (no screen in the stand-in).</summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

        static void Write(string prefix, object message) =>
            Console.Error.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
    }
}
