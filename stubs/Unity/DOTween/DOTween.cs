// Stand-in for DOTween (not its code): tweens interpolate in the frame loop; a Sequence plays its
// inserted tweens together and completes after its longest one.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

namespace DG.Tweening
{
    public enum Ease { Linear, OutQuad }

    public abstract class Tween
    {
        internal float delay;
        internal float elapsed;
        internal bool playing;
        internal bool killed;
        internal bool autoKill = true;
        internal Sequence parent;
        Action onComplete;

        internal abstract float FullDuration { get; }

        internal void SetCompleteCallback(Action action) => onComplete = action;

        /// <summary>Moves the tween to elapsed seconds; true once it is at its end.</summary>
        internal abstract bool Goto(float time);

        internal void Finish()
        {
            playing = false;
            if (autoKill) killed = true;
            onComplete?.Invoke();
        }

        /// <summary>
        /// Here the result includes the delay, and includeLoops is ignored because there are no
        /// loops. DOTween leaves the delay out, so a 1 s tween with SetDelay(0.5f) gives 1.5 here
        /// and 1 in DOTween.
        /// </summary>
        public float Duration(bool includeLoops = true) => FullDuration;

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete)
            {
                Goto(FullDuration);
                onComplete?.Invoke();
            }
            killed = true;
            playing = false;
        }
    }

    public abstract class Tweener : Tween
    {
        internal float duration;
        internal Ease ease = Ease.OutQuad;

        internal override float FullDuration => delay + duration;

        internal override bool Goto(float time)
        {
            float t = time - delay;
            if (t < 0) return false;
            float p = duration <= 0 ? 1 : Mathf.Clamp(t / duration, 0, 1);
            Apply(Eased(p));
            return p >= 1;
        }

        float Eased(float p) => ease == Ease.OutQuad ? 1 - (1 - p) * (1 - p) : p;

        internal abstract void Apply(float p);
    }

    sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly T end;
        bool started;
        T start;

        internal ValueTweener(Func<T> getter, Action<T> setter, Func<T, T, float, T> lerp, T end, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.lerp = lerp;
            this.end = end;
            this.duration = duration;
        }

        internal override void Apply(float p)
        {
            if (!started)
            {
                started = true;
                start = getter();
            }
            setter(lerp(start, end, p));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> children = new List<(float, Tween)>();

        internal override float FullDuration => children.Count == 0 ? 0 : children.Max(c => c.at + c.tween.FullDuration);

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null) return this;
            DOTween.Unschedule(t);
            t.parent = this;
            children.Add((atPosition, t));
            return this;
        }

        internal override bool Goto(float time)
        {
            bool allDone = true;
            foreach (var (at, tween) in children)
                if (!tween.killed && time >= at && !tween.Goto(time - at)) allDone = false;
                else if (time < at) allDone = false;
            return allDone && time >= FullDuration;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> active = new List<Tween>();
        static bool serviceAdded;

        public static Sequence Sequence() => Schedule(new Sequence());

        internal static T Schedule<T>(T tween) where T : Tween
        {
            if (!serviceAdded)
            {
                serviceAdded = true;
                Engine.AddFrameService(Update);
            }
            tween.playing = true;
            active.Add(tween);
            return tween;
        }

        internal static void Unschedule(Tween tween) => active.Remove(tween);

        /// <summary>Every playing tween moves on by the frame's time; an empty Sequence completes on the next frame.</summary>
        static void Update()
        {
            foreach (Tween tween in active.ToList())
            {
                if (tween.killed) { active.Remove(tween); continue; }
                if (!tween.playing) continue;
                tween.elapsed += Time.deltaTime;
                if (tween.Goto(tween.elapsed))
                {
                    active.Remove(tween);
                    tween.Finish();
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }

        public static T SetEase<T>(this T t, Ease ease) where T : Tweener { t.ease = ease; return t; }

        public static T SetAutoKill<T>(this T t, bool autoKill) where T : Tween { t.autoKill = autoKill; return t; }

        public static T OnComplete<T>(this T t, Action action) where T : Tween { t.SetCompleteCallback(action); return t; }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t.killed || t.parent != null) return t;
            DOTween.Unschedule(t);
            DOTween.Schedule(t);
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener Make<T>(Func<T> getter, Action<T> setter, Func<T, T, float, T> lerp, T end, float duration)
        {
            return DOTween.Schedule(new ValueTweener<T>(getter, setter, lerp, end, duration));
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Make(() => target.alpha, v => target.alpha = v, (a, b, p) => a + (b - a) * p, endValue, duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Make(() => target.color.a, v => { Color c = target.color; c.a = v; target.color = c; }, (a, b, p) => a + (b - a) * p, endValue, duration);
        }

        /// <summary>
        /// snapping is ignored here and in DOSizeDelta, whereas DOTween rounds each value to whole
        /// numbers when it is true.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(() => target.anchoredPosition, v => target.anchoredPosition = v, Vector2.Lerp, endValue, duration);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(() => target.sizeDelta, v => target.sizeDelta = v, Vector2.Lerp, endValue, duration);
        }

        /// <summary>
        /// Euler angles are lerped component by component, so going from 350 to 10 degrees sweeps
        /// back through 180. DOTween's default rotate mode takes the 20-degree shortest way.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return Make(() => target.eulerAngles, v => target.eulerAngles = v, Vector3.Lerp, endValue, duration);
        }
    }
}
