using UnityEngine;
using System;
using GoogleMobileAds.Api;

public class AdManager : Singleton<AdManager>
{
    public AdManager() {}

    string m_BannerUnitID;
    string m_InterUnitID;
    string m_RewardedUnitID;

    BannerView m_BannerView;
    AdPosition m_BannerPosition;

    RewardBasedVideoAd m_RewardedVideo;
    InterstitialAd m_Interstitial;

    bool m_IsAdRunning = false;
    Reward m_AdReward = null;
    System.Action m_OnVideoComplete;

    /// <summary>
    /// Only one callback is held. A new call replaces the previous one, and null clears it.
    /// </summary>
    public void SetCompletionCallback(System.Action onComplete)
    {
        m_OnVideoComplete = null;
        m_OnVideoComplete = onComplete;
    }

    public void Init(string appId, string unitIdBanner, string unitIdInter, string unitIdRewarded)
    {
        if (string.IsNullOrEmpty(appId))
        {
            // With no app id, all three unit ids are replaced by these fixed ones, so any unit ids
            // passed in are ignored.
            appId = "ca-app-pub-3940256099942544~3347511713";
            unitIdBanner = "ca-app-pub-3940256099942544/6300978111";
            unitIdInter = "ca-app-pub-3940256099942544/1033173712";
            unitIdRewarded = "ca-app-pub-3940256099942544/5224354917";
        }

        m_BannerUnitID = unitIdBanner;
        m_InterUnitID = unitIdInter;
        m_RewardedUnitID = unitIdRewarded;

        if (!m_InChina)
        {
            Debug.Log("[AdManager] user is not in China");
        }

        // The unit ids are stored before this call, so the Init* methods can run right after Init
        // returns.
        MobileAds.Initialize(appId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_BannerView != null)
        {
            m_BannerView.Destroy();
        }

        if (m_Interstitial != null)
        {
            m_Interstitial.Destroy();
        }
    }

    /// <summary>
    /// True from when an ad opens or starts until it closes or grants its reward. Banner and
    /// interstitial events set it too.
    /// </summary>
    public bool AdRunning { get { return m_IsAdRunning; } }

    /// <summary>
    /// Hands out the pending reward once and clears it. A second call returns null until another
    /// video grants a reward.
    /// </summary>
    public Reward ClaimAdReward()
    {
        Reward ret     = m_AdReward;
        m_AdReward    = null;
        return ret;
    }

    //------------------------------------------------------------------
    // interstitial
    public void InitInterstitial()
    {
        if (string.IsNullOrEmpty(m_InterUnitID))
        {
            Debug.LogError("No unit id set! Consider calling init first");
            return;
        }

        // Each call builds a new interstitial and requests it. Nothing here reloads after a close,
        // so call this again for the next one.
        m_Interstitial = new InterstitialAd(m_InterUnitID);

        // Called when an ad request has successfully loaded.
        m_Interstitial.OnAdLoaded += HandleOnAdLoaded;

        // Called when an ad request failed to load.
        m_Interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;

        // Called when an ad is shown.
        m_Interstitial.OnAdOpening += HandleOnAdOpened;

        // Called when the ad is closed.
        m_Interstitial.OnAdClosed += HandleOnAdClosed;

        // Called when the ad click caused the user to leave the application.
        m_Interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;

        AdRequest request = new AdRequest.Builder().Build();

        m_Interstitial.LoadAd(request);
    }

    public bool HasInterstitial()
    {
        return m_Interstitial != null && m_Interstitial.IsLoaded();
    }

    public void ShowInterstitial()
    {
        if (HasInterstitial())
            m_Interstitial.Show();
    }

    //------------------------------------------------------------------
    // rewarded videos
    public void InitRewardedVideo()
    {
        if (string.IsNullOrEmpty(m_RewardedUnitID))
        {
            Debug.LogError("No unit id set! Consider calling init first");
            return;
        }

        // RewardBasedVideoAd.Instance is shared. Each handler is removed before it is added, so a
        // second call does not make an event run its handler twice.
        m_RewardedVideo = RewardBasedVideoAd.Instance;

        // Called when an ad request has successfully loaded.
        m_RewardedVideo.OnAdLoaded -= HandleRewardBasedVideoLoaded;
        m_RewardedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;

        // Called when an ad request failed to load.
        m_RewardedVideo.OnAdFailedToLoad -= HandleRewardBasedVideoFailedToLoad;
        m_RewardedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;

        // Called when an ad is shown.
        m_RewardedVideo.OnAdOpening -= HandleRewardBasedVideoOpened;
        m_RewardedVideo.OnAdOpening += HandleRewardBasedVideoOpened;

        // Called when the ad starts to play.
        m_RewardedVideo.OnAdStarted -= HandleRewardBasedVideoStarted;
        m_RewardedVideo.OnAdStarted += HandleRewardBasedVideoStarted;

        // Called when the user should be rewarded for watching a video.
        m_RewardedVideo.OnAdRewarded -= HandleRewardBasedVideoRewarded;
        m_RewardedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;

        // Called when the ad is closed.
        m_RewardedVideo.OnAdClosed -= HandleRewardBasedVideoClosed;
        m_RewardedVideo.OnAdClosed += HandleRewardBasedVideoClosed;

        // Called when the ad click caused the user to leave the application.
        m_RewardedVideo.OnAdLeavingApplication -= HandleRewardBasedVideoLeftApplication;
        m_RewardedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;

        RequestRewardedVideo();
    }

    void RequestRewardedVideo()
    {
        Debug.Log("[AdManager] Requestiong AdMob video.");

        AdRequest request = new AdRequest.Builder().Build();
        m_RewardedVideo.LoadAd(request, m_RewardedUnitID);
    }

