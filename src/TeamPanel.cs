/*
 * Fills a battle panel with one character's details and shows it: portrait, name, race, affinity,
 * rarity, stats, status effects, and one entry per visible skill. Select fills the panel and zooms
 * it in, and Deselect zooms it out. ButtonShowMoreInfo opens the skill popup; given a different
 * character, it first swaps the panel to that character and remembers the old one.
 * ButtonHideMoreInfo closes the popup and swaps back to the remembered character. Awake hides the
 * panel unless SetupPanel ran first.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using I2.Loc;

public partial class TeamPanel : MonoBehaviour
{
	#region Field

	public             Transform        skillContainer;
	public             GameObject       skillPrefab;
	public             GameObject       mainPanel;
	public             GameObject       skillInfoPopup;
	public             GameObject       closeSkillInfoPopup;
	public             AutoSpriteControllerBase heroImage;
	public             Text             levelText;
	public             Text             nameText;
	public             Text             description;
	public             AutoSpriteControllerBase affinityIcon;
	public             AutoSpriteControllerBase rarityIcon;
	public             Text             hpText;
	public             Text             attackText;
	public             Text             powerText;
	public             GameObject       costBar;
	public             CostBar          m_CostBar;
	public             RawImage         spiritIcon;
	public             Text             spiritText;
	public             GameObject       spiritTooltip;
	public             Text             specialAbilityText;
	public             GameObject       specialAbilityTooltip;
	public             StrongWeakIndicators strongWeakIndicators;

	public             PropertyTooltip  m_PropertyTooltip;
	public             TeamPanelStatusBar m_StatusBar;

	public             BattleCharacter  battleCharacter;
	/// <summary>
	/// The character shown before ButtonShowMoreInfo(target) switched to another one, or null when
	/// closing the popup should not switch back.
	/// </summary>
	private            BattleCharacter  rememberedBattleCharacter;
	private            List<TeamPanelSkill> teamPanelSkills;
	/// <summary>
	/// Set by SetupPanel so that a later Awake does not hide a panel that is already filled.
	/// </summary>
	private            bool             initialized;
	private static                      float FIRST_FADE_DURATION = 0.25f;
	private static                      float LAST_FADE_DURATION = 0.5f;
	private static                      float SWIPE_DELTA_MINIMUM = 5f;



	#endregion



	#region Method

	public void ClearPotentialCleanse()
	{
		m_StatusBar.ClearPotentialCleanse();
	}

	public void DisplayPotentialCleanse( List<Effect> potentiallyRemovedEffects)
	{
		m_StatusBar.DisplayPotentialCleanse(potentiallyRemovedEffects);
	}

	public void Select(BattleCharacter battleCharacter)
	{
		SetupPanel(battleCharacter);
		ZoopAnimation.StartZoop(mainPanel, true);
	}

	public void Deselect()
	{
		ZoopAnimation.StartZoop(mainPanel, false);
	}

	public void ButtonShowMoreInfo()
	{
		// An active close overlay means the popup is open, so a second press closes it instead.
		if (closeSkillInfoPopup.activeSelf)
		{
			ButtonHideMoreInfo();
			return;
		}
		// Clearing this stops the next hide from switching back to an earlier character.
		rememberedBattleCharacter = null;
		closeSkillInfoPopup.SetActive(true);
		ZoopAnimation.StartZoop(skillInfoPopup, true);
	}

	public void ButtonShowMoreInfo(BattleCharacter battleCharacterToSelect)
	{
		if (battleCharacter != battleCharacterToSelect)
		{
			rememberedBattleCharacter = battleCharacter;
			// The popup opens only after the panel has zoomed out and been refilled, so it shows
			// the target's skills and not the old ones.
			ZoopAnimation.StartZoop(mainPanel, false, delegate 
			{
				Select(battleCharacterToSelect);

				closeSkillInfoPopup.SetActive(true);
				ZoopAnimation.StartZoop(skillInfoPopup, true);
			});
			return;
		}
		closeSkillInfoPopup.SetActive(true);
		ZoopAnimation.StartZoop(skillInfoPopup, true);
	}

	public void ButtonHideMoreInfo()
	{
		// When a switch was made, the panel zooms out and reselects the earlier character. If that
		// character is already shown, the memory is just cleared.
		if (rememberedBattleCharacter != null)
		{
			if (rememberedBattleCharacter != battleCharacter)
			{
				BattleCharacter characterToReselect = rememberedBattleCharacter;
				ZoopAnimation.StartZoop(mainPanel, false, delegate 
				{
					Select(characterToReselect);
					rememberedBattleCharacter = null;
				});
			}
			else
			{
				rememberedBattleCharacter = null;
			}
		}
		closeSkillInfoPopup.SetActive(false);
		ZoopAnimation.StartZoop(skillInfoPopup, false);
	}

    public void SetupPanel(BattleCharacter battleCharacter)
	{
		initialized = true;
		this.gameObject.SetActive(true);

		// set up the basic character info
		if (this.battleCharacter == battleCharacter)
		{
			return;
		}
		else
		{
			this.animationState = AnimationState.Small;
			this.battleCharacter = battleCharacter;
		}

		// Do not update the sprite if its the same as the char
		if (Core.Str.Equals(currentHeroImagePath, battleCharacter.character.image) == false)
		{
			heroImage.SetSprite(battleCharacter.character.image, false);
			
			currentHeroImagePath = battleCharacter.character.image;
		}

		// Null or empty names become empty strings. A character with no display name and the name
		// "Rex" shows " REX", with a leading space.
		string  displayName = !String.IsNullOrEmpty(battleCharacter.character.localizedDisplayName)? battleCharacter.character.localizedDisplayName : String.Empty;
		string  name = !String.IsNullOrEmpty(battleCharacter.character.localizedName) ? battleCharacter.character.localizedName : String.Empty;
		nameText.text = displayName.ToUpper() + " " + name.ToUpper();
        description.text =  battleCharacter.character.localizedRace.ToUpper();
		if (Core.Str.Equals(currentAffinityPath, battleCharacter.character.affinityImage) == false)
		{
			affinityIcon.SetSprite(battleCharacter.character.affinityImage, false);

			currentAffinityPath = battleCharacter.character.affinityImage;
		}

		rarityIcon.SetSprite(battleCharacter.character.rarityIcon, false);

		m_PropertyTooltip.SetTooltip(battleCharacter.character.currentAffinity);

		// Guild titans show the unknown-stat text. The epsilon stops float noise from rounding up:
		// hp 12.0000001 shows 12, while hp 12.4 shows 13.
		hpText.text = battleCharacter.character.isGuildTitan ? ScriptLocalization.TXT_SCRIPTS_Generic_UnknownStatValue : Mathf.CeilToInt(battleCharacter.character.hp - Core.Util.LOW_PRECISION_EPSILON).ToString();
		attackText.text = battleCharacter.character.isGuildTitan ? ScriptLocalization.TXT_SCRIPTS_Generic_UnknownStatValue : Mathf.RoundToInt(battleCharacter.character.SimulateAttackDamage()).ToString();
		powerText.text = battleCharacter.character.isGuildTitan ? ScriptLocalization.TXT_SCRIPTS_Generic_UnknownStatValue : Mathf.RoundToInt(battleCharacter.character.displayPower).ToString();

		var activeCharacter = BattleManager.Instance().characterTurnManager.activeCharacter;
		// The affinity strong/weak hint appears only while a hero is acting and the shown
		// character is an enemy. In every other case the hint is cleared.
		if (activeCharacter.isHeroTeam && battleCharacter != null && !battleCharacter.isHeroTeam)
		{
			float affinityDamageModifier = activeCharacter.character.GetAffinityDamageModifier(battleCharacter.character);
			strongWeakIndicators.ShowBonusDamageEffect(affinityDamageModifier);
		}
		else
		{
			strongWeakIndicators.ClearBonusDamageEffects();
		}

		m_StatusBar.SetBattleCharacter(battleCharacter);

		// Unity's Destroy takes effect at the end of the frame, so childCount stays fixed during
		// this loop.
		for (int i = 0; i < skillContainer.childCount; i++)
		{
			Destroy(skillContainer.GetChild(i).gameObject);
		}

	    teamPanelSkills = new List<TeamPanelSkill>(battleCharacter.activeSkills.Count);
	    foreach (Skill skill in battleCharacter.character.visibleSkills)
	    {
	        GameObject skillPanelObject = Instantiate(skillPrefab);
	        skillPanelObject.transform.SetParent(skillContainer);
	        // SetParent keeps world scale by default, so the local scale is reset to one to fit
	        // the container.
	        skillPanelObject.transform.localScale = Vector3.one;
	        TeamPanelSkill teamPanelSkill = skillPanelObject.GetComponent<TeamPanelSkill>();
	        teamPanelSkill.Setup(skill);
	        teamPanelSkills.Add(teamPanelSkill);

	        ContextualTooltip tooltip = teamPanelSkill.description.gameObject.GetComponent<ContextualTooltip>();
	        tooltip.Setup(skill);
	        // Each skill's tooltip is positioned relative to the skill-info popup.
	        tooltip.m_ParentRect = skillInfoPopup.GetComponent<RectTransform>();
	    }
	}

	#endregion

    private void Awake()
	{
		if (!initialized)
		{
			this.gameObject.SetActive(false);
		}

		// The skill popup always starts hidden, whether or not the panel was set up.
		skillInfoPopup.SetActive(false);
	}
}
