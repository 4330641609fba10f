using System.Collections.Generic;
using UnityEngine;

namespace AssetBundles
{
    // The registry of managers and each manager's bundle bookkeeping (the methods are in
    // AssetBundleManager.cs).
    public partial class AssetBundleManager
    {
        public static Dictionary<string, AssetBundleManager> instances;
        private static Dictionary<string, AssetBundleManager> assetBundleRefs;

        public string abmName;

        [SerializeField]
        private LogMode m_LogMode = LogMode.All;
        // Bundles downloaded at the same time; further requests wait in m_QueuedAssetBundles.
        [SerializeField]
        private int m_MaxDownloadsInProgress = 4;

        private string m_BaseDownloadingURL = string.Empty;
        private string[] m_ActiveVariants = { };
        private AssetBundleManifest m_AssetBundleManifest;
        private List<string> m_AssetBundleNames;
        // Lowercased asset name to the name of the bundle holding it.
        private Dictionary<string, string> m_AssetBundlePrefabs;
        private Dictionary<string, long> m_AssetBundleSizes;

        private readonly Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
        private readonly Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();
        private readonly Dictionary<string, string[]> m_Dependencies = new Dictionary<string, string[]>();
        internal readonly List<AssetBundleLoadOperation> m_InProgressOperations = new List<AssetBundleLoadOperation>();
        public readonly HashSet<string> m_DownloadingBundles = new HashSet<string>();
        public readonly Queue<QueuedAssetBundle> m_QueuedAssetBundles = new Queue<QueuedAssetBundle>();
    }

    public delegate string OverrideBaseDownloadingURLDelegate(string bundleName);

    public enum LogMode
    {
        All,
        JustErrors
    }

    public enum LogType
    {
        Info,
        Warning,
        Error
    }

    // A bundle waiting for a download slot, with the callers to tell when its download starts.
    public class QueuedAssetBundle
    {
        public string assetBundleName;
        public bool isLoadingAssetBundleManifest;
        public System.Action<AssetBundleLoadOperation> onStart;
    }

    public static class Utility
    {
        // The folder name the bundles of the running platform are built into.
        public static string GetPlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return "OSX";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "Windows";
                default:
                    return "Linux";
            }
        }
    }
}
