/*
 * Moves the world position between start and end, overshooting where the curve leaves 0..1.
 */
using UnityEngine;

namespace Tweening
{
    public class PositionTween : Tween<Vector3>
    {
        protected override void OnUpdate(float tweenValue)
        {
            transform.position = Vector3.LerpUnclamped(m_Start, m_End, tweenValue);
        }
    }
}
