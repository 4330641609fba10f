using UnityEngine;

// The fields of RotateCharacterCamera: the target it looks at, its orbit's speed and radius, and the
// orbit's centre, axes and aim point taken at Start.
public partial class RotateCharacterCamera
{
	[SerializeField]
	private Transform m_LookAt;

	[SerializeField]
	private float m_DegreesPerSecond;

	[SerializeField]
	private float m_Radius;

	private Vector3 m_CenterPoint;
	private Vector3 m_Up;
	private Vector3 m_Forward;
	private Vector3 m_LookAtPoint;
}
