// Stands in for DOTween's entry points and extension methods (DG.Tweening.DOTween, the settings and the shortcuts the game calls).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return TweenRunner.Add(new Sequence());
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenShortcuts.Float(null, getter, setter, endValue, duration);
        }

        /// <summary>
        /// Only a tween's target is compared here, and a tween made by To has none. DOTween also
        /// matches the id that was given to a tween.
        /// </summary>
        public static bool IsTweening(object targetOrId)
        {
            return TweenRunner.tweens.Exists(tween => tween.active && tween.target == targetOrId);
        }

        internal static int Each(object target, Action<Tween> action)
        {
            Tween[] found = TweenRunner.tweens.FindAll(tween => tween.active && tween.target == target).ToArray();
            Array.ForEach(found, action);
            return found.Length;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.easeType = ease;
            return t;
        }

        // Zero counts as one loop; -1 loops forever.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : Math.Max(loops, -1);
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            t.isSpeedBased = isSpeedBased;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        // With complete, a finite tween first jumps to its end and calls OnComplete.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active)
            {
                return;
            }
            if (complete && t.loops >= 0)
            {
                t.Goto(float.PositiveInfinity);
                t.Finished();
            }
            t.Killed();
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// The snapping argument is ignored here and in the other moves of this file. When it is
        /// true, DOTween rounds the tweened values to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return TweenShortcuts.Vector(target, () => target.position, v => target.position = v, s => endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenShortcuts.Float(target, () => target.position.x, x => target.position = new Vector3(x, target.position.y, target.position.z), endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenShortcuts.Vector(target, () => target.localScale, v => target.localScale = v, s => endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        // Turns each angle the short way round.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return TweenShortcuts.Vector(target, () => target.eulerAngles, v => target.eulerAngles = v,
                s => s + new Vector3(TweenShortcuts.Turn(s.x, endValue.x), TweenShortcuts.Turn(s.y, endValue.y), TweenShortcuts.Turn(s.z, endValue.z)), duration);
        }

        // Blendable moves add their change each frame, so they add up with other moves of the same object.
        public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            Vector3 applied = Vector3.zero;
            return TweenShortcuts.Vector(target, () => Vector3.zero, v => { target.position += v - applied; applied = v; }, s => byValue, duration);
        }

        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            Vector3 applied = Vector3.zero;
            return TweenShortcuts.Vector(target, () => Vector3.zero, v => { target.localPosition += v - applied; applied = v; }, s => byValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return TweenShortcuts.Float(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return TweenShortcuts.Float(target, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return TweenShortcuts.Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Each(target, tween => tween.Kill(complete));
        }

        public static int DOPause(this Component target)
        {
            return DOTween.Each(target, tween => tween.playing = false);
        }

        public static int DOPlay(this Component target)
        {
            return DOTween.Each(target, tween => tween.playing = true);
        }
    }

    internal static class TweenShortcuts
    {
        internal static Tweener Float(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenRunner.Add(new ValueTweener<float>(target, getter, setter, s => endValue, duration,
                (a, b, f) => a + (b - a) * f, (a, b) => Math.Abs(b - a)));
        }

        internal static Tweener Vector(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Func<Vector3, Vector3> endFromStart, float duration)
        {
            return TweenRunner.Add(new ValueTweener<Vector3>(target, getter, setter, endFromStart, duration,
                (a, b, f) => a + (b - a) * f, Vector3.Distance));
        }

        // The shortest turn from one angle to another, in degrees.
        internal static float Turn(float from, float to)
        {
            return ((to - from) % 360f + 540f) % 360f - 180f;
        }
    }
}
