/*
 * Sets the local scale between start and end, overshooting where curve values leave 0..1.
 */
using UnityEngine;

namespace Tweening
{
    public class ScaleTween : Tween<Vector3>
    {
        protected override void OnUpdate(float tweenValue)
        {
            transform.localScale = Vector3.LerpUnclamped(m_Start, m_End, tweenValue);
        }
    }
}
