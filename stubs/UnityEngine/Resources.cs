// Stands in for UnityEngine.Resources, AssetBundle, AssetBundleManifest and their requests.
// Resources reads TextAssets from a folder on disk (GAME_RESOURCES, default ./Resources beside the program):
// Load<TextAsset>("json/x") reads <root>/json/x.* . Any other asset is a blank object of that name; a
// GameObject prefab carries the game's MonoBehaviour whose class has the prefab's name, its serialized
// references filled with blank objects. An AssetBundle hands out its assets the same way: a bundle's bytes
// that form a zip archive hold one asset a file (named by the file name without extension, as the game server
// stand-in serves them); other bytes make a bundle with no files, whose assets are all blank.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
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
        internal static Object Make(string path, Type type, Func<byte[]> file)
        {
            string name = Path.GetFileName(path);
            if (type == typeof(TextAsset) || (type == typeof(Object) && file != null))
                return file != null ? new TextAsset(file(), name) : null;
            // An untyped load from a folder of materials ("UI/Materials/x") is a material, as the project files its
            // assets by kind.
            if (type == typeof(Object) && file == null && ("/" + path.Replace('\\', '/')).Contains("/Materials/")) return Engine.NewAsset(typeof(Material), name);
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
                tex.LoadImage(file());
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
            var f = FindFile(Root, path);
            // An untyped load takes the asset's own type: a material file (.mat) is a Material.
            if (systemTypeInstance == typeof(Object) && f != null && f.EndsWith(".mat")) return cache[key] = Engine.NewAsset(typeof(Material), Path.GetFileName(path));
            o = Make(path, systemTypeInstance, f == null ? null : () => File.ReadAllBytes(f));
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
        /// <summary>
        /// The asset is loaded inside this call, so asset is already set when the request is
        /// returned. Unity spreads the load over later frames instead.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest();
            r.result = Load(path, type);
            Engine.AddPending(r, () => true);
            return r;
        }
        /// <summary>
        /// This only drops the object from the load cache. The object itself stays alive, and the
        /// next Load of its path builds a new one, whereas Unity frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var k in cache.Where(kv => kv.Value == (object)assetToUnload).Select(kv => kv.Key).ToArray()) cache.Remove(k);
        }
        /// <summary>
        /// Nothing is unloaded here; the method only returns an operation. Unity would unload every
        /// asset no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); Engine.AddPending(op, () => true); return op; }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.FindObjects(typeof(T), true).Concat(cache.Values.Where(v => v && v is T)).Distinct().Cast<T>().ToArray();
    }

    public class AssetBundleCreateRequest : AsyncOperation { internal AssetBundle bundle; public AssetBundle assetBundle => bundle; }
    public class AssetBundleRequest : ResourceRequest { }

    public class AssetBundle : Object
    {
        readonly Dictionary<(string, Type), Object> assets = new Dictionary<(string, Type), Object>();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        internal AssetBundle() { }
        static AssetBundle Open(string name) => new AssetBundle { objName = name };
        internal static AssetBundle FromBytes(byte[] data, string name)
        {
            if (data == null) return null;
            var b = Open(name);
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                    foreach (var e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/")) continue;
                        var ms = new MemoryStream();
                        using (var s = e.Open()) s.CopyTo(ms);
                        b.files[e.FullName] = ms.ToArray();
                    }
            }
            catch (InvalidDataException) { }
            return b;
        }
        byte[] FileFor(string assetName)
        {
            if (files.TryGetValue(assetName, out var d)) return d;
            var n = Path.GetFileNameWithoutExtension(assetName);
            return files.FirstOrDefault(kv => string.Equals(Path.GetFileNameWithoutExtension(kv.Key), n, StringComparison.OrdinalIgnoreCase)).Value;
        }
        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0, 0);
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path, crc, 0);
        /// <summary>
        /// crc and offset are ignored: the whole file is read from its start and never checked.
        /// Unity reads from the given offset and refuses a bundle whose CRC does not match a
        /// nonzero crc.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return FromBytes(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path));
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
        /// <summary>
        /// A name the bundle holds no file for still yields a blank object, or null when TextAsset
        /// is asked for. Unity returns null for any asset the bundle does not contain.
        /// </summary>
        public Object LoadAsset(string name, Type type)
        {
            if (destroyed || name == null) return null;
            var key = (name, type);
            if (assets.TryGetValue(key, out var o) && o) return o;
            var baseName = Path.GetFileNameWithoutExtension(name);
            var file = FileFor(name);
            if (type == typeof(AssetBundleManifest)) o = AssetBundleManifest.Read(file, baseName);
            else o = Resources.Make(baseName, type, file == null ? null : () => file);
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
        /// <summary>
        /// Besides the bundle's files, this lists every name already passed to LoadAsset, even one
        /// that matched no file. Unity lists only the assets the bundle holds.
        /// </summary>
        public string[] GetAllAssetNames() => files.Keys.Concat(assets.Keys.Select(k => k.Item1)).Select(n => n.ToLowerInvariant()).Distinct().ToArray();
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var a in assets.Values) if (a) Engine.DestroyNow(a);
            assets.Clear();
            files.Clear();
            destroyed = true;
        }
    }

    // The manifest lists the bundles named by its bundle's file "AssetBundleManifest": a line a bundle,
    // "name" or "name: dependency dependency..."; with no such file it lists none.
    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, string[]> bundles = new Dictionary<string, string[]>();
        internal AssetBundleManifest() { }
        internal static AssetBundleManifest Read(byte[] file, string name)
        {
            var m = new AssetBundleManifest { objName = name };
            if (file != null)
                foreach (var line in new TextAsset(file, name).text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
                {
                    int colon = line.IndexOf(':');
                    var deps = colon < 0 ? new string[0] : line.Substring(colon + 1).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    m.bundles[(colon < 0 ? line : line.Substring(0, colon)).Trim()] = deps;
                }
            return m;
        }
        public string[] GetAllAssetBundles() => bundles.Keys.ToArray();
        public string[] GetAllAssetBundlesWithVariant() => bundles.Keys.Where(b => b.Contains('.')).ToArray();
        /// <summary>
        /// The hash comes from the bundle name alone, so it does not change when the bundle's
        /// contents change, unlike Unity's hash, which follows the built content.
        /// </summary>
        public Hash128 GetAssetBundleHash(string assetBundleName) => Hash128.Compute(assetBundleName);
        public string[] GetAllDependencies(string assetBundleName)
        {
            var all = new List<string>();
            void Add(string b) { if (bundles.TryGetValue(b, out var deps)) foreach (var d in deps) if (!all.Contains(d)) { all.Add(d); Add(d); } }
            Add(assetBundleName);
            return all.ToArray();
        }
    }
}
