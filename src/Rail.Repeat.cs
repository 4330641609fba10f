/*
 * Moves and orients objects along a path made of an array of Segment point lists, plus an optional
 * boss segment. Every lookup goes through GetActiveSegment, which on a boss rail substitutes the
 * boss segment at the last index. Positions are addressed by a (segment, point) index pair, which
 * ValidateIndices clamps or carries into a neighbouring segment before points are read.
 * CalculatePosition walks a LocalTransform a given distance along those points, and
 * CalculateRotation aims it along the path. Organize renames and reparents segments and waypoints
 * in the scene hierarchy.
 */
using UnityEngine;
using Core;

[System.Serializable]
public partial class Rail : MonoBehaviour
{
	//Get set methods.
	public Segment[] GetSegments()
	{
		return mSegments;
	}

	public void SetSegments(Segment[] segments)
	{
		mSegments = segments;
	}

	public Segment GetBossSegment()
	{
		return mBossSegment;
	}

	public void SetBossSegment(Segment bossSegment)
	{
		mBossSegment = bossSegment;
	}

	//Segment processing methods.
	public int GetSegmentCount()
	{
		// On a boss rail with no regular segments but a boss segment, the boss segment still
		// counts as one segment.
		if(mBossRail && mSegments.Length < 1 && mBossSegment != null)
			return 1;

		return mSegments.Length;
	}

	public Segment GetActiveSegment(int segmentIndex)
	{
		// When mSegments is non-empty, the boss segment replaces the last regular segment here
		// rather than being added after it.
		if(mBossRail && mBossSegment && segmentIndex == mSegments.Length - 1)
			return mBossSegment;

		if(0 <= segmentIndex && segmentIndex < mSegments.Length)
			return mSegments[segmentIndex];

		Debug.LogError(base.name + ".Rail.GetSegment: Segment index " + segmentIndex.ToString() + " is out of range.", this);
		return null;
	}

	public void BuildSegment(int segmentIndex)
	{
		GetActiveSegment(segmentIndex).Build();
	}

	public void BuildBossSegment()
	{
		if(mBossSegment != null)
			mBossSegment.Build();
	}

	public void BuildRail()
	{
		for(int i = 0; i < mSegments.Length; ++i)
			BuildSegment(i);
	}

	//Position processing methods.
	public Vector3 GetPoint(int segmentIndex, int positionIndex)
	{
		// Returns Vector3.zero when there are no segments or the chosen segment has no points.
		// Indices are validated on local copies, so the caller's values stay unchanged.
		if(GetSegmentCount() <= 0)
			return Vector3.zero;

		ValidateIndices(ref segmentIndex, ref positionIndex);

		if(GetActiveSegment(segmentIndex).points.Length <= 0)
			return Vector3.zero;
		
		return GetActiveSegment(segmentIndex).points[positionIndex];
	}

	//Given a transform, it alters its position the according to its "movement".
	//Processing is done on an index segment space.
	public void CalculatePosition(ref LocalTransform targetTransform, ref int segmentIndex, ref int positionIndex, float movement)
	{
		// The distance to each next point is subtracted from movement; once movement goes
		// negative, the point is pulled back by that overshoot. Example: from (0,0,0) toward
		// (0,0,3) with movement 2, movement becomes -1 and the position ends at (0,0,2).
		Vector3 position = targetTransform.mPosition;
		//Foward cases.
		if(movement > Util.EPSILON && segmentIndex < GetSegmentCount()) {
			// The forward walk stays inside the current segment. If the segment is used up,
			// positionIndex is left equal to its point count and the position rests on its last
			// point.
			while(positionIndex < GetActiveSegment(segmentIndex).points.Length) {
				Vector3 nextPosition = GetPoint(segmentIndex, positionIndex);
				Vector3 difference = nextPosition - position;
				position = nextPosition;
				movement -= difference.magnitude;
				//If we won't reach target position, must conclude here.
				if(movement < -Util.EPSILON) {
					position += difference.normalized * movement;
					movement -= difference.normalized.magnitude * movement;
					break;
				}
				++positionIndex;
			}
		}
		//Back cases.
		else if(movement < -Util.EPSILON) {
			// Steps to the previous point first, and ValidateIndices may carry this into the last
			// point of the previous segment.
			--positionIndex;
			ValidateIndices(ref segmentIndex, ref positionIndex);

			while(positionIndex >= 0 || segmentIndex > 0) {
				Vector3 stepPosition = GetPoint(segmentIndex, positionIndex);
				Vector3 difference = position - stepPosition;
				position = stepPosition;
				movement -= -difference.magnitude;
				//If we won't reach target position, must conclude here.
				if(movement > Util.EPSILON) {
					position += difference.normalized * movement;
					movement -= difference.normalized.magnitude * movement;
					break;
				}
				--positionIndex;
				// On passing the start of a segment other than the first, the walk continues from
				// the last point of the previous segment.
				if(positionIndex < 0 && segmentIndex > 0) {
					--segmentIndex;
					positionIndex = GetActiveSegment(segmentIndex).points.Length - 1;
				}
			}

			//Off rail case.
			//If position index hasn't reached -1, it's because movement reached its end, thus its safe to do the following calculations.
			if(positionIndex < 0 && movement < -Util.EPSILON) {
				LocalTransform localTRS = new LocalTransform(position, targetTransform.mRotation);
				CalculateRotation(ref localTRS, segmentIndex, 0);
				position += localTRS.mForward * movement;
				movement -= localTRS.mForward.magnitude * movement;
			}
		}
		//Stop case.
		else
			position = GetPoint(segmentIndex, positionIndex);

		targetTransform.mPosition = position;
	}

