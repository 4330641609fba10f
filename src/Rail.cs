/*
 * Holds an ordered array of segments plus an optional boss segment, and maps (segment index,
 * position index) pairs to points on them. GetActiveSegment is the lookup used throughout: on a
 * boss rail it returns the boss segment in place of the last regular slot. ValidateIndices clamps
 * indices, or carries them across a segment boundary, before points are read. CalculatePosition
 * walks those points forward or backward to use up a movement distance, updating the caller's
 * indices and transform by ref. CalculateRotation turns nearby points into a facing, and Organize
 * renames and reparents segments and waypoints under this object.
 */
using System;
using UnityEngine;

// A Rail stores a series of Segments.
[Serializable]
public class Rail : MonoBehaviour
{
    public bool mBossRail;
    public int mDefaultFormation;

    [SerializeField]
    private Segment mBossSegment;
    [SerializeField]
    private Segment[] mSegments = new Segment[0];

    public Segment[] GetSegments() { return mSegments; }
    public void SetSegments(Segment[] segments) { mSegments = segments; }

    public Segment GetBossSegment() { return mBossSegment; }
    public void SetBossSegment(Segment bossSegment) { mBossSegment = bossSegment; }

    // Number of segments specified in this rail.
    public int GetSegmentCount()
    {
        // A boss rail with an empty segment array but a boss segment still reports one segment.
        if (mBossRail && mSegments.Length < 1 && mBossSegment != null)
        {
            return 1;
        }

        return mSegments.Length;
    }

    public Segment GetActiveSegment(int segmentIndex)
    {
        // The boss segment replaces the last regular slot rather than being appended; with three
        // segments, index 2 returns mBossSegment and mSegments[2] is not returned.
        if (mBossRail && mBossSegment != null && segmentIndex == mSegments.Length - 1)
        {
            return mBossSegment;
        }

        if (0 <= segmentIndex && segmentIndex < mSegments.Length)
        {
            return mSegments[segmentIndex];
        }

        // An out-of-range index logs an error with this rail as context and returns null.
        Debug.LogError(
            Core.Str.Build(name, ".Rail.GetSegment: Segment index ",
                segmentIndex.ToString(), " is out of range."), this);
        return null;
    }

    // Build the segment at the specified index.
    public void BuildSegment(int segmentIndex)
    {
        GetActiveSegment(segmentIndex).Build();
    }

    public void BuildBossSegment()
    {
        if (mBossSegment != null)
        {
            mBossSegment.Build();
        }
    }
    
    public void BuildRail()
    {
        for (int i = 0; i < mSegments.Length; i++)
        {
            BuildSegment(i);
        }
    }

    // Get the point at the given segment and position indices.
    public Vector3 GetPoint(int segmentIndex, int positionIndex)
    {
        // An empty rail yields the zero vector before any index correction.
        if (GetSegmentCount() <= 0)
        {
            return Vector3.zero;
        }

        // The indices are by-value parameters, so the correction affects only this lookup, not the
        // caller's variables.
        ValidateIndices(ref segmentIndex, ref positionIndex);

        if (GetActiveSegment(segmentIndex).points.Length <= 0)
        {
            return Vector3.zero;
        }

        return GetActiveSegment(segmentIndex).points[positionIndex];
    }

