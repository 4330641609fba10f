/*
 * Downloads asset bundles with UnityWebRequest for one named manager and tracks each bundle as
 * queued, downloading, loaded or failed. Callers take a numbered hold through LoadBundle,
 * LoadAssetAsync or LoadAssetAsyncSlow and return it through ReleaseBundle. The handles in
 * BundleHandles poll back through IBundleSource until the bundle settles. Each frame, Update
 * collects finished requests, then starts queued ones up to the slot count, taking the wanted
 * queue before the background queue. Initialize supplies the byte sizes used for progress, and
 * ABMs keeps the managers by name, holds the background switches and sums their progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Core
{
    /// <summary>
    /// One asset bundle manager, for the bundles under one base URL (menus, environments,
    /// characters). Bundles are downloaded a few at a time: the ones wanted now (loads and required
    /// bundles) first, then, while ABMs allow it, the ones queued for background download. A loaded
    /// bundle stays in while any load holds it, or for good when it was loaded as persistent.
    /// </summary>
    public class ABM : MonoBehaviour, IBundleSource
    {
        /// <summary>
        /// While queued or downloading, a bundle has a null assetBundle; request is non-null only
        /// while downloading; error is set by a failed download and cleared only when LoadBundle
        /// queues the bundle again.
        /// </summary>
        private class Bundle
        {
            public string name;
            public AssetBundle assetBundle;
            public UnityWebRequest request;
            public bool persistent;
            /// <summary>
            /// Stays true after a release unloads the bundle, which stops SetBundleRequired and
            /// AddBundleToDownloadQueue from fetching it again; only LoadBundle reloads it.
            /// </summary>
            public bool downloaded;
            public string error;
            public readonly HashSet<int> holds = new HashSet<int>();
        }

        private string m_Name;
        private string m_BaseURL = string.Empty;
        private bool m_Initialized;
        private bool m_SimulationAllowed;
        private int m_DownloadSlots = 1;
        /// <summary>
        /// Holds count up from 1 across all bundles of this manager and are not reused, so a stale
        /// hold cannot release a later load.
        /// </summary>
        private int m_NextHold = 1;
        /// <summary>
        /// Maps a bundle name to its size in bytes, filled by Initialize; a name absent here counts
        /// as 0 bytes in progress.
        /// </summary>
        private Dictionary<string, long> m_Sizes = new Dictionary<string, long>();
        private readonly Dictionary<string, Bundle> m_Bundles = new Dictionary<string, Bundle>();
        private readonly List<Bundle> m_Downloading = new List<Bundle>();
        /// <summary>
        /// First-in first-out queues of names with no request yet: wanted names always start before
        /// background ones, and a name sits in at most one of the two queues.
        /// </summary>
        private readonly List<string> m_WantedQueue = new List<string>();
        private readonly List<string> m_BackgroundQueue = new List<string>();

        public string Name { get { return m_Name; } }

        internal void SetName(string abmName)
        {
            m_Name = abmName;
        }

        // Reads the bundle sizes (a dictionary asset inside the sizes bundle) and then counts as
        // initialized; a failed read leaves the sizes empty.
        public void Initialize(string baseURL, string sizesBundleName, string sizesAssetName, bool simulationAllowed)
        {
            m_BaseURL = baseURL;
            m_SimulationAllowed = simulationAllowed;
            m_Initialized = false;
            StartCoroutine(LoadSizes(sizesBundleName, sizesAssetName));
        }

        private IEnumerator LoadSizes(string sizesBundleName, string sizesAssetName)
        {
            UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(m_BaseURL + sizesBundleName);
            yield return request.SendWebRequest();

            Dictionary<string, long> sizes = null;
            var handler = request.downloadHandler as DownloadHandlerAssetBundle;
            AssetBundle bundle = (request.isNetworkError || request.isHttpError || handler == null) ? null : handler.assetBundle;
            if (bundle != null)
            {
                TextAsset sizesAsset = bundle.LoadAsset<TextAsset>(sizesAssetName);
                if (sizesAsset != null)
                {
                    sizes = AssetBundleUtil.Deserialize<Dictionary<string, long>>(sizesAsset);
                }
                // Unloading with true also drops the loaded text asset, but the dictionary has
                // already been built from it by then.
                bundle.Unload(true);
            }
            request.Dispose();

            // This path still sets m_Initialized, so ABMs.Initialized can turn true while every
            // size reads 0.
            if (sizes == null)
            {
                Debug.LogError(Str.Build("ABM.Initialize: No bundle sizes for ", m_Name, " from ", m_BaseURL, sizesBundleName));
                sizes = new Dictionary<string, long>();
            }
            m_Sizes = sizes;
            m_Initialized = true;
        }

        public bool IsInitialized()
        {
            return m_Initialized;
        }

        public bool IsSimulationMode()
        {
            return m_SimulationAllowed && Application.isEditor;
        }

        public void SetDownloadSlotCount(int count)
        {
            // A count of 0 or less becomes 1. Lowering the count aborts nothing: Update just
            // starts no new request until fewer than that many are in flight.
            m_DownloadSlots = Mathf.Max(1, count);
        }

        public bool IsLoading()
        {
            // Names waiting in the background queue do not count, but a background bundle counts
            // once it is downloading.
            return m_Downloading.Count > 0 || m_WantedQueue.Count > 0;
        }

        public bool IsAssetBundleLoaded(string bundleName)
        {
            Bundle bundle;
            return m_Bundles.TryGetValue(bundleName, out bundle) && bundle.assetBundle != null;
        }

        // Loads a bundle and holds it until UnloadBundle is called with the returned handle. A
        // bundle not required now waits in the background queue.
        public int LoadBundle(string bundleName, bool persistent, bool required)
        {
            Bundle bundle = GetOrAddBundle(bundleName);
            // Or-ed in, so a single persistent load keeps the bundle loaded after every hold is
            // released.
            bundle.persistent |= persistent;
            int hold = m_NextHold++;
            bundle.holds.Add(hold);
            // Only a bundle that is neither loaded nor downloading is queued. For example, two
            // required loads of one name before the next Update give holds 1 and 2 but only one
            // queue entry, because Enqueue skips names it already has.
            if (bundle.assetBundle == null && bundle.request == null)
            {
                // A bundle that failed before is tried again, and it reads as unsettled until the
                // new attempt ends.
                bundle.error = null;
                Enqueue(bundleName, required);
            }
            return hold;
        }

        public void UnloadBundle(string bundleName, int hold)
        {
            ReleaseBundle(bundleName, hold);
        }

        public BundleListHandle LoadBundleList(List<string> bundleNames, bool persistent)
        {
            for (int i = 0; i < bundleNames.Count; ++i)
            {
                LoadBundle(bundleNames[i], persistent, true);
            }
            return new BundleListHandle(this, bundleNames);
        }

        public T LoadAsset<T>(string bundleName, string assetName) where T : Object
        {
            Bundle bundle;
            // Synchronous and holds nothing: the bundle must already be loaded, and a missing one
            // gives null after the error log.
            if (!m_Bundles.TryGetValue(bundleName, out bundle) || bundle.assetBundle == null)
            {
                Debug.LogError(Str.Build("ABM.LoadAsset: Bundle ", bundleName, " of ", m_Name, " is not loaded."));
                return null;
            }
            return bundle.assetBundle.LoadAsset<T>(assetName);
        }

        // Whole assets only: callers name no sub asset.
        public BundleAssetHandle<T> LoadAssetAsync<T>(string bundleName, string assetName, string subAssetName, bool persistent) where T : Object
        {
            // The hold goes into the handle, whose Unload releases it; until then the bundle stays
            // loaded.
            int hold = LoadBundle(bundleName, persistent, true);
            return new BundleAssetHandle<T>(this, bundleName, assetName, hold);
        }

        public BundleAssetHandleAsync<T> LoadAssetAsyncSlow<T>(string bundleName, string assetName, bool persistent) where T : Object
        {
            int hold = LoadBundle(bundleName, persistent, true);
            return new BundleAssetHandleAsync<T>(this, bundleName, assetName, hold);
        }

        public BundleLevelHandle LoadSceneAsync(string bundleName, string sceneName)
        {
            LoadBundle(bundleName, false, true);
            return new BundleLevelHandle(this, bundleName, sceneName);
        }

        // A required bundle is downloaded ahead of the background queue.
        public void SetBundleRequired(string bundleName)
        {
            Bundle bundle = GetOrAddBundle(bundleName);
            // A bundle that was downloaded once, is loaded, or is in flight is left alone, so this
            // never re-fetches one whose last hold unloaded it.
            if (bundle.downloaded || bundle.assetBundle != null || bundle.request != null)
            {
                return;
            }
            m_BackgroundQueue.Remove(bundleName);
            Enqueue(bundleName, true);
        }

        public void SetBundlesRequired(IEnumerable<string> bundleNames)
        {
            foreach (string bundleName in bundleNames)
            {
                SetBundleRequired(bundleName);
            }
        }

        public void AddBundleToDownloadQueue(string bundleName)
        {
            Bundle bundle = GetOrAddBundle(bundleName);
            if (bundle.downloaded || bundle.assetBundle != null || bundle.request != null)
            {
                return;
            }
            Enqueue(bundleName, false);
        }

        public void AddBundlesToDownloadQueue(IEnumerable<string> bundleNames)
        {
            foreach (string bundleName in bundleNames)
            {
                AddBundleToDownloadQueue(bundleName);
            }
        }

        // Bytes of the bundles now downloading or waiting to, and how many of them have come in.
        internal void AddBytes(ref long downloaded, ref long total)
        {
            // Each running download adds its full size to the total and its size times its
            // progress fraction to the downloaded count, truncated to whole bytes.
            for (int i = 0; i < m_Downloading.Count; ++i)
            {
                long size = GetSize(m_Downloading[i].name);
                total += size;
                downloaded += (long) (size * m_Downloading[i].request.downloadProgress);
            }
            // Waiting wanted bundles add their size with nothing downloaded; background-queued and
            // finished bundles add nothing. For example, with one slot, wanted bundles of 100 and
            // 300 bytes give 50 of 400 when the first is half done, and 0 of 300 once the first
            // has finished.
            for (int i = 0; i < m_WantedQueue.Count; ++i)
            {
                total += GetSize(m_WantedQueue[i]);
            }
        }

        internal void UnloadAll()
        {
            // Aborts running downloads and unloads every bundle, persistent ones included, then
            // forgets all records. Sizes and the hold counter are kept, so holds issued before
            // this match nothing afterwards.
            foreach (Bundle bundle in m_Bundles.Values)
            {
                if (bundle.request != null)
                {
                    bundle.request.Abort();
                    bundle.request.Dispose();
                    bundle.request = null;
                }
                if (bundle.assetBundle != null)
                {
                    bundle.assetBundle.Unload(true);
                    bundle.assetBundle = null;
                }
            }
            m_Bundles.Clear();
            m_Downloading.Clear();
            m_WantedQueue.Clear();
            m_BackgroundQueue.Clear();
        }

        bool IBundleSource.IsBundleSettled(string bundleName)
        {
            Bundle bundle;
            // A name with no record counts as settled, as do loaded and failed bundles, so handles
            // made before UnloadAll report done with no asset.
            return !m_Bundles.TryGetValue(bundleName, out bundle) || bundle.assetBundle != null || bundle.error != null;
        }

        AssetBundle IBundleSource.GetBundle(string bundleName)
        {
            Bundle bundle;
            return m_Bundles.TryGetValue(bundleName, out bundle) ? bundle.assetBundle : null;
        }

        public void ReleaseBundle(string bundleName, int hold)
        {
            Bundle bundle;
            // An unknown name, a hold already released, or a hold from before UnloadAll is
            // ignored, so a second release of the same hold does nothing.
            if (!m_Bundles.TryGetValue(bundleName, out bundle) || !bundle.holds.Remove(hold))
            {
                return;
            }
            // A bundle still downloading when its last hold goes has no assetBundle yet, so it is
            // not unloaded here and stays loaded once FinishDownload stores it.
            if (bundle.holds.Count == 0 && !bundle.persistent && bundle.assetBundle != null)
            {
                bundle.assetBundle.Unload(true);
                bundle.assetBundle = null;
            }
        }

        private long GetSize(string bundleName)
        {
            long size;
            return m_Sizes.TryGetValue(bundleName, out size) ? size : 0;
        }

        private Bundle GetOrAddBundle(string bundleName)
        {
            Bundle bundle;
            if (!m_Bundles.TryGetValue(bundleName, out bundle))
            {
                bundle = new Bundle { name = bundleName };
                m_Bundles.Add(bundleName, bundle);
            }
            return bundle;
        }

        private void Enqueue(string bundleName, bool wanted)
        {
            if (m_WantedQueue.Contains(bundleName))
            {
                return;
            }
            if (wanted)
            {
                // Promoting a name removes its background entry first, and a name already wanted
                // is never moved back to the background queue.
                m_BackgroundQueue.Remove(bundleName);
                m_WantedQueue.Add(bundleName);
            }
            else if (!m_BackgroundQueue.Contains(bundleName))
            {
                m_BackgroundQueue.Add(bundleName);
            }
        }

        private void Update()
        {
            // Walks backwards so that RemoveAt does not shift entries not yet checked; a finished
            // request is noticed on the first Update after it completes.
            for (int i = m_Downloading.Count - 1; i >= 0; --i)
            {
                Bundle bundle = m_Downloading[i];
                if (bundle.request.isDone)
                {
                    m_Downloading.RemoveAt(i);
                    FinishDownload(bundle);
                }
            }

            while (m_Downloading.Count < m_DownloadSlots)
            {
                // Background names start only when the wanted queue is empty and
                // ABMs.BackgroundDownloadingAllowed is true. For example, two slots with wanted
                // [a], background [b, c] and background downloads allowed start a and b this
                // frame.
                List<string> queue = m_WantedQueue.Count > 0 ? m_WantedQueue
                    : (ABMs.BackgroundDownloadingAllowed() && m_BackgroundQueue.Count > 0 ? m_BackgroundQueue : null);
                if (queue == null)
                {
                    break;
                }
                string bundleName = queue[0];
                queue.RemoveAt(0);
                StartDownload(m_Bundles[bundleName]);
            }
        }

        private void StartDownload(Bundle bundle)
        {
            bundle.request = UnityWebRequestAssetBundle.GetAssetBundle(m_BaseURL + bundle.name);
            bundle.request.SendWebRequest();
            m_Downloading.Add(bundle);
        }

        // A downloaded bundle stays loaded, held or not: DMBundleUtil.LoadAsset and MenuManager read the
        // village's required bundles (downloaded ahead by the start) without holding them.
        private void FinishDownload(Bundle bundle)
        {
            UnityWebRequest request = bundle.request;
            // The request is cleared first, so the bundle counts as not downloading however the
            // request ended. On a network or HTTP error, or when no bundle comes back, assetBundle
            // stays null with error set, which IsBundleSettled reads as settled.
            bundle.request = null;
            if (request.isNetworkError || request.isHttpError)
            {
                bundle.error = request.error;
                Debug.LogError(Str.Build("ABM: Failed downloading ", bundle.name, " of ", m_Name, ": ", request.error));
            }
            else
            {
                var handler = request.downloadHandler as DownloadHandlerAssetBundle;
                AssetBundle assetBundle = handler != null ? handler.assetBundle : null;
                if (assetBundle == null)
                {
                    bundle.error = "no bundle";
                    Debug.LogError(Str.Build("ABM: Download of ", bundle.name, " of ", m_Name, " gave no bundle."));
                }
                else
                {
                    bundle.downloaded = true;
                    bundle.assetBundle = assetBundle;
                }
            }
            request.Dispose();
        }
    }

    /// <summary>
    /// The registry of asset bundle managers by name, and the switches for background downloads.
    /// </summary>
    public static class ABMs
    {
        private static readonly Dictionary<string, ABM> s_Managers = new Dictionary<string, ABM>();
        private static bool s_RandomDownloadingAllowed;
        /// <summary>
        /// Random downloading starts off and background downloading starts on, so background queues
        /// stay idle until SetRandomDownloadingAllowed(true) is called.
        /// </summary>
        private static bool s_BackgroundDownloadingAllowed = true;

        public static ABM Create(string abmName)
        {
            var go = new GameObject(Str.Build("ABM - ", abmName));
            Object.DontDestroyOnLoad(go);
            ABM abm = go.AddComponent<ABM>();
            abm.SetName(abmName);
            s_Managers[abmName] = abm;
            return abm;
        }

        public static ABM Get(string abmName)
        {
            ABM abm;
            return s_Managers.TryGetValue(abmName, out abm) ? abm : null;
        }

        public static bool Exists(string abmName)
        {
            return Get(abmName) != null;
        }

        public static bool Initialized()
        {
            // With no managers created yet this reads false; a destroyed manager compares equal to
            // null through Unity's Object equality and also gives false.
            if (s_Managers.Count == 0)
            {
                return false;
            }
            foreach (ABM abm in s_Managers.Values)
            {
                if (abm == null || !abm.IsInitialized())
                {
                    return false;
                }
            }
            return true;
        }

        public static void Reset()
        {
            // Each manager unloads everything before its GameObject is destroyed, which Unity
            // completes at the end of the frame; the registry is cleared right away.
            foreach (ABM abm in s_Managers.Values)
            {
                if (abm != null)
                {
                    abm.UnloadAll();
                    Object.Destroy(abm.gameObject);
                }
            }
            s_Managers.Clear();
        }

        // Downloads of bundles queued for later run only while both switches allow them.
        public static void SetRandomDownloadingAllowed(bool allowed)
        {
            s_RandomDownloadingAllowed = allowed;
        }

        public static void SetBackgroundDownloadingAllowed(bool allowed)
        {
            s_BackgroundDownloadingAllowed = allowed;
        }

        internal static bool BackgroundDownloadingAllowed()
        {
            return s_RandomDownloadingAllowed && s_BackgroundDownloadingAllowed;
        }

        public static void GetBytes(ref long downloaded, ref long total)
        {
            // Adds onto the values passed in, so callers start both at zero; 0 of 0 means nothing
            // is outstanding.
            foreach (ABM abm in s_Managers.Values)
            {
                if (abm != null)
                {
                    abm.AddBytes(ref downloaded, ref total);
                }
            }
        }
    }
}
