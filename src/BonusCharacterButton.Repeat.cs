/*
 * Shows a bonus rule as an icon button and opens a matching tooltip when it is clicked. Setup
 * stores one rule and picks the icon from its type. SetupAsBrawlTier instead keeps a list of tier
 * rules. OnButtonClick switches on the stored rule's type to open either the plain tooltip built
 * in Setup or a detailed trophy or brawl breakdown. Both breakdowns build their text through
 * Core.Str and read tuning values from GSProperties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class BonusCharacterButton : MonoBehaviour
{
	private void Awake()
	{
		m_Button.onClick.AddListener(OnButtonClick);
	}

	public void Setup(GSEventPointRules rule, string tooltipTitle, string tooltipText)
	{
		m_Rule = rule;
		m_Tooltip = new GSTooltip
		{
			localizedHeaderText = tooltipTitle,
			localizedInfoText = tooltipText
		};
		// BrawlTier has no case here, so it reaches the warning; brawl-tier buttons must be set up
		// through SetupAsBrawlTier.
		switch (rule.Rule)
		{
		case GSEventPointRules.RuleType.HeroSurvives:
		case GSEventPointRules.RuleType.HasHero:
			SetupAsCharacter();
			break;
		case GSEventPointRules.RuleType.HasAffinity:
			SetupAsAffinity();
			break;
		case GSEventPointRules.RuleType.HasRarity:
			SetupAsRarity();
			break;
		case GSEventPointRules.RuleType.HasRace:
			SetupAsRace();
			break;
		case GSEventPointRules.RuleType.TrophyCountExponential:
			SetupAsTrophyCountExponential();
			break;
		default:
			Debug.LogWarningFormat("Received invalid rule type for event bonus character: {0}", m_Rule.Rule);
			break;
		}
	}

	public void SetupAsBrawlTier(IEnumerable<GSEventPointRules> rules)
	{
		// The rules are copied into a new list, which GetBrawlDetailsString later sorts in place.
		// m_Rule takes the first entry so the click handler has a rule to switch on. With an empty
		// list, m_Rule keeps whatever value it had before.
		m_BrawlTierRules = new List<GSEventPointRules>(rules);
		if (m_BrawlTierRules.Count > 0)
		{
			m_Rule = m_BrawlTierRules[0];
		}
		m_MainImage.SetSprite(GSProperties.ByIdAsString("event rule brawl tier sprite"), false);
		m_RarityImage.gameObject.SetActive(value: false);
	}

	private void SetupAsCharacter()
	{
		GSCharacter character = GSCharacter.ByClassID(m_Rule.IntVariable);
		m_MainImage.SetSprite(character.image, false);
		m_RarityImage.gameObject.SetActive(value: true);
		m_RarityImage.SetSprite(character.rarityIcon, false);
	}

	private void SetupAsAffinity()
	{
		m_MainImage.SetSprite("Frame_" + m_Rule.StringVariable, false);
		m_RarityImage.gameObject.SetActive(value: false);
	}

	private void SetupAsRace()
	{
		string prefix = GSProperties.ByIdAsString("event rule has race sprite prefix");
		m_MainImage.SetSprite(prefix + m_Rule.StringVariable, false);
		m_RarityImage.gameObject.SetActive(value: false);
	}

	private void SetupAsRarity()
	{
		// The level is zero-padded to two digits, so level 3 gives "Frame_Rarity03".
		m_MainImage.SetSprite("Frame_Rarity" + m_Rule.IntVariable.ToString("00"), false);
		m_RarityImage.gameObject.SetActive(value: false);
	}

	private void SetupAsTrophyCountExponential()
	{
		m_MainImage.SetSprite(GSProperties.ByIdAsString("event rule trophy multiplier sprite"), false);
		m_RarityImage.gameObject.SetActive(value: false);
	}

	private void OnButtonClick()
	{
		if (m_Rule == null)
		{
			Debug.LogWarningFormat("No rule found on BonusCharacterButton: {0}", base.gameObject.name);
			return;
		}
		switch (m_Rule.Rule)
		{
		case GSEventPointRules.RuleType.HeroSurvives:
		case GSEventPointRules.RuleType.HasHero:
		case GSEventPointRules.RuleType.HasAffinity:
		case GSEventPointRules.RuleType.HasRarity:
		case GSEventPointRules.RuleType.HasRace:
			Tooltip.Get().OpenTooltip(m_Tooltip);
			break;
		case GSEventPointRules.RuleType.TrophyCountExponential:
			OpenTrophyTooltip();
			break;
		case GSEventPointRules.RuleType.BrawlTier:
			OpenBrawlTierTooltip();
			break;
		default:
			Debug.LogWarningFormat("Unhandled RuleType when trying to display tooltip: {0}", m_Rule.Rule);
			break;
		}
	}

	private void OpenTrophyTooltip()
	{
		string title = LocUtil.Localize("TXT_UI_TrophyMultiplier");
		string userTrophies = LocUtil.Localize("TXT_UI_Tournament_YourTrophies") + " " + BlitzHelper.currentUser.pvpTrophies;
		// The bonus is the user's trophies raised to the rule value, rounded to one decimal and
		// shown as a percentage. For example, 1000 trophies with a value of 0.1 gives about 1.995,
		// which rounds to 2.0 and is shown as 200.
		string multiplier = string.Format(LocUtil.Localize("TXT_UI_CurrentTrophyBonusRuleFormat"), Math.Round(Mathf.Pow(BlitzHelper.currentUser.pvpTrophies, m_Rule.Value), 1) * 100.0);
		string trophyDetails = GetTrophyDetailsString();
		string sprite = "Ico_Trophy02";
		EventPointRuleTooltip.Get().Open(title, userTrophies, multiplier, trophyDetails, sprite);
	}

	private string GetTrophyDetailsString()
	{
		string json = GSProperties.ByIdAsString("trophy rule values");
		// The property holds a JSON integer array of sample trophy counts, such as [100,1000].
		// Each count gets a line computed the same way as the current bonus, so 100 with a value
		// of 0.1 gives 1.6, shown as 160.
		int[] trophyCounts = Newtonsoft.Json.JsonConvert.DeserializeObject<int[]>(json);
		string format = LocUtil.Localize("TXT_UI_TrophyRuleFormatNew");
		for (int i = 0; i < trophyCounts.Length; i++)
		{
			float power = Mathf.Pow(trophyCounts[i], m_Rule.Value);
			double percent = Math.Round(power, 1) * 100.0;
			// The last entry uses Add instead of AddLine, so no line break follows it.
			if (i < trophyCounts.Length - 1)
			{
				Core.Str.AddLine(string.Format(format, trophyCounts[i], percent));
			}
			else
			{
				Core.Str.Add(string.Format(format, trophyCounts[i], percent));
			}
		}
		return Core.Str.Finish();
	}

	private void OpenBrawlTierTooltip()
	{
		int pvpTrophies = BlitzHelper.currentUser.pvpTrophies;
		DB.PvpDB.pvpTier tier = DB.PvpDB.GetPVPTierByTrophyCount(pvpTrophies);
		string title = LocUtil.Localize("TXT_UI_BrawlMultiplier");
		string userTrophies = LocUtil.Localize("TXT_UI_YourBrawlLeague", tier.localizedNameToLower);
		string ruleBreakdown = GetBrawlDetailsString();
		string badge = tier.badge;
		EventPointRuleTooltip.Get().Open(title, userTrophies, string.Empty, ruleBreakdown, badge);
	}

	private string GetBrawlDetailsString()
	{
		// The stored list is sorted by tier id every time, so the breakdown lists tiers in
		// ascending id order whatever order the rules came in.
		m_BrawlTierRules.Sort((GSEventPointRules x, GSEventPointRules y) => x.IntVariable.CompareTo(y.IntVariable));
		string format = LocUtil.Localize("TXT_UI_BrawlTierRuleFormatNew");
		for (int i = 0; i < m_BrawlTierRules.Count; i++)
		{
			int brawlTierId = m_BrawlTierRules[i].IntVariable;
			DB.PvpDB.pvpTier tierInfo = DB.PvpDB.GetPVPTier(brawlTierId);
			if (i < m_BrawlTierRules.Count - 1)
			{
				// Each tier's rule value is shown as a percentage, so 0.25 becomes 25.
				Core.Str.AddLine(string.Format(format, tierInfo.localizedNameToLower, m_BrawlTierRules[i].Value * 100f));
			}
			else
			{
				Core.Str.Add(string.Format(format, tierInfo.localizedNameToLower, m_BrawlTierRules[i].Value * 100f));
			}
		}
		return Core.Str.Finish();
	}
}
