using System;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// Settings shared by the curve-driven UI animations: how long one pass takes and whether it
	/// repeats.
	/// </summary>
	[Serializable]
	public abstract class UICustomAnimation
	{
		public string m_Name = string.Empty;
		public float m_Duration = 1f;
		public bool m_Loop;
	}

	[Serializable]
	public class UIAlphaAnimation : UICustomAnimation
	{
		public AnimationCurve m_AlphaCurve = new AnimationCurve();
	}

	[Serializable]
	public class UIColorAnimation : UICustomAnimation
	{
		public Gradient m_ColorGradient = new Gradient();
		public AnimationCurve m_SourceColorCurve = new AnimationCurve();
	}

	[Serializable]
	public class UIScaleAnimation : UICustomAnimation
	{
		public AnimationCurve m_XScaleCurve = new AnimationCurve();
		public AnimationCurve m_YScaleCurve = new AnimationCurve();
	}
}
