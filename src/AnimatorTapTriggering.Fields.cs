using UnityEngine;

// The camera that taps are cast from and the tap in progress.
public partial class AnimatorTapTriggering
{
	private Camera m_Camera;
	private bool m_InTap;
	private float m_TapTimer;
	private Vector3 m_InitialTouchPosition;
}
