// Stand-in for UnityEngine.Application, Cursor, Screen and QualitySettings (working: the log, Quit ends the
// host, OpenURL only logs the address; the display settings hold what is set on them). The display offers its
// current mode, or the modes a test gives it (Screen.modes).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>
        /// Every Debug line, as Unity raises it; the tests read the log through it.
        /// </summary>
        public static event LogCallback logMessageReceived;

        public static event Action<bool> focusChanged;

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static bool isFocused => true;

        public static bool isMobilePlatform => false;

        public static string version => "1.0";

        public static int targetFrameRate { get; set; } = -1;

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static string persistentDataPath => Path.Combine(AppContext.BaseDirectory, "PersistentData");

        public static void Quit() => EngineLoop.QuitRequested = true;

        public static void OpenURL(string url) => Debug.Log($"Open URL: {url}");

        internal static void WriteLog(LogType type, string message, string stackTrace)
        {
            Console.WriteLine(type == LogType.Log ? message : $"{type}: {message}");
            logMessageReceived?.Invoke(message, stackTrace, type);
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;

        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public RefreshRate refreshRateRatio { get; set; }
    }

    public static class Screen
    {
        private static Resolution s_current = new Resolution { width = 1920, height = 1080, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };

        public static int width => s_current.width;

        public static int height => s_current.height;

        public static Resolution currentResolution => s_current;

        public static Resolution[] resolutions => modes ?? new[] { s_current };

        /// <summary>
        /// The display's modes, when a test plugs in a display that has several.
        /// </summary>
        internal static Resolution[] modes { get; set; }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate)
        {
            s_current = new Resolution { width = width, height = height, refreshRateRatio = preferredRefreshRate };
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }

        internal static int level { get; private set; }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = index;
    }
}
