// Stands in for DOTween's shortcut extensions (DG.Tweening): the DO* calls on transforms, each a tween
// of one value from where it stands when the tween starts.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static Tweener To(object target, float duration, Func<Tweener, Action<float>> setup) => DOTween.Add(new Tweener(target, duration, setup));

        static float Snap(float v, bool snapping) => snapping ? (float)Math.Round(v) : v;
        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(Snap(v.x, true), Snap(v.y, true), Snap(v.z, true)) : v;
        internal static float Lerp(float a, float b, float k) => a + (b - a) * k;
        static float ShortDelta(float from, float to) => ((to - from) % 360f + 540f) % 360f - 180f;

        // Rises and falls vibrato times, dying away towards the end.
        static float Wave(float k, int vibrato) => (float)Math.Sin(k * vibrato * Math.PI) * (1f - k);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            To(target, duration, tw =>
            {
                Vector3 s = target.position, e = tw.relative ? s + endValue : endValue;
                return k => target.position = Snap(Vector3.LerpUnclamped(s, e, k), snapping);
            });

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            To(target, duration, tw =>
            {
                Vector3 s = target.localPosition, e = tw.relative ? s + endValue : endValue;
                return k => target.localPosition = Snap(Vector3.LerpUnclamped(s, e, k), snapping);
            });

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            To(target, duration, tw =>
            {
                float s = target.localPosition.x, e = tw.relative ? s + endValue : endValue;
                return k => { var p = target.localPosition; p.x = Snap(Lerp(s, e, k), snapping); target.localPosition = p; };
            });

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, tw =>
            {
                Vector3 s = target.localScale, e = tw.relative ? s + endValue : endValue;
                return k => target.localScale = Vector3.LerpUnclamped(s, e, k);
            });

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        // Turns each axis the short way round.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, tw =>
            {
                Vector3 s = target.eulerAngles;
                var d = new Vector3(ShortDelta(s.x, endValue.x), ShortDelta(s.y, endValue.y), ShortDelta(s.z, endValue.z));
                return k => target.eulerAngles = s + d * k;
            });

        public static Tweener DOLookAt(this Transform target, Vector3 towards, float duration, AxisConstraint axisConstraint = AxisConstraint.None) =>
            To(target, duration, tw =>
            {
                Vector3 s = target.eulerAngles, dir = towards - target.position;
                float yaw = (float)(Math.Atan2(dir.x, dir.z) * 180.0 / Math.PI);
                float pitch = axisConstraint == AxisConstraint.Y ? s.x
                    : (float)(-Math.Atan2(dir.y, Math.Sqrt(dir.x * dir.x + dir.z * dir.z)) * 180.0 / Math.PI);
                var d = new Vector3(ShortDelta(s.x, pitch), ShortDelta(s.y, yaw), 0f);
                return k => target.eulerAngles = s + d * k;
            });

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            To(target, duration, tw =>
            {
                Vector3 s = target.localScale;
                return k => target.localScale = s + punch * Wave(k, Math.Max(1, vibrato));
            }).SetEase(Ease.Linear);

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f) =>
            To(target, duration, tw =>
            {
                Vector3 s = target.localScale;
                return k => { float w = strength * Wave(k, Math.Max(1, vibrato)); target.localScale = s + new Vector3(w, w, w); };
            }).SetEase(Ease.Linear);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            To(target, duration, tw =>
            {
                Vector2 s = target.anchoredPosition, e = tw.relative ? s + endValue : endValue;
                return k => target.anchoredPosition = Snap(Vector2.LerpUnclamped(s, e, k), snapping);
            });

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            To(target, duration, tw =>
            {
                Vector2 s = target.sizeDelta, e = tw.relative ? s + endValue : endValue;
                return k => target.sizeDelta = Snap(Vector2.LerpUnclamped(s, e, k), snapping);
            });

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
