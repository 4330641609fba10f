/*
 * Fills one hero row of a reward screen with portrait, level, power and XP gained, then animates
 * the XP bar on request. Setup must run first: it stores the hero and the raw XP that StartAnim
 * hands to the bar, and it sets the multiplier flags and values that OpenBannerTooltip later
 * reads. During the animation, the bar's OnLevelUp event drives LevelUp, which rewrites the level
 * text and power for each level reached.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Core;
using I2.Loc;

public partial class listItem_RewardUnit : MonoBehaviour
{
	public void Setup(Character c , int currXP, int newXP, float xpMultiplier, float vipMultiplier = 0.0f)
	{
		m_Character = c;
		m_CharacterPortrait.InitializeCharacter(m_Character);
		
		SkeletonGraphic fxGC = mPrefabFXNumberCount.GetComponent<SkeletonGraphic>();
		if(fxGC)
		{
			fxGC.color = ColorConstants.xpBarRewardGain;
		}
		
		m_ExpBar.ShowExp(m_Character, newXP);
		
		m_ExpBar.gameObject.SetActive(m_ExpBar.GetCurrentLevel() < 60);
		
		// A maxed hero gets a clickable row that opens the max-level tooltip in place of a level
		// counter.
		if(m_Character.level >= m_Character.maxLevel)
		{
			Button levelButton = gameObject.AddComponent<Button>();
			levelButton.onClick.AddListener(() => { Tooltip.Get().OpenTooltip("MaxHeroLevel");});
			UIButtonBloop bloop = gameObject.AddComponent<UIButtonBloop>();
			m_TxtLvl.text = LocUtil.Localize("Data_GSTooltip_headerText_xplock").ToUpper();
		}
		else
		{
			m_TxtLvl.text = ScriptLocalization.TXT_SCRIPTS_Generic_LV+" "+ m_ExpBar.GetCurrentLevel() + " / "+ m_Character.maxLevel;
		}

		if(m_HeroPower != null)
		{
			string power_description_text;
			// Power is computed from the level the bar currently reports, not from
			// m_Character.level, so it matches what the bar shows.
			float curPow = Character.Power(m_ExpBar.GetCurrentLevel(), m_Character.rarity, m_Character.awakenedLevel, m_Character.maxAwakeningLevel, m_Character.rank, m_Character.multiplier, out power_description_text);
			float displayPow = m_Character.DisplayPower(curPow);
			m_HeroPower.text = Mathf.RoundToInt(displayPow).ToString();
		}
		
		// Check if there are XP multipliers
		bool hasMultipliers = false;
		float totalMultiplier = 0.0f;
		m_VIPIcon.SetActive (false);
		// The incoming value is a factor where 1.0 means no bonus, so only the excess counts; 3.0
		// becomes 2.0 here, and 1.0 becomes 0, which fails the check below.
		xpMultiplier -= 1.0f;
		if (xpMultiplier > Util.EPSILON && m_Character.level != m_Character.maxLevel) {
			m_XPEventMultiplierEnabled = true;
			hasMultipliers = true;
			m_XPEventMultiplier = xpMultiplier;
			totalMultiplier += xpMultiplier;
			m_BonusLegendaryBanner.GetComponent<Image>().color = ColorConstants.XPEventYellow;
			m_BonusXPBanner.GetComponent<Image>().color = ColorConstants.XPEventYellow;
		}
		// This is tested after the event multiplier, so when both apply, the VIP turquoise
		// overwrites the yellow banner color. Neither bonus applies to a hero already at max
		// level.
		if (vipMultiplier > Util.EPSILON && m_Character.level != m_Character.maxLevel) {
			m_VIPMultiplierEnabled = true;
			hasMultipliers = true;
			m_VIPMultiplier = vipMultiplier;
			totalMultiplier += vipMultiplier;
			m_VIPIcon.SetActive (true);
			m_BonusLegendaryBanner.GetComponent<Image>().color = ColorConstants.VipTurquoise;
			m_BonusXPBanner.GetComponent<Image>().color = ColorConstants.VipTurquoise;
		}
		float displayedNewXP = newXP;
		if (hasMultipliers) {
			// Since the leveling animates, the multiplied amounts have already been added to the bar value so
			// we need to revert in order to show the correct value animating on the banner.
			if(!Util.Approximately(totalMultiplier, 0.0f))
				displayedNewXP /= totalMultiplier;
			// Rarity 5 and above uses the legendary banner; lower rarities use the standard one.
			if (m_Character.rarity >= 5) {
				m_BonusLegendaryBanner.SetActive(true);
			} else {
				m_BonusXPBanner.SetActive(true);
			}

			if (m_VIPMultiplierEnabled) {
				m_VIPTextAddition.gameObject.SetActive(true);
				m_VIPTextAddition.text = Str.Build ("+", Mathf.FloorToInt (displayedNewXP * vipMultiplier - displayedNewXP).ToString ());
			}
			m_BonusXPText.transform.parent.gameObject.SetActive(true);
			// The banner shows the summed bonus, for example 2 for an event multiplier of 3.0.
			m_BonusXPText.text = LocUtil.Localize("TXT_UI_ExpEvent_SideQuestBanner", new object[]{totalMultiplier});
			if (m_XPEventMultiplierEnabled) {
				// With only an event multiplier of 3.0, the total is 2.0: 300 XP is divided to 150
				// above and multiplied back to 300 here.
				displayedNewXP *= xpMultiplier;
			}
		} else {
			m_VIPTextAddition.gameObject.SetActive (false);
			m_BonusXPBanner.SetActive (false);
			m_BonusLegendaryBanner.SetActive (false);
			m_BonusXPText.transform.parent.gameObject.SetActive (false);
			m_BonusXPText.text = Str.EMPTY;
		}
		// The undivided XP is kept for StartAnim, since the bar animates the full amount.
		m_newXp = newXP;
		if (m_TxtExp != null && displayedNewXP > 0) {
			m_TxtExp.gameObject.SetActive(true);
			m_TxtExp.text = string.Format(ScriptLocalization.TXT_SCRIPTS_RewardsSequence_XPGained, Mathf.FloorToInt(displayedNewXP));
		}
	}

	public void StartAnim()
	{
		// The handler is subscribed after the animation starts; each OnLevelUp the bar raises
		// afterwards calls LevelUp.
		m_ExpBar.ShowExpGainAnimated(m_Character, m_newXp);
		m_ExpBar.OnLevelUp += LevelUp;
	}
		
	void LevelUp(int newLvl)
	{
		Singleton<AudioManager>.Instance.PlaySoundAndForget("!ui_victorypanel_character_levelup", false);
		
		m_LevelUpFX.gameObject.SetActive(true);
		
		// Reaching exactly maxLevel swaps the counter for the same locked header that Setup uses
		// for maxed heroes.
		if(newLvl == m_Character.maxLevel)
		{
			m_TxtLvl.text = LocUtil.Localize("Data_GSTooltip_headerText_xplock").ToUpper();
		}
		else
		{
			m_TxtLvl.text = ScriptLocalization.TXT_SCRIPTS_Generic_LV+" " + newLvl + " / "+ m_Character.maxLevel;
		}
		string power_description_text;
		float curPow = Character.Power(newLvl, m_Character.rarity, m_Character.awakenedLevel, m_Character.maxAwakeningLevel, m_Character.rank, m_Character.multiplier, out power_description_text);
		float displayPow = m_Character.DisplayPower(curPow);

		if(m_HeroPower != null)
			m_HeroPower.text = Mathf.RoundToInt(displayPow).ToString();
	}

	/// <summary>
	/// Chooses the tooltip text from the multiplier flags set in Setup; when both apply, the VIP
	/// value is passed before the event value. With no multiplier flagged, it returns without
	/// opening anything.
	/// </summary>
	public void OpenBannerTooltip() {
		GSTooltip tooltip = new GSTooltip ();
		if (m_XPEventMultiplierEnabled && m_VIPMultiplierEnabled) {
			tooltip.headerText = ScriptLocalization.TXT_SCRIPTS_MultipleSources_XPBenefitTooltip_Header.ToUpper ();
			tooltip.infoText = string.Format (ScriptLocalization.TXT_SCRIPTS_MultipleSources_XPBenefitTooltip_Description, m_VIPMultiplier, m_XPEventMultiplier);
		} else if (m_XPEventMultiplierEnabled) {
			tooltip.headerText = ScriptLocalization.TXT_SCRIPTS_DoubleXP_XPBenefitTooltip_Header.ToUpper ();
			tooltip.infoText = string.Format (ScriptLocalization.TXT_SCRIPTS_DoubleXP_XPBenefitTooltip_Description, m_XPEventMultiplier);
		} else if (m_VIPMultiplierEnabled) {
			tooltip.headerText = ScriptLocalization.TXT_SCRIPTS_VIP_XPBenefitTooltip_Header.ToUpper ();
			tooltip.infoText = string.Format (ScriptLocalization.TXT_SCRIPTS_VIP_XPBenefitTooltip_Description, m_VIPMultiplier, Singleton<VipManager>.Instance.GetCurrentTierLevel());
		} else {
			return;
		}
		Tooltip.Get().OpenTooltip(tooltip);
	}
}
