/*
 * Drives the raid event menu through the event's pre, main and post phases, and shows a no-guild
 * layout in pre and main phase when the user has no guild. OpenMenu records guild membership, asks
 * RaidEventManager for fresh event data and opens the menu; the shared m_EventData field is filled
 * either by that reply or lazily from the cache. OnSetUp subscribes to schedule and team events by
 * phase, then each phase setup fills texts, buttons, tickets and the battle tracker. OnUpdate
 * ticks the countdowns and starts throttled server refreshes, guarded by the m_Refreshing flags.
 * When goals need collection, a coroutine walks them one at a time: tooltip, click, server
 * collect, reward screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Collections;

public partial class menu_EventRaid : EventMenu<RaidEvent>
{
	#region Public Static Methods

	/// <summary>
	/// Sets the static guild flag first, because the phase setup methods read it. Then it starts
	/// the event-data request and opens the menu without waiting. The request callback refreshes
	/// the menu only if it is already open, and the EventData getter falls back to the cache, so
	/// either order of completion works.
	/// </summary>
	public static void OpenMenu(RaidEvent raidEvent)
	{
		// Read by SetupPrePhase and SetupMainPhase to choose between the guild layout and
		// SetupNoGuildPhase.
		m_InGuild = (BlitzHelper.currentUser.guild != null);

		RaidEventManager mgr = Singleton<RaidEventManager>.Instance;
		string id = raidEvent.id;
		mgr.GetEventData(id, (RaidEventData eventData) =>
		{
			menu_EventRaid raidMenu = VillageManager.Instance.GetMenu<menu_EventRaid>();
			if (raidMenu != null)
				raidMenu.Refresh(eventData);
		});

		VillageManager.Instance.OpenMenu<menu_EventRaid>(VillageManager.MenuType.Menu_EventRaid, (menu_EventRaid menu) =>
		{
			menu.Setup(raidEvent);
		});
	}

	#endregion

	#region RaidEvent Menu Properties

	/// <summary>
	/// Lazily loads from the manager's cache through Refresh, which also rewrites the rank texts
	/// and rebuilds the team list. It can still return null when nothing is cached, which is why
	/// most callers test the result.
	/// </summary>
	private RaidEventData EventData
	{
		get
		{
			if (m_EventData == null)
			{
				RaidEventData data = Singleton<RaidEventManager>.Instance.GetCachedEventData(m_Event.id);
				Refresh(data);
			}

			return m_EventData;
		}
	}

	/// <summary>
	/// Seconds to wait between consecutive reward screens in CollectRewardsSequence.
	/// </summary>
	public menu_EventRaid()
	{
		m_PostRewardOpenDelay = 0.5f;
	}

	#endregion

	#region Internal Methods

	/// <summary>
	/// Wired once here; buttons wired in the phase setups call RemoveAllListeners first because
	/// those setups can run more than once.
	/// </summary>
	private void Awake()
	{
		m_MainPhaseEditTeamButton.onClick.AddListener(OnMainPhaseEditTeamButtonClicked);
	}

	/// <summary>
	/// The currency subscription follows enable and disable, so a hidden menu does not rebuild its
	/// ticket text.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		CurrencyManager.OnCurrencyUpdate += OnCurrencyChanged;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		CurrencyManager.OnCurrencyUpdate -= OnCurrencyChanged;
	}

	protected override void OnUpdate()
	{
		// Pre-phase countdown to the team-selection lockdown of the Dormant titan phase. The text
		// is only rewritten when the value differs from the stored one, and negatives are clamped,
		// so -3 seconds displays as 0.
		if (m_Event.schedule.state == ScheduleState.PrePhase)
		{
			int secondsRemaining = m_EventData.GetSecondsToTeamSelectLockdown(GSRaidEventPhase.TitanPhase.Dormant);

			if (secondsRemaining != m_TimerSecondRemaining)
			{
				m_TimerSecondRemaining = Mathf.Max(0, secondsRemaining);

				TimeStringConverter.timeFormat outputFormat = TimeStringConverter.timeFormat.dayHourMinSec_Letters;
				string timeString = TimeStringConverter.SecToString(m_TimerSecondRemaining, outputFormat);

				m_SelectedHeroesTimerText.text = timeString;
			}
		}

		if (m_Event.schedule.state == ScheduleState.MainPhase)
		{
			// Stays null while m_EventProgress is null. RefreshDailyActions clears that field,
			// which pauses this block until the server reply arrives.
			float? dailyResetTime = null;

			if (m_EventProgress != null)
				dailyResetTime = DBTimeHelper.SecondsUntilTimestamp(m_Event.DailyActionResetTimestamp);

			// Runs only when no daily-action refresh is in flight and at least one second has
			// passed since the last refresh started.
			if (dailyResetTime != null && !m_RefreshingDailyActions && Time.realtimeSinceStartup >= m_LastDailyActionsRefreshTime + 1.0f)
			{
				// Once the reset timestamp has passed, the daily action progress is fetched again.
				if (dailyResetTime != null && dailyResetTime <= 0)
					RefreshDailyActions();

				if (m_TicketRefreshTime != null)
				{
					// Substitutes zero for a null value before the cast to int.
					dailyResetTime = dailyResetTime ?? 0;
					string timeString = TimeStringConverter.SecToString((int)dailyResetTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
					m_TicketRefreshTime.text = string.Format(ScriptLocalization.TXT_UI_EventRaid_RefreshesIn_X, timeString);
				}
			}

			// Accumulates frame time up to 1. At 60 fps it reaches 1 after about 60 frames and is
			// then reset, so the phase timer text and the edit button update about once per
			// second.
			m_PhaseTimer = Mathf.Clamp01(m_PhaseTimer + Time.deltaTime);

			if (m_PhaseTimer >= 1.0f)
			{
				TimeSpan timeToPhaseEnd = EventData.GetTimeToPhaseEnd(m_CurrentTitanPhase);
				int seconds = (int)timeToPhaseEnd.TotalSeconds;
				m_PhaseTimer = 0;

				UpdatePhaseTimerText(seconds);

				// When the current titan phase runs out, event data is fetched once; the flag
				// blocks repeat requests until the reply clears it.
				if (seconds <= 0 && !m_RefreshingEventData)
					RefreshEventData();

				// Checked again every second, because whether any phase's team can still be edited
				// changes as time passes.
				m_MainPhaseEditTeamButton.gameObject.SetActive(EventData.CanEditTeamForAnyPhase());
			}
		}
	}

	/// <summary>
	/// Removes the handlers that OnSetUp may have added. The ScheduleManager instance is tested
	/// first because it can be null at this point.
	/// </summary>
	private void OnDestroy()
	{
		RaidEventManager.OnUserTeamUpdated -= OnUserTeamUpdated;

		if (ScheduleManager.Instance != null)
		{
			ScheduleManager.Instance.OnEventsStarted -= OnEventsStarted;
			ScheduleManager.Instance.OnEventsEnded -= OnEventsEnded;
		}
	}

	/// <summary>
	/// Called on village entry. It queues this menu only outside the tutorial, and only for a
	/// current raid that has a linked progression event and is either unseen today or has goals
	/// waiting for collection.
	/// </summary>
	public override void OnEnterVillage()
	{
		if (RaidEvent.currentEvent == null)
			return;

		ProgressionEvent progressionEvent = RaidEvent.currentEvent.GetLinkedProgressionEvent();
		if (progressionEvent == null)
			return;

		// if event isn't marked as seen yet OR there are rewards to collect,
		// queue the screen to open
		if (!IntroTutorialManager.isTutorial)
		{
			if (!RaidEvent.currentEvent.SeenToday() || progressionEvent.HasGoalsNeedingCollection())
			{
				VillageManager.MenuQueue.AddFunction(VillageManager.MenuType.Menu_EventRaid, () =>
				{
					OpenMenu(RaidEvent.currentEvent);
				});
			}
		}
	}

	// this function is used to setup phase info that doesn't need to change when phase is changed (ex: timers)
	protected override void OnSetUp()
	{
		// Subscriptions depend on the phase. Pre-phase listens for team changes and for the event
		// starting; main phase listens for events ending so leaderboard rewards can be checked.
		// Both schedule handlers unsubscribe themselves after their first call.
		if (m_Event.schedule.state == ScheduleState.PrePhase)
		{
			RaidEventManager.OnUserTeamUpdated += OnUserTeamUpdated;
			ScheduleManager.Instance.OnEventsStarted += OnEventsStarted;
			SetupUserTeam();
		}
		else if (m_Event.schedule.state == ScheduleState.MainPhase)
		{
			ScheduleManager.Instance.OnEventsEnded += OnEventsEnded;
		}

		// OnUpdate uses a non-null progress object as its signal to run the daily-reset countdown.
		m_EventProgress = m_Event.GetCurrentProgressionEventProgress();

		m_Tooltip.gameObject.SetActive(false);
		m_TooltipInputBlocker.SetActive(false);

		m_TitleBannerImage.color = m_Event.TitleBannerColor;
		m_TimerBannerImage.color = m_Event.TimerBannerColor;

		// Pending rewards start the collection coroutine, which first waits for any story to
		// finish playing.
		List<GSProgressionEventGoal> goalsToCollect = m_Event.GetGoalsNeedingCollection();
		if (goalsToCollect.Count > 0)
			StartCoroutine(CollectRewardsSequence(goalsToCollect));

		// Reading EventData may trigger Refresh from the cache, so the team list and ranks can be
		// rebuilt here as a side effect.
		if (EventData != null)
		{
			// The current titan phase chosen here is used by the phase timer, the team list and
			// OnUserTeamUpdated filtering.
			m_CurrentTitanPhase = EventData.GetCurrentTitanPhase();

			m_MainPhaseEditTeamButton.gameObject.SetActive(EventData.CanEditTeamForAnyPhase());
			CheckForLeaderboardRewards();

			TimeSpan timeToPhaseEnd = EventData.GetTimeToPhaseEnd(m_CurrentTitanPhase);
			int seconds = (int)timeToPhaseEnd.TotalSeconds;
			UpdatePhaseTimerText(seconds);
		}
	}

	/// <summary>
	/// Guild members get the base pre-phase layout plus team-selection wiring; users without a
	/// guild get the no-guild panel. The countdown label is set in both cases.
	/// </summary>
	protected override void SetupPrePhase()
	{
		if (m_InGuild)
		{
			base.SetupPrePhase();

			m_PrePhaseActionButton.onClick.RemoveAllListeners();
			m_PrePhaseActionButton.onClick.AddListener(OnActionButtonClickedPrePhase);

			// Each of these texts, and the button effect, switches between a "no team yet" variant
			// and a "team selected" variant based on UserTeamExists.
			m_SelectedHeroesInfoText.text = !EventData.UserTeamExists ? m_Event.LocalizedPrePhaseNoHeroesSelectedText : m_Event.LocalizedPrePhaseHeroesSelectedtext;
			m_PrePhaseActionButtonText.text = !EventData.UserTeamExists ? m_Event.LocalizedPrePhaseActionButtonText : m_Event.LocalizedPrePhaseActionButtonTeamSelectedText;
			m_SelectHeroesText.text = !EventData.UserTeamExists ? m_Event.LocalizedPrePhaseSelectTeamText : m_Event.LocalizedPrePhaseEditTeamText;
			m_PrePhaseActionButtonFX.SetActive(!EventData.UserTeamExists);

			m_ViewTeamsButton.gameObject.SetActive(true);
			m_ViewTeamsButton.onClick.RemoveAllListeners();
			m_ViewTeamsButton.onClick.AddListener(OnViewTeamsButtonClicked);

			m_LeaderboardButton.gameObject.SetActive(false);
		}
		else
		{
			SetupNoGuildPhase();
		}

		m_StartsInText.text = LocUtil.Localize("TXT_UI_GuildRaid_RaidStartCountdown");
	}

	/// <summary>
	/// The countdown label is set before the guild check, so the no-guild layout still shows it.
	/// </summary>
	protected override void SetupMainPhase()
	{
		m_StartsInText.text = LocUtil.Localize("TXT_UI_GuildRaid_RaidEndCountdown");

		if (!m_InGuild)
		{
			SetupNoGuildPhase();
			return;
		}

		base.SetupMainPhase();

		// The localization key is Desc with a suffix appended: the schedule's own suffix when the
		// user meets the level requirement, otherwise GSSchedule.LowLevelSuffix.
		if (m_Event.schedule.UserMeetsLevelRequirements())
			m_MainPhaseDescText.text = LocUtil.Localize(m_Event.Desc + m_Event.schedule.DescSuffix);
		else
			m_MainPhaseDescText.text = LocUtil.Localize(m_Event.Desc + GSSchedule.LowLevelSuffix);

		// SetupTickets also picks m_ProgressionEvent, which RefreshEventData later uses to animate
		// the tracker.
		SetupTickets();

		if (EventData != null)
		{
			m_YourRank.text = EventData.PersonalRankString;
			m_GuildRank.text = EventData.GuildRankString;
		}

		// setup progression
		SetupProgressionTracker();

		RaidEventBoostData boost = Singleton<RaidEventManager>.Instance.GetCachedBoost(m_Event.id);
		// The boost meter is optional in the layout and is only initialized when assigned.
		if (m_BoostMeter != null)
			m_BoostMeter.Initialize(m_Event, m_Event.id);

		m_PrePhaseActionButtonFX.SetActive(false);

		m_ActionButtonText.text = m_Event.LocalizedMainPhaseActionButtonText;

		m_ViewTeamsButtonMainPhase.gameObject.SetActive(true);
		m_ViewTeamsButtonMainPhase.onClick.RemoveAllListeners();
		m_ViewTeamsButtonMainPhase.onClick.AddListener(OnViewTeamsButtonClicked);

		m_LeaderboardButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Post-phase layout with the "raid ended" label, final ranks and the battle tracker built from
	/// the linked progression event. No guild check is made here.
	/// </summary>
	protected override void SetupPostPhase()
	{
		base.SetupPostPhase();

		// Same key construction as SetupMainPhase: Desc plus either the schedule suffix or the
		// low-level suffix.
		if (m_Event.schedule.UserMeetsLevelRequirements())
			m_MainPhaseDescText.text = LocUtil.Localize(m_Event.Desc + m_Event.schedule.DescSuffix);
		else
			m_MainPhaseDescText.text = LocUtil.Localize(m_Event.Desc + GSSchedule.LowLevelSuffix);

		m_StartsInText.text = LocUtil.Localize("TXT_UI_GuildRaid_RaidEnded");
		if (EventData != null)
		{
			m_YourRank.text = EventData.PersonalRankString;
			m_GuildRank.text = EventData.GuildRankString;
		}

		// setup battle progress tracker
		ProgressionEvent pe = this.GetLinkedEvent<ProgressionEvent>(GSSchedule.EventType.ProgressionEvent);
		if (pe != null)
			m_BattleTracker.Setup(pe);

		m_PrePhaseActionButtonFX.SetActive(false);
		m_ActionButtonText.text = m_Event.LocalizedMainPhaseActionButtonText;

		m_ViewTeamsButtonMainPhase.gameObject.SetActive(true);
		m_ViewTeamsButtonMainPhase.onClick.RemoveAllListeners();
		m_ViewTeamsButtonMainPhase.onClick.AddListener(OnViewTeamsButtonClicked);

		m_LeaderboardButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Acts only in main phase, with a linking ID whose first linked progression event has a
	/// positive daily action item ID. If the user owns at least one of that item, it shows a
	/// loading overlay, hides the top bar and fetches fresh event data before opening the hero
	/// picker. Otherwise it opens the resupply menu for that item.
	/// </summary>
	protected override void OnActionButtonClicked()
	{
		if (m_Event == null || m_Event.schedule == null || m_Event.schedule.state != ScheduleState.MainPhase)
			return;

		string linkedEventID = m_Event.schedule.linkingId;
		if (Core.Str.IsEmpty(linkedEventID)) return;

		List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(linkedEventID);
		if (linkedEvents.Count <= 0 || linkedEvents[0].dailyActionItemID <= 0)
			return;

		// if already has item, set up raid and ask for data
		int numOwnedDailyActions = 0;
		// TryGetValue leaves the count at 0 when the user has no entry for the item.
		BlitzHelper.currentUser.items.TryGetValue(linkedEvents[0].dailyActionItemID, out numOwnedDailyActions);
		if (numOwnedDailyActions > 0)
		{
			Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);
			VillageManager.Instance.SetTopVisible(false);

			Singleton<RaidEventManager>.Instance.GetEventData(EventData.EventID, OpenFightMenu);
		}
		// else, try to buy the item
		else if (!BlitzHelper.currentUser.items.ContainsKey(linkedEvents[0].dailyActionItemID) || BlitzHelper.currentUser.items[linkedEvents[0].dailyActionItemID] <= 0)
		{
			// The item is looked up before the menu opens so the setup callback can pass it to the
			// resupply menu.
			GSItem item = DB.ItemDB.GetItem(linkedEvents[0].dailyActionItemID);
			VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, (Menu_Resupply menu) =>
			{
				menu.Setup(item, menu_Shop.StoreCategory.currencies, 1, true, this, true);
			});
		}
	}

	/// <summary>
	/// Stores the data (null included) and rewrites ranks, showing "-" for zero or negative ranks.
	/// For example, rank 0 displays "-" and rank 12 displays "12". The team list is rebuilt even
	/// when the data is null.
	/// </summary>
	public void Refresh(RaidEventData eventData)
	{
		m_EventData = eventData;

		if (m_EventData != null)
		{
			m_YourRank.text = m_EventData.PersonalRank <= 0 ? "-" : m_EventData.PersonalRank.ToString();
			m_GuildRank.text = m_EventData.GuildRank <= 0 ? "-" : m_EventData.GuildRank.ToString();
		}

		SetupUserTeam();
	}

	/// <summary>
	/// Opens the boost item menu right away, while a fresh boost request runs in parallel. The
	/// meter only refreshes if that reply is non-null.
	/// </summary>
	public void OnPotionButtonClicked()
	{
		// refresh boost in case of outdated cache
		Singleton<RaidEventManager>.Instance.GetBoost(m_Event.id, (RaidEventBoostData resp) => 
		{
			if (resp != null)
				m_BoostMeter.Refresh();
		});

		ZoopAnimation.StartZoop(m_BoostItemsMenu.gameObject);
		m_BoostItemsMenu.Setup(m_Event, (int itemID) => UseBoostItem(itemID));
	}

	/// <summary>
	/// Only opens in main or post phase. The leaderboard tab is picked from the user's guild at
	/// click time: "personal" without a guild, "guild" with one.
	/// </summary>
	public void OnLeaderboardButtonClicked()
	{
		if (m_Event == null)
			return;
		if (m_Event.schedule.state == ScheduleState.MainPhase || m_Event.schedule.state == ScheduleState.PostPhase)
		{
			VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard, (menu_PvpLeaderboard menu) =>
			{
				menu.Setup(m_Event, (BlitzHelper.currentUser.guild == null) ? "personal" : "guild");
			});
		}
	}

	/// <summary>
	/// Called back from the boost item menu with the chosen item; the meter refreshes only on a
	/// non-null reply.
	/// </summary>
	public void UseBoostItem(int itemID)
	{
		Singleton<RaidEventManager>.Instance.UseBoostItem(m_Event.id, itemID, (RaidEventBoostData resp) => 
		{
			if (resp != null)
				m_BoostMeter.Refresh();
		});
	}

	/// <summary>
	/// When shared goals cannot be collected yet and shared progress exceeds the goal's
	/// requirement, a countdown tooltip is shown. Otherwise a reward tooltip is built from the
	/// goal's reward item.
	/// </summary>
	public void ShowBattleProgressTooltip(string goalID, RectTransform target)
	{
		ProgressionEvent pe = this.GetLinkedEvent<ProgressionEvent>(GSSchedule.EventType.ProgressionEvent);
		if (pe == null)
			return;

		GSProgressionEventGoal goalData = pe.GetGoalDataByID(goalID);
		if (goalData == null) return;

		// if we can't collect shared rewards yet, show the tooltip about it
		if (!pe.CanCollectSharedGoals() && pe.sharedProgress > goalData.requiredCount)
		{
			// The static tooltip's info text is used as a format string, and the time string is
			// inserted as its argument.
			GSTooltip tooltipData = GSStaticData<GSTooltip>.ByID(m_Event.CantCollectSharedRewardsTooltipID);

			long timeUntilRewardsCollectable = pe.GetTimeToCollectGoals();
			// The remaining seconds are narrowed to int and formatted as days, hours, minutes and
			// seconds.
			string timeString = TimeStringConverter.SecToString((int)timeUntilRewardsCollectable, TimeStringConverter.timeFormat.dayHourMinSec_Letters);

			GSTooltip finalTooltipData = new GSTooltip();
			finalTooltipData.localizedHeaderText = tooltipData.localizedHeaderText;
			finalTooltipData.localizedInfoText = string.Format(tooltipData.localizedInfoText, timeString);

			Tooltip.Get().OpenTooltip(finalTooltipData);
		}
		// if we're able to collect the rewards, get the reward data
		else
		{
			// The reward category decides which name is inserted into the header.
			GSProgressionEvent rewardCategoryData = GSStaticData<GSProgressionEvent>.ByID(goalData.progressionEventID);
			if (rewardCategoryData != null)
			{
				string itemName = string.Empty;

				// Item goals use the item's display name, XP goals use the literal "XP", and
				// activity-based goals use the localized resource name. Any other type logs a
				// warning and leaves the name empty.
				switch (rewardCategoryData.progressionType)
				{
					case GSProgressionEvent.ProgressionType.item:

						GSItem item = DB.ItemDB.GetItem(rewardCategoryData.progressionId);
						if (item != null)
							itemName = item.localizedDisplayName;
						break;

					case GSProgressionEvent.ProgressionType.xp:
						itemName = "XP";
						break;

					case GSProgressionEvent.ProgressionType.summon:
					case GSProgressionEvent.ProgressionType.bounty:
					case GSProgressionEvent.ProgressionType.pvp_kills:
					case GSProgressionEvent.ProgressionType.titan_raid:

						// use the resource name as the reward category, i.e. 'Bounty Hunter'
						itemName = LocUtil.Localize(rewardCategoryData.resourceName);
						break;

					default:
						Debug.LogWarningFormat("Unsupported progression type during tooltip setup: {0}", rewardCategoryData.progressionType);
						break;
				}

				// Without tooltip data the header falls back to "count name", for example "50 XP".
				// With it, the localized header receives the count and the name as arguments.
				GSTooltip rewardTooltipData = GSStaticData<GSTooltip>.ByID(goalData.rewardTooltipID);

				// the reward tooltip header takes two arguments: required count and item name
				// (required count = goal required progress)
				string tooltipText = rewardTooltipData == null ? 
					Str.Build(goalData.requiredCount.ToString(), " ", itemName) :
					LocUtil.Localize(rewardTooltipData.headerText, goalData.requiredCount, itemName);

				// The reward tooltip only opens if the reward item exists in static data. Its
				// contents are flattened to quantity and chance entries, merged by item, then
				// sorted by category.
				GSItem finalRewardItem = GSStaticData<GSItem>.ByID(goalData.rewardItemID.ToString());
				if (finalRewardItem != null)
				{
					List<DB.CraftingDB.QuantityChanceItem> flatItemList = DB.CraftingDB.FlattenItemQC(goalData.rewardItemID);
					Dictionary<string, DB.CraftingDB.QuantityChanceItem> groupedItemDict = DB.CraftingDB.GroupLikeItems(flatItemList, true);
					List<DB.CraftingDB.QuantityChanceItem> finalItemList = new List<DB.CraftingDB.QuantityChanceItem>(groupedItemDict.Values);

					// sort item list so materials are at the end
					finalItemList = DB.CraftingDB.SortItemsByCategory(finalItemList);
					RewardTooltip.Get().OpenTooltip(finalItemList, tooltipText, target.GetScreenPosition());
				}
			}
		}
	}

	/// <summary>
	/// Opens a tooltip for every linked progression event that has a daily actions tooltip ID, so
	/// more than one can be requested in a row.
	/// </summary>
	public void OpenStaminaTooltip()
	{
		if (m_Event != null && m_Event.schedule != null)
		{
			string linkedEventID = m_Event.schedule.linkingId;
			if (linkedEventID != null && linkedEventID != Str.EMPTY)
			{
				List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(linkedEventID);
				if (linkedEvents != null && linkedEvents.Count > 0)
				{
					for (int i = 0; i < linkedEvents.Count; i++)
					{
						if (linkedEvents[i].dailyActionsTooltipID != null && linkedEvents[i].dailyActionsTooltipID != Core.Str.EMPTY)
						{
							Tooltip.Get().OpenTooltip(linkedEvents[i].dailyActionsTooltipID);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Public entry point for the fight button; it runs the same checks as the action button.
	/// </summary>
	public void FightMenuButton()
	{
		OnActionButtonClicked();
	}

	#endregion

	#region Internal Methods

	/// <summary>
	/// Clears the stored progress so OnUpdate stops the reset countdown, then requests new progress
	/// for the linked progression event. The reply clears the flag and stores the progress. If the
	/// ID is empty, no request is sent.
	/// </summary>
	private void RefreshDailyActions()
	{
		if (m_RefreshingDailyActions)
			return;

		m_RefreshingDailyActions = true;
		m_LastDailyActionsRefreshTime = Time.realtimeSinceStartup;

		m_EventProgress = null;

		string progressionEventID = m_Event.GetLinkedProgressionEventID();

		if (!string.IsNullOrEmpty(progressionEventID))
		{
			ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(progressionEventID, (ProgressionEventProgress progress) =>
			{
				m_RefreshingDailyActions = false;
				m_EventProgress = progress;
			});
		}
	}

	/// <summary>
	/// The flag is cleared when any reply arrives. A null reply leaves the menu unchanged;
	/// otherwise Refresh runs, the titan phase is recomputed and the tracker animates if
	/// SetupTickets chose a progression event.
	/// </summary>
	private void RefreshEventData()
	{
		if (m_RefreshingEventData)
			return;

		m_RefreshingEventData = true;

		Singleton<RaidEventManager>.Instance.GetEventData(m_Event.id, (RaidEventData data) =>
		{
			m_RefreshingEventData = false;

			if (data == null)
				return;

			Refresh(data);
			m_CurrentTitanPhase = m_EventData.GetCurrentTitanPhase();

			if (m_ProgressionEvent != null)
				m_BattleTracker.SetupWithAnimation(m_ProgressionEvent, m_CurrentTitanPhase);
		});
	}

	/// <summary>
	/// Below the guild unlock level it shows a tooltip with the required level. Otherwise it opens
	/// the guild hub search behind a loading overlay and closes this menu at once, without waiting
	/// for the overlay.
	/// </summary>
	private void OpenGuildMenu()
	{
		int requiredLevel = GSLevelUnlock.ByFeature("guild");

		if (BlitzHelper.currentUser.GetLevel() < requiredLevel)
		{
			GSTooltip tooltipData = new GSTooltip();
			tooltipData.localizedHeaderText = ScriptLocalization.Data_GSTooltip_headerText_UnlockGuild;
			tooltipData.localizedInfoText = string.Format(ScriptLocalization.Data_GSTooltip_infoText_UnlockGuild, requiredLevel);

			Tooltip.Get().OpenTooltip(tooltipData);
			return;
		}

		Singleton<LoadingManager>.Instance.ShowSmallLoad(0.8f, () =>
		{
			VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.GuildHub, (menu_GuildHub menu) =>
			{
				menu.Setup(menu_GuildHub.GuildHubType.Search);
			});
		});

		CloseMenu();
	}

	/// <summary>
	/// Builds the battle tracker from the first linked progression event; with none, it logs a
	/// warning and leaves the tracker as it was.
	/// </summary>
	private void SetupProgressionTracker()
	{
		List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(m_Event.schedule.linkingId);
		if (linkedEvents.Count == 0)
		{
			Debug.LogWarningFormat("Could not find linked ProgressionEvent for RaidEvent with ID {0}", m_Event.id);
			return;
		}

		if (linkedEvents.Count < 1)
			return;

		ProgressionEvent pe = linkedEvents[0];
		if (pe != null)
			m_BattleTracker.Setup(pe);
	}

	/// <summary>
	/// For each linked progression event that has a daily actions tooltip ID, it stores that event
	/// and writes "owned/max" ticket text. The owned count is colored differently when it is zero
	/// or less; for example, 2 owned of 5 shows " 2/5". The reset countdown is shown only below the
	/// max. If several events qualify, the last one wins.
	/// </summary>
	private void SetupTickets()
	{
		if (m_Event != null && m_Event.schedule != null)
		{
			string linkedEventID = m_Event.schedule.linkingId;
			if (linkedEventID != null && linkedEventID != Str.EMPTY)
			{
				List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(linkedEventID);
				if (linkedEvents != null && linkedEvents.Count > 0)
				{
					for (int i = 0; i < linkedEvents.Count; i++)
					{
						if (linkedEvents[i].dailyActionsTooltipID != null && linkedEvents[i].dailyActionsTooltipID != Core.Str.EMPTY)
						{
							m_ProgressionEvent = linkedEvents[i];
							GSItem fightItem = DB.ItemDB.GetItem(linkedEvents[i].dailyActionItemID);

							int currentNumTickets = 0;
							BlitzHelper.currentUser.items.TryGetValue(linkedEvents[i].dailyActionItemID, out currentNumTickets);

							string numTicketsColor = currentNumTickets <= 0 ? "#EA3B58FF" : "#65FFFB";
							string currentTicketNumString = "<color=" + numTicketsColor + "> " + currentNumTickets.ToString() + "</color>";

							m_Tickets.text = string.Format(currentTicketNumString + "/" + linkedEvents[i].maxDailyActions);

							if (m_TicketRefreshTime != null && currentNumTickets < linkedEvents[i].maxDailyActions)
							{
								m_TicketRefreshTime.gameObject.SetActive(true);

								float? dailyResetTime = DBTimeHelper.SecondsUntilTimestamp(m_Event.DailyActionResetTimestamp);
								dailyResetTime = dailyResetTime ?? 0;
								string timeString = TimeStringConverter.SecToString((int)dailyResetTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
								m_TicketRefreshTime.text = string.Format(ScriptLocalization.TXT_UI_EventRaid_RefreshesIn_X, timeString);
							}
						}
					}
				}
			}
		}

		// The ticket icon comes from the raid event's own daily action item, independent of the
		// loop above.
		GSItem item = DB.ItemDB.GetItem(m_Event.DailyActionItemID);
		if (item != null && m_TicketIcon != null)
		{
			m_TicketIcon.SetSprite(item.img);
		}
	}

	/// <summary>
	/// Hides both phase panels, shows the no-guild panel and routes the join button to
	/// OpenGuildMenu.
	/// </summary>
	private void SetupNoGuildPhase()
	{
		m_PrePhase.SetActive(false);
		m_MainPhase.SetActive(false);
		m_NoGuildPhase.SetActive(true);

		m_JoinGuildButton.onClick.RemoveAllListeners();
		m_JoinGuildButton.onClick.AddListener(OpenGuildMenu);
	}

	/// <summary>
	/// Callback handed to the team selection menu. Updates for other titan phases are ignored. The
	/// template is active only while clones are made, so the clones start active and the template
	/// stays hidden.
	/// </summary>
	private void OnUserTeamUpdated(RaidEventUnitData[] units, GSRaidEventPhase.TitanPhase phase)
	{
		if (phase != m_CurrentTitanPhase)
			return;

		CleanUpUserTeamChildren();
		m_SelectedHeroPrefab.SetActive(true);

		for (int i = 0; i < units.Length; i++)
		{
			// A null slot becomes -1, which CreateSelectedUserHero renders as an empty slot.
			int unitID = units[i] == null ? -1 : units[i].UnitID;
			CreateSelectedUserHero(unitID);
		}

		m_PrePhaseActionButtonFX.SetActive(false);
		m_SelectedHeroPrefab.SetActive(false);

		m_SelectedHeroesInfoText.text = m_Event.LocalizedPrePhaseHeroesSelectedtext;
	}

	/// <summary>
	/// Any currency update rebuilds the ticket text, because ticket counts come from user items;
	/// the change amounts are not read.
	/// </summary>
	private void OnCurrencyChanged(long crownChange, long coinChange, string source)
	{
		SetupTickets();
	}

	/// <summary>
	/// Opens team selection with the current data and the unit-array OnUserTeamUpdated as its
	/// completion callback.
	/// </summary>
	private void OnActionButtonClickedPrePhase()
	{
		VillageManager.Instance.OpenMenu<menu_EventRaidTeamSelect>(VillageManager.MenuType.Menu_EventRaidTeamSelect, (menu_EventRaidTeamSelect menu) =>
		{
			menu.Setup(m_Event, m_EventData, OnUserTeamUpdated);
		});
	}

	private void OnMainPhaseEditTeamButtonClicked()
	{
		OnActionButtonClickedPrePhase();
	}

	private void OnViewTeamsButtonClicked()
	{
		VillageManager.Instance.OpenMenu<menu_EventRaidGuildTeams>(VillageManager.MenuType.Menu_EventRaidGuildTeams, (menu_EventRaidGuildTeams menu) =>
		{
			menu.Setup(EventData);
		});
	}

	private void OnUserCharacterClicked(Character character)
	{
		OnActionButtonClickedPrePhase();
	}

	/// <summary>
	/// Handler for RaidEventManager.OnUserTeamUpdated. It rebuilds the list only for the current
	/// titan phase, but always switches the pre-phase texts to their team-selected variants.
	/// </summary>
	private void OnUserTeamUpdated(int[] unitIDs, GSRaidEventPhase.TitanPhase phase)
	{
		if (phase == EventData.GetCurrentTitanPhase())
			SetupUserTeam();

		m_SelectedHeroesInfoText.text = m_Event.LocalizedPrePhaseHeroesSelectedtext;
		m_PrePhaseActionButtonText.text = m_Event.LocalizedPrePhaseActionButtonTeamSelectedText;
		m_SelectHeroesText.text = m_Event.LocalizedPrePhaseEditTeamText;
	}

	/// <summary>
	/// Fetches fresh raid data when this raid starts, and fresh progress followed by a ticket
	/// rebuild when the linked progression event starts. It unsubscribes after the first call even
	/// if no ID matched.
	/// </summary>
	private void OnEventsStarted(ISchedulable[] schedulables)
	{
		string linkedEventID = m_Event.GetLinkedProgressionEventID();

		for (int i = 0; i < schedulables.Length; i++)
		{
			if (schedulables[i].schedule.scheduleItemID == m_Event.id)
			{
				Singleton<RaidEventManager>.Instance.GetEventData(m_Event.id, RefreshAfterRaidEventStart);
			}
			else if (schedulables[i].schedule.scheduleItemID == linkedEventID)
			{
				ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(linkedEventID, RefreshAfterProgressionEventStart);
			}
		}

		ScheduleManager.Instance.OnEventsStarted -= OnEventsStarted;
	}

	/// <summary>
	/// Checks leaderboard rewards when the linked leaderboard event ends, then unsubscribes after
	/// this first call.
	/// </summary>
	private void OnEventsEnded(ISchedulable[] schedulables)
	{
		string linkedLeaderboardEventID = m_Event.GetLinkedLeaderboardEventID();

		for (int i = 0; i < schedulables.Length; i++)
		{
			if (schedulables[i].schedule.scheduleItemID == linkedLeaderboardEventID)
			{
				CheckForLeaderboardRewards();
			}
		}

		ScheduleManager.Instance.OnEventsEnded -= OnEventsEnded;
	}

	/// <summary>
	/// Stores the data and writes ranks the same way as Refresh, but does not rebuild the team
	/// list.
	/// </summary>
	private void RefreshAfterRaidEventStart(RaidEventData data)
	{
		m_EventData = data;
		if (m_EventData != null)
		{
			m_YourRank.text = m_EventData.PersonalRank <= 0 ? "-" : m_EventData.PersonalRank.ToString();
			m_GuildRank.text = m_EventData.GuildRank <= 0 ? "-" : m_EventData.GuildRank.ToString();
		}
	}

	/// <summary>
	/// Rebuilds the ticket text from the user's items once the linked progression event has
	/// started.
	/// </summary>
	private void RefreshAfterProgressionEventStart(ProgressionEventProgress progress)
	{
		SetupTickets();
	}

	/// <summary>
	/// Clears the old entries, then builds one entry per slot of the current titan phase's selected
	/// team. The template is enabled only during creation. With no event data, the list is left
	/// empty.
	/// </summary>
	private void SetupUserTeam()
	{
		CleanUpUserTeamChildren();
		m_SelectedHeroPrefab.SetActive(true);

		if (m_EventData != null)
		{
			GSRaidEventPhase.TitanPhase phase = EventData.GetCurrentTitanPhase();
			RaidEventUnitData[] units = m_EventData.GetSelectedUserTeam(phase);

			if (units != null)
			{
				for (int i = 0; i < units.Length; i++)
				{
					int unitID = units[i] == null ? -1 : units[i].UnitID;
					CreateSelectedUserHero(unitID);
				}
			}
		}

		m_SelectedHeroPrefab.SetActive(false);
	}

	/// <summary>
	/// Skips the template, which lives under the same parent. Object.Destroy takes effect at the
	/// end of the frame, so the child indices stay valid while this loop runs.
	/// </summary>
	private void CleanUpUserTeamChildren()
	{
		if (m_SelectedHeroesParent == null)
			return;

		for (int i = 0; i < m_SelectedHeroesParent.childCount; i++)
		{
			Transform t = m_SelectedHeroesParent.GetChild(i);
			if (t == null || t.gameObject == m_SelectedHeroPrefab)
				continue;

			UnityEngine.Object.Destroy(t.gameObject);
		}
	}

	/// <summary>
	/// Positive IDs are looked up in the user's units and shown as filled slots; anything else
	/// shows an empty slot. Both kinds open team selection when clicked.
	/// </summary>
	private void CreateSelectedUserHero(int unitID)
	{
		GSRaidEventPhase.TitanPhase phase = EventData.GetCurrentTitanPhase();
		GameObject obj = Instantiate(m_SelectedHeroPrefab, m_SelectedHeroesParent, false);
		listItem_SelectedRaidEventHero listItem = obj.GetComponent<listItem_SelectedRaidEventHero>();

		if (unitID > 0)
		{
			Character chars = BlitzHelper.currentUser.units[unitID];
			listItem.Setup(chars, phase, true, OnUserCharacterClicked, null);
		}
		else
		{
			listItem.Setup(null, phase, false, OnUserCharacterClicked, null);
		}
	}

	/// <summary>
	/// The titan phase enum value is shown one-based, so value 0 displays "Phase 1 ends in:".
	/// Negative seconds are clamped to 0.
	/// </summary>
	private void UpdatePhaseTimerText(int seconds)
	{
		seconds = Mathf.Max(0, seconds);

		m_PhaseTimerPrefixText.text = string.Format("Phase {0} ends in:", (int)m_CurrentTitanPhase + 1);

		TimeStringConverter.timeFormat outputFormat = TimeStringConverter.timeFormat.dayHourMinSec_Letters;
		string timeString = TimeStringConverter.SecToString(seconds, outputFormat);
		m_PhaseTimerText.text = timeString;
	}

	/// <summary>
	/// Completion callback for the event-data request made by OnActionButtonClicked.
	/// </summary>
	private void OpenFightMenu(RaidEventData data)
	{
		VillageManager.Instance.OpenMenu<Menu_EventRaidHeroPicker>(VillageManager.MenuType.Menu_EventRaidHeroPicker, (Menu_EventRaidHeroPicker menu) =>
		{
			menu.Initialize(data);
		});
	}

	/// <summary>
	/// Waits for any story to finish, blocks input behind the tooltip, sorts the goals, then for
	/// each goal shows its tooltip, sends the collect request, waits for the reply and plays the
	/// reward screen. It then clears raid alerts, unblocks input and opens any uncollected
	/// leaderboard rewards.
	/// </summary>
	private IEnumerator CollectRewardsSequence(List<GSProgressionEventGoal> goalsToCollect)
	{
		m_CollectingRewards = true;

		yield return new WaitWhile(() => PlayingStory);

		m_TooltipInputBlocker.SetActive(true);

		goalsToCollect.Sort(CompareGoals);

		for (int i = 0; i < goalsToCollect.Count; i++)
		{
			string goalID = goalsToCollect[i].id;
			yield return StartCoroutine(CollectRewardTooltipSequence(goalID));

			// The reply is parked in a field that the following WaitWhile polls. It is reset after
			// the reward screen so the next goal waits for its own reply.
			ServerManager.Instance.SendMSG_eventCollectProgressionReward(m_Event.GetLinkedProgressionEventID(), goalID, (ServerObjects.ServerObj_Response response) =>
			{
				m_PendingRewardResponse = response;
			});

			yield return new WaitWhile(() => m_PendingRewardResponse == null);

			yield return StartCoroutine(CollectRewardMenuSequence(goalID));

			m_PendingRewardResponse = null;

			// The delay runs only between goals; for example, 3 goals give 2 delays.
			if (i < goalsToCollect.Count - 1)
				yield return new WaitForSeconds(m_PostRewardOpenDelay);
		}

		AlertManager.Get().ClearNotifications(AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.RaidEvent);

		m_TooltipInputBlocker.SetActive(false);

		if ((m_PersonalRanking != null && !m_PersonalRanking.Collected) || (m_GuildRanking != null && !m_GuildRanking.Collected))
			OpenLeaderboardRewardMenu();

		m_CollectingRewards = false;
	}

	/// <summary>
	/// Positions the progress tooltip on the tracker button for the goal, then waits for a press of
	/// mouse button 0 before the sequence moves on.
	/// </summary>
	private IEnumerator CollectRewardTooltipSequence(string goalID)
	{
		RectTransform targetTransform = GetRectTransformForGoal(goalID);

		GSProgressionEventGoal data = m_Event.GetGoalDataByID(goalID);
		if (data != null)
		{
			ProgressionEventProgress progression = m_Event.GetCurrentProgressionEventProgress();
			bool goalCollected = progression.IsGoalCollected(data.id);
			long sharedProgress = progression.SharedProgress;

			m_Tooltip.Setup(data, sharedProgress, goalCollected, targetTransform);
		}

		yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
	}

	/// <summary>
	/// Marks the goal as collected locally before the server's reward screen opens, so the tracker
	/// redraw in the open callback already shows it. It finishes only when the reward screen's
	/// close callback runs.
	/// </summary>
	private IEnumerator CollectRewardMenuSequence(string goalID)
	{
		bool menuClosed = false;

		// optimistically mark the reward as collected so we can refresh the battle tracker as it
		// plays the animation
		ProgressionEventProgress progression = m_Event.GetCurrentProgressionEventProgress();
		progression.MarkGoalAsCollected(goalID);

		VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, delegate (RewardSequenceScreen menu)
		{
			menu.Setup(m_PendingRewardResponse, RewardSequenceScreen.Skintype.Events, () =>
			{
				menuClosed = true;
			});

			m_BattleTracker.UpdateDisplay();
			m_Tooltip.gameObject.SetActive(false);
		}
		);

		yield return new WaitUntil(() => menuClosed);
	}

	/// <summary>
	/// Returns the tracker's tooltip button for the goal, which anchors the collection tooltip.
	/// </summary>
	private RectTransform GetRectTransformForGoal(string goalID)
	{
		GSProgressionEventGoal goal = m_Event.GetGoalDataByID(goalID);


		return m_BattleTracker.GetTooltipButtonTransform(goalID);
	}

	/// <summary>
	/// Goals of the same type are ordered by required count, so 5 comes before 10. When the types
	/// differ, x comes first if it is "personal" and after y if y is "shared"; other pairs compare
	/// equal.
	/// </summary>
	private int CompareGoals(GSProgressionEventGoal x, GSProgressionEventGoal y)
	{
		if (x.goalType == y.goalType)
			return x.requiredCount.CompareTo(y.requiredCount);

		if (x.goalType == "personal")
			return -1;

		if (y.goalType == "shared")
			return 1;

		return 0;
	}

	#endregion
}
