// Stands in for DOTween's Ease (DG.Tweening): the ease types the code names and their curves.
using System;

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, OutQuad, InExpo, OutBack, InBounce }

    internal static class Easing
    {
        internal static float Evaluate(Ease ease, float k, float overshoot)
        {
            if (k <= 0f) return 0f;
            if (k >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear: return k;
                case Ease.InExpo: return (float)Math.Pow(2, 10 * (k - 1));
                case Ease.OutBack: { float u = k - 1f; return 1f + (overshoot + 1f) * u * u * u + overshoot * u * u; }
                case Ease.InBounce: return 1f - OutBounce(1f - k);
                default: return 1f - (1f - k) * (1f - k);
            }
        }

        static float OutBounce(float k)
        {
            if (k < 1f / 2.75f) return 7.5625f * k * k;
            if (k < 2f / 2.75f) { k -= 1.5f / 2.75f; return 7.5625f * k * k + 0.75f; }
            if (k < 2.5f / 2.75f) { k -= 2.25f / 2.75f; return 7.5625f * k * k + 0.9375f; }
            k -= 2.625f / 2.75f;
            return 7.5625f * k * k + 0.984375f;
        }
    }
}
