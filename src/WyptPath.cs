using UnityEngine;

// Points along a waypoint path drawn as a Bezier curve through its control points: the first and
// last are the ends, the ones between pull the curve toward them.
public static class WyptPath
{
	public static Vector3 PointOnPath(Vector3[] controlPoints, float t)
	{
		if (controlPoints == null || controlPoints.Length == 0)
		{
			return Vector3.zero;
		}

		// Repeated linear interpolation between neighbours until one point is left.
		Vector3[] points = (Vector3[])controlPoints.Clone();
		for (int count = points.Length - 1; count > 0; count--)
		{
			for (int i = 0; i < count; i++)
			{
				points[i] = Vector3.Lerp(points[i], points[i + 1], t);
			}
		}
		return points[0];
	}
}
