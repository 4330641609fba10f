/*
 * Offers the player rewarded ads for the "village" ad unit and shows how many watches remain.
 * ShowAd only sets a request flag. Update polls each frame until a video has loaded, then shows it
 * once and registers OnVideoWatched. That handler reports the watch and, on success, opens the
 * reward sequence and refreshes the count.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public class menu_AdMobViewer : GameMenu, IGameMenu
{
    [SerializeField]
    private GameObject m_WatchAdButton;

    [SerializeField]
    private Text m_AdCounter;

    private AdMobButton m_AdMobButton;
    private bool m_VideoRequested;

    public void Setup(AdMobButton button)
    {
        m_AdMobButton = button;
        Refresh();
    }

    /// <summary>
    /// The counter reads remaining over remaining plus GetWatchCount, so 2 remaining with a watch
    /// count of 3 shows "2/5". The menu closes when nothing remains or the button is not assigned.
    /// </summary>
    private void Refresh()
    {
        if (m_AdMobButton != null)
        {
            m_AdMobButton.Refresh();
        }
		int remainingWatchCount = Singleton<AdUnitManager>.Instance.GetRemainingWatchCount("village");
		int totalCount = Singleton<AdUnitManager>.Instance.GetWatchCount("village");
        if (remainingWatchCount > 0 && m_WatchAdButton != null)
        {
            UIDesaturater.SetDesaturated(m_WatchAdButton, false);
			m_AdCounter.text = Core.Str.Build(remainingWatchCount.ToString(), "/", (totalCount + remainingWatchCount).ToString());
        }
        else CloseMenu();
    }

    protected override void OnEnable()
    {
    }

    #region IGameMenu implementation
    public void ChangeTopConfig()
    {
    }
    #endregion

    void Update()
    {
        if (m_VideoRequested && Singleton<AdManager>.Instance.HasRewardedVideoLoaded())
        {
            // Cleared first so the same request shows the video only once.
            m_VideoRequested = false;
            Singleton<AdManager>.Instance.ShowRewardedVideo();
            Singleton<AdManager>.Instance.SetCompletionCallback(OnVideoWatched);
        }
    }

    public void OnVideoWatched()
    {
		Singleton<AdUnitManager>.Instance.OnAdWatched("village", (resp) => {
			if(resp != null && resp.success) {
				VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, menu => {
					menu.Setup(resp, RewardSequenceScreen.Skintype.Treasure);
				});
				// May close this menu if that watch used the last one.
				Refresh();
			}
		});
    }

    public void ShowAd()
    {
        if (Singleton<AdUnitManager>.Instance.GetRemainingWatchCount("village") > 0)
			m_VideoRequested = true;
    }

    public void OnExitClicked()
    {
        // Drops a pending request so Update cannot show a video after the menu closes.
        m_VideoRequested = false;
        CloseMenu();
    }

    public override void OnMenuClose()
    {
    }
}
