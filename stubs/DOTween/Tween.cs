// Stands in for DOTween's tweens (DG.Tweening.Tween, Tweener, Sequence): nothing is drawn, but tweens run on
// the simulated frames, reach their end values and call their callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// DOTween's Ease has many more curves. Only these eight are defined here, and Eased treats
    /// InOutQuart as its fallback.
    /// </summary>
    public enum Ease
    {
        Linear,
        InOutSine,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InOutQuart
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease easeType = Ease.OutQuad;
        internal bool isSpeedBased;
        internal bool active = true;
        internal bool playing = true;
        internal bool inSequence;
        internal TweenCallback onComplete;

        private bool started;
        private float delayElapsed;
        private float elapsed;

        // Runs when the tween starts, after its delay: takes the start values, works out the duration.
        internal abstract void Startup();

        // Sets the values at time t (0 to duration) of one loop.
        internal abstract void Evaluate(float t);

        // Moves to the given time after the delay; true when the last loop is over.
        internal bool Goto(float time)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            if (loops >= 0 && time >= duration * loops)
            {
                EvaluateLoop(loops - 1, duration);
                return true;
            }
            int loop = duration > 0f ? (int)(time / duration) : 0;
            EvaluateLoop(loop, time - loop * duration);
            return false;
        }

        private void EvaluateLoop(int loop, float t)
        {
            Evaluate(loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - t : t);
        }

        // One frame of a tween that is not inside a sequence.
        internal void Update(float deltaTime)
        {
            if (delayElapsed < delay)
            {
                delayElapsed += deltaTime;
                if (delayElapsed < delay)
                {
                    return;
                }
                deltaTime = delayElapsed - delay;
            }
            elapsed += deltaTime;
            if (Goto(elapsed))
            {
                Finished();
            }
        }

        internal void Finished()
        {
            active = false;
            onComplete?.Invoke();
        }

        internal virtual void Killed()
        {
            active = false;
        }

        // Full length in a sequence, delay and loops included (an endless tween counts one loop).
        internal float Length()
        {
            return delay + duration * Math.Max(loops, 1);
        }

        internal float Eased(float f)
        {
            switch (easeType)
            {
                case Ease.Linear:
                    return f;
                case Ease.InOutSine:
                    return -((float)Math.Cos(Math.PI * f) - 1f) / 2f;
                case Ease.OutQuad:
                    return 1f - (1f - f) * (1f - f);
                case Ease.InOutQuad:
                    return f < 0.5f ? 2f * f * f : 1f - (float)Math.Pow(-2f * f + 2f, 2) / 2f;
                case Ease.InCubic:
                    return f * f * f;
                case Ease.OutCubic:
                    return 1f - (float)Math.Pow(1f - f, 3);
                case Ease.InOutCubic:
                    return f < 0.5f ? 4f * f * f * f : 1f - (float)Math.Pow(-2f * f + 2f, 3) / 2f;
                default:
                    return f < 0.5f ? 8f * f * f * f * f : 1f - (float)Math.Pow(-2f * f + 2f, 4) / 2f;
            }
        }
    }

    public abstract class Tweener : Tween
    {
    }

    // A tween of one value between the getter's value at start and the end value.
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly Func<T, T> endFromStart;
        private readonly Func<T, T, float, T> lerp;
        private readonly Func<T, T, float> distance;
        private T start;
        private T end;

        internal ValueTweener(object target, DOGetter<T> getter, DOSetter<T> setter, Func<T, T> endFromStart, float duration,
            Func<T, T, float, T> lerp, Func<T, T, float> distance)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endFromStart = endFromStart;
            this.duration = duration;
            this.lerp = lerp;
            this.distance = distance;
        }

        internal override void Startup()
        {
            start = getter();
            end = endFromStart(start);
            if (isSpeedBased)
            {
                // The duration given was a speed, in units per second.
                duration = duration > 0f ? distance(start, end) / duration : 0f;
            }
        }

        internal override void Evaluate(float t)
        {
            float f = duration > 0f ? t / duration : 1f;
            // The ends are set as they are, so the end value is exact.
            setter(f >= 1f ? end : f <= 0f ? start : lerp(start, end, Eased(f)));
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<float> times = new List<float>();
        private readonly List<Tween> tweens = new List<Tween>();
        private readonly List<TweenCallback> callbacks = new List<TweenCallback>();
        private readonly List<bool> done = new List<bool>();
        private float length;
        private float lastAppended;

        public Sequence Append(Tween t)
        {
            lastAppended = length;
            return Insert(length, t);
        }

        public Sequence Join(Tween t)
        {
            return Insert(lastAppended, t);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            t.inSequence = true;
            length = Math.Max(length, atPosition + t.Length());
            return Add(atPosition, t, null);
        }

        public Sequence AppendInterval(float interval)
        {
            length += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return Add(length, null, callback);
        }

        private Sequence Add(float time, Tween t, TweenCallback callback)
        {
            times.Add(time);
            tweens.Add(t);
            callbacks.Add(callback);
            done.Add(false);
            return this;
        }

        internal override void Startup()
        {
            duration = length;
        }

        /// <summary>
        /// The done marks are never cleared, so a looping sequence runs its tweens and callbacks
        /// only in its first loop, and a Yoyo loop runs none of them backwards. DOTween plays a
        /// sequence's contents again in each loop.
        /// </summary>
        internal override void Evaluate(float t)
        {
            for (int i = 0; i < times.Count; i++)
            {
                if (done[i] || t < times[i])
                {
                    continue;
                }
                if (callbacks[i] != null)
                {
                    done[i] = true;
                    callbacks[i]();
                }
                else if (!tweens[i].active)
                {
                    done[i] = true;
                }
                else if (t - times[i] >= tweens[i].delay && tweens[i].Goto(t - times[i] - tweens[i].delay))
                {
                    done[i] = true;
                    tweens[i].Finished();
                }
            }
        }

        internal override void Killed()
        {
            base.Killed();
            foreach (Tween t in tweens)
            {
                t?.Killed();
            }
        }
    }

    // Runs every tween once a frame, on the engine's tick, with the frame's game time.
    internal static class TweenRunner
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        static TweenRunner()
        {
            Simulation.Ticked += Tick;
            Simulation.WasReset += tweens.Clear;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            tweens.Add(tween);
            return tween;
        }

        private static void Tick()
        {
            // Tweens made during this frame's callbacks start on the next frame.
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tween.active || tween.inSequence)
                {
                    continue;
                }
                if (tween.target is UnityEngine.Object owner && owner == null)
                {
                    tween.Killed();
                    continue;
                }
                if (!tween.playing)
                {
                    continue;
                }
                try
                {
                    tween.Update(Time.deltaTime);
                }
                catch (Exception e)
                {
                    tween.Killed();
                    Debug.LogException(e);
                }
            }
            tweens.RemoveAll(tween => !tween.active);
        }
    }
}
