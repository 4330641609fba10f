using System;
using UnityEngine;
using GoogleMobileAds.Api;

public partial class AdManager : Singleton<AdManager>
{
    private string m_ToutiaoPlacementID = "YOUR_TOUTIAO_PLACEMENT_ID";

    /// <summary>
    /// Replaces any earlier callback instead of adding to it. Only one completion action is held,
    /// and the rewarded handlers invoke it.
    /// </summary>
    public void SetCompletionCallback(Action onComplete) 
    {
        this.m_OnVideoComplete = null;
        this.m_OnVideoComplete = onComplete;
    }

    // ---------------------- AdMob ----------------------

    public void Init(string appId, string unitIdBanner, string unitIdInter, string unitIdRewarded)
	{
        // A null or empty app id switches all three unit ids to test values, overriding the ones
        // passed in.
        if (string.IsNullOrEmpty(appId))
        {
            // set test values
            appId               = "ca-app-pub-3940256099942544~3347511713";
            unitIdBanner        = "ca-app-pub-3940256099942544/6300978111";
            unitIdInter         = "ca-app-pub-3940256099942544/1033173712";
            unitIdRewarded      = "ca-app-pub-3940256099942544/5224354917";
        }

        Debug.Log("[AdManager] initializing AdManager... checking country code.");
        // Store these before any Init call. Those methods log an error and return while their unit
        // id is empty.
        m_BannerUnitID = unitIdBanner;
        m_InterUnitID = unitIdInter;
        m_RewardedUnitID = unitIdRewarded;

        // m_InChina only changes logging here. AdMob is initialized either way.
        if (!m_InChina)
        {
            Debug.Log("[AdManager] user is not in China");
        }

        Debug.Log("[AdManager] Initializing AdMob.");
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

    public bool AdRunning
    {
        get { return m_IsAdRunning; }
    }

    /// <summary>
    /// Hands out a reward at most once. The stored reward is cleared, so later calls return null
    /// until the next rewarded callback.
    /// </summary>
    public Reward ClaimAdReward()
    {
        Reward reward = m_AdReward;
        m_AdReward = null;
        return reward;
    }

    /// <summary>
    /// Each call builds a new interstitial and starts a load. Its handlers are shared with the
    /// banner, so both update AdRunning.
    /// </summary>
    public void InitInterstitial()
    {
        if (string.IsNullOrEmpty(m_InterUnitID))
        {
            Debug.LogError("No unit id set! Consider calling init first");
            return;
        }

        // Initialize an InterstitialAd.
        this.m_Interstitial = new InterstitialAd(m_InterUnitID);
        this.m_Interstitial.OnAdLoaded += this.HandleOnAdLoaded;
        this.m_Interstitial.OnAdFailedToLoad += this.HandleOnAdFailedToLoad;
        this.m_Interstitial.OnAdOpening += this.HandleOnAdOpened;
        this.m_Interstitial.OnAdClosed += this.HandleOnAdClosed;
        this.m_Interstitial.OnAdLeavingApplication += this.HandleOnAdLeavingApplication;
        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the interstitial with the request.
        this.m_Interstitial.LoadAd(request);
    }

    public bool HasInterstitial()
    {
        return this.m_Interstitial != null && this.m_Interstitial.IsLoaded();
    }

    /// <summary>
    /// Does nothing until the load reported by IsLoaded has finished.
    /// </summary>
    public void ShowInterstitial()
    {
        if (this.HasInterstitial())
        {
            this.m_Interstitial.Show();
        }
    }

    /// <summary>
    /// RewardBasedVideoAd.Instance is one shared object. Each call removes every handler before
    /// adding it, so they fire once however often this is called.
    /// </summary>
    public void InitRewardedVideo()
    {

        if (string.IsNullOrEmpty(m_RewardedUnitID))
        {
            Debug.LogError("No unit id set! Consider calling init first");
            return;
        }

        // Get singleton reward based video ad reference.
        this.m_RewardedVideo = RewardBasedVideoAd.Instance;

        // Called when an ad request has successfully loaded.
        this.m_RewardedVideo.OnAdLoaded -= this.HandleRewardBasedVideoLoaded;
        this.m_RewardedVideo.OnAdLoaded += this.HandleRewardBasedVideoLoaded;
        // Called when an ad request failed to load.
        this.m_RewardedVideo.OnAdFailedToLoad -= this.HandleRewardBasedVideoFailedToLoad;
        this.m_RewardedVideo.OnAdFailedToLoad += this.HandleRewardBasedVideoFailedToLoad;
        // Called when an ad is shown.
        this.m_RewardedVideo.OnAdOpening -= this.HandleRewardBasedVideoOpened;
        this.m_RewardedVideo.OnAdOpening += this.HandleRewardBasedVideoOpened;
        // Called when the ad starts to play.
        this.m_RewardedVideo.OnAdStarted -= this.HandleRewardBasedVideoStarted;
        this.m_RewardedVideo.OnAdStarted += this.HandleRewardBasedVideoStarted;
        // Called when the user should be rewarded for watching a video.
        this.m_RewardedVideo.OnAdRewarded -= this.HandleRewardBasedVideoRewarded;
        this.m_RewardedVideo.OnAdRewarded += this.HandleRewardBasedVideoRewarded;
        // Called when the ad is closed.
        this.m_RewardedVideo.OnAdClosed -= this.HandleRewardBasedVideoClosed;
        this.m_RewardedVideo.OnAdClosed += this.HandleRewardBasedVideoClosed;
        // Called when the ad click caused the user to leave the application.
        this.m_RewardedVideo.OnAdLeavingApplication -= this.HandleRewardBasedVideoLeftApplication;
        this.m_RewardedVideo.OnAdLeavingApplication += this.HandleRewardBasedVideoLeftApplication;

        this.RequestRewardedVideo();
    }

    

    /// <summary>
    /// Also called after every close, so the next video loads while the game continues.
    /// </summary>
    private void RequestRewardedVideo()
    {
        Debug.Log("[AdManager] Requestiong AdMob video.");
        AdRequest request = new AdRequest.Builder().Build();
        this.m_RewardedVideo.LoadAd(request, m_RewardedUnitID);
    }

    /// <summary>
    /// Returns false before InitRewardedVideo has set the instance.
    /// </summary>
    public bool HasRewardedVideoLoaded()
    {
        if (this.m_RewardedVideo != null)
        {
            Debug.Log("[AdManager] AdMob video loaded.");
            return this.m_RewardedVideo.IsLoaded();
        }
        Debug.Log("[AdManager] AdMob video failed to load.");
        return false;
    }

    public void ShowRewardedVideo()
    {
        if (this.HasRewardedVideoLoaded())
        {
            Debug.Log("[AdManager] Showing AdMob video.");
            this.m_RewardedVideo.Show();
        }
    }


    /// <summary>
    /// The first call creates a hidden banner and starts its load, and ShowBanner displays it.
    /// Later calls only move it, and only when the position differs.
    /// </summary>
    public void InitBanner(AdPosition position)
    {

        if (string.IsNullOrEmpty(m_BannerUnitID))
        {
            Debug.LogError("No unit id set! Consider calling init first");
            return;
        }
        if (this.m_BannerView == null)
        {
            // Create a 320x50 banner at the given position.
            this.m_BannerView = new BannerView(m_BannerUnitID, AdSize.Banner, position);
            this.m_BannerPosition = position;
            // Hidden at creation so the banner stays invisible until ShowBanner.
            this.m_BannerView.Hide();
            // Called when an ad request has successfully loaded.
            this.m_BannerView.OnAdLoaded += this.HandleOnAdLoaded;
            // Called when an ad request failed to load.
            this.m_BannerView.OnAdFailedToLoad += this.HandleOnAdFailedToLoad;
            // Called when an ad is clicked.
            this.m_BannerView.OnAdOpening += this.HandleOnAdOpened;
            // Called when the user returned from the app after an ad click.
            this.m_BannerView.OnAdClosed += this.HandleOnAdClosed;
            // Called when the ad click caused the user to leave the application.
            this.m_BannerView.OnAdLeavingApplication += this.HandleOnAdLeavingApplication;

            this.LoadNewBannerAd();
        }
        else if (position != this.m_BannerPosition)
        {
            this.m_BannerView.SetPosition(position);
            this.m_BannerPosition = position;
        }
    }

    

    private void LoadNewBannerAd()
    {
        if (this.m_BannerView == null)
        {
            InitBanner(AdPosition.Bottom);
        }
        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the banner with the request.
        this.m_BannerView.LoadAd(request);
    }

    /// <summary>
    /// Creates a bottom banner first if none exists.
    /// </summary>
    public void ShowBanner()
    {
        if (this.m_BannerView == null)
        {
            InitBanner(AdPosition.Bottom);
        }
		this.m_BannerView.Show();
	}

    #region RewardBasedVideo callback handlers

    private void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
        Debug.Log("[AdManager] callback: Rewarded video loaded.");
        MonoBehaviour.print("HandleRewardBasedVideoLoaded event received");
    }

