/*
 * Plays a timed sequence of UI actions set up in serialized arrays: events, zoops, Spine
 * animations, effect spawns, fades and cross-fades. Play runs entries whose timing is zero at once
 * and queues the rest as SequenceAction items in m_CurrentSequence. Update advances m_Timer and
 * fires each queued action once the timer passes its timing. Start methods that know their length
 * raise m_Duration, and the sequence ends once the timer passes it and only negative-timing
 * entries remain. EndSequence, reached on replay, disable or natural end, fires guaranteed and
 * negative-timing entries before clearing the queue.
 */
using System;
using System.Collections.Generic;
using Spine;
using UnityEngine;
using UnityEngine.Events;

public partial class UIAnimationSequence : MonoBehaviour
{
	[Serializable]
	public partial class ScaleAnimationSequenceElement
	{
		/// <summary>
		/// Defaults for a newly created element use the standard zoop duration and ease-in curve.
		/// </summary>
		public ScaleAnimationSequenceElement()
		{
			m_ActiveAfterZoop = true;
			m_Duration = ZoopAnimation.ZOOP_DURATION;
			m_AnimationCurve = ZoopAnimation.DEFAULT_CURVE_IN;
		}
	}

	[Serializable]
	public partial class SpawnFXSequenceElement
	{
		public SpawnFXSequenceElement()
		{
		}
	}

	[Serializable]
	public partial class SpineSequenceElement
	{
		[Serializable]
		public partial class AddedAnimationInfo
		{
			public AddedAnimationInfo()
			{
				m_AnimationName = string.Empty;
			}
		}

		public SpineSequenceElement()
		{
			m_InitialSkinName = string.Empty;
			m_InitialAnimationName = string.Empty;
			m_AddedAnimations = new AddedAnimationInfo[0];
		}
	}

	[Serializable]
	public partial class FadeSequenceElement
	{
		public FadeSequenceElement()
		{
			m_Duration = ZoopAnimation.ZOOP_DURATION;
			m_FadeTo = 1.0f;
		}
	}

	[Serializable]
	public partial class CrossFadeSequenceElement
	{
		public CrossFadeSequenceElement()
		{
			m_Duration = ZoopAnimation.ZOOP_DURATION;
			m_CrossFadeTo = Color.white;
		}
	}

	[Serializable]
	public partial class ZoopSequenceElement
	{
		public ZoopSequenceElement()
		{
			m_ZoopDuration = ZoopAnimation.ZOOP_DURATION;
			m_ZoopScale = ZoopAnimation.ZOOP_SCALE;
			m_ActiveAfterZoop = true;
		}
	}

	[Serializable]
	public partial class EventSequenceElement
	{
		public EventSequenceElement()
		{
			m_Event = new UnityEvent();
		}
	}

	private partial class SequenceAction
	{
		public SequenceAction(Action<int> action, int index, float timing)
		{
			// The index passed in is what the action receives when it fires.
			m_Index = -1;
			m_Action = action;
			m_Index = index;
			m_Timing = timing;
		}
	}

	public delegate void SpineEventHandler(Spine.AnimationState state, int trackIndex, Spine.Event spineEvent);
	public event SpineEventHandler SpineEvent;
	
	/// <summary>
	/// Out-of-range indices are ignored. The skin is applied when the element starts, so it must be
	/// set before that moment.
	/// </summary>
	public void SetSpineSkin(int sequenceIndex, string skinName)
	{
		if (sequenceIndex >= 0 && sequenceIndex < m_SpineSequence.Length)
		{
			m_SpineSequence[sequenceIndex].m_InitialSkinName = skinName;
		}
	}

