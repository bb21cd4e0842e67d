/*
 * Keeps a string-keyed registry of UnityEvents with zero, one or two parameters on the singleton
 * instance. The first AddListener for a name creates the event, and that event's exact runtime
 * type then fixes the name's signature. EventOfRightTypeExist throws when a later add, remove or
 * trigger uses other type arguments. Removing or triggering a name that was never added does
 * nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

public class EventManager : Singleton<EventManager>
{
    private const string _WRONG_EVENT_TYPE_EXCEPTION = "Event '{0}' has different type: {1}";

    /// <summary>
    /// Values are UnityEvent, UnitySingleParamEvent or UnityDoubleParamEvent instances, stored as
    /// object so one dictionary can hold every signature.
    /// </summary>
    private readonly Dictionary<string, object> _events = new Dictionary<string, object>();

    protected EventManager() { }

    public static void AddListener(string eventName, UnityAction listener)
    {
        if (EventOfRightTypeExist(eventName, typeof(UnityEvent)))
        {
            ((UnityEvent)GetEvent(eventName)).AddListener(listener);
        }
        else
        {
            UnityEvent thisEvent = new UnityEvent();
            thisEvent.AddListener(listener);
            AddEvent(eventName, thisEvent);
        }
    }

    /// <summary>
    /// T comes from the listener, so after AddListener&lt;int&gt;, a TriggerEvent("x", 5L) infers
    /// long, checks a different type and throws.
    /// </summary>
    public static void AddListener<T>(string eventName, UnityAction<T> listener)
    {
        if (EventOfRightTypeExist(eventName, typeof(UnitySingleParamEvent<T>)))
        {
            ((UnitySingleParamEvent<T>)GetEvent(eventName)).AddListener(listener);
        }
        else
        {
            UnitySingleParamEvent<T> thisEvent = new UnitySingleParamEvent<T>();
            thisEvent.AddListener(listener);
            AddEvent(eventName, thisEvent);
        }
    }

    public static void AddListener<T0, T1>(string eventName, UnityAction<T0, T1> listener)
    {
        if (EventOfRightTypeExist(eventName, typeof(UnityDoubleParamEvent<T0, T1>)))
        {
            ((UnityDoubleParamEvent<T0, T1>)GetEvent(eventName)).AddListener(listener);
        }
        else
        {
            UnityDoubleParamEvent<T0, T1> thisEvent = new UnityDoubleParamEvent<T0, T1>();
            thisEvent.AddListener(listener);
            AddEvent(eventName, thisEvent);
        }
    }

    /// <summary>
    /// A name with no event returns quietly, but a name bound to another signature still throws.
    /// </summary>
    public static void RemoveListener(string eventName, UnityAction listener)
    {
        if (!EventOfRightTypeExist(eventName, typeof(UnityEvent)))
        {
            return;
        }

        ((UnityEvent)GetEvent(eventName)).RemoveListener(listener);
    }

    public static void RemoveListener<T>(string eventName, UnityAction<T> listener)
    {
        if (!EventOfRightTypeExist(eventName, typeof(UnitySingleParamEvent<T>)))
        {
            return;
        }

        ((UnitySingleParamEvent<T>)GetEvent(eventName)).RemoveListener(listener);
    }

    public static void RemoveListener<T0, T1>(string eventName, UnityAction<T0, T1> listener)
    {
        if (!EventOfRightTypeExist(eventName, typeof(UnityDoubleParamEvent<T0, T1>)))
        {
            return;
        }

        ((UnityDoubleParamEvent<T0, T1>)GetEvent(eventName)).RemoveListener(listener);
    }

    public static void TriggerEvent(string eventName)
    {
        if (EventOfRightTypeExist(eventName, typeof(UnityEvent)))
        {
            ((UnityEvent)GetEvent(eventName)).Invoke();
        }
    }

    public static void TriggerEvent<T>(string eventName, T param)
    {
        if (EventOfRightTypeExist(eventName, typeof(UnitySingleParamEvent<T>)))
        {
            ((UnitySingleParamEvent<T>)GetEvent(eventName)).Invoke(param);
        }
    }

    public static void TriggerEvent<T0, T1>(string eventName, T0 param, T1 secondParam)
    {
        if (EventOfRightTypeExist(eventName, typeof(UnityDoubleParamEvent<T0, T1>)))
        {
            ((UnityDoubleParamEvent<T0, T1>)GetEvent(eventName)).Invoke(param, secondParam);
        }
    }

    private static void AddEvent(string eventName, object thisEvent)
    {
        // When no instance exists the event is not stored, so the listener passed to AddListener
        // is not kept.
        if (Singleton<EventManager>.Instance != null)
        {
            Singleton<EventManager>.Instance._events.Add(eventName, thisEvent);
        }
    }

    private static object GetEvent(string eventName)
    {
        // Both a missing instance and an unknown name yield null, which callers treat as no event.
        try
        {
            if (Singleton<EventManager>.Instance != null)
            {
                return Singleton<EventManager>.Instance._events[eventName];
            }

            return null;
        }
        catch (KeyNotFoundException)
        {
            return null;
        }
    }

    private static bool EventOfRightTypeExist(string eventName, Type targetType)
    {
        object thisEvent = GetEvent(eventName);

        if (thisEvent == null)
        {
            return false;
        }

        Type type = thisEvent.GetType();

        // Exact type equality, not assignability, decides the match, so even a subclass of the
        // expected event type would throw.
        if (type != targetType)
        {
            throw new Exception(string.Format(_WRONG_EVENT_TYPE_EXCEPTION, eventName, type));
        }

        return true;
    }
}
