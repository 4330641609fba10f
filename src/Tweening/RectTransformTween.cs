/*
 * A tween base that caches this object's RectTransform in Awake, after the base Awake reads the
 * curve, so subclasses can write to it in OnUpdate.
 */
using UnityEngine;

namespace Tweening
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class RectTransformTween<T> : Tween<T>
    {
        private RectTransform m_RectTransform;

        protected RectTransform rectTransform
        {
            get { return m_RectTransform; }
        }

        protected override void Awake()
        {
            base.Awake();
            m_RectTransform = transform as RectTransform;
        }
    }
}
