using System.Collections;
using System.Collections.Generic;
using DB;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public partial class submenu_ShopVip : MonoBehaviour
{
	private void Awake()
	{
		m_LeftButton.onClick.AddListener(OnLeftButtonClicked);
		m_RightButton.onClick.AddListener(OnRightButtonClicked);
	}

	private void Update()
	{
		// Compare with last frame's state so the focused tier updates once, on the frame the
		// carousel comes to rest, not every frame while it stays still.
		bool carouselStopped = m_Carousel.IsStopped();

		// If carousel has stopped, update current tier
		if (!m_CarouselWasStopped && carouselStopped)
		{
			// Carousel slot 0 holds the no-tier widget, so the sorted tier index is the slot minus
			// one.
			int index = m_Carousel.GetCurrentIndex() - 1;
			m_FocusedTier = GSVipTier.GetTierByIndex(index);
			UpdateButtonVisibility();
		}

		m_CarouselWasStopped = carouselStopped;
	}

	public void OnShopMenuOpened()
	{
		Singleton<LoadingManager>.Instance.DisableInputBlocker();
	}

	public void Setup()
	{
		Initialize();
		Rebuild();

		GSVipTier currentTier = Singleton<VipManager>.Instance.GetCurrentTier();
		// The header shows a 1-based tier number, or "0" when there is no current tier.
		m_HeaderText.text = LocUtil.Localize("TXT_UI_VipHeader", currentTier != null ? (currentTier.GetSortedIndex() + 1).ToString() : "0");

		GSVipReward[] uncollectedRewards = Singleton<VipManager>.Instance.GetUncollectedRewards();
		// Free points take priority. Uncollected rewards are left for a later Setup once the free
		// points are recorded.
		if (!Singleton<VipManager>.Instance.VipData.CollectedFreeVipPoints)
		{
			StartCoroutine(CollectFreePointsCoroutine());
		}
		else if (uncollectedRewards.Length > 0)
		{
			StartCoroutine(CollectAllRewardsCoroutine(uncollectedRewards));
		}
	}

	private void Initialize()
	{
		// Widgets are only built once, even if Setup is called again.
		if (m_Initialized)
		{
			return;
		}

		// Hide tooltip before creating widgets to avoid weird layout issues
		m_VipTooltip.gameObject.SetActive(false);
		m_VipTierExample.SetActive(true);

		// Create transforms for the layout elements
		var layoutElements = new List<RectTransform>();
		// The first carousel slot is the no-tier widget, which shifts every tier widget by one.
		layoutElements.Add(CreateTierWidget(null));
		GSVipTier[] sortedTiers = GSVipTier.GetSortedTiers();
		for (int i = 0; i < sortedTiers.Length; i++)
		{
			layoutElements.Add(CreateTierWidget(sortedTiers[i]));
		}

		// Destroy is deferred to the end of the frame, so the template is detached first to keep
		// it out of the carousel layout.
		m_VipTierExample.transform.SetParent(null);
		Destroy(m_VipTierExample);
		
		m_Carousel.Setup(layoutElements.ToArray(), null);
		// Forces the layout now so the carousel knows widget positions before snapping.
		Canvas.ForceUpdateCanvases();

		GSVipReward[] uncollectedRewards = Singleton<VipManager>.Instance.GetUncollectedRewards();
		// When rewards are pending, the reward sequence scrolls the carousel itself instead.
		if (uncollectedRewards.Length == 0)
		{
			SnapToTier(Singleton<VipManager>.Instance.GetCurrentTier());
			UpdateButtonVisibility();
		}

		m_Initialized = true;
	}

	private void Rebuild()
	{
		for (int i = 0; i < m_TierWidgets.Count; i++)
		{
			m_TierWidgets[i].Rebuild();
		}
	}

	private RectTransform CreateTierWidget(GSVipTier tier)
	{
		// Create object and add to list of widgets
		GameObject obj = GameObject.Instantiate(m_VipTierExample, m_CarouselParent, worldPositionStays:false);
		VipTierWidget widget = obj.GetComponent<VipTierWidget>();
		widget.Setup(tier, OnInfoButtonClicked);
		m_TierWidgets.Add(widget);

		return obj.transform as RectTransform;
	}

	private void MoveToTier(GSVipTier tier, UnityEngine.Events.UnityAction<int> onComplete = null)
	{
		m_FocusedTier = tier;
		int index = 0;
		if (m_FocusedTier != null)
		{
			index = m_FocusedTier.GetSortedIndex() + 1;
		}

		m_Carousel.ScrollToIndex(index, completeAction: onComplete);
	}

	private void SnapToTier(GSVipTier tier)
	{
		m_FocusedTier = tier;
		int index = 0;
		if (m_FocusedTier != null)
		{
			index = m_FocusedTier.GetSortedIndex() + 1;
		}

		m_Carousel.SnapToIndex(index);
	}

	private void UpdateButtonVisibility()
	{
		// Disable left button if at the first tier, null tier counts as the first tier
		m_LeftButton.gameObject.SetActive(m_FocusedTier != null);

		// Disable right button if at the last tier
		m_RightButton.gameObject.SetActive(m_FocusedTier == null || m_FocusedTier.GetSortedIndex() < GSVipTier.MaxLevel - 1);
	}

	private VipTierWidget GetTierWidget(GSVipTier tier)
	{
		// Null tier is the first tier
		if (tier == null)
		{
			return m_TierWidgets[0];
		}

		// Sorted index plus one due to null tier
		return m_TierWidgets[tier.GetSortedIndex() + 1];
	}

	private IEnumerator CollectFreePointsCoroutine()
	{
		Singleton<LoadingManager>.Instance.EnableInputBlocker();

		// Get free points and move to the first tier
		ServerObj_Response response = null;
		// The server request is sent before scrolling, so it runs while the scroll and story play.
		// It is only awaited after the story.
		Singleton<VipManager>.Instance.GiveFreePoints(serverResponse => {
			response = serverResponse;
		});

		bool complete = false;
		MoveToTier(null, index => {
			complete = true;
		});

		yield return new WaitUntil(() => complete);
		yield return new WaitForSeconds(m_PreFreePointsCollectionDelay);

		// Play story
		int storyID = GSProperties.ByIdAsInt("vipTutorialStoryID");
		StoryDB.BattleStory story = StoryDB.ByID(storyID);
		
		complete = false;
		if (story != null)
		{
			// The story popup needs input, so the blocker is lifted while it plays.
			Singleton<LoadingManager>.Instance.DisableInputBlocker();
			PopupManager.Instance().NewStoryPopup(story, completeCall: () => complete = true);
		}
		else
		{
			Debug.LogErrorFormat("Could not find BattleStory with ID: {0}", storyID);
			complete = true;
		}

		yield return new WaitUntil(() => complete);

		// Wait for reward response
		yield return new WaitWhile(() => response == null);

		if (!response.success)
		{
			Debug.LogErrorFormat("Received error while trying to give out free VIP points: {0}", response.error);
			yield break;
		}

		Singleton<LoadingManager>.Instance.EnableInputBlocker();

		// Rebuild the tier
		VipTierWidget widget = GetTierWidget(null);
		widget.Rebuild();

		// Wait for the bar to fill up
		yield return StartCoroutine(AnimateProgressBarCoroutine(widget, 0, Singleton<VipManager>.Instance.VipPoints));

		Singleton<LoadingManager>.Instance.DisableInputBlocker();
	}

	private IEnumerator CollectAllRewardsCoroutine(GSVipReward[] uncollectedRewards)
	{
		Singleton<LoadingManager>.Instance.EnableInputBlocker();

		// Reward sequence will blur the screen, this will block players from dismissing it
		m_RewardSequenceOverlay.SetActive(false);

		for (int i = 0; i < uncollectedRewards.Length; i++)
		{
			// Rewards are collected one at a time, each sequence finishing before the next starts.
			yield return StartCoroutine(CollectRewardCoroutine(uncollectedRewards[i], snapToPanel:i == 0));
		}

		// Zoop out overlay
		ZoopAnimation.StartZoop(m_RewardSequenceOverlay, false);
		yield return new WaitForSeconds(ZoopAnimation.ZOOP_DURATION);

		// Setup only starts this coroutine with at least one reward, so the array is never empty
		// here.
		GSVipReward lastReward = uncollectedRewards[uncollectedRewards.Length - 1];
		if (lastReward.IsTierReward)
		{
			int index = 0;
			if (m_FocusedTier != null)
			{
				index = m_FocusedTier.GetSortedIndex() + 1;
			}

			bool moved = false;
			// After a tier reward, focus moves one slot right to the next tier. Slot numbering is
			// the sorted index plus one.
			MoveToTier(GSVipTier.GetTierByIndex(index), i => {
				moved = true;
			});

			yield return new WaitUntil(() => moved);
		}

		// Fill the progress bar further if there are more points than the last reward required
		if (lastReward.RequiredPoints < Singleton<VipManager>.Instance.VipPoints)
		{
			VipTierWidget widget = GetTierWidget(m_FocusedTier);
			yield return StartCoroutine(AnimateProgressBarCoroutine(widget, lastReward.RequiredPoints, Singleton<VipManager>.Instance.VipPoints));
		}

		Singleton<LoadingManager>.Instance.DisableInputBlocker();
	}

	private IEnumerator CollectRewardCoroutine(GSVipReward reward, bool snapToPanel)
	{
		// Zoop out overlay if it's already up (which would happen if multiple rewards are being collected)
		if (m_RewardSequenceOverlay.activeInHierarchy)
		{
			ZoopAnimation.StartZoop(m_RewardSequenceOverlay, false);
			yield return new WaitForSeconds(ZoopAnimation.ZOOP_DURATION);
		}

		// Snap to the correct panel based on the current tier
		GSVipTier tier = reward.GetTier();
		VipTierWidget tierWidget = GetTierWidget(tier);
		// Only scrolls when the reward's tier is not already focused. The new tier's bar is reset
		// to empty first, so it fills from zero.
		if (!ReferenceEquals(m_FocusedTier, tier))
		{
			tierWidget.SetProgressBarValue(0);

			bool moved = false;
			MoveToTier(tier, index => moved = true);

			yield return new WaitUntil(() => moved);
		}

		IVipRewardWidget rewardWidget = tierWidget.GetRewardWidget(reward);
		GSVipReward rewardData = rewardWidget.RewardData;

		// For example, a 2 second fill with a 0.25 percent starts particles 0.5 seconds in. The
		// later wait covers the remaining 1.5 seconds.
		float particleDelay = m_RewardSequenceBarFillDuration * m_RewardParticleFillDelayPercent;

		// Swell the progress bar, delaying particles if needed
		StartCoroutine(AnimateProgressBarCoroutine(tierWidget, rewardData.GetPreviousRewardRequiredPoints(), rewardData.RequiredPoints));
		yield return new WaitForSeconds(particleDelay);
		if (rewardData.IsTierReward)
		{
			for (int i = 0; i < m_RewardParticles.Length; i++)
			{
				m_RewardParticles[i].Play();
			}
		}

		// Wait for the progress bar to fill up
		yield return new WaitForSeconds(m_RewardSequenceBarFillDuration - particleDelay);

		// Play reward FX
		float delay = rewardWidget.PlayRewardFX();
		yield return new WaitForSeconds(delay);

		// Zoop overlay
		ZoopAnimation.StartZoop(m_RewardSequenceOverlay, true);
		rewardWidget.ShowTooltip();

		// Start collecting reward rewards
		ServerObj_Response rewardResponse = null;
		bool responded = false;
		// An unsuccessful or null response leaves rewardResponse null, so this reward's sequence
		// ends once the response has come and the next reward follows.
		Singleton<VipManager>.Instance.CollectReward(reward.id, response => {
			responded = true;
			if (response != null && response.success)
			{
				rewardResponse = response;
			}
			else
			{
				Debug.LogErrorFormat("Received null or unsuccessful response while trying to collect reward {0}", reward.id);
			}
		});

		// Wait for the zoop to finish, wait for input and for the reward response
		yield return new WaitForSeconds(ZoopAnimation.ZOOP_DURATION);
		// The reward tooltip stays up until the player taps, after the overlay has finished
		// zooming in.
		yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
		yield return new WaitUntil(() => responded);
		if (rewardResponse == null)
		{
			yield break;
		}

		// Pause particles
		if (rewardData.IsTierReward)
		{
			for (int i = 0; i < m_RewardParticles.Length; i++)
			{
				m_RewardParticles[i].Pause();
			}
		}

		// Show reward sequence screen
		bool menuClosed = false;
		RewardSequenceScreen rewardSequenceScreen = VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, null);
		rewardSequenceScreen.Setup(rewardResponse, reward.RewardChestSkin, closeCallback:() => {
			menuClosed = true;
		});

		// Marked as collected only after the reward screen is set up with the server response.
		rewardWidget.MarkRewardCollected();

		yield return new WaitUntil(() => menuClosed);

		// Play particles again
		if (rewardData.IsTierReward)
		{
			for (int i = 0; i < m_RewardParticles.Length; i++)
			{
				m_RewardParticles[i].Play();
			}
		}

		// Block input and wait for a bit
		Singleton<LoadingManager>.Instance.EnableInputBlocker();
		yield return new WaitForSeconds(m_PostCollectionSequenceDelay);
	}

	private IEnumerator AnimateProgressBarCoroutine(VipTierWidget widget, int start, int end)
	{
		// Fill rate per second. For example, a 2 second duration gives 0.5 per second, so the bar
		// fills in 2 seconds. A zero or negative duration uses 1000, which completes the fill on
		// the first frame.
		float delta = m_RewardSequenceBarFillDuration > 0.0f ? 1.0f / m_RewardSequenceBarFillDuration : 1000.0f; 
		float lerp = 0.0f;
		
		// Point totals are mapped into the widget's own tier range, so the 0 to 1 bar value is
		// relative to this tier.
		float startValue = MathUtil.ConvertRange(start, widget.MinTierPoints, widget.MaxTierPoints, 0, 1);
		float endValue = MathUtil.ConvertRange(end, widget.MinTierPoints, widget.MaxTierPoints, 0, 1);
		// Runs at least one frame. The clamp makes the last value exactly endValue.
		while (lerp < 1.0f)
		{
			lerp = Mathf.Clamp01(lerp + Time.deltaTime * delta);
			float value = Mathf.Lerp(startValue, endValue, lerp);

			widget.SetProgressBarValue(value);
			yield return null;
		}

		yield break;
	}

	private void OnLeftButtonClicked()
	{
		if (m_FocusedTier == null)
		{
			return;
		}

		int index = m_FocusedTier.GetSortedIndex() - 1;

		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
		MoveToTier(GSVipTier.GetTierByIndex(index));
		UpdateButtonVisibility();
	}

	private void OnRightButtonClicked()
	{
		int index = 0;
		if (m_FocusedTier != null)
		{
			index = m_FocusedTier.GetSortedIndex() + 1;
		}

		// Cap out on the last tier
		if (index >= GSVipTier.MaxLevel)
		{
			return;
		}

		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
		MoveToTier(GSVipTier.GetTierByIndex(index));
		UpdateButtonVisibility();
	}

	private void OnInfoButtonClicked(GSVipTier tier, RectTransform rectTransform)
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
		m_VipTooltip.Open(tier, rectTransform);
	}
}
