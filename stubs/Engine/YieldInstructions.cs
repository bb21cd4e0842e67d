// Stand-in for UnityEngine's yield instructions: WaitForSeconds, CustomYieldInstruction and kin.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    // Waits in game time (Time.time), so it honours timeScale.
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // A coroutine that another may wait for with yield return.
    public sealed class Coroutine : YieldInstruction
    {
        internal Coroutine()
        {
        }

        internal bool isFinished;
    }

    // Waits while keepWaiting is true; checked once a frame.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds;
        float waitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f)
                {
                    waitUntil = Time.realtimeSinceStartup + seconds;
                }
                if (Time.realtimeSinceStartup + 1e-5f >= waitUntil)
                {
                    waitUntil = -1f;
                    return false;
                }
                return true;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting { get { return predicate(); } }
    }

    // A scene load in progress; done when the load has happened at the start of a frame.
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;

        public bool isDone { get { return done; } }
    }
}
