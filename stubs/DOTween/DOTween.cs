// Stand-in for DOTween's entry points and extension methods (DG.Tweening; the library cannot be had here): creating
// tweens, their settings and controls, and the shortcuts on engine objects. Tweens run from the engine's
// frame (Engine.AfterUpdate, right after the scripts' Update).
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;
        public static float defaultEasePeriod = 0f;
        public static bool defaultAutoKill = true;
        public static LoopType defaultLoopType = LoopType.Restart;
        public static float timeScale = 1f;

        static readonly List<Tween> tweens = new List<Tween>();
        static int maxTweeners = 200, maxSequences = 50;

        static DOTween()
        {
            Engine.AfterUpdate += Update;
            Engine.Resetting += () => Clear();
        }

        /// <summary>The capacities the library would reserve; here the list simply grows.</summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
            maxTweeners = tweenersCapacity;
            maxSequences = sequencesCapacity;
        }

        internal static void Add(Tween t)
        {
            t.isPlaying = true;
            tweens.Add(t);
        }

        internal static void Remove(Tween t) => tweens.Remove(t);

        static void Update()
        {
            float dt = Time.deltaTime * timeScale;
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active) { tweens.Remove(t); continue; }
                if (t.TargetDestroyed) { t.active = false; t.isPlaying = false; tweens.Remove(t); continue; }
                try { t.Update(dt); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static IEnumerable<Tween> Matching(object targetOrId) => tweens.Where(t => t.active && targetOrId != null && (Equals(t.target, targetOrId) || Equals(t.id, targetOrId) || Equals(t.stringId, targetOrId) || (targetOrId is int i && t.intId == i))).ToList();

        /// <summary>Kills every tween (no callbacks) and forgets them.</summary>
        public static void Clear(bool destroy = false)
        {
            foreach (Tween t in tweens.ToArray()) { t.active = false; t.isPlaying = false; }
            tweens.Clear();
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            List<Tween> found = Matching(targetOrId).ToList();
            foreach (Tween t in found) t.Kill(complete);
            return found.Count;
        }

        public static int Play(object targetOrId) { var f = Matching(targetOrId).ToList(); foreach (Tween t in f) t.Play(); return f.Count; }
        public static int Restart(object targetOrId, bool includeDelay = true) { var f = Matching(targetOrId).ToList(); foreach (Tween t in f) t.Restart(includeDelay); return f.Count; }
        public static int Rewind(object targetOrId, bool includeDelay = true) { var f = Matching(targetOrId).ToList(); foreach (Tween t in f) t.Rewind(includeDelay); return f.Count; }
        public static int PlayForward(object targetOrId) { var f = Matching(targetOrId).ToList(); foreach (Tween t in f) t.PlayForward(); return f.Count; }
        public static int PlayBackwards(object targetOrId) { var f = Matching(targetOrId).ToList(); foreach (Tween t in f) t.PlayBackwards(); return f.Count; }

        public static int Complete(object targetOrId, bool withCallbacks = false)
        {
            List<Tween> found = Matching(targetOrId).ToList();
            foreach (Tween t in found) t.Complete();
            return found.Count;
        }

        internal static Tweener Create<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, T> subtract)
        {
            var t = new ValueTweener<T>(getter, setter, endValue, duration, lerp, add, subtract);
            Add(t);
            return t;
        }

        internal static Tweener Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            // The strength swings back and forth, smaller each time, and ends where it started.
            int iterations = Math.Max(2, (int)(vibrato * duration));
            float decay = punch.magnitude / iterations;
            var offsets = new Vector3[iterations];
            var durations = new float[iterations];
            float sum = 0f;
            for (int i = 0; i < iterations; i++)
            {
                float d = duration * ((i + 1) / (float)iterations);
                sum += d;
                durations[i] = d;
            }
            for (int i = 0; i < iterations; i++) durations[i] *= duration / sum;
            Vector3 strength = punch;
            for (int i = 0; i < iterations - 1; i++)
            {
                if (i == 0) offsets[i] = strength;
                else if (i % 2 != 0) offsets[i] = -ClampLength(strength, strength.magnitude * Mathf.Clamp01(elasticity));
                else offsets[i] = ClampLength(strength, strength.magnitude * Mathf.Clamp01(elasticity));
                strength -= strength.normalized * decay;
            }
            offsets[iterations - 1] = Vector3.zero;
            var tweener = new PathTweener(getter, setter, offsets, durations, duration);
            Add(tweener);
            return tweener;
        }

        static Vector3 ClampLength(Vector3 v, float max) => v.sqrMagnitude > max * max ? v.normalized * max : v;

        static float LerpF(float a, float b, float t) => a + (b - a) * t;
        static Color LerpC(Color a, Color b, float t) => new Color(LerpF(a.r, b.r, t), LerpF(a.g, b.g, t), LerpF(a.b, b.b, t), LerpF(a.a, b.a, t));

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Create(getter, setter, endValue, duration, LerpF, (a, b) => a + b, (a, b) => a - b);

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => Create(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t), (a, b) => a + b, (a, b) => a - b);

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => Create(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => a - b);

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => Create(getter, setter, endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b, (a, b) => a - b);

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => Create(getter, setter, endValue, duration, LerpC, (a, b) => a + b, (a, b) => a - b);

        /// <summary>Tweens only the alpha of a colour.</summary>
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
            => Create(() => getter().a, a => { Color c = getter(); c.a = a; setter(c); }, endValue, duration, LerpF, (a, b) => a + b, (a, b) => a - b);

        internal static Func<float, float> CurveEase(AnimationCurve curve) => t => curve.Evaluate(t);
    }

    /// <summary>Settings and callbacks, chained on a tween when it is made.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null && t.active) { t.easeType = ease; t.customEase = null; } return t; }
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { if (t != null && t.active && animCurve != null) { t.easeType = Ease.INTERNAL_Custom; t.customEase = DOTween.CurveEase(animCurve); } return t; }

        /// <summary>Ignored once the tween has started, as in the library.</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.active || t.startupDone) return t;
            t.delay = delay;
            t.elapsedDelay = 0f;
            t.delayComplete = delay <= 0f;
            return t;
        }

        /// <summary>
        /// A loop count below -1 is stored as given in this stub, while DOTween turns it into -1
        /// (infinite loops); only 0 is changed here, to 1, as the library also does.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { if (t != null && t.active && !t.startupDone) { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; } return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { if (t != null && t.active) t.autoKill = autoKillOnCompletion; return t; }
        public static T SetId<T>(this T t, string stringId) where T : Tween { if (t != null && t.active) t.stringId = stringId; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null && t.active) t.target = target; return t; }
        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween { if (t != null && t.active && !t.startupDone) t.isRelative = isRelative; return t; }

        /// <summary>isIndependentUpdate: unaffected by the time scale (there is none here, so the step is the same).</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null && t.active) t.isIndependentUpdate = isIndependentUpdate; return t; }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onPlay = action; return t; }
        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onRewind = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onKill = action; return t; }

        /// <summary>Plays from the given end value to the current one.</summary>
        public static T From<T>(this T t, bool isRelative) where T : Tweener
        {
            if (t == null || !t.active || t.startupDone) return t;
            switch ((Tweener)t)
            {
                case ValueTweener<float> f: f.SetFrom(isRelative); break;
                case ValueTweener<int> i: i.SetFrom(isRelative); break;
                case ValueTweener<Vector2> v2: v2.SetFrom(isRelative); break;
                case ValueTweener<Vector3> v3: v3.SetFrom(isRelative); break;
                case ValueTweener<Color> c: c.SetFrom(isRelative); break;
            }
            return t;
        }
    }

    /// <summary>Controlling a tween after it was made.</summary>
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) { if (t != null) t.Kill(complete); }

        public static T Play<T>(this T t) where T : Tween { if (t != null && t.active) t.SetPlaying(true); return t; }
        public static T Pause<T>(this T t) where T : Tween { if (t != null && t.active) t.SetPlaying(false); return t; }

        public static void PlayForward(this Tween t)
        {
            if (t == null || !t.active) return;
            t.isBackwards = false;
            if (!t.isComplete) t.SetPlaying(true);
        }

        public static void PlayBackwards(this Tween t)
        {
            if (t == null || !t.active) return;
            t.isBackwards = true;
            if (t.FullPosition > 0f) { t.isComplete = false; t.SetPlaying(true); }
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (t == null || !t.active) return;
            if (changeDelayTo >= 0f) t.delay = changeDelayTo;
            t.Rewind(includeDelay);
            t.isBackwards = false;
            t.SetPlaying(true);
        }

        /// <summary>Jumps to the end: the final values and the completion callbacks.</summary>
        public static void Complete(this Tween t)
        {
            if (t == null || !t.active || t.IsLooping) return;
            t.EnsureStarted();
            t.isBackwards = false;
            t.Goto(t.FullDuration, true);
        }
    }
}
