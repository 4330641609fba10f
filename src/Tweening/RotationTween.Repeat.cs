/*
 * Sets rotation from Euler angles lerped, unclamped, between start and end.
 */
using UnityEngine;

namespace Tweening
{
	public class RotationTween : Tween<Vector3>
	{
		protected override void OnUpdate(float tweenValue)
		{
			base.transform.rotation = Quaternion.Euler(Vector3.LerpUnclamped(m_Start, m_End, tweenValue));
		}
	}
}
