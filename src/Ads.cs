/*
 * Loads rewarded ads through the Google Mobile Ads SDK and shows them on request. Each RewardedAd
 * object is created with its handlers and loaded, and a new one is made after an ad closes. A
 * one-second poll raises adAvailabilityChanged once when an ad is ready, and it restarts loading
 * when none is ready or loading. ShowAd stores the callback that the reward event runs, and
 * closing the ad clears the showing state.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using System.Collections;
using UnityEngine.Events;
using System;

public class Ads : Singleton<Ads>
{
    /// <summary>
    /// Latch that makes the poll raise the ready event once per loaded ad; AdResultCallback resets
    /// it.
    /// </summary>
    bool adWasAvailable;
    bool isShowing;

    DateTime adWasVisible;

    UnityAction onFinished;

    const float checkFrequency = 1f;

    bool adCanBeWatchedAgain;

    string appID;
    string rewardedAdUnitID;

    RewardedAd rewardedAd;

    bool adIsLoading;

    private void Start()
    {
        appID = "ADMOB_APP_ID";
        rewardedAdUnitID = "ADMOB_REWARDED_AD_UNIT_ID";
        MobileAds.Initialize(appID);
        CreateAndLoadAd();

        StartCoroutine(CheckIfAdIsAvailable());
    }

    void CreateAndLoadAd()
    {
        rewardedAd = new RewardedAd(rewardedAdUnitID);
        rewardedAd.OnAdClosed += HandleRewardedAdClosed;
        rewardedAd.OnUserEarnedReward += HandleRewardedAdWatched;
        rewardedAd.OnAdFailedToLoad += HandleAdFailedToLoad;
        rewardedAd.OnAdLoaded += HandleAdLoaded;
        LoadAd();
    }

    void LoadAd()
    {
        adIsLoading = true;
        AdRequest request = new AdRequest.Builder().Build();
        rewardedAd.LoadAd(request);
    }

    void HandleRewardedAdClosed(object sender, EventArgs e)
    {
        CreateAndLoadAd();
        AdResultCallback();
    }

    void HandleRewardedAdWatched(object sender, Reward e)
    {
        onFinished();
    }

    void HandleAdFailedToLoad(object sender, AdErrorEventArgs e)
    {
        adIsLoading = false;

        EventManager.TriggerEvent("adAvailabilityChanged");
    }

    void HandleAdLoaded(object sender, EventArgs e)
    {
        adIsLoading = false;

        EventManager.TriggerEvent("adAvailabilityChanged");
    }

    IEnumerator CheckIfAdIsAvailable()
    {
        while (true)
        {
            yield return new WaitForSeconds(checkFrequency);

            if (!adWasAvailable && rewardedAd.IsLoaded() && !isShowing)
            {
                adWasAvailable = true;

                EventManager.TriggerEvent("adAvailabilityChanged");
            }
            else if (!rewardedAd.IsLoaded() && !adIsLoading)
            {
                CreateAndLoadAd();
            }
        }
    }

    public bool IsAdAvailable()
    {
        return rewardedAd.IsLoaded() && !isShowing;
    }

    public void ShowAd(UnityAction onFinished , bool adCanBeWatchedAgain = true)
    {
        adWasVisible = DateTime.UtcNow;

        this.onFinished = onFinished;

        this.adCanBeWatchedAgain = adCanBeWatchedAgain;

        // With no loaded ad nothing is shown and the callback never runs, but the event still
        // fires.
        if (rewardedAd.IsLoaded()) {
            isShowing = true;
            rewardedAd.Show();
        }

        EventManager.TriggerEvent("adAvailabilityChanged");
    }

    void AdResultCallback()
    {
        adWasVisible = DateTime.UtcNow;
        isShowing = false;
        adWasAvailable = false;

        // When this is false no event is raised here, and buttons next update from the new ad's
        // load result or from the poll.
        if (adCanBeWatchedAgain)
        {
            EventManager.TriggerEvent("adAvailabilityChanged");
        }
    }

    public bool WasAdJustShown()
    {
        // True while an ad is on screen and for one minute after it was last shown or closed.
        return isShowing || (DateTime.UtcNow - adWasVisible).TotalMinutes < 1;
    }
}
