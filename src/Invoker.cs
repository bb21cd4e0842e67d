/*
 * Runs an action after a delay by starting a coroutine on a singleton that is kept alive across
 * scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Invoker : Singleton<Invoker>
{
    private void Start()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void ShowMethodAfterDelay(Action method, float delay)
    {
        StartCoroutine(ShowMethodAfterDelayCoroutine(method, delay));
    }

    private IEnumerator ShowMethodAfterDelayCoroutine(Action method, float delay)
    {
        yield return new WaitForSeconds(delay);
        // A null action is skipped.
        if (method != null)
        {
            method();
        }
    }
}
