using UnityEngine;

// A wipe that slides an object along x to endPos over duration, again every loopTime.
public partial class WipeEffect
{
	public float endPos;
	public float duration;
	public float loopTime;

	private Vector3 origPos;
	private float timePassed;
}
