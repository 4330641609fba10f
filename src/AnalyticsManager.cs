using System.Collections.Generic;

// The game's analytics events: each call sends one named event, with what the caller gives, through
// Analytics (which adds the common attributes and hands it to the analytics services).
public class AnalyticsManager : Singleton<AnalyticsManager>
{
	// Where the player is ("village", "battle"), sent with the events.
	public string area;

	public void SetUrl(string url)
	{
		Analytics.Instance.UpdateCommonAttribute("analytics_url", url);
	}

	public void DoEndpoints(string url, string assetBundleAddress, string serverAddress, string jsonAddress, string environment)
	{
		Send("endpoints", "url", url, "asset_bundle_address", assetBundleAddress, "server_address", serverAddress, "json_address", jsonAddress, "environment", environment);
	}

	public void DoError(string message, string extraInfo)
	{
		Send("error", "message", message, "info", extraInfo);
	}

	public void DoException(string logString, string stackTrace)
	{
		Send("exception", "message", logString, "stack_trace", stackTrace);
	}

	public void DoInstall()
	{
		Send("install");
	}

	public void DoSessionStart()
	{
		Send("session_start");
	}

	public void LoadScreen(float seconds, bool firstLoad)
	{
		Send("load_screen", "seconds", seconds, "first_load", firstLoad);
	}

	public void ServerCallFailure(string command, float seconds, string error)
	{
		Send("server_call_failure", "command", command, "seconds", seconds, "error", error);
	}

	public void ServerCallDelay(string command, float seconds)
	{
		Send("server_call_delay", "command", command, "seconds", seconds);
	}

	// A battle opened: its kind ("pve", "pvp" ...), the battle's id (in PvP the opponent's user id),
	// the heroes taken in, and the stamina it cost; the server's answer, if there is one, says
	// whether it was opened.
	public void DoBattleStart(ServerObjects.ServerObj_Response response, string context, string battleType, int battleID, List<int> unitIDs, int staminaCost)
	{
		Send("battle_start", "context", context, "battle_type", battleType, "battle_id", battleID,
			"unit_ids", unitIDs != null ? string.Join(",", unitIDs) : string.Empty, "stamina_cost", staminaCost,
			"server_success", response != null && response.success);
	}

	// A battle over: won or lost, in the battle's game mode; the battle's id is the one being
	// played unless the caller names one.
	public void DoBattleEnd(ServerObjects.ServerObj_Response response, bool win, string context, int battleID = -1)
	{
		Send("battle_end", "win", win, "context", context, "game_mode", BattleInitData.gameMode.ToString(),
			"battle_id", battleID >= 0 ? battleID : BattleInitData.GetBattleID(),
			"server_success", response != null && response.success);
	}

	// A wave of a tutorial battle reached.
	public void DoTutorialWave(int battleID, int wave)
	{
		Send("tutorial_wave", "battle_id", battleID, "wave", wave);
	}

	// The event's data from name/value pairs, with the area.
	private void Send(string eventName, params object[] pairs)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		for (int i = 0; i + 1 < pairs.Length; i += 2)
		{
			data[(string)pairs[i]] = pairs[i + 1];
		}
		if (area != null)
		{
			data["area"] = area;
		}
		Analytics.Instance.sendEvent(eventName, data);
	}
}
