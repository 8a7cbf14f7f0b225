// Stand-in for Unity's Application, Screen, Debug and the Inspector attributes. Platform defaults to
// Android (the game's target) and, like the screen size, is set by the host or a test; OpenURL records
// and logs the address instead of opening a browser.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in the editor outside Play
        /// mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static string absoluteURL { get; set; } = "";
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// A fixed folder under the system temp directory here, unlike Unity's per-application
        /// folder on each platform.
        /// </summary>
        public static string persistentDataPath => Path.Combine(Path.GetTempPath(), "game-data");

        /// <summary>Stand-in only: every address the game asked to open, in order.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        public static event Action<string> deepLinkActivated;
        public static event Action<string, string, LogType> logMessageReceived;

        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>Stand-in only: the host delivers a deep link as the device would.</summary>
        public static void ActivateDeepLink(string url) { absoluteURL = url; deepLinkActivated?.Invoke(url); }

        public static bool QuitRequested { get; private set; }
        /// <summary>
        /// Only raises QuitRequested in this stub, whereas Unity closes the player.
        /// </summary>
        public static void Quit() => QuitRequested = true;

        internal static void ResetDevice()
        {
            platform = RuntimePlatform.Android; internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            absoluteURL = ""; OpenedURLs.Clear(); QuitRequested = false;
            Screen.SetResolution(1080, 1920, true);
        }

        internal static void Logged(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 420f;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// The sizes change at once here, unlike Unity, which applies a resolution change when the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
    }

    public static class Debug
    {
        /// <summary>Stand-in only: where log lines go (the console by default; tests may silence it).</summary>
        public static System.IO.TextWriter Output = Console.Out;
        public static bool isDebugBuild => true;

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            Output.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
            // The stack trace handed to listeners is always empty in this stub, unlike Unity's log
            // callback.
            Application.Logged(text, "", type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}
