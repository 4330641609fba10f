using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class RaidEventBoostData
{
	
	//This is what used to keep track of the current boost level of an event
	[JsonProperty("eventID")]
	private string m_EventID = string.Empty;

	[JsonProperty("currentLevel")]
	private int? m_CurrentLevel = 0;

	[JsonProperty("lastLevelTSAsUnixTimestamp")]
	private int? m_LastLevelTimestamp = 0;

	public RaidEventBoostData()
	{

	}

	/// <summary>
	/// Null fields mark "not sent", so a later UpdateFromServer fills in only what the server
	/// supplies.
	/// </summary>
	public static RaidEventBoostData GetEmpty(string eventID)
	{
		var instance = new RaidEventBoostData();
		instance.m_EventID = eventID;
		instance.m_CurrentLevel = null;
		instance.m_LastLevelTimestamp = null;
		instance.LastLevelDateTime = DBTimeHelper.ConvertToDateTime(0);

		return instance;
	}

	public int LastLevelTimestamp { get { return m_LastLevelTimestamp ?? 0; } }

	public DateTime LastLevelDateTime { get; private set; }

	public int GetCurrentLevel()
	{
		// A null or zero level never decays, so the tier lookup is skipped.
		if (m_CurrentLevel == null || m_CurrentLevel == 0)
		{
			return 0;
		}

		int currentBoostLevel = m_CurrentLevel.Value;
		DateTime now = DBTimeHelper.GetCurrentDBDateTime();
		DateTime lastLevelChange = LastLevelDateTime;

		// Walks forward one decay period per level, each period taken from the tier of the level
		// being decayed, until the next step lies in the future.
		while (currentBoostLevel > 0 && lastLevelChange < now)
		{
			//Based on the current level, find the evt boost tier (so we can find decay)
			GSRaidEventBoostTier boostTier = GSRaidEventBoostTier.GetTierForLevel(m_EventID, currentBoostLevel);
			if (boostTier == null)
			{
				Debug.LogWarningFormat("Could not find boost tier for event {0} at level {1}", m_EventID, currentBoostLevel);
				return 0;
			}

			//Add the amount of time to decay current level
			lastLevelChange = lastLevelChange.AddSeconds(boostTier.DecayPeriod);

			if (lastLevelChange > now)
			{
				return currentBoostLevel;
			}

			currentBoostLevel--;
		}
		return currentBoostLevel;
	}

	public int GetSecondsUntilNextDecay()
	{
		if (m_CurrentLevel == null || m_CurrentLevel == 0)
		{
			return -1;
		}

		int currentBoostLevel = m_CurrentLevel.Value;
		DateTime now = DBTimeHelper.GetCurrentDBDateTime();
		DateTime lastLevelChange = LastLevelDateTime;

		// Uses <= where GetCurrentLevel uses <, so a decay landing exactly on now counts as
		// already passed here.
		while (currentBoostLevel > 0 && lastLevelChange <= now)
		{
			//Based on the current level, find the evt boost tier (so we can find decay)
			GSRaidEventBoostTier boostTier = GSRaidEventBoostTier.GetTierForLevel(m_EventID, currentBoostLevel);

			if (boostTier == null)
			{
				Debug.LogWarningFormat("Could not find boost tier for event {0} at level {1}", m_EventID, currentBoostLevel);
				// A missing tier reports 0 seconds, not the -1 used when there is no pending
				// decay.
				return 0;
			}

			//Add the amount of time to decay current level
			lastLevelChange = lastLevelChange.AddSeconds(boostTier.DecayPeriod);

			if (lastLevelChange > now)
			{
				// Whole seconds left before the current level drops one step, e.g. decay due at
				// 12:00:30 with now 12:00:00 gives 30.
				return (int) (lastLevelChange - now).TotalSeconds;
			}

			currentBoostLevel--;
		}

		return -1;
	}

	public int GetSecondsUntilMultiplierDecay()
	{
		//We need this so we can determine when the multiplier will decay
		int secondsUntilDecay = GetSecondsUntilNextDecay();

		int currentLevel = GetCurrentLevel();

		GSRaidEventBoostTier boostTier = GSRaidEventBoostTier.GetTierForLevel(m_EventID, currentLevel);
		if (boostTier != null)
		{
			//Since we are just testing #s against zero and to boost level #s
			//we are going to use decay at the base level to determine remaining time
			int levelsToDecay = currentLevel - boostTier.MinLevel; //inclusive
			// If secondsUntilDecay is -1 because no decay is pending, this sum carries the -1 with
			// it.
			secondsUntilDecay += boostTier.DecayPeriod * levelsToDecay;
		}

		return secondsUntilDecay;
	}

	internal void UpdateFromServer(RaidEventBoostData fromServer)
	{
		if (fromServer == null)
		{
			return;
		}

		//sometimes level and meta come in different patches, if just one... don't include
		//basically if the existing value has a value and the cloud one doesn't... don't overwrite
		if (fromServer.m_CurrentLevel.HasValue)
		{
			m_CurrentLevel = fromServer.m_CurrentLevel;
		}

		if (fromServer.m_LastLevelTimestamp.HasValue)
		{
			m_LastLevelTimestamp = fromServer.m_LastLevelTimestamp;
			// LastLevelDateTime is only derived from the timestamp, so it must be rebuilt whenever
			// the timestamp changes.
			OnDeserialized();
		}
	}

	[OnDeserialized]
	private void OnDeserialized(StreamingContext context)
	{
		//make sure we bind it to "now" when the client is receiving it
		OnDeserialized();
	}

	private void OnDeserialized()
	{
		LastLevelDateTime = DBTimeHelper.ConvertToDateTime(m_LastLevelTimestamp ?? 0);
	}

}
