using UnityEngine;

// ExpandableListItem's fields (the methods are in ExpandableListItem.cs).
public partial class ExpandableListItem
{
	// The item's rect tweens between its closed and open sizes; the base rect (the list's slot)
	// takes the final size at once.
	[SerializeField]
	private RectTransform m_RectTrans;
	[SerializeField]
	private RectTransform m_RectBase;
	[SerializeField]
	private Vector2 m_ClosedPos;
	[SerializeField]
	private Vector2 m_OpenPos;
	// Shown only while the item is open.
	[SerializeField]
	private GameObject m_HiddenExpandContent;

	private MenuState m_CurrentState = MenuState.closed;
	private MenuState m_CurrentTargetState = MenuState.closed;
}
