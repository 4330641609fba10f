// Stands in for DOTween's UI shortcuts (DG.Tweening): DOColor and DOFade on UI graphics and canvas groups.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensionsUI
    {
        static Color Lerp(Color a, Color b, float k) => new Color(ShortcutExtensions.Lerp(a.r, b.r, k), ShortcutExtensions.Lerp(a.g, b.g, k), ShortcutExtensions.Lerp(a.b, b.b, k), ShortcutExtensions.Lerp(a.a, b.a, k));

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            ShortcutExtensions.To(target, duration, tw =>
            {
                Color s = target.color;
                return k => target.color = Lerp(s, endValue, k);
            });

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            ShortcutExtensions.To(target, duration, tw =>
            {
                float s = target.color.a;
                return k => { var c = target.color; c.a = ShortcutExtensions.Lerp(s, endValue, k); target.color = c; };
            });

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            ShortcutExtensions.To(target, duration, tw =>
            {
                float s = target.alpha;
                return k => target.alpha = ShortcutExtensions.Lerp(s, endValue, k);
            });
    }
}
