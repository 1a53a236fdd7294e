// Stand-in for Unity: Application, Debug, Cursor, Screen and QualitySettings.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Application
    {
        static bool quitting;

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string version => Engine.Version;
        public static string dataPath => Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? "";
        public static string persistentDataPath => Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH") ?? "";

        public static bool CanStreamedLevelBeLoaded(string levelName) => Engine.HasScene(levelName);

        // Sends OnApplicationQuit to the live behaviours, then asks the host to stop.
        public static void Quit()
        {
            if (quitting || Engine.QuitRequested) return;
            quitting = true;
            try { Engine.Broadcast("OnApplicationQuit", false); }
            finally { quitting = false; }
            Engine.QuitRequested = true;
        }

        /// <summary>
        /// Here the URL is only written to the output, prefixed OpenURL; Unity opens it with the
        /// system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Engine.Write("OpenURL " + url);
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Write(Text(message));
        public static void LogWarning(object message) => Engine.Write("Warning: " + Text(message));
        public static void LogError(object message) => Engine.Write("Error: " + Text(message));
        static string Text(object message) => message == null ? "Null" : message.ToString();
    }

    public enum CursorLockMode { None = 0, Locked = 1 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;

        internal static void Reset()
        {
            lockState = CursorLockMode.None;
            visible = true;
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => width + " x " + height;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        /// <summary>
        /// A fixed list of four, where Unity reports the display's supported modes;
        /// currentResolution is likewise fixed.
        /// </summary>
        public static Resolution[] resolutions => new[] { Res(1280, 720), Res(1366, 768), Res(1600, 900), Res(1920, 1080) };
        public static Resolution currentResolution => Res(1920, 1080);

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        static Resolution Res(int w, int h) => new Resolution { width = w, height = h };

        internal static void Reset() => SetResolution(1920, 1080, true);
    }

    public static class QualitySettings
    {
        static int level = 2;

        public static string[] names => new[] { "Low", "Medium", "High", "Ultra" };
        public static int vSyncCount { get; set; } = 1;
        public static int GetQualityLevel() => level;
        /// <summary>
        /// applyExpensiveChanges is ignored here, while Unity uses it to decide whether costly
        /// changes are applied.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
            => level = Math.Clamp(index, 0, names.Length - 1);

        internal static void Reset()
        {
            level = 2;
            vSyncCount = 1;
        }
    }
}
