using UnityEngine;

// The world rotation, in euler angles, that the object is held at.
public partial class FixedWorldRotation
{
	public Vector3 m_WorldRotation;
}
