// Stands in for UnityEngine.Time, Debug, Application, Screen, Random and UnityException.
// Time is advanced by the frame loop (Engine.cs); Debug writes to the console (stderr) and raises
// Application.logMessageReceived; Random is a seeded System.Random.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class UnityException : Exception { public UnityException() { } public UnityException(string message) : base(message) { } public UnityException(string message, Exception inner) : base(message, inner) { } }

    public static class Time
    {
        internal static float timeValue, deltaValue, unscaledValue, unscaledDeltaValue;
        public static float time => timeValue;
        public static float deltaTime => deltaValue;
        public static float unscaledTime => unscaledValue;
        public static float unscaledDeltaTime => unscaledDeltaValue;
        public static float realtimeSinceStartup => unscaledValue;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        internal static void Write(LogType type, object message, string stack)
        {
            string text = message == null ? "Null" : message is Object o && !o ? "null" : message.ToString();
            string tag = type == LogType.Log ? "" : "[" + type + "] ";
            Console.Error.WriteLine(tag + text + (string.IsNullOrEmpty(stack) ? "" : "\n" + stack));
            try { Application.RaiseLog(text, stack ?? "", type); } catch (Exception e) { Console.Error.WriteLine("[Exception] in log handler: " + e); }
        }
        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
        public static void LogException(Exception exception)
        {
            var stack = exception.StackTrace ?? "";
            int cut = stack.IndexOf("   at System.Reflection.", StringComparison.Ordinal);
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, cut > 0 ? stack.Substring(0, cut).TrimEnd() : stack);
            // As Unity's console shows it, the exception it was thrown from too.
            if (exception.InnerException != null) LogException(exception.InnerException);
        }
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
        /// <summary>
        /// These asserts always run. Unity marks Debug.Assert as conditional on UNITY_ASSERTIONS,
        /// so its calls vanish from builds without that symbol.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message, null); }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }
    public enum ThreadPriority { Low, BelowNormal, Normal, High = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        public static event Action lowMemory;
        internal static void RaiseLog(string text, string stack, LogType type) { logMessageReceived?.Invoke(text, stack, type); }

        static string Dir(string env, string sub)
        {
            var p = Environment.GetEnvironmentVariable(env);
            if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "standin", sub);
            Directory.CreateDirectory(p);
            return p;
        }
        public static string persistentDataPath => Dir("STANDIN_PERSISTENT", "persistent");
        public static string streamingAssetsPath => Dir("STANDIN_STREAMING", "streaming");
        public static string dataPath => Dir("STANDIN_DATA", "data");
        /// <summary>
        /// The platform defaults to Android, and systemLanguage below is always English. These are
        /// fixed values where Unity reports the device actually running.
        /// </summary>
        public static RuntimePlatform platform => Enum.TryParse(Environment.GetEnvironmentVariable("STANDIN_PLATFORM"), out RuntimePlatform p) ? p : RuntimePlatform.Android;
        public static string version => Environment.GetEnvironmentVariable("STANDIN_APP_VERSION") ?? "1.0";
        public static string identifier => Environment.GetEnvironmentVariable("STANDIN_APP_ID") ?? "com.standin.game";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool genuine => true;
        public static bool genuineCheckAvailable => false;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static readonly List<string> openedUrls = new List<string>();
        /// <summary>
        /// No browser is opened; the address is only recorded in openedUrls and logged.
        /// </summary>
        public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("Application.OpenURL: " + url); }
        public static bool quitRequested { get; private set; }
        public static void Quit() => Quit(0);
        /// <summary>
        /// The process keeps running and exitCode is ignored: Quit only sets quitRequested,
        /// broadcasts OnApplicationQuit, raises quitting and saves PlayerPrefs, while Unity ends
        /// the player with that exit code.
        /// </summary>
        public static void Quit(int exitCode)
        {
            quitRequested = true;
            Engine.Broadcast("OnApplicationQuit", null);
            quitting?.Invoke();
            PlayerPrefs.Save();
        }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
    public static class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        public static float dpi => 320f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static int sleepTimeout { get; set; } = -2;
        public static bool fullScreen { get; set; } = true;
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
    }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Random
    {
        static System.Random rng = new System.Random(Environment.GetEnvironmentVariable("STANDIN_SEED") is string s && int.TryParse(s, out var n) ? n : Environment.TickCount);
        static double Next() => rng.NextDouble();
        /// <summary>
        /// System.Random.NextDouble never returns 1, so value stays below 1 and the float Range
        /// stays below max. Unity's value and float Range both include their upper bound.
        /// </summary>
        public static float value => (float)Next();
        public static float Range(float min, float max) => min + (float)Next() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : min + (int)Math.Floor(Next() * (max - min));
    }
}
