/*
 * Checks, prices and requests gear upgrades for a character's gear slot, using static requirement
 * data and the current user's item counts. IsUpgradePossible and CanDeepCraftComponents give a yes
 * or no answer and can let a shortfall of fragments or essences be covered by crafting them from
 * lower-tier items. GetGearUpgradePackage and GetDeepCraftingComponents build the matching list of
 * items and the coin cost. UpgradeGearItem and CraftGearItem run the check again and send the
 * upgrade to the server, and a static flag blocks a second request until the reply arrives.
 * GetTestPackage builds a package with fixed quantities.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists what an upgrade will use: forge dust, fragment and essence entries, the summed coin cost
/// of crafting, and whether everything is covered. Each list holds the amount of the top-tier item
/// that is held, followed by lower-tier ingredients from deep crafting.
/// </summary>
public struct GearUpgradePackage
{
	public int forgeDustQuantity;

	public List<UpgradeComponent> fragments;
	public List<UpgradeComponent> essences;

	public int coinCost;

	public bool canCraft;

	public Character character;
	public GearSlot gearSlot;

	public struct UpgradeComponent
	{
		public int quantity;

		public string itemID;

		public UpgradeComponent(int amount, string id)
		{
			quantity = amount;
			itemID = id;
		}
	}
}

public class GearUpgradeManager : MonoBehaviour
{
	/// <summary>
	/// Set when an upgrade request is sent and cleared in the server callback whatever the reply.
	/// While it is set, further upgrade calls return false.
	/// </summary>
	static bool s_UpgradePending = false;

	static public bool IsUpgradePending()
	{
		return s_UpgradePending;
	}

	/// <summary>
	/// Determines whether an upgrade is possible.
	/// </summary>
	/// <returns><c>true</c> if this instance determines whether an upgrade is possible for the specified character and gear slot; otherwise, <c>false</c>.</returns>
	/// <param name="character">Character.</param>
	/// <param name="slot">Slot.</param>
	public static bool IsUpgradePossible(Character character, GearSlot slot, bool deepCheck = false)
	{
		//Get current gear level, set to 1 if null for subsequent check
		GSGearUpgrade currentUpgrade = GSGearUpgrade.GetCurrentGearUpgrade(character, slot);
		if (currentUpgrade == null)
		{
			currentUpgrade = new GSGearUpgrade();
			currentUpgrade.m_GearLevel = 0;
            currentUpgrade.m_GearSlot = slot;
            currentUpgrade.m_CharacterRarity = character.rarity;
		}

		// Requirements are looked up for the next level. When there is no next level, the slot is
		// already at its maximum.
		GSGearUpgrade nextUpgrade = GSGearUpgrade.GetNextGearUpgrade(character, slot);
        if (nextUpgrade == null)
        {
            return false; //no more levels to upgrade to, sorry
        }
		GSGearUpgradeRequirement upgradeRequirements = GSGearUpgradeRequirement.GetRequirements(nextUpgrade.m_GearLevel, slot, character.rarity);
		if (upgradeRequirements == null)
		{
            return false; //catch any errors!
        }
		
        //check forge dust
        int dustAmount = 0;
        GSItem dustItem = GSStaticData<GSItem>.ByID(GSProperties.ByIdAsString("forge dust itemID"));
        if (dustItem == null)
        {
            return false;
        }
        BlitzHelper.currentUser.items.TryGetValue(dustItem.ID, out dustAmount);
        // Forge dust is never crafted, so any shortfall fails even with deepCheck.
        if (dustAmount < upgradeRequirements.m_RequiredForgeDust)
        {
            return false;
        }

        //check slot fragments
        int componentAmount = 0;
        GSItem fragmentItem = GSStaticData<GSItem>.ByID(upgradeRequirements.m_SlotFragmentItemID);
        if (fragmentItem == null)
        {
            return false;
        }
        BlitzHelper.currentUser.items.TryGetValue(fragmentItem.ID, out componentAmount);
        if (componentAmount < upgradeRequirements.m_RequiredSlotFragments)
        {
            // Without deepCheck any shortfall fails. With it, only the missing amount is passed
            // on: needing 5 fragments while holding 3 asks whether 2 can be crafted.
            if (!deepCheck) { return false; }
            if (!CanDeepCraftComponents(fragmentItem.name_id, upgradeRequirements.m_RequiredSlotFragments - componentAmount))
            {
                return false;
            }
        }

        //check property essences
        GSItem essenceItem = GSStaticData<GSItem>.ByID(upgradeRequirements.GetEssenceIdForAffinity(character.affinity));
        if (essenceItem == null)
        {
            return false;
        }
        // componentAmount is reused here. TryGetValue overwrites it and sets it to 0 when the user
        // holds none of the essence.
        BlitzHelper.currentUser.items.TryGetValue(essenceItem.ID, out componentAmount);
        if (componentAmount < upgradeRequirements.m_RequiredPropertyEssences)
        {
            if (!deepCheck) { return false; }
            if (!CanDeepCraftComponents(essenceItem.name_id, upgradeRequirements.m_RequiredPropertyEssences - componentAmount))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Walks down the crafting chain. Each of count units needs m_RequireItemQuantity of the
    /// ingredient, held ingredients are counted first, and the rest is asked of the ingredient's
    /// own recipe. For example, 2 fragments at 3 each need 6, and holding 4 leaves 2 to craft one
    /// tier lower. The chain fails at a component with no recipe or an unknown ingredient.
    /// </summary>
    public static bool CanDeepCraftComponents(string componentID, int count)
    {
        GSGearComponentUpgrade upgrade = GSGearComponentUpgrade.GetUpgradeForComponent(componentID);

        if (upgrade != null)
        {
            GSItem craftItem = GSItem.ByNameId(upgrade.m_RequireItemToCraft);
            if (craftItem != null)
            {
                int totalItems = 0;
                BlitzHelper.currentUser.items.TryGetValue(craftItem.ID, out totalItems);

                // Per-unit recipe quantity times the number of units to craft.
                int itemsNeeded = upgrade.m_RequireItemQuantity * count;

                if (totalItems >= itemsNeeded)
                {
                    return true;
                }
                else
                {
                    return CanDeepCraftComponents(upgrade.m_RequireItemToCraft, itemsNeeded - totalItems);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Follows IsUpgradePossible with deep crafting on, but records what would be spent. canCraft
    /// starts true and is cleared by a missing item or an uncovered shortfall. A dust shortfall
    /// returns at once with both lists still empty. A failed fragment or essence chain sets that
    /// list to null before returning, so callers must check canCraft and allow for null lists.
    /// </summary>
    public static GearUpgradePackage GetGearUpgradePackage(Character character, GearSlot slot)
    {
        GearUpgradePackage package = new GearUpgradePackage();
        package.essences = new List<GearUpgradePackage.UpgradeComponent>();
        package.fragments = new List<GearUpgradePackage.UpgradeComponent>();

        package.character = character;
        package.gearSlot = slot;

        package.canCraft = true;

        //Get the upgrade information
        GSGearUpgrade nextUpgrade = GSGearUpgrade.GetNextGearUpgrade(character, slot);
        GSGearUpgradeRequirement upgradeRequirements = GSGearUpgradeRequirement.GetRequirements(nextUpgrade.m_GearLevel, slot, character.rarity);

        //check forge dust
        int dustAmount = 0;
        GSItem dustItem = GSStaticData<GSItem>.ByID(GSProperties.ByIdAsString("forge dust itemID"));
        if (dustItem != null)
        {
            BlitzHelper.currentUser.items.TryGetValue(dustItem.ID, out dustAmount);
            if (dustAmount >= upgradeRequirements.m_RequiredForgeDust)
            {
                package.forgeDustQuantity = upgradeRequirements.m_RequiredForgeDust;
            }
            else
            {
                package.forgeDustQuantity = 0;
                package.canCraft = false;
                // Fragments and essences are not examined after a dust shortfall.
                return package;
            }
        }
        else
        {
            package.canCraft = false;
        }

        //check slot fragments
        int fragmentAmount = 0;
        GSItem fragmentItem = GSStaticData<GSItem>.ByID(upgradeRequirements.m_SlotFragmentItemID);
        if (fragmentItem != null)
        {
            BlitzHelper.currentUser.items.TryGetValue(fragmentItem.ID, out fragmentAmount);
            if (fragmentAmount >= upgradeRequirements.m_RequiredSlotFragments)
            {
                package.fragments.Add(new GearUpgradePackage.UpgradeComponent(upgradeRequirements.m_RequiredSlotFragments, upgradeRequirements.m_SlotFragmentItemID));
            }
            else
            {
                package.fragments.Add(new GearUpgradePackage.UpgradeComponent(fragmentAmount, upgradeRequirements.m_SlotFragmentItemID));

                // The held fragments are listed in full first, and only the remainder is sought by
                // crafting.
                if (!GetDeepCraftingComponents(fragmentItem.name_id, upgradeRequirements.m_RequiredSlotFragments - fragmentAmount, ref package, true))
                {
                    package.fragments = null;
                    package.canCraft = false;
                    return package;
                }
            }
        }
        else
        {
            package.canCraft = false;
        }

        //check property essences
        int essenceAmount = 0;
        string essenceID = upgradeRequirements.GetEssenceIdForAffinity(character.affinity);
        GSItem essenceItem = GSStaticData<GSItem>.ByID(essenceID);
        if (essenceItem != null)
        {
            BlitzHelper.currentUser.items.TryGetValue(essenceItem.ID, out essenceAmount);
            if (essenceAmount >= upgradeRequirements.m_RequiredPropertyEssences)
            {
                package.essences.Add(new GearUpgradePackage.UpgradeComponent(upgradeRequirements.m_RequiredPropertyEssences, essenceID));
            }
            else
            {
                package.essences.Add(new GearUpgradePackage.UpgradeComponent(essenceAmount, essenceID));

                // Passing false for isFragment sends this chain's entries to the essences list.
                if (!GetDeepCraftingComponents(essenceItem.name_id, upgradeRequirements.m_RequiredPropertyEssences - essenceAmount, ref package, false))
                {
                    package.essences = null;
                    package.canCraft = false;
                    return package;
                }
            }
        }
        else
        {
            package.canCraft = false;
        }

        return package;
    }

    /// <summary>
    /// Same walk as CanDeepCraftComponents, but each tier adds an entry for the ingredient amount
    /// it uses and adds m_CurrencyCost times count to coinCost. For 2 missing essences at 3
    /// ingredients and 10 coins each, holding 4 ingredients adds an entry of 4 and 20 coins, then
    /// recurses for the 2 still missing. Passing package by ref keeps every tier's additions on the
    /// caller's package.
    /// </summary>
    private static bool GetDeepCraftingComponents(string componentID, int count, ref GearUpgradePackage package, bool isFragment)
    {
        GSGearComponentUpgrade upgrade = GSGearComponentUpgrade.GetUpgradeForComponent(componentID);

        if (upgrade != null)
        {
            GSItem craftItem = GSItem.ByNameId(upgrade.m_RequireItemToCraft);
            if (craftItem != null)
            {
                int totalItems = 0;
                BlitzHelper.currentUser.items.TryGetValue(craftItem.ID, out totalItems);

                int itemsNeeded = upgrade.m_RequireItemQuantity * count;

                if (totalItems >= itemsNeeded)
                {
                    if (isFragment)
                    {
                        package.fragments.Add(new GearUpgradePackage.UpgradeComponent(itemsNeeded, upgrade.m_RequireItemToCraft));
                    }
                    else
                    {
                        package.essences.Add(new GearUpgradePackage.UpgradeComponent(itemsNeeded, upgrade.m_RequireItemToCraft));
                    }
                    package.coinCost += upgrade.m_CurrencyCost * count;
                    return true;
                }
                else
                {
                    if (isFragment)
                    {
                        package.fragments.Add(new GearUpgradePackage.UpgradeComponent(totalItems, upgrade.m_RequireItemToCraft));
                    }
                    else
                    {
                        package.essences.Add(new GearUpgradePackage.UpgradeComponent(totalItems, upgrade.m_RequireItemToCraft));
                    }
                    package.coinCost += upgrade.m_CurrencyCost * count;
                    return GetDeepCraftingComponents(upgrade.m_RequireItemToCraft, itemsNeeded - totalItems, ref package, isFragment);
                }
            }
        }

        return false;
    }

	/// <summary>
	/// Attempts to upgrade a gear item for a character in a specified slot.
	/// </summary>
	/// <returns><c>true</c>, if upgrade was successful, <c>false</c> otherwise.</returns>
	/// <param name="character">Character.</param>
	/// <param name="slot">Slot.</param>
	public static bool UpgradeGearItem( Character character, GearSlot slot, out GSGearUpgrade nextUpgrade )
	{
        return UpgradeGearItem(character, slot, false, out nextUpgrade);
    }

	/// <summary>
	/// Attempts to upgrade a gear item for a character in a specified slot.
	/// </summary>
	/// <returns><c>true</c>, if upgrade was successful, <c>false</c> otherwise.</returns>
	/// <param name="character">Character.</param>
	/// <param name="slot">Slot.</param>
	public static bool CraftGearItem(Character character, GearSlot slot, out GSGearUpgrade nextUpgrade)
	{
        return UpgradeGearItem(character, slot, true, out nextUpgrade);
    }

    private static bool UpgradeGearItem( Character character, GearSlot slot, bool deepCheck, out GSGearUpgrade nextUpgrade )
    {
        // Goes ahead only if the check passes and no earlier request is still awaiting its reply.
        if ( IsUpgradePossible( character, slot, deepCheck ) && !s_UpgradePending )
		{
			var upgrade = GSGearUpgrade.GetNextGearUpgrade( character, slot );

			if ( upgrade != null )
			{
				BlitzHelper.currentUser.GetUnitByClassID( character.classID );

				// Set before sending, so a second call made before the callback runs returns
				// false.
				s_UpgradePending = true;

				// The callback runs later, after this method has returned true. So true means the
				// request was sent, not that the server accepted it. Analytics are recorded only
				// for a successful reply.
				ServerManager.Instance.SendMSG_upgradeGearItem( character.unitID, upgrade.id, resp => {
					s_UpgradePending = false;

					if ( resp != null && resp.success )
					{
                        Singleton<AnalyticsManager>.Instance.OnGearUpgraded( character, upgrade );
					}
				} );

				// Hands back the target upgrade entry. Every path that returns false sets the out
				// value to null.
				nextUpgrade = upgrade;

				return true;
			}
		}

		nextUpgrade = null;

		return false;
	}

    /// <summary>
    /// Gets the max upgrade level for a specific gear slot. Used for displaying UI on gear upgrade screen
    /// </summary>
    /// <returns>The max upgrade level.</returns>
    /// <param name="character">Character.</param>
    /// <param name="slot">Slot.</param>
    public static int GetMaxUpgradeLevel(Character character, GearSlot slot)
    {
        return GSGearUpgrade.GetMaxGearUpgradeLevel(character, slot);
    }

    /// <summary>
    /// Builds a package shaped like GetGearUpgradePackage's, but each tier gets a fixed entry of 2
    /// and a crafting count of 3 whatever is held. Only forge dust is checked against the real
    /// count, and canCraft is never set, so it stays false.
    /// </summary>
    public static GearUpgradePackage GetTestPackage(Character character, GearSlot slot)
    {
        GearUpgradePackage package = new GearUpgradePackage();
        package.essences = new List<GearUpgradePackage.UpgradeComponent>();
        package.fragments = new List<GearUpgradePackage.UpgradeComponent>();

        package.character = character;
        package.gearSlot = slot;

        //Get the upgrade information
        GSGearUpgrade nextUpgrade = GSGearUpgrade.GetNextGearUpgrade(character, slot);
        GSGearUpgradeRequirement upgradeRequirements = GSGearUpgradeRequirement.GetRequirements(nextUpgrade.m_GearLevel, slot, character.rarity);

        //check forge dust
        int dustAmount = 0;
        GSItem dustItem = GSStaticData<GSItem>.ByID(GSProperties.ByIdAsString("forge dust itemID"));
        if (dustItem != null)
        {
            BlitzHelper.currentUser.items.TryGetValue(dustItem.ID, out dustAmount);
            if (dustAmount >= upgradeRequirements.m_RequiredForgeDust)
            {
                package.forgeDustQuantity = upgradeRequirements.m_RequiredForgeDust;
            }
            else
            {
                package.forgeDustQuantity = 0;
                return package;
            }
        }
    
        //check slot fragments
        int fragmentAmount = 0;
        GSItem fragmentItem = GSStaticData<GSItem>.ByID(upgradeRequirements.m_SlotFragmentItemID);
        if (fragmentItem != null)
        {
            BlitzHelper.currentUser.items.TryGetValue(fragmentItem.ID, out fragmentAmount);
            package.fragments.Add(new GearUpgradePackage.UpgradeComponent(2, upgradeRequirements.m_SlotFragmentItemID));
            // Chain entries are appended to the same list objects this package holds.
            GetTestCraftingComponents(fragmentItem.name_id, 3, package, true);
        }
    
        //check property essences
        int essenceAmount = 0;
        string essenceID = upgradeRequirements.GetEssenceIdForAffinity(character.affinity);
        GSItem essenceItem = GSStaticData<GSItem>.ByID(essenceID);
        if (essenceItem != null)
        {
            BlitzHelper.currentUser.items.TryGetValue(essenceItem.ID, out essenceAmount);
            package.essences.Add(new GearUpgradePackage.UpgradeComponent(2, essenceID));
            GetTestCraftingComponents(essenceItem.name_id, 3, package, false);
        } 
        
        return package;
    }

    /// <summary>
    /// Adds an entry of 2 for each tier's ingredient and recurses with 3. It stops at a component
    /// with no recipe or an unknown ingredient and then returns true.
    /// </summary>
    public static bool GetTestCraftingComponents(string componentID, int count, GearUpgradePackage package, bool isFragment)
    {
        GSGearComponentUpgrade upgrade = GSGearComponentUpgrade.GetUpgradeForComponent(componentID);
    
        if (upgrade != null)
        {
            GSItem craftItem = GSItem.ByNameId(upgrade.m_RequireItemToCraft);
            if (craftItem != null)
            {
                int totalItems = 0;
                BlitzHelper.currentUser.items.TryGetValue(craftItem.ID, out totalItems);

                if (isFragment)
                {
                    package.fragments.Add(new GearUpgradePackage.UpgradeComponent(2, upgrade.m_RequireItemToCraft));
                }
                else
                {
                    package.essences.Add(new GearUpgradePackage.UpgradeComponent(2, upgrade.m_RequireItemToCraft));
                }
                package.coinCost += upgrade.m_CurrencyCost;
                return GetTestCraftingComponents(upgrade.m_RequireItemToCraft, 3, package, isFragment);
            }
        }
    
        return true;
    }

    /// <summary>
    /// Returns the localized name for each of the four listed slots, and an empty string for any
    /// other value.
    /// </summary>
    public static string GetLocalizedFallBackGearName(GearSlot slot)
    {
        switch (slot)
        {
            case GearSlot.Armour:
                {
                    return LocUtil.Localize("Data_GSTooltip_headerText_Gear_Slot_Armour");
                }
            case GearSlot.Hands:
                {
                    return LocUtil.Localize("Data_GSTooltip_headerText_Gear_Slot_Hands");
                }
            case GearSlot.Relic:
                {
                    return LocUtil.Localize("Data_GSTooltip_headerText_Gear_Slot_Relic");
                }
            case GearSlot.Weapon:
                {
                    return LocUtil.Localize("Data_GSTooltip_headerText_Gear_Slot_Weapon");
                }
        }

        return string.Empty;
    }
}