    public void CalculatePosition(ref LocalTransform targetTransform, ref int segmentIndex, ref int positionIndex, float movement)
    {
        Vector3 position = targetTransform.mPosition;
        // Forward movement works only while the segment index is below the segment count; it never
        // leaves the current segment, and positionIndex ends at the point count when the segment
        // runs out.
        if (movement > Core.Util.EPSILON && segmentIndex < GetSegmentCount())
        {
            while (positionIndex < GetActiveSegment(segmentIndex).points.Length)
            {
                Vector3 pointPos = GetPoint(segmentIndex, positionIndex);
                Vector3 positionDelta = pointPos - position;

                position = pointPos;
                // Each step moves to the next point and subtracts the distance covered, so a
                // negative remainder means that point lies beyond the reach of the movement.
                movement -= positionDelta.magnitude;
                if (movement < -Core.Util.EPSILON)
                {
                    // This backs off along the last step by the overshoot; starting at 0 with the
                    // next point 5 ahead and movement 3, movement becomes -2 and the position
                    // becomes 5 - 2 = 3, after which movement drops to 0.
                    position += positionDelta.normalized * movement;
                    movement -= positionDelta.normalized.magnitude * movement;
                    break;
                }
                // positionIndex is left pointing at the next point ahead, which the backward
                // branch relies on.
                positionIndex += 1;
            }
        }
        else if (movement < -Core.Util.EPSILON)
        {
            // Stepping back one index makes the walk start from the point behind the current
            // position, not the one ahead.
            positionIndex -= 1;

            ValidateIndices(ref segmentIndex, ref positionIndex);

            while (positionIndex >= 0 || segmentIndex > 0)
            {
                Vector3 pointPos = GetPoint(segmentIndex, positionIndex);
                Vector3 positionDelta = position - pointPos;

                position = pointPos;
                // Subtracting a negative adds the distance covered; for example, movement -2
                // against a point 5 behind gives 3, so the position ends 2 units behind the start.
                movement -= -positionDelta.magnitude;
                if (movement > Core.Util.EPSILON)
                {
                    // positionDelta points from the reached point back toward where the walk came
                    // from, so adding the positive remainder lands inside that step.
                    position += positionDelta.normalized * movement;
                    movement -= positionDelta.normalized.magnitude * movement;
                    break;
                }
                positionIndex -= 1;

                // Crossing the start of a segment continues at the last point of the previous
                // segment.
                if (positionIndex < 0 && segmentIndex > 0)
                {
                    segmentIndex -= 1;
                    positionIndex = GetActiveSegment(segmentIndex).points.Length - 1;
                }
            }

            // Movement is still left after passing the first point of the rail, so the position is
            // extended beyond the start along the facing computed at position 0; the negative
            // movement moves it backward.
            if (positionIndex < 0 && movement < -Core.Util.EPSILON)
            {
                LocalTransform localPseudo = new LocalTransform(position, targetTransform.mRotation);
                CalculateRotation(ref localPseudo, segmentIndex, 0);

                position = position + localPseudo.mForward * movement;
                movement -= localPseudo.mForward.magnitude * movement;
            }
        }
        else
        {
            // With near-zero movement, or a segment index at or past the count, the position snaps
            // to the indexed point after GetPoint's correction.
            position = GetPoint(segmentIndex, positionIndex);
        }

        targetTransform.mPosition = position;
    }

    // Calculate the target transform's rotation along the rail.
    // The Y component of the direction is ignored.
    public void CalculateRotation(ref LocalTransform targetTransform, int segmentIndex, int positionIndex)
    {
        ValidateIndices(ref segmentIndex, ref positionIndex);

        // Either use the direction the target transform came from...
        Vector3 dirVect = Vector3.zero;
        // Scans backward for the nearest earlier point at least 0.01 from the target and stops at
        // the first one found.
        for (int i = positionIndex - 1; dirVect.magnitude < 0.01f && i >= 0; --i)
        {
            dirVect = targetTransform.mPosition - GetPoint(segmentIndex, i);
        }

        // ...or the direction it is heading towards, if that gives nothing.
        for (int i = positionIndex + 1; dirVect.magnitude < 0.01f && i < GetActiveSegment(segmentIndex).points.Length; ++i)
        {
            // Used only when no earlier point gives a direction, in which case the facing points
            // toward the next distinct point ahead.
            dirVect = GetPoint(segmentIndex, i) - targetTransform.mPosition;
        }

        if (dirVect.magnitude < 0.01f)
        {
            Segment segment = GetActiveSegment(segmentIndex);
            if (segment == null)
            {
                Debug.LogError(
                    Core.Str.Build(name, ".Rail.CalculateRotation: Null segment at index ",
                        segmentIndex.ToString(), "."), null);
                return;
            }

            // splineMap converts the position index into an index into the segment's waypoint
            // array.
            int waypointIndex = segment.splineMap[positionIndex];
            Waypoint waypoint = segment.mWaypoints[waypointIndex];
            if (waypoint == null)
            {
                Debug.LogError(
                    Core.Str.Build(name, ".Rail.CalculateRotation: Null waypoint on segment \"", segment.name, "\" at index ",
                        waypointIndex.ToString(), "."), null);
                return;
            }

            // Lastly, if still unable to find a direction to face towards, copy from the waypoint transform.
            targetTransform.mRotation = 
                Quaternion.LookRotation(waypoint.transform.forward, Vector3.up);
        }
        else
        {
            // Or directly calculate from the direction.
            dirVect.y = 0;
            // Zeroing Y beforehand keeps the rotation to a turn about the up axis.
            targetTransform.mRotation = 
                Quaternion.LookRotation(dirVect.normalized, Vector3.up);
        }
    }

