/*
 * Static bonus-character records, each linking a character to a bounty event with a kill
 * multiplier, plus a lazily built index from bounty event ID to record IDs. init groups every
 * loaded record by bountyEventID. ByBountyEventID builds the index if it is null and resolves the
 * stored IDs through ByID. OnClearStaticCache drops the index, so the next lookup rebuilds it from
 * the current data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
public class GSBountyEventBonusCharacter : GSStaticData<GSBountyEventBonusCharacter>
{
	public string bountyEventID;

	public string characterID;

	public float killMultiplier;

	/// <summary>
	/// Maps a bounty event ID to its bonus character IDs. Null until init runs; the first
	/// ByBountyEventID call builds it lazily, and again after OnClearStaticCache.
	/// </summary>
	private static Dictionary<string, List<string>> idsByBountyEventIDs = null;
	public static void init()
	{
		GSBountyEventBonusCharacter.idsByBountyEventIDs = new Dictionary<string, List<string>>(GSStaticData<GSBountyEventBonusCharacter>.data.Count);
		foreach (GSBountyEventBonusCharacter bonusCharacter in GSStaticData<GSBountyEventBonusCharacter>.data.Values)
		{
			// Records without an event ID are logged and left out of the index, so no lookup
			// returns them.
			if (bonusCharacter.bountyEventID == null)
			{
				Debug.LogError("bountyEventID for " + bonusCharacter.id + " is null. Skipping.");
			}
			else
			{
				if (!GSBountyEventBonusCharacter.idsByBountyEventIDs.ContainsKey(bonusCharacter.bountyEventID))
				{
					GSBountyEventBonusCharacter.idsByBountyEventIDs[bonusCharacter.bountyEventID] = new List<string>();
				}
				GSBountyEventBonusCharacter.idsByBountyEventIDs[bonusCharacter.bountyEventID].Add(bonusCharacter.id);
			}
		}
	}
	/// <summary>
	/// Returns null, not an empty list, for an event ID that has no bonus characters. Results come
	/// back in the order data.Values produced them.
	/// </summary>
	public static List<GSBountyEventBonusCharacter> ByBountyEventID(string bountyEventID)
	{
		if (GSBountyEventBonusCharacter.idsByBountyEventIDs == null)
		{
			GSBountyEventBonusCharacter.init();
		}
		if (GSBountyEventBonusCharacter.idsByBountyEventIDs.ContainsKey(bountyEventID))
		{
			List<GSBountyEventBonusCharacter> bonusCharacters = new List<GSBountyEventBonusCharacter>();
			if (GSBountyEventBonusCharacter.idsByBountyEventIDs[bountyEventID] != null)
			{
				for (int i = 0; i < GSBountyEventBonusCharacter.idsByBountyEventIDs[bountyEventID].Count; i++)
				{
					bonusCharacters.Add(GSStaticData<GSBountyEventBonusCharacter>.ByID(GSBountyEventBonusCharacter.idsByBountyEventIDs[bountyEventID][i]));
				}
			}
			return bonusCharacters;
		}
		return null;
	}

	protected override void OnClearStaticCache()
	{
		idsByBountyEventIDs = null;
	}
}
