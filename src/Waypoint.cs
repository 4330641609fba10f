/*
 * Gives a rail waypoint its spline control point and tangent handles. controlPoint is computed
 * once and kept until ClearCachedValue is called. Code that moves a waypoint must clear the cache
 * before reading the point again. The handles add the forward and backward influences along the
 * transform's forward axis.
 */
using UnityEngine;
using System;
using Core;

[Serializable]
public partial class Waypoint : MonoBehaviour 
{
	// Public Properties
	public Vector3 controlPoint 
	{
		get 
		{
			if (!_controlPointCached)
			{
				_controlPointCached = true;
				Rail rail = null;
				int segmentIndex = -1; 
				int waypointIndex = -1;
				_controlPoint = transform.position;
				if (FindParentRail(out rail, out segmentIndex, out waypointIndex))
				{
					int totalWayPoints = rail.GetActiveSegment(segmentIndex).mWaypoints.Length;
					// Only the last waypoint of a segment with two or more waypoints is pulled
					// back 10 units against its flattened forward direction.
					if (waypointIndex == totalWayPoints - 1 && totalWayPoints > 1)
					{
						_controlPoint = transform.position + Util.Vector2To3(forward2D, 0.0f).normalized * -10f;
					}
				}
			}
			return _controlPoint;
		}
	}
	
	public Vector3 previousControlPoint {get { return controlPoint + -mBackwardInfluence * transform.forward; }}
	public Vector3 nextControlPoint {get { return controlPoint + mForwardInfluence * transform.forward; }}
	public Vector2 forward2D {get { return Util.Vector3To2(transform.forward).normalized; }}
	public Vector2 right2D {get { return Util.Vector3To2(transform.right).normalized; }}
	public Vector2 controlPoint2D {get { return Util.Vector3To2(controlPoint); }}
	public int splineIndex { get { return mSplineIndex; } set { mSplineIndex = value; } }
	
	public void ClearCachedValue()
	{
		_controlPointCached = false;
	}
	
	public bool FindParentRail(out Rail rail, out int segmentIndex, out int waypointIndex)
	{
		rail = GetComponentInParent<Rail>();
		segmentIndex = -1;
		waypointIndex = -1;	
					
		if (rail == null)
		{
			return false;
		}
		
		rail.FindWaypoint(this, out segmentIndex, out waypointIndex);
		
		// Finding a Rail on this object or a parent is not enough; the rail must also report both
		// indices.
		return (segmentIndex>=0 && waypointIndex>=0);
	}
}
