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

	public int Index { get; private set; }
	public Character Character { get; private set; }
	public Action<Character, int> UnitSelectedAction { get; private set; }
	public Action<Character, int> UnitDragAction { get; private set; }
	public Action<Character, int> UnitHoldAction { get; private set; }
	public SetupFunction SetupType { get; set; }
	public bool Selected { get; set; }
	public UserSideQuest SideQuest { get; private set; }

	public bool OverridePowerLevels { get; private set; }
	public int OverriddenRarity { get; private set; }
	public int OverriddenLevel { get; private set; }
	public bool OverriddenMaxLevel { get; private set; }

	public int GetUnitID()
	{
		return Character.unitID;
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
