/*
 * Lets any caller ask about connectivity with a callback. A fresh cached result is answered at
 * once; otherwise the callback is queued and a single coroutine runs the check. That coroutine
 * then delivers one result to every queued callback and clears the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Checks reachability first and then pings GAME_PING_ADDRESS, else 8.8.8.8. The result is
/// cached for 5 seconds, and concurrent callers share a single check.
/// </summary>
public class InternetConnectionChecker : Singleton<InternetConnectionChecker>
{
    private static readonly string _PING_ADDRESS = Environment.GetEnvironmentVariable("GAME_PING_ADDRESS") ?? "8.8.8.8";
    private const int _CUSTOM_CHECK_PERIOD_SEC = 5;
    private const float _PING_TIMEOUT_SEC = 5f;

    private float _lastCheckTime;
    private bool _lastCheckResult;
    private bool _checkingInProgress;
    private bool _isFirstCheck = true;

    private readonly List<UnityAction<bool>> _callbacks = new List<UnityAction<bool>>();

    protected InternetConnectionChecker()
    { }

    public static void CheckConnection(UnityAction<bool> callback)
    {
        Instance._CheckConnection(callback);
    }

    private void _CheckConnection(UnityAction<bool> callback)
    {
        // The first request always runs a real check. The cache window is measured with Time.time,
        // which is scaled game time.
        if (!_isFirstCheck && Time.time - _lastCheckTime < _CUSTOM_CHECK_PERIOD_SEC)
        {
            callback(_lastCheckResult);
            return;
        }

        AddCallback(callback);
        // Callbacks arriving mid-check join the queue without starting a second coroutine.
        if (!_checkingInProgress)
        {
            StartCoroutine(IsConnectedCoroutine());
        }
    }

    private void AddCallback(UnityAction<bool> callback)
    {
        _callbacks.Add(callback);
    }

    private IEnumerator IsConnectedCoroutine()
    {
        _checkingInProgress = true;

        if (!IsNetworkReachable())
        {
            CompleteWithResult(false);
            yield break;
        }

        Ping ping = new Ping(_PING_ADDRESS);
        float pingStartTime = Time.time;
        bool timeIsUp = false;

        // A ping answered within the timeout counts as connected; a failed ping has a time of -1.
        while (!timeIsUp)
        {
            if (ping.isDone && ping.time >= 0)
            {
                CompleteWithResult(true);
                yield break;
            }

            timeIsUp = Time.time - pingStartTime >= _PING_TIMEOUT_SEC;
            if (!timeIsUp)
            {
                yield return null;
            }
        }

        // After the timeout, one last look catches a ping that finished on the final frame.
        CompleteWithResult(ping.isDone && ping.time >= 0);
    }

    private static bool IsNetworkReachable()
    {
        return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork ||
               Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork;
    }

    private void CompleteWithResult(bool result)
    {
        // Time and result are stored before the callbacks run. A callback that asks again then
        // gets the cached answer instead of adding to the list being iterated.
        _lastCheckTime = Time.time;
        _lastCheckResult = result;
        _isFirstCheck = false;

        foreach (UnityAction<bool> callback in _callbacks)
        {
            callback(result);
        }

        _callbacks.Clear();

        _checkingInProgress = false;
    }
}
