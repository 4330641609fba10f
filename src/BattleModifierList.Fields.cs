using System.Collections.Generic;
using UnityEngine;

// The list of a battle's modifiers: the item prefab, where items go and the items shown.
public partial class BattleModifierList
{
	public listItem_BattleModifier m_ListItemPrefab;
	public Transform m_Layout;

	private List<listItem_BattleModifier> m_ListItems = new List<listItem_BattleModifier>();
}