    // Find the segment and waypoint indices of a waypoint.
    public bool FindWaypoint(Waypoint waypoint, out int segmentIndex, out int waypointIndex)
    {
        // Both outputs stay -1 when the method returns false.
        segmentIndex = -1;
        waypointIndex = -1;

        // Only indices below the regular array length are searched, so on a boss rail the last
        // index searches the boss segment's waypoints.
        for (int i = 0; i < mSegments.Length; i++)
        {
            for (int j = 0; j < GetActiveSegment(i).mWaypoints.Length; j++)
            {
                if (GetActiveSegment(i).mWaypoints[j] == null)
                {
                    continue;
                }

                // Matches are made by GameObject instance ID, and the first match in segment
                // order, then waypoint order, wins.
                if (GetActiveSegment(i).mWaypoints[j].gameObject.GetInstanceID() == waypoint.gameObject.GetInstanceID())
                {
                    segmentIndex = i;
                    waypointIndex = j;
                    return true;
                }
            }
        }

        return false;
    }

    public void Organize()
    {
        for (int i = 0; i < mSegments.Length; i++)
        {
            GetActiveSegment(i).name
                = gameObject.name + ".Sg" + i.ToString();
            // Only the slot that resolves to the boss segment gets the _Boss suffix.
            if (GetActiveSegment(i) == mBossSegment)
            {
                GetActiveSegment(i).name += "_Boss";
            }
            GetActiveSegment(i).transform.SetParent(transform);
            // Moving each segment to last place in slot order makes the child order match the
            // array order; waypoints are ordered the same way below.
            GetActiveSegment(i).transform.SetAsLastSibling();

            for (int j = 0; j < GetActiveSegment(i).mWaypoints.Length; j++)
            {
                if (GetActiveSegment(i).mWaypoints[j] == null)
                {
                    continue;
                }

                GetActiveSegment(i).mWaypoints[j].name
                    = GetActiveSegment(i).name + ".Wp" + j.ToString();
                GetActiveSegment(i).mWaypoints[j].transform.SetParent(GetActiveSegment(i).transform);
                GetActiveSegment(i).mWaypoints[j].transform.SetAsLastSibling();
            }
        }
    }

    // Validate and correct segment and position indices.
    private void ValidateIndices(ref int segmentIndex, ref int positionIndex)
    {
        // With no segments the indices are left untouched.
        if (GetSegmentCount() <= 0)
        {
            return;
        }

        // If indices are valid, continue as usual.
        if (0 <= segmentIndex && segmentIndex < GetSegmentCount() &&
            0 <= positionIndex && positionIndex < GetActiveSegment(segmentIndex).points.Length)
        {
            return;
        }

        // If segment index is wrong, reset to start of rail.
        if (segmentIndex < 0)
        {
            segmentIndex = 0;
            positionIndex = 0;
        }

        // If segment index is off rail, reset to end of rail.
        if (segmentIndex >= mSegments.Length)
        {
            segmentIndex = mSegments.Length - 1;
            positionIndex = GetActiveSegment(segmentIndex).points.Length - 1;
        }

        // If position index is before the segment, go to the previous segment.
        if (positionIndex < 0)
        {
            if (segmentIndex > 0)
            {
                --segmentIndex;
                // The negative offset is carried back; if segment 0 has 10 points, (1, -3) becomes
                // (0, 7).
                positionIndex += GetActiveSegment(segmentIndex).points.Length;
            }
            else
            {
                // If position index is off segment, but there is nowhere to go right now, just reset position.
                positionIndex = 0;
            }
        }

        // If position index is off segment, go to the next segment.
        if (positionIndex >= GetActiveSegment(segmentIndex).points.Length)
        {
            if (segmentIndex < GetSegmentCount() - 1)
            {
                // The excess is carried forward; if segment 0 has 10 points, (0, 12) becomes (1,
                // 2). At most one carry is applied in each direction.
                positionIndex -= GetActiveSegment(segmentIndex).points.Length;
                ++segmentIndex;
            }
            else
            {
                // If position index is off segment, but there is nowhere to go right now, just reset position.
                positionIndex = GetActiveSegment(segmentIndex).points.Length - 1;
            }
        }
    }
}
