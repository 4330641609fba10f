using UnityEngine;

// The camera the object turns to face (the main camera unless one is given).
public partial class AlwaysFaceCamera
{
	public Camera m_Camera;
}
