// Stands in for UnityEngine.Time, Debug, Application, Screen, Random and UnityException.
// Time is advanced by the frame loop (Engine.cs); Debug writes to the console (stderr) and raises
// Application.logMessageReceived; Random is a seeded System.Random.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class UnityException : Exception { public UnityException() { } public UnityException(string message) : base(message) { } public UnityException(string message, Exception inner) : base(message, inner) { } }
    public class MissingReferenceException : Exception { public MissingReferenceException(string message) : base(message) { } }

    public static class Time
    {
        internal static float timeValue, deltaValue, unscaledValue, unscaledDeltaValue, levelLoadTime;
        public static float time => timeValue;
        public static float deltaTime => deltaValue;
        public static float unscaledTime => unscaledValue;
        public static float unscaledDeltaTime => unscaledDeltaValue;
        public static float realtimeSinceStartup => unscaledValue;
        public static double realtimeSinceStartupAsDouble => unscaledValue;
        public static double timeAsDouble => timeValue;
        public static float timeSinceLevelLoad => timeValue - levelLoadTime;
        public static float smoothDeltaTime => deltaValue;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => timeValue;
        public static float fixedUnscaledTime => unscaledValue;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static int renderedFrameCount => frameCount;
        public static float captureDeltaTime { get; set; }
        public static int captureFramerate { get; set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ILogger { void Log(LogType logType, object message); bool logEnabled { get; set; } }
    class StandInLogger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        public void Log(LogType logType, object message) => Debug.Write(logType, message, null);
    }

    public static class Debug
    {
        static readonly ILogger logger = new StandInLogger();
        public static ILogger unityLogger => logger;
        public static bool isDebugBuild => false;
        public static bool developerConsoleVisible { get; set; }
        internal static void Write(LogType type, object message, string stack)
        {
            if (!logger.logEnabled) return;
            string text = message == null ? "Null" : message is Object o && !o ? "null" : message.ToString();
            string tag = type == LogType.Log ? "" : "[" + type + "] ";
            Console.Error.WriteLine(tag + text);
            try { Application.RaiseLog(text, stack ?? "", type); } catch (Exception e) { Console.Error.WriteLine("[Exception] in log handler: " + e); }
        }
        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
        public static void LogAssertion(object message) => Write(LogType.Assert, message, null);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, message, null); }
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }
    public enum ThreadPriority { Low, BelowNormal, Normal, High = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;
        public static event Action lowMemory;
        internal static void RaiseLog(string text, string stack, LogType type) { logMessageReceived?.Invoke(text, stack, type); logMessageReceivedThreaded?.Invoke(text, stack, type); }

        static string Dir(string env, string sub)
        {
            var p = Environment.GetEnvironmentVariable(env);
            if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "standin", sub);
            Directory.CreateDirectory(p);
            return p;
        }
        public static string persistentDataPath => Dir("STANDIN_PERSISTENT", "persistent");
        public static string temporaryCachePath => Dir("STANDIN_CACHE", "cache");
        public static string streamingAssetsPath => Dir("STANDIN_STREAMING", "streaming");
        public static string dataPath => Dir("STANDIN_DATA", "data");
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static string version => Environment.GetEnvironmentVariable("STANDIN_APP_VERSION") ?? "1.0";
        public static string unityVersion => "2019.4.0f1";
        public static string identifier => Environment.GetEnvironmentVariable("STANDIN_APP_ID") ?? "com.standin.game";
        public static string bundleIdentifier => identifier;
        public static string productName => "Game";
        public static string companyName => "StandIn";
        public static string installerName => "";
        public static string cloudProjectId => "";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isFocused => true;
        public static bool genuine => true;
        public static bool genuineCheckAvailable => false;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static readonly List<string> openedUrls = new List<string>();
        public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("Application.OpenURL: " + url); }
        public static bool quitRequested { get; private set; }
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            quitRequested = true;
            Engine.Broadcast("OnApplicationQuit", null);
            quitting?.Invoke();
            PlayerPrefs.Save();
        }
        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManagement.SceneManager.IsRegistered(levelName);
        public static void CancelQuit() { }
        public static bool HasUserAuthorization(UserAuthorization mode) => false;
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { var op = new AsyncOperation(); op.Finish(); return op; }
    }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public struct Resolution { public int width { get; set; } public int height { get; set; } public int refreshRate { get; set; } public override string ToString() => $"{width} x {height} @ {refreshRate}Hz"; }
    public static class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        public static float dpi => 320f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; }
        public static int sleepTimeout { get; set; } = -2;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
    }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Random
    {
        static System.Random rng = new System.Random(Environment.GetEnvironmentVariable("STANDIN_SEED") is string s && int.TryParse(s, out var n) ? n : Environment.TickCount);
        public struct State { internal int seed; internal int draws; }
        static int seedValue, draws;
        public static void InitState(int seed) { seedValue = seed; draws = 0; rng = new System.Random(seed); }
        public static State state
        {
            get => new State { seed = seedValue, draws = draws };
            set { InitState(value.seed); for (int i = 0; i < value.draws; i++) Next(); }
        }
        static double Next() { draws++; return rng.NextDouble(); }
        public static float value => (float)Next();
        public static float Range(float min, float max) => min + (float)Next() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : min + (int)Math.Floor(Next() * (max - min));
        public static Vector2 insideUnitCircle { get { var a = Next() * Math.PI * 2; var r = Math.Sqrt(Next()); return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r)); } }
        public static Vector3 insideUnitSphere { get { var v = onUnitSphere; return v * (float)Math.Pow(Next(), 1.0 / 3); } }
        public static Vector3 onUnitSphere { get { var z = Next() * 2 - 1; var a = Next() * Math.PI * 2; var r = Math.Sqrt(1 - z * z); return new Vector3((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)), (float)z); } }
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
        public static Color ColorHSV() => Color.HSVToRGB(value, value, value);
        public static Color ColorHSV(float hMin, float hMax, float sMin, float sMax, float vMin, float vMax) => Color.HSVToRGB(Range(hMin, hMax), Range(sMin, sMax), Range(vMin, vMax));
    }
}
