/*
 * Moves the anchored position between start and end; the unclamped lerp lets curve values beyond
 * 0..1 overshoot.
 */
using UnityEngine;

namespace Tweening
{
    public class AnchoredPositionTween : RectTransformTween<Vector2>
    {
        protected override void OnUpdate(float tweenValue)
        {
            rectTransform.anchoredPosition = Vector2.LerpUnclamped(m_Start, m_End, tweenValue);
        }
    }
}
