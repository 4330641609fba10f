/*
 * Finds and loads assets by name across three asset bundle managers and the streaming bundle
 * manager. Each manager ships a prefab-list bundle holding an asset-to-bundle table. Initialize
 * starts loading those bundles, and IsInitialized is then polled until it turns them into lookup
 * maps. The lookup and load methods check the streaming bundles first, except LoadBundleForAsset
 * and LoadAssetAsyncSlow, which skip them. Otherwise they resolve the owning manager and bundle
 * through GetManagerAndBundleName. Every manager is searched in ABM_NAMES order, so the first
 * manager listing a name wins.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

public static class DMBundleUtil
{
    public static readonly string ABM_MENUS = "menus";
    public static readonly string ABM_MENUS_BUNDLE = "prefabs_menus";

    public static readonly string ABM_ENV = "environments";
    public static readonly string ABM_ENV_BUNDLE = "prefabs_environments";

    public static readonly string ABM_CHAR = "characters";
    public static readonly string ABM_CHAR_BUNDLE = "prefabs_characters";

    /// <summary>
    /// ABM_NAMES and ABM_PREFABS_BUNDLE are parallel arrays: index i pairs a manager with its
    /// prefab-list bundle, so both must keep the same order and length.
    /// </summary>
    public static readonly string[] ABM_NAMES = new string[]
    {
        ABM_MENUS,
        ABM_ENV,
        ABM_CHAR,
    };

    public static readonly string[] ABM_PREFABS_BUNDLE = new string[]
    {
        ABM_MENUS_BUNDLE,
        ABM_ENV_BUNDLE,
        ABM_CHAR_BUNDLE,
    };

    /// <summary>
    /// Per manager, maps asset name to the name of the bundle holding it, as read from that
    /// manager's prefab list.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> s_AssetBundlePrefabs = new Dictionary<string, Dictionary<string, string>>(ABM_NAMES.Length);
    /// <summary>
    /// Inverse of s_AssetBundlePrefabs: per manager, maps bundle name to the set of asset names it
    /// holds.
    /// </summary>
    private static Dictionary<string, Dictionary<string, HashSet<string>>> s_AssetBundles = new Dictionary<string, Dictionary<string, HashSet<string>>>(ABM_NAMES.Length);

    /// <summary>
    /// Core.ABMs.Get must return an existing manager for each name, so the per-manager Create
    /// methods have to run first. Loading is only requested here, and the maps stay empty until
    /// IsInitialized fills them.
    /// </summary>
    public static void Initialize()
    {
        s_AssetBundlePrefabs.Clear();
        s_AssetBundles.Clear();

        for (int i = 0; i < ABM_NAMES.Length; ++i)
        {
            string abmName = ABM_NAMES[i];
            Core.ABMs.Get(abmName).LoadBundle(ABM_PREFABS_BUNDLE[i], true, true);
        }
    }

    /// <summary>
    /// Meant to be polled. It returns false while the managers are not initialized, or while any
    /// manager that is not yet mapped lacks its loaded prefab-list bundle. Managers already in the
    /// map are skipped, which keeps repeat calls cheap and avoids duplicate-key exceptions from
    /// Add.
    /// </summary>
    public static bool IsInitialized()
    {
        if (!Core.ABMs.Initialized())
        {
            return false;
        }

        for (int i = 0; i < ABM_NAMES.Length; i++)
        {
            string abmName = ABM_NAMES[i];
            if (s_AssetBundlePrefabs.ContainsKey(abmName))
            {
                continue;
            }

            string abmPrefabsBundle = ABM_PREFABS_BUNDLE[i];
            if (!Core.ABMs.Exists(abmName) || !Core.ABMs.Get(abmName).IsAssetBundleLoaded(abmPrefabsBundle))
            {
                return false;
            }

            TextAsset prefabList = Core.ABMs.Get(abmName).LoadAsset<TextAsset>(abmPrefabsBundle, "prefabs");
            // If the prefab list is absent, that manager gets no entry, yet the method can still
            // return true. The next call tries that manager again.
            if (prefabList != null)
            {
                s_AssetBundlePrefabs.Add(abmName, Core.AssetBundleUtil.Deserialize<Dictionary<string, string>>(prefabList));
                s_AssetBundles.Add(abmName, new Dictionary<string, HashSet<string>>());

                // Builds the inverse map. For example, a list {"A":"b1","B":"b1"} gives
                // s_AssetBundles[manager]["b1"] = {A, B}.
                foreach (KeyValuePair<string, string> prefabBundleNamePair in s_AssetBundlePrefabs[abmName])
                {
                    if (!s_AssetBundles[abmName].ContainsKey(prefabBundleNamePair.Value))
                    {
                        s_AssetBundles[abmName].Add(prefabBundleNamePair.Value, new HashSet<string>());
                    }

                    s_AssetBundles[abmName][prefabBundleNamePair.Value].Add(prefabBundleNamePair.Key);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Indexes s_AssetBundlePrefabs directly, so every manager must already have an entry. A
    /// missing one throws KeyNotFoundException rather than returning false.
    /// </summary>
    public static bool AssetExists(string assetName)
    {
        for (int i = 0; i < ABM_NAMES.Length; i++)
        {
            string abmName = ABM_NAMES[i];
            string bundleName = null;
            if (s_AssetBundlePrefabs[abmName].TryGetValue(assetName, out bundleName))
            {
                return true;
            }
        }

        // Falls back to the streaming bundles only after no manager lists the asset.
        if (!string.IsNullOrEmpty(Core.StreamingBundlesManager.Instance.GetBundleNameForAsset(assetName)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The out set is the stored HashSet itself, so changing it changes the lookup map. On failure,
    /// assetNames is null and managerName is Str.EMPTY.
    /// </summary>
    public static bool GetAssetNames(string bundleName, out HashSet<string> assetNames, out string managerName)
    {
        for (int i = 0; i < ABM_NAMES.Length; i++)
        {
            string abmName = ABM_NAMES[i];

            Dictionary<string, HashSet<string>> bundles = null;
            if (s_AssetBundles.TryGetValue(abmName, out bundles))
            {
                if (bundles.TryGetValue(bundleName, out assetNames))
                {
                    managerName = abmName;
                    return true;
                }
            }
        }

        assetNames = null;
        managerName = Str.EMPTY;
        return false;
    }

    /// <summary>
    /// Uses TryGetValue, so managers that have not been mapped yet are skipped rather than
    /// throwing. Both out values are Str.EMPTY when no manager lists the asset.
    /// </summary>
    private static bool GetManagerAndBundleName(string assetName, out string bundleName, out string managerName)
    {
        for (int i = 0; i < ABM_NAMES.Length; i++)
        {
            string abmName = ABM_NAMES[i];

            Dictionary<string, string> prefabBundleNamePairs = null;
            if (s_AssetBundlePrefabs.TryGetValue(abmName, out prefabBundleNamePairs))
            {
                string assetBundleName = null;
                if (prefabBundleNamePairs.TryGetValue(assetName, out assetBundleName))
                {
                    managerName = abmName;
                    bundleName = assetBundleName;
                    return true;
                }
            }
        }

        managerName = Str.EMPTY;
        bundleName = Str.EMPTY;
        return false;
    }

    /// <summary>
    /// A streaming bundle name takes priority. When nothing matches, it logs an error and returns
    /// Str.EMPTY.
    /// </summary>
    public static string GetBundleNameForAsset(string assetName)
    {
        string sceneBundleName = Core.StreamingBundlesManager.Instance.GetBundleNameForAsset(assetName);
        if (!string.IsNullOrEmpty(sceneBundleName))
        {
            return sceneBundleName;
        }

        string managerName = Str.EMPTY;
        string bundleName = Str.EMPTY;
        if (!GetManagerAndBundleName(assetName, out bundleName, out managerName))
        {
            Debug.LogError(Str.Build("DMBundleUtil.GetBundleNameForAsset() Could not find bundle name for asset ", assetName));
        }
        return bundleName;
    }

    /// <summary>
    /// Assets in streaming bundles count as loaded without further checks. Otherwise it asks the
    /// owning manager whether the mapped bundle is loaded.
    /// </summary>
    public static bool IsAssetsBundleLoaded(string assetName)
    {
        string sceneBundleName = Core.StreamingBundlesManager.Instance.GetBundleNameForAsset(assetName);
        if (!string.IsNullOrEmpty(sceneBundleName))
        {
            return true;
        }

        string managerName = Str.EMPTY;
        string bundleName = Str.EMPTY;
        if (!GetManagerAndBundleName(assetName, out bundleName, out managerName))
        {
            Debug.LogError(Str.Build("DMBundleUtil.IsAssetsBundleLoaded() Could not find bundle name for asset ", assetName));
            return false;
        }

        return Core.ABMs.Get(managerName).IsAssetBundleLoaded(bundleName);
    }

    /// <summary>
    /// Ignores the streaming bundles entirely. Returns true once the load is requested, not once it
    /// has finished.
    /// </summary>
    public static bool LoadBundleForAsset(string assetName)
    {
        string managerName = Str.EMPTY;
        string bundleName = Str.EMPTY;
        if (!GetManagerAndBundleName(assetName, out bundleName, out managerName))
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadBundleForAsset() Could not find bundle name for asset ", assetName));
            return false;
        }

        Core.ABMs.Get(managerName).LoadBundle(bundleName, false, true);
        return true;
    }

    /// <summary>
    /// Synchronous load. Streaming bundles take priority. A manager load that yields null still
    /// returns null, but only after the assert reports it.
    /// </summary>
    public static T LoadAsset<T>(string assetName) where T : UnityEngine.Object
    {
        if (s_AssetBundlePrefabs == null)
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadAsset() Not initialized"));
            return null;
        }

        string sceneBundleName = Core.StreamingBundlesManager.Instance.GetBundleNameForAsset(assetName);
        if (!string.IsNullOrEmpty(sceneBundleName))
        {
            Debug.LogFormat("<color=maroon>Loading asset from streaming bundle {0}: {1}</color>", sceneBundleName, assetName);
            T sceneAsset = Core.StreamingBundlesManager.Instance.LoadAsset<T>(sceneBundleName, assetName);

            return sceneAsset;
        }

        string managerName = Str.EMPTY;
        string bundleName = Str.EMPTY;
        if (!GetManagerAndBundleName(assetName, out bundleName, out managerName))
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadAsset() Could not find bundle name for asset ", assetName));
            return null;
        }

        T asset = Core.ABMs.Get(managerName).LoadAsset<T>(bundleName, assetName);
        Debug.Assert(asset != null, Str.Build("DMBundleUtil.LoadAsset() Failed to load ", assetName, " from ", bundleName));
        return asset;

    }

    /// <summary>
    /// Returns a handle rather than an asset, and returns null when the name cannot be resolved.
    /// The streaming and manager paths return handles from different sources.
    /// </summary>
    public static BundleAssetHandle<T> LoadAssetAsync<T>(string assetName) where T : UnityEngine.Object
    {
        if (s_AssetBundlePrefabs == null)
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadAssetAsync() Not initialized"));
            return null;
        }

        string sceneBundleName = Core.StreamingBundlesManager.Instance.GetBundleNameForAsset(assetName);
        if (!string.IsNullOrEmpty(sceneBundleName))
        {
            Debug.LogFormat("<color=maroon>Loading asset from streaming bundle {0}: {1}</color>", sceneBundleName, assetName);
            BundleAssetHandle<T> sceneHandle = Core.StreamingBundlesManager.Instance.LoadAssetAsync<T>(sceneBundleName, assetName);
            return sceneHandle;
        }

        string managerName = Str.EMPTY;
        string bundleName = Str.EMPTY;
        if (!GetManagerAndBundleName(assetName, out bundleName, out managerName))
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadAssetAsync() Could not find bundle name for asset ", assetName));
            return null;
        }

        BundleAssetHandle<T> assetHandle = Core.ABMs.Get(managerName).LoadAssetAsync<T>(bundleName, assetName, string.Empty, false);
        return assetHandle;
    }

    /// <summary>
    /// Unlike LoadAssetAsync, it does not consult the streaming bundles, so assets found only there
    /// fail to resolve.
    /// </summary>
    public static BundleAssetHandleAsync<T> LoadAssetAsyncSlow<T>(string assetName) where T : UnityEngine.Object
    {
        if (s_AssetBundlePrefabs == null)
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadAssetAsyncSlow() Not initialized"));
            return null;
        }

        string managerName = Str.EMPTY;
        string bundleName = Str.EMPTY;
        if (!GetManagerAndBundleName(assetName, out bundleName, out managerName))
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadAssetAsyncSlow() Could not find bundle name for asset ", assetName));
            return null;
        }

        BundleAssetHandleAsync<T> assetHandle = Core.ABMs.Get(managerName).LoadAssetAsyncSlow<T>(bundleName, assetName, false);
        return assetHandle;
    }

    /// <summary>
    /// Loads a scene asynchronously by asset name. The streaming bundle takes priority, and
    /// otherwise the owning manager's LoadSceneAsync is used.
    /// </summary>
    public static BundleLevelHandle LoadLevelAsync(string assetName)
    {
        if (s_AssetBundlePrefabs == null)
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadLevelAsync() Not initialized"));
            return null;
        }

        string sceneBundleName = Core.StreamingBundlesManager.Instance.GetBundleNameForAsset(assetName);
        if (!string.IsNullOrEmpty(sceneBundleName))
        {
            BundleLevelHandle sceneHandle = Core.StreamingBundlesManager.Instance.LoadSceneAsync(sceneBundleName, assetName);
            return sceneHandle;
        }

        string managerName = Str.EMPTY;
        string bundleName = Str.EMPTY;
        if (!GetManagerAndBundleName(assetName, out bundleName, out managerName))
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadLevelAsync() Could not find bundle name for asset ", assetName));
            return null;
        }

        BundleLevelHandle levelHandle = Core.ABMs.Get(managerName).LoadSceneAsync(bundleName, assetName);
        return levelHandle;
    }
}
