using UnityEngine;

namespace UI
{
	/// <summary>
	/// Moves this object from one RectTransform's position to another's over a duration, shaped by
	/// a curve; both ends are read every frame, so moving ends are followed.
	/// </summary>
	public class UITranslateToAnimationHandler : UIBaseAnimationHandler
	{
		[SerializeField]
		private float m_Duration = 1f;
		[SerializeField]
		private AnimationCurve m_PositionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		[SerializeField]
		private RectTransform m_AnimateFrom;
		[SerializeField]
		private RectTransform m_AnimateTo;

		public void SetAnimateFrom(RectTransform from)
		{
			m_AnimateFrom = from;
		}

		public RectTransform GetAnimateFrom()
		{
			return m_AnimateFrom;
		}

		public void SetAnimateTo(RectTransform to)
		{
			m_AnimateTo = to;
		}

		public override bool IsContentLooped() => false;

		public override float GetContentDuration() => m_Duration;

		protected override string GetContentName() => name;

		protected override void StartAnimation()
		{
			MoveTo(0f);
		}

		protected override void OnAnimationUpdate()
		{
			MoveTo(m_Duration > 0f ? Mathf.Clamp01(GetTime() / m_Duration) : 1f);
		}

		protected override void OnAnimationEnd(bool interrupted)
		{
			if (!interrupted)
			{
				MoveTo(1f);
			}
		}

		protected override void OnContentValidation()
		{
		}

		private void MoveTo(float delta)
		{
			if (m_AnimateFrom == null || m_AnimateTo == null)
			{
				return;
			}
			transform.position = Vector3.LerpUnclamped(m_AnimateFrom.position, m_AnimateTo.position, m_PositionCurve.Evaluate(delta));
		}
	}
}
