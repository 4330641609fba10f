using System.Collections.Generic;
using System.Timers;
using Core;
using UnityEngine;

// A group of characters walking a rail in formation: each member's transform, animator and place,
// the rail and its current segment, the formation (and those queued to blend to), the spine of
// points they stand along, and the walk's timing.
public partial class CharacterMovementController
{
	public partial class Character
	{
		public Transform mTransform;
		public Animator mAnimator;
		public int mPlacementIndex;
		public bool mPlayingRunAnimation;
	}

	private Rail mRail;
	private int mSegmentIndex;
	private Formation2 mFormation;
	private List<Formation2> mFormationQueue = new List<Formation2>();
	private float mFormationBlendAlpha;
	private AnimationCurve mEaseCurve;
	private LocalTransform[] mSpine = new LocalTransform[0];
	private Character[] mCharacters = new Character[0];
	private int mPositionIndex;

	private bool mMoving;
	private float mTotalDuration;
	private float mCurrentDuration;
	private float mSpeedScale;
	private float mDelay;
	private Timer mDelayTimer = new Timer { AutoReset = false };
}
