/*
 * Fills one gear-slot row for a character. Initialize looks up the equipped upgrade, or builds a
 * blank level-0 one, then the next upgrade and its requirements. It writes the name, level and
 * icon, shows progress for fragments, essences and forge dust, and tints the action button by
 * whether a direct or a deep-craft upgrade is possible. The resource items it resolves are kept in
 * fields so the three click handlers can open tooltips later; until Initialize has found an item,
 * its handler does nothing. Select and Deselect only toggle the selection border, which Initialize
 * resets to hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_Gear : MonoBehaviour
{
	public void Initialize(Character character, GearSlot slot)
	{
		this.m_Character = character;
		this.m_Slot = slot;
		// Get the gear currently equipped to the character
		this.m_GearCurrent = GSGearUpgrade.GetCurrentGearUpgrade(character, slot, false);
		// Create gear is blank if not equipped
		if (this.m_GearCurrent == null)
		{
			// A blank level-0 entry lets the level text and avatar check below run without a null
			// check; unless its avatar is set, the icon falls through to the next upgrade's
			// avatar.
			this.m_GearCurrent = new GSGearUpgrade();
			this.m_GearCurrent.m_GearLevel = 0;
			this.m_GearCurrent.m_GearSlot = slot;
			this.m_GearCurrent.m_CharacterRarity = character.rarity;
		}
		// See if there is another upgrade above current upgrade (e.g. Level 2 is an upgrade above non-existent Level 1)
		this.m_GearUpgrade = GSGearUpgrade.GetNextGearUpgrade(character, slot);
		// Requirements are keyed by the next upgrade's level, the slot and the character's rarity,
		// not by the current level.
		if (this.m_GearUpgrade != null)
		{
			this.m_GearUpgradeRequirement = GSGearUpgradeRequirement.GetRequirements(this.m_GearUpgrade.m_GearLevel, slot, character.rarity);
		}
		// Display data in GUI
		string gearSlotLocalizedName = character.GetGearSlotLocalizedName(slot);
		// An empty localized slot name falls back to the manager's generic name for the slot.
		this.m_GearName.text = ((!Core.Str.IsEmpty(gearSlotLocalizedName)) ? gearSlotLocalizedName : GearUpgradeManager.GetLocalizedFallBackGearName(slot));
		// For the blank entry this reads as the localized level label followed by " 0".
		this.m_GearLevel.text = Core.Str.Build(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV, " ", this.m_GearCurrent.m_GearLevel.ToString());
		// Set sprite for currently equipped gear if available
		if (!Core.Str.IsEmpty(this.m_GearCurrent.m_GearAvatar))
		{
			// When neither avatar is set, the icon keeps whatever sprite it already had.
			this.m_GearIcon.SetSprite(this.m_GearCurrent.m_GearAvatar, false);
		}
		// Set sprite for upgrade gear if currently equipped is not available
		else if (this.m_GearUpgrade != null && !Core.Str.IsEmpty(this.m_GearUpgrade.m_GearAvatar))
		{
			this.m_GearIcon.SetSprite(this.m_GearUpgrade.m_GearAvatar, false);
		}
		// Hide selection border on init
		this.m_SelectionBorder.SetActive(false);

		// If upgrade available and could have requirements (e.g. level 2 weapon details)
		// Generate requirement text to display in the UI
		if (this.m_GearUpgrade != null && this.m_GearUpgradeRequirement != null)
		{
			// Prep the UI for listing requirements
			this.m_ResourcesPanel.SetActive(true);
			// Work out how many fragments have been gathered
			int ownedFragments = 0;
			int requiredSlotFragments = this.m_GearUpgradeRequirement.m_RequiredSlotFragments;
			// Set progress text if fragments are required
			if (requiredSlotFragments > 0)
			{
				// Fragments are needed at this level, so the block is shown before the item
				// lookup. If the lookup fails, the block stays visible with its previous icon and
				// fill.
				this.m_FragmentObject.SetActive(true);
				string slotFragmentItemID = this.m_GearUpgradeRequirement.m_SlotFragmentItemID;
				GSItem fragmentItem = GSStaticData<GSItem>.ByID(slotFragmentItemID);
				if (fragmentItem != null)
				{
					// Set sprite for fragment image
					this.m_FragmentItem = fragmentItem;
					this.m_FragmentIcon.SetSprite(fragmentItem.img, false);
					UIDesaturater.SetDesaturated(this.m_FragmentIcon.gameObject, true);
					// Set sprite for progress bar fill
					this.m_FragmentProgressFill.SetSprite(fragmentItem.img, false);
					// Update progress
					BlitzHelper.currentUser.items.TryGetValue(fragmentItem.ID, out ownedFragments);
					// TryGetValue leaves ownedFragments at 0 when the user holds none, giving an
					// empty bar. For example, 3 owned of 10 required gives a fill of 0.3.
					this.m_FragmentProgressFill.myImg.fillAmount = ((requiredSlotFragments <= 0) ? 0f : ((float)ownedFragments / (float)requiredSlotFragments));
					// Set Yellow AC feedback if recursive crafting is available for required components
					if (ownedFragments < requiredSlotFragments && GearUpgradeManager.CanDeepCraftComponents(fragmentItem.name_id, requiredSlotFragments - ownedFragments))
					{
						// The mask is shown only when the user is short and the shortfall can be
						// crafted. For example, 3 owned of 10 asks CanDeepCraftComponents about
						// the missing 7.
						this.m_FragmentYellowMask.SetActive(true);
					}
					else
					{
						// The mask is cleared in every other case, including when the user already
						// has enough.
						this.m_FragmentYellowMask.SetActive(false);
					}
				}
			}
			else
			{
				// No fragments are needed for this upgrade, so the whole fragment block is hidden.
				this.m_FragmentObject.SetActive(false);
			}
			
			// Same but for Essences
			int ownedEssences = 0;
			int requiredPropertyEssences = this.m_GearUpgradeRequirement.m_RequiredPropertyEssences;
			if (requiredPropertyEssences > 0)
			{
				this.m_EssenceObject.SetActive(true);
				// The essence item depends on the character's affinity, so two characters with the
				// same slot and rarity can need different essences.
				string essenceIdForAffinity = this.m_GearUpgradeRequirement.GetEssenceIdForAffinity(character.affinity);
				GSItem essenceItem = GSStaticData<GSItem>.ByID(essenceIdForAffinity);
				if (essenceItem != null)
				{
					this.m_EssenceItem = essenceItem;
					this.m_EssenceIcon.SetSprite(essenceItem.img, false);
					UIDesaturater.SetDesaturated(this.m_EssenceIcon.gameObject, true);
					this.m_EssenceProgressFill.SetSprite(essenceItem.img, false);
					BlitzHelper.currentUser.items.TryGetValue(essenceItem.ID, out ownedEssences);
					// This is the same ratio as for fragments. For example, 5 owned of 20 required
					// fills 0.25.
					this.m_EssenceProgressFill.myImg.fillAmount = ((requiredPropertyEssences <= 0) ? 0f : ((float)ownedEssences / (float)requiredPropertyEssences));
					if (ownedEssences < requiredPropertyEssences && GearUpgradeManager.CanDeepCraftComponents(essenceItem.name_id, requiredPropertyEssences - ownedEssences))
					{
						this.m_EssenceYellowMask.SetActive(true);
					}
					else
					{
						this.m_EssenceYellowMask.SetActive(false);
					}
				}
			}
			else
			{
				this.m_EssenceObject.SetActive(false);
			}
			
			// Same but for Forge Dust
			int ownedForgeDust = 0;
			int requiredForgeDust = this.m_GearUpgradeRequirement.m_RequiredForgeDust;
			if (requiredForgeDust > 0)
			{
				this.m_ForgeDustObject.SetActive(true);
				// The forge dust item ID is one global property rather than part of the
				// requirement.
				string id = GSProperties.ByIdAsString("forge dust itemID");
				GSItem forgeDustItem = GSStaticData<GSItem>.ByID(id);
				if (forgeDustItem != null)
				{
					this.m_ForgeDustItem = forgeDustItem;
					this.m_ForgeDustIcon.SetSprite(forgeDustItem.img, false);
					UIDesaturater.SetDesaturated(this.m_ForgeDustIcon.gameObject, true);
					this.m_ForgeDustProgressFill.SetSprite(forgeDustItem.img, false);
					BlitzHelper.currentUser.items.TryGetValue(forgeDustItem.ID, out ownedForgeDust);
					// Forge dust only gets a progress fill; unlike the other two resources, it has
					// no yellow deep-craft mask.
					this.m_ForgeDustProgressFill.myImg.fillAmount = ((requiredForgeDust <= 0) ? 0f : ((float)ownedForgeDust / (float)requiredForgeDust));
				}
			}
			else
			{
				this.m_ForgeDustObject.SetActive(false);
			}
		}
		else
		{
			// Without both a next upgrade and its requirements, the whole resource panel is
			// hidden.
			this.m_ResourcesPanel.SetActive(false);
		}

		// If upgrade possible, update button to allow upgrade
		this.m_UpgradeIcon.SetActive(false);
		// The upgrade icon is hidden first, so only the branch taken can show it. A direct upgrade
		// (deep craft off) is checked first, so when both checks pass the button shows the upgrade
		// state.
		if (this.m_GearUpgrade != null && this.m_GearUpgradeRequirement != null && GearUpgradeManager.IsUpgradePossible(character, slot, false))
		{
			this.m_ButtonFrame.SetActive(true);
			this.m_ButtonImage.color = listItem_Gear.s_UPGRADE_COLOUR;
			this.m_UpgradeIcon.SetActive(true);
			this.m_HammerIcon.SetActive(false);
		}
		// If Deep Crafting is available, update button to indicate this
		else if (this.m_GearUpgrade != null && this.m_GearUpgradeRequirement != null && GearUpgradeManager.IsUpgradePossible(character, slot, true))
		{
			// This branch is reached only when a direct upgrade fails but one is possible with
			// deep crafting. The button gets the craft tint and the hammer icon.
			this.m_ButtonFrame.SetActive(true);
			this.m_ButtonImage.color = listItem_Gear.s_CRAFT_COLOUR;
			this.m_HammerIcon.SetActive(true);
			this.m_UpgradeIcon.SetActive(false);
		}
		else
		{
			// No upgrade is possible either way, so the whole button frame is hidden.
			this.m_ButtonFrame.SetActive(false);
		}
	}

	public void OnFragmentsClicked()
	{
		// This is set only when Initialize resolved the fragment item; otherwise the click opens
		// nothing.
		if (this.m_FragmentItem != null)
		{
			GSTooltip tooltip = new GSTooltip
			{
				localizedHeaderText = this.m_FragmentItem.localizedDisplayName,
				localizedInfoText = this.m_FragmentItem.description
			};
			Tooltip.Get().OpenTooltip(tooltip);
		}
	}

	public void OnEssenceClicked()
	{
		// This works like the fragment tooltip, using the essence item's name and description.
		if (this.m_EssenceItem != null)
		{
			GSTooltip tooltip = new GSTooltip
			{
				localizedHeaderText = this.m_EssenceItem.localizedDisplayName,
				localizedInfoText = this.m_EssenceItem.description
			};
			Tooltip.Get().OpenTooltip(tooltip);
		}
	}

	public void OnForgeDustClicked()
	{
		// This works like the fragment tooltip, using the forge dust item's name and description.
		if (this.m_ForgeDustItem != null)
		{
			GSTooltip tooltip = new GSTooltip
			{
				localizedHeaderText = this.m_ForgeDustItem.localizedDisplayName,
				localizedInfoText = this.m_ForgeDustItem.description
			};
			Tooltip.Get().OpenTooltip(tooltip);
		}
	}

	public void Select()
	{
		// Initialize hides the border again, so a Select made before it is lost.
		this.m_SelectionBorder.SetActive(true);
	}

	public void Deselect()
	{
		this.m_SelectionBorder.SetActive(false);
	}

	public Text m_GearName;

	public Text m_GearLevel;

	public ImageTracker m_GearIcon;

	public GameObject m_SelectionBorder;

	public GameObject m_FragmentObject;

	public ImageTracker m_FragmentIcon;

	public GameObject m_FragmentYellowMask;

	public ImageTracker m_FragmentProgressFill;

	public GameObject m_EssenceObject;

	public ImageTracker m_EssenceIcon;

	public GameObject m_EssenceYellowMask;

	public ImageTracker m_EssenceProgressFill;

	public GameObject m_ForgeDustObject;

	public ImageTracker m_ForgeDustIcon;

	public ImageTracker m_ForgeDustProgressFill;

	public GameObject m_ButtonFrame;

	public GameObject m_HammerIcon;

	public GameObject m_UpgradeIcon;

	public GameObject m_ResourcesPanel;

	public Image m_ButtonImage;

	/// <summary>
	/// Button tint used when a direct upgrade is possible.
	/// </summary>
	private static Color s_UPGRADE_COLOUR = new Color(0.29f, 0.77f, 0.38f, 1f);

	/// <summary>
	/// Button tint used when the upgrade needs deep crafting.
	/// </summary>
	private static Color s_CRAFT_COLOUR = new Color(0.87f, 0.64f, 0.02f, 1f);

	private static Color s_FILL_COLOUR_GREY = new Color(0f, 0f, 0f, 0.6666f);

	private static Color s_FILL_COLOUR_YELLOW = new Color(1f, 0.8352f, 0.1411f, 0.6666f);

	private Character m_Character;

	/// <summary>
	/// Holds NONE until Initialize assigns the real slot.
	/// </summary>
	private GearSlot m_Slot = GearSlot.NONE;

	/// <summary>
	/// Never null after Initialize: it is either the equipped upgrade or a blank level-0 one.
	/// </summary>
	private GSGearUpgrade m_GearCurrent;

	/// <summary>
	/// The upgrade above the current one. When it is null, the resource panel and the button frame
	/// are hidden.
	/// </summary>
	private GSGearUpgrade m_GearUpgrade;

	private GSGearUpgradeRequirement m_GearUpgradeRequirement;

	/// <summary>
	/// Resolved resource items, kept for the click handlers' tooltips.
	/// </summary>
	private GSItem m_FragmentItem;

	private GSItem m_EssenceItem;

	private GSItem m_ForgeDustItem;
}