    private void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        Debug.Log("[AdManager] callback: Rewarded video failed to load.");
        MonoBehaviour.print(
            "HandleRewardBasedVideoFailedToLoad event received with message: " + args.Message);
    }

    private void HandleRewardBasedVideoOpened(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoOpened event received");
    }

    /// <summary>
    /// AdRunning stays true from video start until the reward or close callback.
    /// </summary>
    private void HandleRewardBasedVideoStarted(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoStarted event received");
        m_IsAdRunning = true;
    }

    private void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoClosed event received");
        m_IsAdRunning = false;
        // Requests the next video right after this one closes.
        this.RequestRewardedVideo();
    }

    private void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        Debug.Log("[AdManager] callback: Rewarded video completed.");
        string type = args.Type;
        double amount = args.Amount;
        // Stored before the callback runs, so the callback can already call ClaimAdReward.
        m_AdReward = args;
        m_IsAdRunning = false;
        if (this.m_OnVideoComplete != null)
        {
            this.m_OnVideoComplete();
        }

        MonoBehaviour.print(
            "HandleRewardBasedVideoRewarded event received for "
                        + amount.ToString() + " " + type);
    }

    private void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoLeftApplication event received");
    }

    #endregion
    #region Banner callback handlers

    private void HandleOnAdLoaded(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdLoaded event received");
    }

    private void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        MonoBehaviour.print("HandleFailedToReceiveAd event received with message: " + args.Message);
    }

    private void HandleOnAdOpened(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdOpened event received");
        m_IsAdRunning = true;
    }

    private void HandleOnAdClosed(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdClosed event received");
        m_IsAdRunning = false;
    }

    private void HandleOnAdLeavingApplication(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdLeavingApplication event received");
    }

    #endregion

    #region CMP Banner callback handlers
    private void HandleCMPRewardBasedVideoFailedToLoad(object sender, EventArgs args)
    {
        Debug.Log("[AdManager] callback: Rewarded video failed to load.");
        MonoBehaviour.print(
            "HandleRewardBasedVideoFailedToLoad event received with message: " + args.GetType());
    }

    /// <summary>
    /// Runs the same completion callback but stores no reward.
    /// </summary>
    private void HandleCMPRewardBasedVideoRewarded(object sender, EventArgs args)
    {
        Debug.Log("[AdManager] callback: Rewarded video completed.");
        string amount = args.GetType().ToString();
        m_IsAdRunning = false;
        if (this.m_OnVideoComplete != null)
        {
            this.m_OnVideoComplete();
        }

        MonoBehaviour.print(
            "HandleRewardBasedVideoRewarded event received for "
                        + amount);
    }
    #endregion
}
