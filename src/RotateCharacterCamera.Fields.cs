using UnityEngine;

// The orbit: the target looked at, the turn speed and the radius; the centre, axes and look point
// are taken from where the camera stands at Start.
public partial class RotateCharacterCamera
{
	public Transform m_LookAt;
	public float m_DegreesPerSecond;
	public float m_Radius;

	private Vector3 m_CenterPoint;
	private Vector3 m_Up;
	private Vector3 m_Forward;
	private Vector3 m_LookAtPoint;
}
