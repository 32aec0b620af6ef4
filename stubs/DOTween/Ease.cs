// Stand-in for DOTween's eases (DG.Tweening.Ease; the library cannot be had here): the standard easing equations.
using System;

namespace DG.Tweening
{
    /// <summary>
    /// The stub has no Flash, InFlash, OutFlash or InOutFlash members, which DOTween's Ease enum
    /// has, so code using those eases does not build against it.
    /// </summary>
    public enum Ease
    {
        Unset = 0, Linear = 1, InSine = 2, OutSine = 3, InOutSine = 4, InQuad = 5, OutQuad = 6, InOutQuad = 7,
        InCubic = 8, OutCubic = 9, InOutCubic = 10, InQuart = 11, OutQuart = 12, InOutQuart = 13, InQuint = 14, OutQuint = 15,
        InOutQuint = 16, InExpo = 17, OutExpo = 18, InOutExpo = 19, InCirc = 20, OutCirc = 21, InOutCirc = 22, InElastic = 23,
        OutElastic = 24, InOutElastic = 25, InBack = 26, OutBack = 27, InOutBack = 28, InBounce = 29, OutBounce = 30, InOutBounce = 31,
        INTERNAL_Zero = 37, INTERNAL_Custom = 38
    }

    internal static class EaseManager
    {
        const float PiOver2 = (float)(Math.PI / 2);
        const float TwoPi = (float)(Math.PI * 2);

        /// <summary>The eased fraction (0 at the start, 1 at the end; some eases overshoot) at a time of the duration.</summary>
        internal static float Evaluate(Ease ease, float time, float duration, float overshootOrAmplitude, float period)
        {
            if (duration <= 0f) return 1f;
            float t = time / duration;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * PiOver2);
                case Ease.OutSine: return MathF.Sin(t * PiOver2);
                case Ease.InOutSine: return -0.5f * (MathF.Cos(MathF.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -2f * t * t + 4f * t - 1f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: { if (t < 0.5f) return 4f * t * t * t; float u = 2f * t - 2f; return 0.5f * u * u * u + 1f; }
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return -(u * u * u * u - 1f); }
                case Ease.InOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; float u = t - 1f; return -8f * u * u * u * u + 1f; }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: { float u = t - 1f; return u * u * u * u * u + 1f; }
                case Ease.InOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; float u = 2f * t - 2f; return 0.5f * u * u * u * u * u + 1f; }
                case Ease.InExpo: return time == 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
                case Ease.OutExpo: return time == duration ? 1f : 1f - MathF.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (time == 0f) return 0f;
                    if (time == duration) return 1f;
                    return t < 0.5f ? 0.5f * MathF.Pow(2f, 20f * t - 10f) : 0.5f * (2f - MathF.Pow(2f, -20f * t + 10f));
                case Ease.InCirc: return -(MathF.Sqrt(1f - t * t) - 1f);
                case Ease.OutCirc: { float u = t - 1f; return MathF.Sqrt(1f - u * u); }
                case Ease.InOutCirc: { if (t < 0.5f) return -0.5f * (MathF.Sqrt(1f - 4f * t * t) - 1f); float u = 2f * t - 2f; return 0.5f * (MathF.Sqrt(1f - u * u) + 1f); }
                case Ease.InElastic: return Elastic(t, overshootOrAmplitude, period == 0f ? 0.3f : period, 0);
                case Ease.OutElastic: return Elastic(t, overshootOrAmplitude, period == 0f ? 0.3f : period, 1);
                case Ease.InOutElastic: return Elastic(t, overshootOrAmplitude, period == 0f ? 0.45f : period, 2);
                case Ease.InBack: return t * t * ((overshootOrAmplitude + 1f) * t - overshootOrAmplitude);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((overshootOrAmplitude + 1f) * u + overshootOrAmplitude) + 1f; }
                case Ease.InOutBack:
                {
                    float s = overshootOrAmplitude * 1.525f;
                    float u = t * 2f;
                    if (u < 1f) return 0.5f * (u * u * ((s + 1f) * u - s));
                    u -= 2f;
                    return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
                }
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) * 0.5f : OutBounce(2f * t - 1f) * 0.5f + 0.5f;
                case Ease.INTERNAL_Zero: return 1f;
                // INTERNAL_Custom also lands here and eases as OutQuad in this stub, unlike
                // DOTween, whose Evaluate takes the tween's custom ease function or curve and runs
                // it for that case.
                default: return -t * (t - 2f); // Unset and unknown eases: the default OutQuad.
            }
        }

        static float OutBounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }

        /// <summary>mode 0: in, 1: out, 2: in-out.</summary>
        static float Elastic(float t, float amplitude, float period, int mode)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float s;
            if (amplitude < 1f) { amplitude = 1f; s = period / 4f; }
            else s = period / TwoPi * MathF.Asin(1f / amplitude);
            switch (mode)
            {
                case 0: { float u = t - 1f; return -(amplitude * MathF.Pow(2f, 10f * u) * MathF.Sin((u - s) * TwoPi / period)); }
                case 1: return amplitude * MathF.Pow(2f, -10f * t) * MathF.Sin((t - s) * TwoPi / period) + 1f;
                default:
                {
                    float u = t * 2f - 1f;
                    if (u < 0f) return -0.5f * (amplitude * MathF.Pow(2f, 10f * u) * MathF.Sin((u - s) * TwoPi / period));
                    return amplitude * MathF.Pow(2f, -10f * u) * MathF.Sin((u - s) * TwoPi / period) * 0.5f + 1f;
                }
            }
        }
    }
}
