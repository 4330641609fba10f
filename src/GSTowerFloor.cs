/*
 * Tower floor rows: each floor's index, battle, reward item and tooltip, plus hero restrictions
 * stored as strings. m_Restrictions parses those strings on its first read and caches the result.
 * The static methods list the floors in order, count them or find one by index.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSTowerFloor : GSStaticData<GSTowerFloor>
{
	[JsonProperty("index")]
	public int m_Index;

	[JsonProperty("battleID")]
	public int m_BattleID;

	[JsonProperty("battleRewardItemMpNameID")]
	public string m_BattleRewardItemMpNameID;

	[JsonProperty("restrictions")]
	private string[] m_RestrictionStrings = new string[0];

	[JsonIgnore]
	private CharacterRestriction[] m_ParsedRestrictions;

	// The hero restrictions of the floor, read from their restriction strings once.
	[JsonIgnore]
	public CharacterRestriction[] m_Restrictions
	{
		get
		{
			if (m_ParsedRestrictions == null)
			{
				List<CharacterRestriction> restrictions = new List<CharacterRestriction>();
				foreach (string restriction in m_RestrictionStrings)
				{
					CharacterRestriction parsed = CharacterRestriction.FromRestrictionString(restriction);
					// Strings that do not parse are left out.
					if (parsed != null)
					{
						restrictions.Add(parsed);
					}
				}

				// Cached even when empty, so parsing runs once per row.
				m_ParsedRestrictions = restrictions.ToArray();
			}

			return m_ParsedRestrictions;
		}
	}

	[JsonProperty("tooltipID")]
	public string m_TooltipID;

	// The floors, bottom first.
	public static List<GSTowerFloor> GetTowerFloors()
	{
		List<GSTowerFloor> floors = data != null ? new List<GSTowerFloor>(data.Values) : new List<GSTowerFloor>();
		floors.Sort((x, y) => x.m_Index.CompareTo(y.m_Index));
		return floors;
	}

	public static int GetTowerFloorCount()
	{
		// The count of loaded rows, which equals the floor count only while each index appears
		// once.
		return data != null ? data.Count : 0;
	}

	public static GSTowerFloor GetTowerFloor(int index)
	{
		if (data == null)
		{
			return null;
		}

		foreach (GSTowerFloor floor in data.Values)
		{
			if (floor.m_Index == index)
			{
				return floor;
			}
		}

		return null;
	}
}
