/*
 * Shows how many village reward ads the player has left and plays them on request. ShowAd only
 * sets a request flag, and Update polls each frame until a rewarded video has loaded, then shows
 * it and registers OnVideoWatched. That callback reports the view, opens the reward sequence and
 * refreshes the count, and Refresh closes the menu once none remain.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public partial class menu_AdMobViewer : GameMenu, IGameMenu
{
	public menu_AdMobViewer() : base()
	{
	}
	public void Setup(AdMobButton button)
	{
		m_AdMobButton = button;
		Refresh();
	}
	
	private void Refresh()
	{
		if (m_AdMobButton != null)
		{
			m_AdMobButton.Refresh();
		}
		int numRemaining = AdUnitManager.Instance.GetRemainingWatchCount("village");
		int numWatched = AdUnitManager.Instance.GetWatchCount("village");
		
		if (numRemaining > 0 && m_WatchAdButton != null)
		{
			UIDesaturater.SetDesaturated(m_WatchAdButton, false);
			// For example, 2 remaining and 3 watched are shown as "2/5".
			m_AdCounter.text = Core.Str.Build(numRemaining.ToString(), "/", (numWatched + numRemaining).ToString());
		}
		else
		{
			this.CloseMenu();
			return;
		}
	}
	
	protected override void OnEnable() 
	{
	}
	
	public void ChangeTopConfig()
	{
		// Do nothing
	}
	
	private void Update()
	{
		if(m_VideoRequested && AdManager.Instance.HasRewardedVideoLoaded())
		{
            // The flag is cleared before the video is shown, so a video that stays loaded is not
            // shown again on the next frame.
            m_VideoRequested = false;
			AdManager.Instance.ShowRewardedVideo();
			AdManager.Instance.SetCompletionCallback(OnVideoWatched);
		}
	}
	
	public void OnVideoWatched()
	{
		AdUnitManager.Instance.OnAdWatched("village", delegate(ServerObjects.ServerObj_Response resp)
		{
			if (resp != null && resp.success)
			{
				VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence,
					delegate(RewardSequenceScreen menu)
					{
						menu.Setup(resp, RewardSequenceScreen.Skintype.Treasure, null, null, false);
					});
				Refresh();
			}
		});
	}
	
	public void ShowAd()
	{
		if (AdUnitManager.Instance.GetRemainingWatchCount("village") > 0)
		{
			m_VideoRequested = true;
		}
	}
	
	public void OnExitClicked()
	{
		m_VideoRequested = false;
		CloseMenu();
	}

	public override void OnMenuClose()
	{
		
	}
}
