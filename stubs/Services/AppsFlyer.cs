// Stands in for the AppsFlyer SDK (the global AppsFlyer class): records the calls, no network.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Keeps each call as "method arguments" until Simulation.Reset.</summary>
public static class AppsFlyer
{
    public static readonly List<string> Calls = new List<string>();

    static AppsFlyer()
    {
        Simulation.WasReset += () => Calls.Clear();
    }

    public static void setAppsFlyerKey(string key)
    {
        Calls.Add("setAppsFlyerKey " + key);
    }

    public static void setAppID(string appleAppId)
    {
        Calls.Add("setAppID " + appleAppId);
    }

    public static void init(string devKey, string callbackObject)
    {
        Calls.Add("init " + devKey + " " + callbackObject);
    }
}
