// Small working replacement for DOTween (DG.Tweening; not a NuGet package): the tweens, sequences
// and shortcuts the game calls. Values really move over game time (Engine.Step advances them);
// a tween starts on the next update after its delay, takes its start value then, and calls
// OnStart, OnUpdate and OnComplete as it runs; a tween whose target is destroyed is dropped. A
// sequence takes Append/Join/Insert/AppendCallback until it starts, then plays its parts on one
// timeline. An exception in a callback is logged and drops that tween.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad, InCubic, OutBack }

    public abstract class Tween
    {
        internal float delay;
        internal float duration;
        internal float elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onStart, onUpdate, onComplete;
        internal UnityEngine.Object target;
        internal bool started, completed, killed, nested;

        public void Kill(bool complete = false)
        {
            if (killed || completed) return;
            // Kill(true) moves the tween to its end value but marks it killed without calling
            // Finish, so OnComplete never fires; DOTween completes the tween first and calls its
            // OnComplete.
            if (complete) Goto(duration);
            killed = true;
        }

        /// <summary>Advances by dt; true once the tween is over (done or dropped).</summary>
        internal bool Update(float dt)
        {
            if (killed) return true;
            if (target is object && target == null) { killed = true; return true; }
            if (!started)
            {
                if (delay > 0f)
                {
                    delay -= dt;
                    if (delay > 0f) return false;
                    dt = -delay;
                }
                Begin();
            }
            elapsed = Math.Min(duration, elapsed + dt);
            Goto(elapsed);
            if (elapsed < duration) return killed;
            Finish();
            return true;
        }

        internal void Begin()
        {
            started = true;
            Startup();
            onStart?.Invoke();
        }

        internal void Finish()
        {
            if (completed || killed) return;
            completed = true;
            onComplete?.Invoke();
        }

        /// <summary>Puts the tween at local time t (0..duration).</summary>
        internal void Goto(float t)
        {
            if (target is object && target == null) killed = true;
            if (killed) return;
            if (!started) Begin();
            Apply(duration <= 0f ? 1f : Eval(ease, Mathf.Clamp01(t / duration)));
            onUpdate?.Invoke();
        }

        protected virtual void Startup() { }

        protected virtual void Apply(float progress) { }

        static float Eval(Ease e, float t)
        {
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 2) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutBack:
                    const float c1 = 1.70158f, c3 = c1 + 1f;
                    return 1f + c3 * (float)Math.Pow(t - 1f, 3) + c1 * (float)Math.Pow(t - 1f, 2);
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    /// <summary>A tween of one value from where it stands at start to an end value.</summary>
    public class Tweener : Tween
    {
        readonly Func<float, Action<float>> plan;
        Action<float> apply;

        internal Tweener(UnityEngine.Object target, float duration, Func<float, Action<float>> plan)
        {
            this.target = target;
            this.duration = duration;
            this.plan = plan;
            DOTween.Add(this);
        }

        protected override void Startup() { apply = plan(0f); }

        protected override void Apply(float progress) { apply(progress); }
    }

    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> parts = new List<KeyValuePair<float, Tween>>();
        readonly List<KeyValuePair<float, TweenCallback>> callbacks = new List<KeyValuePair<float, TweenCallback>>();
        float lastStart;

        internal Sequence()
        {
            ease = Ease.Linear;
            DOTween.Add(this);
        }

        internal Sequence Add(float at, Tween t)
        {
            if (started || t == null) return this;
            t.nested = true;
            DOTween.Remove(t);
            parts.Add(new KeyValuePair<float, Tween>(at, t));
            lastStart = at;
            duration = Math.Max(duration, at + t.delay + t.duration);
            return this;
        }

        public Sequence Append(Tween t) { return Add(duration, t); }

        public Sequence Join(Tween t) { return Add(lastStart, t); }

        public Sequence Insert(float atPosition, Tween t) { return Add(atPosition, t); }

        public Sequence AppendCallback(TweenCallback callback)
        {
            if (!started) callbacks.Add(new KeyValuePair<float, TweenCallback>(duration, callback));
            return this;
        }

        protected override void Apply(float progress)
        {
            float now = progress * duration;
            foreach (KeyValuePair<float, Tween> p in parts.ToArray())
            {
                Tween t = p.Value;
                float local = now - p.Key - t.delay;
                if (t.completed || t.killed || local < 0f) continue;
                if (local >= t.duration)
                {
                    t.Goto(t.duration);
                    t.Finish();
                }
                else t.Goto(local);
            }
            for (int i = 0; i < callbacks.Count; i++)
            {
                if (callbacks[i].Key > now) continue;
                TweenCallback cb = callbacks[i].Value;
                callbacks.RemoveAt(i--);
                cb();
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> active = new List<Tween>();

        internal static void Add(Tween t) { active.Add(t); }

        internal static void Remove(Tween t) { active.Remove(t); }

        /// <summary>Called by Engine.Step once a frame.</summary>
        internal static void Step(float dt)
        {
            foreach (Tween t in active.ToArray())
            {
                bool over = true;
                Engine.Guarded(() => over = t.Update(dt));
                if (over) active.Remove(t);
            }
        }

        internal static void KillAll() { active.Clear(); }

        public static Sequence Sequence() { return new Sequence(); }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new Tweener(null, duration, _ =>
            {
                float from = getter();
                return p => setter(from + (endValue - from) * p);
            });
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        /// <summary>
        /// Does nothing in this stub, since a tween here cannot be paused and always starts on the
        /// next update after its delay. DOTween's Play resumes a paused or not-yet-started tween.
        /// </summary>
        public static T Play<T>(this T t) where T : Tween { return t; }
    }

    public static class ShortcutExtensions
    {
        static Tweener Move(Transform tr, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, float, Vector3> at)
        {
            return new Tweener(tr, duration, _ =>
            {
                Vector3 from = get();
                return p => set(at(from, p));
            });
        }

        public static Tweener DOMove(this Transform tr, Vector3 endValue, float duration)
        {
            return Move(tr, duration, () => tr.position, v => tr.position = v, (from, p) => Vector3.LerpUnclamped(from, endValue, p));
        }

        public static Tweener DOLocalMove(this Transform tr, Vector3 endValue, float duration)
        {
            return Move(tr, duration, () => tr.localPosition, v => tr.localPosition = v, (from, p) => Vector3.LerpUnclamped(from, endValue, p));
        }

        public static Tweener DOScale(this Transform tr, Vector3 endValue, float duration)
        {
            return Move(tr, duration, () => tr.localScale, v => tr.localScale = v, (from, p) => Vector3.LerpUnclamped(from, endValue, p));
        }

        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration)
        {
            return new Tweener(r, duration, _ =>
            {
                float from = r.color.a;
                return p =>
                {
                    Color c = r.color;
                    c.a = from + (endValue - from) * p;
                    r.color = c;
                };
            });
        }

        /// <summary>Springs out by the punch and back, vibrato times, ending where it began.</summary>
        static Vector3 Punch(Vector3 from, Vector3 punch, int vibrato, float p)
        {
            return from + punch * ((1f - p) * Mathf.Sin(p * Mathf.PI * Math.Max(1, vibrato)));
        }

        public static Tweener DOPunchPosition(this Transform tr, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            // Elasticity is ignored here; the offset is the punch scaled by a sine that fades
            // linearly to zero, with vibrato half-swings. DOTween uses both vibrato and elasticity
            // to shape the punch.
            return Move(tr, duration, () => tr.localPosition, v => tr.localPosition = v, (from, p) => Punch(from, punch, vibrato, p)).SetEase(Ease.Linear);
        }

        public static Tweener DOPunchScale(this Transform tr, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Move(tr, duration, () => tr.localScale, v => tr.localScale = v, (from, p) => Punch(from, punch, vibrato, p)).SetEase(Ease.Linear);
        }

        /// <summary>Random offsets within strength that fade out, ending where it began.</summary>
        static Vector3 Shake(Vector3 from, Vector3 strength, float p)
        {
            if (p >= 1f) return from;
            float f = 1f - p;
            return from + new Vector3(UnityEngine.Random.Range(-1f, 1f) * strength.x, UnityEngine.Random.Range(-1f, 1f) * strength.y, UnityEngine.Random.Range(-1f, 1f) * strength.z) * f;
        }

        /// <summary>
        /// Vibrato, randomness and snapping are ignored. Each update picks a fresh random offset
        /// within strength on x and y, with z fixed at zero, and the offset shrinks linearly until
        /// it reaches the start position at the end. DOTween uses vibrato and randomness to shape
        /// the shake, and can snap to whole values.
        /// </summary>
        public static Tweener DOShakePosition(this Transform tr, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false)
        {
            var s = new Vector3(strength, strength, 0f);
            return Move(tr, duration, () => tr.localPosition, v => tr.localPosition = v, (from, p) => Shake(from, s, p)).SetEase(Ease.Linear);
        }

        /// <summary>
        /// FadeOut is ignored, so the shake always fades out; DOTween's camera shake keeps full
        /// strength when fadeOut is false. The camera's transform is shaken through the Transform
        /// overload, so vibrato and randomness are dropped there as well.
        /// </summary>
        public static Tweener DOShakePosition(this Camera cam, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return cam.transform.DOShakePosition(duration, strength, vibrato, randomness);
        }

        public static Tweener DOShakeRotation(this Transform tr, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f)
        {
            return Move(tr, duration, () => tr.localEulerAngles, v => tr.localEulerAngles = v, (from, p) => Shake(from, strength, p)).SetEase(Ease.Linear);
        }
    }
}
