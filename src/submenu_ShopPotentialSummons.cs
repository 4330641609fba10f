/*
 * Fills a scrollable list with the characters a summon can yield, from one of three entry points:
 * a store item, a multipurpose item ID, or an item plus its key tiers. The first two flatten the
 * reward into quantity-chance entries and gather characters from summon-key rewards. The third
 * merges characters across key tiers and stamps each with a VIP unlock tier. Every route ends in
 * FillScrollList, which sorts the characters and builds one row each with owning condition and VIP
 * state. Rows are appended as plain unlocked, then VIP unlocked, then locked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using DB;

public partial class submenu_ShopPotentialSummons : SubMenu, IGameMenu
{
	/// <summary>
	/// Initializes a new instance of the <see cref="submenu_ShopPotentialSummons"/> class.
	/// </summary>
	public submenu_ShopPotentialSummons()
	{ }

	public void Setup(GSStoreItems storeObj)
	{
		// The zoop starts before the null check, so a null store item still animates the menu but
		// leaves the header and list unchanged.
		ZoopAnimation.StartZoop(this.gameObject, true);

        if (storeObj == null)
        {
            return;
        }

        m_StoreObj = storeObj;
        txtHeader.text = storeObj.localizedDisplayName;
        Tooltip.Get().CloseTooltip();
        this.gameObject.SetActive(true);

		
        List<CraftingDB.QuantityChanceItem> possibleRewards = CraftingDB.FlattenStoreItemQC(m_StoreObj);
		SetupPossibleSummons(possibleRewards);
		
		// The VIP text is optional; when present it shows the sorted index of the next TimedKey
		// benefit's unlock tier for the player's current VIP points.
		if(m_VmText != null)
		{
			//Get next tier to unlock.
			GSVipBenefit nextTier = GSVipBenefit.GetNextBenefitOfType(GSVipBenefit.BenefitType.TimedKey, VipManager.Instance.VipPoints);
			m_VmText.text = LocUtil.Localize("TXT_UI_Summoner_VM_Header", nextTier.UnlockTier.GetSortedIndex());
		}

        //Setup tooltip
        TooltipButton tooltip = GetComponentInChildren<TooltipButton>();
        tooltip.SetCustomTooltip(LocUtil.Localize(storeObj.GetTooltipHeaderID()), LocUtil.Localize(storeObj.GetTooltipBodyID()));
    }
	
	/// <summary>
	/// An empty ID returns before anything changes; this overload neither stores a store object nor
	/// activates the object, and it starts the zoop only after filling.
	/// </summary>
	public void Setup(string itemMpNameID, string localizedHeaderText)
	{
		if(string.IsNullOrEmpty(itemMpNameID))
		{
			return;
		}
		txtHeader.text = localizedHeaderText;
		
		List<CraftingDB.QuantityChanceItem> possibleRewards = CraftingDB.FlattenMultipurposeQC(itemMpNameID);
		SetupPossibleSummons(possibleRewards);
		
		if(m_VmText != null)
		{
			//Get next tier to unlock.
			GSVipBenefit nextTier = GSVipBenefit.GetNextBenefitOfType(GSVipBenefit.BenefitType.TimedKey, VipManager.Instance.VipPoints);
			m_VmText.text = LocUtil.Localize("TXT_UI_Summoner_VM_Header", nextTier.UnlockTier.GetSortedIndex());
		}

		ZoopAnimation.StartZoop(this.gameObject, true);
	}
	
	/// <summary>
	/// Tiers are merged only when there are two or more; otherwise the item's own characters are
	/// used and no VIP keys are passed on.
	/// </summary>
	public void Setup(GSItem anItem, List<GSItem> keyTiers)
	{
		ZoopAnimation.StartZoop(this.gameObject, true);
		txtHeader.text = anItem.localizedDisplayName;
		this.gameObject.SetActive(true);

		List<GSCharacter> possibleSummons = new List<GSCharacter>();
        GSItem firstVipKey = null;
        GSItem lastVipKey = null;

        if( keyTiers != null && keyTiers.Count >1)
        {
            firstVipKey = keyTiers[0];
            lastVipKey = keyTiers[keyTiers.Count-1];
            for(int i = 0; i < keyTiers.Count; i++)
            {                
                if (keyTiers[i] != null)
                {
                    //Get the unlock tier to make character lock reflect it.
                    int unlockTier = 0;
                    foreach (GSVipBenefit benefit in GSVipBenefit.ByBenefitType(GSVipBenefit.BenefitType.TimedKey))
                    {
                        GSSummonKey key = GSSummonKey.ByItemID(keyTiers[i].ID);
                        if( benefit.StringVariable == key.id )
                        {
                            unlockTier = benefit.UnlockTier.GetSortedIndex() + 1;
                            break;
                        }
                    }
                    
                    //Setup Characters.
                    List<GSCharacter> characters = GSSummonGroup.CharactersForItemID(keyTiers[i].ID);
                    for (int j = 0; j < characters.Count; j++)
                    {
                        // A character in several tiers keeps its first entry, whose tier is
                        // replaced when the new value is lower or the stored one is below 1. Tiers
                        // 3 then 2 give 2; tiers 0 then 2 give 2.
                        if (!possibleSummons.Contains(characters[j]))
                        {
                            characters[j].vipUnlockTier = unlockTier;
                            possibleSummons.Add(characters[j]);
                        }
                        else
                        {
                            int index = possibleSummons.IndexOf(characters[j]);
                            if (possibleSummons[index].vipUnlockTier > unlockTier || possibleSummons[index].vipUnlockTier < 1)
                            {
                                possibleSummons[index].vipUnlockTier = unlockTier;
                            }
                        }
                    }
                }
            }
        }
        else
        {
             possibleSummons = GSSummonGroup.CharactersForItemID(anItem.ID);
        }

		FillScrollList(possibleSummons, anItem.ID, firstVipKey, lastVipKey);
		

		if(m_VmText != null)
		{
			// The VIP text is shown only when tiers were merged.
			m_VmText.gameObject.SetActive(keyTiers != null && keyTiers.Count > 1);
			m_VmText.text = LocUtil.Localize("TXT_UI_Summoner_VM_Header");
		}
	}

	private void SetupPossibleSummons(List<CraftingDB.QuantityChanceItem> possibleRewards)
	{
		List<GSCharacter> possibleSummons = new List<GSCharacter>();
		int itemID = -1;
		// Characters from every summon-key reward with positive chance are appended, so repeats
		// across keys are possible. itemID ends as the last such key, or -1 when none, which makes
		// FillScrollList skip its item lookup.
		if (possibleRewards != null && possibleRewards.Count > 0)
		{
			foreach (CraftingDB.QuantityChanceItem itemQC in possibleRewards)
			{
				if (ItemDB.GetItem(itemQC.item.ID).category == GSItemCategory.SummonKeys && itemQC.chance > 0)
				{
					possibleSummons.AddRange(GSSummonGroup.CharactersForItemID(itemQC.item.ID));
					itemID = itemQC.item.ID;
				}
			} 
		}
        FillScrollList(possibleSummons, itemID);
    }

    private void FillScrollList(List<GSCharacter> possibleSummons, int anItemID = -1, GSItem firstVipKey = null, GSItem lastVipKey = null)
	{
		// Passed by ref, so the sorted copy replaces the local list used below.
		SortHeroesByRarityAndState(ref possibleSummons);
		summonScrollList.Clear();

		List<RectTransform> lockedRects = new List<RectTransform>();
        List<RectTransform> vipRects = new List<RectTransform>();

        foreach (GSCharacter character in possibleSummons)
        {
            bool hasOwningCondition = false;
            bool isVip = false;
            bool hasVipOwningParams = false;

            GameObject obj = GameObject.Instantiate(listItemPrefab);
            RectTransform rect = obj.transform as RectTransform;

            listItem_PossibleSummon listItem = rect.GetComponent<listItem_PossibleSummon>();
            listItem.Setup(character.classID);

			// The first VIP key's owning condition is applied first, so the later checks can
			// compare against it.
			if(firstVipKey != null)
			{
				List<GSSummonGroup> summonGroups = GSSummonGroup.GetSummonGroupsForItemID(firstVipKey.ID);
				foreach(GSSummonGroup summonGroup in summonGroups)
				{
					if (character.id == summonGroup.characterID)
					{
						listItem.SetOwningCondition(summonGroup.owningCondition);
                        hasOwningCondition = true;
                        break;
					}
				}
			}
			
			if(anItemID > 0)
			{
				List<GSSummonGroup> summonGroups = GSSummonGroup.GetSummonGroupsForItemID(anItemID);
				foreach(GSSummonGroup summonGroup in summonGroups)
				{
					if (character.id == summonGroup.characterID)
					{
						// The row counts as VIP only when VIP keys exist and this item's condition
						// is new or lower. With a first-key condition of 5 and an item condition
						// of 3, isVip is true and the row takes 3.
						isVip = (firstVipKey != null) && (!hasOwningCondition || summonGroup.owningCondition < listItem.m_OwningCondition);
						listItem.SetOwningCondition(summonGroup.owningCondition);
                        hasOwningCondition = true;
                        break;
					}
				}
			}

            if (lastVipKey != null)
            {
                List<GSSummonGroup> summonGroups = GSSummonGroup.GetSummonGroupsForItemID(lastVipKey.ID);
                foreach(GSSummonGroup summonGroup in summonGroups)
                {
                    if (character.id == summonGroup.characterID)
                    {
                        // A lower or first condition from the last key marks the row VIP with VIP
                        // owning parameters. It overwrites the row's condition only when that
                        // condition is still negative.
                        if (!hasOwningCondition || summonGroup.owningCondition < listItem.m_OwningCondition)
                        {
							if(listItem.m_OwningCondition < 0)
							{
								listItem.SetOwningCondition(summonGroup.owningCondition);
							}
                            hasOwningCondition = true;
                            isVip = true;
                            hasVipOwningParams = true;
                            break;
                        }
                    }
                }
            }

			listItem.SetVip(isVip, hasVipOwningParams, character.vipUnlockTier);

			// Plain unlocked rows go straight in; VIP and locked rows are buffered so they follow
			// in that order.
			if (!listItem.Locked && !hasVipOwningParams)
            {
				summonScrollList.AddItem(rect);
            }
            else if(!listItem.Locked)
			{
				vipRects.Add(rect);
			}
			else
			{
				lockedRects.Add(rect);
			}
		}

		for (int i = 0; i < vipRects.Count(); i++)
		{
			summonScrollList.AddItem(vipRects[i]);
		}
		
		for (int i = 0; i < lockedRects.Count(); i++)
		{
			summonScrollList.AddItem(lockedRects[i]);
		}

		vipRects.Clear();
		lockedRects.Clear();
		// Resets the view to the top after rebuilding.
		summonScrollList.ScrollToIndex(0);
	}

	/// <summary>
	/// Takes a list of unsorted characters, orders it by descending rarity and then reorders it by HeroState.
	/// </summary>
	/// <param name="characters">A list of unsorted GSCharacters, replaced by the sorted list.</param>
	private void SortHeroesByRarityAndState(ref List<GSCharacter> characters)
	{
		// The second OrderBy re-sorts the whole sequence by heroState. Because LINQ ordering is
		// stable, rows end grouped by ascending heroState with descending rarity kept inside each
		// group.
		characters = 
			characters.OrderByDescending(x => x.rarity)
			.OrderBy(x => x.heroState)
			.ToList();
	}
}
