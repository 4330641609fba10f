using System;
using System.Collections.Generic;
using UnityEngine.UI;

// A battle tester slot: its dropdown of heroes, the hero made from the pick, and what is kept of
// it between runs.
public partial class listItem_BattleTesterHeroSelect
{
	// A dropdown option and the hero it stands for (none for "None").
	public partial class Entry
	{
		public Dropdown.OptionData option;
		public GSCharacter c;
	}

	// The slot's hero as kept in PlayerPrefs.
	partial class SavedCharacter
	{
		public string id;
		public int exp;
		public int rank;
		public Dictionary<int, int> unitKeys;
		public float powerOverride;
	}

	public Dropdown dropdown;
	public Character character;

	private List<Entry> entries;
	private int slot;
	private Action<Character, listItem_BattleTesterHeroSelect> onSelected;
}
