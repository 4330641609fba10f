/*
 * Polling handles over a bundle source: callers check IsDone each frame until the bundle has
 * settled, loaded or failed, then read the asset or let the scene load run. The asset handles
 * carry the hold number their manager issued and return it through ReleaseBundle, at most once, on
 * Unload; the level and list handles keep no hold. A failed bundle shows up as done with a null
 * asset or with no scene load started.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Core
{
    // An asset loaded from a bundle as soon as the bundle is in. Unload lets the bundle go.
    public class BundleAssetHandle<T> where T : Object
    {
        private readonly IBundleSource m_Source;
        private readonly string m_BundleName;
        private readonly string m_AssetName;
        private readonly int m_Hold;
        private bool m_Done;
        private bool m_Unloaded;
        private T m_Asset;

        internal BundleAssetHandle(IBundleSource source, string bundleName, string assetName, int hold)
        {
            m_Source = source;
            m_BundleName = bundleName;
            m_AssetName = assetName;
            m_Hold = hold;
        }

        public bool IsDone()
        {
            if (m_Done || m_Unloaded)
            {
                return true;
            }
            // Settled covers failure too: GetBundle is then null, the asset stays null, and the
            // handle still reports done.
            if (!m_Source.IsBundleSettled(m_BundleName))
            {
                return false;
            }

            AssetBundle bundle = m_Source.GetBundle(m_BundleName);
            if (bundle != null)
            {
                // Loaded synchronously on the first poll after the bundle settles and then cached,
                // so later polls return at once.
                m_Asset = bundle.LoadAsset<T>(m_AssetName);
            }
            m_Done = true;
            return true;
        }

        /// <summary>
        /// Calling this also advances the load, so polling GetAsset alone is enough.
        /// </summary>
        public T GetAsset()
        {
            return IsDone() ? m_Asset : null;
        }

        public bool IsUnloaded()
        {
            return m_Unloaded;
        }

        public void Unload()
        {
            if (m_Unloaded)
            {
                return;
            }
            m_Unloaded = true;
            m_Asset = null;
            // If this was the last hold of a non-persistent bundle, the bundle is unloaded with
            // true, which destroys assets already taken from it, including the one this handle
            // returned.
            m_Source.ReleaseBundle(m_BundleName, m_Hold);
        }
    }

    // Like BundleAssetHandle, but the asset itself is read from the bundle asynchronously, spread
    // over frames.
    public class BundleAssetHandleAsync<T> where T : Object
    {
        private readonly IBundleSource m_Source;
        private readonly string m_BundleName;
        private readonly string m_AssetName;
        private readonly int m_Hold;
        private AssetBundleRequest m_Request;
        private bool m_Failed;
        private bool m_Unloaded;

        internal BundleAssetHandleAsync(IBundleSource source, string bundleName, string assetName, int hold)
        {
            m_Source = source;
            m_BundleName = bundleName;
            m_AssetName = assetName;
            m_Hold = hold;
        }

        public bool IsDone()
        {
            if (m_Unloaded || m_Failed)
            {
                return true;
            }
            if (m_Request == null)
            {
                if (!m_Source.IsBundleSettled(m_BundleName))
                {
                    return false;
                }
                AssetBundle bundle = m_Source.GetBundle(m_BundleName);
                // A failed bundle ends the handle with no request, so GetAsset gives null.
                if (bundle == null)
                {
                    m_Failed = true;
                    return true;
                }
                // Started once, on the first poll after the bundle settles; only IsDone starts it,
                // so GetAsset reads null until IsDone has been polled to true.
                m_Request = bundle.LoadAssetAsync<T>(m_AssetName);
            }
            return m_Request.isDone;
        }

        public T GetAsset()
        {
            if (m_Unloaded || m_Request == null || !m_Request.isDone)
            {
                return null;
            }
            // An asset of a type other than T reads as null.
            return m_Request.asset as T;
        }

        public bool IsUnloaded()
        {
            return m_Unloaded;
        }

        public void Unload()
        {
            if (m_Unloaded)
            {
                return;
            }
            m_Unloaded = true;
            // The running asset request is not cancelled, but GetAsset returns null from now on.
            m_Source.ReleaseBundle(m_BundleName, m_Hold);
        }
    }

    // A scene loaded from a bundle as soon as the bundle is in.
    public class BundleLevelHandle
    {
        private readonly IBundleSource m_Source;
        private readonly string m_BundleName;
        private readonly string m_SceneName;
        private AsyncOperation m_Request;
        private bool m_Failed;

        internal BundleLevelHandle(IBundleSource source, string bundleName, string sceneName)
        {
            m_Source = source;
            m_BundleName = bundleName;
            m_SceneName = sceneName;
        }

        public bool IsDone()
        {
            if (m_Failed)
            {
                return true;
            }
            if (m_Request == null)
            {
                if (!m_Source.IsBundleSettled(m_BundleName))
                {
                    return false;
                }
                if (m_Source.GetBundle(m_BundleName) == null)
                {
                    m_Failed = true;
                    return true;
                }
                // Loads in Unity's default single mode, replacing the open scenes; ABM objects
                // survive because ABMs.Create marks them DontDestroyOnLoad.
                m_Request = SceneManager.LoadSceneAsync(m_SceneName);
            }
            return m_Request.isDone;
        }
    }

    // A set of bundles loaded together; done when every one is in (or has failed).
    public class BundleListHandle
    {
        private readonly IBundleSource m_Source;
        private readonly List<string> m_BundleNames;

        internal BundleListHandle(IBundleSource source, List<string> bundleNames)
        {
            m_Source = source;
            // Copied, so later changes to the caller's list do not change what this waits for.
            m_BundleNames = new List<string>(bundleNames);
        }

        public bool IsDone()
        {
            // An empty list is done at once, and a name with no record, as after ABMs.Reset, also
            // counts as settled.
            for (int i = 0; i < m_BundleNames.Count; ++i)
            {
                if (!m_Source.IsBundleSettled(m_BundleNames[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
