/*
 * Lets a scene object turn on loading one asset bundle from the streaming assets folder by a path,
 * which other code can query by bundle name. The static helpers use the first MapTestHack found in
 * the scene.
 */
using System;
using UnityEngine;

[Serializable]
public class MapTestHack : MonoBehaviour
{
	public bool on = false;
	public string testABPath = string.Empty;


	public static bool ISHackActiveForThisBundle(string bundleName)
	{
		MapTestHack mth = GameObject.FindObjectOfType<MapTestHack>();

		if (mth == null)
		{
			return false;
		}

		if (!mth.on)
		{
			return false;
		}

		// Contains is a substring match on the path. Reading testBundle here loads the bundle if
		// it is not already cached.
		if ( mth.testABPath.Contains(bundleName)  && mth.testBundle != null )
		{
			return true;
		}

		return false;
	}

	public static AssetBundle GetBundle()
	{
		MapTestHack mth = GameObject.FindObjectOfType<MapTestHack>();

		if (mth == null)
		{
			return  null;
		}

		return mth.testBundle;
	}

	private static AssetBundle _testBundle = null;
	public AssetBundle testBundle
	{
		get
		{
			if (!on)
			{
				return null;
			}

			// The cache is static and shared by every instance, so once loaded, later changes to
			// testABPath do not load a new bundle.
			if (_testBundle != null)
			{
				return _testBundle;
			}


			var w = new WWW("file://" + Application.streamingAssetsPath + "/"+ testABPath);
			_testBundle = w.assetBundle;

			return w.assetBundle;

		}
	}
}
