using System;
using UnityEngine;

// The XP potion lists, the potion list item prefab, the hero they are for and the action that uses one.
public partial class menu_ExpItems
{
	public ScrollBox m_ExpItemList;
	public ScrollBox m_ExpItemPropertyList;
	public GameObject m_ListItemPrefab;

	private Character m_selectedUnit;
	private Action<int, int> m_UsePotionAction;
}
