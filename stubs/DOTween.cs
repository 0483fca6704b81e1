// Stand-in for DOTween (DG.Tweening), the tween library (it can't be had here). Tweens are advanced
// each frame by a behaviour that DOTween puts on its own object on first use.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<T>();
    public delegate void DOSetter<T>(T value);

    /// <summary>
    /// The library's Ease has many more members, its LoopType also has Incremental, and its
    /// RotateMode also has the two AxisAdd modes; this stub knows only these.
    /// </summary>
    public enum Ease { Linear, OutQuad, OutBack, InBack }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360 }

    public class Tween
    {
        internal UnityEngine.Object target;
        internal bool hasTarget;
        internal float duration, delay, delayLeft, position;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool started, paused, killed;
        internal TweenCallback onUpdate, onStepComplete, onComplete;
        internal Action startup;      // reads the start value
        internal Action<float> apply; // eased 0..1 -> value

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) Run(Complete);
            killed = true;
        }

        // Back to the start (before its delay), paused.
        public void Rewind()
        {
            if (killed) return;
            if (started && apply != null) Run(() => apply(Eval(0f)));
            position = 0f;
            delayLeft = delay;
            completedLoops = 0;
            paused = true;
        }

        public void TogglePause()
        {
            paused = !paused;
        }

        void Complete()
        {
            if (!started) Start();
            ApplyEnd();
            onComplete?.Invoke();
        }

        // The end value; a yoyo that ends on a backward loop ends at the start.
        void ApplyEnd()
        {
            if (apply == null) return;
            bool backward = loopType == LoopType.Yoyo && (loops - 1) % 2 == 1;
            apply(Eval(backward ? 0f : 1f));
        }

        void Start()
        {
            started = true;
            startup?.Invoke();
        }

        float Eval(float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                default: return t;
            }
        }

        // An exception in a setter or callback is logged and kills this tween.
        void Run(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                killed = true;
            }
        }

        // Advances by dt; false once the tween is over.
        internal bool Update(float dt)
        {
            if (!killed && hasTarget && target == null) killed = true;
            if (killed) return false;
            if (paused) return true;
            if (delayLeft > 0f)
            {
                delayLeft -= dt;
                if (delayLeft > 0f) return true;
                dt = -delayLeft;
                delayLeft = 0f;
            }
            Run(() => Step(dt));
            return !killed;
        }

        void Step(float dt)
        {
            if (!started) Start();
            position += dt;
            // Loops finished so far; a zero duration finishes one loop per update.
            int done = duration > 0f ? (int)Math.Min(position / duration, int.MaxValue) : completedLoops + 1;
            if (loops >= 0 && done >= loops)
            {
                ApplyEnd();
                onUpdate?.Invoke();
                for (; completedLoops < loops; completedLoops++) onStepComplete?.Invoke();
                onComplete?.Invoke();
                killed = true;
                return;
            }
            if (apply != null)
            {
                float t = duration > 0f ? (position - done * duration) / duration : 1f;
                apply(Eval(loopType == LoopType.Yoyo && done % 2 == 1 ? 1f - t : t));
            }
            onUpdate?.Invoke();
            for (; completedLoops < done; completedLoops++) onStepComplete?.Invoke();
        }
    }

    public class Tweener : Tween
    {
    }

    // The behaviour that advances every tween once a frame.
    public class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.UpdateAll(Time.deltaTime);
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent runner;

        static DOTween()
        {
            EngineHost.OnReset += () => { tweens.Clear(); runner = null; };
        }

        internal static T Add<T>(T tween, UnityEngine.Object target) where T : Tween
        {
            if (runner == null) runner = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            tween.target = target;
            tween.hasTarget = (object)target != null;
            tweens.Add(tween);
            return tween;
        }

        internal static void UpdateAll(float dt)
        {
            foreach (var tween in tweens.ToArray())
            {
                if (!tween.Update(dt)) tweens.Remove(tween);
            }
        }

        internal static Tweener Make<T>(UnityEngine.Object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            T start = default(T);
            var tween = new Tweener { duration = duration };
            tween.startup = () => start = getter();
            tween.apply = t => setter(lerp(start, endValue, t));
            return Add(tween, target);
        }

        internal static Tweener Make(UnityEngine.Object target, Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            return Make(target, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        internal static Tweener Make(UnityEngine.Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
        {
            return Make(target, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Make(null, () => getter(), v => setter(v), endValue, duration, (a, b, t) => a + (b - a) * t);
        }
    }

    public static class DOVirtual
    {
        // The callback runs each time the delay has passed (once per loop). Time.timeScale is not
        // modelled here, so ignoreTimeScale changes nothing.
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return DOTween.Add(new Tween { duration = delay, onStepComplete = callback }, null);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = t.delayLeft = delay;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make(target, () => target.position, v => target.position = v, endValue, duration);
        }

        // Turns each axis the short way round to the end angle (Fast), or all the way to the end
        // value, whole turns included (FastBeyond360).
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 start = Vector3.zero, end = endValue;
            var tween = DOTween.Make(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration,
                (a, b, t) => start + (end - start) * t);
            tween.startup = () =>
            {
                start = target.eulerAngles;
                end = mode == RotateMode.FastBeyond360 ? endValue
                    : new Vector3(Shortest(start.x, endValue.x), Shortest(start.y, endValue.y), Shortest(start.z, endValue.z));
            };
            return tween;
        }

        static float Shortest(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return from + d;
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.alpha, v => target.alpha = v, endValue, duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.color.a, v => { Color c = target.color; c.a = v; target.color = c; }, endValue, duration);
        }

        /// <summary>
        /// The snapping argument is ignored here, while in DOTween true rounds the tweened value to
        /// whole numbers. The same holds for DOAnchorPosY.
        /// </summary>
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Make(target, () => target.anchoredPosition.x,
                v => target.anchoredPosition = new Vector2(v, target.anchoredPosition.y), endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Make(target, () => target.anchoredPosition.y,
                v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v), endValue, duration);
        }
    }
}
