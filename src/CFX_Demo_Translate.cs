using UnityEngine;

// Moves an effect's object along a direction at a speed while enabled; CFX_AutoStopLoopedEffect
// turns it off when the effect stops, so the stopped effect stays where it is.
public class CFX_Demo_Translate : MonoBehaviour
{
	public float speed;
	public Vector3 direction;

	private void Update()
	{
		transform.Translate(direction.normalized * speed * Time.deltaTime);
	}
}
