/*
 * Orbits the object in a circle of m_Radius around its start position, about its own initial
 * forward axis. Each frame it turns to face the point on that axis nearest m_LookAt. Start must
 * record the axis and centre before Update moves the object.
 */
using UnityEngine;

public partial class RotateCharacterCamera : MonoBehaviour
{
	public Vector3 GetOrigin()
	{
		return m_CenterPoint;
	}

	public Vector3 GetForward()
	{
		return m_Forward;
	}

	void Start()
	{
		if(m_LookAt == null)
			return;

		m_CenterPoint = transform.position;

		m_Up = transform.up;
		m_Forward = transform.forward;

		Vector3 toTarget = m_LookAt.position - m_CenterPoint;
		// Projecting onto forward puts the aim point on the orbit's axis.
		float toTargetDistance = Vector3.Dot(toTarget, m_Forward);

		m_LookAtPoint = toTargetDistance * m_Forward + m_CenterPoint;
	}

	void Update()
	{
		if(m_LookAt == null)
			return;

		// The angle comes from Time.time, so the position depends on total elapsed time rather
		// than accumulating.
		Vector3 offset = Quaternion.AngleAxis(m_DegreesPerSecond * Time.time, m_Forward) * (m_Radius * m_Up);
		transform.position = offset + m_CenterPoint;	
		transform.rotation = Quaternion.LookRotation(m_LookAtPoint - transform.position, m_Up);
	}
}
