/*
 * Runs the daily rewards menu for two tracks, a monthly one and a weekly one. Setup turns on the
 * panel for the track and calls SetupSequence, which takes that track's progress record from the
 * server response, stores its end timestamp in PlayerPrefs and works out the first claimable day.
 * It then fills the reward list and, on the monthly track, loads the hero reward window and
 * schedules a notification. Update polls the stored timestamp every frame: when time runs out it
 * asks the server to refresh, and in the last 30 seconds a weekly menu that cannot be closed
 * collects its reward itself. The refreshing flag stops polling until GetDailyRewardProgress
 * clears it.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using ServerObjects;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class menu_DailyRewards : GameMenu, IGameMenu
{
	public menu_DailyRewards()
	{
		isCloseable = true;
	}

	/// <summary>
	/// Stored once per track, because the key embeds isWeekly.ToString(), so "True" and "False"
	/// give separate flags; 1 means seen.
	/// </summary>
	bool RulesButtonSeen
	{
		get
		{
			return BlitzPlayerPrefs.GetInt("DAILYREWARDSWEEKLY" + isWeekly.ToString() + "_RULES_SEEN", 0) == 1;
		}
		set
		{
			BlitzPlayerPrefs.SetInt("DAILYREWARDSWEEKLY" + isWeekly.ToString() + "_RULES_SEEN", !value ? 0 : 1);
		}
	}

	public void Setup(ServerObj_Response dailyRewardsResponse, bool isWeekly = false)
	{
		if (isWeekly)
		{
			panelFirstTime.SetActive(true);
		}
		else
		{
			panelStandard.SetActive(true);
		}
		SetupSequence(dailyRewardsResponse, isWeekly);
	}

	/// <summary>
	/// A null response falls back to the response cached by DailyRewardsManager.
	/// </summary>
	void SetupSequence(ServerObj_Response dailyRewardsResponse, bool weekly = false)
	{
		// Must be set first, because GetDailyRewardProgress, FillRewardSection and RulesButtonSeen
		// all read isWeekly.
		isWeekly = weekly;
		if (dailyRewardsResponse == null)
		{
			dailyRewardsResponse = DailyRewardsManager.GetDailyRewardsResponse();
		}
		GetDailyRewardProgress(dailyRewardsResponse);
		// A weekly menu cannot be closed until CollectRewards sets isCloseable back to true.
		isCloseable = !weekly;
		if (!isWeekly)
		{
			// The monthly hero reward comes through a chain: summon key, then its summon group,
			// then that group's character.
			GSSummonKey gSSummonKey = GSStaticData<GSSummonKey>.ByID(m_DailyRewardProgress.summonKeyID);
			GSSummonGroup gSSummonGroup = GSSummonGroup.BySummonGroupID(gSSummonKey.summonGroupID);
			DailyRewardsManager.s_CachedHeroReward = GSStaticData<GSCharacter>.ByID(gSSummonGroup.characterID);

			int secs = DBTimeHelper.SecondsUntilTimestamp(m_DailyRewardProgress.endTs);
			Singleton<NotificationManager>.Instance.SetupDailyRewardNotification(secs);

			if (DailyRewardsManager.s_CachedHeroReward != null)
			{
				VillageManager.Instance.m_DailyRewardsHeroWindow.LoadHero(DailyRewardsManager.s_CachedHeroReward);
			}
		}
		// Until the rules are seen, the rules button pulses. The weekly track uses this menu's
		// button and the monthly track uses the hero window's. Only the monthly button gets a
		// click listener here.
		if (!RulesButtonSeen)
		{
			Tweening.ScaleTween rulesTween = ((!isWeekly) ? VillageManager.Instance.m_DailyRewardsHeroWindow.m_RulesButton.GetComponent<Tweening.ScaleTween>() : m_RulesButton.GetComponent<Tweening.ScaleTween>());
			if (rulesTween != null)
			{
				rulesTween.PlayForward();
			}
			if (!isWeekly)
			{
				VillageManager.Instance.m_DailyRewardsHeroWindow.m_RulesButton.OnClick.AddListener(OnRulesButtonClicked);
			}
		}
	}

	public void OnRulesButtonClicked()
	{
		// Only the first click does anything: it stops the pulse and saves the flag.
		if (!RulesButtonSeen)
		{
			Tweening.ScaleTween rulesTween = ((!isWeekly) ? VillageManager.Instance.m_DailyRewardsHeroWindow.m_RulesButton.GetComponent<Tweening.ScaleTween>() : m_RulesButton.GetComponent<Tweening.ScaleTween>());
			if (rulesTween != null)
			{
				rulesTween.Stop();
			}
			RulesButtonSeen = true;
		}
	}

	public void ButtonClose()
	{
		CloseMenu();
	}

	public override void CloseMenu()
	{
		// The hero window belongs to VillageManager, not to this menu, so it has to be hidden here
		// before the base close.
		if (VillageManager.Instance != null && VillageManager.Instance.m_DailyRewardsHeroWindow != null)
		{
			VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
		}
		base.CloseMenu();
	}

	protected override void Update()
	{
		base.Update();
		UpdateResetTime();
	}

	private void UpdateResetTime()
	{
		if (!refreshing)
		{
			// endTime is the number of seconds left until the timestamp that
			// GetDailyRewardProgress stored.
			endTime = DBTimeHelper.SecondsUntilTimestamp(PlayerPrefs.GetInt(ResetTimerManager.dailyRewardPrefKey, 0));
			if (isWeekly && m_ResetTimeText != null && endTime > 0f)
			{
				m_ResetTimeText.text = TimeStringConverter.SecToString((int)endTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			}
			// At zero or less, refreshing stays true, so the refresh message goes out once and not
			// on every frame.
			if (endTime <= 0f)
			{
				refreshing = true;
				DailyRewardsManager.SendServerMSGRefreshDailyRewardProgress();
			}
			else if (endTime <= 30f)
			{
				CheckIfAutoCollect();
			}
		}
	}

	void FillRewardSection(int dailyRewardID)
	{
		rewardList.Clear();
		List<ItemDB.DailyItemReward> dailyRewards = ItemDB.GetDailyRewards(dailyRewardID);
		if (dailyRewards == null)
		{
			Debug.LogError("NO DAILY REWARDS FOUND FOR DailyRewardID: " + dailyRewardID);
			return;
		}
		bool foundFirstClaimableReward = false;
		int dayCount = (isWeekly ? DailyRewardsManager.WEEK_DAY_COUNT : DailyRewardsManager.MONTH_DAY_COUNT);
		// Builds one list item for each day, up to the track's day count or the number of rewards,
		// whichever is smaller.
		for (int i = 0; i < Mathf.Min(dayCount, dailyRewards.Count); i++)
		{
			// Days are 1-based, so index i is day i + 1. Every day before firstClaimableDay shows
			// as claimed.
			bool isCurrentDay = (m_DailyRewardProgress.curDay == i + 1);
			bool isClaimed = i + 1 < firstClaimableDay;
			bool isClaimable = false;
			// Only the first reward found in daysToClaim is marked claimable. With daysToClaim {3,
			// 5}, day 3 is claimable and day 5 is not.
			if (!foundFirstClaimableReward && m_DailyRewardProgress.daysToClaim != null)
			{
				isClaimable = m_DailyRewardProgress.daysToClaim.Contains(dailyRewards[i].day);
			}
			if (isClaimable)
			{
				foundFirstClaimableReward = true;
			}
			if (dailyRewards[i].itemID != 0)
			{
				GSItem item = ItemDB.GetItem(dailyRewards[i].itemID);
				if (item != null)
				{
					List<GSItem> flattenedItems = CraftingDB.FlattenItem(dailyRewards[i].itemID);
					if (flattenedItems != null)
					{
						Dictionary<int, int> itemCounts = ItemDB.ItemCounts(flattenedItems);
						// The quantity is the count of this item in its flattened form, or 1 when
						// the item is not there.
						int quantity = (itemCounts.ContainsKey(item.ID) ? itemCounts[item.ID] : 1);
						GameObject listItemObject = Object.Instantiate<GameObject>(m_ListItemPrefab);
						listItem_DailyRewards listItem = listItemObject.GetComponent<listItem_DailyRewards>();
						listItem.Setup(item, quantity, dailyRewards[i].day, isCurrentDay, isClaimed, dailyRewards[i].isBonus == 1, isClaimable, this, isWeekly);
						rewardList.AddItem(listItemObject.transform as RectTransform);
						if (isClaimable)
						{
							m_CurrentClaimableReward = listItem;
						}
					}
				}
			}
			else if (!Core.Str.IsEmpty(dailyRewards[i].itemMpNameID))
			{
				List<CraftingDB.QuantityChanceItem> multipurposeItems = CraftingDB.FlattenMultipurposeQC(dailyRewards[i].itemMpNameID);
				CraftingDB.QuantityChanceItem quantityChanceItem = null;
				// Only the first multipurpose entry is shown, at its minimum quantity.
				quantityChanceItem = multipurposeItems[0];
				if (multipurposeItems.Count > 1)
				{
					Debug.LogError("menu_DailyRewards; too many items; expecting only one item to be in the item multipurpose for daily rewards!");
				}
				if (quantityChanceItem != null)
				{
					int minQuantity = quantityChanceItem.minQuantity;
					if (quantityChanceItem.minQuantity != quantityChanceItem.maxQuantity)
					{
						Debug.LogWarning("listItem_DailyRewards does not support different quantities of chance items from itemMultipurpose, name: " + quantityChanceItem.item.name_id + " min: " + quantityChanceItem.minQuantity + " max: " + quantityChanceItem.maxQuantity);
					}
					if (quantityChanceItem.item != null)
					{
						GameObject listItemObject = Object.Instantiate<GameObject>(m_ListItemPrefab);
						listItem_DailyRewards listItem = listItemObject.GetComponent<listItem_DailyRewards>();
						listItem.Setup(quantityChanceItem.item, minQuantity, dailyRewards[i].day, isCurrentDay, isClaimed, dailyRewards[i].isBonus == 1, isClaimable, this, isWeekly);
						rewardList.AddItem(listItem.transform as RectTransform);
						if (isClaimable)
						{
							m_CurrentClaimableReward = listItem;
						}
					}
				}
			}
			else
			{
				Debug.LogError("No itemID or itemMpNameID found for dailyRewardID " + dailyRewards[i].dailyRewardID + " day " + dailyRewards[i].day);
			}
		}
		// The clamp keeps the fill between 0 and 1 even when firstClaimableDay is past the list.
		// For example, firstClaimableDay 4 with 30 items gives the text "3 / 30" and a fill of
		// 4/30, about 0.13.
		float progressFill = Mathf.Clamp((float)firstClaimableDay / rewardList.GetCount(), 0f, 1f);
		VillageManager.Instance.m_DailyRewardsHeroWindow.m_ProgressText.text = firstClaimableDay - 1 + " / " + rewardList.GetCount();
		VillageManager.Instance.m_DailyRewardsHeroWindow.m_ProgressBar.fillAmount = progressFill;
		if (!isWeekly)
		{
			// Unity can only start a coroutine on an active object, so an inactive menu scrolls at
			// once and an active one scrolls a frame later.
			if (base.gameObject.activeSelf)
			{
				WaitAndRefreshScrollToCurrentReward();
			}
			else
			{
				RefreshScrollToCurrentReward();
			}
		}
	}

	private IEnumerator WaitAFrameToScroll()
	{
		yield return null;
		ScrollToCurrentReward();
	}

	public void WaitAndRefreshScrollToCurrentReward()
	{
		StartCoroutine(WaitAFrameToScroll());
	}

	public void RefreshScrollToCurrentReward()
	{
		ScrollToCurrentReward();
	}

	private void ScrollToCurrentReward()
	{
		m_RewardScrollRect.StopMovement();
		UIMatchRectTransform.ForceUpdate(m_RewardScrollRect.content.gameObject);
		// The viewport rectangle is moved up by its own height before item positions are compared
		// with it.
		Rect rect = m_RewardScrollRect.viewport.rect;
		rect.position += Vector2.up * rect.height;
		// Find reward item
		RectTransform rectTransform = null;
		// The target item is the one whose sibling index + 1 equals firstClaimableDay. If none
		// matches, nothing scrolls.
		for (int i = 0; i < rewardList.GetCount(); i++)
		{
			int day = rewardList.GetItem(i).GetSiblingIndex() + 1;
			if (day == firstClaimableDay)
			{
				rectTransform = rewardList.GetItem(i);
				break;
			}
		}
		if (rectTransform == null)
		{
			return;
		}
		// The item's padded top and bottom are measured with the content offset added, so they
		// share the viewport's space.
		float itemCenterY = rectTransform.anchoredPosition.y + m_RewardScrollRect.content.anchoredPosition.y;
		float halfHeight = rectTransform.rect.height / 2f;
		float paddedTop = itemCenterY + halfHeight + rewardListStandard.GetPadding().y;
		float paddedBottom = itemCenterY - halfHeight - rewardListStandard.GetPadding().y;
		float scrollDelta = 0f;
		// The content moves just far enough to bring the item into view. For example, paddedTop 50
		// against yMax 0 gives a delta of 50, which lowers content y by 50.
		if (paddedTop > rect.yMax)
		{
			scrollDelta = paddedTop - rect.yMax;
		}
		else if (paddedBottom < rect.yMin)
		{
			scrollDelta = paddedBottom - rect.yMin;
		}
		m_RewardScrollRect.content.anchoredPosition = new Vector2(m_RewardScrollRect.content.anchoredPosition.x, m_RewardScrollRect.content.anchoredPosition.y - scrollDelta);
	}

	private DailyRewardProgress GetDailyRewardProgress(ServerObj_Response resp)
	{
		if (isWeekly)
		{
			// The track's record is chosen by its reset type, weekly or monthly.
			m_DailyRewardProgress = resp.dailyLoginRewards.Find((DailyRewardProgress x) => x.resetType == DailyRewardsManager.RESET_TYPE_WEEK);
		}
		else
		{
			m_DailyRewardProgress = resp.dailyLoginRewards.Find((DailyRewardProgress x) => x.resetType == DailyRewardsManager.RESET_TYPE_MONTH);
		}
		// This stored timestamp is what UpdateResetTime polls. Clearing refreshing here lets
		// polling start again.
		PlayerPrefs.SetInt(ResetTimerManager.dailyRewardPrefKey, m_DailyRewardProgress.endTs);
		refreshing = false;
		// firstClaimableDay is the smallest day left to claim, or curDay + 1 when there is none.
		// So {5, 3} gives 3, and an empty list with curDay 7 gives 8.
		if (m_DailyRewardProgress.daysToClaim != null && m_DailyRewardProgress.daysToClaim.Count > 0)
		{
			firstClaimableDay = Mathf.Min(m_DailyRewardProgress.daysToClaim.ToArray());
		}
		else
		{
			firstClaimableDay = m_DailyRewardProgress.curDay + 1;
		}
		VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(true);
		// Points rewardList at the track's list and the hero window at the track's target before
		// the list is filled.
		if (isWeekly)
		{
			VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
			rewardList = rewardListFirstTime;
			panelFirstTime.SetActive(true);
			VillageManager.Instance.m_DailyRewardsHeroWindow.m_HeroWindow.SetTargetRectTransform(heroWindowFirstTime);
		}
		else
		{
			rewardList = rewardListStandard;
			panelStandard.SetActive(true);
			VillageManager.Instance.m_DailyRewardsHeroWindow.m_HeroWindow.SetTargetRectTransform(heroWindowStandard);
		}
		FillRewardSection(m_DailyRewardProgress.dailyRewardID);
		return m_DailyRewardProgress;
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true, false, true, true, true, true, true, true, true, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
		}
	}

	public void CollectRewards(int day)
	{
		// Set first, so UpdateResetTime stops polling while the reward sequence runs.
		refreshing = true;
		if (m_CurrentClaimableReward != null)
		{
			isCloseable = true;
			StartCoroutine(Singleton<DailyRewardsManager>.Instance.DoRewardSequence(day, m_DailyRewardProgress, isCloseable, rewardList, firstClaimableDay));
			// Cleared so a second call, or another auto-collect, does nothing until the list is
			// filled again.
			m_CurrentClaimableReward = null;
		}
	}

	public void CheckIfAutoCollect()
	{
		// Only a weekly menu that cannot be closed, has a claimable reward and is not refreshing
		// collects automatically.
		if (isWeekly && !isCloseable && m_CurrentClaimableReward != null && !refreshing)
		{
			CollectRewards(m_CurrentClaimableReward.GetDay());
		}
	}
}
