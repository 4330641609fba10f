/*
 * Loads the bundles in the streaming assets "bundles" folder in two stages: a coroutine reads each
 * file's bytes, one file per frame, then OpenBundles turns the bytes into bundles and indexes
 * their asset names. A State field gates every step, and Failed is only left through Restart.
 * FinishPreloading may hold its callback until reading ends. As an IBundleSource, the opened
 * bundles feed BundleAssetHandle and BundleLevelHandle, and they stay loaded until Restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// The bundles shipped with the app in its streaming assets folder. Preloading reads their
    /// bytes; finishing it opens the bundles and indexes their assets, after which assets are looked
    /// up here before the downloaded bundles.
    /// </summary>
    public class StreamingBundlesManager : MonoBehaviour, IBundleSource
    {
        private enum State
        {
            Idle,
            Reading,
            Read,
            Opened,
            Failed
        }

        /// <summary>
        /// Raised at the end of the read coroutine only when reading stopped on an IO error; a
        /// failure while opening bundles does not raise it.
        /// </summary>
        public static event Action OnPreloadFailed;

        private static StreamingBundlesManager s_Instance;

        private State m_State = State.Idle;
        private readonly Dictionary<string, byte[]> m_Bytes = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, AssetBundle> m_Bundles = new Dictionary<string, AssetBundle>();
        // Lowercased asset name (as the bundle lists it, and its bare file name) to bundle name.
        private readonly Dictionary<string, string> m_AssetToBundle = new Dictionary<string, string>();
        /// <summary>
        /// Callbacks of FinishPreloading calls made while reading was still under way; ReadBundles
        /// answers them when it ends.
        /// </summary>
        private readonly List<Action<bool>> m_OnRead = new List<Action<bool>>();
        private int m_FilesTotal;
        private string m_Failure;

        public static StreamingBundlesManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    var go = new GameObject("StreamingBundlesManager");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<StreamingBundlesManager>();
                }
                return s_Instance;
            }
        }

        private static string Folder
        {
            get { return Path.Combine(Application.streamingAssetsPath, "bundles"); }
        }

        public void StartPreloadingStreamingAssetBundles(Action<bool> onStarted)
        {
            if (m_State == State.Idle)
            {
                m_State = State.Reading;
                StartCoroutine(ReadBundles());
            }
            if (onStarted != null)
            {
                // Reports only that starting did not fail, since reading goes on over later
                // frames; the result is false only when the state is already Failed.
                onStarted(m_State != State.Failed);
            }
        }

        // Calls back once every bundle is read and opened, with false when any of it failed.
        public void FinishPreloadingStreamingAssetBundles(Action<bool> onFinished)
        {
            if (m_State == State.Idle)
            {
                StartPreloadingStreamingAssetBundles(null);
            }
            // While reading is under way, the callback is queued and answered by ReadBundles once
            // every file is in.
            if (m_State == State.Reading)
            {
                m_OnRead.Add(onFinished);
                return;
            }
            // In any other state OpenBundles works only from Read; Opened and Failed return at
            // once, so the callback reports the outcome already reached.
            OpenBundles();
            if (onFinished != null)
            {
                onFinished(m_State == State.Opened);
            }
        }

        private IEnumerator ReadBundles()
        {
            // A missing folder counts as zero files, so reading ends at once in Read with nothing
            // to open.
            string[] files = Directory.Exists(Folder) ? Directory.GetFiles(Folder) : new string[0];
            m_FilesTotal = files.Length;
            foreach (string file in files)
            {
                try
                {
                    // The key is the bare file name, which later serves as the bundle name.
                    m_Bytes[Path.GetFileName(file)] = File.ReadAllBytes(file);
                }
                catch (IOException e)
                {
                    m_Failure = Str.Build(Path.GetFileName(file), ": ", e.Message);
                    m_State = State.Failed;
                    // The first IO error stops reading; the bytes already read stay held but are
                    // never opened, because OpenBundles needs the Read state.
                    break;
                }
                yield return null;
            }

            if (m_State == State.Reading)
            {
                m_State = State.Read;
            }
            else if (OnPreloadFailed != null)
            {
                OnPreloadFailed();
            }

            // The list is copied and cleared before any callback runs. Only the first OpenBundles
            // call does work; the later calls see Opened or Failed and return.
            var waiting = new List<Action<bool>>(m_OnRead);
            m_OnRead.Clear();
            foreach (Action<bool> onFinished in waiting)
            {
                OpenBundles();
                if (onFinished != null)
                {
                    onFinished(m_State == State.Opened);
                }
            }
        }

        private void OpenBundles()
        {
            if (m_State != State.Read)
            {
                return;
            }
            foreach (KeyValuePair<string, byte[]> pair in m_Bytes)
            {
                AssetBundle bundle = AssetBundle.LoadFromMemory(pair.Value);
                if (bundle == null)
                {
                    m_Failure = Str.Build(pair.Key, ": not a bundle");
                    m_State = State.Failed;
                    // One bad file fails the whole set; bundles opened before it stay in m_Bundles
                    // and in the index, and the bytes are kept.
                    return;
                }
                m_Bundles[pair.Key] = bundle;
                foreach (string assetPath in bundle.GetAllAssetNames())
                {
                    // Each asset is indexed twice, by its lowercased full path and by its
                    // lowercased file name without extension, e.g. "assets/ui/icon.png" and
                    // "icon"; on a clash, the bundle opened later wins.
                    m_AssetToBundle[assetPath.ToLowerInvariant()] = pair.Key;
                    m_AssetToBundle[Path.GetFileNameWithoutExtension(assetPath).ToLowerInvariant()] = pair.Key;
                }
            }
            m_Bytes.Clear();
            m_State = State.Opened;
        }

        // Drops the read bytes of bundles not opened yet (they are not needed any more).
        public void UnloadStreamingBundleBytes(Action onUnloaded)
        {
            m_Bytes.Clear();
            // Read bytes are gone once cleared, so Read falls back to Idle and the next start
            // reads the files again; in any other state only the held bytes are dropped.
            if (m_State == State.Read)
            {
                m_State = State.Idle;
            }
            if (onUnloaded != null)
            {
                onUnloaded();
            }
        }

        public void Restart()
        {
            // The read coroutine is stopped first so it cannot write into the cleared collections;
            // Unload(true) also destroys assets already loaded from these bundles.
            StopAllCoroutines();
            foreach (AssetBundle bundle in m_Bundles.Values)
            {
                if (bundle != null)
                {
                    bundle.Unload(true);
                }
            }
            m_Bundles.Clear();
            m_Bytes.Clear();
            m_AssetToBundle.Clear();
            m_OnRead.Clear();
            m_Failure = null;
            m_State = State.Idle;
        }

        public string GetProgressDebugLog()
        {
            var log = new StringBuilder();
            log.Append("streaming bundles: ").Append(m_State)
               .Append(", read ").Append(m_Bytes.Count + m_Bundles.Count).Append('/').Append(m_FilesTotal)
               .Append(", opened ").Append(m_Bundles.Count);
            if (m_Failure != null)
            {
                log.Append(", failed: ").Append(m_Failure);
            }
            return log.ToString();
        }

        public string GetBundleNameForAsset(string assetName)
        {
            string bundleName;
            if (assetName != null && m_AssetToBundle.TryGetValue(assetName.ToLowerInvariant(), out bundleName))
            {
                return bundleName;
            }
            return null;
        }

        public T LoadAsset<T>(string bundleName, string assetName) where T : UnityEngine.Object
        {
            AssetBundle bundle;
            return m_Bundles.TryGetValue(bundleName, out bundle) ? bundle.LoadAsset<T>(assetName) : null;
        }

        public BundleAssetHandle<T> LoadAssetAsync<T>(string bundleName, string assetName) where T : UnityEngine.Object
        {
            return new BundleAssetHandle<T>(this, bundleName, assetName, 0);
        }

        public BundleLevelHandle LoadSceneAsync(string bundleName, string sceneName)
        {
            return new BundleLevelHandle(this, bundleName, sceneName);
        }

        bool IBundleSource.IsBundleSettled(string bundleName)
        {
            // All shipped bundles open together, so every name counts as settled here; an unknown
            // name then gets null from GetBundle.
            return true;
        }

        AssetBundle IBundleSource.GetBundle(string bundleName)
        {
            AssetBundle bundle;
            return m_Bundles.TryGetValue(bundleName, out bundle) ? bundle : null;
        }

        // Shipped bundles stay open for the whole run.
        void IBundleSource.ReleaseBundle(string bundleName, int hold)
        {
        }
    }
}
