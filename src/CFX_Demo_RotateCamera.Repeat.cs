using UnityEngine;

public partial class CFX_Demo_RotateCamera : MonoBehaviour
{
    /// <summary>
    /// Static, so one flag pauses or resumes every instance at once.
    /// </summary>
    public static bool rotating = true;

	private void Update()
	{
		if (rotating)
		{
			transform.RotateAround(rotationCenter.position, Vector3.up, speed * Time.deltaTime);
		}
	}
}
