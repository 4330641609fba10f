// Stands in for Unity's device and settings classes: Input (no input device: nothing pressed, no touches but the
// host's taps, the pointer where the host puts it),
// Physics (no colliders, so no hits), SystemInfo, QualitySettings, RenderSettings, LightmapSettings, Gizmos,
// Graphics, TouchScreenKeyboard, Caching (nothing cached) and LayerMask. They keep what is set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, Mouse0 = 323, Mouse1 = 324 }

    public static class Input
    {
        // Where the pointer is: the host's typed "mouse x y".
        public static Vector3 mousePosition { get; internal set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount => 0;
        public static bool GetMouseButton(int button) => false;
        // A tap (StandIn.Tap) is the primary button going down on the next frame.
        internal static int tapFrame = -1;
        internal static Transform tapTarget;
        public static bool GetMouseButtonDown(int button) => button == 0 && Time.frameCount == tapFrame;
        public static bool GetMouseButtonUp(int button) => false;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKey(string name) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetKeyUp(string name) => false;
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public int value { get; set; }
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        /// <summary>
        /// Only Unity's built-in layer names are listed, so a layer added in the project settings
        /// gives -1 here, where Unity would give its index.
        /// </summary>
        public static int NameToLayer(string layerName) => names.IndexOf(layerName);
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (var n in layerNames) { int i = NameToLayer(n); if (i >= 0) m |= 1 << i; } return m; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => null;
        public Collider collider => null;
    }
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Bounds bounds => WorldBounds();
        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
        /// <summary>
        /// This always reports no hit and leaves hitInfo at its default, while Unity tests the ray
        /// against this collider's shape.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
    }
    /// <summary>
    /// MeshCollider keeps the base WorldBounds, so its bounds are a zero-size box at the
    /// transform's position rather than a box around the mesh as in Unity.
    /// </summary>
    public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } }
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        /// <summary>
        /// The box is scaled by the absolute lossy scale but ignores the transform's rotation, so
        /// for a rotated capsule it differs from Unity's world-aligned bounds, which enclose the
        /// rotated shape.
        /// </summary>
        internal override Bounds WorldBounds()
        {
            var s = Vector3.zero; s[direction] = Mathf.Max(height, radius * 2);
            for (int i = 0; i < 3; i++) if (i != direction) s[i] = radius * 2;
            var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
            var ls = transform.lossyScale;
            b.size = Vector3.Scale(s, new Vector3(Mathf.Abs(ls.x), Mathf.Abs(ls.y), Mathf.Abs(ls.z)));
            return b;
        }
    }
    public struct Ray2D
    {
        Vector2 dir;
        public Vector2 origin { get; set; }
        public Vector2 direction { get => dir; set => dir = value.normalized; }
        public Ray2D(Vector2 origin, Vector2 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector2 GetPoint(float distance) => origin + dir * distance;
    }
    public struct Plane
    {
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
        public Plane(Vector3 inNormal, float d) { normal = inNormal.normalized; distance = d; }
        public bool Raycast(Ray ray, out float enter)
        {
            float v = Vector3.Dot(ray.direction, normal), n = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(v, 0f)) { enter = 0f; return false; }
            enter = n / v;
            return enter > 0f;
        }
    }
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
        public static RaycastHit[] RaycastAll(Ray ray) => new RaycastHit[0];
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => new RaycastHit[0];
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => new RaycastHit[0];
    }

    public static class SystemInfo
    {
        /// <summary>
        /// deviceModel, graphicsDeviceName, graphicsMemorySize and graphicsShaderLevel are fixed
        /// values, while Unity reports the hardware it runs on; only deviceName and operatingSystem
        /// come from the host.
        /// </summary>
        public static string deviceModel => "StandIn";
        public static string deviceName => Environment.MachineName;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string graphicsDeviceName => "None";
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 0;
    }

    public static class QualitySettings
    {
        static int level;
        /// <summary>
        /// The level names are always these three, while Unity lists the quality levels set up in
        /// the project.
        /// </summary>
        public static string[] names => new[] { "Low", "Medium", "High" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
        public static int antiAliasing { get; set; }
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; } = Color.black;
        public static float ambientIntensity { get; set; } = 1f;
    }

    public enum LightmapsMode { NonDirectional, CombinedDirectional }
    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
        public Texture2D lightmapDir { get; set; }
    }
    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
        public static LightmapsMode lightmapsMode { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }
    public static class Graphics
    {
        /// <summary>
        /// Both Blit overloads copy and draw nothing, while Unity copies source into dest, through
        /// the material when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public class TouchScreenKeyboard
    {
        enum Status { Visible, Done, Canceled }
        public static bool visible { get; private set; }
        public static Rect area => new Rect(0, 0, 0, 0);
        public string text { get; set; }
        public bool active { get; set; }
        /// <summary>
        /// status never leaves Visible, so done and wasCanceled stay false and the static visible
        /// stays false, unlike Unity, which reports when the user closes the keyboard.
        /// </summary>
        Status status = Status.Visible;
        public bool done => status == Status.Done;
        public bool wasCanceled => status == Status.Canceled;
        TouchScreenKeyboard(string text) { this.text = text; active = true; }
        public static TouchScreenKeyboard Open(string text) => new TouchScreenKeyboard(text);
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        readonly ulong a, b;
        public Hash128(ulong a, ulong b) { this.a = a; this.b = b; }
        public bool isValid => a != 0 || b != 0;
        public static Hash128 Parse(string s)
        {
            s = (s ?? "").PadRight(32, '0');
            return new Hash128(Convert.ToUInt64(s.Substring(0, 16), 16), Convert.ToUInt64(s.Substring(16, 16), 16));
        }
        /// <summary>
        /// Hashes computed here will not match the ones Unity computes for the same string, so they
        /// cannot be compared with hashes made by Unity.
        /// </summary>
        public static Hash128 Compute(string data)
        {
            ulong h1 = 14695981039346656037UL, h2 = 1099511628211UL;
            foreach (char c in data ?? "") { h1 = (h1 ^ c) * 1099511628211UL; h2 = (h2 ^ c) * 14695981039346656037UL + 1; }
            return new Hash128(h1, h2);
        }
        public override string ToString() => a.ToString("x16") + b.ToString("x16");
        public bool Equals(Hash128 o) => a == o.a && b == o.b;
        public override bool Equals(object o) => o is Hash128 h && Equals(h);
        public override int GetHashCode() => (a ^ b).GetHashCode();
        public static bool operator ==(Hash128 x, Hash128 y) => x.Equals(y);
        public static bool operator !=(Hash128 x, Hash128 y) => !x.Equals(y);
    }
    public static class Caching
    {
        public static bool ready => true;
        public static bool ClearCache() => true;
        public static bool IsVersionCached(string url, Hash128 hash) => false;
        public static bool IsVersionCached(string url, int version) => false;
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser { string userName { get; } string id { get; } bool authenticated { get; } }
    public interface IAchievement { string id { get; } double percentCompleted { get; } bool completed { get; } bool hidden { get; } }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;
    public static class Social
    {
        sealed class NoUser : ILocalUser
        {
            public string userName => "";
            public string id => "";
            public bool authenticated => false;
        }
        static readonly ILocalUser user = new NoUser();
        public static ILocalUser localUser => user;
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
        public static void LoadAchievements(Action<IAchievement[]> callback) => callback?.Invoke(new IAchievement[0]);
        public static void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
        public static void ShowAchievementsUI() { }
    }
}

namespace UnityEngine
{
    // Stands in for AndroidJavaClass / AndroidJavaObject: there is no Java VM here; calls are recorded and
    // answer the type's default value.
    public class AndroidJavaObject : IDisposable
    {
        public static readonly List<string> calls = new List<string>();
        internal readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; calls.Add("new " + className); }
        public void Call(string methodName, params object[] args) => calls.Add(className + "." + methodName);
        public T Call<T>(string methodName, params object[] args) { calls.Add(className + "." + methodName); return default; }
        public T Get<T>(string fieldName) => Field<T>(fieldName);
        public T GetStatic<T>(string fieldName) => Field<T>(fieldName);
        T Field<T>(string fieldName)
        {
            calls.Add(className + "." + fieldName);
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + fieldName) : default;
        }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }
}

namespace UnityEngine
{
    // Stands in for AndroidJNI: there is no Java VM here, so no class or field is found (zero handles)
    // and a static field reads as zero.
    public static class AndroidJNI
    {
        public static IntPtr FindClass(string name) => IntPtr.Zero;
        public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) => 0;
    }

    // Stands in for GL: nothing is drawn, so clearing does nothing.
    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}
