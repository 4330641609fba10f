/*
 * Drives a battle team panel that shows one character's portrait, names, stats, affinity hint and
 * skills, with a skill-info popup over it. Select fills the panel through SetupPanel and zooms it
 * in. The more-info buttons open or close the popup, and when a different character is asked for
 * they swap the panel contents while it is zoomed out. rememberedBattleCharacter holds the
 * character shown before such a swap, so hiding the popup can bring it back. Cleanse previews go
 * straight to the status bar.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class TeamPanel : MonoBehaviour
{
  public void ClearPotentialCleanse()
  {
    m_StatusBar.ClearPotentialCleanse();
  }

  public void DisplayPotentialCleanse(List<Effect> potentiallyRemovedEffects)
  {
    m_StatusBar.DisplayPotentialCleanse(potentiallyRemovedEffects);
  }

  public void Select(BattleCharacter battleCharacter)
  {
    SetupPanel(battleCharacter);
    ZoopAnimation.StartZoop(mainPanel, true, null);
  }

  public void Deselect()
  {
    ZoopAnimation.StartZoop(mainPanel, false, null);
  }

  public void ButtonShowMoreInfo()
  {
    // The button toggles: if the popup's close blocker is already active, a press closes the popup
    // instead.
    if (closeSkillInfoPopup.activeSelf)
    {
      ButtonHideMoreInfo();
    }
    else
    {
      // Cleared so that closing this popup does not switch back to a character from an earlier
      // swap.
      rememberedBattleCharacter = null;
      closeSkillInfoPopup.SetActive(true);
      ZoopAnimation.StartZoop(skillInfoPopup, true, null);
    }
  }

  public void ButtonShowMoreInfo(BattleCharacter battleCharacterToSelect)
  {
    // For a different character, the panel zooms out first, and the callback refills it and opens
    // the popup, so the contents change while hidden.
    if (battleCharacter != battleCharacterToSelect)
    {
      rememberedBattleCharacter = battleCharacter;
      ZoopAnimation.StartZoop(mainPanel, false, () => {
        Select(battleCharacterToSelect);
        closeSkillInfoPopup.SetActive(true);
        ZoopAnimation.StartZoop(skillInfoPopup, true, null);
      });
    }
    else
    {
      closeSkillInfoPopup.SetActive(true);
      ZoopAnimation.StartZoop(skillInfoPopup, true, null);
    }
  }

  public void ButtonHideMoreInfo()
  {
    // Only a remembered character that differs from the one now shown is restored; if it matches,
    // the memory is simply dropped.
    if (rememberedBattleCharacter != null)
    {
      if (rememberedBattleCharacter != battleCharacter)
      {
        // The remembered character is captured now, as the plain more-info button may clear it
        // before the zoom-out ends.
        BattleCharacter characterToReselect = rememberedBattleCharacter;
        ZoopAnimation.StartZoop(mainPanel, false, () => {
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
    ZoopAnimation.StartZoop(skillInfoPopup, false, null);
  }

  public void SetupPanel(BattleCharacter battleCharacter)
  {
    initialized = true;
    gameObject.SetActive(true);
    // Re-selecting the same character returns here, so its stats and skill entries are not
    // rebuilt.
    if (this.battleCharacter == battleCharacter)
    {
      return;
    }
    animationState = TeamPanel.AnimationState.Small;
    this.battleCharacter = battleCharacter;
    // Sprites are reloaded only when the image path changes from the one last shown.
    if (!Core.Str.Equals(currentHeroImagePath, battleCharacter.character.image))
    {
      heroImage.SetSprite(battleCharacter.character.image, false);
      currentHeroImagePath = battleCharacter.character.image;
    }
    var heroTitle = !string.IsNullOrEmpty(battleCharacter.character.localizedDisplayName) ? battleCharacter.character.localizedDisplayName : string.Empty;
    var heroName = !string.IsNullOrEmpty(battleCharacter.character.localizedName) ? battleCharacter.character.localizedName : string.Empty;
    nameText.text = heroTitle.ToUpper() + " " + heroName.ToUpper();
    description.text = battleCharacter.character.localizedRace.ToUpper();
    if (!Core.Str.Equals(currentAffinityPath, battleCharacter.character.affinityImage))
    {
      affinityIcon.SetSprite(battleCharacter.character.affinityImage, false);
      currentAffinityPath = battleCharacter.character.affinityImage;
    }
    rarityIcon.SetSprite(battleCharacter.character.rarityIcon, false);
    m_PropertyTooltip.SetTooltip(battleCharacter.character.currentAffinity);
    // Subtracting a small epsilon before rounding up makes a value that float error puts just
    // above a whole number show as that number, not the next one. Guild titans show a localized
    // placeholder instead of real stats.
    hpText.text = !battleCharacter.character.isGuildTitan ? Mathf.CeilToInt(battleCharacter.character.hp - Core.Util.LOW_PRECISION_EPSILON).ToString() : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownStatValue;
    attackText.text = !battleCharacter.character.isGuildTitan ? Mathf.RoundToInt(battleCharacter.character.SimulateAttackDamage()).ToString() : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownStatValue;
    powerText.text = !battleCharacter.character.isGuildTitan ? Mathf.RoundToInt(battleCharacter.character.displayPower).ToString() : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownStatValue;
    BattleCharacter activeCharacter = BattleManager.Instance().characterTurnManager.activeCharacter;
    // The strong/weak hint appears only while a hero is acting and the shown character is on the
    // enemy team.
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
    // Old skill entries are removed before new ones are built, so entries from a previous
    // character do not remain.
    for (int i = 0; i < skillContainer.childCount; i++)
    {
      Destroy(skillContainer.GetChild(i).gameObject);
    }
    // The capacity comes from activeSkills, while the loop adds one entry for each item in
    // character.skills.
    teamPanelSkills = new List<TeamPanelSkill>(battleCharacter.activeSkills.Count);
    foreach (Skill skill in battleCharacter.character.skills)
    {
      GameObject skillPanelObject = Instantiate(skillPrefab);
      skillPanelObject.transform.SetParent(skillContainer);
      // Set after reparenting so the entry keeps its prefab size under the container.
      skillPanelObject.transform.localScale = Vector3.one;
      TeamPanelSkill teamPanelSkill = skillPanelObject.GetComponent<TeamPanelSkill>();
      teamPanelSkill.Setup(skill);
      teamPanelSkills.Add(teamPanelSkill);
      ContextualTooltip tooltip = teamPanelSkill.description.gameObject.GetComponent<ContextualTooltip>();
      tooltip.Setup(skill);
      // Each tooltip is given the popup's rect as its parent.
      tooltip.m_ParentRect = skillInfoPopup.GetComponent<RectTransform>();
    }
  }

  private void Awake()
  {
    // The panel starts hidden unless SetupPanel has already run, and the popup always starts
    // hidden.
    if (!initialized)
    {
      gameObject.SetActive(false);
    }
    skillInfoPopup.SetActive(false);
  }

  /// <summary>
  /// Sets the fade durations and minimum swipe distance once for every panel.
  /// </summary>
  static TeamPanel()
  {
    TeamPanel.FIRST_FADE_DURATION = 0.25f;
    TeamPanel.LAST_FADE_DURATION = 0.5f;
    TeamPanel.SWIPE_DELTA_MINIMUM = 5f;
  }
}
