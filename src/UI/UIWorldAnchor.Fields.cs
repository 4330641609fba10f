using UnityEngine;

namespace UI
{
	// The world point the element follows (a parent with an offset, or a world position), the
	// screen offset added, and the canvas and rect it is placed with.
	public partial class UIWorldAnchor
	{
		public Vector2 m_ScreenOffset;

		private Transform m_Parent;
		private Vector3 m_LocalPosition;
		private Vector3 m_WorldOffset;
		private Canvas m_Canvas;
		private RectTransform m_RectTransform;
	}
}