	public void Play()
	{
		// Ending first lets guaranteed and negative-timing actions from the previous play fire
		// before the queue is cleared. Play does not reset m_Duration.
		if (m_Playing)
		{
			EndSequence();
		}

		m_Playing = true;
		m_Timer = 0.0f;
		m_CurrentSequence.Clear();

		// Queue up events
		for (int i = 0; i < m_EventSequence.Length; i++)
		{
			// Negative timings are queued here but never fired by Update; they run only from
			// EndSequence.
			if (Core.Util.Approximately(m_EventSequence[i].m_Timing, 0.0f))
			{
				StartEvent(i);
			}
			else
			{
				SequenceAction newAction = new SequenceAction(StartEvent, i, m_EventSequence[i].m_Timing);
				// Only event entries carry m_Guarenteed; the other kinds are queued with the
				// default.
				newAction.m_Guarenteed = m_EventSequence[i].m_Guarenteed;
				m_CurrentSequence.Add(newAction);
			}
		}

		// Queue up animations
		for (int i = 0; i < m_ZoopSequence.Length; i++)
		{
			if (Core.Util.Approximately(m_ZoopSequence[i].m_Timing, 0.0f))
			{
				StartZoop(i);
			}
			else
			{
				SequenceAction newAction = new SequenceAction(StartZoop, i, m_ZoopSequence[i].m_Timing);
				m_CurrentSequence.Add(newAction);
			}
		}

		for (int i = 0; i < m_SpineSequence.Length; i++)
		{
			if (Core.Util.Approximately(m_SpineSequence[i].m_Timing, 0.0f))
			{
				StartSpineAnimation(i);
			}
			else
			{
				SequenceAction newAction = new SequenceAction(StartSpineAnimation, i, m_SpineSequence[i].m_Timing);
				m_CurrentSequence.Add(newAction);
			}
		}

		for (int i = 0; i < m_SpawnFXSequence.Length; i++)
		{
			if (Core.Util.Approximately(m_SpawnFXSequence[i].m_Timing, 0.0f))
			{
				StartSpawnFXAnimation(i);
			}
			else
			{
				SequenceAction newAction = new SequenceAction(StartSpawnFXAnimation, i, m_SpawnFXSequence[i].m_Timing);
				m_CurrentSequence.Add(newAction);
			}
		}

		for (int i = 0; i < m_FadeSequence.Length; i++)
		{
			if (Core.Util.Approximately(m_FadeSequence[i].m_Timing, 0.0f))
			{
				StartFade(i);
			}
			else
			{
				SequenceAction newAction = new SequenceAction(StartFade, i, m_FadeSequence[i].m_Timing);
				m_CurrentSequence.Add(newAction);
			}
		}

		for (int i = 0; i < m_CrossFadeSequence.Length; i++)
		{
			if (Core.Util.Approximately(m_CrossFadeSequence[i].m_Timing, 0.0f))
			{
				StartCrossFade(i);
			}
			else
			{
				SequenceAction newAction = new SequenceAction(StartCrossFade, i, m_CrossFadeSequence[i].m_Timing);
				m_CurrentSequence.Add(newAction);
			}
		}
	}

	public bool IsPlaying()
	{
		return m_Playing;
	}

	void OnSpineEvent(Spine.AnimationState state, int trackIndex, Spine.Event spineEvent)
	{
		// Does nothing when nobody has subscribed to SpineEvent.
		if (SpineEvent != null)
		{
			SpineEvent(state, trackIndex, spineEvent);
		}
	}

	void StartEvent(int index)
	{
		m_EventSequence[index].m_Event.Invoke();
	}

	void StartZoop(int index)
	{
		// Start animation
		m_ZoopSequence[index].m_Target.ZoopEvent(m_ZoopSequence[index].m_ActiveAfterZoop, m_ZoopSequence[index].m_ZoopDuration, m_ZoopSequence[index].m_ZoopScale, m_ZoopSequence[index].m_AnimationCurve);

		// Invoke event after start animation
		m_EventSequence[index].m_Event.Invoke();
	}

	/// <summary>
	/// Starts the first animation without looping, chains the added clips, and raises m_Duration to
	/// their combined end time. Example: m_Timer 0.5, first clip 2 s, timeScale 2 gives 0.5 + 1 =
	/// 1.5. An added 1 s clip adds 0.5, for 2.0. The timing offsets only shape the queue delays,
	/// not this estimate.
	/// </summary>
	void StartSpineAnimation(int index)
	{
		if (m_SpineSequence[index].m_Target != null)
		{
			m_SpineSequence[index].m_Target.gameObject.SetActive(true);

			// An empty skin name keeps the target's current skin.
			if (!Core.Str.IsEmpty(m_SpineSequence[index].m_InitialSkinName))
			{
				m_SpineSequence[index].m_Target.initialSkinName = m_SpineSequence[index].m_InitialSkinName;
			}

			m_SpineSequence[index].m_Target.startingAnimation = m_SpineSequence[index].m_InitialAnimationName;
			m_SpineSequence[index].m_Target.startingLoop = false;
			m_SpineSequence[index].m_Target.Initialize(true);

			TrackEntry currentTrack = m_SpineSequence[index].m_Target.AnimationState.GetCurrent(0);
			float previousDuration = currentTrack.Animation.Duration;
			float animationDuration = m_Timer + previousDuration / m_SpineSequence[index].m_Target.timeScale;
			foreach (UIAnimationSequence.SpineSequenceElement.AddedAnimationInfo addedAnim in m_SpineSequence[index].m_AddedAnimations)
			{
				// Each added clip is queued with a delay relative to the previous entry, in the
				// track's own time, which timeScale already scales.
				TrackEntry entry = m_SpineSequence[index].m_Target.AnimationState.AddAnimation(0, addedAnim.m_AnimationName, addedAnim.m_Loop, previousDuration + addedAnim.m_TimingOffest);
				previousDuration = entry.Animation.Duration;
				animationDuration += previousDuration / m_SpineSequence[index].m_Target.timeScale;
			}

			m_Duration = Mathf.Max(m_Duration, animationDuration);
			m_SpineSequence[index].m_Target.AnimationState.Event += OnSpineEvent;
		}

		if (m_SpineSequence[index].m_AltTarget != null)
		{
			m_SpineSequence[index].m_AltTarget.gameObject.SetActive(true);

			if (!Core.Str.IsEmpty(m_SpineSequence[index].m_InitialSkinName))
			{
				m_SpineSequence[index].m_AltTarget.initialSkinName = m_SpineSequence[index].m_InitialSkinName;
			}

			// The alternate target is driven through its state directly instead of being
			// re-initialized.
			TrackEntry currentTrack = m_SpineSequence[index].m_AltTarget.state.SetAnimation(0, m_SpineSequence[index].m_InitialAnimationName, false);
			float previousDuration = currentTrack.Animation.Duration;
			float animationDuration = m_Timer + previousDuration / m_SpineSequence[index].m_AltTarget.timeScale;
			foreach (UIAnimationSequence.SpineSequenceElement.AddedAnimationInfo addedAnim in m_SpineSequence[index].m_AddedAnimations)
			{
				var entry = m_SpineSequence[index].m_AltTarget.state.AddAnimation(0, addedAnim.m_AnimationName, addedAnim.m_Loop, previousDuration + addedAnim.m_TimingOffest);
				previousDuration = entry.Animation.Duration;
				animationDuration += previousDuration / m_SpineSequence[index].m_AltTarget.timeScale;
			}

			m_Duration = Mathf.Max(m_Duration, animationDuration);
			// Removing before adding keeps one subscription per alternate target even when the
			// element plays again.
			m_SpineSequence[index].m_AltTarget.state.Event -= OnSpineEvent;
			m_SpineSequence[index].m_AltTarget.state.Event += OnSpineEvent;
		}
	}

