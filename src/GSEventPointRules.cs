/*
 * Holds the rules by which an event awards points, read from private JSON fields. Callers gather
 * an event's rules with ByEventID or GetEventRulesByType. They then test a zone or battle against
 * that list with ZoneMatchesRule or BattleMatchesRules, where a zone or battle ID of 0 on a rule
 * acts as a wildcard.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSEventPointRules : GSStaticData<GSEventPointRules>
{
	public enum RuleType
	{
		/// <summary>
		/// Invalid is what a row holds when its JSON has no rule.
		/// </summary>
		Invalid = 0,
		EnemiesKilled,
		HeroSurvives,
		HasHero,
		HasAffinity,
		HasRarity,
		HasRace,
		BrawlTier,
		TrophyCountExponential,
	}

	[JsonProperty("eventID")]
	private string m_EventID = string.Empty;

	[JsonProperty("rule")]
	private RuleType m_Rule = RuleType.Invalid;

	[JsonProperty("intVariable")]
	private int m_IntVariable;

	// The rule's text argument (an affinity, a race ...) and its number argument (a multiplier or
	// an exponent).
	[JsonProperty("stringVariable")]
	private string m_StringVariable = string.Empty;

	[JsonProperty("value")]
	private float m_Value;

	// 0: the rule holds in every zone / battle.
	[JsonProperty("zoneID")]
	private int m_ZoneID;

	[JsonProperty("battleID")]
	private int m_BattleID;

	// The localization term of the rule's line in the event's rules popup.
	[JsonProperty("bonusText")]
	private string m_BonusText = string.Empty;

	[JsonIgnore]
	public RuleType Rule
	{
		get { return m_Rule; }
	}

	[JsonIgnore]
	public int IntVariable
	{
		get { return m_IntVariable; }
	}

	[JsonIgnore]
	public string StringVariable
	{
		get { return m_StringVariable; }
	}

	[JsonIgnore]
	public float Value
	{
		get { return m_Value; }
	}

	public string GetBonusText()
	{
		// An empty term gives an empty line instead of a localization lookup; otherwise the int
		// variable is passed along as the term's argument.
		return string.IsNullOrEmpty(m_BonusText) ? string.Empty : LocUtil.Localize(m_BonusText, m_IntVariable);
	}

	/// <summary>
	/// Scans every loaded rule and returns an empty list, never null, when data is unloaded or
	/// nothing matches.
	/// </summary>
	public static List<GSEventPointRules> ByEventID(string eventID)
	{
		List<GSEventPointRules> rules = new List<GSEventPointRules>();
		if (data != null)
		{
			foreach (GSEventPointRules rule in data.Values)
			{
				if (rule.m_EventID == eventID)
				{
					rules.Add(rule);
				}
			}
		}

		return rules;
	}

	public static List<GSEventPointRules> GetEventRulesByType(string eventID, RuleType[] types)
	{
		List<GSEventPointRules> rules = ByEventID(eventID);
		// Keeps only rules whose type is in types, so an empty types array removes them all.
		rules.RemoveAll(rule => System.Array.IndexOf(types, rule.m_Rule) < 0);
		return rules;
	}

	public static bool ZoneMatchesRule(int zoneID, List<GSEventPointRules> rules)
	{
		// True as soon as any rule is zone-wide (0) or names this zone, and an empty list gives
		// false. For example, rules with zones 5 and 0 match any zone.
		foreach (GSEventPointRules rule in rules)
		{
			if (rule.m_ZoneID == 0 || rule.m_ZoneID == zoneID)
			{
				return true;
			}
		}

		return false;
	}

	public static bool BattleMatchesRules(int battleID, List<GSEventPointRules> rules)
	{
		// The battle's zone lets a zone-only rule match a battle. If the battle is unknown, only
		// rules with zone 0 can match.
		DB.BattleDB.BattleDBItem battle = DB.BattleDB.GetBattleByID(battleID);
		foreach (GSEventPointRules rule in rules)
		{
			// Both conditions must hold on the same rule: a rule with battle 0 and zone 7 matches
			// any battle in zone 7.
			bool battleMatches = rule.m_BattleID == 0 || rule.m_BattleID == battleID;
			bool zoneMatches = rule.m_ZoneID == 0 || (battle != null && rule.m_ZoneID == battle.zoneID);
			if (battleMatches && zoneMatches)
			{
				return true;
			}
		}

		return false;
	}
}
