using Newtonsoft.Json;

[System.Serializable]
public class GSTalent : GSStaticData<GSTalent>
{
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
}
