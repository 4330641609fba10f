/*
 * Fills one list row for a character's gear slot: its name, level and icon, the fragments,
 * essences and forge dust the next upgrade needs with progress fills, and a button tinted for
 * upgrade or for craft. Initialize does all of this in one pass and must run before the other
 * methods are useful. It also records the item definitions it resolves, and the three click
 * handlers read them to open tooltips. Select and Deselect only toggle the selection border that
 * Initialize turns off.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using DG.Tweening;

public class listItem_Gear : MonoBehaviour
{
    [SerializeField]
    private SpriteSwapper m_GearIcon;
    [SerializeField]
    private Text m_GearName;
    [SerializeField]
    private Text m_GearLevel;
    [SerializeField]
    private GameObject m_SelectionBorder;

    [SerializeField]
    private GameObject m_ResourcesPanel;

    /// <summary>
    /// Button tint used when the first IsUpgradePossible check in Initialize passes.
    /// </summary>
    [System.NonSerialized]
    private static readonly Color s_UPGRADE_COLOUR = new Color(0.29f, 0.77f, 0.38f, 1.0f);

    /// <summary>
    /// Button tint used when only the second IsUpgradePossible check, with true as its last
    /// argument, passes.
    /// </summary>
    [System.NonSerialized]
    private static readonly Color s_CRAFT_COLOUR = new Color(0.87f, 0.64f, 0.02f, 1.0f);
    
    [System.NonSerialized]
    private static readonly Color s_FILL_COLOUR_GREY = new Color(0.0f, 0.0f, 0.0f, 0.6666f);

    [System.NonSerialized]
    private static readonly Color s_FILL_COLOUR_YELLOW = new Color(1.0f, 0.8352f, 0.1411f, 0.6666f);

    [SerializeField] private GameObject m_FragmentObject;
    [SerializeField] private SpriteSwapper m_FragmentIcon;
    [SerializeField] private GameObject m_FragmentYellowMask;
    [SerializeField] private SpriteSwapper m_FragmentProgressFill;

    [SerializeField]
    private GameObject m_EssenceObject;
    [SerializeField]
    private SpriteSwapper m_EssenceIcon;
    [SerializeField]
    private GameObject m_EssenceYellowMask;
    [SerializeField]
    private SpriteSwapper m_EssenceProgressFill;

    [SerializeField]
    private GameObject m_ForgeDustObject;
    [SerializeField]
    private SpriteSwapper m_ForgeDustIcon;
    [SerializeField]
    private SpriteSwapper m_ForgeDustProgressFill;

    [SerializeField]
    private GameObject m_ButtonFrame;
    [SerializeField]
    private Image m_ButtonImage;

    [SerializeField]
    private GameObject m_UpgradeIcon;
    [SerializeField]
    private GameObject m_HammerIcon;

    /// <summary>
    /// Set by Initialize and reused by its later upgrade checks.
    /// </summary>
    private Character m_Character;
    private GearSlot m_Slot;
    private GSGearUpgrade m_GearCurrent;
    private GSGearUpgrade m_GearUpgrade;
    private GSGearUpgradeRequirement m_GearUpgradeRequirement;

    /// <summary>
    /// Stay null until Initialize resolves the matching item, so the click handlers do nothing for
    /// a resource that was hidden or not found.
    /// </summary>
    private GSItem m_FragmentItem;
    private GSItem m_EssenceItem;
    private GSItem m_ForgeDustItem;

    public void Initialize(Character character, GearSlot slot)
    {
        m_Character = character;
        m_Slot = slot;

        // A null result is replaced below, so m_GearCurrent is never null after this block.
        m_GearCurrent = GSGearUpgrade.GetCurrentGearUpgrade(character, slot, false);

        if (m_GearCurrent == null)
        {
            // Unset gear, add defaults.
            m_GearCurrent = new GSGearUpgrade();
            // Level 0 makes an unset slot show the generic level text followed by " 0".
            m_GearCurrent.m_GearLevel = 0;
            m_GearCurrent.m_GearSlot = slot;
            m_GearCurrent.m_CharacterRarity = character.rarity;
        }

        // When this is null, no requirements are fetched, the resources panel is hidden and the
        // button frame is turned off.
        m_GearUpgrade = GSGearUpgrade.GetNextGearUpgrade(character, slot);

        if (m_GearUpgrade != null)
        {
            // Requirements are keyed by the next upgrade's level, the slot and the character's
            // rarity.
            m_GearUpgradeRequirement = GSGearUpgradeRequirement.GetRequirements(m_GearUpgrade.m_GearLevel, slot, character.rarity);
        }

        string slotName = character.GetGearSlotLocalizedName(slot);
        // Uses the manager's fallback name when the character has no name for this slot.
        m_GearName.text = !Core.Str.IsEmpty(slotName) ? slotName : GearUpgradeManager.GetLocalizedFallBackGearName(slot);

        m_GearLevel.text = Core.Str.Build(ScriptLocalization.TXT_SCRIPTS_Generic_LV, " ", m_GearCurrent.m_GearLevel.ToString());

        // Prefers the current gear's avatar, then the next upgrade's; if both are empty the icon
        // keeps whatever sprite it had.
        if (!Core.Str.IsEmpty(m_GearCurrent.m_GearAvatar))
        {
            m_GearIcon.SetSprite(m_GearCurrent.m_GearAvatar, false);
        }
        else if (m_GearUpgrade != null && !Core.Str.IsEmpty(m_GearUpgrade.m_GearAvatar))
        {
            m_GearIcon.SetSprite(m_GearUpgrade.m_GearAvatar, false);
        }

        m_SelectionBorder.SetActive(false);

        if(m_GearUpgrade != null && m_GearUpgradeRequirement != null)
        {
            m_ResourcesPanel.SetActive(true);

            // Fragments
            // Only show fragments if the amount needed is > 0.
            // Render them Yellow if we have enough to deep craft them.
            int currentFragments = 0;
            int requiredFragments = m_GearUpgradeRequirement.m_RequiredSlotFragments;
            // Each resource block follows the same pattern: hide it if none is needed, otherwise
            // show it and fill it only if the item definition is found.
            if (requiredFragments > 0)
            {
                m_FragmentObject.SetActive(true);

                string fragmentId = m_GearUpgradeRequirement.m_SlotFragmentItemID;
                GSItem item = GSStaticData<GSItem>.ByID(fragmentId);

                if (item != null)
                {
                    m_FragmentItem = item;

                    m_FragmentIcon.SetSprite(item.img, false);
                    // The icon is greyed while the fill layer uses the same sprite, so the fill
                    // shows the owned share in colour.
                    UIDesaturater.SetDesaturated(m_FragmentIcon.gameObject, true);

                    m_FragmentProgressFill.SetSprite(item.img, false);

                    // Grab current amount.
                    BlitzHelper.currentUser.items.TryGetValue(item.ID, out currentFragments);
                    // The ratio of owned to required, e.g. 3 of 12 gives 0.25; owning more than
                    // required gives a value above 1.
                    m_FragmentProgressFill.myImg.fillAmount = (requiredFragments > 0) ? ((float)currentFragments / requiredFragments) : 0.0f;

                    // Yellow marks a shortfall that deep crafting can cover, e.g. 12 required and
                    // 3 owned asks whether 9 can be deep crafted; having enough hides the mask.
                    if ((currentFragments < requiredFragments) && GearUpgradeManager.CanDeepCraftComponents(item.name_id, requiredFragments - currentFragments))
                    {
                        // Show yellow mask
                        m_FragmentYellowMask.SetActive(true);
                    }
                    else
                    {
                        // Hide yellow mask
                        m_FragmentYellowMask.SetActive(false);
                    }
                }
            }
            else
            {
                m_FragmentObject.SetActive(false);
            }

            // Essences
            // Only show essences if the amount needed is > 0.
            // Render them Yellow if we have enough to deep craft them.
            int currentEssences = 0;
            int requiredEssences = m_GearUpgradeRequirement.m_RequiredPropertyEssences;
            if (requiredEssences > 0)
            {
                m_EssenceObject.SetActive(true);

                // Unlike fragments, the essence item depends on the character's affinity.
                string essenceId = m_GearUpgradeRequirement.GetEssenceIdForAffinity(character.affinity);
                GSItem item = GSStaticData<GSItem>.ByID(essenceId);

                if (item != null)
                {
                    m_EssenceItem = item;

                    m_EssenceIcon.SetSprite(item.img, false);
                    UIDesaturater.SetDesaturated(m_EssenceIcon.gameObject, true);

                    m_EssenceProgressFill.SetSprite(item.img, false);

                    // Grab current amount.
                    BlitzHelper.currentUser.items.TryGetValue(item.ID, out currentEssences);
                    m_EssenceProgressFill.myImg.fillAmount = (requiredEssences > 0) ? ((float)currentEssences / requiredEssences) : 0.0f;

                    // Same rule as for fragments: the mask shows only when short and the missing
                    // amount can be deep crafted.
                    if ((currentEssences < requiredEssences) && GearUpgradeManager.CanDeepCraftComponents(item.name_id, requiredEssences - currentEssences))
                    {
                        // Show yellow mask
                        m_EssenceYellowMask.SetActive(true);
                    }
                    else
                    {
                        // Hide yellow mask
                        m_EssenceYellowMask.SetActive(false);
                    }
                }
            }
            else
            {
                m_EssenceObject.SetActive(false);
            }

            // ForgeDust
            // Only show forge dust if the amount needed is > 0.
            int currentForgeDust = 0;
            int requiredForgeDust = m_GearUpgradeRequirement.m_RequiredForgeDust;
            if (requiredForgeDust > 0)
            {
                m_ForgeDustObject.SetActive(true);

                // The forge dust item comes from a global property, not from the requirement, and
                // has no yellow mask.
                string forgeDustId = GSProperties.ByIdAsString("forge dust itemID");
                GSItem item = GSStaticData<GSItem>.ByID(forgeDustId);

                if (item != null)
                {
                    m_ForgeDustItem = item;

                    m_ForgeDustIcon.SetSprite(item.img, false);
                    UIDesaturater.SetDesaturated(m_ForgeDustIcon.gameObject, true);

                    m_ForgeDustProgressFill.SetSprite(item.img, false);

                    // Grab current amount.
                    BlitzHelper.currentUser.items.TryGetValue(item.ID, out currentForgeDust);
                    m_ForgeDustProgressFill.myImg.fillAmount = (requiredForgeDust > 0) ? ((float)currentForgeDust / requiredForgeDust) : 0.0f;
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

        // Cleared first because only the upgrade branch turns it back on.
        m_UpgradeIcon.SetActive(false);

        // The upgrade state is checked before the craft state, so when both checks pass the row
        // shows the green upgrade look.
        if (m_GearUpgrade != null && m_GearUpgradeRequirement != null && GearUpgradeManager.IsUpgradePossible(m_Character, m_Slot, false))
        {
            m_ButtonFrame.SetActive(true);
            m_ButtonImage.color = s_UPGRADE_COLOUR;
           
            m_UpgradeIcon.SetActive(true);
            m_HammerIcon.SetActive(false);
        }
        else if (m_GearUpgrade != null && m_GearUpgradeRequirement != null && GearUpgradeManager.IsUpgradePossible(m_Character, m_Slot, true))
        {
            // Craft state: yellow tint and hammer icon instead of the upgrade icon.
            m_ButtonFrame.SetActive(true);
            m_ButtonImage.color = s_CRAFT_COLOUR;

            m_HammerIcon.SetActive(true);
            m_UpgradeIcon.SetActive(false);
        }
        else
        {
            // With no upgrade available, the frame is hidden and the hammer icon is left as it
            // was.
            m_ButtonFrame.SetActive(false);
        }
    }

    /// <summary>
    /// Opens a tooltip with the fragment item's localized name and description.
    /// </summary>
    public void OnFragmentsClicked()
    {
        if(m_FragmentItem != null)
        {
            GSTooltip tooltip = new GSTooltip
            {
                localizedHeaderText = m_FragmentItem.localizedDisplayName,
                localizedInfoText = m_FragmentItem.localizedDisplayDescription,
            };

            Tooltip.Get().OpenTooltip(tooltip);
        }
    }

    /// <summary>
    /// Same as OnFragmentsClicked, for the essence item.
    /// </summary>
    public void OnEssenceClicked()
    {
        if (m_EssenceItem != null)
        {
            GSTooltip tooltip = new GSTooltip
            {
                localizedHeaderText = m_EssenceItem.localizedDisplayName,
                localizedInfoText = m_EssenceItem.localizedDisplayDescription,
            };

            Tooltip.Get().OpenTooltip(tooltip);
        }
    }

    /// <summary>
    /// Same as OnFragmentsClicked, for the forge dust item.
    /// </summary>
    public void OnForgeDustClicked()
    {
        if(m_ForgeDustItem != null)
        {
            GSTooltip tooltip = new GSTooltip
            {
                localizedHeaderText = m_ForgeDustItem.localizedDisplayName,
                localizedInfoText = m_ForgeDustItem.localizedDisplayDescription,
            };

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
}
