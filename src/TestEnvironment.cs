using System;
using System.IO;
using UnityEngine;

/// <summary>
/// A map a test scene can load: the asset bundle file (relative to Application.dataPath) and the
/// map prefab inside it.
/// </summary>
[Serializable]
public class TestEnvironment
{
	public string m_MapBundlePath;
	public string m_MapPrefabName;

	// A missing bundle file logs an error and gives null.
	public static GameObject LoadPrefab(string bundlePath, string prefabName)
	{
		string assetBundlePath = Application.dataPath + "/" + bundlePath;
		if (!File.Exists(assetBundlePath))
		{
			Debug.LogError("TestEnvironment.LoadPrefab: Could not find asset bundle at path " + assetBundlePath + ".");
			return null;
		}

		WWW wwwAssetBundle = new WWW("file://" + assetBundlePath);
		AssetBundle assetBundle = wwwAssetBundle.assetBundle;
		return assetBundle != null ? assetBundle.LoadAsset<GameObject>(prefabName) : null;
	}
}
