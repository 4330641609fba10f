/*
 * Gives the rest of the game a single access point to every AssetBundleManager instance, turning
 * their load and download operations into callbacks, per-frame progress reports and plain return
 * values. Asynchronous requests get an operation from AssetBundleManager, then a coroutine on this
 * component runs that operation and polls it every frame until it finishes. Synchronous loading
 * only reads bundles that are already in memory. The counting and unloading methods walk all
 * manager instances. The batch download tracks each bundle's byte size so it can report progress
 * as a fraction and as byte totals.
 */
using AssetBundles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ABM : Singleton<ABM>
{
    /// <summary>
    /// Hands the request to the manager instance for the given directory and returns its download
    /// operation, so the caller can poll it directly.
    /// </summary>
    public AssetBundleDownloadFromWebOperation SkipQueueAndDownloadAssetBundleImmediately(string directory, string assetBundleName)
    {
        return AssetBundleManager.getInstance(directory).SkipQueueAndDownloadImmediately(assetBundleName);
    }

    /// <summary>
    /// Passes all callbacks through unchanged; completeCallback gets null if the asset could not be
    /// loaded.
    /// </summary>
    public AssetBundleLoadAssetOperation GetPrefabAsync(string prefabName, Action<GameObject> completeCallback, Action<float> progressCallback = null, Action<string> errorCallback = null)
    {
        return this.GetAssetAsync<GameObject>(prefabName, completeCallback, progressCallback, errorCallback);
    }

    public AssetBundleLoadAssetOperation GetTextureAsync(string textureName, Action<Texture> completeCallback)
    {
        return this.GetAssetAsync<Texture>(textureName, completeCallback);
    }

    /// <summary>
    /// The returned operation is discarded, so callers can only learn the result through
    /// completeCallback.
    /// </summary>
    public void GetSpriteAsync(string spriteName, Action<Sprite> completeCallback)
    {
        this.GetAssetAsync<Sprite>(spriteName, completeCallback);
    }

    public AssetBundleLoadAssetOperation GetMaterialAsync(string materialName, Action<Material> completeCallback)
    {
        return this.GetAssetAsync<Material>(materialName, completeCallback);
    }

    /// <summary>
    /// Wraps errorCallback so that an error reported by AssetBundleManager also finishes the
    /// request for the caller: the error goes to the caller's handler, or to the log if there is
    /// none, and then completeCallback receives null.
    /// </summary>
    public AssetBundleLoadAssetOperation GetAssetAsync<T>(string assetName, Action<T> completeCallback, Action<float> progressCallback = null, Action<string> errorCallback = null) where T : UnityEngine.Object
    {
        // The original handler has to be captured before the parameter is reassigned; if the
        // lambda called errorCallback itself, it would call itself forever.
        var userErrorCallback = errorCallback;
        errorCallback = (error) => {
            if (userErrorCallback != null) { userErrorCallback(error); }
            else { Debug.LogError("Error during GetAssetAsync for " + assetName + ": " + error); }
            if (completeCallback != null) { completeCallback(null); }
        };

        AssetBundleLoadAssetOperation request = AssetBundleManager.GetAsset<T>(assetName, errorCallback);
        // A null request returns without starting a coroutine, so the caller only hears back if
        // AssetBundleManager invoked the wrapped errorCallback.
        if (request == null)
        {
            return null;
        }

        Debug.Log("GetAssetAsync() assetName = " + assetName);
        // The same request is returned right away, so the caller can also watch IsDone and
        // Progress while the coroutine delivers the asset.
        StartCoroutine(GetAssetAsyncCoroutine<T>(request, completeCallback, progressCallback, assetName));
        return request;
    }

    /// <summary>
    /// Runs the operation, reports its progress once per frame until it is done, then passes the
    /// typed asset, which may be null, to completeCallback.
    /// </summary>
    private IEnumerator GetAssetAsyncCoroutine<T>(AssetBundleLoadAssetOperation request,
                                                  Action<T> completeCallback,
                                                  Action<float> progressCallback = null,
                                                  string assetName = "") where T : UnityEngine.Object
    {
        Debug.Log("GetAssetAsyncCoroutine T = " + typeof(T) + " assetName = " + assetName);

        if(request == null)
        {
            Debug.Log("request == null");
            if (completeCallback != null) { completeCallback(null); }
            else { Debug.Log("completeCallback is null"); }
            yield break;
        }

        Debug.Log("StartCoroutine(request)");
        // The operation runs as its own coroutine rather than being yielded, and this coroutine
        // polls it alongside. progressCallback therefore fires only while the request is
        // unfinished and may never see the final value.
        StartCoroutine(request);

        while (!request.IsDone())
        {
            if (progressCallback != null)
            {
                progressCallback(request.Progress());
            }
            yield return null;
        }

        Debug.Log("request IsDone assetName = " + assetName);

        // A missing or wrongly typed asset is only logged; the callback still runs, with null.
        T asset = request.GetAsset<T>();

        if (asset == null)
        {
            Debug.Log("T asset = request.GetAsset<T>() => asset is null");
        }

        if (completeCallback != null)
        {
             completeCallback(asset);  
        }
        else
        {
            Debug.Log("completeCallback is null");
        }
              
    }

    /// <summary>
    /// Counts only bundles currently downloading, not queued ones. A manager whose downloads are
    /// all queued makes this return false.
    /// </summary>
    public Boolean areDownloadsInProgress()
    {
        if (AssetBundleManager.instances == null) { return false; }
        foreach(AssetBundleManager abm in AssetBundleManager.instances.Values)
        {
            if (abm.m_DownloadingBundles != null && abm.m_DownloadingBundles.Count > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Works only when the bundle is already loaded; it never starts a download and returns null in
    /// every other case.
    /// </summary>
    public T loadAsset<T>(string assetName) where T : UnityEngine.Object
    {            
        // Make sure that the assetName is lowercase, because all of the assetbundles have lowercased names
        assetName = assetName.ToLower();

        // Looks up the owning bundle using the lowercased name.
        string assetBundleName = AssetBundleManager.GetAssetBundleNameForAssetName(assetName);

        //make sure that the name isnt null
        if (assetBundleName == null)
        {
            return null;
        }

        string error;

        LoadedAssetBundle assetBundle = AssetBundleManager.GetLoadedAssetBundle(assetBundleName, out error);

        //if that assetbundle wasn't already loaded, there will be an error, else assetBundle should be able to get the asset out of it
        if (assetBundle == null)
        {
            // A null bundle with no error message returns null silently.
            if (error != null)
            {
                Debug.LogError(error);
            }
            return null;
        }
       
        //make sure the AssetBundle isn't null
        var currentAssetBundle = assetBundle.m_AssetBundle;
        // A LoadedAssetBundle entry can exist without an AssetBundle inside it, which also yields
        // null.
        if(currentAssetBundle == null)
        {
            return null;
        }

        
        //load the asset itself
        T returnAsset = currentAssetBundle.LoadAsset<T>(assetName);
       
        return returnAsset;
    }
    
    ///<summary>Returns the total number of individual bundles being downloaded and queued (subject to max number of concurrent downloads).</summary>
    public int getNumDownloadsInProgress()
    {
        if (AssetBundleManager.instances == null) { return 0; }
        int totalDownloads = 0;
        // Queued bundles are added only for managers with at least one active download. For
        // example, 2 downloading and 3 queued gives 5, but 0 downloading and 4 queued adds
        // nothing.
        foreach (AssetBundleManager abm in AssetBundleManager.instances.Values)
        {
            if (abm.m_DownloadingBundles != null && abm.m_DownloadingBundles.Count > 0)
            {
                totalDownloads += abm.m_DownloadingBundles.Count;
                totalDownloads += abm.m_QueuedAssetBundles.Count;
            }
        }
        return totalDownloads;
    }

    /// <summary>
    /// Unloads an assetBundle from memory, whether or not the physical files have been downloaded
    /// </summary>
    /// <param name="name"></param>
    /// <param name="unloadAssets"></param>
    /// <param name="forced"></param>
    /// <param name="unloadDependencies"></param>
    public void unloadAssetBundle(string name, bool unloadAssets = false, bool forced = false, bool unloadDependencies = true)
    {
        // Sends the same name and flags to every manager instance, leaving each manager to decide
        // whether the name is one of its bundles.
        foreach(AssetBundleManager abm in AssetBundleManager.instances.Values)
        {
            abm.UnloadAssetBundle(name, unloadAssets, forced, unloadDependencies);
        }
    }

    /// <summary>
    /// Unloads an assetBundle from memory - pass in the name of the prefab that was loaded from the assetBundle
    /// </summary>
    /// <param name="prefabName"></param>
    /// <param name="unloadAssets"></param>
    /// <param name="forced"></param>
    /// <param name="unloadDependencies"></param>
    public void unloadPrefabsAssetBundle(string prefabName, bool unloadAssets = false, bool forced = false, bool unloadDependencies = true)
    {
        if (prefabName == null) { return; }
        // Translates the prefab name into its bundle name before unloading, so callers never need
        // to know bundle names.
        string assetBundleName = AssetBundleManager.GetAssetBundleNameForAssetName(prefabName);
        if (assetBundleName == null)
        {
            Debug.LogError("Trying to unload the assetBundle for the prefab " + prefabName + ", but no assetBundle exists for that.");
            return;
        }
        foreach (AssetBundleManager abm in AssetBundleManager.instances.Values)
        {
            abm.UnloadAssetBundle(assetBundleName, unloadAssets, forced, unloadDependencies);
        }
    }

    /// <summary>
    /// Unloads the assetBundles from memory - pass in the names of the prefabs that were loaded from the assetBundles
    /// </summary>
    /// <param name="prefabNames"></param>
    public void unloadPrefabsAssetBundle(List<string> prefabNames)
    {
        // Each prefab is unloaded with the default flags: assets kept, not forced, dependencies
        // unloaded. Null names return early inside the single-name overload.
        foreach(string prefabName in prefabNames)
        {
            unloadPrefabsAssetBundle(prefabName);
        }
    }

    /// <summary>
    /// Unloads all assetBundles from memory
    /// </summary>
    public void unloadAllAssetBundles()
    {
        AssetBundleManager.UnloadAllAssetBundles();
    }

    /// <summary>
    /// Unloads all assetBundles from memory, with the exception of those in the exceptions list.
    /// </summary>
    /// <param name="exceptions"></param>
    /// <param name="unloadAssets"></param>
    public void unloadAllAssetBundlesExcept(List<string> exceptions, bool unloadAssets = false)
    {
        AssetBundleManager.UnloadAllAssetBundlesExcept(exceptions, unloadAssets);
    }
    
    /// <summary>
    /// Gets the assetbundle names of the bundles that contain these prefabs. (If the level has yet to be downloaded, this function will not be able to return those assetbundles until the download has finished.)
    /// </summary>
    /// <param name="prefabNames"></param>
    /// <param name="includeDependencies"></param>
    /// <returns></returns>
    public List<string> GetAssetBundleNamesForPrefabNames(List<string> prefabNames, bool includeDependencies = true)
    {
        // The HashSet makes sure a dependency shared by several prefabs appears only once. The
        // list built from it has no guaranteed order.
        HashSet<string> assetBundleNames = new HashSet<string>();
        foreach (string prefabName in prefabNames)
        {
            // Null names and names with no known bundle are skipped without any message.
            if (prefabName == null) { continue; }
            string assetBundleName = AssetBundleManager.GetAssetBundleNameForAssetName(prefabName);
            if (assetBundleName == null) { continue; }
            AssetBundleManager abm = AssetBundleManager.GetABMForAssetBundle(assetBundleName);
            if (includeDependencies)
            {
                // Dependencies are added before the bundle itself, but the set does not keep that
                // order.
                List<string> dependencies = abm.AssetBundleDependencies(assetBundleName);
                if (dependencies != null)
                {
                    foreach (string dependency in dependencies)
                    {
                        assetBundleNames.Add(dependency);
                    }
                }
            }
            assetBundleNames.Add(assetBundleName);
        }
        return assetBundleNames.ToList();
    }

    /// <summary>
    /// Downloads all the assetbundles of the given name.
    /// </summary>
    /// <param name="assetBundleNames"></param>
    /// <param name="onProgress">Called every frame in the downloading loop.</param>
    /// <param name="onCompleteEach">Called when each assetbundle finishes downloading.</param>
    /// <param name="onCompleteTotal">Called when the whole batch has finished.</param>
    /// <param name="onBytesUpdate">Called every frame in the downloading loop, and gives you two longs representing progress in bytes/totalBytes.</param>
    public void batchDownloadAssetBundles(List<string> assetBundleNames, Action<float> onProgress = null, Action<string, AssetBundle> onCompleteEach = null, Action onCompleteTotal = null, Action<long, long> onBytesUpdate = null)
    {
        // Starts the batch and returns immediately; results arrive only through the callbacks.
        StartCoroutine(batchDownloadAssetBundlesCoroutine(assetBundleNames, onProgress, onCompleteEach, onCompleteTotal, onBytesUpdate));
    }
    public IEnumerator batchDownloadAssetBundlesCoroutine(List<string> assetBundleNames, Action<float> onProgress = null, Action<string, AssetBundle> onCompleteEach = null, Action onCompleteTotal = null, Action<long, long> onBytesUpdate = null)
    {
        // remaining holds the names that have not yet been reported through onCompleteEach, ops
        // holds the operations still running, and bytes holds each bundle's size for the progress
        // maths.
        List<string> remaining = new List<string>(assetBundleNames);
        Dictionary<string, AssetBundleLoadOperation> ops = new Dictionary<string, AssetBundleLoadOperation>();
        Dictionary<string, long> bytes = new Dictionary<string, long>(assetBundleNames.Count);

        long bytesCompleted = 0;
        long totalBytes = 0;

        foreach (string assetBundleName in assetBundleNames)
        {
            AssetBundleManager abm = AssetBundleManager.GetABMForAssetBundle(assetBundleName);
            // A bundle that no manager knows about is reported at once with a null AssetBundle and
            // adds nothing to totalBytes.
            if (abm == null)
            {
                remaining.Remove(assetBundleName);
                if (onCompleteEach != null)
                {
                    onCompleteEach(assetBundleName, null);
                }
                continue;
            }
            bytes[assetBundleName] = abm.GetInstanceAssetBundleSize(assetBundleName);
            totalBytes += bytes[assetBundleName];
            AssetBundleManager.GetAssetBundle(assetBundleName,
                (AssetBundleLoadOperation op) => 
                {
                    // A download operation's own bundle name takes priority as the key, so the
                    // dictionaries are keyed by the name that operation reports.
                    string localName = assetBundleName;
                    AssetBundleDownloadFromWebOperation downloadOp = op as AssetBundleDownloadFromWebOperation;
                    if (downloadOp != null)
                    {
                        localName = downloadOp.assetBundleName;
                    }
                    if (op != null)
                    {
                        ops[localName] = op;
                    }
                    else
                    {
                        // A null operation is treated as nothing left to fetch. The bundle's full
                        // size counts as completed at once, and whatever is already loaded, or
                        // null, is reported.
                        bytesCompleted += bytes[localName];
                        string error;
                        LoadedAssetBundle lab = AssetBundleManager.GetLoadedAssetBundle(localName, out error);
                        AssetBundle ab = null;
                        if (lab != null) { ab = lab.m_AssetBundle; }
                        if (onCompleteEach != null)
                        {
                            onCompleteEach(localName, ab);
                        }
                        remaining.Remove(localName);
                    }
                });
        }


        // The loop also ends once no manager reports active downloads, even if names remain; those
        // are handled by the fallback after the loop.
        while (remaining.Count > 0 && areDownloadsInProgress())
        {
            long progressBytes = 0;

            foreach (string assetBundleName in assetBundleNames)
            {
                // Bundles already reported are skipped, so each finished operation is counted and
                // reported only once.
                if (!remaining.Any(x => x == assetBundleName))
                {
                    continue;
                }
                long totalBundleBytes = bytes[assetBundleName];
                if (ops.ContainsKey(assetBundleName))
                {
                    AssetBundleLoadOperation abop = ops[assetBundleName];
                    // A finished operation adds its bundle's full size to bytesCompleted and
                    // leaves both ops and remaining before its callback runs.
                    if (abop.IsDone())
                    {
                        bytesCompleted += totalBundleBytes;
                        ops.Remove(assetBundleName);
                        remaining.Remove(assetBundleName);
                        // Only web download operations expose an AssetBundle here; any other
                        // finished operation is reported with null.
                        AssetBundleDownloadFromWebOperation abdop = abop as AssetBundleDownloadFromWebOperation;
                        AssetBundle assetBundle = null;
                        if (abdop != null)
                        {
                            if (abdop.assetBundle != null)
                            {
                                assetBundle = abdop.assetBundle.m_AssetBundle;
                            }
                            else
                            {
                                Debug.LogError("download of " + abdop.assetBundleName + " was null");
                            }
                        }
                        if (onCompleteEach != null)
                        {
                            onCompleteEach(assetBundleName, assetBundle);
                        }
                    }
                    else
                    {
                        // Partial bytes are rounded to the nearest whole byte. For example, a
                        // 1000-byte bundle at progress 0.4236 gives 423.6 + 0.5 = 424.1, which
                        // truncates to 424.
                        progressBytes += (long)(totalBundleBytes * abop.Progress()+.5f);
                    }
                }
            }
            
            // For example, 1000 bytes completed plus 500 bytes in progress out of 3000 gives 0.5.
            // If totalBytes is zero, the float division yields NaN or infinity rather than an
            // exception.
            float progress = (float)(bytesCompleted + progressBytes) / (float)totalBytes;

            if (onProgress != null)
            {
                onProgress(progress);
            }

            if (onBytesUpdate != null)
            {
                onBytesUpdate(bytesCompleted + progressBytes, totalBytes);
            }
           

            yield return null;
        }

        // Names still pending after the loop are still reported through onCompleteEach, with
        // whatever is loaded at that moment, which may be null.
        foreach(string unloadedName in remaining)
        {
            Debug.LogWarning("Assetbundle was trying to be loaded but fell through the cracks: " + unloadedName);
            string error;
            LoadedAssetBundle lab = AssetBundleManager.GetLoadedAssetBundle(unloadedName, out error);
            AssetBundle ab = null;
            if (lab != null) { ab = lab.m_AssetBundle; }
            if (onCompleteEach != null)
            {
                onCompleteEach(unloadedName, ab);
            }
        }

        // remaining is cleared only after the loop over it has finished, because changing a List
        // during foreach throws.
        remaining.Clear();

        // Runs after all per-bundle callbacks, even if the download loop never ran.
        if (onCompleteTotal != null)
        {
            onCompleteTotal();
        }
    }
    
}
