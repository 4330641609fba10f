using UnityEngine;

// A point on a rail segment and how far its curve handles reach forward and back along its facing.
public partial class Waypoint
{
	public float mForwardInfluence;
	public float mBackwardInfluence;

	private Vector3 _controlPoint;
	private bool _controlPointCached;
	private int mSplineIndex;
}
