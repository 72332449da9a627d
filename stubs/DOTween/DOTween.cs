// Stand-in for DOTween (DG.Tweening): a working tween engine driven by UnityEngine.Player.TweenUpdate.
// Tweens move their value to the end over the duration (scaled time), loop, run OnComplete,
// and are killed when their target Object is destroyed or the world is reset.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        // Power and sine eases are shaped; the others run linear.
        public static float Evaluate(Ease ease, float t)
        {
            if (ease >= Ease.InSine && ease <= Ease.InOutSine)
            {
                if (ease == Ease.InSine) return 1f - (float)Math.Cos(t * Math.PI / 2);
                if (ease == Ease.OutSine) return (float)Math.Sin(t * Math.PI / 2);
                return (float)(1 - Math.Cos(t * Math.PI)) / 2f;
            }
            if (ease < Ease.InQuad || ease > Ease.InOutQuint) return t;
            int k = (int)ease - (int)Ease.InQuad, p = k / 3 + 2;
            switch (k % 3)
            {
                case 0: return (float)Math.Pow(t, p);
                case 1: return 1f - (float)Math.Pow(1 - t, p);
                default: return t < 0.5f ? (float)Math.Pow(2 * t, p) / 2f : 1f - (float)Math.Pow(2 - 2 * t, p) / 2f;
            }
        }
    }
}

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash
    }

    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal float duration, elapsed;
        internal int loops = 1, loopsDone;
        internal Ease ease = Ease.OutQuad;
        internal object target;
        internal TweenCallback onComplete;
        internal bool active = true, started, nested;

        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        internal abstract void Goto(float time);

        internal void Step(float dt)
        {
            if (TargetGone) { active = false; return; }
            elapsed += dt;
            while (true)
            {
                if (elapsed < duration - 1e-5f) { Goto(elapsed); return; }
                if (loops == -1 || ++loopsDone < loops)
                {
                    if (duration <= 0f) { Goto(duration); return; }
                    elapsed = Math.Max(0f, elapsed - duration);
                    continue;
                }
                Goto(duration);
                active = false;
                onComplete?.Invoke();
                return;
            }
        }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) { Goto(duration); onComplete?.Invoke(); }
            active = false;
        }
    }

    public class Tweener : Tween
    {
        readonly Func<Action<float>> begin;
        Action<float> apply;

        internal Tweener(object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
        }

        internal override void Goto(float time)
        {
            if (!started) { started = true; apply = begin(); }
            apply(EaseManager.Evaluate(ease, duration > 0f ? Math.Min(time / duration, 1f) : 1f));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(Tween t, float at)> items = new List<(Tween, float)>();
        readonly HashSet<Tween> finished = new HashSet<Tween>();
        float lastStart;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) => Insert(duration, t);

        public Sequence Join(Tween t) => Insert(lastStart, t);

        Sequence Insert(float at, Tween t)
        {
            t.nested = true;
            items.Add((t, at));
            lastStart = at;
            duration = Math.Max(duration, at + t.duration);
            return this;
        }

        /// <summary>
        /// The sequence's own ease is never read, so SetEase on a Sequence has no effect here,
        /// unlike DOTween, which eases the whole sequence.
        /// </summary>
        internal override void Goto(float time)
        {
            foreach (var (t, at) in items)
            {
                // Nested tweens in finished are also skipped on later loops, so a looping sequence
                // does not play them again, unlike DOTween, which replays every loop.
                if (time < at || !t.active || finished.Contains(t)) continue;
                if (t.TargetGone) { t.active = false; continue; }
                float local = time - at;
                t.Goto(Math.Min(local, t.duration));
                if (local >= t.duration) { finished.Add(t); t.onComplete?.Invoke(); }
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            Player.TweenUpdate += Update;
            Player.OnReset += () => KillAll();
        }

        internal static T Add<T>(T t) where T : Tween
        {
            tweens.Add(t);
            return t;
        }

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in tweens.ToArray())
                if (t.active && !t.nested)
                    try { t.Step(dt); } catch (Exception e) { t.active = false; Debug.LogException(e); }
            tweens.RemoveAll(t => !t.active || t.nested);
        }

        public static int KillAll(bool complete = false)
        {
            var all = tweens.ToArray();
            tweens.Clear();
            foreach (var t in all) t.Kill(complete);
            return all.Length;
        }

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => Add(new Tweener(null, duration, () =>
            {
                int s = getter();
                return k => setter((int)Math.Round(s + (endValue - s) * (double)k));
            }));

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Add(new Tweener(null, duration, () =>
            {
                float s = getter();
                return k => setter(s + (endValue - s) * k);
            }));
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

        /// <summary>
        /// The overshoot is ignored here, whereas DOTween uses it for the Back, Elastic and Flash
        /// eases.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.ease = ease; return t; }

        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static Vector3 Lerp(Vector3 a, Vector3 b, float k) => a + (b - a) * k;

        static Tweener Vec(Transform tr, float d, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end)
            => DOTween.Add(new Tweener(tr, d, () =>
            {
                Vector3 s = get(), e = end(s);
                return k => set(Lerp(s, e, k));
            }));

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration)
            => Vec(t, duration, () => t.position, v => t.position = v, s => endValue);

        public static Tweener DOMoveX(this Transform t, float endValue, float duration)
            => Vec(t, duration, () => t.position, v => { var p = t.position; p.x = v.x; t.position = p; }, s => new Vector3(endValue, s.y, s.z));

        public static Tweener DOMoveY(this Transform t, float endValue, float duration)
            => Vec(t, duration, () => t.position, v => { var p = t.position; p.y = v.y; t.position = p; }, s => new Vector3(s.x, endValue, s.z));

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration)
            => Vec(t, duration, () => t.localPosition, v => t.localPosition = v, s => endValue);

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration)
            => Vec(t, duration, () => t.localPosition, v => { var p = t.localPosition; p.x = v.x; t.localPosition = p; }, s => new Vector3(endValue, s.y, s.z));

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration)
            => Vec(t, duration, () => t.localPosition, v => { var p = t.localPosition; p.y = v.y; t.localPosition = p; }, s => new Vector3(s.x, endValue, s.z));

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
            => Vec(t, duration, () => t.localScale, v => t.localScale = v, s => endValue);

        // Shakes around the start scale, fading out, and ends where it began.
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => DOTween.Add(new Tweener(t, duration, () =>
            {
                Vector3 s = t.localScale;
                // Elasticity is ignored here, while DOTween uses it to set how far the shake goes
                // back past the start scale.
                return k => t.localScale = s + punch * ((1f - k) * (float)Math.Sin(k * Math.PI * Math.Max(1, vibrato)));
            }).SetEase(Ease.Linear));

        // Moves along the waypoints (starting from the current local position) at constant speed.
        public static Tweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
            => DOTween.Add(new Tweener(t, duration, () =>
            {
                // pathType, pathMode and resolution are ignored, so a CatmullRom path runs along
                // straight segments, unlike DOTween, which curves it through the waypoints.
                var pts = new List<Vector3> { t.localPosition };
                pts.AddRange(path);
                if (pts.Count < 2) return k => { };
                var len = new float[pts.Count];
                for (int i = 1; i < pts.Count; i++) len[i] = len[i - 1] + (pts[i] - pts[i - 1]).magnitude;
                return k =>
                {
                    float d = k * len[len.Length - 1];
                    int i = 1;
                    while (i < pts.Count - 1 && len[i] < d) i++;
                    float seg = len[i] - len[i - 1];
                    t.localPosition = seg > 0f ? Lerp(pts[i - 1], pts[i], (d - len[i - 1]) / seg) : pts[i];
                };
            }));
    }
}
