using UnityEngine;

// The world canvas scaled to fill the camera's view, and how.
public partial class UIScaleWorldCanvasToViewport
{
	[SerializeField]
	private Canvas m_Canvas;
	[SerializeField]
	private Camera m_Camera;
	[SerializeField]
	private bool m_ResizeToMatchAspect;
	[SerializeField]
	private bool m_ResizeHeight;
}
