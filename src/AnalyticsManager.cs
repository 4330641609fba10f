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

	public void DoBattleStart(ServerObjects.ServerObj_Response response, string context, string mode, int battleID, List<int> heroIDs, int staminaCost)
	{
		Send("battle_start", "context", context, "mode", mode, "battle_id", battleID, "heroes", string.Join(",", heroIDs), "stamina_cost", staminaCost);
	}

	public void DoBattleEnd(ServerObjects.ServerObj_Response response, bool win, string context, int battleID = 0)
	{
		Send("battle_end", "win", win, "context", context, "battle_id", battleID);
	}

	// XP that a hero gained in battle with the share added by XP bonuses.
	public void DieHeroXPApplied(Character unit, int expGained, float pctApplied, int battleID)
	{
		Send("hero_xp_applied", "unit_id", unit.unitID, "class_id", unit.classID, "exp_gained", expGained, "pct_applied", pctApplied, "battle_id", battleID);
	}

	// A wave of a tutorial battle reached.
	public void DoTutorialWave(int battleID, int wave)
	{
		Send("tutorial_wave", "battle_id", battleID, "wave", wave);
	}

	public void DoTutorialStep(string step, int stepNumber)
	{
		Send("tutorial_step", "step", step, "step_number", stepNumber);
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
