/*
 * Moves a group of characters along a rail one segment at a time, laying them out by a formation
 * over a spine of transforms sampled back along the rail from a head point. SetupController or
 * SetRail builds the rail and samples the spine. StartMovement arms movement, either at once or
 * after a timer delay. Each Update then advances the head by an eased distance, re-samples the
 * spine and places members. EndMovement steps to the next segment. Queued formations blend in
 * while moving, at a rate scaled by actual speed, and replace the current one once the blend
 * finishes.
 */
using Core;
using System;
using System.Timers;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public partial class CharacterMovementController : MonoBehaviour
{
	public partial class Character
	{
		/// <summary>
		/// Keeps the member's transform and the first Animator on it or its children; that animator
		/// may be null, which SetMovementAnimation skips.
		/// </summary>
		public Character (Transform transform)
		{
			mTransform = transform;
			mAnimator = transform.GetComponentInChildren<Animator>();
		}
	}

	public static readonly float   SPEED      = 10.0f; /**< Base speed */
	/// <summary>
	/// Bitmask of every layer except layer 9, passed to FindGround when dropping members onto
	/// terrain.
	/// </summary>
	static readonly int     LAYER_MASK = ~(1 << 9);
	/// <summary>
	/// Floor on per-frame movement: FrameDistance returns at least MIN_SPEED*deltaTime, e.g. 0.002
	/// units at a 0.02 s frame, even where the ease curve is flat.
	/// </summary>
	static readonly float   MIN_SPEED  = 0.1f; /**< We always want movement to erase jitter */
	static readonly string	START_WALKING_ANIMATION_TRIGGER = "startWalk";
	static readonly string	END_WALKING_ANIMATION_TRIGGER = "stopWalk";

	public Character[] GetCharacters()
	{
		return mCharacters;
	}

	/// <summary>
	/// Creates a GameObject named "MC_" plus the rail name and builds the rail before the spine is
	/// sized and sampled, since UpdateSpine reads both. Duration is the first segment's distance
	/// over SPEED, e.g. 50 / 10 = 5 s; with no segments it stays at its default.
	/// </summary>
	public static CharacterMovementController SetupController(Rail rail, Formation2 formation, AnimationCurve easeCurve)
	{		
		// Create object
		CharacterMovementController controller = new GameObject("MC_" + rail.name).AddComponent<CharacterMovementController>();
		
		// Assign fields
		controller.mRail = rail;
		controller.mRail.BuildRail();
		controller.mFormation = formation;
		controller.mEaseCurve = easeCurve;
		
		// Instantiate spine
		controller.mSpine = new LocalTransform[controller.mFormation.CalcualteSpineLength()];
		controller.UpdateSpine(false);
		
		// Calculate duration
		if(controller.mRail.GetSegmentCount() > 0)
		{
			controller.mTotalDuration = controller.mRail.GetActiveSegment(0).distance/SPEED;
		}		
				
		return controller;
	}

	/// <summary>
	/// Rebuilds and re-samples the spine but keeps the segment index, position index and durations.
	/// </summary>
	public void SetRail(Rail rail)
	{
		mRail = rail;
		mRail.BuildRail();
		UpdateSpine(false);
	}

	public Formation2 GetFormation()
	{
		return mFormation;
	}

	/// <summary>
	/// The switch is deferred: UpdateSpine adopts the queued formation once the blend alpha passes
	/// 1.
	/// </summary>
	public void BlendToFormation(Formation2 formation)
	{
		mFormationQueue.Add(formation);
		UpdateSpine(false);
	}

	/// <summary>
	/// Immediate switch that drops any queued blends and resets the blend alpha, with a spine sized
	/// for the new formation.
	/// </summary>
	public void SetFormation(Formation2 formation)
	{
		mFormation = formation;
		mFormationQueue.Clear();
		mFormationBlendAlpha = 0.0f;
		mSpine = new LocalTransform[formation.CalcualteSpineLength()];
		UpdateSpine(false);
	}

	public int GetCurrentSegmentIndex()
	{
		return mSegmentIndex;
	}

	public bool IsMoving()
	{
		return mMoving;
	}

	public float GetMovementDurationRemaining()
	{
		if(mSegmentIndex < mRail.GetSegmentCount())
		{
			// Clamped so overshoot reads as zero, e.g. total 5 s and current 5.3 s give 0.
			return Mathf.Max(0.0f,mTotalDuration-mCurrentDuration);
		}
		else
		{
			return 0.0f;
		}
	}

	public float GetMovementDuration()
	{
		return mTotalDuration;
	}

	public bool IsFinishedRail()
	{
		return mSegmentIndex >= mRail.GetSegmentCount();
	}

	public Core.SimpleTransform CalculateSegmentEndOrientation()
	{
		// Falls back to the controller's own transform when the rail is finished or the segment
		// has no waypoints; otherwise it takes the last waypoint's position and the rail rotation
		// at the segment's last point index.
		if(mSegmentIndex >= mRail.GetSegmentCount() || mRail.GetActiveSegment(mSegmentIndex).mWaypoints.Length <= 0)
		{
			return new Core.SimpleTransform(base.transform);
		}
		
		Segment activeSegment = mRail.GetActiveSegment(mSegmentIndex);
		
		LocalTransform transform = new LocalTransform(activeSegment.mWaypoints[activeSegment.mWaypoints.Length-1].transform);
		mRail.CalculateRotation(ref transform,mSegmentIndex,activeSegment.points.Length-1);
		
		return new Core.SimpleTransform(transform.mPosition,transform.mRotation);
	}	
	
	public Core.SimpleTransform CalculateSegmentStartOrientation()
	{
		if(mSegmentIndex >= mRail.GetSegmentCount() || mRail.GetActiveSegment(mSegmentIndex).mWaypoints.Length <= 0)
		{
			return new Core.SimpleTransform(base.transform);
		}
		
		Segment activeSegment = mRail.GetActiveSegment(mSegmentIndex);
		
		LocalTransform transform = new LocalTransform(activeSegment.mWaypoints[0].transform);
		mRail.CalculateRotation(ref transform,mSegmentIndex,0);
		
		return new Core.SimpleTransform(transform.mPosition,transform.mRotation);
	}	
	
	/// <summary>
	/// Returns the current pose plus the segment end pose, or only the current pose in the fallback
	/// case.
	/// </summary>
	public LocalTransform[] CalculateSegmentOrientations()
	{
		if( mSegmentIndex >= mRail.GetSegmentCount() || mRail.GetActiveSegment(mSegmentIndex).mWaypoints.Length <= 0 )
		{
			return new LocalTransform[] { new LocalTransform(transform) };
		}
		
		Segment activeSegment = mRail.GetActiveSegment(mSegmentIndex);
		
		LocalTransform[] transforms = new LocalTransform[2];
		transforms[0] = new LocalTransform(transform);
		
		transforms[1] = new LocalTransform(activeSegment.mWaypoints[activeSegment.mWaypoints.Length-1].transform);
		mRail.CalculateRotation(ref transforms[1],mSegmentIndex,activeSegment.points.Length-1);
		
		return transforms;
	}
	
	public Character GetMember(int index)
	{
		return mCharacters[index];
	}
	
	public int GetMemberCount()
	{
		return mCharacters.Length;
	}
	
	/// <summary>
	/// A member at an already taken placement index replaces the earlier one; otherwise the array
	/// is rebuilt one longer. The animation is then synced to whether the group is moving.
	/// </summary>
	public void AddMember(Transform member, int positionIndex)
	{
		Character character = new Character(member);
		character.mPlacementIndex = positionIndex;

		// Check for pre-existing placement
		int prevPlacementIndex = -1;
		for(int i = 0; i < mCharacters.Length; ++i)
		{
			if(mCharacters[i] != null && mCharacters[i].mPlacementIndex == positionIndex)
			{
				prevPlacementIndex = i;
				break;
			}
		}
		
		// Prevent index overflow
		if(prevPlacementIndex < 0)
		{
			List<Character>	characters = new List<Character>(mCharacters);
			characters.Add(character);
			mCharacters = characters.ToArray();
		}
		else
		{
			mCharacters[prevPlacementIndex] = character;
		}
		
		SetMovementAnimation(mMoving);
	}
	
	public void RemoveMemberAtPosition(int index)
	{
		// Only empties the slot, so the array length and other members' slots stay put.
		if(mCharacters.Length < index+1) { return; }
		
		mCharacters[index] = null;
	}

	public void IncrementSegmentIndex()
	{
		// Ignored while moving. It resets to the start of the next segment and recomputes its
		// duration, or 0 past the last segment.
		if(IsMoving() || mSegmentIndex > mRail.GetSegmentCount()) { return; }
		
		mSegmentIndex++;
		mPositionIndex = 0;
		mTotalDuration = 0.0f;
		if(mSegmentIndex < mRail.GetSegmentCount())
		{
			mTotalDuration = mRail.GetActiveSegment(mSegmentIndex).distance/SPEED;
		}
		
		UpdateSpine(false);
	}

	public void SnapMembersToPositions()
	{		
		for(int i = 0; i < mCharacters.Length; ++i)
		{
			// Members whose placement index the formation lacks are left where they are.
			if(mCharacters[i] == null || mCharacters[i].mPlacementIndex >= mFormation.GetPlacementCount()) { continue; }
			
			mCharacters[i].mTransform.position = mFormation.GetWorldPosition(mSpine,mCharacters[i].mPlacementIndex);
			mCharacters[i].mTransform.rotation = mFormation.GetWorldRotation(mSpine,mCharacters[i].mPlacementIndex);
			mCharacters[i].mTransform.position = Core.Util.FindGround(mCharacters[i].mTransform.position,Vector3.up,LAYER_MASK);
		}
	}

	public void StartMovement(int millisecondDelay)
	{
		// Already moving or past the end: the position index is set past the segment's last point
		// and mMoving to true, so the next Update takes the EndMovement branch and steps the
		// segment index.
		if(mMoving || mSegmentIndex >= mRail.GetSegmentCount())
		{
			mPositionIndex = mSegmentIndex < mRail.GetSegmentCount() ? mRail.GetActiveSegment(mSegmentIndex).points.Length : 0;
			mTotalDuration = 0;
			mCurrentDuration = 0;
			mMoving = true;
			return;
		}
		
		float distance = mRail.GetActiveSegment(mSegmentIndex).distance;
		// Zero-length segment: members are placed once, but mMoving stays false and the segment
		// index does not advance.
		if(Core.Util.Approximately(distance,0.0f))
		{
			UpdateSpine(false);
			MoveCharacters();
			return;
		}

		mPositionIndex = 0;
		mTotalDuration = distance / SPEED;
		mCurrentDuration = 0.0f;
		// Delay in seconds plus 1 ms, e.g. 500 gives 0.501. Update stops the walk animation once
		// the remaining time drops to this value.
		mDelay = (millisecondDelay + 1) / 1000.0f;

		// Order our characters to move
		SetMovementAnimation(mTotalDuration > Core.Util.LOW_PRECISION_EPSILON);

		// With a positive delay, mMoving is set by the timer callback, and Update does nothing
		// until then.
		if (millisecondDelay > 0) {
			mDelayTimer.Interval = millisecondDelay;
			mDelayTimer.Elapsed += OnStartDelayElapsed;
			mDelayTimer.Start ();
		} else {
			mMoving = true;
		}
	}

	private void SetMovementAnimation(bool moving)
	{
		for(int i = 0; i < mCharacters.Length; ++i)
		{
			// Only members whose animation state differs get a trigger, so repeated calls with the
			// same value fire nothing.
			if(mCharacters[i] == null || mCharacters[i].mAnimator == null || mCharacters[i].mPlayingRunAnimation == moving)
			{
				continue;
			}

			mCharacters[i].mAnimator.SetTrigger(moving == false ? END_WALKING_ANIMATION_TRIGGER : START_WALKING_ANIMATION_TRIGGER);
			mCharacters[i].mPlayingRunAnimation = moving;
		}
	}

	private void OnStartDelayElapsed(object sender, ElapsedEventArgs e) {
		// Start moving and disable ticker
		mDelayTimer.Stop();
		mMoving = true;
	}

	void Update()
	{
		if(!mMoving) { return; }
		
		if(mSegmentIndex >= mRail.GetSegmentCount())
		{
			EndMovement();
		}
		else
		{
			if(mPositionIndex < mRail.GetActiveSegment(mSegmentIndex).points.Length)
			{
				// Fires in the single frame where the remaining time crosses mDelay. Example:
				// total 5, delay 0.501, current 4.45, dt 0.05: 0.55 > 0.501 and 0.50 <= 0.501, so
				// walking stops. mCurrentDuration is advanced later, inside FrameDistance.
				if (mTotalDuration - mCurrentDuration > mDelay && mTotalDuration - mCurrentDuration - Time.deltaTime <= mDelay) {
					SetMovementAnimation (false);
				}

				UpdateSpine(true);				
				MoveCharacters();
			}
			else
			{
				EndMovement();
			}
		}
	}

	/// <summary>
	/// Leaves mTotalDuration unchanged; only IncrementSegmentIndex or StartMovement recompute it
	/// for the new segment.
	/// </summary>
	private void EndMovement()
	{
		SetMovementAnimation(false);
		mSegmentIndex++;
		mPositionIndex = 0;
		mMoving = false;
	}

	/// <summary>
	/// Converts elapsed time to distance through the ease curve. Example: distance 10, total 1 s,
	/// linear curve, dt 0.1, current 0.2 to 0.3 gives 0.1 * 10 = 1 unit and speed scale (1 / 0.1) /
	/// 10 = 1. It advances mCurrentDuration, so call it once per frame.
	/// </summary>
	private float FrameDistance()
	{
		if(IsMoving() == false ||
		   Core.Util.Approximately(mTotalDuration,0.0f) ||
		   mSegmentIndex >= mRail.GetSegmentCount())
		{
			return 0.0f;
		}

		float prevAlpha = Mathf.Clamp01(mCurrentDuration/mTotalDuration);
		mCurrentDuration += Time.deltaTime;
		float currentAlpha = Mathf.Clamp01(mCurrentDuration/mTotalDuration);
		
		float ease = mEaseCurve.Evaluate(currentAlpha) - mEaseCurve.Evaluate(prevAlpha);
		
		float segmentDistance = ease * mRail.GetActiveSegment(mSegmentIndex).distance;
		
		// Ratio of actual speed to SPEED, used in UpdateSpine as the formation blend rate.
		mSpeedScale = ((segmentDistance/Time.deltaTime)/SPEED);

		return Mathf.Max(segmentDistance,MIN_SPEED*Time.deltaTime);
	}

	/// <summary>
	/// Index 0 is the head, moved by this frame's distance. Every later index is sampled -i back
	/// from it. Segment and position changes are written back only when updateMovement is set, so
	/// other callers just re-sample in place.
	/// </summary>
	private void UpdateSpine(bool updateMovement)
	{

		if(mFormationQueue.Count > 0)
		{
			if(updateMovement)
			{
				mFormationBlendAlpha += Time.deltaTime*mSpeedScale;
			}

			int spineLength = mFormationQueue[0].CalcualteSpineLength();

			// Past full blend, the queued formation becomes current and the spine takes its
			// length. Otherwise the spine only grows, so both formations can sample it during the
			// blend.
			if( mFormationBlendAlpha > 1.0f ) {

				mSpine = new LocalTransform[spineLength];

				mFormationBlendAlpha = 0.0f;
				mFormation = mFormationQueue[0];
				mFormationQueue.RemoveAt(0);
			}else if( mSpine.Length < spineLength ) {
				mSpine = new LocalTransform[spineLength];
			}
		}

		mSpine[0] = new LocalTransform(transform);

		int segment = mSegmentIndex;
		int position = mPositionIndex;
		// FrameDistance runs only when moving forward, since it advances elapsed time.
		float distance = updateMovement ? FrameDistance() : 0.0f;

		mRail.CalculatePosition(ref mSpine[0],ref segment,ref position,distance);
		mRail.CalculateRotation(ref mSpine[0],segment,position);

		// The controller's transform follows the head, and the next call starts sampling from it.
		transform.position = mSpine[0].mPosition;
		transform.rotation = mSpine[0].mRotation;

		for(int i = 1; i < mSpine.Length; ++i)
		{

			int workingSegment = segment;
			int workingPosition = position;

			mSpine[i] = new LocalTransform(mSpine[0]);

			mRail.CalculatePosition(ref mSpine[i],ref workingSegment,ref workingPosition,-i);
			mRail.CalculateRotation(ref mSpine[i],workingSegment,workingPosition);
		}

		if(updateMovement)
		{
			mSegmentIndex = segment;
			mPositionIndex = position;
		}
	}

	/// <summary>
	/// For each member, the pose blends from the current formation toward the first queued one by
	/// the blend alpha; members missing from the next formation are left untouched for the frame.
	/// </summary>
	private void MoveCharacters()
	{
		Formation2 formation = mFormation;
		
		for(int i = 0; i < mCharacters.Length; ++i)
		{
			if(mCharacters[i] == null || mCharacters[i].mPlacementIndex >= formation.GetPlacementCount()) continue;
			
			Vector3 position = formation.GetWorldPosition(mSpine,mCharacters[i].mPlacementIndex);
			Quaternion rotation = formation.GetWorldRotation(mSpine,mCharacters[i].mPlacementIndex);
			
			Vector3 forward = mSpine[formation.GetSpineIndex(mCharacters[i].mPlacementIndex)].mForward;

			if(mFormationQueue.Count > 0)
			{
				Formation2 next = mFormationQueue[0];
				if(mCharacters[i].mPlacementIndex >= next.GetPlacementCount()) { continue; /* Player does not fit into next formation... Leave him here..." */ }
				
				position = Vector3.Lerp(position,next.GetWorldPosition(mSpine,mCharacters[i].mPlacementIndex),mFormationBlendAlpha);
				rotation = Quaternion.Slerp(rotation,next.GetWorldRotation(mSpine,mCharacters[i].mPlacementIndex),mFormationBlendAlpha);
				forward = Vector3.Lerp(mSpine[formation.GetSpineIndex(mCharacters[i].mPlacementIndex)].mForward,
				                       mSpine[next.GetSpineIndex(mCharacters[i].mPlacementIndex)].mForward,
				                       mFormationBlendAlpha);
			}

			if(mCharacters[i].mTransform == null) { continue; }/* Safety net for race conditions when loading game. */
			
			Vector3 toFormation = position - mCharacters[i].mTransform.position;
			// A target ahead along the spine's forward is snapped to. A target behind only applies
			// its sideways part along the member's right, so members never step backwards.
			if(Vector3.Dot(forward.normalized,toFormation.normalized) >= 0)
			{
				mCharacters[i].mTransform.position = position;
			}
			else
			{
				// Example: toFormation (1,0,-2) with right (1,0,0) gives dot (1/√5) times
				// magnitude √5 = 1, so the member shifts 1 unit sideways.
				mCharacters[i].mTransform.position += mCharacters[i].mTransform.right * (Vector3.Dot(mCharacters[i].mTransform.right,toFormation.normalized) * toFormation.magnitude);
			}
						
			mCharacters[i].mTransform.rotation = rotation;
			
			mCharacters[i].mTransform.position = Core.Util.FindGround(mCharacters[i].mTransform.position,Vector3.up,LAYER_MASK);
		}
	}

	/// <summary>
	/// Uses the current formation only, ignoring any blend in progress.
	/// </summary>
	public Vector3 GetWorldPositionForIndex(int positionIndex)
	{
		return mFormation.GetWorldPosition(mSpine,positionIndex);
	}

	/// <summary>
	/// Spine points and links are drawn green, formation placements blue.
	/// </summary>
	void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		
		for(int i = 0; i < mSpine.Length; ++i)
		{
			if(mSpine[i] == null) { continue; }
			
			Gizmos.DrawSphere(mSpine[i].mPosition,0.25f);
			
			if(i > 0 && mSpine[i-1] != null)
			{
				Gizmos.DrawLine(mSpine[i].mPosition,mSpine[i-1].mPosition);
			}
		}

		Gizmos.color = Color.blue;

		if(mFormation != null)
		{
			for(int i = 0; i < mFormation.GetPlacementCount(); ++i)
			{
				Gizmos.DrawSphere(mFormation.GetWorldPosition(mSpine,i),0.5f);
			}
		}
	}
}
