using UnityEngine;
using UnityEngine.UI;

// The scroll view and the edge marks shown while there is more to scroll that way.
public partial class UIScrollRectEdges
{
	[SerializeField]
	private ScrollRect m_ScrollRect;
	[SerializeField]
	private bool m_IgnoreContentSize;
	[SerializeField]
	private GameObject m_LeftEdge;
	[SerializeField]
	private GameObject m_RightEdge;
	[SerializeField]
	private GameObject m_TopEdge;
	[SerializeField]
	private GameObject m_BottomEdge;
}
