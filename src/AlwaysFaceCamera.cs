/*
 * Rotates the object to face the camera about the vertical axis only, once on enable and then
 * every frame, defaulting to the main camera.
 */
using UnityEngine;

public partial class AlwaysFaceCamera : MonoBehaviour 
{
	void OnEnable()
	{
		if(m_Camera == null)
		{
			m_Camera = Camera.main;
		}

		Update();
	}

	void Update()
	{
		if(m_Camera != null)
		{
			Vector3 lookTarget = m_Camera.transform.position - transform.position;
			// Zeroing the height difference keeps the object upright and turns it only around the
			// vertical axis.
			lookTarget.y = 0f;
			Quaternion targetRotation = Quaternion.LookRotation(lookTarget);
			transform.rotation = targetRotation;
		}
	}
}
