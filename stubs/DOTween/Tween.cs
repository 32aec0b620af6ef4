// Stand-in for DOTween (DG.Tweening; the library cannot be had here): tweens that really advance with the
// engine's frames (Time.deltaTime; there is no time scale here, so unscaled updates use the same step), interpolate with
// their ease, loop, call their callbacks, and can be paused, rewound, completed and killed. A tween whose target object
// is destroyed is killed silently, as the library's safe mode does.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart = 0, Yoyo = 1, Incremental = 2 }
    public enum RotateMode { Fast = 0, FastBeyond360 = 1, WorldAxisAdd = 2, LocalAxisAdd = 3 }

    /// <summary>Base of tweeners: timing (delay, duration, loops), play state and callbacks.</summary>
    public abstract class Tween
    {
        public object id;
        public string stringId;
        public int intId = -999;
        public object target;
        public float timeScale = 1f;
        public bool isBackwards;
        public bool isIndependentUpdate;
        public TweenCallback onPlay, onPause, onRewind, onUpdate, onStepComplete, onComplete, onKill;

        internal TweenCallback onStart;
        internal bool active = true;
        internal bool isPlaying;
        internal bool isComplete;
        internal bool autoKill = DOTween.defaultAutoKill;
        internal bool isRelative;
        internal bool isFrom;
        internal bool startupDone;
        internal bool playedOnce;
        internal float delay;
        internal float elapsedDelay;
        internal bool delayComplete = true;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = DOTween.defaultLoopType;
        internal Ease easeType = DOTween.defaultEaseType;
        internal Func<float, float> customEase;
        internal float easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
        internal float easePeriod = DOTween.defaultEasePeriod;
        internal float position;
        internal int completedLoops;

        internal bool IsLooping => loops < 0;
        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal float FullPosition => completedLoops * duration + position;

        /// <summary>Reads the start values (once, when the tween first plays after its delay).</summary>
        internal abstract void Startup();

        /// <summary>Shows the tween at this position of the given loop.</summary>
        internal abstract void Render(float loopPosition, int loopIndex, bool loopChanged);

        internal float Evaluate(float time)
        {
            if (customEase != null) return customEase(duration <= 0f ? 1f : time / duration);
            return EaseManager.Evaluate(easeType, time, duration, easeOvershootOrAmplitude, easePeriod);
        }

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        /// <summary>One frame of a tween.</summary>
        internal void Update(float dt)
        {
            if (!active || !isPlaying) return;
            dt *= timeScale;
            if (!delayComplete)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
                delayComplete = true;
            }
            if (!EnsureStarted()) return;
            Goto(isBackwards ? FullPosition - dt : FullPosition + dt, true);
        }

        internal bool EnsureStarted()
        {
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (!playedOnce)
            {
                playedOnce = true;
                onStart?.Invoke();
            }
            return active;
        }

        /// <summary>Moves to a position of the whole tween (all loops): renders, calls the step, update and completion callbacks.</summary>
        internal void Goto(float to, bool fromUpdate)
        {
            if (!active) return;
            if (!startupDone) { startupDone = true; Startup(); }
            float full = FullDuration;
            to = Mathf.Clamp(to, 0f, full);
            int oldLoops = completedLoops;
            int newLoops;
            float newPos;
            if (duration <= 0f)
            {
                newLoops = IsLooping ? 0 : Math.Max(loops, 1) - 1;
                newPos = 0f;
            }
            else
            {
                newLoops = (int)Math.Floor(to / duration);
                newPos = to - newLoops * duration;
                if (!IsLooping && newLoops >= loops) { newLoops = loops - 1; newPos = duration; }
            }
            bool loopChanged = newLoops != oldLoops;
            if (loopChanged && newLoops > oldLoops)
            {
                // Finish the loops passed over, then start the new one.
                Render(duration, oldLoops, false);
                for (int i = oldLoops; i < newLoops; i++) onStepComplete?.Invoke();
            }
            completedLoops = newLoops;
            position = newPos;
            Render(position, completedLoops, loopChanged);
            if (!active) return;
            onUpdate?.Invoke();
            if (!active) return;

            bool reachedEnd = !IsLooping && to >= full;
            if (reachedEnd && !isComplete && (!isBackwards || !fromUpdate))
            {
                isComplete = true;
                isPlaying = false;
                onStepComplete?.Invoke();
                onComplete?.Invoke();
                if (autoKill && fromUpdate) Kill(false);
            }
            else if (to <= 0f && isBackwards && fromUpdate)
            {
                isPlaying = false;
                isComplete = false;
                onRewind?.Invoke();
            }
            else if (!reachedEnd) isComplete = false;
        }

        internal void Kill(bool complete)
        {
            if (!active) return;
            if (complete && !isComplete) Goto(FullDuration, false);
            if (!active) return;
            active = false;
            isPlaying = false;
            DOTween.Remove(this);
            onKill?.Invoke();
        }

        /// <summary>Back to the start, paused (the delay starts over).</summary>
        internal void Rewind(bool includeDelay)
        {
            if (!active) return;
            bool wasAtStart = FullPosition <= 0f && (!includeDelay || elapsedDelay <= 0f);
            isPlaying = false;
            isComplete = false;
            if (includeDelay) { elapsedDelay = 0f; delayComplete = delay <= 0f; }
            if (startupDone)
            {
                completedLoops = 0;
                position = 0f;
                Render(0f, 0, true);
            }
            if (!wasAtStart) onRewind?.Invoke();
        }

        internal void SetPlaying(bool play)
        {
            if (!active || isPlaying == play) return;
            isPlaying = play;
            if (play) onPlay?.Invoke();
            else onPause?.Invoke();
        }
    }

    /// <summary>A tween that changes one value from its start to its end.</summary>
    public abstract class Tweener : Tween
    {
        /// <summary>Starts again from the current value towards the new end (or from the new start, when asked).</summary>
        public abstract Tweener ChangeEndValue(object newEndValue, bool snapStartValue);
    }

    /// <summary>A tweener over a value read with a getter and written with a setter.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly Core.DOGetter<T> getter;
        readonly Core.DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, T> add;
        readonly Func<T, T, T> subtract;
        internal T startValue, endValue;
        T from;
        bool hasFrom;

        internal ValueTweener(Core.DOGetter<T> getter, Core.DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, T> subtract)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = Math.Max(0f, duration);
            this.lerp = lerp;
            this.add = add;
            this.subtract = subtract;
        }

        /// <summary>From: the end value becomes the start, the current value the end; the value jumps there at once.</summary>
        internal void SetFrom(bool relative)
        {
            isFrom = true;
            T current = getter();
            T start = relative ? add(current, endValue) : endValue;
            from = start;
            hasFrom = true;
            endValue = current;
            isRelative = false;
            startupDone = true;
            startValue = start;
            setter(start);
        }

        internal override void Startup()
        {
            if (hasFrom) return;
            startValue = getter();
            if (isRelative) endValue = add(startValue, endValue);
        }

        internal override void Render(float loopPosition, int loopIndex, bool loopChanged)
        {
            if (TargetDestroyed) { Kill(false); return; }
            float t = loopPosition;
            if (loopType == LoopType.Yoyo && loopIndex % 2 == 1) t = duration - t;
            float eased = duration <= 0f ? 1f : Evaluate(t);
            T s = startValue, e = endValue;
            if (loopType == LoopType.Incremental && loopIndex > 0)
            {
                T change = subtract(endValue, startValue);
                for (int i = 0; i < loopIndex; i++) { s = add(s, change); e = add(e, change); }
            }
            setter(lerp(s, e, eased));
        }

        public override Tweener ChangeEndValue(object newEndValue, bool snapStartValue)
        {
            endValue = (T)newEndValue;
            if (snapStartValue || !startupDone) startValue = getter();
            startupDone = true;
            completedLoops = 0;
            position = 0f;
            isComplete = false;
            return this;
        }
    }

    /// <summary>A tweener through a list of points relative to the start value (punches and shakes), each segment eased out.</summary>
    internal sealed class PathTweener : Tweener
    {
        readonly Core.DOGetter<Vector3> getter;
        readonly Core.DOSetter<Vector3> setter;
        readonly Vector3[] offsets;
        readonly float[] durations;
        Vector3 startValue;

        internal PathTweener(Core.DOGetter<Vector3> getter, Core.DOSetter<Vector3> setter, Vector3[] offsets, float[] durations, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.offsets = offsets;
            this.durations = durations;
            this.duration = Math.Max(0f, duration);
            easeType = Ease.OutQuad;
        }

        internal override void Startup() => startValue = getter();

        internal override void Render(float loopPosition, int loopIndex, bool loopChanged)
        {
            if (TargetDestroyed) { Kill(false); return; }
            float t = loopType == LoopType.Yoyo && loopIndex % 2 == 1 ? duration - loopPosition : loopPosition;
            Vector3 previous = Vector3.zero;
            for (int i = 0; i < offsets.Length; i++)
            {
                if (t <= durations[i] || i == offsets.Length - 1)
                {
                    float segment = durations[i] <= 0f ? 1f : Mathf.Clamp01(t / durations[i]);
                    float eased = EaseManager.Evaluate(easeType, segment, 1f, easeOvershootOrAmplitude, easePeriod);
                    setter(startValue + Vector3.LerpUnclamped(previous, offsets[i], eased));
                    return;
                }
                t -= durations[i];
                previous = offsets[i];
            }
        }

        public override Tweener ChangeEndValue(object newEndValue, bool snapStartValue) => this;
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}
