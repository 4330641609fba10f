using UnityEngine;
using UnityEngine.UI;

namespace UI
{

	/// <summary>
	/// Refers to an animation handler for image color animations.
	/// </summary>
	public class UIColorAnimationHandler : UI.UICustomAnimationHandler<UI.UIColorAnimation, Image> 
	{
		/// <summary>
		/// The source curve remaps delta before the gradient lookup, so colour timing can ease
		/// independently of the gradient.
		/// </summary>
		protected override void AnimateValues( float delta )
		{
			// Set the current color of the target.
			m_Target.color	= m_Animation.m_ColorGradient.Evaluate(m_Animation.m_SourceColorCurve.Evaluate(delta));
		}
	}
}
