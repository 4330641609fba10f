/*
 * Sets a CanvasGroup's alpha each step by sampling the animation's alpha curve at delta.
 */
using UnityEngine;

namespace UI
{
	public class UIAlphaAnimationHandler : UICustomAnimationHandler<UIAlphaAnimation, CanvasGroup>
	{
		protected override void AnimateValues( float delta )
		{
			m_Target.alpha = m_Animation.m_AlphaCurve.Evaluate( delta );
		}
	}
}
