/*
 * Keeps a static registry of named managers. Each manager is a component on its own GameObject
 * that persists across scene loads, and each one owns a manifest, a map from asset names to bundle
 * names, and download state. Static helpers send asset and bundle requests to whichever manager
 * lists them. A manager must load its platform manifest through Initialize before other bundles
 * can be requested, and it fetches its "prefabs_" and "sizes_" lookup bundles through GetPrefabs
 * and GetSizes. Requests are queued, and at most m_MaxDownloadsInProgress downloads run at once;
 * Update drives the operations and starts the next queued bundle when one finishes. A finished
 * download becomes a reference-counted entry in m_LoadedAssetBundles or an entry in
 * m_DownloadingErrors, and unloading releases the dependencies recorded at load time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    // Controls all dependencies and assetBundle loading logic.
    public partial class AssetBundleManager : MonoBehaviour
    {
        /// <summary>
        /// Returns the existing manager for this name, or creates one on a new GameObject named
        /// after it and keeps that object across scene loads. Repeated calls with the same name
        /// return the same instance until Reset clears the registry.
        /// </summary>
        public static AssetBundleManager createInstance(string name)
        {
            if (instances == null)
            {
                instances = new Dictionary<string, AssetBundleManager>();
            }
            
            if (!instances.ContainsKey(name))
            {
                AssetBundleManager newinst = new GameObject("AssetBundleManager - " + name).AddComponent<AssetBundleManager>();
                newinst.abmName = name;
                DontDestroyOnLoad(newinst.gameObject);
                instances[name] = newinst;
            }
            
            return instances[name];
        }

        /// <summary>
        /// Returns null when no manager has been created yet or none has this name; it never
        /// creates one.
        /// </summary>
        public static AssetBundleManager getInstance(string name)
        {
            AssetBundleManager instance = null;
            if (instances == null)
            {
                return null;
            }
            instances.TryGetValue(name, out instance);
            return instance;
        }

        /// <summary>
        /// The name is lowercased before lookup, so instance prefab maps are only matched by
        /// lowercase keys. Instances are asked in dictionary enumeration order and the first match
        /// wins, so an asset listed by two instances resolves to whichever comes first.
        /// </summary>
        public static string GetAssetBundleNameForAssetName(string assetName)
        {
            assetName = assetName.ToLower();
            
            if (instances == null)
            {
                return null;
            }

            foreach (AssetBundleManager abm in instances.Values)
            {
                string found = abm.GetInstanceAssetBundleNameForAssetName(assetName);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// On first use, builds assetBundleRefs by inverting each instance's asset-to-bundle map
        /// into bundle-to-instance. The built map is then reused unchanged until Reset sets it back
        /// to null, so instances or prefab maps added after the first call are not reflected in it.
        /// </summary>
        public static AssetBundleManager GetABMForAssetBundle(string assetBundleName)
        {
            if (assetBundleRefs == null)
            {
                assetBundleRefs = new Dictionary<string, AssetBundleManager>();
                foreach (AssetBundleManager abm in instances.Values)
                {
                    // Many assets map to the same bundle, so each instance's bundle names are
                    // deduplicated first. A name already claimed by an earlier instance stays with
                    // that instance; the clash is only logged.
                    foreach(string ab in new HashSet<string>(abm.m_AssetBundlePrefabs.Values).ToList())
                    {
                        if (assetBundleRefs.ContainsKey(ab))
                        {
                            // Each Aggregate joins the asset names that one side maps to this
                            // bundle, one per line, so the log shows both sides of the clash.
                            Debug.LogError("Duplicate assetbundle name: \"" + ab + "\"!  One is in " + assetBundleRefs[ab].abmName + " and the other is in " + abm.abmName + ".  This can cause problems.  Using the " + assetBundleRefs[ab].abmName + " version.  \nAssets in " + assetBundleRefs[ab].abmName + " - " + ab + ":  \n" + 
                                assetBundleRefs[ab].m_AssetBundlePrefabs.Where(x => x.Value == ab).Select(x => x.Key).Aggregate ((s, x) => $"{s}\n  {x}") + 
                                "  \nAssets in " + abm.abmName + " - " + ab + ":  \n" +
                                abm.m_AssetBundlePrefabs.Where(x => x.Value == ab).Select(x => x.Key).Aggregate ((s, x) => $"{s}\n  {x}")                             
                            );
                        }
                        else
                        {
                            assetBundleRefs[ab] = abm;
                        }
                    }
                }
            } 

            // Unknown bundle names yield null rather than throwing; callers turn this into an
            // error message or a size of 0.
            if (!assetBundleRefs.ContainsKey(assetBundleName))
            {
                return null;
            }
                      
            return assetBundleRefs[assetBundleName];
        }

        /// <summary>
        /// Returns 0 both for a bundle that no instance lists and for one whose owner has no size
        /// entry, for example before GetSizes has completed.
        /// </summary>
        public static long GetAssetBundleSize(string assetBundle)
        {
            AssetBundleManager abm = GetABMForAssetBundle(assetBundle);
            if (abm == null) { return 0; }
            return abm.GetInstanceAssetBundleSize(assetBundle);
        }

        /// <summary>
        /// The first instance that lists the lowercased asset starts the load, and T only supplies
        /// the type passed to LoadAssetAsync. When no instance knows the asset, the message goes to
        /// onError if one is given, otherwise to the Unity log, and null is returned.
        /// </summary>
        public static AssetBundleLoadAssetOperation GetAsset<T>(string assetName, Action<string> onError)
            where T : UnityEngine.Object
        {
            assetName = assetName.ToLower();
            string bundleName = null;
            AssetBundleLoadAssetOperation op = null;
            foreach (AssetBundleManager abm in instances.Values)
            {
                bundleName = abm.GetInstanceAssetBundleNameForAssetName(assetName);
                if (bundleName != null)
                {
                    op = abm.LoadAssetAsync(bundleName, assetName, typeof(T), onError);
                    break;
                }
            }
            
            // bundleName can only still be null here if no instance matched, because the loop
            // breaks on the first match.
            if (bundleName == null)
            {
                string error = "No asset named \"" + assetName + "\" is known.  Can't download.";
                if (onError != null)
                {
                    onError(error);
                }
                else
                {
                    Debug.LogError(error);
                }
                return null;
            }

            return op;
        }

        /// <summary>
        /// Resolves the owning instance through the cached bundle map; an unknown name is logged
        /// and onStart is never called.
        /// </summary>
        public static void GetAssetBundle(string assetBundleName, Action<AssetBundleLoadOperation> onStart = null)
        {
            AssetBundleManager abm = GetABMForAssetBundle(assetBundleName);
            if (abm == null)
            {
                Debug.LogError("No assetBundle named " + assetBundleName + " was found.  Can't download.");
                return;
            }

            abm.LoadAssetBundle(assetBundleName, onStart);
        }

        /// <summary>
        /// error is set on every path: here from the lookup message, otherwise by the instance,
        /// which leaves it null when the bundle or a dependency is simply not ready yet.
        /// </summary>
        public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error, bool ignoreDependencyRequirement = false)
        {
            AssetBundleManager abm = GetABMForAssetBundle(assetBundleName);
            if (abm == null)
            {
                error = "No assetBundle named " + assetBundleName + " was found.  Can't get loaded assetBundle.";
                return null;
            }

            return abm.GetInstanceLoadedAssetBundle(assetBundleName, out error, ignoreDependencyRequirement);
        }

        /// <summary>
        /// Aborts every tracked operation of every instance and empties their operation lists and
        /// downloading sets. It then unloads all loaded bundles and drops both static maps, so the
        /// next createInstance starts a new registry. The existing GameObjects are not destroyed
        /// here.
        /// </summary>
        public static void Reset()
        {
            if (instances == null) { return; }
            if (instances.Count <= 0) { return; }
            
            foreach(AssetBundleManager abm in instances.Values)
            {
                if (abm.m_InProgressOperations == null) { continue; }
                foreach (AssetBundleLoadOperation op in abm.m_InProgressOperations)
                {
                    op.Abort();
                }
                abm.m_InProgressOperations.Clear();
                abm.m_DownloadingBundles.Clear();
            }
            
            // This must run before instances is set to null, because UnloadAllAssetBundlesExcept
            // enumerates instances.
            UnloadAllAssetBundles();
            assetBundleRefs = null;
            instances = null;                 
        }
        
        // Unload all assetbundles
        public static void UnloadAllAssetBundles()
        {
            // Passes no exceptions and false for unloadAssets, which is handed down unchanged to
            // each bundle's OnUnload.
            UnloadAllAssetBundlesExcept(null, false);
        }
        
        /// <summary>
        /// Unload all AssetBundles, except for any ones listed in exceptions.  
        /// Each exception is parsed by assuming the first part of the string is the instance name, 
        /// and the part after the first semi-colon is assumed to be the asset bundle name.
        /// </summary>
        public static void UnloadAllAssetBundlesExcept(List<string> exceptions, bool unloadAssets)
        {
            Dictionary<string, List<string>> exceptionMap = null;
            if (exceptions != null)
            {
                exceptionMap = new Dictionary<string, List<string>>();
                foreach(string e in exceptions)
                {
                    // Splits on ';' (the first character of the literal). For example,
                    // "menus;bindata" gives key "menus" and name "bindata", and "menus;a;b" keeps
                    // only "a". An entry without a semicolon is warned about and skipped.
                    string[] toks = e.Split(";"[0]);
                    if (toks.Length < 2)
                    {
                        Debug.LogWarning("Unload assetbundle exceptions need to be in the format instance;assetBundleName, like menus;bindata");
                        continue;
                    }
                    
                    string key = toks[0];
                    string name = toks[1];
                    if (!exceptionMap.ContainsKey(key))
                    {
                        exceptionMap[key] = new List<string>();
                    }
                    exceptionMap[key].Add(name);
                }
            }
            
            // An instance without an entry in the map gets a null list, so every one of its loaded
            // bundles is unloaded.
            foreach(AssetBundleManager abm in instances.Values)
            {
                List<string> instanceExceptions = null;
                if (exceptionMap != null && exceptionMap.ContainsKey(abm.abmName))
                {
                    instanceExceptions = exceptionMap[abm.abmName];
                }
            
                abm.UnloadAllExcept(instanceExceptions, unloadAssets);
            }
        }
        
        
        /// <summary>
        /// The keys are copied first because each unload removes entries from m_LoadedAssetBundles
        /// during the loop. Every bundle is force-unloaded together with its dependencies, and keys
        /// removed earlier as dependencies are then skipped because their lookup returns null.
        /// Exceptions only skip the direct call: a listed bundle that is a dependency of another
        /// unloaded bundle still loses one reference.
        /// </summary>
        public void UnloadAllExcept(List<string> exceptions, bool unloadAssets)
        {
            foreach (string abname in new List<string>(m_LoadedAssetBundles.Keys))
            {   
                if (exceptions != null && exceptions.Contains(abname)) { continue; }
                UnloadAssetBundle(abname, unloadAssets, true, true);
            }
        }

        // The base downloading url which is used to generate the full
        // downloading url with the assetBundle names.
        public string BaseDownloadingURL
        {
            // Root prefix for bundle URLs; GetAssetBundleBaseDownloadingURL uses it when no
            // override delegate returns a value, and adds a trailing slash if one is missing.
            get { return m_BaseDownloadingURL; }
            set { m_BaseDownloadingURL = value; }
        }
        
        public string[] ActiveVariants
        {
            // An ordered preference list for RemapVariantName: a variant at a lower index is
            // preferred over one at a higher index.
            get { return m_ActiveVariants; }
            set { m_ActiveVariants = value; }
        }

        // AssetBundleManifest object which can be used to load the dependecies
        // and check suitable assetBundle variants.
        public AssetBundleManifest AssetBundleManifestObject
        {
            set {
                // Setting the manifest also caches the list of every bundle name in it, which
                // WWWForAssetBundle uses to refuse names this manifest does not list.
                m_AssetBundleManifest = value;
                m_AssetBundleNames = m_AssetBundleManifest.GetAllAssetBundles().ToList();
            }
            get { return m_AssetBundleManifest; }
        }

        public LogMode logMode
        {
            // With LogMode.All, Log also writes non-error messages; errors are written in every
            // mode.
            get { return m_LogMode; }
            set { m_LogMode = value; }
        }

        /// <summary>
        /// Every subscriber is asked in invocation order for each URL lookup; the first non-null
        /// result replaces BaseDownloadingURL.
        /// </summary>
        public static event OverrideBaseDownloadingURLDelegate overrideBaseDownloadingURL;

        void Log (LogType logType, string text)
        {
            // Errors are logged in every mode; other log types are logged only when logMode is
            // All.
            if (logType == LogType.Error)
                Debug.LogError("[AssetBundleManager] " + text);
            else if (m_LogMode == LogMode.All)
                Debug.Log("[AssetBundleManager] " + text);
        }

        public void SetSourceAssetBundleDirectory(string path)
        {
            // The path is stored as given, with no platform folder added; the trailing slash is
            // added later, at URL build time.
            BaseDownloadingURL = path;
        }

        public void SetSourceAssetBundleURL(string absolutePath)
        {
            // Builds root + "/" + platform + "/". For example, "bundles" becomes
            // "bundles/<platform>/", and a root that already ends in "/" gets no second slash.
            if (!absolutePath.EndsWith("/"))
            {
                absolutePath += "/";
            }
            BaseDownloadingURL = absolutePath + Utility.GetPlatformName() + "/";
        }

        public void SetDevelopmentAssetBundleServer()
        {
            // Reads the server root from a text asset named AssetBundleServerURL in Resources. If
            // that asset is missing or blank, an error is logged and BaseDownloadingURL is left
            // unchanged.
            TextAsset urlFile = Resources.Load ("AssetBundleServerURL") as TextAsset;
            string dataPath = (urlFile == null) ? null : urlFile.text.Trim();

            if (dataPath == null || dataPath.Length == 0)
            {
                Debug.LogError("Development Server URL could not be found.");
            }
            else
            {
                SetSourceAssetBundleURL(dataPath);
            }
        }

        // Get loaded AssetBundle, only return vaild object when all the dependencies are downloaded successfully.
        public LoadedAssetBundle GetInstanceLoadedAssetBundle(string assetBundleName, out string error, bool ignoreDependencyRequirement = false)
        {
            // A recorded error short-circuits the lookup and is returned through error. The
            // "aborted" marker is returned silently, while any other error is logged again on
            // every call until ClearDownloadError removes it.
            if (m_DownloadingErrors.TryGetValue(assetBundleName, out error))
            {
                if (error != "aborted")
                {
                    Debug.LogError(error);
                }
                return null;
            }

            LoadedAssetBundle bundle = null;
            m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
            if (bundle == null)
                return null;

            // Forced unloads pass true here, so a bundle can be released even while its
            // dependencies are missing or failed.
            if (ignoreDependencyRequirement) { return bundle; }
            
            // No dependencies are recorded, only the bundle itself is required.
            string[] dependencies = null;
            // m_Dependencies only has entries for bundles whose LoadDependencies found at least
            // one dependency.
            if (!m_Dependencies.TryGetValue(assetBundleName, out dependencies))
                return bundle;

            // Make sure all dependencies are loaded
            foreach (var dependency in dependencies)
            {
                // A failed dependency returns null with error set to that dependency's message. A
                // dependency that is still downloading also returns null, but error is left null,
                // so callers can tell waiting apart from failure.
                if (m_DownloadingErrors.TryGetValue(dependency, out error)) {
                    return null;
                }

                // Wait all the dependent assetBundles being loaded.
                LoadedAssetBundle dependentBundle;
                m_LoadedAssetBundles.TryGetValue(dependency, out dependentBundle);
                if (dependentBundle == null) { return null; }
            }

            return bundle;
        }
        
        public void ClearDownloadError(string assetBundleName)
        {
            // BeginDownload calls this before every new attempt, so an earlier failure does not
            // block a retry.
            if (m_DownloadingErrors.ContainsKey(assetBundleName))
            {
                m_DownloadingErrors.Remove(assetBundleName);
            }
        }

        public bool IsAssetBundleLoaded(string assetBundleName)
        {
            // True only once a finished download has been stored. Queued or downloading bundles
            // count as not loaded, and dependencies are not checked.
            return m_LoadedAssetBundles.ContainsKey(assetBundleName);
        }

        public void GetSizes(Action onComplete)
        {
            // Needs this component active, because the work runs as a coroutine. A successful
            // fetch replaces m_AssetBundleSizes; a failed one keeps the previous map. onComplete
            // runs in both cases.
            Debug.Log("Attempting to get sizes: " + abmName + "\nfrom: " + BaseDownloadingURL + "prefabs_" + abmName); 
            StartCoroutine(getAssetBundleSizes($"{BaseDownloadingURL}sizes_{abmName}", (sizes) => {
                if (sizes != null)
                {
                    m_AssetBundleSizes = sizes;
                    Debug.Log(sizes.Aggregate("sizes:\n", (s, x) => $"{s}{x.Key}: {x.Value}\n")); 
                }
                else
                {
                    Debug.Log("null sizes"); 
                }
                
                if (onComplete != null) { onComplete(); } 
            }));
        }
        
        IEnumerator getAssetBundleSizes(string url, Action<Dictionary<string, long>> onComplete)
        {
            // Sends up to five requests, retrying only while a network error occurs; www being
            // null only marks the first pass.
            int retries = 0;
            UnityWebRequest www = null;
            while((www == null || www.isNetworkError) && retries < 5)
            {
                www = UnityWebRequestAssetBundle.GetAssetBundle(url);
                yield return www.SendWebRequest();
                retries++;
            }
            
            // After five failed attempts isNetworkError is still true, so the caller receives
            // null.
            if (www.isNetworkError  
            || www.downloadHandler == null)
            {
                if (onComplete != null) { onComplete(null); }
                yield break;
            }
            
            // Each failure path below reports null instead of a partial result, so callers only
            // test for null.
            AssetBundle assetBundle = (www.downloadHandler as DownloadHandlerAssetBundle).assetBundle;
            if (assetBundle == null)
            {
                if (onComplete != null) { onComplete(null); }
                yield break;
            }
            
            // The lookup bundle is expected to hold a TextAsset named "sizes".
            AssetBundleRequest op = assetBundle.LoadAssetAsync<TextAsset>("sizes");
            yield return op;
            
            TextAsset target = op.asset as TextAsset;
            if (target == null)
            {
                assetBundle.Unload(false);
                www.Dispose();
                if (onComplete != null) { onComplete(null); }
                yield break;                
            }
            
            // The text is deserialized into a map from bundle name to byte count; the bundle is
            // then unloaded with its assets, since only the parsed map is kept.
            Dictionary<string, long> sizes = SingletonWithoutMonoBehaviour<ObjectSerializer<Dictionary<string, long>>>.Instance.GetSerializedObjectFromTextAsset(target);

            assetBundle.Unload(true);
            www.Dispose();
            
            if (sizes == null)
            {
                if (onComplete != null) { onComplete(null); }
                yield break;
            }

            if (onComplete != null) { onComplete(sizes); }
        }
        
        public long GetInstanceAssetBundleSize(string assetBundleName)
        {
            // A missing map or name yields 0. BeginDownload passes that 0 on to the download
            // operation as the bundle's size.
            if (m_AssetBundleSizes == null) { return 0; }
            if (!m_AssetBundleSizes.ContainsKey(assetBundleName)) { return 0; }
            return m_AssetBundleSizes[assetBundleName];            
        }

        public void GetPrefabs(Action onComplete)
        {
            // Fetches "prefabs_<abmName>" the same way as the sizes map. The result feeds every
            // asset-name lookup, so it should be loaded before the first static bundle lookup
            // caches assetBundleRefs. A failure keeps the previous map.
            Debug.Log("Attempting to get prefab: " + abmName + "\nfrom: " + BaseDownloadingURL + "prefabs_" + abmName); 
            StartCoroutine(getAssetBundlePrefabs($"{BaseDownloadingURL}prefabs_{abmName}", (prefabs) => {
                if (prefabs != null)
                {
                    m_AssetBundlePrefabs = prefabs;
                    Debug.Log(prefabs.Aggregate("prefabs:\n", (s, x) => $"{s}{x.Key}: {x.Value}\n")); 
                }
                else
                {
                    Debug.Log("null prefabs"); 
                }
                
                if (onComplete != null) { onComplete(); } 
            }));
        }
        
        IEnumerator getAssetBundlePrefabs(string url, Action<Dictionary<string, string>> onComplete)
        {
            // Works the same as getAssetBundleSizes, but reads a TextAsset named "prefabs" and
            // returns a map from asset name to bundle name.
            int retries = 0;
            UnityWebRequest www = null;
            while((www == null || www.isNetworkError) && retries < 5)
            {
                www = UnityWebRequestAssetBundle.GetAssetBundle(url);
                yield return www.SendWebRequest();
                retries++;
            }
            
            if (www.isNetworkError  
            || www.downloadHandler == null)
            {
                if (onComplete != null) { onComplete(null); }
                yield break;
            }
            
            AssetBundle assetBundle = (www.downloadHandler as DownloadHandlerAssetBundle).assetBundle;
            if (assetBundle == null)
            {
                if (onComplete != null) { onComplete(null); }
                yield break;
            }
            
            AssetBundleRequest op = assetBundle.LoadAssetAsync<TextAsset>("prefabs");
            yield return op;
            
            TextAsset target = op.asset as TextAsset;
            if (target == null)
            {
                assetBundle.Unload(false);
                www.Dispose();
                if (onComplete != null) { onComplete(null); }
                yield break;                
            }
            
            Dictionary<string, string> prefabs = SingletonWithoutMonoBehaviour<ObjectSerializer<Dictionary<string, string>>>.Instance.GetSerializedObjectFromTextAsset(target);
            
            assetBundle.Unload(true);
            www.Dispose();
            
            if (prefabs == null)
            {
                if (onComplete != null) { onComplete(null); }
                yield break;
            }
            
            if (onComplete != null) { onComplete(prefabs); }
        }
        
        /// <summary>
        /// Looks for an exact key match. Returns null until GetPrefabs has stored a map, or when
        /// the name is not in it.
        /// </summary>
        public string GetInstanceAssetBundleNameForAssetName(string assetName)
        {
            if (m_AssetBundlePrefabs == null) { 
                return null; 
            } 
            if (!m_AssetBundlePrefabs.ContainsKey(assetName)) { 
                return null; 
            } 
            return m_AssetBundlePrefabs[assetName]; 
        }

        // Load AssetBundleManifest.
        public AssetBundleLoadManifestOperation Initialize(Action<string> errorCallback = null)
        {
            // The manifest bundle is named after the platform, matching the folder that
            // SetSourceAssetBundleURL appends.
            return InitializeWithManifestName(Utility.GetPlatformName(), errorCallback);
        }

        public AssetBundleLoadManifestOperation InitializeWithManifestName(string manifestAssetBundleName, Action<string> errorCallback = null)
        {
	        // The manifest flag skips the manifest check and dependency loading, and makes
	        // BeginDownload request the bundle without the manifest hash. The operation that reads
	        // the "AssetBundleManifest" asset is tracked so Update drives it.
	        LoadAssetBundle(manifestAssetBundleName, true);
            var operation = new AssetBundleLoadManifestOperation(manifestAssetBundleName, "AssetBundleManifest", typeof(AssetBundleManifest), this, errorCallback);
	        m_InProgressOperations.Add(operation);
	        return operation;
        }

        // Load AssetBundle and its dependencies.
        public void LoadAssetBundle(string assetBundleName, Action<AssetBundleLoadOperation> onStart = null)
        {
            // Other bundles are refused until AssetBundleManifestObject is set.
            LoadAssetBundle(assetBundleName, false, onStart);
        }

        // Load AssetBundle and its dependencies.
        public void LoadAssetBundle(string assetBundleName, bool isLoadingAssetBundleManifest, Action<AssetBundleLoadOperation> onStart = null)
        {
            // Without a manifest, onStart still receives null so the caller gets a callback.
            // Dependencies are requested only when this call newly queues the bundle; a repeat
            // request for a known bundle does not request them again.
            if (!isLoadingAssetBundleManifest && m_AssetBundleManifest == null)
            {
                Debug.LogError("Please initialize AssetBundleManifest by calling AssetBundleManager.Initialize()");
                if (onStart != null) { onStart(null); }
                return;
            }

            // Check if the assetBundle has already been processed.
            bool isAlreadyProcessed = LoadAssetBundleInternal(assetBundleName, isLoadingAssetBundleManifest, onStart);

            // Load dependencies.
            if (!isAlreadyProcessed && !isLoadingAssetBundleManifest)
                LoadDependencies(assetBundleName);
        }

        /// <summary>
        /// Returns null, with a null sendOperation, when the manifest or name list is missing or
        /// this manifest does not list the bundle. If the background queue is currently downloading
        /// this same bundle for this instance's directory, that request and its send operation are
        /// taken over instead of starting a second one. Otherwise the request is versioned by the
        /// manifest hash with a CRC of 0, which lets Unity's cache serve matching versions.
        /// </summary>
        public UnityWebRequest WWWForAssetBundle(string assetBundleName, out AsyncOperation sendOperation)
        {
            sendOperation = null;
            if (m_AssetBundleManifest == null || m_AssetBundleNames == null) { return null; }
            
            if (Singleton<BackgroundDownloadQueue>.Instance != null)
            {
                UnityWebRequest currentDownload = Singleton<BackgroundDownloadQueue>.Instance.currentDownload;
                if (currentDownload != null)
                {
                    GSDownloadQueue item = Singleton<BackgroundDownloadQueue>.Instance.currentDownloadEntry;
                    if (item != null && item.directory == abmName && item.assetbundle == assetBundleName)
                    {
                        return Singleton<BackgroundDownloadQueue>.Instance.TakeOverWWW(out sendOperation);
                    }
                } 
            }
            
            string url = GetAssetBundleBaseDownloadingURL(assetBundleName) + assetBundleName;
            if (m_AssetBundleNames != null && !m_AssetBundleNames.Contains(assetBundleName)) 
            { 
                Debug.LogWarning(abmName + " does not contain assetbundle: " + assetBundleName); 
                return null; 
            }
            return UnityWebRequestAssetBundle.GetAssetBundle(url, m_AssetBundleManifest.GetAssetBundleHash(assetBundleName), 0);
        }

        /// <summary>
        /// Override delegates are tried first. A result without a trailing slash gets one, so a
        /// base of "root/Android" becomes "root/Android/".
        /// </summary>
        protected string GetAssetBundleBaseDownloadingURL(string bundleName)
        {
            string res = null;
            if (overrideBaseDownloadingURL != null)
            {
                foreach (var method in overrideBaseDownloadingURL.GetInvocationList())
                {
                    var omethod = method as OverrideBaseDownloadingURLDelegate;
					res = omethod(bundleName);
                    if (res != null)
                        break;
                }
            }

            if (res == null)
                res = m_BaseDownloadingURL;
            if (!res.EndsWith("/"))
            {
                res += "/";
            }
            return res;
        }

        protected bool UsesExternalBundleVariantResolutionMechanism(string baseAssetBundleName)
        {
            // Always false here, so RemapVariantName never skips variant matching.
            return false;
        }

        protected string RemapVariantName(string assetBundleName)
        {
            // Bundle names have the form base.variant. Among the manifest's variant bundles that
            // share the requested base, it picks the one whose variant comes earliest in
            // m_ActiveVariants. For example, with active variants {"hd","sd"}, "ui.sd" becomes
            // "ui.hd". If none of the matching variants is active, the first listed one is kept
            // and a warning is logged. If no variant bundle shares the base, the name is returned
            // unchanged.
            string[] bundlesWithVariant = new string[0];
            if (m_AssetBundleManifest != null)
            {
                bundlesWithVariant = m_AssetBundleManifest.GetAllAssetBundlesWithVariant();
            }
            
            string[] split = assetBundleName.Split('.');

            string baseName = split[0];

            // Don't modify the name because we want to externally resolve the asset bundle variant
            if(UsesExternalBundleVariantResolutionMechanism(baseName))
                return baseName;

            int bestFit = int.MaxValue;
            int bestFitIndex = -1;
            // Loop all the assetBundles with variant to find the best fit variant assetBundle.
            for (int i = 0; i < bundlesWithVariant.Length; i++)
            {
                string[] curSplit = bundlesWithVariant[i].Split('.');
                string curBaseName = curSplit[0];
                string curVariant = curSplit[1];

                if (curBaseName != baseName)
                    continue;

                // The index in m_ActiveVariants is the preference rank; an inactive variant is
                // ranked at int.MaxValue - 1.
                int found = Array.IndexOf(m_ActiveVariants, curVariant);

                // If there is no active variant found. We still want to use the first
                if (found == -1)
                    found = int.MaxValue - 1;

                // The comparison is strict, so only the first of several inactive candidates, or
                // the first of equal ranks, is kept.
                if (found < bestFit)
                {
                    bestFit = found;
                    bestFitIndex = i;
                }
            }

            // This is only reached with a valid index, because bestFit and bestFitIndex always
            // change together.
            if (bestFit == int.MaxValue - 1)
            {
                Debug.LogWarning("Ambigious asset bundle variant chosen because there was no matching active variant: " + bundlesWithVariant[bestFitIndex]);
            }

            if (bestFitIndex != -1)
            {
                return bundlesWithVariant[bestFitIndex];
            }
	        return assetBundleName;
        }

        // Where we actuall call WWW to download the assetBundle.
        protected bool LoadAssetBundleInternal(string assetBundleName, bool isLoadingAssetBundleManifest, Action<AssetBundleLoadOperation> onStart = null)
        {
            // Already loaded.
            LoadedAssetBundle bundle = null;
            // Returns true when the bundle is already known and false when this call newly queues
            // it. A loaded bundle gains a reference and onStart receives null. A downloading
            // bundle passes its web operation to onStart, or null if none is found. A queued
            // bundle has onStart chained onto its entry for LoadNext to fire. Only the loaded path
            // adds to m_ReferencedCount.
            m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
            if (bundle != null)
            {
                bundle.m_ReferencedCount++;
                if (onStart != null) { onStart(null); }
                return true;
            }
            
            if (m_DownloadingBundles.Contains(assetBundleName))
            {
                if (onStart != null)
                {
                    AssetBundleDownloadFromWebOperation downloadOp = null;
                    foreach(AssetBundleLoadOperation abo in m_InProgressOperations)
                    {
                        // Matches the exact type, so operations of derived types are not picked up
                        // here.
                        if (abo.GetType() == typeof(AssetBundleDownloadFromWebOperation))
                        {
                            AssetBundleDownloadFromWebOperation abdo = abo as AssetBundleDownloadFromWebOperation;
                            if (abdo != null && abdo.assetBundleName == assetBundleName) 
                            {
                                downloadOp = abdo;
                                break;
                            }
                        }
                    }
                    
                    onStart(downloadOp);
                }
                return true;
            }

            foreach(QueuedAssetBundle queued in m_QueuedAssetBundles)
            {
                if (queued.assetBundleName == assetBundleName)
                {
                    // Combines delegates, so every waiter for a queued bundle receives the same
                    // operation when LoadNext starts it.
                    queued.onStart += onStart;
                    return true;
                }
            }
            
            QueuedAssetBundle newBundle = new QueuedAssetBundle();
            newBundle.assetBundleName = assetBundleName;
            newBundle.isLoadingAssetBundleManifest = isLoadingAssetBundleManifest;
            newBundle.onStart = onStart;
            m_QueuedAssetBundles.Enqueue(newBundle);
            
            // If fewer downloads are running than the limit, this one starts at once. Otherwise it
            // waits until Update calls LoadNext after a download finishes.
            if (m_DownloadingBundles.Count < m_MaxDownloadsInProgress) 
            {
                LoadNext();
            }

            return false;
        }
        
        protected void LoadNext()
        {
            // Starts the oldest queued entry and passes its operation, or null, to the entry's
            // callbacks.
            if (m_QueuedAssetBundles.Count == 0) { return; }
            QueuedAssetBundle top = null;
            top = top = m_QueuedAssetBundles.Dequeue();
            Debug.Log("Loading next asset bundle: " + top.assetBundleName);

            AssetBundleDownloadFromWebOperation op = BeginDownload(top.assetBundleName, top.isLoadingAssetBundleManifest);
            if (top.onStart != null) { top.onStart(op); }
            // When no request could be built, for example because the bundle is not in the
            // manifest, it recurses to the next entry, so one bad name does not stall the queue.
            // The recursion ends when the queue is empty.
            if (op == null)
            {
                Debug.Log("BeginDownload returned null for asset bundle: " + top.assetBundleName);
                LoadNext();
            }
        }

        public AssetBundleDownloadFromWebOperation SkipQueueAndDownloadImmediately(string assetBundleName)
        {
            // Skips the queue and the concurrency limit, and does not check whether the bundle is
            // already loaded or downloading.
            Debug.Log("Skipping Queue and Downloading asset bundle: " + assetBundleName + " immediately");
	        return BeginDownload(assetBundleName);
        }

        protected AssetBundleDownloadFromWebOperation BeginDownload(string assetBundleName, bool isLoadingAssetBundleManifest = false)
        {
            // Manifest requests use the bare URL without a version hash; every other bundle goes
            // through WWWForAssetBundle.
            Debug.Log("Beginning download of asset bundle: " + assetBundleName + "\nLoadingAssetBundleManifest state is: " + isLoadingAssetBundleManifest);
            
            string url = GetAssetBundleBaseDownloadingURL(assetBundleName);
            if (url.ToLower().StartsWith("odr://"))
            {
                new ApplicationException("Can't load bundle " + assetBundleName + " through ODR: this Unity version or build target doesn't support it.");
            }
            else if (url.ToLower().StartsWith("res://"))
            {
                new ApplicationException("Can't load bundle " + assetBundleName + " through asset catalog: this Unity version or build target doesn't support it.");
            }

            Debug.Log("Starting elog timer for asset bundle download");
            // The "dl.<name>" timer is ended in ProcessFinishedOperation when this download
            // completes.
            ELog.startTimer("dl." + assetBundleName); 

            UnityWebRequest www = null;
            AsyncOperation sendOperation = null; 
            if (isLoadingAssetBundleManifest) 
            {
                www = UnityWebRequestAssetBundle.GetAssetBundle(url + assetBundleName);
            } 
            else 
            {
                www = WWWForAssetBundle(assetBundleName, out sendOperation);
            }
            // A null request returns before the operation is registered and before the bundle is
            // marked as downloading.
            if (www == null) { return null; }
            long size = GetInstanceAssetBundleSize(assetBundleName);
            // Logs size / 1000 with N0 formatting, so 2,500,000 bytes is shown as "2,500 KB"; the
            // separator depends on culture.
            Debug.Log("<color='green'>downloading: " + abmName + " - " + assetBundleName + " (" + (size / 1000f).ToString("N0") + " KB)</color>\nurl:" + www.url + "\nis manifestFile: " + isLoadingAssetBundleManifest); 
            
            // Clears any old error so this attempt is not short-circuited by a previous failure.
            ClearDownloadError(assetBundleName);
            
            AssetBundleDownloadFromWebOperation operation = new AssetBundleDownloadFromWebOperation(assetBundleName, www, size, this, sendOperation);
            m_InProgressOperations.Add(operation);
            // m_DownloadingBundles holds the names counted against the concurrency limit, and
            // LoadAssetBundleInternal uses it to recognise a download already in flight.
            m_DownloadingBundles.Add(assetBundleName);
            
            // Links each pending full asset load whose asset resolves to this bundle to this
            // download. The asset is resolved through the static lookup, so the first instance
            // that lists the asset decides the bundle name.
            foreach(AssetBundleLoadOperation op in m_InProgressOperations)
            {
                if (op.GetType() == typeof(AssetBundleLoadAssetOperationFull))
                {
                    AssetBundleLoadAssetOperationFull abdo = op as AssetBundleLoadAssetOperationFull;
                    if (GetAssetBundleNameForAssetName(abdo.assetName) == assetBundleName)
                    {
                        abdo.m_downloadOp = operation;
                    }
                }
            }
            
            return operation;
        }

        public bool IsAssetBundleCached(string assetBundleName)
        {
            string baseUrl = GetAssetBundleBaseDownloadingURL(assetBundleName);
            string url = baseUrl + assetBundleName;

            // Checks Unity's cache for this URL and manifest hash; returns false when the manifest
            // is missing.
            return url != null && m_AssetBundleManifest != null && assetBundleName != null && Caching.IsVersionCached(url, m_AssetBundleManifest.GetAssetBundleHash(assetBundleName));
        }

        protected void LoadDependencies(string assetBundleName, Action<AssetBundleLoadOperation> onStart = null)
        {
            // Dependencies are recorded, and requested, only the first time for a given bundle, so
            // repeat calls add no reference counts.
            if (m_AssetBundleManifest == null)
            {
                Debug.LogError("Please initialize AssetBundleManifest by calling AssetBundleManager.Initialize()");
                return;
            }

            // Get dependecies from the AssetBundleManifest object..
            string[] dependencies = AssetBundleDependenciesArray(assetBundleName);
            // GetAllDependencies already includes indirect dependencies, so no recursion is needed
            // here.
            if (dependencies == null)
                return;

            // Record and load all dependencies.
            if (!m_Dependencies.ContainsKey(assetBundleName))
            {
                m_Dependencies[assetBundleName] = dependencies;
                for (int i = 0; i < dependencies.Length; i++)
                    LoadAssetBundleInternal(dependencies[i], false, onStart);
            }
        }

        protected string[] AssetBundleDependenciesArray(string assetBundleName)
        {
            // Each dependency is remapped to the preferred variant. An empty result becomes null,
            // which callers treat as having no dependencies.
            string[] dependencies = m_AssetBundleManifest.GetAllDependencies(assetBundleName);
            if (dependencies.Length == 0) { return null; }

            for (int i = 0; i < dependencies.Length; i++)
                dependencies[i] = RemapVariantName(dependencies[i]);
                        
            return dependencies;
        }

        public List<string> AssetBundleDependencies(string assetBundleName)
        {
            // Returns a list copy, or null when the bundle has no dependencies.
            string[] dependencies = AssetBundleDependenciesArray(assetBundleName);
            if (dependencies == null) { return null; }
            return dependencies.ToList();
        }

        // Unload assetbundle and its dependencies.
        public void UnloadAssetBundle(string assetBundleName, bool unloadAssets, bool forced = false,  bool unloadDependencies = true)
        {
            // Dependencies are always released without force, one reference each, and are then
            // forgotten, so a later reload records them again.
            UnloadAssetBundleInternal(assetBundleName, unloadAssets, forced);
            if (unloadDependencies)
            {
                UnloadDependencies(assetBundleName, unloadAssets, false);
            }
        }

        protected void UnloadDependencies(string assetBundleName, bool unloadAssets, bool forced = false)
        {
            string[] dependencies = null;
            // Removing the entry afterwards means a second unload of the same bundle does not
            // release its dependencies twice.
            if (!m_Dependencies.TryGetValue(assetBundleName, out dependencies))
                return;

            // Loop dependencies.
            foreach (var dependency in dependencies)
            {
                UnloadAssetBundleInternal(dependency, unloadAssets, forced);
            }

            m_Dependencies.Remove(assetBundleName);
        }

        protected void UnloadAssetBundleInternal(string assetBundleName, bool unloadAssets, bool forced = false)
        {
            string error;
            // A forced lookup ignores dependency state. A normal lookup returns null while any
            // dependency is missing or failed, and then nothing is released.
            LoadedAssetBundle bundle = GetInstanceLoadedAssetBundle(assetBundleName, out error, forced);
            if (bundle == null)
                return;

            // The count is decremented even when forced. For example, a count of 2 drops to 1 and
            // the bundle stays loaded; the next unload reaches 0 and unloads it. Forcing unloads
            // at any count and resets the count to 0.
            if (--bundle.m_ReferencedCount == 0 || forced)
            {
                bundle.OnUnload(unloadAssets);
                m_LoadedAssetBundles.Remove(assetBundleName);
                
                if (forced)
                {
                    bundle.m_ReferencedCount = 0;
                }
            }
        }
        
        void Update()
        {
            // Update all in progress operations
            for (int i=0; i< m_InProgressOperations.Count;)
            {
                AssetBundleLoadOperation operation = m_InProgressOperations[i];
                if (operation.Update())
                {
                    i++;
                }
                else
                {
                    m_InProgressOperations.RemoveAt(i);
                    ProcessFinishedOperation(operation);
                    
                    // Each removal may free a slot, so a queued bundle is started at once. Count
                    // is re-read every pass, so an operation that LoadNext adds is also updated in
                    // this frame.
                    if (m_QueuedAssetBundles.Count > 0 && m_DownloadingBundles.Count < m_MaxDownloadsInProgress)
                    {
                        Debug.Log("Asset Bundles remaining: " + m_QueuedAssetBundles.Count); 
                        LoadNext();
                    }
                }
            }
        }
        
        void ProcessFinishedOperation(AssetBundleLoadOperation operation)
        {
            // Only download operations change state; asset and level loads simply leave the list.
            AssetBundleDownloadOperation download = operation as AssetBundleDownloadOperation;
            if (download == null)
                return;

            if (download.error == null)
            {
                LoadedAssetBundle bundle = download.assetBundle;
                // A null bundle with no error is recorded as "aborted" or as a null-bundle
                // message. The bundle is removed from the downloading set, and the method returns
                // before the timer is ended.
                if (bundle == null)
                {
                    // Only the first error for a name is kept, until ClearDownloadError removes
                    // it.
                    if (this.m_DownloadingErrors != null && !this.m_DownloadingErrors.ContainsKey(download.assetBundleName)) {
                        AssetBundleDownloadFromWebOperation downloadWeb = download as AssetBundleDownloadFromWebOperation;
                        bool isAborted = downloadWeb != null && downloadWeb.aborted;
                        // GetInstanceLoadedAssetBundle returns "aborted" without logging it.
                        this.m_DownloadingErrors[download.assetBundleName] = isAborted ? "aborted" : ($"LoadedAssetBundle for {abmName} - {download.assetBundleName} was null");
                        if (m_DownloadingBundles.Contains(download.assetBundleName))
                        {
                            m_DownloadingBundles.Remove(download.assetBundleName);
                        }
                    }
                    return;
                }

                if (m_LoadedAssetBundles.ContainsKey(download.assetBundleName))
                {
                    Debug.LogError($"AssetBundleManager already contains {abmName} - {download.assetBundleName}. Replacing.");
                }
                
                // A duplicate entry is replaced after the error is logged, so the newest download
                // wins.
                m_LoadedAssetBundles[download.assetBundleName] = bundle;
            }
            else
            {
                string error = download.error;
                if (this.m_DownloadingErrors != null && !this.m_DownloadingErrors.ContainsKey(download.assetBundleName)) {
                    // The first failure message for a bundle is kept; later failures are ignored
                    // until the error is cleared.
                    this.m_DownloadingErrors[download.assetBundleName] = string.Format("Failed downloading bundle {0} from {1}: {2}", download.assetBundleName, download.GetSourceURL(), error);
                }
            }

            ELog.endTimer("dl." + download.assetBundleName); 
            Debug.Log("finished: " + download.assetBundleName); 
            // Frees a concurrency slot, which Update then fills from the queue.
            m_DownloadingBundles.Remove(download.assetBundleName);
        }

        // if callback is supplied, it will be called with the error
        public AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, System.Type type, Action<string> errorCallback)
        {
            // Remaps the bundle to the preferred variant.
            Log(LogType.Info, "Loading " + assetName + " from " + assetBundleName + " bundle");
            
            AssetBundleLoadAssetOperation operation = null;
            assetBundleName = RemapVariantName(assetBundleName);
    		
            operation = new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type, this, errorCallback);
            
            // The operation is registered before the bundle is requested, because BeginDownload
            // can run synchronously inside LoadAssetBundle and needs to find this operation to
            // attach its download.
            m_InProgressOperations.Add(operation);
            LoadAssetBundle(assetBundleName);
            
            return operation;
        }

        public List<AssetBundleLoadAssetOperationFull> GetAssetsInProgress(string assetName)
        {
            // Matches the asset name exactly, including case, among the tracked full asset loads.
            List<AssetBundleLoadAssetOperationFull> ret = new List<AssetBundleLoadAssetOperationFull>();
            foreach (AssetBundleLoadOperation op in m_InProgressOperations)
            {
                if (op is AssetBundleLoadAssetOperationFull)
                {
                    AssetBundleLoadAssetOperationFull full = (AssetBundleLoadAssetOperationFull)op;
                    if (full.assetName == assetName)
                    {
                        ret.Add(full);
                    }
                }
            }
            return ret;
        }

        public AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            Log(LogType.Info, "Loading " + levelName + " from " + assetBundleName + " bundle");
            
            AssetBundleLoadOperation operation = null;
            assetBundleName = RemapVariantName(assetBundleName);
            // Here the bundle is requested before the level operation is added, the reverse of
            // LoadAssetAsync.
            LoadAssetBundle(assetBundleName);
            operation = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive, this);
            m_InProgressOperations.Add(operation);
            
            return operation;
        }
    }
}
