using Core;
using UnityEngine;

namespace UI
{

	/// <summary>
	/// Refers to an animation handler for a scale animation.
	/// </summary>
	public class UIScaleAnimationHandler : UI.UICustomAnimationHandler<UI.UIScaleAnimation, Transform> 
	{
		/// <summary>
		/// Magnitude starts at 1, so the curve-driven layer is applied in full unless lowered.
		/// </summary>
		public UIScaleAnimationHandler() => m_Magnitude = 1f;

		/// <summary>
		/// The ability to have an animation layer blend in from the source state. 
		/// 0 = source state, 1 = actual animation.
		/// </summary>
		private float m_Magnitude;

		/// <summary>
		/// Layer 0 runs straight between the curves' endpoints; magnitude blends from it toward the
		/// curves' real shape. For example, endpoints 1 and 2, a curve value of 3 at delta 0.5, and
		/// magnitude 0.5 give 1.5 blended toward 3, which is 2.25.
		/// </summary>
		protected override void AnimateValues( float delta ) 
		{
			// Define the start position.
			Vector3 startScale	= new Vector3( m_Animation.m_XScaleCurve.Evaluate(0f), m_Animation.m_YScaleCurve.Evaluate(0f), m_Target.localScale.z );
			// Define the end position.
			Vector3 endScale	= new Vector3( m_Animation.m_XScaleCurve.Evaluate(1f), m_Animation.m_YScaleCurve.Evaluate(1f), m_Target.localScale.z );
			// Set the position with the distance and delta value.
			Vector3 scaleLayer0	= Vector3.Lerp( startScale, endScale, delta );
			// Define the current scale of the animation over it's duration.
			Vector3 scaleLayer1 = new Vector3( m_Animation.m_XScaleCurve.Evaluate(delta), m_Animation.m_YScaleCurve.Evaluate(delta), m_Target.localScale.z );
			// Apply the new local scale
			m_Target.localScale = Vector3.LerpUnclamped( scaleLayer0, scaleLayer1, m_Magnitude );
		}
	}
}
