using System.Collections.Generic;
using UnityEngine;

// A stretch of rail: its waypoints (set on the map) and the spline sampled through them.
public partial class Segment
{
	// The longest chord allowed between two samples of the spline; the shortest accepted is 0.0375,
	// so this is twice that.
	private static readonly float MAX_INTERVAL_LENGTH = 0.075f;

	public Waypoint[] mWaypoints = new Waypoint[0];

	private float mDistance;
	private Vector3[] mSplinePoints = new Vector3[0];
	private Dictionary<int, int> mSplineMap = new Dictionary<int, int>();
}
