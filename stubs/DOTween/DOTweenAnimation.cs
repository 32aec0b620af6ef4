// Stand-in for DOTween Pro's DOTweenAnimation (the inspector-configured tween component; the library cannot be had here):
// it builds its tween on its target from its fields (when it awakes, or on demand), targeted at its GameObject, and the
// DO… methods control the tweens of that GameObject, as the library's do. Shakes and camera animations are not built here.
using System;
using DG.Tweening.Core;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public enum DOTweenAnimationType
    {
        None, Move, LocalMove, Rotate, LocalRotate, Scale, Color, Fade, Text, PunchPosition, PunchRotation, PunchScale,
        ShakePosition, ShakeRotation, ShakeScale, CameraAspect, CameraBackgroundColor, CameraFieldOfView, CameraOrthoSize,
        CameraPixelRect, CameraRect, UIWidthHeight, FillAmount
    }

    public enum TargetType
    {
        Unset, Camera, CanvasGroup, Image, Light, RectTransform, Renderer, SpriteRenderer, Rigidbody, Rigidbody2D, Text, Transform,
        tk2dBaseSprite, tk2dTextMesh, TextMeshPro, TextMeshProUGUI
    }

    /// <summary>Base of the animation components: update settings, the events raised by the tween, and the controls.</summary>
    public abstract class ABSAnimationComponent : MonoBehaviour
    {
        public UnityEvent onStart = new UnityEvent(), onPlay = new UnityEvent(), onUpdate = new UnityEvent(), onStepComplete = new UnityEvent(),
            onComplete = new UnityEvent(), onTweenCreated = new UnityEvent(), onRewind = new UnityEvent();
        [NonSerialized] public Tween tween;

        public abstract void DOPlay();
        public abstract void DOPlayBackwards();
        public abstract void DOPlayForward();
        public abstract void DORewind();
        public abstract void DORestart();
        public abstract void DORestart(bool fromHere);
        public abstract void DOComplete();
        public abstract void DOKill();
    }
}

namespace DG.Tweening
{
    public class DOTweenAnimation : ABSAnimationComponent
    {
        public bool targetIsSelf = true;
        public GameObject targetGO;
        public float delay;
        public float duration = 1f;
        public Ease easeType = Ease.OutQuad;
        public AnimationCurve easeCurve;
        public LoopType loopType = LoopType.Restart;
        public int loops = 1;
        public string id = "";
        public bool isRelative;
        public bool isFrom;
        public bool isIndependentUpdate;
        public bool autoKill = true;
        public bool autoGenerate = true;
        public bool isActive = true;
        public Component target;
        public DOTweenAnimationType animationType;
        public TargetType targetType;
        public bool autoPlay = true;
        public bool useTargetAsV3;
        public float endValueFloat;
        public Vector3 endValueV3;
        public Vector2 endValueV2;
        public Color endValueColor = new Color(1f, 1f, 1f, 1f);
        public string endValueString = "";
        public Transform endValueTransform;
        public bool optionalBool0;
        public float optionalFloat0;
        public int optionalInt0;
        public RotateMode optionalRotationMode = RotateMode.Fast;

        [NonSerialized] bool tweenCreated;

        void Awake()
        {
            if (!isActive || !autoGenerate) return;
            if (animationType != DOTweenAnimationType.Move || !useTargetAsV3)
            {
                CreateTween(false, autoPlay);
                tweenCreated = true;
            }
        }

        void Start()
        {
            if (tweenCreated || !isActive || !autoGenerate) return;
            CreateTween(false, autoPlay);
            tweenCreated = true;
        }

        void OnDestroy()
        {
            if (tween != null && tween.active) tween.Kill();
            tween = null;
        }

        /// <summary>The component animated: the set target, else the fitting component of the target object.</summary>
        Component ResolveTarget()
        {
            if (target != null) return target;
            GameObject go = targetIsSelf || targetGO == null ? gameObject : targetGO;
            switch (animationType)
            {
                case DOTweenAnimationType.Color:
                case DOTweenAnimationType.Fade:
                    return (Component)go.GetComponent<Graphic>() ?? (Component)go.GetComponent<CanvasGroup>() ?? go.GetComponent<Renderer>();
                case DOTweenAnimationType.Text:
                    return go.GetComponent<TMP_Text>();
                case DOTweenAnimationType.FillAmount:
                    return go.GetComponent<Image>();
                default:
                    return go.transform;
            }
        }

