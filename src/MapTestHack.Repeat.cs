/*
 * Lets a scene object substitute a local test asset bundle. The static helpers use the first
 * MapTestHack found in the scene. A bundle counts as overridden only when the object is on, its
 * path contains the bundle name, and the bundle loads. testBundle loads once from StreamingAssets
 * and then returns the cached bundle.
 */
using System;
using UnityEngine;

[Serializable]
public class MapTestHack : MonoBehaviour
{
	public bool on;

	public string testABPath;

	private AssetBundle cache;

	public static bool ISHackActiveForThisBundle(string bundleName)
	{
		MapTestHack mapTestHack = UnityEngine.Object.FindObjectOfType<MapTestHack>();
		if (mapTestHack == null)
		{
			return false;
		}
		if (!mapTestHack.on)
		{
			return false;
		}
		// This is a substring test, so "map" matches any path that contains it.
		if (mapTestHack.testABPath.Contains(bundleName) && mapTestHack.testBundle != null)
		{
			return true;
		}
		return false;
	}

	public static AssetBundle GetBundle()
	{
		MapTestHack mapTestHack = UnityEngine.Object.FindObjectOfType<MapTestHack>();
		if (mapTestHack == null)
		{
			return null;
		}
		return mapTestHack.testBundle;
	}

	public AssetBundle testBundle
	{
		get
		{
			// When the object is off, the property returns null without reading or filling the
			// cache.
			if (!on)
			{
				return null;
			}
			if (cache != null)
			{
				return cache;
			}
			WWW wWW = new WWW("file://" + UnityEngine.Application.streamingAssetsPath + "/" + testABPath);
			cache = wWW.assetBundle;
			return wWW.assetBundle;
		}
	}
}
