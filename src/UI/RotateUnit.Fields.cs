using UnityEngine;

namespace UI
{
	// The hero model turned by dragging: its locator and the root that turns, where it started and
	// the last pointer position of the drag.
	public partial class RotateUnit
	{
		private Transform m_Locator;
		private Transform m_RotationRoot;
		private Quaternion m_InitialRotation;
		private bool m_Rotating;
		private Vector3 m_LastScreenPos;
	}
}
