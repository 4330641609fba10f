using UnityEngine;

// Where the DB classes find their data files: text assets in the asset bundles, by name.
public static class DBFileHelper
{
	public static TextAsset TestLoadFromAB(string fileName)
	{
		TextAsset textAsset = DMBundleUtil.LoadAsset<TextAsset>(fileName);
		if (textAsset == null)
		{
			Debug.LogError("DBFileHelper.TestLoadFromAB: could not load \"" + fileName + "\".");
		}

		return textAsset;
	}
}
