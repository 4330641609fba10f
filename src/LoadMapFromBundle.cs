/*
 * Loads a map prefab from an asset bundle file and places a copy at this object's transform.
 */
using System.IO;
using UnityEngine;
using Core;


public partial class LoadMapFromBundle : MonoBehaviour
{
    private GameObject LoadPrefab(string bundlePath, string prefabName)
    {
        // The bundle path is relative to Application.dataPath. A missing file logs an error and
        // yields null.
        string assetBundlePath = Application.dataPath + "/" + bundlePath;
        if (!File.Exists(assetBundlePath))
        {
            Debug.LogError(GetType().Name + ".Start: Could not find asset bundle at path " + assetBundlePath + ".");
            return null;
        }

        WWW wwwAssetBundle = new WWW("file://" + assetBundlePath);
        AssetBundle assetBundle = wwwAssetBundle.assetBundle;
        return assetBundle.LoadAsset<GameObject>(prefabName);
    }

    private void Start()
    {
        GameObject mapPrefab = LoadPrefab(m_MapBundlePath, m_MapPrefabName);
        if (mapPrefab == null)
        {
            return;
        }
        // The RailManager is disabled on the loaded prefab before instantiating, so the placed
        // copy starts with it disabled.
        mapPrefab.gameObject.GetComponent<RailManager>().enabled = false;
        Instantiate(mapPrefab, transform.position, transform.rotation);
    }

}
