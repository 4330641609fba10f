/*
 * Caches the last matched PVP opponents as JSON and a tournament end time in PlayerPrefs, with
 * save, get and clear methods for each. isRefreshing is exposed read-only and is never set here.
 */
using UnityEngine;
using System.Text;
using System.Linq;
using UnityEngine.UI;
using Newtonsoft;
using Newtonsoft.Json;

public class PVPManager : Singleton<PVPManager> {

	private bool isRefreshing = false;

	const string lastPVPMatchedJSON = "lastPVPMatchedJSON";
	const string tournyEndTimeKey 	= "tournyEndTime";


	public bool IsRefreshing {
		get {
			return isRefreshing;
		}
	}


	// Tourny Bracket PVP stuff
	// pvpData saving
	public void CachedPVPMatch_Save(ServerObjects.pvpOppData[] oppData) {
		string jsonData = JsonConvert.SerializeObject(oppData);
		PlayerPrefs.SetString(lastPVPMatchedJSON, jsonData);
	}
	
	public ServerObjects.pvpOppData[] CachedPVPMatch_Get() {
		if(PlayerPrefs.HasKey(lastPVPMatchedJSON)) {
			// Reading the cache also replaces BattleInitData.potentialOpponentsData with the
			// stored list, besides returning the array.
			ServerObjects.pvpOppData[] outp = JsonConvert.DeserializeObject<ServerObjects.pvpOppData[]>(PlayerPrefs.GetString(lastPVPMatchedJSON));
			BattleInitData.potentialOpponentsData = outp.ToList();
			return outp;
		}
		return null;
	}
	
	public void CachedPVPMatch_Clear() {
		if(PlayerPrefs.HasKey(lastPVPMatchedJSON)) {
			PlayerPrefs.DeleteKey(lastPVPMatchedJSON);
		}
	}
	
	public void CachedTournyEndTime(float ts) {
		PlayerPrefs.SetFloat(tournyEndTimeKey, ts);
	}
	
	public float CacheTournyEndTime_Get() {
		if(PlayerPrefs.HasKey(tournyEndTimeKey)) {
			return PlayerPrefs.GetFloat(tournyEndTimeKey);
		}
		// Returns zero when no end time has been cached.
		return 0;
	}
	
	public void CachedTournyEndTime_Clear() {
		if(PlayerPrefs.HasKey(tournyEndTimeKey)) {
			PlayerPrefs.DeleteKey(tournyEndTimeKey);
		}
	}
}
