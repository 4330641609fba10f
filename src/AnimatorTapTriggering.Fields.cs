using UnityEngine;

// The camera that taps are cast from (set by the menu that shows the model), the class of the hero
// whose model this is, and the tap in progress.
public partial class AnimatorTapTriggering
{
	public Camera m_Camera;
	public int m_ClassID;
	private bool m_InTap;
	private float m_TapTimer;
	private Vector3 m_InitialTouchPosition;
}
