using UnityEngine;

// The screen point, as fractions of the screen's width and height, that the object is held at.
public partial class AnchorToScreenPosition
{
	[SerializeField]
	private float m_HorizontalPosition;
	[SerializeField]
	private float m_VerticalPosition;

	private RectTransform m_RectTransform;
	private Canvas m_ParentCanvas;
}
