/*
 * Each loading step is polled by a manager: Update returns true while the step still wants
 * polling, and IsDone tells callers whether the result is ready. Coroutines can also wait on
 * IsDone through MoveNext. The web download turns a finished UnityWebRequest into a
 * LoadedAssetBundle or an error. Asset, manifest and scene loads ask the manager's
 * GetInstanceLoadedAssetBundle until the bundle is in or has failed, then start Unity's async
 * load; the manifest load also stores its result on the manager.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    // One step of bundle work driven by its manager's Update (Update answers whether it still
    // needs updating); a coroutine may yield it to wait until it is done.
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current { get { return null; } }

        /// <summary>
        /// True while not done. Current is null, so a coroutine yielding the operation waits a
        /// frame between checks. MoveNext never calls Update; the operation advances only through
        /// the manager's polling.
        /// </summary>
        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }

        public abstract bool Update();

        public abstract bool IsDone();

        /// <summary>
        /// By default progress is all or nothing: 0 until done, then 1.
        /// </summary>
        public virtual float Progress()
        {
            return IsDone() ? 1f : 0f;
        }

        /// <summary>
        /// A no-op unless overridden; among these operations, only the web download overrides it.
        /// </summary>
        public virtual void Abort()
        {
        }
    }

    // The download of one bundle: done once the transfer ends, with the loaded bundle or an error.
    public abstract class AssetBundleDownloadOperation : AssetBundleLoadOperation
    {
        private bool m_Done;

        public string assetBundleName { get; private set; }
        public LoadedAssetBundle assetBundle { get; protected set; }
        public string error { get; protected set; }

        protected AssetBundleDownloadOperation(string assetBundleName)
        {
            this.assetBundleName = assetBundleName;
        }

        protected abstract bool downloadIsDone { get; }
        protected abstract void FinishDownload();
        public abstract string GetSourceURL();

        /// <summary>
        /// FinishDownload runs once, on the first poll after the transfer reports done. m_Done then
        /// latches, so later polls return false without touching the request.
        /// </summary>
        public override bool Update()
        {
            if (!m_Done && downloadIsDone)
            {
                FinishDownload();
                m_Done = true;
            }
            return !m_Done;
        }

        public override bool IsDone()
        {
            return m_Done;
        }
    }

    public class AssetBundleDownloadFromWebOperation : AssetBundleDownloadOperation
    {
        private UnityWebRequest m_Request;
        private AsyncOperation m_SendOperation;
        private readonly string m_Url;
        public readonly long size;

        public bool aborted { get; private set; }

        // A request another queue has already sent comes with its send operation; any other is
        // sent here.
        public AssetBundleDownloadFromWebOperation(string assetBundleName, UnityWebRequest request, long size, AssetBundleManager manager, AsyncOperation sendOperation)
            : base(assetBundleName)
        {
            m_Request = request;
            m_Url = request.url;
            this.size = size;
            m_SendOperation = sendOperation ?? request.SendWebRequest();
        }

        /// <summary>
        /// A released (null) request or a missing send operation counts as done, so the operation
        /// finishes on its next poll instead of waiting forever.
        /// </summary>
        protected override bool downloadIsDone
        {
            get { return m_Request == null || m_SendOperation == null || m_SendOperation.isDone; }
        }

        /// <summary>
        /// Reads the outcome before disposing the request. A network or HTTP error sets error.
        /// Otherwise the bundle comes from a DownloadHandlerAssetBundle, and any other handler or a
        /// null bundle leaves both assetBundle and error null. After an abort neither is read. The
        /// request is then disposed and nulled, which also makes Progress return 1.
        /// </summary>
        protected override void FinishDownload()
        {
            if (m_Request == null)
            {
                return;
            }
            if (!aborted)
            {
                if (m_Request.isNetworkError || m_Request.isHttpError)
                {
                    error = m_Request.error;
                }
                else
                {
                    var handler = m_Request.downloadHandler as DownloadHandlerAssetBundle;
                    AssetBundle bundle = handler != null ? handler.assetBundle : null;
                    if (bundle != null)
                    {
                        assetBundle = new LoadedAssetBundle(bundle);
                    }
                }
            }
            m_Request.Dispose();
            m_Request = null;
        }

        /// <summary>
        /// Follows the request's downloadProgress from 0 to 1 while it exists, and returns 1 once
        /// the request has been released.
        /// </summary>
        public override float Progress()
        {
            if (m_Request == null)
            {
                return 1f;
            }
            return m_Request.downloadProgress;
        }

        /// <summary>
        /// Sets aborted first so FinishDownload skips reading the result. The request is still
        /// disposed there, on the poll after its send operation reports done.
        /// </summary>
        public override void Abort()
        {
            aborted = true;
            if (m_Request != null)
            {
                m_Request.Abort();
            }
        }

        public override string GetSourceURL()
        {
            return m_Url;
        }
    }

    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }

    // Loads one asset from its bundle once the bundle (and its dependencies) are in; a bundle
    // error goes to the error callback and ends the operation.
    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        protected readonly string m_AssetBundleName;
        protected readonly Type m_Type;
        protected readonly AssetBundleManager m_Manager;
        protected readonly Action<string> m_ErrorCallback;
        protected string m_DownloadingError;
        protected AssetBundleRequest m_Request;

        public readonly string assetName;
        public AssetBundleDownloadFromWebOperation m_downloadOp;

        public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, Type type, AssetBundleManager manager, Action<string> errorCallback)
        {
            m_AssetBundleName = bundleName;
            this.assetName = assetName;
            m_Type = type;
            m_Manager = manager;
            m_ErrorCallback = errorCallback;
        }

        /// <summary>
        /// Asks the manager for the bundle until it is ready or has failed. On success it starts
        /// LoadAssetAsync and returns false, leaving the async request to finish by itself. On
        /// failure the error callback fires, and only once, because the early return stops later
        /// polls from reaching it. Returns true only while still waiting on the bundle.
        /// </summary>
        public override bool Update()
        {
            if (m_Request != null || m_DownloadingError != null)
            {
                return false;
            }

            LoadedAssetBundle bundle = m_Manager.GetInstanceLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
            if (bundle != null)
            {
                m_Request = bundle.m_AssetBundle.LoadAssetAsync(assetName, m_Type);
                return false;
            }
            if (m_DownloadingError != null)
            {
                if (m_ErrorCallback != null)
                {
                    m_ErrorCallback(m_DownloadingError);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Done when the async load has finished, or straight away when the bundle failed before
        /// any load began.
        /// </summary>
        public override bool IsDone()
        {
            if (m_Request == null)
            {
                return m_DownloadingError != null;
            }
            return m_Request.isDone;
        }

        /// <summary>
        /// Reports the attached download's progress (0 if none is attached), then the async load's
        /// progress, and 1 once a bundle error is recorded.
        /// </summary>
        public override float Progress()
        {
            if (m_Request != null)
            {
                return m_Request.isDone ? 1f : m_Request.progress;
            }
            if (m_DownloadingError != null)
            {
                return 1f;
            }
            return m_downloadOp != null ? m_downloadOp.Progress() : 0f;
        }

        /// <summary>
        /// Returns null until the load finishes, and also when the loaded object is not a T.
        /// </summary>
        public override T GetAsset<T>()
        {
            if (m_Request != null && m_Request.isDone)
            {
                return m_Request.asset as T;
            }
            return null;
        }
    }

    // Loads the manifest asset from the platform's manifest bundle and hands it to the manager.
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
    {
        public AssetBundleLoadManifestOperation(string bundleName, string assetName, Type type, AssetBundleManager manager, Action<string> errorCallback)
            : base(bundleName, assetName, type, manager, errorCallback)
        {
        }

        /// <summary>
        /// Runs the base polling, then hands the manifest to the manager as soon as the load
        /// completes. Unlike the base, it returns true while the async load is still running, so
        /// the manager keeps polling until the manifest can be stored. It stops on completion or on
        /// a bundle error.
        /// </summary>
        public override bool Update()
        {
            base.Update();
            if (m_Request != null && m_Request.isDone)
            {
                m_Manager.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
                return false;
            }
            return m_DownloadingError == null;
        }
    }

    // Loads a scene from its bundle once the bundle is in.
    public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
    {
        private readonly string m_AssetBundleName;
        private readonly string m_LevelName;
        private readonly bool m_IsAdditive;
        private readonly AssetBundleManager m_Manager;
        private string m_DownloadingError;
        private AsyncOperation m_Request;

        public AssetBundleLoadLevelOperation(string assetBundleName, string levelName, bool isAdditive, AssetBundleManager manager)
        {
            m_AssetBundleName = assetBundleName;
            m_LevelName = levelName;
            m_IsAdditive = isAdditive;
            m_Manager = manager;
        }

        /// <summary>
        /// Polls the same way as the asset load, but once the bundle is in it starts LoadSceneAsync
        /// by scene name, in additive or single mode. A bundle error is only recorded, with no
        /// callback, and the operation then counts as done.
        /// </summary>
        public override bool Update()
        {
            if (m_Request != null || m_DownloadingError != null)
            {
                return false;
            }

            LoadedAssetBundle bundle = m_Manager.GetInstanceLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
            if (bundle != null)
            {
                m_Request = SceneManager.LoadSceneAsync(m_LevelName, m_IsAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
                return false;
            }
            return m_DownloadingError == null;
        }

        public override bool IsDone()
        {
            if (m_Request == null)
            {
                return m_DownloadingError != null;
            }
            return m_Request.isDone;
        }
    }
}