        public void CreateTween(bool regenerateIfExists = false, bool andPlay = true)
        {
            if (tween != null)
            {
                if (tween.active)
                {
                    if (!regenerateIfExists) return;
                    tween.Kill();
                }
                tween = null;
            }
            Component t = ResolveTarget();
            if (t == null) return;
            Transform tr = t as Transform ?? t.transform;
            RectTransform rt = tr as RectTransform;
            Vector3 v3 = useTargetAsV3 && endValueTransform != null ? endValueTransform.position : endValueV3;
            switch (animationType)
            {
                case DOTweenAnimationType.Move:
                    tween = rt != null && !useTargetAsV3 && (targetType == TargetType.RectTransform || targetType == TargetType.Unset) ? rt.DOAnchorPos3D(v3, duration, optionalBool0) : tr.DOMove(v3, duration, optionalBool0);
                    break;
                case DOTweenAnimationType.LocalMove: tween = tr.DOLocalMove(endValueV3, duration, optionalBool0); break;
                case DOTweenAnimationType.Rotate: tween = tr.DORotate(endValueV3, duration, optionalRotationMode); break;
                case DOTweenAnimationType.LocalRotate: tween = tr.DOLocalRotate(endValueV3, duration, optionalRotationMode); break;
                case DOTweenAnimationType.Scale: tween = tr.DOScale(optionalBool0 ? new Vector3(endValueFloat, endValueFloat, endValueFloat) : endValueV3, duration); break;
                case DOTweenAnimationType.UIWidthHeight:
                    if (rt != null) tween = rt.DOSizeDelta(optionalBool0 ? new Vector2(endValueFloat, endValueFloat) : endValueV2, duration);
                    break;
                case DOTweenAnimationType.Color:
                    if (t is Graphic g) tween = g.DOColor(endValueColor, duration);
                    else if (t is Renderer r) tween = r.material.DOColor(endValueColor, duration);
                    break;
                case DOTweenAnimationType.Fade:
                    if (t is Graphic fg) tween = fg.DOFade(endValueFloat, duration);
                    else if (t is CanvasGroup cg) tween = cg.DOFade(endValueFloat, duration);
                    else if (t is Renderer fr) tween = fr.material.DOFade(endValueFloat, duration);
                    break;
                case DOTweenAnimationType.Text:
                    // Only the end text and duration are passed in this stub, so DOText uses its
                    // default rich-text and scramble settings; DOTween Pro also passes the
                    // component's rich-text flag and scramble options.
                    if (t is TMP_Text text) tween = text.DOText(endValueString, duration);
                    break;
                case DOTweenAnimationType.PunchPosition: tween = tr.DOPunchPosition(endValueV3, duration, optionalInt0, optionalFloat0, optionalBool0); break;
                case DOTweenAnimationType.PunchRotation: tween = tr.DOPunchRotation(endValueV3, duration, optionalInt0, optionalFloat0); break;
                case DOTweenAnimationType.PunchScale: tween = tr.DOPunchScale(endValueV3, duration, optionalInt0, optionalFloat0); break;
                case DOTweenAnimationType.FillAmount:
                    if (t is Image image) tween = image.DOFillAmount(endValueFloat, duration);
                    break;
                default:
                    Debug.LogWarning($"DOTweenAnimation on '{name}': {animationType} is not built by the stand-in.");
                    break;
            }
            if (tween == null) return;

            if (isFrom) ((Tweener)tween).From(isRelative);
            else tween.SetRelative(isRelative);
            Tween created = tween;
            tween.SetTarget(gameObject).SetDelay(delay).SetLoops(loops, loopType).SetAutoKill(autoKill)
                .OnKill(() => { if (tween == created) tween = null; });
            if (easeType == Ease.INTERNAL_Custom && easeCurve != null) tween.SetEase(easeCurve);
            else tween.SetEase(easeType);
            if (!string.IsNullOrEmpty(id)) tween.SetId(id);
            tween.SetUpdate(isIndependentUpdate);
            if (onStart != null) tween.OnStart(onStart.Invoke);
            if (onPlay != null) tween.OnPlay(onPlay.Invoke);
            if (onUpdate != null) tween.OnUpdate(onUpdate.Invoke);
            if (onStepComplete != null) tween.OnStepComplete(onStepComplete.Invoke);
            if (onComplete != null) tween.OnComplete(onComplete.Invoke);
            if (onRewind != null) tween.OnRewind(onRewind.Invoke);
            if (andPlay) tween.Play();
            else tween.Pause();
            onTweenCreated?.Invoke();
        }

        public override void DOPlay() => DOTween.Play(gameObject);
        public override void DOPlayBackwards() => DOTween.PlayBackwards(gameObject);
        public override void DOPlayForward() => DOTween.PlayForward(gameObject);
        public override void DORewind() => DOTween.Rewind(gameObject);
        public override void DORestart() => DORestart(false);
        /// <summary>
        /// fromHere is ignored in this stub, so this is a plain restart; DOTween Pro, when fromHere
        /// is true and the tween is relative, first re-evaluates the end value from the current
        /// position.
        /// </summary>
        public override void DORestart(bool fromHere) => DOTween.Restart(gameObject);
        public override void DOComplete() => DOTween.Complete(gameObject);
        public override void DOKill()
        {
            DOTween.Kill(gameObject);
            tween = null;
        }
    }
}
