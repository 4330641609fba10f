/*
 * Shows one gear slot of a character: its name, current level and icon, the fragments, essence and
 * forge dust needed for the next upgrade, and an action button. Initialize reads the current and
 * next GSGearUpgrade and the requirement record for the next level. It then fills each resource
 * block from the player's item counts in BlitzHelper.currentUser.items. The resolved resource
 * items are kept in fields so the click handlers can open tooltips for them later. Select and
 * Deselect only toggle the selection border, which Initialize resets to hidden.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_Gear : MonoBehaviour 
{
    public void Initialize(Character character, GearSlot slot)
    {
        m_Character = character;
        m_Slot      = slot;

        m_GearCurrent = GSGearUpgrade.GetCurrentGearUpgrade(character, slot);
        // With no current upgrade record, a level 0 record for this slot and rarity is built, so
        // the level label reads LV 0 and the avatar checks below have an object to read.
        if (m_GearCurrent == null)
        {
            m_GearCurrent                   = new GSGearUpgrade();
            m_GearCurrent.m_GearLevel       = 0;
            m_GearCurrent.m_GearSlot        = slot;
            m_GearCurrent.m_CharacterRarity = (int)character.rarity;
        }

        // A null next upgrade means no resources or button are shown. m_GearUpgradeRequirement is
        // only reassigned when an upgrade exists, but every later use also checks m_GearUpgrade.
        m_GearUpgrade = GSGearUpgrade.GetNextGearUpgrade(character, slot);
        if (m_GearUpgrade != null)
        {
            m_GearUpgradeRequirement = GSGearUpgradeRequirement.GetRequirements(m_GearUpgrade.m_GearLevel, slot, (int)character.rarity);
        }

        string name = character.GetGearSlotLocalizedName(slot);
        // Uses the character's own name for the slot, or the manager's fallback name when that is
        // empty.
        m_GearName.text  = Core.Str.IsEmpty(name) ? GearUpgradeManager.GetLocalizedFallBackGearName(slot) : name;
        m_GearLevel.text = Core.Str.Build(ScriptLocalization.TXT_SCRIPTS_Generic_LV, " ", m_GearCurrent.m_GearLevel.ToString());
        // The icon prefers the current level's avatar, then the next level's; if neither has one,
        // the icon keeps its previous sprite.
        if (!Core.Str.IsEmpty(m_GearCurrent.m_GearAvatar))
        {
            m_GearIcon.SetSprite(m_GearCurrent.m_GearAvatar);
        }
        else if (m_GearUpgrade != null &&  !Core.Str.IsEmpty(m_GearUpgrade.m_GearAvatar))
        {
            m_GearIcon.SetSprite(m_GearUpgrade.m_GearAvatar);
        }

        m_SelectionBorder.SetActive(false);

        if (m_GearUpgrade != null && m_GearUpgradeRequirement != null)
        {
            m_ResourcesPanel.SetActive(true);

            // Set up the "fragments"
            int currentFragments            = 0;
            int requiredFragments           = m_GearUpgradeRequirement.m_RequiredSlotFragments;
            // The fragment block appears only when the next level needs fragments; if the item
            // cannot be found, the block stays visible with its previous icon and fill.
            if (requiredFragments > 0)
            {
                m_FragmentObject.SetActive(true);
                    
                string          fragmentItemId  = m_GearUpgradeRequirement.m_SlotFragmentItemID;
                GSItem          fragmentItem    = GSItem.ByID(fragmentItemId);
                if (fragmentItem != null)
                {
                    m_FragmentItem = fragmentItem;
                    m_FragmentIcon.SetSprite(fragmentItem.img);
                    m_FragmentIcon.gameObject.SetDesaturated(true);

                    m_FragmentProgressFill.SetSprite(fragmentItem.img);
                    // TryGetValue leaves the count at 0 when the player owns none of the item.
                    BlitzHelper.currentUser.items.TryGetValue(fragmentItem.ID, out currentFragments);
                    // The fill is owned over required, so 3 owned of 10 needed gives 0.3.
                    m_FragmentProgressFill.myImg.fillAmount = requiredFragments <= 0 ? 0 : (float)currentFragments / (float)requiredFragments;

                    // The yellow mask marks a shortfall that can be crafted: with 10 needed and 3
                    // owned, it asks whether 7 more can be deep crafted from the fragment's name
                    // id.
                    if (currentFragments < requiredFragments && GearUpgradeManager.CanDeepCraftComponents(fragmentItem.name_id, requiredFragments - currentFragments))
                    {
                        m_FragmentYellowMask.SetActive(true);
                    }
                    else
                    {
                        m_FragmentYellowMask.SetActive(false);
                    }
                }
            }
            else
            {
                m_FragmentObject.SetActive(false);
            }

            // Set up the "essence"
            int currentEssence              = 0;
            int requiredEssence             = m_GearUpgradeRequirement.m_RequiredPropertyEssences;
            if (requiredEssence > 0)
            {
                m_EssenceObject.SetActive(true);
                    
                // The essence item depends on the character's affinity, so one requirement record
                // can point at different essences.
                string anEssenceItemId          = m_GearUpgradeRequirement.GetEssenceIdForAffinity(character.affinity);
                GSItem          essenceItem     = GSItem.ByID(anEssenceItemId);
                if (essenceItem != null)
                {
                    m_EssenceItem = essenceItem;
                    m_EssenceIcon.SetSprite(essenceItem.img);
                    m_EssenceIcon.gameObject.SetDesaturated(true);

                    m_EssenceProgressFill.SetSprite(essenceItem.img);
                    BlitzHelper.currentUser.items.TryGetValue(essenceItem.ID, out currentEssence);
                    m_EssenceProgressFill.myImg.fillAmount = requiredEssence <= 0 ? 0 : (float)currentEssence / (float)requiredEssence;

                    if (currentEssence < requiredEssence && GearUpgradeManager.CanDeepCraftComponents(essenceItem.name_id, requiredEssence - currentEssence))
                    {
                        m_EssenceYellowMask.SetActive(true);
                    }
                    else
                    {
                        m_EssenceYellowMask.SetActive(false);
                    }
                }
            }
            else
            {
                m_EssenceObject.SetActive(false);
            }

            // Set up the "forge dust"
            int currentForgeDust            = 0;
            int requiredForgeDust           = m_GearUpgradeRequirement.m_RequiredForgeDust;
            if (requiredForgeDust > 0)
            {
                m_ForgeDustObject.SetActive(true);

                // The forge dust item ID comes from a global property rather than from the
                // requirement record, and this block has no yellow mask.
                string          forgeDustItemId     = GSProperties.ByIdAsString("forge dust itemID");
                GSItem          forgeDustItem       = GSItem.ByID(forgeDustItemId);
                if (forgeDustItem != null)
                {
                    m_ForgeDustItem = forgeDustItem;
                    m_ForgeDustIcon.SetSprite(forgeDustItem.img);
                    m_ForgeDustIcon.gameObject.SetDesaturated(true);

                    m_ForgeDustProgressFill.SetSprite(forgeDustItem.img);
                    BlitzHelper.currentUser.items.TryGetValue(forgeDustItem.ID, out currentForgeDust);
                    m_ForgeDustProgressFill.myImg.fillAmount = requiredForgeDust <= 0 ? 0 : (float)currentForgeDust / (float)requiredForgeDust;
                }
            }
            else
            {
                m_ForgeDustObject.SetActive(false);
            }
        }
        else
        {
            m_ResourcesPanel.SetActive(false);
        }

        m_UpgradeIcon.SetActive(false);
        // A passing first check gives the green upgrade button. Otherwise, the same check with its
        // extra true argument gives the amber button with a hammer, and if both fail the button
        // frame is hidden. When the frame is visible, only one of the upgrade and hammer icons is
        // shown.
        if (m_GearUpgrade != null && m_GearUpgradeRequirement != null && GearUpgradeManager.IsUpgradePossible(character, slot))
        {
            m_ButtonFrame.SetActive(true);
            m_ButtonImage.color = s_UPGRADE_COLOUR;
            m_UpgradeIcon.SetActive(true);
            m_HammerIcon.SetActive(false);
        }
        else if (m_GearUpgrade != null && m_GearUpgradeRequirement != null && GearUpgradeManager.IsUpgradePossible(character, slot, true))
        {
            m_ButtonFrame.SetActive(true);
            m_ButtonImage.color = s_CRAFT_COLOUR;
            m_HammerIcon.SetActive(true);
            m_UpgradeIcon.SetActive(false);
        }
        else
        {
            m_ButtonFrame.SetActive(false);
        }
    }

    /// <summary>
    /// Each resource tooltip uses the item's display name and description field, and does nothing
    /// until Initialize has resolved that item.
    /// </summary>
    public void OnFragmentsClicked()
    {
        if (m_FragmentItem != null)
        {
            GSTooltip tooltip = new GSTooltip();
            tooltip.localizedHeaderText = m_FragmentItem.localizedDisplayName;
            tooltip.localizedInfoText = m_FragmentItem.description; 

            Tooltip.Get().OpenTooltip(tooltip);
        }
    }

    public void OnEssenceClicked()
    {
        if (m_EssenceItem != null)
        {
            GSTooltip tooltip = new GSTooltip();
            tooltip.localizedHeaderText = m_EssenceItem.localizedDisplayName;
            tooltip.localizedInfoText = m_EssenceItem.description; 

            Tooltip.Get().OpenTooltip(tooltip);
        }
    }

    public void OnForgeDustClicked()
    {
        if (m_ForgeDustItem != null)
        {
            GSTooltip tooltip = new GSTooltip();
            tooltip.localizedHeaderText = m_ForgeDustItem.localizedDisplayName;
            tooltip.localizedInfoText = m_ForgeDustItem.description; 

            Tooltip.Get().OpenTooltip(tooltip);
        }
    }

    public void Select()
    {
        m_SelectionBorder.SetActive(true);
    }

    public void Deselect()
    {
        m_SelectionBorder.SetActive(false);
    }
    
    /// <summary>
    /// Button tints: green for a direct upgrade, amber for the hammer state.
    /// </summary>
    private static readonly Color s_UPGRADE_COLOUR                      = new Color(0.29f, 0.77f, 0.38f, 1.0f);
    private static readonly Color s_CRAFT_COLOUR                        = new Color(0.87f, 0.64f, 0.02f, 1.0f);
    private static readonly Color s_FILL_COLOUR_GREY                    = new Color(0.0f, 0.0f, 0.0f, 0.6666f);
    private static readonly Color s_FILL_COLOUR_YELLOW                  = new Color(1.0f, 0.8352f, 0.1411f, 0.6666f);
}
