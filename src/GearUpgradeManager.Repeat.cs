using ServerObjects;
using System.Collections.Generic;
using UnityEngine;

public class GearUpgradeManager : MonoBehaviour
{
    /// <summary>
    /// Shared by all callers. While a server request is in flight, further upgrades are refused.
    /// </summary>
    static bool s_UpgradePending = false;

    public static bool IsUpgradePending()
    {
        return s_UpgradePending;
    }

    /// <summary>
    /// Is there an upgrade for this gear slot and do we have enough components to complete the upgrade.
    /// </summary>
    public static bool IsUpgradePossible(Character character, GearSlot slot, bool deepCheck = false)
    {
        //Get our current level
        GSGearUpgrade currentUpgrade = GSGearUpgrade.GetCurrentGearUpgrade(character, slot, false);
        // Stays at a level-0 placeholder when the hero has no gear in this slot yet. The value is
        // not used in the rest of the checks.
        if (currentUpgrade == null)
        {
            currentUpgrade = new GSGearUpgrade();
            currentUpgrade.m_GearLevel = 0;
            currentUpgrade.m_GearSlot = slot;
            currentUpgrade.m_CharacterRarity = (int)character.rarity;
        }


        //Get the next upgrade
        GSGearUpgrade next = GSGearUpgrade.GetNextGearUpgrade(character, slot);
        // No next upgrade means the slot is already at its maximum.
        if (next == null)
        {
            return false;
        }

        //Get our requirements for the current level and see if we have enough
        GSGearUpgradeRequirement req = GSGearUpgradeRequirement.GetRequirements(next.m_GearLevel, slot, (int)character.rarity);
        if (req == null)
        {
            return false;
        }

        //Get our forge dust
        int dustCount = 0;
        string dustId = GSProperties.ByIdAsString("forge dust itemID");
        GSItem dustItem = GSStaticData<GSItem>.ByID(dustId);
        if (dustItem != null)
        {
            BlitzHelper.currentUser.items.TryGetValue(dustItem.ID, out dustCount);
            if (dustCount < req.m_RequiredForgeDust)
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        //Get our slot fragments
        int slotCount = 0;
        string slotId = req.m_SlotFragmentItemID;
        GSItem slotItem = GSStaticData<GSItem>.ByID(slotId);
        if(slotItem != null)
        {
            BlitzHelper.currentUser.items.TryGetValue(slotItem.ID, out slotCount);
            // A missing item entry counts as zero held. With deepCheck on, any shortfall must be
            // fully craftable from lower tiers.
            if (slotCount < req.m_RequiredSlotFragments)
            {
                //Only look deeper if allowed.
                if (!deepCheck)
                {
                    return false;
                }
                else
                {
                    //Do we have materials to deep craft all we need?
                    if (!CanDeepCraftComponents(slotItem.name_id, req.m_RequiredSlotFragments - slotCount))
                    {
                        return false;
                    }
                }
            }
                
        }
        else
        {
            return false;
        }

        //Get our essence count
        int essenceCount = 0;
        string essenceId = req.GetEssenceIdForAffinity(character.affinity);
        GSItem essenceItem = GSStaticData<GSItem>.ByID(essenceId);
        if (essenceItem != null)
        {
            BlitzHelper.currentUser.items.TryGetValue(essenceItem.ID, out essenceCount);
            if (essenceCount < req.m_RequiredPropertyEssences)
            {
                //Only look deeper if allowed.
                if (!deepCheck)
                {
                    return false;
                }
                else
                {
                    //Do we have materials to deep craft all we need?
                    if (!CanDeepCraftComponents(essenceItem.name_id, req.m_RequiredPropertyEssences - essenceCount))
                    {
                        return false;
                    }
                }
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Does this component have component upgrade path and do we have enough materials in total to fake our way past it.
    /// </summary>
    public static bool CanDeepCraftComponents(string componentID, int count)
    {
        GSGearComponentUpgrade upgrade = GSGearComponentUpgrade.GetUpgradeForComponent(componentID);
        if(upgrade != null)
        {
            GSItem childItem = GSItem.ByNameId(upgrade.m_RequireItemToCraft);
            if(childItem != null)
            {
                int totalItems = 0;
                BlitzHelper.currentUser.items.TryGetValue(childItem.ID, out totalItems);

                int required = (upgrade.m_RequireItemQuantity * count);

                if (totalItems >= required)
                {
                    return true;
                }
                else
                {
                    return CanDeepCraftComponents(upgrade.m_RequireItemToCraft, required - totalItems);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Builds the cost breakdown shown for crafting. Assumes a next upgrade exists, because next is
    /// dereferenced without a check. canCraft is false when something is lacking. A list is set to
    /// null when its chain cannot cover the shortfall.
    /// </summary>
    public static GearUpgradePackage GetGearUpgradePackage(Character character, GearSlot slot)
    {
        GearUpgradePackage package = new GearUpgradePackage();
        package.essences = new List<GearUpgradePackage.UpgradeComponent>();
        package.fragments = new List<GearUpgradePackage.UpgradeComponent>();
        package.character = character;
        package.gearSlot = slot;
        package.canCraft = true;

        //Get the next upgrade
        GSGearUpgrade next = GSGearUpgrade.GetNextGearUpgrade(character, slot);

        //Get our requirements for the current level and see if we have enough
        GSGearUpgradeRequirement req = GSGearUpgradeRequirement.GetRequirements(next.m_GearLevel, slot, (int)character.rarity);

        //Get our forge dust
        int dustCount = 0;
        string dustId = GSProperties.ByIdAsString("forge dust itemID");
        GSItem dustItem = GSStaticData<GSItem>.ByID(dustId);
        if (dustItem != null)
        {
            BlitzHelper.currentUser.items.TryGetValue(dustItem.ID, out dustCount);
            if (dustCount >= req.m_RequiredForgeDust)
            {
                package.forgeDustQuantity = req.m_RequiredForgeDust;
            }
            else
            {
                package.forgeDustQuantity = 0;
                package.canCraft = false;
                return package; //Return because if we don't have any then this can't be done, and jumping into the deep check is not going to make this 0 cost
            }
        }
        else
        {
            package.canCraft = false;
        }

        //Get our slot fragments and queue them up if we have enough in bank
        int slotCount = 0;
        string slotId = req.m_SlotFragmentItemID;
        GSItem slotItem = GSStaticData<GSItem>.ByID(slotId);
        if (slotItem != null)
        {
            BlitzHelper.currentUser.items.TryGetValue(slotItem.ID, out slotCount);
            if (slotCount >= req.m_RequiredSlotFragments)
            {
                //bank has enough
                package.fragments.Add(new GearUpgradePackage.UpgradeComponent(req.m_RequiredSlotFragments, slotId));
            }
            else
            {
                //is there a way to fake our way into getting these
                package.fragments.Add(new GearUpgradePackage.UpgradeComponent(slotCount, slotId));
                // Whatever is already held is listed first, and the deep-crafted inputs are
                // appended after it.
                if (!GetDeepCraftingComponents(slotItem.name_id, req.m_RequiredSlotFragments - slotCount, ref package, true))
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

        //Get our essence count
        int essenceCount = 0;
        string essenceId = req.GetEssenceIdForAffinity(character.affinity);
        GSItem essenceItem = GSStaticData<GSItem>.ByID(essenceId);
        if (essenceItem != null)
        {
            BlitzHelper.currentUser.items.TryGetValue(essenceItem.ID, out essenceCount);
            if (essenceCount >= req.m_RequiredPropertyEssences)
            {
                //bank has enough
                package.essences.Add(new GearUpgradePackage.UpgradeComponent(req.m_RequiredPropertyEssences, essenceId));
            }
            else
            {
                //is there a way to fake our way into getting these
                package.essences.Add(new GearUpgradePackage.UpgradeComponent(essenceCount, essenceId));
                if (!GetDeepCraftingComponents(essenceItem.name_id, req.m_RequiredPropertyEssences - essenceCount, ref package, false))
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
    /// Adds each tier's consumed inputs to the package. The coin cost is charged per item crafted
    /// at this tier, so 2 crafts at 50 coins each add 100. Coin and entries from tiers already
    /// added stay in the package even when this returns false.
    /// </summary>
    static bool GetDeepCraftingComponents(string componentID, int count, ref GearUpgradePackage package, bool isFragment)
    {
        GSGearComponentUpgrade upgrade = GSGearComponentUpgrade.GetUpgradeForComponent(componentID);
        if (upgrade != null)
        {
            GSItem childItem = GSItem.ByNameId(upgrade.m_RequireItemToCraft);
            if (childItem != null)
            {
                int totalItems = 0;
                BlitzHelper.currentUser.items.TryGetValue(childItem.ID, out totalItems);

                int required = (upgrade.m_RequireItemQuantity * count);

                if (totalItems >= required)
                {
                    if (isFragment)
                    {
                        package.fragments.Add(new GearUpgradePackage.UpgradeComponent(required, upgrade.m_RequireItemToCraft));
                    }
                    else
                    {
                        package.essences.Add(new GearUpgradePackage.UpgradeComponent(required, upgrade.m_RequireItemToCraft));
                    }
                    //Instead count of Items this is is number of the deep crafted item we need to create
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
                    //Instead count of Items this is is number of the deep crafted item we need to create
                    package.coinCost += upgrade.m_CurrencyCost * count;
                    return GetDeepCraftingComponents(upgrade.m_RequireItemToCraft, required - totalItems, ref package, isFragment);
                }
            }
        }

        return false;
    }

    public static bool UpgradeGearItem(Character character, GearSlot slot, out GSGearUpgrade nextUpgrade)
    {
        return UpgradeGearItem(character, slot, false, out nextUpgrade);
    }

    public static bool CraftGearItem(Character character, GearSlot slot, out GSGearUpgrade nextUpgrade)
    {
        return UpgradeGearItem(character, slot, true, out nextUpgrade);
    }

    static bool UpgradeGearItem(Character character, GearSlot slot, bool deepCheck, out GSGearUpgrade nextUpgrade)
    {
        //Check if upgrade is possible
        if(IsUpgradePossible(character, slot, deepCheck) && !s_UpgradePending)
        {
            //Get our upgrade level so we can tell the server when telling it what to upgrade next
            GSGearUpgrade upgrade = GSGearUpgrade.GetNextGearUpgrade(character, slot);
            if(upgrade != null)
            {
                BlitzHelper.currentUser.GetUnitByClassID(character.classID);
                // Set before sending and cleared in the callback, whatever the response. Success
                // is reported true as soon as the request goes out, not when the server confirms
                // it.
                s_UpgradePending = true;

                ServerManager.Instance.SendMSG_upgradeGearItem(character.unitID, upgrade.id, (ServerObj_Response resp) =>
                {
                    s_UpgradePending = false;
                    if (resp != null && resp.success)
                    {
                        AnalyticsManager.Instance.OnGearUpgraded(character, upgrade);
                    }
                });
                nextUpgrade = upgrade;
                return true;
            }
        }

        nextUpgrade = null;
        return false;
    }

    public static int GetMaxUpgradeLevel(Character character, GearSlot slot)
    {
        return GSGearUpgrade.GetMaxGearUpgradeLevel(character, slot);
    }

    /// <summary>
    /// Fills a package with fixed amounts of 2 per entry and a chain depth of 3, without checking
    /// what the player holds.
    /// </summary>
    public static GearUpgradePackage GetTestPackage(Character character, GearSlot slot)
    {
        GearUpgradePackage package = new GearUpgradePackage();
        package.essences = new List<GearUpgradePackage.UpgradeComponent>();
        package.fragments = new List<GearUpgradePackage.UpgradeComponent>();
        package.character = character;
        package.gearSlot = slot;

        //Get the next upgrade
        GSGearUpgrade next = GSGearUpgrade.GetNextGearUpgrade(character, slot);

        //Get our requirements for the current level and see if we have enough
        GSGearUpgradeRequirement req = GSGearUpgradeRequirement.GetRequirements(next.m_GearLevel, slot, (int)character.rarity);

        //Get our forge dust
        int dustCount = 0;
        string dustId = GSProperties.ByIdAsString("forge dust itemID");
        GSItem dustItem = GSStaticData<GSItem>.ByID(dustId);
        if (dustItem != null)
        {
            BlitzHelper.currentUser.items.TryGetValue(dustItem.ID, out dustCount);
            if (dustCount >= req.m_RequiredForgeDust)
            {
                package.forgeDustQuantity = req.m_RequiredForgeDust;
            }
            else
            {
                package.forgeDustQuantity = 0;
                return package; //Return because if we don't have any then this can't be done, and jumping into the deep check is not going to make this 0 cost
            }
        }

        int slotCount = 0;
        string slotId = req.m_SlotFragmentItemID;
        GSItem slotItem = GSStaticData<GSItem>.ByID(slotId);
        if (slotItem != null)
        {
            //Add two slot fragment item we want
            BlitzHelper.currentUser.items.TryGetValue(slotItem.ID, out slotCount);
            package.fragments.Add(new GearUpgradePackage.UpgradeComponent(2, slotId));
            GetTestCraftingComponents(slotItem.name_id, 3, package, true);
        }

        int essenceCount = 0;
        string essenceId = req.GetEssenceIdForAffinity(character.affinity);
        GSItem essenceItem = GSStaticData<GSItem>.ByID(essenceId);
        if (essenceItem != null)
        {
            //ADD TWO ESSENCES WE WANT
            BlitzHelper.currentUser.items.TryGetValue(essenceItem.ID, out essenceCount);
            package.essences.Add(new GearUpgradePackage.UpgradeComponent(2, essenceId));
            GetTestCraftingComponents(essenceItem.name_id, 3, package, false);
        }

        return package;
    }

    /// <summary>
    /// Follows the chain until it ends, adding a fixed 2 per tier and one currency cost per tier.
    /// Always returns true.
    /// </summary>
    public static bool GetTestCraftingComponents(string componentID, int count, GearUpgradePackage package, bool isFragment)
    {

        GSGearComponentUpgrade upgrade = GSGearComponentUpgrade.GetUpgradeForComponent(componentID);
        if (upgrade != null)
        {
            GSItem childItem = GSItem.ByNameId(upgrade.m_RequireItemToCraft);
            if (childItem != null)
            {
                int totalItems = 0;
                BlitzHelper.currentUser.items.TryGetValue(childItem.ID, out totalItems);

                if (isFragment)
                {
                    package.fragments.Add(new GearUpgradePackage.UpgradeComponent(2, upgrade.m_RequireItemToCraft));
                }
                else
                {
                    package.essences.Add(new GearUpgradePackage.UpgradeComponent(2, upgrade.m_RequireItemToCraft));
                }
                //Instead count of Items this is is number of the deep crafted item we need to create
                package.coinCost += upgrade.m_CurrencyCost;
                return GetTestCraftingComponents(upgrade.m_RequireItemToCraft, 3, package, isFragment);
            }
        }

        return true;
    }

    public static string GetLocalizedFallBackGearName(GearSlot slot)
    {
        switch (slot)
        {
            case GearSlot.Armour:
                return LocUtil.Localize("Data_GSTooltip_headerText_Gear_Slot_Armour");
            case GearSlot.Hands:
                return LocUtil.Localize("Data_GSTooltip_headerText_Gear_Slot_Hands");
            case GearSlot.Relic:
                return LocUtil.Localize("Data_GSTooltip_headerText_Gear_Slot_Relic");
            case GearSlot.Weapon:
                return LocUtil.Localize("Data_GSTooltip_headerText_Gear_Slot_Weapon");
        }

        // Slot values not listed in the switch fall back to an empty name.
        return string.Empty;
    }
}
