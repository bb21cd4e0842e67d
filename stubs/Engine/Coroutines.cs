// Engine internals (no Unity counterpart): running coroutines and Invoke timers over simulated time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class RunningCoroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal double resumeTime;
        internal int resumeFrame;
        internal Coroutine handle;
    }

    internal static class Coroutines
    {
        static readonly List<RunningCoroutine> running = new List<RunningCoroutine>();
        static readonly Dictionary<Coroutine, RunningCoroutine> byHandle = new Dictionary<Coroutine, RunningCoroutine>();
        static readonly Dictionary<Coroutine, List<RunningCoroutine>> waiters = new Dictionary<Coroutine, List<RunningCoroutine>>();

        internal static void Clear()
        {
            foreach (RunningCoroutine coroutine in running)
            {
                coroutine.handle.isFinished = true;
            }
            running.Clear();
            byHandle.Clear();
            waiters.Clear();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            if (!Object.IsAlive(owner) || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            RunningCoroutine coroutine = new RunningCoroutine { owner = owner, root = routine, methodName = methodName, handle = new Coroutine() };
            coroutine.stack.Push(routine);
            running.Add(coroutine);
            byHandle[coroutine.handle] = coroutine;
            Advance(coroutine);
            return coroutine.handle;
        }

        // Runs the coroutine up to its next wait.
        static void Advance(RunningCoroutine coroutine)
        {
            while (!coroutine.handle.isFinished)
            {
                IEnumerator top = coroutine.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Simulation.ReportException(e);
                    Finish(coroutine, false);
                    return;
                }
                if (coroutine.handle.isFinished)
                {
                    return;
                }
                if (!moved)
                {
                    coroutine.stack.Pop();
                    if (coroutine.stack.Count == 0)
                    {
                        Finish(coroutine, true);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    coroutine.stack.Push(nested);
                    continue;
                }
                if (current is Coroutine other)
                {
                    if (other.isFinished)
                    {
                        continue;
                    }
                    coroutine.waitFor = other;
                    if (!waiters.TryGetValue(other, out List<RunningCoroutine> list))
                    {
                        waiters[other] = list = new List<RunningCoroutine>();
                    }
                    list.Add(coroutine);
                    return;
                }
                coroutine.waitFor = current;
                coroutine.resumeFrame = Time.frameCount + 1;
                if (current is WaitForSeconds wait)
                {
                    coroutine.resumeTime = Time.timeValue + wait.seconds;
                }
                return;
            }
        }

        static void Finish(RunningCoroutine coroutine, bool resumeWaiters)
        {
            coroutine.handle.isFinished = true;
            coroutine.stack.Clear();
            running.Remove(coroutine);
            byHandle.Remove(coroutine.handle);
            if (waiters.TryGetValue(coroutine.handle, out List<RunningCoroutine> list))
            {
                waiters.Remove(coroutine.handle);
                if (resumeWaiters)
                {
                    foreach (RunningCoroutine waiter in list)
                    {
                        if (!waiter.handle.isFinished && ReferenceEquals(waiter.waitFor, coroutine.handle))
                        {
                            waiter.waitFor = null;
                            Advance(waiter);
                        }
                    }
                }
            }
        }

        // The frame's coroutine pass (after Update), or the end-of-frame pass.
        internal static void Run(bool endOfFrame)
        {
            foreach (RunningCoroutine coroutine in running.ToArray())
            {
                if (coroutine.handle.isFinished)
                {
                    continue;
                }
                if (!Object.IsAlive(coroutine.owner) || !coroutine.owner.go.activeInHierarchy)
                {
                    Finish(coroutine, false);
                    continue;
                }
                object wait = coroutine.waitFor;
                if (wait is Coroutine || (wait is WaitForEndOfFrame) != endOfFrame)
                {
                    continue;
                }
                if (!endOfFrame)
                {
                    if (Time.frameCount < coroutine.resumeFrame)
                    {
                        continue;
                    }
                    if (wait is WaitForSeconds && Time.timeValue + 1e-6 < coroutine.resumeTime)
                    {
                        continue;
                    }
                    if (wait is AsyncOperation operation && !operation.isDone)
                    {
                        continue;
                    }
                }
                coroutine.waitFor = null;
                Advance(coroutine);
            }
        }

        internal static void Stop(MonoBehaviour owner, Coroutine handle)
        {
            if (handle != null && byHandle.TryGetValue(handle, out RunningCoroutine coroutine) && ReferenceEquals(coroutine.owner, owner))
            {
                Finish(coroutine, false);
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (RunningCoroutine coroutine in running.ToArray())
            {
                if (ReferenceEquals(coroutine.owner, owner) && ReferenceEquals(coroutine.root, routine))
                {
                    Finish(coroutine, false);
                }
            }
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (RunningCoroutine coroutine in running.ToArray())
            {
                if (ReferenceEquals(coroutine.owner, owner) && coroutine.methodName == methodName)
                {
                    Finish(coroutine, false);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (RunningCoroutine coroutine in running.ToArray())
            {
                if (ReferenceEquals(coroutine.owner, owner))
                {
                    Finish(coroutine, false);
                }
            }
        }
    }

    internal static class Invokes
    {
        sealed class Entry
        {
            internal MonoBehaviour owner;
            internal string methodName;
            internal double time;
            internal float repeatRate;
        }

        static readonly List<Entry> entries = new List<Entry>();

        internal static void Clear()
        {
            entries.Clear();
        }

        internal static void Add(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            entries.Add(new Entry { owner = owner, methodName = methodName, time = Time.timeValue + time, repeatRate = repeatRate });
        }

        internal static void Cancel(MonoBehaviour owner, string methodName)
        {
            entries.RemoveAll(entry => ReferenceEquals(entry.owner, owner) && (methodName == null || entry.methodName == methodName));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string methodName)
        {
            return entries.Exists(entry => ReferenceEquals(entry.owner, owner) && entry.methodName == methodName);
        }

        internal static void Run()
        {
            foreach (Entry entry in entries.ToArray())
            {
                if (!entries.Contains(entry) || Time.timeValue + 1e-6 < entry.time)
                {
                    continue;
                }
                if (!Object.IsAlive(entry.owner))
                {
                    entries.Remove(entry);
                    continue;
                }
                // A repeat rate of zero or below gives a single call in this stub, while Unity's
                // InvokeRepeating throws for a rate that small.
                if (entry.repeatRate > 0f)
                {
                    entry.time += entry.repeatRate;
                }
                else
                {
                    entries.Remove(entry);
                }
                // A method that cannot be found is skipped silently in this stub, while Unity logs
                // an error that the invoked method couldn't be called.
                Lifecycle.Call(entry.owner, entry.methodName);
            }
        }
    }
}
