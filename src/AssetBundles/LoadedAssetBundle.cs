using UnityEngine;

namespace AssetBundles
{
    // A downloaded bundle and the number of loads that hold it; it is unloaded when none is left.
    public class LoadedAssetBundle
    {
        public AssetBundle m_AssetBundle;
        public int m_ReferencedCount;

        public LoadedAssetBundle(AssetBundle assetBundle)
        {
            m_AssetBundle = assetBundle;
            m_ReferencedCount = 1;
        }

        public void OnUnload(bool unloadAssets)
        {
            if (m_AssetBundle != null)
            {
                m_AssetBundle.Unload(unloadAssets);
            }
        }
    }
}
