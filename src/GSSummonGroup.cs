/*
 * Summon group rows, one per hero. GetSummonGroupsForItemID finds a key through
 * GSSummonKey.ByItemID and gathers its group's rows. CharactersForItemID turns those rows into
 * loaded characters, skipping ids that are not loaded.
 */
using System.Collections.Generic;

// One hero of a summon group: the heroes that a summon key can give.
[System.Serializable]
public class GSSummonGroup : GSStaticData<GSSummonGroup>
{
	public string summonGroupID;
	public string characterID;
	public int heroPiecesMin;
	public int owningCondition;

	public static GSSummonGroup BySummonGroupID(string summonGroupID)
	{
		List<GSSummonGroup> groups = ByGroup(summonGroupID);
		// Only the first matching row, in the data's order.
		return groups.Count > 0 ? groups[0] : null;
	}

	private static List<GSSummonGroup> ByGroup(string summonGroupID)
	{
		List<GSSummonGroup> groups = new List<GSSummonGroup>();
		if (data != null)
		{
			foreach (GSSummonGroup group in data.Values)
			{
				if (group.summonGroupID == summonGroupID)
				{
					groups.Add(group);
				}
			}
		}

		return groups;
	}

	// The heroes of the summon group of the key item.
	public static List<GSSummonGroup> GetSummonGroupsForItemID(int itemID)
	{
		GSSummonKey key = GSSummonKey.ByItemID(itemID);
		// An item that is no summon key gives an empty list.
		return key != null ? ByGroup(key.summonGroupID) : new List<GSSummonGroup>();
	}

	public static List<GSCharacter> CharactersForItemID(int itemID)
	{
		List<GSCharacter> characters = new List<GSCharacter>();
		foreach (GSSummonGroup group in GetSummonGroupsForItemID(itemID))
		{
			if (GSCharacter.IDExists(group.characterID))
			{
				characters.Add(GSCharacter.ByID(group.characterID));
			}
		}

		return characters;
	}
}
