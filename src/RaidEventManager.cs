/*
 * Keeps a per-event cache of raid data, filled and merged by UpdateCachedDataFromServer, and wraps
 * the raid server messages. Request callbacks read back from the cache instead of from the
 * response. They therefore see new data only once UpdateCachedDataFromServer has stored it. Update
 * polls the cache about once a second for time-driven titan phase changes. It compares each phase
 * against the last one stored in m_Phases and raises OnTitanPhaseChanged when a phase differs.
 * UpdateUserTeam changes the cache locally before the server answers.
 */
using System;
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;

public partial class RaidEventManager : Singleton<RaidEventManager> {
	/// <summary>
	/// Construction is private, so instances come only through the Singleton base.
	/// </summary>
	private RaidEventManager() {
        
		m_EventData = new Dictionary<string, RaidEventData>();
		m_Phases = new Dictionary<string, GSRaidEventPhase.TitanPhase>();
	}

	public static event Action<string> OnEventDataUpdated;
	public static event Action<RaidEventUnitData[], GSRaidEventPhase.TitanPhase> OnUserTeamUpdated;
	public static event Action<string> OnTitanPhaseChanged;
    
	private void Update() {

		if (BlitzHelper.currentUser == null || m_EventData.Count == 0)
			return;

		// Clamp01 stops a long frame from carrying time past 1. For example, frame times of 0.4
		// each give 0.4, 0.8, then 1.0 (clamped from 1.2), which triggers the check and resets the
		// timer.
		m_Timer = Mathf.Clamp01(m_Timer + Time.deltaTime);
		if (m_Timer < 1f)
			return;

		m_Timer = 0f;

		foreach (KeyValuePair<string, RaidEventData> kvp in m_EventData) {

			// Phases driven by damage are skipped. Only phases that change over time are polled
			// here.
			if (kvp.Value.Event.PhaseDriver == GSRaidEventPhase.PhaseDriver.Damage)
				continue;

			GSRaidEventPhase.TitanPhase titanPhase = kvp.Value.GetCurrentTitanPhase();
			// Every key in m_EventData also has an m_Phases entry, because both are added together
			// in UpdateCachedDataFromServer. This indexer therefore does not miss.
			if (m_Phases[kvp.Key] != titanPhase) {

				m_Phases[kvp.Key] = titanPhase;
				OnTitanPhaseChanged?.Invoke(kvp.Key);
			}
		}
	}

	public void Initialize() {

		// Requests data for every raid event scheduled for today. A null callback means the
		// request only refreshes the cache.
		List<RaidEvent> events = GSSchedule.GetSchedulablesForCurrentDate<RaidEvent>();
		for (int i = 0; i < events.Count; i++)
			GetEventData(events[i].id, null);
	}

	public RaidEventData GetCachedEventData(string eventID) {

		RaidEventData data = null;
		m_EventData.TryGetValue(eventID, out data);

		return data;
	}

	/// <summary>
	/// Unknown event IDs return an empty dictionary, not null.
	/// </summary>
	public Dictionary<int, List<RaidEventUnitData>> GetAllCachedGuildTeams(string eventID) {

		RaidEventData data = null;
		if (m_EventData.TryGetValue(eventID, out data))
			return data.GetAllGuildTeams();

		return new Dictionary<int, List<RaidEventUnitData>>();
	}

	public Dictionary<int, List<RaidEventUnitData>> GetAllCachedGuildTeamsByPhase(string eventID, GSRaidEventPhase.TitanPhase phase) {

		RaidEventData data = null;
		if (m_EventData.TryGetValue(eventID, out data))
			return data.GetGuildTeamsByPhase(phase);

		return new Dictionary<int, List<RaidEventUnitData>>();
	}

	public RaidEventBoostData GetCachedBoost(string eventID) {

		RaidEventData data = null;
		if (m_EventData.TryGetValue(eventID, out data))
			return data.BoostData;

		return null;
	}

	public void GetEventData(string eventID, Action<RaidEventData> callback) {

		ServerManager.Instance.SendMSG_GetRaidEventData(eventID, response => {

			// The callback runs only when the response and its raidEventData are both non-null.
			// Otherwise it is never called.
			if (response != null && response.raidEventData != null && callback != null)
				callback(GetCachedEventData(eventID));
		});
	}

	public void GetGuildTeams(string eventID, Action<Dictionary<int, List<RaidEventUnitData>>> callback) {

		ServerManager.Instance.SendMSG_GetRaidEventTeams(eventID, response => {

			if (response != null && response.raidEventData != null && callback != null)
				callback(GetAllCachedGuildTeams(eventID));
		});
	}

	public void GetBoost(string eventID, Action<RaidEventBoostData> callback) {

		ServerManager.Instance.SendMSG_GetRaidEventBoost(eventID, response => {

			if (response != null && response.raidEventData != null && callback != null)
				callback(GetCachedBoost(eventID));
		});
	}

	public void UseBoostItem(string eventID, int itemID, Action<RaidEventBoostData> callback) {

		ServerManager.Instance.SendMSG_UseRaidEventBoostItem(eventID, itemID, response => {

			// This callback runs for any response. It returns the cached boost, which is null if
			// the event is not cached.
			if (callback != null)
				callback(GetCachedBoost(eventID));
		});
	}

	public void UpdateUserTeam(string eventID, int[] unitIDs, GSRaidEventPhase.TitanPhase phase, Action callback) {

		// Requires the event to be cached and a current user to be set. The user's votes and team
		// are replaced locally before the server answers.
		RaidEventData eventData = GetCachedEventData(eventID);
		eventData.ClearVotesForUser(phase, BlitzHelper.currentUser.ID);
		eventData.UpdateLocalUserTeam(phase, unitIDs);

		ServerManager.Instance.SendMSG_UpdateRaidEventTeam(eventID, unitIDs, phase, response => {

			// Raised for every response, including failed ones. After a failure it still reports
			// the locally updated team.
			OnUserTeamUpdated?.Invoke(GetCachedEventData(eventID).GetSelectedUserTeam(phase), phase);

			if (response != null && response.raidEventData != null && callback != null)
				callback();
		});
	}

	public void CastVote(string eventID, GSRaidEventPhase.TitanPhase phase, int votedForUserID, int vote, Action onComplete) {

		ServerManager.Instance.SendMSG_RaidEventCastVote(eventID, phase, votedForUserID, vote, response => {

			// onComplete runs for any response, whether or not the vote succeeded.
			if (onComplete != null)
				onComplete();
		});
	}

	public void SkipTeam(string eventID, GSRaidEventPhase.TitanPhase phase, Action onComplete) {

		ServerManager.Instance.SendMSG_RaidEventSkipTeam(eventID, phase, response => {

			if (onComplete != null)
				onComplete();
		});
	}

	public void UpdateCachedDataFromServer(Dictionary<string, RaidEventData> eventData) {

		if (eventData == null)
			return;

		foreach (KeyValuePair<string, RaidEventData> kvp in eventData) {

			// A new ID stores the data and its current phase without raising a phase change. An
			// existing entry is merged in place, so anyone holding that object sees the update.
			if (!m_EventData.ContainsKey(kvp.Key)) {

				m_EventData.Add(kvp.Key, kvp.Value);
				m_Phases.Add(kvp.Key, kvp.Value.GetCurrentTitanPhase());

			} else {

				m_EventData[kvp.Key].UpdateFromServer(kvp.Value);
			}

			// Raised for each key received, whether the entry is new or updated.
			OnEventDataUpdated?.Invoke(kvp.Key);
		}
	}
}
