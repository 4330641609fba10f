// Stands in for UnityEngine.Resources, AssetBundle, AssetBundleManifest and their requests.
// Resources reads TextAssets from a folder on disk (GAME_RESOURCES, default ./Resources beside the program):
// Load<TextAsset>("json/x") reads <root>/json/x.* . Any other asset is a blank object of that name; a
// GameObject prefab carries the game's MonoBehaviour whose class has the prefab's name, its serialized
// references filled with blank objects. An AssetBundle hands out blank objects the same way.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        internal Object result;
        public Object asset => result;
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static string Root
        {
            get
            {
                var r = Environment.GetEnvironmentVariable("GAME_RESOURCES");
                return string.IsNullOrEmpty(r) ? Path.Combine(AppContext.BaseDirectory, "Resources") : r;
            }
        }
        internal static string FindFile(string root, string path)
        {
            var full = Path.Combine(root, path.Replace('\\', '/'));
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(full);
            return Directory.GetFiles(dir, name + ".*").Where(f => !f.EndsWith(".meta")).OrderBy(f => f).FirstOrDefault();
        }
        internal static Object Make(string path, Type type, string file)
        {
            string name = Path.GetFileName(path);
            if (type == typeof(TextAsset) || (type == typeof(Object) && file != null))
                return file != null ? new TextAsset(File.ReadAllBytes(file), name) : null;
            if (type == typeof(Object) || type == typeof(GameObject)) return Engine.MakePrefab(name, null);
            if (typeof(Component).IsAssignableFrom(type))
            {
                return Engine.MakePrefab(name, type).GetComponent(type);
            }
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type)) { var so = ScriptableObject.CreateInstance(type); so.name = name; return so; }
            if (file != null && (type == typeof(Texture2D) || type == typeof(Sprite)))
            {
                var tex = new Texture2D(0, 0) { name = name };
                tex.LoadImage(File.ReadAllBytes(file));
                if (type == typeof(Texture2D)) return tex;
                var sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sp.name = name;
                return sp;
            }
            return Engine.NewAsset(type, name);
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            var key = (path, systemTypeInstance);
            if (cache.TryGetValue(key, out var o) && o) return o;
            o = Make(path, systemTypeInstance, FindFile(Root, path));
            if (!Object.IsNull(o)) cache[key] = o;
            return o;
        }
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(Root, path ?? "");
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).Select(Path.GetFileNameWithoutExtension).Distinct()
                .Select(n => Load(string.IsNullOrEmpty(path) ? n : path.TrimEnd('/') + "/" + n, systemTypeInstance)).Where(x => x).ToArray();
        }
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest();
            r.result = Load(path, type);
            Engine.AddPending(r, () => true);
            return r;
        }
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var k in cache.Where(kv => kv.Value == (object)assetToUnload).Select(kv => kv.Key).ToArray()) cache.Remove(k);
        }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); Engine.AddPending(op, () => true); return op; }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.FindObjects(typeof(T), true).Concat(cache.Values.Where(v => v && v is T)).Distinct().Cast<T>().ToArray();
    }

    public class AssetBundleCreateRequest : AsyncOperation { internal AssetBundle bundle; public AssetBundle assetBundle => bundle; }
    public class AssetBundleRequest : ResourceRequest { }

    public class AssetBundle : Object
    {
        readonly Dictionary<(string, Type), Object> assets = new Dictionary<(string, Type), Object>();
        internal AssetBundle() { }
        static AssetBundle Open(string name) => new AssetBundle { objName = name };
        internal static AssetBundle FromBytes(byte[] data, string name) => data == null ? null : Open(name);
        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0, 0);
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path, crc, 0);
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return Open(Path.GetFileNameWithoutExtension(path));
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc = 0, ulong offset = 0) => Request(LoadFromFile(path, crc, offset));
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc = 0) => FromBytes(binary, "");
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc = 0) => Request(LoadFromMemory(binary, crc));
        static AssetBundleCreateRequest Request(AssetBundle b)
        {
            var r = new AssetBundleCreateRequest { bundle = b };
            Engine.AddPending(r, () => true);
            return r;
        }

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type)
        {
            if (destroyed || name == null) return null;
            var key = (name, type);
            if (assets.TryGetValue(key, out var o) && o) return o;
            var baseName = Path.GetFileNameWithoutExtension(name);
            o = type == typeof(TextAsset) ? new TextAsset(new byte[0], baseName) : Resources.Make(baseName, type, null);
            if (!IsNull(o)) assets[key] = o;
            return o;
        }
        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var r = new AssetBundleRequest();
            r.result = LoadAsset(name, type);
            Engine.AddPending(r, () => true);
            return r;
        }
        public string[] GetAllAssetNames() => assets.Keys.Select(k => k.Item1.ToLowerInvariant()).Distinct().ToArray();
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var a in assets.Values) if (a) Engine.DestroyNow(a);
            assets.Clear();
            destroyed = true;
        }
    }

    public class AssetBundleManifest : Object
    {
        internal AssetBundleManifest() { }
        public string[] GetAllAssetBundles() => new string[0];
        public string[] GetAllAssetBundlesWithVariant() => new string[0];
        public Hash128 GetAssetBundleHash(string assetBundleName) => Hash128.Compute(assetBundleName);
        public string[] GetAllDependencies(string assetBundleName) => new string[0];
    }
}
