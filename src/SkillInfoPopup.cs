/*
 * A popup that shows a hero skill's details and upgrades it. OpenPopup hides the pet info panel
 * and hero model, runs the base Setup, and sets labels for three states: maxed, unlocked with a
 * next-level description, or still locked. ButtonUpgradeSkill checks gems, coins and a
 * pending-request flag, sends the upgrade and plays the animation at once; the server reply
 * refreshes gem progress and raises onHeroSkillLeveled. ShowUpgradedValues reopens the popup at
 * the next awaken level and clears the pending flag. While enabled, currency changes reapply
 * availability so affordability tints stay current.
 */
using System;
using Core;
using I2.Loc;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public partial class SkillInfoPopup : listItem_Skill
{
    /// <summary>
    /// Raised with 1 and the upgraded character when the server answers an upgrade.
    /// </summary>
    public static event heroSkillLeveled onHeroSkillLeveled;

    public void OpenPopup(Character character, Skill skill)
    {
        m_PlayingUpgradeSequence = false;
		// Searches the scene for a pet info panel and hides it if found.
		submenu_PetInfo pi =	GameObject.FindObjectOfType<submenu_PetInfo>();
		if(pi != null)
		{
			pi.HidePanel();
		}


        ZoopAnimation.StartZoop(gameObject);
        VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(false);
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
        Setup(character, skill);

        m_DescriptionText.text = skill.localizedDescription;
        LocUtil.LocalizeAndAssignText(m_CooldownText, "TXT_SCRIPTS_Skills_CooldownTurns", skill.cooldown);
        m_ContextualTooltip.Setup(skill.staticSkill);

        // The button effect shows only when enough gems are owned.
        m_UpgradeButtonFX.gameObject.SetActive(CanAffordGems());
        m_UpgradeOutroFX.gameObject.SetActive(false);

        // Restarts the outro effect's animation while it is hidden, so it is ready from its first
        // frame.
        if (m_UpgradeOutroFX.AnimationState != null)
        {
            m_UpgradeOutroFX.AnimationState.SetAnimation(0, "Outro_Button_FX", false);
        }

        if (m_SkillMaxed)
        {
            m_Button.gameObject.SetActive(false);
            m_NextLevelText.gameObject.SetActive(false);
            m_FirstLevelLabel.SetActive(false);
            m_NextLevelLabel.SetActive(false);
            m_MaxLevelLabel.SetActive(true);
            m_GemInstructionText.gameObject.SetActive(false);
        }
        else if (m_SkillUnlocked)
        {
            m_NextLevelText.text = m_AwakenedSkill.localizedUpgradeDescription;
            m_NextLevelText.gameObject.SetActive(true);
            m_FirstLevelLabel.SetActive(false);
            m_NextLevelLabel.SetActive(true);
            m_MaxLevelLabel.SetActive(false);
            m_GemInstructionText.gameObject.SetActive(true);
        }
        else
        {
            m_NextLevelText.gameObject.SetActive(false);
            m_FirstLevelLabel.SetActive(true);
            m_NextLevelLabel.SetActive(false);
            m_MaxLevelLabel.SetActive(false);
            m_GemInstructionText.gameObject.SetActive(true);
        }

        // The gem instruction and coin cost are set only when the skill has a gem requirement.
        if (m_GemItemRequirement != null)
        {
            LocUtil.LocalizeAndAssignText(m_GemInstructionText, "TXT_SCRIPTS_Skills_Collect", m_GemItemRequirement.localizedDisplayName);
            m_CostText.text = GameUtil.FormatNumber(m_CoinQuantityRequirement);
        }
    }

    public void ShowUpgradedValues()
    {
        if (m_Character == null)
        {
            return;
        }

        // The stored list for this skill ID is sorted in place by awaken level, and Find takes the
        // first higher level: with levels 0, 1, 2 and a current level of 1 it picks 2.
        List<GSSkill> skills = m_Character.visibleRawSkills[m_Skill.skillID];
        skills.Sort((x, y) => x.awakenLevel.CompareTo(y.awakenLevel));

        GSSkill skill = skills.Find(x => x.awakenLevel > m_Skill.awakenLevel);

        // Falls back to the lowest level when nothing is higher (maxed) or the skill is still
        // locked.
        if (skill == null || !m_SkillUnlocked)
        {
            skill = skills[0];
        }

        Skill s = Skill.FromStaticSkill(skill, m_Character);
        OpenPopup(m_Character, s);

        // Clearing the flag lets ButtonUpgradeSkill send another request.
        m_waitingForServer = false;
    }
    
    public void PlayUpgradeSequence()
    {
        m_PlayingUpgradeSequence = true;
        AudioManager.Instance.PlaySoundAndForget("ui_skill_upgrade");

        // An unlocked skill plays the upgrade sequence; a locked one is marked unlocked first and
        // plays the unlock sequence.
        if (m_SkillUnlocked)
        {
            m_UpgradeAnimationSequence.Play();
        }
        else
        {
            SetSkillUnlocked(true);
            m_UnlockAnimationSequence.Play();
        }

        m_UpgradeButtonFX.gameObject.SetActive(false);
        m_UpgradeOutroFX.gameObject.SetActive(true);
        m_UpgradeOutroFX.AnimationState.SetAnimation(0, "Outro_Button_FX", false);
    }

    public void ButtonClosePopup()
    {
        if (isActiveAndEnabled)
        {
            AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);
        }
        ZoopAnimation.StartZoop(gameObject, false);
        // The hero model returns only when the pet info panel is not active.
        if (!m_PetInfoReference.gameObject.activeSelf)
        {
            VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(true);
        }
    }

    private bool CanUpgrade()
    {
        // Coins are checked first, then gems; a missing gem entry counts as not enough.
        if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, m_CoinQuantityRequirement))
        {
            return false;
        }

        if (!BlitzHelper.currentUser.items.ContainsKey(m_GemItemRequirement.ID) || BlitzHelper.currentUser.items[m_GemItemRequirement.ID] < m_GemQuantityRequirement)
        {
            return false;
        }

        return true;
    }

    public void ButtonUpgradeSkill()
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // Set before any check, so it is true even when the upgrade is refused below.
        tutSkillIsUpgraded = true;
        if (!BlitzHelper.currentUser.items.ContainsKey(m_GemItemRequirement.ID) || BlitzHelper.currentUser.items[m_GemItemRequirement.ID] < m_GemQuantityRequirement)
        {
            GSTooltip tooltip = new GSTooltip();
            if (BlitzHelper.currentUser.items.ContainsKey(m_GemItemRequirement.ID))
            {
                // Header shows the shortfall: owning 3 gems of 10 gives (3 - 10) * -1 = 7.
                tooltip.localizedHeaderText = LocUtil.Localize("Data_GSTooltip_headerText_NeedGems", (BlitzHelper.currentUser.items[m_GemItemRequirement.ID] - m_GemQuantityRequirement) * -1).ToUpper();
            }
            else
            {
                tooltip.localizedHeaderText = LocUtil.Localize("Data_GSTooltip_headerText_NeedGems", m_GemQuantityRequirement).ToUpper();
            }
            tooltip.localizedInfoText = ScriptLocalization.Data_GSTooltip_infoText_NeedGems;
            tooltip.image = m_GemItemRequirement.img;
            Tooltip.Get().OpenTooltip(tooltip);
            return;
        }
        // Too few coins ends the press with no message.
        if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, m_CoinQuantityRequirement))
        {
            return;
        }

        // Blocks a second request until ShowUpgradedValues clears the flag.
        if (m_waitingForServer)
        {
            return;
        }

        // A local copy makes the reply report the character that was upgraded even if m_Character
        // changes meanwhile.
        Character character = m_Character;

        m_waitingForServer = true;
        
        ServerManager.Instance.SendMSG_UpgradeSkill(
            m_Character.unitID, 
            m_NextSkillUpgrade.id,
            (ServerObjects.ServerObj_Response response) 
                => OnSkillUpgraded(response, character));

        // The animation starts right after sending, without waiting for the reply.
        PlayUpgradeSequence();
    }

    protected override void SetSkillUnlocked(bool unlocked)
    {
        base.SetSkillUnlocked(unlocked);

        // Name and level texts get white as their base tint, and the unlock and upgrade labels
        // swap to match the new state.
        UITintable.SetBaseColor(m_NameText, Color.white);
        UITintable.SetBaseColor(m_LevelLabel, Color.white);
        UITintable.SetBaseColor(m_LevelText, Color.white);

        m_UnlockLabel.SetActive(!unlocked);
        m_UpgradeLabel.SetActive(unlocked);
    }

    protected override void SetUpgradeAvailable(bool available)
    {
        m_IsAvailable = available;
        m_GemProgress.SetActive(available);
        // The required-level panel appears only when no upgrade is available and the skill is not
        // maxed.
        m_RequiredLevelPanel.SetActive(!available && !m_SkillMaxed);

        m_Button.gameObject.SetActive(available);

        if (m_IsAvailable)
        {
            // The cost turns the out-of-resources colour when coins are short.
            UITintable.SetBaseColor(m_CostText, CanAffordCoins() ? Color.white : ColorConstants.outOfResources);

            // The gem item's property is read as an affinity to colour the gem progress bar.
            Color c = ColorConstants.GetAffinityColor((DB.ClassDB.Affinity)m_GemItemRequirement.property);

            UITintable.SetBaseColor(m_GemProgressBar, c);
            m_Button.interactable = m_IsAvailable;
            // The button is greyed when gems are short, though it stays interactable.
            UIDesaturater.SetDesaturated(m_Button.gameObject, !m_IsAvailable || !CanAffordGems());
            m_UpgradeButtonFX.gameObject.SetActive(CanAffordGems());
        }
        else if (!m_SkillMaxed)
        {
            // Explains the requirement using the required skill's upper-cased name, level and
            // count.
            LocUtil.LocalizeAndAssignText(m_RequiredLevelText, "TXT_SCRIPTS_Skills_UpgradeRequires", m_RequiredSkill.localizedDisplayName.ToUpper(), m_RequiredSkillLevel, m_RequiredSkillLevelCount);
        }
    }

    private void OnSkillUpgraded(ServerObjects.ServerObj_Response response, Character character)
    {
        UpdateGemProgress();

        if (onHeroSkillLeveled != null)
        {
            onHeroSkillLeveled(1, character);
        }
    }

    /// <summary>
    /// Only the current availability is reapplied; the change amounts are not needed.
    /// </summary>
    private void OnCurrencyUpdated(long crownChange, long coinChange, string source)
    {
        SetUpgradeAvailable(m_IsAvailable);
    }
    
    /// <summary>
    /// Paired with OnDisable so a hidden popup receives no currency updates.
    /// </summary>
    private void OnEnable()
    {
        CurrencyManager.OnCurrencyUpdate += OnCurrencyUpdated;
    }

    private void OnDisable()
    {
        CurrencyManager.OnCurrencyUpdate -= OnCurrencyUpdated;
    }

}
