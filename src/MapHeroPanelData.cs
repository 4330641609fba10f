using System;
using ServerObjects;

/// <summary>
/// Row data for a MapHeroPanel in the hero pickers: the hero and its panel index, the tap, drag
/// and hold callbacks, whether it is selected, the side quest it is away on, and power values
/// that replace the hero's own on the panel.
/// </summary>
public class MapHeroPanelData : ScrollBox2DataSource
{
	public enum SetupFunction
	{
		Simple,
		Advanced,
		Item
	}

	public MapHeroPanelData(int index, Character character, Action<Character, int> unitSelectedAction, Action<Character, int> unitDragAction, Action<Character, int> unitHoldAction)
	{
		Index = index;
		Character = character;
		UnitSelectedAction = unitSelectedAction;
		UnitDragAction = unitDragAction;
		UnitHoldAction = unitHoldAction;
	}

	// An item (an event die) row: its item ID and string ID, how many the player holds, and the picker
	// whose valid heroes decide whether it can be used.
	public MapHeroPanelData(int index, int itemID, string itemStringID, int itemCount, subMenu_HeroPicker picker, Action<Character, int> unitSelectedAction, Action<Character, int> unitDragAction)
	{
		Index = index;
		ItemID = itemID;
		ItemStringID = itemStringID;
		ItemCount = itemCount;
		Picker = picker;
		UnitSelectedAction = unitSelectedAction;
		UnitDragAction = unitDragAction;
		// A stack with zero or fewer items starts locked.
		if (ItemCount <= 0)
			DisableItem();
	}

	public int Index { get; private set; }
	public Character Character { get; private set; }
	public Action<Character, int> UnitSelectedAction { get; private set; }
	public Action<Character, int> UnitDragAction { get; private set; }
	public Action<Character, int> UnitHoldAction { get; private set; }
	public SetupFunction SetupType { get; set; }
	public bool Selected { get; set; }
	public UserSideQuest SideQuest { get; private set; }

	public int ItemID { get; private set; }
	public string ItemStringID { get; private set; }
	public int ItemCount { get; private set; }
	public subMenu_HeroPicker Picker { get; private set; }
	public bool IsLocked { get; private set; }

	public bool OverridePowerLevels { get; private set; }
	public int OverriddenRarity { get; private set; }
	public int OverriddenLevel { get; private set; }
	public bool OverriddenMaxLevel { get; private set; }

	// An item row has no character: its unit ID is 0.
	public int GetUnitID()
	{
		return Character != null ? Character.unitID : 0;
	}

	public int GetItemID()
	{
		return ItemID;
	}

	public int GetItemCount()
	{
		return ItemCount;
	}

	public bool IsItem()
	{
		return Character == null || ItemID > 0;
	}

	// A hero that is not already picked and not at its max level can be the result of a die roll.
	public bool IsValidRandomSelection()
	{
		return !Selected && !IsItem() && Character.level < Character.maxLevel;
	}

	// One item is used; the row locks when none is left.
	public void ConsumeItem()
	{
		ItemCount--;
		if (ItemCount <= 0)
			DisableItem();
	}

	public void DisableItem()
	{
		if (!IsItem())
			return;
		IsLocked = true;
	}

	public void EnableItem()
	{
		if (!IsItem())
			return;
		IsLocked = false;
	}

	public void SetSelected(bool selected)
	{
		Selected = selected;
	}

	public void SetSideQuest(UserSideQuest sideQuest)
	{
		SideQuest = sideQuest;
	}

	public void SetPowerOverrides(int rarity, int level, bool maxLevel)
	{
		OverridePowerLevels = true;
		OverriddenRarity = rarity;
		OverriddenLevel = level;
		OverriddenMaxLevel = maxLevel;
	}

	public Type ListItemType()
	{
		return typeof(MapHeroPanel);
	}
}
