using UnityEngine;

public class CFX_Demo_RotateCamera : MonoBehaviour {
	public Transform rotationCenter;
	public float speed = 30;
	/// <summary>
	/// This flag is static, so it starts or stops every instance at once.
	/// </summary>
	public static bool rotating = true;

	void Update () {
		if(rotating)
			transform.RotateAround(rotationCenter.position, Vector3.up, speed * Time.deltaTime);
	}
}
