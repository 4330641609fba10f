[System.Serializable]
public class GSMap : GSStaticData<GSMap>
{
	[Newtonsoft.Json.JsonProperty("mapID")]
	public int m_MapID;

	[Newtonsoft.Json.JsonProperty("name")]
	public string m_Name;

	// The environment prefab the battle loads for the map.
	[Newtonsoft.Json.JsonProperty("assetName")]
	public string m_AssetName;

	// The rounds the player has to win the battle in; 0 for no limit.
	[Newtonsoft.Json.JsonProperty("roundLimit")]
	public int m_RoundLimit;

	[Newtonsoft.Json.JsonProperty("ruleTooltipID")]
	public string m_RuleTooltipID;

	[Newtonsoft.Json.JsonProperty("battleModifierIDs")]
	public string[] m_BattleModifierIDs = new string[0];

	public bool HasRoundLimit()
	{
		return m_RoundLimit > 0;
	}

	public bool HasRuleToShow()
	{
		return GSTooltip.CanTooltipBeShown(m_RuleTooltipID);
	}

	public static GSMap GetMap(string mapID)
	{
		return ByID(mapID);
	}
}
