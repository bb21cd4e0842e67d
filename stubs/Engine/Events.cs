// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // Listeners added while a scene or a Resources view is being built stand for the ones bound in
    // the inspector (persistent): they are copied by Instantiate and kept by RemoveAllListeners.
    [Serializable]
    public abstract class UnityEventBase
    {
        internal sealed class Listener
        {
            internal Delegate call;
            internal bool persistent;
        }

        internal readonly List<Listener> listeners = new List<Listener>();

        internal void AddCall(Delegate call)
        {
            if (call != null)
            {
                // In Unity, AddListener always adds a runtime listener. Here a listener added
                // while Simulation.Building is set counts as persistent, so RemoveListener and
                // RemoveAllListeners will not take it off.
                listeners.Add(new Listener { call = call, persistent = Simulation.Building });
            }
        }

        internal void RemoveCall(Delegate call)
        {
            listeners.RemoveAll(listener => !listener.persistent && listener.call.Equals(call));
        }

        public void RemoveAllListeners()
        {
            listeners.RemoveAll(listener => !listener.persistent);
        }

        // Persistent calls first, then runtime ones; a call on a destroyed object is skipped.
        internal List<Delegate> Calls()
        {
            List<Delegate> calls = new List<Delegate>();
            foreach (bool persistent in new[] { true, false })
            {
                foreach (Listener listener in listeners)
                {
                    if (listener.persistent == persistent)
                    {
                        calls.Add(listener.call);
                    }
                }
            }
            calls.RemoveAll(call => call.Target is Object target && !Object.IsAlive(target));
            return calls;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in Calls())
            {
                if (call.Target is Object target && !Object.IsAlive(target))
                {
                    continue;
                }
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Calls())
            {
                if (call.Target is Object target && !Object.IsAlive(target))
                {
                    continue;
                }
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0, T1> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate call in Calls())
            {
                if (call.Target is Object target && !Object.IsAlive(target))
                {
                    continue;
                }
                ((UnityAction<T0, T1>)call)(arg0, arg1);
            }
        }
    }
}
