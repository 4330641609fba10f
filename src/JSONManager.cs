using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using Newtonsoft.Json;

public class JSONManager : Singleton<JSONManager> {

	private Dictionary<string, JSONAsset> loadedJSONs = new Dictionary<string, JSONAsset>();
	private HashSet<string> downloadsInProgress = new HashSet<string>();

	//for all downloaded file, versioning contained here.
	private Dictionary<string, int> localVersions = new Dictionary<string, int>();
	private Dictionary<string, int> remoteVersions = new Dictionary<string, int>();

	//handles loading of json files from the json folder in the resources folder
	public static T loadLocalJSON<T>(string filename){
		TextAsset jsonAsset = null;
		
		jsonAsset = Resources.Load<TextAsset> ("json/" + filename);

		// Throws when the resource is missing, because jsonAsset is then null.
		return JsonConvert.DeserializeObject<T> (jsonAsset.text);
	}

	//gets the specified json file
	public string getJSON(string filename){

		if(!loadedJSONs.ContainsKey(filename)){
			Debug.LogWarning ("JSON file " + filename + " was not loaded yet! loading local file");

			//this is a failsafe, loading should be done somewhere else!
			loadJSONFile(filename, true, -1, downloadsInProgress.Contains(filename), null, false);
		}

		return loadedJSONs[filename].json;
	}

	//get a file async
	public void getJSONAsync(string filename, Action<string> completeCallback){

		if(loadedJSONs.ContainsKey(filename)){
			if(completeCallback != null)
				completeCallback( loadedJSONs[filename].json );
			return;
		}else{
			Debug.LogWarning ("JSON file " + filename + " was not loaded yet! loading local file");
		}

		StartCoroutine( getJSONAsyncCoroutine(filename, completeCallback) );
	}

	//helper coroutine
	public IEnumerator getJSONAsyncCoroutine(string filename, Action<string> completeCallback){
		// The inner coroutine skips loading when the file is already in progress or loaded, so
		// waitForFile covers a download started elsewhere.
		yield return loadJSON (filename, true, -1, false, null, true);

		//wait for file
		yield return waitForFile (filename);


		if(completeCallback != null){

			completeCallback( loadedJSONs[filename].json );
		}
	}
	
	
	public void startLoadJSONFile(string filename){


		int localVersion = -1;
		
		if(localVersions.ContainsKey(filename)) localVersion = localVersions[filename];

		//only download when local copies don't match remote copy
		if( localVersions.ContainsKey(filename) && (!remoteVersions.ContainsKey (filename) || remoteVersions [filename] == localVersions [filename])) {
			loadJSONFile(filename, true, localVersion);
		} else {
			loadJSONFile(filename, false, remoteVersions[filename]);
		}

	}

	//submits a file to be downloaded.
	private void loadJSONFile(string filename, bool loadLocalFile, int version, bool forceRedownload=false, string keyname=null, bool async = false){
		StartCoroutine ( loadJSON(filename, loadLocalFile, version, forceRedownload, keyname, async) );
	}

	//loads json
	private IEnumerator loadJSON(string filename, bool loadLocalFile, int version, bool forceRedownload=false, string keyname=null, bool async = false){

		// keyname lets one file be stored under a different dictionary key. It defaults to the
		// filename.
		if(keyname == null) keyname = filename;

		//skip load and return if already loaded
		if(!canLoadFile(keyname) && !forceRedownload){
			yield break;
		}

		// After the skip check passes, any existing entry under keyname is always replaced on
		// download.
		forceRedownload = true;

		Debug.LogWarning ("loading json: " + filename + " localfile: " + loadLocalFile + " version: " + version + " forceredownload: " + forceRedownload);

		//skip straight to local file loader
		if(loadLocalFile){
			yield return this.loadLocalFile(filename, keyname, version, async);
			yield break;
		}

		//Delete old file if we're downloading a newer file. 
		if(forceRedownload && loadedJSONs.ContainsKey(keyname)){
			loadedJSONs.Remove(keyname);
		}

		//download file
		String baseURL = Settings.jsonAddress;
		String fullURL = baseURL + filename + ".json";
		
		// Marking the file as in progress before the request stops a second concurrent load of the
		// same key through canLoadFile.
		downloadsInProgress.Add(keyname);

		ELog.startTimer("dl " + fullURL);

		WWW www = new WWW(fullURL);
		
		yield return www;

		ELog.endTimer("dl " + fullURL);

		downloadsInProgress.Remove(keyname);

		// A failed download falls back to the bundled resource with the same name, so a file must
		// ship locally for the fallback to work.
		if(www.error != null){
			Debug.LogError( "download failed: " + fullURL + " " + www.error );
			//load local file
			yield return this.loadLocalFile(filename, keyname, version, async);
			yield break;
		}

		//Initiate container
		JSONAsset a = new JSONAsset();
		a.downloaded = true;
		//load text
		a.json = www.text;
		a.version = version;

		www.Dispose();

		//save to dictionary
		loadedJSONs [keyname] = a;
	}

	//returns true if we should continue loading this file
	private bool canLoadFile(string keyname){
		//stop loading this file because it's either already being loaded or already loaded
		if(downloadsInProgress.Contains(keyname) || loadedJSONs.ContainsKey(keyname) ){
			return false;
		}

		return true;
	}

	public string readLocalJSON(string filename){
		TextAsset jsonAsset = Resources.Load<TextAsset> ("json/" + filename);
		return jsonAsset.text;
	}

	private IEnumerator loadLocalFile(string filename, string keyname, int version, bool async = false){

		Debug.Log ("JSONManager: loading local file: " + filename + ". version: " + version);

		TextAsset localJSONListAsset = null;

		//load async
		if(async){
			ResourceRequest request = Resources.LoadAsync<TextAsset>( "json/" + filename );
			yield return request;

			localJSONListAsset = request.asset as TextAsset;

		}else{

			//load syncronously
			localJSONListAsset = Resources.Load<TextAsset> ("json/" + filename);
		}
		
		//save to dictionary
		JSONAsset a = new JSONAsset();
		// Local loads are also flagged as downloaded.
		a.downloaded = true;
		a.json = localJSONListAsset.text;
		a.version = version;
		
		//save local file in JSON dictionary
		loadedJSONs [keyname] = a;
	}

	//used to check if a file is loaded
	public bool isFileLoaded(string keyname){
		if(loadedJSONs.ContainsKey (keyname))
			return true;

		return false;
	}

	//waits for all files to be loaded
	public IEnumerator waitForAllDownloads(){
		while(downloadsInProgress.Count > 0){
			yield return null;
		}
	}

	//waits for a file to be downloaded
	public IEnumerator waitForFile(string keyname){
		// Never ends when the file fails to load, for example when a local resource is missing and
		// the load throws.
		while(!loadedJSONs.ContainsKey(keyname)){
			yield return null;
		}
	}
}
