/*
 * Builds a segment's polyline from its waypoints and measures its length. Build walks mWaypoints
 * in order and skips null slots. For each waypoint it clears the cached control point and records
 * the point's index on the waypoint and in the point-to-waypoint map. It then appends sampled
 * curve points toward the next waypoint, stepped so that neighbouring samples lie roughly 0.0375
 * to MAX_INTERVAL_LENGTH apart.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public partial class Segment : MonoBehaviour 
{
	// Public Properties
	public float distance { get { return mDistance; } }
	public Vector3[] points { get { return mSplinePoints; } }
	public Dictionary<int, int> splineMap { get { return mSplineMap; } }
	
	// Public Methods
	public void Build()
	{
		List<Vector3> points = new List<Vector3>();
		mSplineMap.Clear();
		
		// Determine the location of each point and the index of its corresponding waypoint
		// Add control points
		for (int i = 0; i < mWaypoints.Length; ++i)
		{
			if (mWaypoints[i] == null)
				continue;
			
			
			mWaypoints[i].ClearCachedValue();
			
			mWaypoints[i].splineIndex = points.Count;
			// Keys are the current point count, which only grows, so no key repeats.
			mSplineMap.Add(points.Count, i);
			
			points.Add(mWaypoints[i].controlPoint);
			
			// Add interpolated points between two waypoints
			if (i + 1 < mWaypoints.Length && mWaypoints[i + 1] != null)
			{
				points.AddRange(InterpolateControlPoints(mWaypoints[i], mWaypoints[i + 1]));
			}
		}

		// The last waypoint was already added at its backed-off control point. Its real position
		// is appended here, and its splineIndex and an extra map entry move to that final point.
		if (mWaypoints.Length > 1 && mWaypoints[mWaypoints.Length-1] != null)
		{
			mWaypoints[mWaypoints.Length-1].splineIndex = points.Count;
			mSplineMap.Add(points.Count, mWaypoints.Length-1);
			points.Add(mWaypoints[mWaypoints.Length-1].transform.position);
		}
		
		float distance = 0.0f;
		for (int i = 1; i < points.Count; ++i)
			distance += Vector3.Distance(points[i], points[i - 1]);
			
		mDistance = distance;
		mSplinePoints = points.ToArray();
	}
	
	// Private Methods
	private Vector3 SplinePoint(Waypoint wp0, Waypoint wp1, float alpha)
	{
		// The curve runs from wp0's control point through its forward handle and wp1's backward
		// handle to wp1's control point.
		return WyptPath.PointOnPath(new Vector3[]{wp0.controlPoint, wp0.nextControlPoint, 
			wp1.previousControlPoint, wp1.controlPoint}, Mathf.Clamp01(alpha));
	}

	private List<Vector3> InterpolateControlPoints(Waypoint wp0, Waypoint wp1)
	{
		List<Vector3> points = new List<Vector3>();
		
		float alpha = 0;
		
		points.Add(wp0.controlPoint);
		
		while (alpha < 1.0f)
		{
			float oldAlpha = alpha;
			
			// Determine the next alpha
			float amount = 0.01f;
			while (alpha < 1.0f)
			{
				alpha += amount;
				
				float distance = Vector3.Distance(SplinePoint(wp0, wp1, oldAlpha), SplinePoint(wp0, wp1, alpha));
				
				// A step that overshoots is undone and retried at half the size, so the sample
				// spacing never reaches MAX_INTERVAL_LENGTH.
				if (distance >= MAX_INTERVAL_LENGTH)
				{
					alpha -= amount;
					amount = amount / 2.0f;
				}
				else if (distance >= 0.0375f)
				{
					break;
				}
			}
			
			points.Add(SplinePoint(wp0, wp1, Mathf.Clamp01(alpha)));
		}
		
		return points;
	}
}
