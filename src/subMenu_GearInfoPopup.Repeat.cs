/*
 * Fills the gear detail panel for one character's gear slot and handles its buttons. Setup loads
 * the current and next upgrade and the next level's requirements, hides the village hero model,
 * and writes the title, level, icon, up to three stat rows and the fragment, essence and
 * forge-dust meters before zooming the panel in. The button area shows an active upgrade button
 * when a direct upgrade is possible, otherwise a craft button that is greyed unless crafting would
 * make the upgrade possible. A successful upgrade or craft ends in PlayUpgradeTextFX, which uses
 * the stat type Setup recorded for each row to flash the values that rose. The resource click
 * handlers open tooltips for the items Setup cached, and OnDisable shows the hero model again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class subMenu_GearInfoPopup : MonoBehaviour
{
    // Used for populating gear upgrade stat blocks
    private static int s_MAX_BONUS_FIELDS = 3;

    // Slider fill colours
    private static Color s_FillColourGrey = new Color(0, 0, 0, 0.6666f);
    private static Color s_FillColourYellow = new Color(1.0f, 0.8352f, 0.1411f, 0.6666f);


    /// <summary>
    /// Must run before any click handler, since they read m_Character, m_Slot and m_GearCurrent as
    /// set here; calling it again for another slot overwrites all of them.
    /// </summary>
    public void Setup(Character character, GearSlot slot)
    {
        m_Character = character;
        m_Slot = slot;

        // close the confirmation popup
        m_ConfirmationPopup.gameObject.SetActive(false);

        // Hide the hero model, so we can focus the view on gear details
        VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(false);

        // Retrieve gear upgrade information
        m_GearCurrent = GSGearUpgrade.GetCurrentGearUpgrade(character, slot);
        // A slot with no upgrade yet gets a new level-0 record carrying the slot and the
        // character's rarity, so the level text, stat rows and later comparisons can read it
        // without null checks.
        if (m_GearCurrent == null)
        {
            m_GearCurrent = new GSGearUpgrade();
            m_GearCurrent.m_GearLevel = 0;
            m_GearCurrent.m_GearSlot = slot;
            m_GearCurrent.m_CharacterRarity = (int)character.rarity;
        }

        // A null next upgrade means no further level exists; the requirement lookup is then
        // skipped, and the resource area below shows the max-level text instead of meters.
        m_GearUpgrade = GSGearUpgrade.GetNextGearUpgrade(character, slot);
        if (m_GearUpgrade != null)
        {
            m_UpgradeRequirement = GSGearUpgradeRequirement.GetRequirements(m_GearUpgrade.m_GearLevel,slot,(int)character.rarity);
        }

        // Title - the name of the gear piece that is selected.
        string slotName = character.GetGearSlotLocalizedName(slot);
        // Falls back to a generic localized name for the slot when the character has no name of
        // its own for it.
        m_TitleText.text = Core.Str.Build(LocUtil.Localize("TXT_UI_Gear_Craft"), ": ", 
            Core.Str.IsEmpty(slotName) ? GearUpgradeManager.GetLocalizedFallBackGearName(slot) : slotName);

        // Level - current gear upgrade level
        m_LevelText.text = LocUtil.Localize("TXT_UI_Gear_CurrentLevel",Core.Str.Build(m_GearCurrent.m_GearLevel.ToString(),"/", GearUpgradeManager.GetMaxUpgradeLevel(character, slot).ToString()));

        // Icon - the icon for the gear slot (either from the upgrade or base gear, if not upgraded)
        if (!Core.Str.IsEmpty(m_GearCurrent.m_GearAvatar))
        {
            m_CurrentIcon.SetSprite(m_GearCurrent.m_GearAvatar);
        }
        else if(m_GearUpgrade != null && !Core.Str.IsEmpty(m_GearUpgrade.m_GearAvatar))
        {
            // This branch reads the next upgrade only when one exists.
            m_CurrentIcon.SetSprite(m_GearUpgrade.m_GearAvatar);
        }

        // Bonuses - Update the stat bonus area with the gear's bonuses
        for(int i = 0; i < s_MAX_BONUS_FIELDS; i++)
        {
            // Every row is blanked first so text from a slot shown earlier does not stay in rows
            // that receive no stat this time.
            ClearStatField(i);
        }

        // Stats are visited in enum order, so when more than three stats apply, the earliest enum
        // members take the rows.
        Array allStatTypes = Enum.GetValues(typeof(StatType));
        int fieldIdx = 0;

        // populate the fields
        foreach (StatType stat in allStatTypes)
        {
            // populate stats based on the stats of this gear
            if(m_GearCurrent.GetStatAdjustment(stat) > Core.Util.EPSILON)
            {
                PopulateStatField(stat, fieldIdx);
                fieldIdx++;
            }
            // must break at the max number of fields
            if (fieldIdx >= s_MAX_BONUS_FIELDS)
            {
                break;
            }
        }

        // populate the fields with the stats of the next upgrade
        if (fieldIdx < s_MAX_BONUS_FIELDS && m_GearUpgrade != null)
        {
            foreach (StatType stat in allStatTypes)
            {
                // Second pass adds stats the gear lacks but the next upgrade grants, so new
                // bonuses show up; such a row shows a current value of 0 and the full upgrade
                // value as its gain.
                if (m_GearCurrent.GetStatAdjustment(stat) <= Core.Util.EPSILON && m_GearUpgrade.GetStatAdjustment(stat) > Core.Util.EPSILON)
                {
                    PopulateStatField(stat, fieldIdx);
                    fieldIdx++;
                }
                // must break at the max number of fields
                if (fieldIdx >= s_MAX_BONUS_FIELDS)
                {
                    break;
                }
            }
        }

        // populate the passive bonus of the next upgrade
        if (fieldIdx < s_MAX_BONUS_FIELDS && m_GearUpgrade != null)
        {
            // The passive row is written only when a row is left over and either level has a
            // passive. It does not advance fieldIdx, so the loop below marks that row's stat type
            // as none and no upgrade flash plays for it.
            if (!Core.Str.IsEmpty(m_GearCurrent.m_PassiveID) || !Core.Str.IsEmpty(m_GearUpgrade.m_PassiveID))
            {
                PopulatePassiveBonus(fieldIdx);
            }
        }
        // clear out remaining fields
        for (int i = fieldIdx; i < s_MAX_BONUS_FIELDS; ++i)
        {
            // Rows from fieldIdx onward are marked none so PlayUpgradeTextFX skips them; their
            // text was already blanked at the start.
            m_StatTypes[i] = StatType.none;
        }
        // Resources - Update resource areas with data regarding the next upgrade
        if (m_GearUpgrade == null || m_UpgradeRequirement == null)
        {
            m_MaxLevelText.gameObject.SetActive(true);
            m_ResourcesContainer.SetActive(false);
        }
        else
        {
            // handle max level text
            m_MaxLevelText.gameObject.SetActive(false);
            m_ResourcesContainer.SetActive(true);

            // Fragments
            int currentFragments = 0;
            // Each resource block shows owned over required with a fill ratio: 3 of 10 fragments
            // gives a ratio of 0.3 and a red count, while 12 of 10 gives 1.2, a white count and a
            // forward-playing tween.
            int requiredFragments = m_UpgradeRequirement.m_RequiredSlotFragments;
            if (requiredFragments > 0)
            { 
                m_FragmentObject.SetActive(true);
                string slotFragmentItemName = m_UpgradeRequirement.m_SlotFragmentItemID;
                GSItem slotGSItemFragment = GSStaticData<GSItem>.ByID(slotFragmentItemName);

                if (slotGSItemFragment != null)
                {
                    m_FragmentItem = slotGSItemFragment;
                    // get player's number of fragments
                    BlitzHelper.currentUser.items.TryGetValue(slotGSItemFragment.ID, out currentFragments);

                    m_FragmentDesaturated.SetSprite(slotGSItemFragment.img);
                    UIDesaturater.SetDesaturated(m_FragmentDesaturated.gameObject,true);
                    m_FragmentProgressFill.SetSprite(slotGSItemFragment.img);
                    float fragmentsRatio = requiredFragments <= 0 ? 0f : (float)currentFragments / (float)requiredFragments;
                    m_FragmentProgressFill.myImg.fillAmount = fragmentsRatio;

                    // The yellow mask marks a shortfall that GearUpgradeManager says deep crafting
                    // can cover; with 10 required and 7 owned it is asked about the missing 3.
                    if (currentFragments < requiredFragments && GearUpgradeManager.CanDeepCraftComponents(slotGSItemFragment.name_id, requiredFragments - currentFragments))
                    {
                        m_FragmentYellowMask.SetActive(true);
                    }
                    else
                    {
                        m_FragmentYellowMask.SetActive(false);
                    }

                    // The tween is reset to its start before choosing play or stop, so a meter
                    // that was full for a previous slot does not keep its finished state.
                    m_FragmentTween.SetNormalizedValue(0.0f);
                    if (fragmentsRatio >= 1.0f)
                    {
                        m_FragmentTween.PlayForward();
                    }
                    else
                    {
                        m_FragmentTween.Stop();
                    }
                }
                // Count text is written even when the item lookup failed, which then shows 0
                // against the requirement.
                m_FragmentCount.text = currentFragments.ToString();
                m_FragmentsRequired.text = Core.Str.Build("/",requiredFragments.ToString());

                m_FragmentCount.color = currentFragments < requiredFragments ? m_TextRed : Color.white;
            }
            else
            {
                m_FragmentObject.SetActive(false);
            }

            // Property Essence
            int currentEssence = 0;
            int requiredEssence = m_UpgradeRequirement.m_RequiredPropertyEssences;
            if (requiredEssence > 0)
            {
                // The essence item depends on the character's affinity, while the fragment item
                // comes straight from the requirement.
                string slotEssenceItemName = m_UpgradeRequirement.GetEssenceIdForAffinity(character.affinity);
                GSItem slotGSItemEssence = GSStaticData<GSItem>.ByID(slotEssenceItemName);

                if (slotGSItemEssence != null)
                {
                    // In this block the essence object is shown only once its item is found; the
                    // fragment and forge-dust objects are shown as soon as their requirement is
                    // positive.
                    m_EssenceObject.SetActive(true);
                    m_EssenceItem = slotGSItemEssence;
                    // get player's number of essences
                    BlitzHelper.currentUser.items.TryGetValue(slotGSItemEssence.ID, out currentEssence);

                    m_EssenceDesaturated.SetSprite(slotGSItemEssence.img);
                    UIDesaturater.SetDesaturated(m_EssenceDesaturated.gameObject, true);
                    m_EssenceProgressFill.SetSprite(slotGSItemEssence.img);
                    float essenceRatio = requiredEssence <= 0 ? 0f : (float)currentEssence / (float)requiredEssence;
                    m_EssenceProgressFill.myImg.fillAmount = essenceRatio;

                    if (currentEssence < requiredEssence && GearUpgradeManager.CanDeepCraftComponents(slotGSItemEssence.name_id, requiredEssence - currentEssence))
                    {
                        m_EssenceYellowMask.SetActive(true);
                    }
                    else
                    {
                        m_EssenceYellowMask.SetActive(false);
                    }
                    m_EssenceTween.SetNormalizedValue(0.0f);
                    if (essenceRatio >= 1.0f)
                    {
                        m_EssenceTween.PlayForward();
                    }
                    else
                    {
                        m_EssenceTween.Stop();
                    }
                }
                m_EssenceCount.text = currentEssence.ToString();
                m_EssenceRequired.text = Core.Str.Build("/", requiredEssence.ToString());

                m_EssenceCount.color = currentEssence < requiredEssence ? m_TextRed : Color.white;
            }
            else
            {
                m_EssenceObject.SetActive(false);
            }

            // forge dust
            int currentForgeDust = 0;
            int requiredForgeDust = m_UpgradeRequirement.m_RequiredForgeDust;
            if (requiredForgeDust > 0)
            {
                m_ForgeDustObject.SetActive(true);
                // The forge-dust item id comes from a global property rather than from the
                // requirement record.
                string forgeDustItemName = GSProperties.ByIdAsString("forge dust itemID");
                GSItem forgeDustGSItem = GSStaticData<GSItem>.ByID(forgeDustItemName);

                if (forgeDustGSItem != null)
                {
                    m_ForgeDustObject.SetActive(true);
                    m_ForgeDustItem = forgeDustGSItem;

                    // get player's number of forge dust
                    BlitzHelper.currentUser.items.TryGetValue(forgeDustGSItem.ID, out currentForgeDust);

                    m_ForgeDustDesaturated.SetSprite(forgeDustGSItem.img);
                    UIDesaturater.SetDesaturated(m_ForgeDustDesaturated.gameObject, true);
                    m_ForgeDustProgressFill.SetSprite(forgeDustGSItem.img);
                    float forgeDustRatio = requiredForgeDust <= 0 ? 0f : (float)currentForgeDust / (float)requiredForgeDust;
                    m_ForgeDustProgressFill.myImg.fillAmount = forgeDustRatio;

                    m_ForgeDustTween.SetNormalizedValue(0.0f);
                    if (forgeDustRatio >= 1.0f)
                    {
                        m_ForgeDustTween.PlayForward();
                    }
                    else
                    {
                        m_ForgeDustTween.Stop();
                    }
                }
                m_ForgeDustCount.text = currentForgeDust.ToString();
                m_ForgeDustRequired.text = Core.Str.Build("/", m_UpgradeRequirement.m_RequiredForgeDust.ToString());

                m_ForgeDustCount.color = currentForgeDust < requiredForgeDust ? m_TextRed : Color.white;
            }
            else
            {
                m_ForgeDustObject.SetActive(false);
            }
        }


        // Buttons - disable and handle state
        if (m_GearUpgrade != null && m_UpgradeRequirement != null && GearUpgradeManager.IsUpgradePossible(character, slot))
        {
            // Upgrade
            m_UpgradeButton.SetActive(true);
            // A direct upgrade is possible, so the craft and crafting-info buttons are hidden and
            // only the active upgrade button with its effect remains.
            m_UpgradeButton.GetComponent<UIDesaturater>().SetGreyscaled(false);
            m_UpgradeFX.gameObject.SetActive(true);
            m_CraftButton.SetActive(false);
            m_CraftingInfoButton.SetActive(false);
        }
        else
        {
            // Upgrade
            m_UpgradeButton.GetComponent<UIDesaturater>().SetGreyscaled(true);
            m_UpgradeFX.gameObject.SetActive(false);

            // Craft
            m_CraftingInfoButton.SetActive(true);
            // IsUpgradePossible with the extra true argument is asked for the craft path; in both
            // outcomes the craft button is shown, and the result only chooses whether it is
            // greyed.
            if (m_GearUpgrade != null && m_UpgradeRequirement != null && GearUpgradeManager.IsUpgradePossible(character, slot, true))
            {
                m_CraftButton.SetActive(true);
                UIDesaturater.SetDesaturated(m_CraftButton.gameObject, false);
            }
            else
            {
                m_CraftButton.SetActive(true);
                UIDesaturater.SetDesaturated(m_CraftButton.gameObject, true);
            }
            
        }


        // reveal the panel
        ZoopAnimation.StartZoop(base.gameObject, true, null);
    }

    /// <summary>
    /// Writes one row: the stat name, the current value and the gain to the next upgrade, each with
    /// at most two decimals. Percentage stats are scaled by 100, so a crit adjustment of 0.05 shows
    /// as 5% and a next value of 0.075 shows +2.5%. Without a next upgrade the gain text keeps what
    /// ClearStatField left.
    /// </summary>
    private void PopulateStatField(StatType stat, int fieldIndex)
    {
        m_StatNameText[fieldIndex].text = Character.GetStatLocalizedName(stat);
        if (IsStatPercentage(stat))
        {
            m_CurrentStatText[fieldIndex].text = String.Format("{0:0.##}%", m_GearCurrent.GetStatAdjustment(stat) * 100.0f);
            if (m_GearUpgrade != null)
            {
                m_DeltaStatText[fieldIndex].text = String.Format("+{0:0.##}%", (m_GearUpgrade.GetStatAdjustment(stat) - m_GearCurrent.GetStatAdjustment(stat)) * 100.0f);
            }
        }
        else
        {
            m_CurrentStatText[fieldIndex].text = String.Format("{0:0.##}", m_GearCurrent.GetStatAdjustment(stat));
            if (m_GearUpgrade != null)
            {
                m_DeltaStatText[fieldIndex].text = String.Format("+{0:0.##}", (m_GearUpgrade.GetStatAdjustment(stat) - m_GearCurrent.GetStatAdjustment(stat)));
            }
        }
        // The recorded stat type tells PlayUpgradeTextFX which stat to compare for this row after
        // an upgrade or craft.
        m_StatTypes[fieldIndex] = stat;
    }

    /// <summary>
    /// Only the current passive skill's display name is written into the row's name text; the
    /// current and gain texts stay blank.
    /// </summary>
    private void PopulatePassiveBonus(int fieldIndex)
    {
        // show the current passive bonus
        if (!Core.Str.IsEmpty(m_GearCurrent.m_PassiveID))
        {
            GSSkill currentSkill = GSStaticData<GSSkill>.ByID(m_GearCurrent.m_PassiveID);
            if (currentSkill != null)
            {
                m_StatNameText[fieldIndex].text = currentSkill.displayName;
            }
        }

        // look up the next passive bonus
        if (m_GearUpgrade != null && !Core.Str.IsEmpty(m_GearUpgrade.m_PassiveID))
        {
            GSSkill nextSkill = GSStaticData<GSSkill>.ByID(m_GearUpgrade.m_PassiveID);
        }
    }

    private void ClearStatField(int fieldIndex)
    {
        m_StatNameText[fieldIndex].text = Core.Str.EMPTY;
        m_CurrentStatText[fieldIndex].text = Core.Str.EMPTY;
        m_DeltaStatText[fieldIndex].text = Core.Str.EMPTY;
    }

    /// <summary>
    /// Only crit, crit damage and defense are shown as percentages; every other stat prints as a
    /// plain number.
    /// </summary>
    private bool IsStatPercentage(StatType stat)
    {
        return stat == StatType.crit || stat == StatType.critDamage || stat == StatType.defense;
    }

    public void OnExitClicked()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);
        // Clears slot selection in the enclosing hero gear menu before zooming the panel out.
        GetComponentInParent<subMenu_HeroGear>().DeselectAllSlots();
        ZoopAnimation.StartZoop(base.gameObject, false, null);
    }

    /// <summary>
    /// The info and craft buttons share one path, OpenConfirmationPopup, which decides between the
    /// popup and a tooltip.
    /// </summary>
    public void OnInfoClicked()
    {
        OpenConfirmationPopup();
    }

    public void OnCraftClicked()
    {
        OpenConfirmationPopup();
    }

    public void OnUpgradeClicked()
    {
        // Read before upgrading so the text effects can compare the old and new values of each
        // row's stat.
        GSGearUpgrade previousUpgrade = GSGearUpgrade.GetCurrentGearUpgrade(m_Character, m_Slot);
        GSGearUpgrade currentUpgrade = null;
        bool result = GearUpgradeManager.UpgradeGearItem(m_Character, m_Slot, out currentUpgrade);

        if (result)
        {
            // Play animations.  Don't use the animator because it also is triggered when the UIBounce animation is used
            m_UpgradeAnimationSequence.Play();
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_skill_upgrade");

            PlayUpgradeTextFX(previousUpgrade,currentUpgrade);
        }
        else if(m_GearCurrent.m_GearLevel < GearUpgradeManager.GetMaxUpgradeLevel(m_Character, m_Slot) && !GearUpgradeManager.IsUpgradePending())
        {
            // Reached only when the upgrade failed while the gear is below max level and no
            // upgrade is pending, so a click during a pending upgrade or at max level stays
            // silent.
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
            Tooltip.Get().OpenTooltip("Gear_Upgrade_Button");
        }
    }

    public void OnFragmentsClicked()
    {
        // Does nothing until a Setup call has found the fragment item; the same caching rule holds
        // for the essence and forge-dust handlers below.
        if (m_FragmentItem != null)
        {
            GSTooltip tooltip = new GSTooltip
            {
                localizedHeaderText = m_FragmentItem.localizedDisplayName,
                localizedInfoText = m_FragmentItem.localizedDisplayDescription,
                image = m_FragmentItem.img
            };
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
            Tooltip.Get().OpenTooltip(tooltip);
        }
    }

    public void OnEssenceClicked()
    {
        if (m_EssenceItem != null)
        {
            GSTooltip tooltip = new GSTooltip
            {
                localizedHeaderText = m_EssenceItem.localizedDisplayName,
                localizedInfoText = m_EssenceItem.localizedDisplayDescription,
                image = m_EssenceItem.img
            };
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
            Tooltip.Get().OpenTooltip(tooltip);
        }
    }

    public void OnForgeDustClicked()
    {
        if (m_ForgeDustItem != null)
        {
            GSTooltip tooltip = new GSTooltip
            {
                localizedHeaderText = m_ForgeDustItem.localizedDisplayName,
                localizedInfoText = m_ForgeDustItem.localizedDisplayDescription,
                image = m_ForgeDustItem.img
            };
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
            Tooltip.Get().OpenTooltip(tooltip);
        }
    }

    /// <summary>
    /// The confirmation popup opens only when crafting makes the upgrade possible and the package
    /// reports it can be crafted. Otherwise, below max level, the button is explained with a
    /// tooltip, and at max level nothing happens.
    /// </summary>
    public void OpenConfirmationPopup()
    {
        if (GearUpgradeManager.IsUpgradePossible(m_Character, m_Slot, true))
        {
            GearUpgradePackage package = GearUpgradeManager.GetGearUpgradePackage(m_Character, m_Slot);
            if (m_ConfirmationPopup != null && package.canCraft)
            {
                Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
                m_ConfirmationPopup.Initialize(package, OnCraftComplete);
            }
        }
        else if (m_GearCurrent.m_GearLevel < GearUpgradeManager.GetMaxUpgradeLevel(m_Character, m_Slot))
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
            Tooltip.Get().OpenTooltip("Gear_Upgrade_Button");
        }
    }

    /// <summary>
    /// Passed to the confirmation popup as its callback and run after a successful craft there.
    /// </summary>
    private void OnCraftComplete(GSGearUpgrade previousUpgrade, GSGearUpgrade currentUpgrade)
    {
        // Play animations.  Don't use the animator because it also is triggered when the UIBounce animation is used
        m_CraftAnimationSequence.Play();

        PlayUpgradeTextFX(previousUpgrade, currentUpgrade);
    }

    /// <summary>
    /// Flashes each stat row whose value rose by at least EPSILON; defense going from 0.10 to 0.12
    /// flashes, while an unchanged stat does not. A null previous upgrade counts as 0 for every
    /// stat, and rows come from m_StatTypes as last written by Setup.
    /// </summary>
    private void PlayUpgradeTextFX(GSGearUpgrade previousUpgrade, GSGearUpgrade currentUpgrade)
    {

        for (int i = 0; i < m_StatTypes.Length; ++i)
        {
            // don't show FX if no stat type was configured
            if(m_StatTypes[i] == StatType.none)
            {
                continue;
            }

            // determine delta values
            float previousValue = (previousUpgrade == null ? 0f : previousUpgrade.GetStatAdjustment(m_StatTypes[i]));
            float currentValue = currentUpgrade.GetStatAdjustment(m_StatTypes[i]);

            // only show FX if there is change
            if (currentValue-previousValue >= Core.Util.EPSILON)
            {
                // Particle system "burst" FX to the GEAR STATS text
                RectTransform pos = m_CurrentStatText[i].rectTransform;
                VillageEffects.Get().InstantiateUIEffect(
                    VillageEffects.EffectType.FX_Magic_YellowFlash_Small, pos,
                    m_UpgradeTextFxOffset, 5.0f);
            }
        }
    }

    // Re- enable the VillageManager's hero anchor when this popup is closed (if not enabled)
    private void OnDisable()
    {
        if (VillageManager.Instance != null && VillageManager.Instance.m_HeroModelAnchor != null)
        {
            VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(true);
        }
    }
}
