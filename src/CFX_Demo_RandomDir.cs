using UnityEngine;

public partial class CFX_Demo_RandomDir : MonoBehaviour
{
	/// <summary>
	/// Each Euler angle is picked independently within its own min–max range, once.
	/// </summary>
	private void Start()
	{
		transform.eulerAngles = new Vector3(Random.Range(min.x, max.x), Random.Range(min.y, max.y), Random.Range(min.z, max.z));
	}
}
