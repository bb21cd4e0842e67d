/*
 * Keeps its GameObject alive across scene loads by calling DontDestroyOnLoad in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class FacebookManager : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public static void SendFacebookCustomEvent(string eventName, Dictionary<string, object> parameters = null)
    {
    }

    private void OnApplicationPause(bool pauseStatus)
    {
    }
}
