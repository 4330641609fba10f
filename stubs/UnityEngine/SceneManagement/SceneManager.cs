// Stands in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): a scene is whatever the host
// program registered for its name (StandIn.RegisterScene); loading one destroys the previous scene's objects
// (all but DontDestroyOnLoad ones) at the end of the frame and runs the registered builder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

    public struct Scene
    {
        readonly int h;
        internal Scene(int handle) { h = handle; }
        internal SceneManager.Info info => SceneManager.ByHandle(h);
        public int handle => h;
        public string name => info?.name;
        public string path => info == null ? null : "Assets/Scenes/" + info.name + ".unity";
        public int buildIndex => info?.buildIndex ?? -1;
        public bool isLoaded => info != null && info.loaded;
        public bool IsValid() => info != null;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects() { int hh = h; return Engine.Roots().Where(g => g.sceneHandle == hh).ToArray(); }
        public void GetRootGameObjects(List<GameObject> roots) { roots.Clear(); roots.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) => a.h == b.h;
        public static bool operator !=(Scene a, Scene b) => a.h != b.h;
        public override bool Equals(object o) => o is Scene s && s.h == h;
        public override int GetHashCode() => h;
    }

    public static class SceneManager
    {
        internal class Info { public int handle, buildIndex; public string name; public bool loaded; }
        internal const int DontDestroyHandle = -1;
        static readonly List<string> order = new List<string>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<Info> loaded = new List<Info> { new Info { handle = 0, buildIndex = -1, name = "", loaded = true } };
        static readonly Info ddol = new Info { handle = DontDestroyHandle, buildIndex = -1, name = "DontDestroyOnLoad", loaded = true };
        static Info active = loaded[0];
        static Info creating;
        static int nextHandle = 1;
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static int CreatingHandle => (creating ?? active).handle;
        internal static Info ByHandle(int h) => h == DontDestroyHandle ? ddol : loaded.FirstOrDefault(i => i.handle == h);
        internal static bool IsRegistered(string name) => builders.ContainsKey(name);
        internal static void Register(string name, Action build)
        {
            if (!builders.ContainsKey(name)) order.Add(name);
            builders[name] = build;
        }
        internal static string[] Registered => order.ToArray();

        public static int sceneCount => loaded.Count(i => i.handle != 0 || Engine.Roots().Any(g => g.sceneHandle == 0));
        public static int sceneCountInBuildSettings => order.Count;
        public static Scene GetActiveScene() => new Scene(active.handle);
        public static bool SetActiveScene(Scene scene)
        {
            var i = ByHandle(scene.handle);
            if (i == null || i == ddol) return false;
            var old = active; active = i;
            if (old != i) activeSceneChanged?.Invoke(new Scene(old.handle), scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(loaded[index].handle);
        public static Scene GetSceneByName(string name) { var i = loaded.LastOrDefault(x => x.name == name); return new Scene(i?.handle ?? int.MinValue); }
        public static Scene GetSceneByBuildIndex(int buildIndex) { var i = loaded.LastOrDefault(x => x.buildIndex == buildIndex && buildIndex >= 0); return new Scene(i?.handle ?? int.MinValue); }

        static string NameOf(int buildIndex) => buildIndex >= 0 && buildIndex < order.Count ? order[buildIndex] : null;
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex) ?? "#" + sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex) ?? "#" + sceneBuildIndex, mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, null);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex) ?? "#" + sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex) ?? "#" + sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName)) return null;
            var op = new AsyncOperation { progressValue = 0.9f };
            Queue(sceneName, mode, op);
            return op;
        }
        static bool Known(string name)
        {
            if (name != null && builders.ContainsKey(name)) return true;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }
        static void Queue(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (op == null && !Known(name)) return;
            pending.Add((name, mode, op));
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var i = ByHandle(scene.handle);
            if (i == null || i == ddol) return null;
            Unload(i);
            var op = new AsyncOperation();
            Engine.AddPending(op, () => true);
            return op;
        }
        static void Unload(Info i)
        {
            foreach (var g in Engine.Roots().Where(g => g.sceneHandle == i.handle).ToArray()) Engine.DestroyNow(g);
            i.loaded = false;
            loaded.Remove(i);
            if (active == i) active = loaded.LastOrDefault() ?? new Info { handle = 0, buildIndex = -1, name = "", loaded = true };
            sceneUnloaded?.Invoke(new Scene(i.handle));
        }

        internal static void ProcessPending()
        {
            foreach (var p in pending.ToArray())
            {
                if (p.op != null && !p.op.allowSceneActivation) continue;
                pending.Remove(p);
                LoadNow(p.name, p.mode);
                p.op?.Finish();
            }
        }
        internal static void LoadNow(string name, LoadSceneMode mode)
        {
            if (!Known(name)) return;
            if (mode == LoadSceneMode.Single)
                foreach (var i in loaded.ToArray()) Unload(i);
            var info = new Info { handle = nextHandle++, name = name, buildIndex = order.IndexOf(name), loaded = true };
            loaded.Add(info);
            creating = info;
            Engine.batch++;
            try { builders[name]?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Engine.batch--; creating = null; }
            var old = active;
            if (mode == LoadSceneMode.Single) { active = info; Time.levelLoadTime = Time.time; }
            foreach (var g in Engine.Roots().Where(g => g.sceneHandle == info.handle).ToArray()) Engine.Activate(g);
            if (active != old) activeSceneChanged?.Invoke(new Scene(old.handle), new Scene(active.handle));
            sceneLoaded?.Invoke(new Scene(info.handle), mode);
        }
    }
}
