using UnityEngine;

// The item's rects and the sizes it opens and closes to, the content shown when open, and its state.
public partial class ExpandableListItem
{
	public RectTransform m_RectTrans;
	public RectTransform m_RectBase;
	public Vector2 m_OpenPos;
	public Vector2 m_ClosedPos;
	public GameObject m_HiddenExpandContent;

	private MenuState m_CurrentState;
	private MenuState m_CurrentTargetState;
}
