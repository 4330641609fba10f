/*
 * Caches JSON text per key, taken either from the bundled Resources/json folder or downloaded from
 * Settings.jsonAddress. A set of in-flight keys blocks duplicate downloads. startLoadJSONFile uses
 * the local copy when its version matches the remote one or no remote version is known, and
 * downloads otherwise. Loads run as coroutines, and a failed download falls back to the local
 * file. getJSON starts a local load if the key is missing, and getJSONAsync waits for the entry
 * before calling back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System;

public partial class JSONManager : Singleton<JSONManager>
{
    public JSONManager()
    {
        loadedJSONs = new Dictionary<string, JSONAsset>();
        downloadsInProgress = new HashSet<string>();
        localVersions = new Dictionary<string, int>();
        remoteVersions = new Dictionary<string, int>();
    }

	/// <summary>
	/// Static helper that deserializes a bundled file directly, bypassing the cache.
	/// </summary>
	public static T loadLocalJSON<T>(string filename)
	{
		TextAsset textAsset = null;
		textAsset = Resources.Load<TextAsset>("json/" + filename);
		return JsonConvert.DeserializeObject<T>(textAsset.text);
	}
	
	public string getJSON(string filename) //synchronous
	{
		if(!loadedJSONs.ContainsKey(filename))
		{
			Debug.LogWarning("JSON file " + filename + " was not loaded yet! loading local file");
			// Passing true while a download is running lets the local load get past canLoadFile's
			// in-progress check.
			loadJSONFile(filename, true, -1, downloadsInProgress.Contains(filename));
		}
		return loadedJSONs[filename].json;
	}
	
	public void getJSONAsync(string filename, Action<string> completeCallback)
	{
		if(loadedJSONs.ContainsKey(filename))
		{
			if(completeCallback != null)
			{
				completeCallback(loadedJSONs[filename].json);
			}
			return;
		}
		else
		{
			Debug.LogWarning("JSON file " + filename + " was not loaded yet! loading local file");
			StartCoroutine(getJSONAsyncCoroutine(filename, completeCallback));
		}
	}
	
	public IEnumerator getJSONAsyncCoroutine(string filename, Action<string> completeCallback)
	{
		// Loads asynchronously from Resources. If canLoadFile refuses because a download is
		// running, waitForFile then waits for that download's entry instead.
		yield return loadJSON(filename, true, -1, false, null, true);
		yield return waitForFile(filename);
		if(completeCallback != null)
		{
			completeCallback(loadedJSONs[filename].json);
		}
	}
	
	public void startLoadJSONFile(string filename)
	{
		int localVersion = -1;
		if (localVersions.ContainsKey(filename)) {
			localVersion = localVersions [filename];
		}
		
		// Example: local 3 and remote 3, or local 3 with no remote entry, loads locally; local 3
		// and remote 4 downloads version 4.
		if (localVersions.ContainsKey (filename) && (!remoteVersions.ContainsKey (filename) || remoteVersions[filename] == localVersions[filename])) 
		{
			loadJSONFile(filename, true, localVersion);
		}
		else 
		{
			loadJSONFile(filename, false, remoteVersions[filename]);
		}
	}
	
	private void loadJSONFile(string filename, bool loadLocalFile, int version, bool forceRedownload = false, string keyname = null, bool async = false)
	{
		StartCoroutine(loadJSON(filename, loadLocalFile, version, forceRedownload, keyname, async));
	}
	
	private IEnumerator loadJSON(string filename, bool loadLocalFile, int version, bool forceRedownload = false, string keyname = null, bool async = false)
	{
		if(keyname == null)
		{
			keyname = filename;
		}
		
		if(!canLoadFile(keyname) && !forceRedownload)
		{
			yield break;
		}
		// Past the guard this is always true, so an existing cached entry is removed before
		// downloading.
		forceRedownload = true;
		
		Debug.LogWarning("loading json: " + filename + " localfile: " + loadLocalFile + " version: " + version + " forceredownload: " + forceRedownload);
		if(loadLocalFile)
		{
			yield return this.loadLocalFile(filename, keyname, version, async);
			yield break;
		}
		if(forceRedownload && loadedJSONs.ContainsKey(keyname))
		{
			loadedJSONs.Remove(keyname);
		}
		
		string baseURL = Settings.jsonAddress;
		string fullURL = baseURL + filename + ".json";
		// Marks the key as in flight so canLoadFile rejects overlapping loads. It is removed again
		// whether the download succeeds or fails.
		downloadsInProgress.Add(keyname);
		ELog.startTimer("dl " + fullURL);
		WWW www = new WWW(fullURL);
		
		yield return www;
		ELog.endTimer("dl " + fullURL);
		downloadsInProgress.Remove(keyname);
		// On error the bundled file is stored under the same key and version.
		if(www.error != null)
		{
			Debug.LogError("download failed: " + fullURL + " " + www.error);
			yield return this.loadLocalFile(filename, keyname, version, async);
			yield break;
		}
		JSONAsset jsonAsset = new JSONAsset();
		jsonAsset.downloaded = true;
		jsonAsset.json = www.text;
		jsonAsset.version = version;
		www.Dispose();
		loadedJSONs[keyname] = jsonAsset;
	}

	private bool canLoadFile(string keyname)
	{
		// A key can be loaded only when it is neither cached nor downloading.
		if(downloadsInProgress.Contains(keyname) || loadedJSONs.ContainsKey(keyname))
		{
			return false;
		}
		return true;
	}

	public string readLocalJSON(string filename)
	{
		TextAsset localJSONListAsset = null;
		localJSONListAsset = Resources.Load<TextAsset>("json/" + filename);
		
		
		return localJSONListAsset.text;
	}
	
	IEnumerator loadLocalFile(string filename, string keyname, int version, bool async = false)
	{
		Debug.Log("JSONManager: loading local file: " + filename + ". version: " + version);
		TextAsset localJSONListAsset = null;
		// The async path yields until Resources finishes loading, and the sync path loads in the
		// same frame.
		if(async)
		{
			ResourceRequest rr = Resources.LoadAsync<TextAsset>("json/" + filename);
			yield return rr;
			localJSONListAsset = rr.asset as TextAsset;
		}
		else
		{
			localJSONListAsset = Resources.Load<TextAsset>("json/" + filename);
		}
		
		JSONAsset jsonAsset = new JSONAsset();
		jsonAsset.downloaded = true;
		jsonAsset.json = localJSONListAsset.text;
		jsonAsset.version = version;
		loadedJSONs[keyname] = jsonAsset;
	}
	
	
	public bool isFileLoaded(string keyname)
	{
		if(loadedJSONs.ContainsKey(keyname))
		{
			return true;
		}
		return false;
	}
	
	public IEnumerator waitForAllDownloads()
	{
		// Polls once per frame until every download has finished or failed.
		while(downloadsInProgress.Count > 0)
		{
			yield return null;
		}
	}
	
	public IEnumerator waitForFile(string keyname)
	{
		while(!loadedJSONs.ContainsKey(keyname))
		{
			yield return null;
		}
	}
}
