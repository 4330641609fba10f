using UnityEngine;

// The rect this one follows and what it takes from it: position, size (each side, with a margin)
// and scale.
public partial class UIMatchRectTransform
{
	[SerializeField]
	private RectTransform m_Target;
	[SerializeField]
	private bool m_MatchPosition;
	[SerializeField]
	private bool m_MatchSize;
	[SerializeField]
	private bool m_MatchSizeWidth;
	[SerializeField]
	private bool m_MatchSizeHeight;
	[SerializeField]
	private Vector2 m_AddedSize;
	[SerializeField]
	private bool m_MatchScale;

	private RectTransform m_RectTransform;
}
