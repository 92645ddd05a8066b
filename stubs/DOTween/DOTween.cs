// Stand-in for DOTween (DG.Tweening): tweens and sequences that move values over the frame loop's time, with delays, eases and callbacks.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }

    public struct QuaternionOptions
    {
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    // A tween from a start value to an end value of type T2, written to the target as T1.
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        private readonly DOGetter<T1> getter;
        private readonly DOSetter<T1> setter;
        private readonly Func<T1, T2> read;
        private readonly Func<T2, T2, float, T1> lerp;
        private readonly T2 endValue;
        private T2 startValue;
        private bool hasFrom;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2> read, Func<T2, T2, float, T1> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = Math.Max(0f, duration);
            this.read = read;
            this.lerp = lerp;
        }

        internal void SetFrom(T2 fromValue, bool setImmediately)
        {
            hasFrom = true;
            startValue = fromValue;
            if (setImmediately)
            {
                setter(lerp(fromValue, endValue, 0f));
            }
        }

        internal override void Startup()
        {
            if (!hasFrom)
            {
                startValue = read(getter());
            }
        }

        internal override void Render(float position)
        {
            float fraction = duration > 0f ? position / duration : 1f;
            setter(lerp(startValue, endValue, EaseCurve.Evaluate(ease, fraction)));
        }
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        OutQuad,
        InOutQuart,
        OutQuint,
        OutExpo,
        InBack,
        OutBounce
    }

    internal static class EaseCurve
    {
        // Each family after Linear comes as In, Out, InOut; Out and InOut are built from In.
        internal static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Unset)
            {
                ease = Ease.OutQuad;
            }
            if (ease == Ease.Linear || t <= 0f || t >= 1f)
            {
                return t <= 0f ? 0f : t >= 1f ? 1f : t;
            }
            int family = (ease - Ease.InSine) / 3;
            switch ((ease - Ease.InSine) % 3)
            {
                case 0:
                    return In(family, t);
                case 1:
                    return 1f - In(family, 1f - t);
                default:
                    return t < 0.5f ? In(family, 2f * t) / 2f : 1f - In(family, 2f - 2f * t) / 2f;
            }
        }

        private static float In(int family, float t)
        {
            const float c1 = 1.70158f;
            switch (family)
            {
                case 0:
                    return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case 5:
                    return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
                case 6:
                    return 1f - Mathf.Sqrt(1f - t * t);
                case 7:
                    return (c1 + 1f) * t * t * t - c1 * t * t;
                case 8:
                    return 1f - OutBounce(1f - t);
                default:
                    return Mathf.Pow(t, family + 1);
            }
        }

        private static float OutBounce(float t)
        {
            const float n1 = 7.5625f;
            const float d1 = 2.75f;
            if (t < 1f / d1)
            {
                return n1 * t * t;
            }
            if (t < 2f / d1)
            {
                t -= 1.5f / d1;
                return n1 * t * t + 0.75f;
            }
            if (t < 2.5f / d1)
            {
                t -= 2.25f / d1;
                return n1 * t * t + 0.9375f;
            }
            t -= 2.625f / d1;
            return n1 * t * t + 0.984375f;
        }
    }

    public abstract class Tween
    {
        internal float duration;
        internal float delay;
        internal float elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool ignoreTimeScale;
        internal bool started;
        internal bool completed;
        internal bool killed;
        internal bool paused;
        internal object target;
        internal TweenCallback onComplete;

        internal abstract void Startup();

        internal abstract void Render(float position);

        // Moves to the given time after the tween's delay; completes it at its end.
        internal void Goto(float time)
        {
            if (time < 0f || killed || completed)
            {
                return;
            }
            try
            {
                if (!started)
                {
                    started = true;
                    Startup();
                }
                Render(Math.Min(time, duration));
            }
            catch (Exception e)
            {
                // As DOTween's safe mode: a tween that cannot write its target is dropped.
                Debug.LogWarning("DOTween: tween killed, its target failed: " + e.Message);
                Kill();
                return;
            }
            if (time >= duration && !killed)
            {
                completed = true;
                try
                {
                    onComplete?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void Advance(float deltaTime)
        {
            if (target is UnityEngine.Object o && o == null)
            {
                Kill();
                return;
            }
            elapsed += deltaTime;
            Goto(elapsed - delay);
            if (completed)
            {
                Kill();
            }
        }

        internal virtual void Kill()
        {
            killed = true;
            TweenManager.Remove(this);
        }
    }

    public abstract class Tweener : Tween
    {
    }

    public sealed class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> children = new List<KeyValuePair<float, Tween>>();

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void Insert(float at, Tween tween)
        {
            TweenManager.Remove(tween);
            children.Add(new KeyValuePair<float, Tween>(at + tween.delay, tween));
            duration = Math.Max(duration, at + tween.delay + tween.duration);
        }

        internal void Shift(float interval)
        {
            for (int i = 0; i < children.Count; i++)
            {
                children[i] = new KeyValuePair<float, Tween>(children[i].Key + interval, children[i].Value);
            }
            duration += interval;
        }

        internal override void Startup()
        {
        }

        /// <summary>
        /// An ease set on a sequence is never applied in this stub, since the raw position goes
        /// straight to each child; in DOTween, an ease set on a sequence eases the whole sequence's
        /// timeline.
        /// </summary>
        internal override void Render(float position)
        {
            foreach (KeyValuePair<float, Tween> child in children.ToArray())
            {
                child.Value.Goto(position - child.Key);
            }
        }

        internal override void Kill()
        {
            base.Kill();
            foreach (KeyValuePair<float, Tween> child in children)
            {
                child.Value.killed = true;
            }
        }
    }

    // Advances every live tween once a frame, from a hidden runner object.
    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static DOTweenComponent runner;

        internal static T Add<T>(T tween) where T : Tween
        {
            if (runner == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            tweens.Remove(tween);
        }

        internal static void Update()
        {
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tween.killed && !tween.paused)
                {
                    tween.Advance(tween.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
                }
            }
        }

        // The live tweens that are not paused; null when there are none.
        internal static List<Tween> Playing()
        {
            List<Tween> playing = tweens.FindAll(t => !t.killed && !t.paused);
            return playing.Count > 0 ? playing : null;
        }

        // Kills the tweens of this target (completing them first if asked); returns how many.
        internal static int Kill(object target, bool complete)
        {
            int count = 0;
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tween.killed && tween.target == target)
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            return count;
        }

        internal static void Clear()
        {
            foreach (Tween tween in tweens.ToArray())
            {
                tween.Kill();
            }
        }
    }

    internal class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update();
        }

        // The engine loop was reset: the tweens' targets are gone too.
        private void OnDestroy()
        {
            TweenManager.Clear();
        }
    }

    public static class DOTween
    {
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, v => v, (a, b, t) => a + (b - a) * t));
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, v => v, Vector2.LerpUnclamped));
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, v => v, Vector3.LerpUnclamped));
        }

        // Rotates by the shortest way to the given euler angles.
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<Quaternion, Vector3, QuaternionOptions>(getter, setter, endValue, duration,
                q => q.eulerAngles, (a, b, t) => Quaternion.SlerpUnclamped(Quaternion.Euler(a), Quaternion.Euler(b), t)));
        }

        /// <summary>
        /// Internal in this stub, unlike DOTween, where this colour overload of To is public to
        /// callers outside the library.
        /// </summary>
        internal static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<Color, Color, ColorOptions>(getter, setter, endValue, duration, v => v, (a, b, t) => a + (b - a) * t));
        }

        public static List<Tween> PlayingTweens()
        {
            return TweenManager.Playing();
        }

        public static Sequence Sequence()
        {
            return TweenManager.Add(new Sequence());
        }

        // Kills every tween without completing it.
        public static void Clear(bool destroy = false)
        {
            // The destroy argument is ignored in this stub, so the hidden runner object stays. In
            // DOTween, passing true also destroys its own object and resets its initialisation and
            // default settings.
            TweenManager.Clear();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        // True: the tween runs on unscaled time.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.ignoreTimeScale = isIndependentUpdate;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        // Starts the tween from the given value (set on the target at once) to its end value.
        public static TweenerCore<T1, T2, TPlugOptions> From<T1, T2, TPlugOptions>(this TweenerCore<T1, T2, TPlugOptions> t, T2 fromValue, bool setImmediately = true)
            where TPlugOptions : struct
        {
            t.SetFrom(fromValue, setImmediately);
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Insert(s.duration, t);
            return s;
        }

        public static Sequence PrependInterval(this Sequence s, float interval)
        {
            s.Shift(interval);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t.killed)
            {
                return;
            }
            if (complete)
            {
                t.Goto(t.duration);
            }
            t.Kill();
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.paused = true;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            t.paused = false;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.Kill(target, complete);
        }

        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
        {
            return DOTween.To(() => target.volume, v => target.volume = v, endValue, duration).SetTarget(target);
        }

        public static TweenerCore<float, float, FloatOptions> DOFieldOfView(this Camera target, float endValue, float duration)
        {
            return DOTween.To(() => target.fieldOfView, v => target.fieldOfView = v, endValue, duration).SetTarget(target);
        }

        public static TweenerCore<float, float, FloatOptions> DOSetFloat(this UnityEngine.Audio.AudioMixer target, string floatName, float endValue, float duration)
        {
            return DOTween.To(() => target.GetFloat(floatName, out float value) ? value : 0f, v => target.SetFloat(floatName, v), endValue, duration).SetTarget(target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration).SetTarget(target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(Vector3.one * endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localPosition, v => target.localPosition = v, endValue, duration).SetTarget(target);
        }

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                p.x = x;
                target.localPosition = p;
            }, endValue, duration).SetTarget(target);
        }
    }
}

namespace Demigiant.DemiLib
{
    // Only imported by the program; nothing from it is called.
    public static class DemiLibNamespace
    {
    }
}
