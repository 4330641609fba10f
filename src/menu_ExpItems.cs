/*
 * Lists the user's experience potions for one hero, splitting them into affinity-linked and
 * general lists, and passes each entry the callback that uses a potion. Setup rebuilds both lists
 * from the current item counts, and ItemsUpdated reruns it for the stored hero.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;
using System;

public partial class menu_ExpItems : SubMenu
{
	public override void CloseMenu()
	{
		// Closing is ignored during the intro tutorial.
		if (IntroTutorialManager.isTutorial)
		{
			return;
		}

		base.CloseMenu();
	}

	void OnEnable()
	{
	}

	void OnDisable()
	{
		m_ExpItemList.Clear();
		m_ExpItemPropertyList.Clear();
	}

	public void Setup(Character selectedUnit, Action<int, int> usePotionAction)
	{
		// Both lists are cleared first so that repeated calls don't duplicate entries.
		m_ExpItemList.Clear();
		m_ExpItemPropertyList.Clear();
		m_selectedUnit = selectedUnit;
		
		m_UsePotionAction = usePotionAction;
		
		foreach (int itemID in BlitzHelper.currentUser.items.Keys)
		{
			GSItem item = ItemDB.GetItem(itemID);
			if (item == null)
			{
				continue;
			}

			// Non-potion items are skipped. An item with an affinity is listed only when its enum
			// name equals the affinity string of the hero's class.
			if (item.category != (int)ItemCategory.EXP_POTION)
				continue;	// Only list experience crystals.
			
			//Check if we need only show the EXP items for the selected unit (for hero experience).
			else if (item.property != (int)ClassDB.Affinity.None 
				&& GSCharacter.ByClassID(selectedUnit.classID).affinity != ((ClassDB.Affinity)item.property).ToString())
			{
				continue;
			}
			
			GameObject newItem = GameObject.Instantiate(m_ListItemPrefab);
			newItem.GetComponent<listItem_ExpCrystal>().Setup(selectedUnit.unitID, itemID, BlitzHelper.currentUser.items[itemID], usePotionAction);
			Debug.LogWarning("[xp menu] adding xp item: " + item.ID + " of property"+ item.property);
			// A positive property sends the entry to the affinity list; anything else goes to the
			// general list.
			if (item.property > 0)	// Item linked to property.
			{
				m_ExpItemPropertyList.AddItem(newItem.GetComponent<RectTransform>());
			}
			else 					// Unaffiliated item.
			{
				m_ExpItemList.AddItem(newItem.GetComponent<RectTransform>());
			}
		}
	}

	public override void OnMenuClose()
	{
		VillageManager.TryGetMenu<menu_HeroCollections>().SubmenuClosed();
	}

	private void ItemsUpdated(Dictionary<int, int> newItems, string source)
	{
		if (m_selectedUnit != null)
		{
			Setup(m_selectedUnit, m_UsePotionAction);
		}
	}
}
