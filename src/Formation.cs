/*
 * Maps each placement onto a spine of points supplied by the caller. The integer part of -z picks
 * the segment from spine point i to i+1, and the fractional part interpolates within that segment.
 * x offsets the placement along the interpolated left-to-right direction, and y lifts it.
 * SetPlacement clamps z to zero or below so that segment indices stay non-negative.
 * CalcualteSpineLength reports how many spine points the placements need.
 */
using System;
using UnityEngine;

/// <summary>
/// A set of placements along a spine; each placement's z is the (negated) position along the spine,
/// x the sideways offset and y the height
/// </summary>
[Serializable]
public class Formation
{
	public string mName = string.Empty;

	[SerializeField]
	private LocalTransform[] mPlacements = new LocalTransform[0];

	public int size
	{
		get
		{
			return mPlacements.Length;
		}
		set
		{
			LocalTransform[] oldPlacements = mPlacements;
			// Existing placements are kept up to the new length, added slots get fresh
			// LocalTransforms, and shrinking drops the tail.
			mPlacements = new LocalTransform[value];
			Array.Copy(oldPlacements, mPlacements, Mathf.Min(oldPlacements.Length, mPlacements.Length));
			for (int placementIndex = oldPlacements.Length; placementIndex < mPlacements.Length; placementIndex++)
			{
				mPlacements[placementIndex] = new LocalTransform();
			}
		}
	}

	public LocalTransform GetPlacement(int placementIndex)
	{
		return mPlacements[placementIndex];
	}

	public void SetPlacement(int placementIndex, LocalTransform newPlacement)
	{
		newPlacement.mPosition.z = Mathf.Min(newPlacement.mPosition.z, 0f);
		mPlacements[placementIndex] = newPlacement;
	}

	public int CalcualteSpineLength()
	{
		int spineLength = 0;
		for (int placementIndex = 0; placementIndex < mPlacements.Length; placementIndex++)
		{
			// Grows until it exceeds the deepest -z. For example, z values 0 and -2.5 leave 3
			// after the loop, and the extra increment gives 4, so segment 2 has its end point 3.
			while (-mPlacements[placementIndex].mPosition.z >= spineLength)
			{
				spineLength++;
			}
		}
		spineLength++;
		return spineLength;
	}

	public int GetSpineIndex(int placementIndex)
	{
		if (placementIndex >= mPlacements.Length)
		{
			return -1;
		}

		// The cast truncates, so a z of -2.5 gives segment 2.
		int spineIndex = (int)(-mPlacements[placementIndex].mPosition.z);
		return spineIndex;
	}

	public int GetPlacementCount()
	{
		return mPlacements.Length;
	}

	public Vector3 GetWorldPosition(LocalTransform[] mSpine, int placementIndex)
	{
		if (placementIndex >= mPlacements.Length)
		{
			return Vector3.zero;
		}

		int spineIndex = GetSpineIndex(placementIndex);
		// Both the segment's start point and the next point must exist. Otherwise the result is
		// Vector3.zero rather than an exception.
		if (spineIndex < 0 || mSpine.Length <= spineIndex + 1)
		{
			return Vector3.zero;
		}

		if (mSpine[spineIndex] == null || mSpine[spineIndex + 1] == null)
		{
			return Vector3.zero;
		}

		Vector3 rightStart = mSpine[spineIndex].mPosition + mSpine[spineIndex].mRight;
		Vector3 rightEnd = mSpine[spineIndex + 1].mPosition + mSpine[spineIndex + 1].mRight;
		Vector3 leftStart = mSpine[spineIndex].mPosition + mSpine[spineIndex].mLeft;
		Vector3 leftEnd = mSpine[spineIndex + 1].mPosition + mSpine[spineIndex + 1].mLeft;

		float sideOffset = mPlacements[placementIndex].mPosition.x;
		// In C#, % keeps the sign of the dividend, so -2.5 % 1 is -0.5, which Abs turns into a
		// progress of 0.5.
		float progress = Mathf.Abs(mPlacements[placementIndex].mPosition.z % 1f);
		float height = mPlacements[placementIndex].mPosition.y;

		Vector3 rightPoint = rightStart * (1f - progress) + rightEnd * progress;
		Vector3 leftPoint = leftStart * (1f - progress) + leftEnd * progress;
		// The direction runs from the left edge to the right edge of the cross-section, so a
		// positive x moves toward mRight from the midpoint.
		Vector3 sideDirection = (rightPoint - leftPoint).normalized;
		Vector3 centerPoint = rightPoint * 0.5f + leftPoint * 0.5f;

		return centerPoint + sideDirection * sideOffset + Vector3.up * height;
	}

	public Quaternion GetWorldRotation(LocalTransform[] mSpine, int placementIndex)
	{
		if (placementIndex >= mPlacements.Length)
		{
			return Quaternion.identity;
		}

		int spineIndex = GetSpineIndex(placementIndex);
		if (spineIndex < 0 || mSpine.Length <= spineIndex + 1)
		{
			return Quaternion.identity;
		}

		float progress = Mathf.Abs(mPlacements[placementIndex].mPosition.z % 1f);
		// The spine rotations are slerped by the same progress as the position, and the
		// placement's own rotation is applied on the left.
		return mPlacements[placementIndex].mRotation * Quaternion.Slerp(mSpine[spineIndex].mRotation, mSpine[spineIndex + 1].mRotation, progress);
	}
}
