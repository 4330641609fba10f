/*
 * Talent rows, each one level of a talent group, carrying display data, a passive id and stat
 * values. ByGroupID gathers a group's rows by m_GroupID and sorts them by m_Level, so index 0 is
 * the lowest level present.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSTalent : GSStaticData<GSTalent>
{
	// The talent that this row is a level of.
	[JsonProperty("groupID")]
	public string m_GroupID;

	[JsonProperty("level")]
	public int m_Level;

	[JsonProperty("displayName")]
	public string m_DisplayName;

	[JsonProperty("displayDescription")]
	public string m_DisplayDescription;

	[JsonProperty("displayIcon")]
	public string m_DisplayIcon;

	[JsonProperty("passiveID")]
	public string m_PassiveID;

	[JsonProperty("attackPower")]
	public float m_AttackPower;

	[JsonProperty("skillPower")]
	public float m_SkillPower;

	[JsonProperty("maxHP")]
	public float m_MaxHP;

	[JsonProperty("speed")]
	public float m_Speed;

	[JsonProperty("defense")]
	public float m_Defense;

	[JsonProperty("crit")]
	public float m_Crit;

	[JsonProperty("critDamage")]
	public float m_CritDamage;

	// The levels of a talent, lowest first.
	public static List<GSTalent> ByGroupID(string groupID)
	{
		List<GSTalent> levels = new List<GSTalent>();
		// With no data loaded the result is empty.
		if (data != null)
		{
			foreach (GSTalent talent in data.Values)
			{
				if (talent.m_GroupID == groupID)
				{
					levels.Add(talent);
				}
			}
		}

		levels.Sort((x, y) => x.m_Level.CompareTo(y.m_Level));
		return levels;
	}
}
