using UnityEngine;

namespace Core
{
    // Where the bundle handles get their bundles from: an ABM (downloaded bundles) or the
    // StreamingBundlesManager (bundles shipped with the app).
    internal interface IBundleSource
    {
        // True once the bundle is in, or once it has failed (GetBundle then gives null).
        bool IsBundleSettled(string bundleName);
        AssetBundle GetBundle(string bundleName);
        void ReleaseBundle(string bundleName, int hold);
    }
}
