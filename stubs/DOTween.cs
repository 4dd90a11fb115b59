// Stand-in for the DOTween plug-in (DG.Tweening): the tween calls the game makes (DOLocalRotate,
// DORotate, DOLocalMove/Y/Z, DOScale, DOFade, DOKill, DOTween.Kill/KillAll, SetEase, onComplete).
// Tweens capture their start value when created and interpolate with their ease each frame; a
// hidden "[DOTween]" object ticks them, as the plug-in does.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        OutQuad,
        OutBack,
        OutBounce,
        InQuart
    }

    public enum RotateMode
    {
        Fast,
        LocalAxisAdd
    }

    /// <summary>A running tween: the target, the time, the ease and the callback at its end.</summary>
    public abstract class Tween
    {
        public TweenCallback onComplete;

        internal object target;
        internal float duration;
        internal float elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool killed;

        internal abstract void Apply(float eased);
    }

    /// <summary>A tween that drives one value of its target through a setter.</summary>
    public class Tweener : Tween
    {
        readonly Action<float> setter;

        internal Tweener(object target, float duration, Action<float> setter)
        {
            this.target = target;
            this.duration = duration;
            this.setter = setter;
        }

        internal override void Apply(float eased)
        {
            setter(eased);
        }
    }

    /// <summary>The global tween list: adds, ticks and kills tweens.</summary>
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenUpdater updater;

        /// <summary>Kills every tween; with complete, each first jumps to its end and calls onComplete.</summary>
        public static int KillAll(bool complete = false)
        {
            List<Tween> list = new List<Tween>(tweens);
            tweens.Clear();
            return KillList(list, complete);
        }

        /// <summary>Kills the tweens whose target is the given object.</summary>
        public static int Kill(object target, bool complete = false)
        {
            // Only the tween's target is compared, by reference, while the real DOTween.Kill takes
            // a target or an id and also kills tweens whose id matches; these tweens carry no id.
            List<Tween> list = new List<Tween>();
            for (int i = tweens.Count - 1; i >= 0; i--)
            {
                if (ReferenceEquals(tweens[i].target, target))
                {
                    list.Insert(0, tweens[i]);
                    tweens.RemoveAt(i);
                }
            }
            return KillList(list, complete);
        }

        static int KillList(List<Tween> list, bool complete)
        {
            int count = 0;
            foreach (Tween t in list)
            {
                if (t.killed)
                {
                    continue;
                }
                t.killed = true;
                count++;
                if (complete)
                {
                    Finish(t);
                }
            }
            return count;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (updater == null || updater.isDestroyed)
            {
                tweens.Clear();
                GameObject go = new GameObject("[DOTween]");
                updater = go.AddComponent<DOTweenUpdater>();
            }
            tweens.Add(tween);
            return tween;
        }

        internal static void Tick(DOTweenUpdater from, float deltaTime)
        {
            if (from != updater)
            {
                return;
            }
            // A copy, so tweens created or killed by callbacks during the tick are safe.
            Tween[] current = tweens.ToArray();
            foreach (Tween t in current)
            {
                if (t.killed)
                {
                    continue;
                }
                t.elapsed += deltaTime;
                if (t.duration <= 0f || t.elapsed >= t.duration)
                {
                    t.killed = true;
                    tweens.Remove(t);
                    Finish(t);
                }
                else
                {
                    t.Apply(EaseValue(t.ease, t.elapsed / t.duration));
                }
            }
        }

        static void Finish(Tween t)
        {
            t.Apply(1f);
            if (t.onComplete != null)
            {
                t.onComplete();
            }
        }

        internal static float EaseValue(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutQuad:
                    return 1f - (1f - t) * (1f - t);
                case Ease.OutBack:
                {
                    const float s = 1.70158f;
                    float u = t - 1f;
                    return u * u * ((s + 1f) * u + s) + 1f;
                }
                case Ease.OutBounce:
                    if (t < 1f / 2.75f)
                    {
                        return 7.5625f * t * t;
                    }
                    if (t < 2f / 2.75f)
                    {
                        t -= 1.5f / 2.75f;
                        return 7.5625f * t * t + 0.75f;
                    }
                    if (t < 2.5f / 2.75f)
                    {
                        t -= 2.25f / 2.75f;
                        return 7.5625f * t * t + 0.9375f;
                    }
                    t -= 2.625f / 2.75f;
                    return 7.5625f * t * t + 0.984375f;
                case Ease.InQuart:
                    return t * t * t * t;
                default:
                    return t;
            }
        }
    }

    /// <summary>The hidden updater: ticks every tween once a frame.</summary>
    internal class DOTweenUpdater : MonoBehaviour
    {
        internal bool isDestroyed;

        void Update()
        {
            DOTween.Tick(this, Time.deltaTime);
        }

        void OnDestroy()
        {
            isDestroyed = true;
        }
    }

    /// <summary>The DO* shortcuts on transforms and graphics, plus SetEase and DOKill.</summary>
    public static class ShortcutExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            Quaternion start = target.localRotation;
            Quaternion end = Quaternion.Euler(endValue);
            return DOTween.Add(new Tweener(target, duration, e => target.localRotation = Rot(start, end, e)));
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Quaternion start = target.rotation;
            if (mode == RotateMode.LocalAxisAdd)
            {
                return DOTween.Add(new Tweener(target, duration, e => target.rotation = start * Quaternion.Euler(endValue * e)));
            }
            Quaternion end = Quaternion.Euler(endValue);
            return DOTween.Add(new Tweener(target, duration, e => target.rotation = Rot(start, end, e)));
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.localPosition;
            return DOTween.Add(new Tweener(target, duration, e => target.localPosition = Vec(start, endValue, e)));
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            float start = target.localPosition.y;
            return DOTween.Add(new Tweener(target, duration, e =>
            {
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(p.x, Num(start, endValue, e), p.z);
            }));
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration)
        {
            float start = target.localPosition.z;
            return DOTween.Add(new Tweener(target, duration, e =>
            {
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(p.x, p.y, Num(start, endValue, e));
            }));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(Vector3.one * endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.localScale;
            return DOTween.Add(new Tweener(target, duration, e => target.localScale = Vec(start, endValue, e)));
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            float start = target.color.a;
            return DOTween.Add(new Tweener(target, duration, e =>
            {
                Color c = target.color;
                target.color = new Color(c.r, c.g, c.b, Num(start, endValue, e));
            }));
        }

        // The eased value e is 1 at the end, where the exact end value is set.
        static float Num(float a, float b, float e)
        {
            return e == 1f ? b : Mathf.LerpUnclamped(a, b, e);
        }

        static Vector3 Vec(Vector3 a, Vector3 b, float e)
        {
            return e == 1f ? b : Vector3.LerpUnclamped(a, b, e);
        }

        static Quaternion Rot(Quaternion a, Quaternion b, float e)
        {
            if (e == 1f)
            {
                return b;
            }
            return e >= 0f && e <= 1f ? Quaternion.Slerp(a, b, e) : Quaternion.SlerpUnclamped(a, b, e);
        }
    }
}
