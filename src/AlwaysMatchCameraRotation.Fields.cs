using UnityEngine;

// The camera whose rotation the object copies (the main camera unless one is given).
public partial class AlwaysMatchCameraRotation
{
	public Camera m_Camera;
}
