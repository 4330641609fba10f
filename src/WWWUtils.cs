/*
 * Downloads an image from a URL in a coroutine and hands the resulting texture to the callback.
 */
using System;
using System.Collections;
using UnityEngine;

public class WWWUtils : Singleton<WWWUtils>
{
	public void GetImageAsync(string url, Action<Texture> completeCallback)
	{
		StartCoroutine(GetImageAsyncCoroutine(url, completeCallback));
	}

	private IEnumerator GetImageAsyncCoroutine(string url, Action<Texture> completeCallback)
	{
		WWW www = new WWW(url);
		yield return www;

		// An error is only logged; the callback still receives the texture.
		if (www.error != null)
		{
			Debug.LogError("Failed to get image: \"" + url + "\": " + www.error, null);
		}

		if (completeCallback != null)
		{
			completeCallback(www.texture);
		}
	}
}
