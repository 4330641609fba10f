/*
 * Rotates this object by unclamped interpolation between start and end Euler angles.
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
