/*
 * On start, sets the AppsFlyer key and app ID, then initializes AppsFlyer with a callback object
 * name.
 */
using UnityEngine;

public class AppsFlyerInit : MonoBehaviour
{
    void Start()
    {
        AppsFlyer.setAppsFlyerKey ("YOUR_APPSFLYER_DEV_KEY"); 
        AppsFlyer.setAppID ("YOUR_APP_ID"); 
        AppsFlyer.init ("YOUR_APPSFLYER_DEV_KEY", "AppsFlyerTrackerCallbacks"); 
    }
}
