// Stands in for Google Mobile Ads (GoogleMobileAds.Api: MobileAds, RewardedAd, AdRequest, Reward, AdErrorEventArgs): a blank rewarded ad that loads and, when shown, earns its reward and closes.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }

        public double Amount { get; set; }
    }

    public class AdErrorEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Loading and showing report back on the next frame. A shown ad earns its reward, then closes,
    /// and is no longer loaded.
    /// </summary>
    public class RewardedAd
    {
        private bool loaded;

        public RewardedAd(string adUnitId)
        {
        }

        public event EventHandler<EventArgs> OnAdLoaded;

        public event EventHandler<AdErrorEventArgs> OnAdFailedToLoad;

        public event EventHandler<Reward> OnUserEarnedReward;

        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request)
        {
            Simulation.Post(() =>
            {
                loaded = true;
                if (OnAdLoaded != null)
                    OnAdLoaded(this, EventArgs.Empty);
            });
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded)
                return;

            loaded = false;
            Simulation.Post(() =>
            {
                if (OnUserEarnedReward != null)
                    OnUserEarnedReward(this, new Reward { Type = "Reward", Amount = 1 });
                if (OnAdClosed != null)
                    OnAdClosed(this, EventArgs.Empty);
            });
        }
    }
}
