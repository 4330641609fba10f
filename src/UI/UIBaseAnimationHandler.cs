using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UI
{
	/// <summary>
	/// Plays one piece of UI content (a curve-driven animation, a Spine animation ...) after an
	/// optional start delay, and fires the events added for given times; an event at a negative
	/// time fires when the content ends.
	/// </summary>
	public abstract class UIBaseAnimationHandler : MonoBehaviour
	{
		private class AnimationEvent
		{
			public float m_Time;
			public UnityAction m_Action;
		}

		[SerializeField]
		protected float m_StartDelay;
		[SerializeField]
		protected bool m_PlayOnEnable;

		private readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
		private float m_Timer;
		private bool m_Playing;

		public abstract bool IsContentLooped();
		public abstract float GetContentDuration();
		protected abstract string GetContentName();
		protected abstract void StartAnimation();
		protected abstract void OnAnimationUpdate();
		protected abstract void OnAnimationEnd(bool interrupted);
		protected abstract void OnContentValidation();

		public bool IsPlaying() => m_Playing;

		// Seconds since the content started; negative while the start delay runs.
		protected float GetTime() => m_Timer;

		public void SetStartDelay(float delay)
		{
			m_StartDelay = delay;
		}

		public void AddAnimationEvent(float time, UnityAction action)
		{
			if (action == null)
			{
				return;
			}
			m_Events.Add(new AnimationEvent { m_Time = time, m_Action = action });
		}

		// Starts the content; while it plays, a new start happens only when restart is set.
		public void PlayAnimation(bool restart)
		{
			if (m_Playing)
			{
				if (!restart)
				{
					return;
				}
				OnAnimationEnd(true);
			}

			OnContentValidation();
			m_Timer = -m_StartDelay;
			m_Playing = true;
			if (m_Timer >= 0f)
			{
				StartAnimation();
			}
		}

		public void StopAnimation()
		{
			if (!m_Playing)
			{
				return;
			}
			m_Playing = false;
			OnAnimationEnd(true);
		}

		// Fires every pending event at once and ends the content as interrupted.
		public void ForceAllEvents()
		{
			var pending = new List<AnimationEvent>(m_Events);
			m_Events.Clear();
			if (m_Playing)
			{
				m_Playing = false;
				OnAnimationEnd(true);
			}
			foreach (AnimationEvent animationEvent in pending)
			{
				animationEvent.m_Action();
			}
		}

		protected virtual void OnEnable()
		{
			if (m_PlayOnEnable)
			{
				PlayAnimation(true);
			}
		}

		protected virtual void Update()
		{
			if (!m_Playing)
			{
				return;
			}

			float previous = m_Timer;
			m_Timer += Time.deltaTime;
			if (previous < 0f && m_Timer >= 0f)
			{
				StartAnimation();
			}
			if (m_Timer < 0f)
			{
				return;
			}

			OnAnimationUpdate();
			FireEvents(false);

			if (!IsContentLooped() && m_Timer >= GetContentDuration())
			{
				m_Playing = false;
				OnAnimationEnd(false);
				FireEvents(true);
			}
		}

		private void FireEvents(bool ended)
		{
			for (int i = 0; i < m_Events.Count; ++i)
			{
				AnimationEvent animationEvent = m_Events[i];
				bool due = animationEvent.m_Time < 0f ? ended : (ended || animationEvent.m_Time <= m_Timer);
				if (due)
				{
					m_Events.RemoveAt(i--);
					animationEvent.m_Action();
				}
			}
		}
	}
}
