// Stand-in for the Google Mobile Ads SDK for Unity (GoogleMobileAds.Api): MobileAds, AdRequest,
// BannerView, InterstitialAd, RewardBasedVideoAd and their event arguments. Every load succeeds
// (OnAdLoaded on the next frame, as the SDK calls back later). A rewarded video shown plays to its end
// at once: on the next frame it raises OnAdOpening, OnAdStarted, OnAdRewarded and OnAdClosed, and is
// no longer loaded until the next LoadAd. An interstitial shown opens and closes on the next frame;
// a banner shows nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public enum AdPosition
    {
        Bottom
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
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

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; internal set; }
        public double Amount { get; internal set; }
    }

    public static class MobileAds
    {
        /// <summary>
        /// Requests is kept only by this stub: each LoadAd adds its ad unit ID in call order, and
        /// nothing clears the list.
        /// </summary>
        public static readonly List<string> Requests = new List<string>();

        /// <summary>
        /// The app ID is ignored and nothing starts here, unlike the SDK, which initializes its ad
        /// services with it.
        /// </summary>
        public static void Initialize(string appId)
        {
        }

        // Runs what the SDK reports later on the engine's next frame.
        internal static void NextFrame(Action report)
        {
            var op = new AsyncOperation();
            op.onFinish = report;
            Engine.AddPending(op, () => true);
        }
    }

    public class BannerView
    {
        readonly string adUnitId;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        /// <summary>
        /// The ad size and position are ignored here, while in the SDK they set the banner's size
        /// and its place on the screen.
        /// </summary>
        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            MobileAds.Requests.Add(adUnitId);
            MobileAds.NextFrame(() => OnAdLoaded?.Invoke(this, EventArgs.Empty));
        }

        public void Show()
        {
        }

        public void Hide()
        {
        }

        public void SetPosition(AdPosition adPosition)
        {
        }

        public void Destroy()
        {
        }
    }

    public class InterstitialAd
    {
        readonly string adUnitId;
        bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            MobileAds.Requests.Add(adUnitId);
            MobileAds.NextFrame(() => { loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); });
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded)
            {
                return;
            }
            loaded = false;
            MobileAds.NextFrame(() =>
            {
                OnAdOpening?.Invoke(this, EventArgs.Empty);
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Destroy()
        {
        }
    }

    public class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        RewardBasedVideoAd()
        {
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            MobileAds.Requests.Add(adUnitId);
            MobileAds.NextFrame(() => { loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); });
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded)
            {
                return;
            }
            loaded = false;
            MobileAds.NextFrame(() =>
            {
                OnAdOpening?.Invoke(this, EventArgs.Empty);
                OnAdStarted?.Invoke(this, EventArgs.Empty);
                // The reward here is always of type "reward" with amount 1, whatever the ad unit,
                // while the SDK reports the reward set up for that unit.
                OnAdRewarded?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
