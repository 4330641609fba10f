using UnityEngine;

namespace UI
{
	/// <summary>
	/// Plays a curve-driven animation on a target component: each frame the progress through the
	/// animation (0..1, wrapping when looped) goes to AnimateValues.
	/// </summary>
	public abstract class UICustomAnimationHandler<TAnimation, TTarget> : UIBaseAnimationHandler
		where TAnimation : UICustomAnimation
		where TTarget : Component
	{
		[SerializeField]
		protected TAnimation m_Animation;
		[SerializeField]
		protected TTarget m_Target;

		protected abstract void AnimateValues(float delta);

		public override bool IsContentLooped() => m_Animation != null && m_Animation.m_Loop;

		public override float GetContentDuration()
		{
			if (m_Animation == null)
			{
				return 0f;
			}
			return m_Animation.m_Loop ? Mathf.Infinity : m_Animation.m_Duration;
		}

		protected override string GetContentName() => m_Animation != null ? m_Animation.m_Name : string.Empty;

		protected override void StartAnimation()
		{
			if (m_Target != null && m_Animation != null)
			{
				AnimateValues(0f);
			}
		}

		protected override void OnAnimationUpdate()
		{
			if (m_Target == null || m_Animation == null)
			{
				return;
			}
			float duration = m_Animation.m_Duration;
			float delta;
			if (duration <= 0f)
			{
				delta = 1f;
			}
			else if (m_Animation.m_Loop)
			{
				delta = Core.Util.Mod(GetTime(), duration) / duration;
			}
			else
			{
				delta = Mathf.Clamp01(GetTime() / duration);
			}
			AnimateValues(delta);
		}

		protected override void OnAnimationEnd(bool interrupted)
		{
			// A pass that runs to its end leaves the target at the animation's final values.
			if (!interrupted && m_Target != null && m_Animation != null)
			{
				AnimateValues(1f);
			}
		}

		protected override void OnContentValidation()
		{
		}
	}
}
