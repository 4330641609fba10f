using Newtonsoft.Json;
using UnityEngine;

namespace Core
{
    public static class AssetBundleUtil
    {
        // Data assets in the bundles (sizes, prefab lists, data tables) hold their object as JSON
        // text; a missing or unreadable asset gives null.
        public static T Deserialize<T>(TextAsset asset) where T : class
        {
            if (asset == null || Str.IsEmpty(asset.text))
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(asset.text);
            }
            catch (JsonException e)
            {
                Debug.LogError(Str.Build("AssetBundleUtil.Deserialize: ", asset.name, ": ", e.Message));
                return null;
            }
        }
    }
}
