using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of listItem_EventRaidRagePotion that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class listItem_EventRaidRagePotion
{
	private int m_BoostAmount;

	private string m_EventID;

	[SerializeField]
	private SpriteSwapper m_Icon;

	private int m_ItemID;

	private int m_Quantity;

	[SerializeField]
	private Text m_TxtDesc;

	[SerializeField]
	private Text m_TxtName;

	[SerializeField]
	private Text m_TxtQuantity;

	private System.Action<int> m_UsePotionAction;
}
