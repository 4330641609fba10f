// Stands in for UnityEngine.SceneManagement.SceneManager: a scene is whatever the host program registered for
// its name (StandIn.RegisterScene); loading one, at the end of the frame, destroys the previous scene's objects
// (all but DontDestroyOnLoad ones; an additive load keeps them) and runs the registered builder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        static int active, nextHandle = 1;
        static int? creating;

        internal static int CreatingHandle => creating ?? active;
        internal static void Register(string name, Action build) => builders[name] = build;

        public static void LoadScene(string sceneName) { if (Known(sceneName)) pending.Add((sceneName, LoadSceneMode.Single, null)); }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName)) return null;
            var op = new AsyncOperation { progressValue = 0.9f };
            pending.Add((sceneName, mode, op));
            return op;
        }
        static bool Known(string name)
        {
            if (name != null && builders.ContainsKey(name)) return true;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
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
            {
                // The old scene's objects are all disabled before any of them is destroyed, as Unity unloads a scene.
                var old = Engine.Roots().Where(g => g.sceneHandle != DontDestroyHandle).ToArray();
                foreach (var g in old) Engine.Deactivate(g);
                foreach (var g in old) Engine.DestroyNow(g);
            }
            int handle = nextHandle++;
            if (mode == LoadSceneMode.Single) active = handle;
            creating = handle;
            Engine.batch++;
            try { builders[name]?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Engine.batch--; creating = null; }
            // A scene's root objects take their data as a prefab does (data/prefabs/<object>.json).
            foreach (var g in Engine.Roots().Where(g => g.sceneHandle == handle).ToArray()) Engine.ApplyPrefabData(g, g.objName);
            Engine.LinkScene(handle);
            foreach (var g in Engine.Roots().Where(g => g.sceneHandle == handle).ToArray()) Engine.Activate(g);
        }
    }
}
