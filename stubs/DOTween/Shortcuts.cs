// Stand-in for DOTween's shortcut extension methods (DG.Tweening; the library cannot be had here): tweens on transforms,
// rect transforms, materials, UI graphics, canvas groups and texts, targeted at that object.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static T On<T>(T t, object target) where T : Tween { t.target = target; return t; }

        // ---------------------------------------------------------------- Transform

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => target.position, v => target.position = Snap(v, snapping), endValue, duration), target);




        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => target.localPosition, v => target.localPosition = Snap(v, snapping), endValue, duration), target);



        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => On(DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration), target);



        /// <summary>Rotates to the Euler angles (the short way with Fast; all the way round with the other modes).</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotation(target, endValue, duration, mode, false);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotation(target, endValue, duration, mode, true);

        static Tweener Rotation(Transform target, Vector3 endValue, float duration, RotateMode mode, bool local)
        {
            if (mode == RotateMode.Fast)
                return On(DOTween.Create(() => local ? target.localRotation : target.rotation, q => { if (local) target.localRotation = q; else target.rotation = q; },
                    Quaternion.Euler(endValue), duration, Quaternion.Slerp, (a, b) => a * b, (a, b) => Quaternion.Inverse(b) * a), target);
            Tweener t = DOTween.To(() => local ? target.localEulerAngles : target.eulerAngles, v =>
            {
                if (local) target.localEulerAngles = v; else target.eulerAngles = v;
            }, endValue, duration);
            // WorldAxisAdd and LocalAxisAdd both just add endValue to the Euler angles here, so
            // they act the same, unlike DOTween, which turns the transform around world axes for
            // the one and local axes for the other.
            if (mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd) t.SetRelative(true);
            return On(t, target);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => On(DOTween.Punch(() => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity), target);

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
            => On(DOTween.Punch(() => target.localPosition, v => target.localPosition = Snap(v, snapping), punch, duration, vibrato, elasticity), target);

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => On(DOTween.Punch(() => target.localEulerAngles, v => target.localEulerAngles = v, punch, duration, vibrato, elasticity), target);

        // ---------------------------------------------------------------- RectTransform




        public static Tweener DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => target.anchoredPosition3D, v => target.anchoredPosition3D = Snap(v, snapping), endValue, duration), target);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => On(DOTween.To(() => target.sizeDelta, v => target.sizeDelta = Snap(v, snapping), endValue, duration), target);

        // ---------------------------------------------------------------- Material

        public static Tweener DOColor(this Material target, Color endValue, float duration)
            => On(DOTween.To(() => target.color, v => target.color = v, endValue, duration), target);


        public static Tweener DOFade(this Material target, float endValue, float duration)
            => On(DOTween.ToAlpha(() => target.color, v => target.color = v, endValue, duration), target);


        // ---------------------------------------------------------------- UI

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => On(DOTween.To(() => target.color, v => target.color = v, endValue, duration), target);

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => On(DOTween.ToAlpha(() => target.color, v => target.color = v, endValue, duration), target);

        /// <summary>Between 0 and 1.</summary>
        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
            => On(DOTween.To(() => target.fillAmount, v => target.fillAmount = v, Mathf.Clamp01(endValue), duration), target);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => On(DOTween.To(() => target.alpha, v => target.alpha = v, endValue, duration), target);


        /// <summary>Writes the text in, character by character.</summary>
        public static Tweener DOText(this TMP_Text target, string endValue, float duration)
        {
            int shown = 0;
            // Every character counts, so rich-text tags show up partly written while the text
            // types in; DOTween's TextMesh Pro DOText takes a richTextEnabled argument, true by
            // default, that writes tags whole.
            Tweener t = DOTween.To(() => shown, v => { shown = v; target.text = endValue.Substring(0, System.Math.Clamp(v, 0, endValue.Length)); }, endValue.Length, duration);
            t.SetEase(Ease.Linear);
            return On(t, target);
        }

        static Vector2 Snap(Vector2 v, bool snapping) => snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v;
        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
    }
}
