// Stand-in for the Google Mobile Ads SDK for Unity (GoogleMobileAds.Api): MobileAds, AdRequest,
// BannerView, InterstitialAd, RewardBasedVideoAd and their event arguments. Every load fails with
// "No fill" through the ad's OnAdFailedToLoad event; nothing ever loads, opens or rewards.
using System;
using System.Collections.Generic;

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
        public string Type { get; }
        public double Amount { get; }
    }

    public static class MobileAds
    {
        public static readonly List<string> Requests = new List<string>();

        public static void Initialize(string appId)
        {
        }

        internal static AdFailedToLoadEventArgs NoFill(string adUnitId)
        {
            Requests.Add(adUnitId);
            return new AdFailedToLoadEventArgs { Message = "No fill" };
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

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            OnAdFailedToLoad?.Invoke(this, MobileAds.NoFill(adUnitId));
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
            OnAdFailedToLoad?.Invoke(this, MobileAds.NoFill(adUnitId));
        }

        public bool IsLoaded()
        {
            return false;
        }

        public void Show()
        {
        }

        public void Destroy()
        {
        }
    }

    public class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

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
            OnAdFailedToLoad?.Invoke(this, MobileAds.NoFill(adUnitId));
        }

        public bool IsLoaded()
        {
            return false;
        }

        public void Show()
        {
        }
    }
}
