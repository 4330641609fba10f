[System.Serializable]
public class GSMap : GSStaticData<GSMap>
{
	[Newtonsoft.Json.JsonProperty("name")]
	public string m_Name;

	[Newtonsoft.Json.JsonProperty("ruleTooltipID")]
	public string m_RuleTooltipID;

	[Newtonsoft.Json.JsonProperty("battleModifierIDs")]
	public string[] m_BattleModifierIDs = new string[0];

	public static GSMap GetMap(string mapID)
	{
		return ByID(mapID);
	}
}