	public void CalculateRotation(ref LocalTransform targetTransform, int segmentIndex, int positionIndex)
	{
		ValidateIndices(ref segmentIndex, ref positionIndex);

		Vector3 forward = Vector3.zero; //Vector3.zero if invalid, change if valid.
		// Looks back first, then ahead, for a point at least 0.01 away to give a direction, so a
		// point on a segment end still gets a heading.
		for(int i = positionIndex - 1; forward.magnitude < 0.01f && i >= 0; --i)
			forward = targetTransform.mPosition - GetPoint(segmentIndex, i);

		for(int i = positionIndex + 1; forward.magnitude < 0.01f && i < GetActiveSegment(segmentIndex).points.Length; ++i)
			forward = GetPoint(segmentIndex, i) - targetTransform.mPosition;

		if(forward.magnitude < 0.01f) {
			//Uses waypoint rotation.			
			Segment segment = GetActiveSegment(segmentIndex);
			if(segment == null) {
				Debug.LogError(base.name + ".Rail.CalculateRotation: Null segment at index " + segmentIndex.ToString() + ".", null);
				return;
			}
			// splineMap maps a point index to the waypoint whose transform.forward gives the
			// rotation when no usable direction exists.
			int waypointIndex = segment.splineMap[positionIndex];
			Waypoint waypoint = segment.mWaypoints[waypointIndex];
			if(waypoint == null) {
				Debug.LogError(base.name + ".Rail.CalculateRotation: Null waypoint on segment \"" + segment.name + "\" at index " + waypointIndex.ToString() + ".", null);
				return;
			}

			targetTransform.mRotation = Quaternion.LookRotation(waypoint.transform.forward, Vector3.up);
		}
		//Else just calculate rotation to point forward disregarding other dimensions.
		else {
			// Flattening y keeps the rotation level, so only the heading in the horizontal plane
			// is used.
			forward.y = 0;
			targetTransform.mRotation = Quaternion.LookRotation(forward.normalized, Vector3.up);
		}
	}

	/// <summary>
	/// Matches by the GameObject instance ID and returns the first hit. Both outputs stay -1 when
	/// nothing matches.
	/// </summary>
	public bool FindWaypoint(Waypoint waypoint, out int segmentIndex, out int waypointIndex)
	{
		segmentIndex = -1;
		waypointIndex = -1;
		for(int i = 0; i < mSegments.Length; ++i) {
			for(int j = 0; j < GetActiveSegment(i).mWaypoints.Length; ++j) {
				if(GetActiveSegment(i).mWaypoints[j] == null)
					continue;
				if(GetActiveSegment(i).mWaypoints[j].gameObject.GetInstanceID() == waypoint.gameObject.GetInstanceID()) {
					segmentIndex = i;
					waypointIndex = j;
					return true;
				}
			}
		}
		return false;
	}

	//ASSIST METHODS.
	public void Organize()
	{		
		for(int i = 0; i < mSegments.Length; ++i) {
			//Organizes segment names and parenting.
			GetActiveSegment(i).gameObject.name = this.gameObject.name + ".Sg" + i;
			if(GetActiveSegment(i) == mBossSegment)
				GetActiveSegment(i).gameObject.name += "_Boss";
			GetActiveSegment(i).transform.SetParent(this.transform);
			// Moving each child to last sibling in loop order makes the hierarchy order match
			// array order.
			GetActiveSegment(i).transform.SetAsLastSibling();

			//Organizes waypoint names and parenting.
			for(int j = 0; j < GetActiveSegment(i).mWaypoints.Length; ++j) {
				if(GetActiveSegment(i).mWaypoints[j] == null)
					continue;

				GetActiveSegment(i).mWaypoints[j].gameObject.name = GetActiveSegment(i).gameObject.name + ".Wp" + j;
				GetActiveSegment(i).mWaypoints[j].transform.SetParent(GetActiveSegment(i).transform);
				GetActiveSegment(i).mWaypoints[j].transform.SetAsLastSibling();
			}
		}
	}

	private void ValidateIndices(ref int segmentIndex, ref int positionIndex)
	{
		//Forced maximum bounds.
		if(GetSegmentCount() <= 0)
			return;

		// Indices already in range are returned unchanged.
		if(segmentIndex >= 0 && segmentIndex < GetSegmentCount() && positionIndex >= 0 && positionIndex < GetActiveSegment(segmentIndex).points.Length)
			return;

		if(segmentIndex < 0) {
			segmentIndex = 0;
			positionIndex = 0;
		}

		if(segmentIndex >= mSegments.Length) {
			segmentIndex = mSegments.Length - 1;
			positionIndex = GetActiveSegment(segmentIndex).points.Length - 1;
		}

		// A negative point index is carried back by only one segment. Example: segment 1, point
		// -1, with segment 0 holding 5 points, becomes segment 0, point 4. On the first segment it
		// clamps to 0.
		if(positionIndex < 0) {
			if(segmentIndex > 0) {
				--segmentIndex;
				positionIndex += GetActiveSegment(segmentIndex).points.Length;
			}
			else
				positionIndex = 0;
		}

		// Overflow past the end moves into the next segment by subtracting this segment's length,
		// or clamps to the last point on the final segment.
		if(positionIndex >= GetActiveSegment(segmentIndex).points.Length) {
			if(segmentIndex < GetSegmentCount() - 1) {
				positionIndex -= GetActiveSegment(segmentIndex).points.Length;
				++segmentIndex;
			}
			else {
				positionIndex = GetActiveSegment(segmentIndex).points.Length - 1;
			}
		}
	}
}