    public bool HasRewardedVideoLoaded()
    {
        // Stays null until InitRewardedVideo has run with a unit id set.
        if (m_RewardedVideo != null)
        {
            Debug.Log("[AdManager] AdMob video loaded.");

            return m_RewardedVideo.IsLoaded();
        }

        Debug.Log("[AdManager] AdMob video failed to load.");

        return false;
    }

    public void ShowRewardedVideo()
    {
        if (HasRewardedVideoLoaded())
        {
            Debug.Log("[AdManager] Showing AdMob video.");
            m_RewardedVideo.Show();
        }
    }

    //------------------------------------------------------------------
    // banner
    public void InitBanner(AdPosition position)
    {
        if (string.IsNullOrEmpty(m_BannerUnitID))
        {
            Debug.LogError("No unit id set! Consider calling init first");
            return;
        }

        // create the banner
        if (m_BannerView == null)
        {
            m_BannerView = new BannerView(m_BannerUnitID, AdSize.Banner, position);
            m_BannerPosition = position;
            // The banner is created hidden, so it only appears once ShowBanner is called.
            m_BannerView.Hide();

            // These are the same handlers the interstitial uses, so opening or closing a banner
            // also changes AdRunning.
            m_BannerView.OnAdLoaded += HandleOnAdLoaded;

            // Called when an ad request failed to load.
            m_BannerView.OnAdFailedToLoad += HandleOnAdFailedToLoad;

            // Called when an ad is shown.
            m_BannerView.OnAdOpening += HandleOnAdOpened;

            // Called when the ad is closed.
            m_BannerView.OnAdClosed += HandleOnAdClosed;

            // Called when the ad click caused the user to leave the application.
            m_BannerView.OnAdLeavingApplication += HandleOnAdLeavingApplication;

            LoadNewBannerAd();
        }
        else if (position != m_BannerPosition)
        {
            m_BannerView.SetPosition(position);
            m_BannerPosition = position;
        }
    }

    void LoadNewBannerAd()
    {
        // InitBanner assigns m_BannerView before calling this, so this branch does not loop back
        // into it from there.
        if (m_BannerView == null)
            InitBanner(AdPosition.Bottom);

        AdRequest request = new AdRequest.Builder().Build();
        m_BannerView.LoadAd(request);
    }

    public void ShowBanner()
    {
        // Init must have set a banner unit id first. Otherwise InitBanner returns early and
        // m_BannerView stays null.
        if (m_BannerView == null)
            InitBanner(AdPosition.Bottom);

        m_BannerView.Show();
    }

    #region RewardBasedVideo callback handlers

    void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
        Debug.Log("[AdManager] callback: Rewarded video loaded.");
        print("HandleRewardBasedVideoLoaded event received");
    }

    void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        Debug.Log("[AdManager] callback: Rewarded video failed to load.");
        print("HandleRewardBasedVideoFailedToLoad event received with message: " + args.Message);
    }

    void HandleRewardBasedVideoOpened(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoOpened event received");
    }

    void HandleRewardBasedVideoStarted(object sender, EventArgs args) {
        print("HandleRewardBasedVideoStarted event received");
        // Only the start of playback marks a rewarded video as running. Opening alone does not.
        m_IsAdRunning = true;
    }

    void HandleRewardBasedVideoClosed(object sender, EventArgs args) {
        print("HandleRewardBasedVideoClosed event received");
        m_IsAdRunning = false;
        // The next video is requested as soon as one closes, so another is ready for the next
        // ShowRewardedVideo.
        RequestRewardedVideo();
    }

    void HandleRewardBasedVideoRewarded(object sender, Reward args) {
        Debug.Log("[AdManager] callback: Rewarded video completed.");

        string type = args.Type;
        double amount = args.Amount;
        // The reward is stored before the callback runs, so the callback can already call
        // ClaimAdReward.
        m_AdReward = args;
        m_IsAdRunning = false;

        if (m_OnVideoComplete != null)
        {
            // This runs when the reward is granted, which can be before the ad closes.
            m_OnVideoComplete();
        }

        print("HandleRewardBasedVideoRewarded event received for " + amount.ToString() + " " + type);
    }

    void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoLeftApplication event received");
    }

    #endregion

    #region Banner callback handlers

    void HandleOnAdLoaded(object sender, EventArgs args)
    {
        print("HandleAdLoaded event received");
    }

    void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        print("HandleFailedToReceiveAd event received with message: " + args.Message);
    }

    void HandleOnAdOpened(object sender, EventArgs args)
    {
        print("HandleAdOpened event received");
        m_IsAdRunning = true;
    }

    void HandleOnAdClosed(object sender, EventArgs args)
    {
        print("HandleAdClosed event received");
        m_IsAdRunning = false;
    }

    void HandleOnAdLeavingApplication(object sender, EventArgs args)
    {
        print("HandleAdLeavingApplication event received");
    }

    #endregion

    #region CMP callback handlers

    void HandleCMPRewardBasedVideoFailedToLoad(object sender, EventArgs args)
    {
        Debug.Log("[AdManager] callback: Rewarded video failed to load.");
        print("HandleRewardBasedVideoFailedToLoad event received with message: " + args.GetType().ToString());
    }

    void HandleCMPRewardBasedVideoRewarded(object sender, EventArgs args) {
        Debug.Log("[AdManager] callback: Rewarded video completed.");

        string type = args.GetType().ToString();
        m_IsAdRunning = false;

        if (m_OnVideoComplete != null)
        {
            m_OnVideoComplete();
        }

        print("HandleRewardBasedVideoRewarded event received for " + type);
    }

    #endregion

    bool m_InChina = false;

    // toutiao!
    string m_ToutiaoPlacementID = "YOUR_TOUTIAO_PLACEMENT_ID";
}