	void StartSpawnFXAnimation(int index)
	{
		// Start animation
		GameObject fx = Instantiate(m_SpawnFXSequence[index].m_Prefab);
		// Passing false makes the effect take the anchor's local space. The effect is destroyed
		// after the lifetime computed from it.
		fx.transform.SetParent(m_SpawnFXSequence[index].m_Anchor, false);
		Destroy(fx, GameUtil.CalculateEffectLifetime(fx));
	}

	void StartFade(int index)
	{
		m_FadeSequence[index].m_Target.gameObject.SetActive(true);
		m_FadeSequence[index].m_Target.StartFade(m_FadeSequence[index].m_FadeTo, m_FadeSequence[index].m_Duration);
		// The fade's end time, measured on the sequence clock, keeps the sequence alive until it
		// finishes.
		m_Duration = Mathf.Max(m_Duration, m_Timer + m_FadeSequence[index].m_Duration);
	}

	void StartCrossFade(int index)
	{
		m_CrossFadeSequence[index].m_Target.gameObject.SetActive(true);
		m_CrossFadeSequence[index].m_Target.StartCrossFade(m_CrossFadeSequence[index].m_CrossFadeTo, m_CrossFadeSequence[index].m_Duration);
		m_Duration = Mathf.Max(m_Duration, m_Timer + m_CrossFadeSequence[index].m_Duration);
	}

	void OnEnable()
	{
		if (m_PlayOnEnable)
		{
			Play();
		}
	}

	/// <summary>
	/// Actions already fired were removed from the queue in Update, so only pending guaranteed or
	/// negative-timing actions run here.
	/// </summary>
	public void EndSequence()
	{
		m_Playing = false;
		m_Timer = 0.0f;

		// End any lingering animations, may create jumps
		for (int i = 0; i < m_CurrentSequence.Count; i++)
		{
			if (m_CurrentSequence[i].m_Guarenteed || m_CurrentSequence[i].m_Timing < -Core.Util.EPSILON)
			{
				m_CurrentSequence[i].m_Action(m_CurrentSequence[i].m_Index);
			}
		}

		m_CurrentSequence.Clear();
	}

	void OnDisable()
	{
		EndSequence();
	}

	// Update is called once per frame
	void Update()
	{
		if (m_Playing)
		{
			m_Timer += Time.deltaTime;

			// Counts negative-timing entries, which wait for EndSequence and must not keep the
			// sequence running.
			int numWaitForEvents = 0;
			for (int i = 0; i < m_CurrentSequence.Count; i++)
			{
				if (m_CurrentSequence[i].m_Timing < -Core.Util.EPSILON)
				{
					numWaitForEvents++;
					continue;
				}

				// The comparison is strict: an entry at 0.3 fires on the first frame where the
				// timer exceeds 0.3.
				if (m_Timer > m_CurrentSequence[i].m_Timing)
				{
					m_CurrentSequence[i].m_Action(m_CurrentSequence[i].m_Index);

					// if this action caused the end sequence to run, break out
					if (i >= m_CurrentSequence.Count)
					{
						break;
					}

					// Stepping i back keeps the loop on the entry that shifted into this slot.
					m_CurrentSequence.RemoveAt(i--);
				}
			}

			// Example: with m_Duration 2.0, timer 2.01 and one entry at -1 left, the count equals
			// numWaitForEvents, so the sequence ends and fires that entry.
			if (m_Timer > m_Duration && m_CurrentSequence.Count <= numWaitForEvents)
			{
				EndSequence();
			}
		}
	}
}
