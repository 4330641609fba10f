using System;

// The raid's boost item list, its list item prefab, the raid and the action that uses a boost.
public partial class submenu_BoostItems
{
	public ScrollBox m_BoostItemList;
	public listItem_EventRaidRagePotion m_ListItemPrefab;

	private RaidEvent m_Event;
	private Action<int> m_UseBoostAction;
}
