using UnityEngine;

// The local axis to spin about and the speed in degrees per second.
public partial class ContinuousSpin
{
	public Vector3 rotationAxis = Vector3.up;
	public float rotationSpeed;
}
