/*
 * Copies the camera's full rotation onto this object once on enable and then every frame, using
 * the main camera when none is set.
 */
using UnityEngine;

public partial class AlwaysMatchCameraRotation : MonoBehaviour 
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
			transform.rotation = m_Camera.transform.rotation;
		}
	}
}
