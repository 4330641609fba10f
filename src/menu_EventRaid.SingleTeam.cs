/*
 * Runs the raid event screen through its pre, main and post phases. It fills the rank, ticket,
 * team and battle-tracker widgets from the cached raid data in m_EventData and from the linked
 * progression event. OpenMenu fetches raid data while the menu opens, and Refresh applies that
 * data whenever it arrives; OnSetUp then subscribes to schedule and team events by phase and
 * starts collecting any finished goals. OnUpdate drives the countdown and ticket-reset labels each
 * frame and starts a daily-action refresh once the reset time passes. Reward collection is a chain
 * of coroutines that blocks input, shows a tooltip per goal, waits for the server reply in
 * m_PendingRewardResponse and plays the reward screen before moving on.
 */
using Core;
using DB;
using DG.Tweening;
using Facebook.Unity;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using respObj = ServerObjects.ServerObj_Response;

public partial class menu_EventRaid : EventMenu<RaidEvent>
{
	/// <summary>
	/// Sets the base-class pause that CollectRewardsSequence waits between consecutive reward
	/// screens. With three goals to collect it waits 0.5 s twice, never after the last one.
	/// </summary>
	public menu_EventRaid() : base()
	{
		base.m_PostRewardOpenDelay = 0.5f;
	}

	/// <summary>
	/// Loads the raid data from the manager cache on first access. Going through Refresh also fills
	/// the rank labels and rebuilds the team row. It can still return null when nothing is cached
	/// for this event id.
	/// </summary>
	private RaidEventData EventData
	{
		get
		{
			if (this.m_EventData == null)
			{
				this.Refresh(Singleton<RaidEventManager>.Instance.GetCachedEventData(this.m_Event.id));
			}
			return this.m_EventData;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Ticket counts are item counts, so any currency update rebuilds the ticket label. The
		// handler is removed in OnDisable, so a hidden menu receives no updates.
		CurrencyManager.OnCurrencyUpdate += new CurrencyManager.currencyUpdated(this.CurrencyChanged);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		CurrencyManager.OnCurrencyUpdate -= new CurrencyManager.currencyUpdated(this.CurrencyChanged);
	}

	protected override void OnUpdate()
	{
		// The countdown text is rewritten only when the whole-second value changes. With 3661.7 s
		// left the value floors to 3661, and the label stays as it is until the count reaches
		// 3660.
		if (this.m_Event.schedule.state == ScheduleState.PrePhase)
		{
			int secondsTillStart = Mathf.FloorToInt((float)this.m_Event.schedule.timeTillStart.TotalSeconds);
			if (secondsTillStart != this.m_TimerSecondRemaining)
			{
				this.m_TimerSecondRemaining = secondsTillStart;
				this.m_SelectedHeroesTimerText.text = TimeStringConverter.SecToString(this.m_TimerSecondRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			}
		}
		if (this.m_Event.schedule.state == ScheduleState.MainPhase)
		{
			float? secondsUntilReset = null;
			// A null m_EventProgress means the progress is unknown or being refetched; in that
			// case no reset countdown is computed or shown.
			if (this.m_EventProgress != null)
			{
				secondsUntilReset = new float?((float)DBTimeHelper.SecondsUntilTimestamp(this.m_Event.DailyActionResetTimestamp));
			}
			// A refresh runs only after the daily reset time has passed and no refresh is already
			// running. At least one second must also have passed since the last attempt.
			// RefreshDailyActions sets m_EventProgress to null, so secondsUntilReset stays null until the server
			// reply arrives, and that stops repeat requests.
			if (secondsUntilReset != null && secondsUntilReset.GetValueOrDefault() <= 0f && !this.m_RefreshingDailyActions && Time.realtimeSinceStartup >= this.m_LastDailyActionsRefreshTime + 1f)
			{
				this.RefreshDailyActions();
			}
			if (secondsUntilReset != null && this.m_TicketRefreshTime != null)
			{
				// secondsUntilReset is already known to be non-null here, so this is its value.
				float secondsLeft = (!secondsUntilReset.HasValue) ? 0f : secondsUntilReset.GetValueOrDefault();
				string text = TimeStringConverter.SecToString((int)secondsLeft, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
				this.m_TicketRefreshTime.text = string.Format(ScriptLocalization.TXT_UI_EventRaid_RefreshesIn_X, text);
			}
		}
	}

	/// <summary>
	/// Both amounts and the source are ignored; any change simply recomputes the tickets from the
	/// user's item counts.
	/// </summary>
	private void CurrencyChanged(long crownChange, long coinChange, string source)
	{
		this.SetupTickets();
	}

	/// <summary>
	/// The busy flag and the timestamp feed the throttle in OnUpdate. Clearing m_EventProgress
	/// hides the reset timer until the reply callback stores the fresh progress and clears the
	/// flag.
	/// </summary>
	private void RefreshDailyActions()
	{
		if (this.m_RefreshingDailyActions)
		{
			return;
		}
		this.m_RefreshingDailyActions = true;
		this.m_LastDailyActionsRefreshTime = Time.realtimeSinceStartup;
		this.m_EventProgress = null;
		string linkedProgressionEventID = this.m_Event.GetLinkedProgressionEventID();
		if (!string.IsNullOrEmpty(linkedProgressionEventID))
		{
			ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(linkedProgressionEventID, delegate(ProgressionEventProgress progress)
			{
				this.m_RefreshingDailyActions = false;
				this.m_EventProgress = progress;
			});
		}
	}

	/// <summary>
	/// Mirrors the subscriptions made in OnSetUp. Removing a handler that was never added has no
	/// effect, so this works whatever phase the menu was set up in. The null check covers teardown
	/// after the schedule manager is already gone.
	/// </summary>
	private void OnDestroy()
	{
		RaidEventManager.OnUserTeamUpdated -= new Action<RaidEventUnitData[]>(this.OnUserTeamUpdated);
		if (ScheduleManager.Instance != null)
		{
			ScheduleManager.Instance.OnEventsStarted -= new Action<ISchedulable[]>(this.OnEventsStarted);
			ScheduleManager.Instance.OnEventsEnded -= new Action<ISchedulable[]>(this.OnEventsEnded);
		}
	}

	/// <summary>
	/// Entry point for raid data arriving from the server or the cache. A rank of zero or below
	/// shows as a dash: PersonalRank 0 gives "-" and 12 gives "12". The team row is rebuilt even
	/// when eventData is null, which leaves only the hidden template.
	/// </summary>
	public void Refresh(RaidEventData eventData)
	{
		this.m_EventData = eventData;
		if (this.m_EventData != null)
		{
			this.m_YourRank.text = ((this.m_EventData.PersonalRank <= 0) ? "-" : this.m_EventData.PersonalRank.ToString());
			this.m_GuildRank.text = ((this.m_EventData.GuildRank <= 0) ? "-" : this.m_EventData.GuildRank.ToString());
		}
		this.SetupUserTeam();
	}

	/// <summary>
	/// Queues the raid menu on return to the village when the player has not seen the event today
	/// or has finished goals awaiting collection. It does nothing when there is no current raid, no
	/// linked progression event, or during the intro tutorial.
	/// </summary>
	public override void OnEnterVillage()
	{
		if (RaidEvent.currentEvent == null)
		{
			return;
		}
		ProgressionEvent linkedProgressionEvent = RaidEvent.currentEvent.GetLinkedProgressionEvent();
		if (linkedProgressionEvent == null)
		{
			return;
		}
		if (IntroTutorialManager.isTutorial)
		{
			return;
		}
		if (!RaidEvent.currentEvent.SeenToday() || linkedProgressionEvent.HasGoalsNeedingCollection())
		{
			VillageManager.MenuQueue.AddFunction(VillageManager.MenuType.Menu_EventRaid, delegate
			{
				menu_EventRaid.OpenMenu(RaidEvent.currentEvent);
			}, -1);
		}
	}

	/// <summary>
	/// Subscriptions depend on the phase at setup. In the pre phase the menu listens for team
	/// changes and for the event start; in the main phase it listens for events ending. The
	/// progress read here is what OnUpdate uses for the reset countdown until a refresh replaces
	/// it. Goals that are already complete start the collection sequence right away, before
	/// leaderboard rewards are checked.
	/// </summary>
	protected override void OnSetUp()
	{
		if (this.m_Event.schedule.state == ScheduleState.PrePhase)
		{
			RaidEventManager.OnUserTeamUpdated += new Action<RaidEventUnitData[]>(this.OnUserTeamUpdated);
			ScheduleManager.Instance.OnEventsStarted += new Action<ISchedulable[]>(this.OnEventsStarted);
			this.SetupUserTeam();
		}
		else if (this.m_Event.schedule.state == ScheduleState.MainPhase)
		{
			ScheduleManager.Instance.OnEventsEnded += new Action<ISchedulable[]>(this.OnEventsEnded);
		}
		this.m_EventProgress = this.m_Event.GetCurrentProgressionEventProgress();
		this.m_Tooltip.gameObject.SetActive(false);
		this.m_TooltipInputBlocker.SetActive(false);
		this.m_TitleBannerImage.color = this.m_Event.TitleBannerColor;
		this.m_TimerBannerImage.color = this.m_Event.TimerBannerColor;
		List<GSProgressionEventGoal> goalsNeedingCollection = this.m_Event.GetGoalsNeedingCollection();
		if (goalsNeedingCollection.Count > 0)
		{
			base.StartCoroutine(this.CollectRewardsSequence(goalsNeedingCollection));
		}
		this.CheckForLeaderboardRewards();
	}

	/// <summary>
	/// Players outside a guild get the join-guild panel instead of team setup. For guild members,
	/// every label and the button highlight depend on whether a team already exists, so the
	/// highlight shows only until a team is chosen. Listeners are cleared before adding so that
	/// handlers do not stack when setup runs again.
	/// </summary>
	protected override void SetupPrePhase()
	{
		if (this.m_InGuild)
		{
			base.SetupPrePhase();
			this.m_PrePhaseActionButton.onClick.RemoveAllListeners();
			this.m_PrePhaseActionButton.onClick.AddListener(new UnityAction(this.OnActionButtonClickedPrePhase));
			this.m_SelectedHeroesInfoText.text = ((!this.EventData.UserTeamExists) ? this.m_Event.LocalizedPrePhaseNoHeroesSelectedText : this.m_Event.LocalizedPrePhaseHeroesSelectedtext);
			this.m_PrePhaseActionButtonText.text = ((!this.EventData.UserTeamExists) ? this.m_Event.LocalizedPrePhaseActionButtonText : this.m_Event.LocalizedPrePhaseActionButtonTeamSelectedText);
			this.m_SelectHeroesText.text = ((!this.EventData.UserTeamExists) ? this.m_Event.LocalizedPrePhaseSelectTeamText : this.m_Event.LocalizedPrePhaseEditTeamText);
			this.m_PrePhaseActionButtonFX.SetActive(!this.EventData.UserTeamExists);
			this.m_ViewTeamsButton.gameObject.SetActive(true);
			this.m_ViewTeamsButton.onClick.RemoveAllListeners();
			this.m_ViewTeamsButton.onClick.AddListener(new UnityAction(this.OnViewTeamsButtonClicked));
			this.m_LeaderboardButton.gameObject.SetActive(false);
		}
		else
		{
			this.SetupNoGuildPhase();
		}
		this.m_StartsInText.text = LocUtil.Localize("TXT_UI_GuildRaid_RaidStartCountdown");
	}

	/// <summary>
	/// Gated on the level that unlocks guilds: with an unlock level of 10 and a player at level 8,
	/// a tooltip naming level 10 opens and nothing else happens. Otherwise the guild hub opens in
	/// search mode after a 0.8 s small load, and this menu closes at once.
	/// </summary>
	private void OpenGuildMenu()
	{
		int guildUnlockLevel = GSLevelUnlock.ByFeature("guild");
		if (BlitzHelper.currentUser.GetLevel() < guildUnlockLevel)
		{
			GSTooltip tooltipData = new GSTooltip
			{
				localizedHeaderText = ScriptLocalization.Data_GSTooltip_headerText_UnlockGuild,
				localizedInfoText = string.Format(ScriptLocalization.Data_GSTooltip_infoText_UnlockGuild, new object[]
				{
					guildUnlockLevel
				})
			};
			Tooltip.Get().OpenTooltip(tooltipData);
			return;
		}
		LoadingManager loadingManager = Singleton<LoadingManager>.Instance;
		float delay = 0.8f;
		loadingManager.ShowSmallLoad(delay, delegate()
		{
			VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.menu_GuildHub, (menu_GuildHub menu) => {
				menu.Setup(menu_GuildHub.GuildHubType.Search);
			});
		}, -1f);
		this.CloseMenu();
	}

	/// <summary>
	/// The description key is the event description plus a suffix: the schedule's own suffix for
	/// players who meet the level requirement, and the shared low-level suffix for the rest. The
	/// battle tracker is bound to the first linked progression event. If none is found, only a
	/// warning is logged.
	/// </summary>
	protected override void SetupMainPhase()
	{
		if (this.m_InGuild)
		{
			base.SetupMainPhase();
			if (this.m_Event.schedule.UserMeetsLevelRequirements())
			{
				this.m_MainPhaseDescText.text = LocUtil.Localize(this.m_Event.Desc + this.m_Event.schedule.DescSuffix);
			}
			else
			{
				this.m_MainPhaseDescText.text = LocUtil.Localize(this.m_Event.Desc + GSSchedule.LowLevelSuffix);
			}
			this.SetupTickets();
			if (this.EventData != null)
			{
				this.m_YourRank.text = this.EventData.PersonalRankString;
				this.m_GuildRank.text = this.EventData.GuildRankString;
			}
			List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(this.m_Event.schedule.linkingId);
			if (linkedEvents.Count == 0)
			{
				Debug.LogWarningFormat("Could not find linked ProgressionEvent for RaidEvent with ID {0}", new object[]
				{
					this.m_Event.id
				});
			}
			else if (linkedEvents.Count >= 1)
			{
				ProgressionEvent progressionEvent = linkedEvents[0];
				if (progressionEvent != null)
				{
					this.m_BattleTracker.Setup(progressionEvent);
				}
			}
			RaidEventBoostData cachedBoost = Singleton<RaidEventManager>.Instance.GetCachedBoost(this.m_Event.id);
			if (this.m_BoostMeter != null)
			{
				this.m_BoostMeter.Initialize(this.m_Event, this.m_Event.id);
			}
			this.m_PrePhaseActionButtonFX.SetActive(false);
			this.m_ActionButtonText.text = this.m_Event.LocalizedMainPhaseActionButtonText;
			this.m_ViewTeamsButtonMainPhase.gameObject.SetActive(true);
			this.m_ViewTeamsButtonMainPhase.onClick.RemoveAllListeners();
			this.m_ViewTeamsButtonMainPhase.onClick.AddListener(new UnityAction(this.OnViewTeamsButtonClicked));
			this.m_LeaderboardButton.gameObject.SetActive(true);
		}
		else
		{
			this.SetupNoGuildPhase();
		}
		this.m_StartsInText.text = LocUtil.Localize("TXT_UI_GuildRaid_RaidEndCountdown");
	}

	/// <summary>
	/// Scans the linked progression events for ones with a daily-action tooltip; each match
	/// rewrites the label, so the last match wins. The count is colored one way at zero and another
	/// way above zero. For example, 2 tickets with a maximum of 5 reads "2/5" and shows the refresh
	/// timer, because 2 is below 5. This method only ever turns the timer label on.
	/// </summary>
	private void SetupTickets()
	{
		if (this.m_Event != null && this.m_Event.schedule != null)
		{
			string linkingId = this.m_Event.schedule.linkingId;
			if (linkingId != null && linkingId != Str.EMPTY)
			{
				List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(linkingId);
				if (linkedEvents != null && linkedEvents.Count > 0)
				{
					for (int i = 0; i < linkedEvents.Count; i++)
					{
						if (linkedEvents[i].dailyActionsTooltipID != null && linkedEvents[i].dailyActionsTooltipID != Str.EMPTY)
						{
							this.m_ProgressionEvent = linkedEvents[i];
							GSItem item = ItemDB.GetItem(linkedEvents[i].dailyActionItemID);
							int ticketCount = 0;
							BlitzHelper.currentUser.items.TryGetValue(linkedEvents[i].dailyActionItemID, out ticketCount);
							string text = "<color=" + (ticketCount <= 0 ? "#EA3B58FF" : "#65FFFB") + "> " + ticketCount.ToString() + "</color>";
							this.m_Tickets.text = string.Format(text + "/" + linkedEvents[i].maxDailyActions, new object[0]);
							if (this.m_TicketRefreshTime != null && ticketCount < linkedEvents[i].maxDailyActions)
							{
								this.m_TicketRefreshTime.gameObject.SetActive(true);
							}
						}
					}
				}
			}
		}
		// The icon comes from the raid event's own daily-action item, independent of which linked
		// event filled the count.
		GSItem ticketItem = ItemDB.GetItem(this.m_Event.DailyActionItemID);
		if (ticketItem != null && this.m_TicketIcon != null)
		{
			this.m_TicketIcon.SetSprite(ticketItem.img, false);
		}
	}

	/// <summary>
	/// Hides both phase panels so only the join-guild panel is visible, and routes its button to
	/// the guild unlock check.
	/// </summary>
	private void SetupNoGuildPhase()
	{
		this.m_PrePhase.SetActive(false);
		this.m_MainPhase.SetActive(false);
		this.m_NoGuildPhase.SetActive(true);
		this.m_JoinGuildButton.onClick.RemoveAllListeners();
		this.m_JoinGuildButton.onClick.AddListener(new UnityAction(this.OpenGuildMenu));
	}

	/// <summary>
	/// The post phase shows the same description, ranks and tracker as the main phase, but with the
	/// ended label. It uses the base-class lookup for the linked progression event.
	/// </summary>
	protected override void SetupPostPhase()
	{
		base.SetupPostPhase();
		if (this.m_Event.schedule.UserMeetsLevelRequirements())
		{
			this.m_MainPhaseDescText.text = LocUtil.Localize(this.m_Event.Desc + this.m_Event.schedule.DescSuffix);
		}
		else
		{
			this.m_MainPhaseDescText.text = LocUtil.Localize(this.m_Event.Desc + GSSchedule.LowLevelSuffix);
		}
		this.m_StartsInText.text = LocUtil.Localize("TXT_UI_GuildRaid_RaidEnded");
		if (this.EventData != null)
		{
			this.m_YourRank.text = this.EventData.PersonalRankString;
			this.m_GuildRank.text = this.EventData.GuildRankString;
		}
		ProgressionEvent linkedEvent = base.GetLinkedEvent<ProgressionEvent>(GSSchedule.EventType.ProgressionEvent);
		if (linkedEvent != null)
		{
			this.m_BattleTracker.Setup(linkedEvent);
		}
		this.m_PrePhaseActionButtonFX.SetActive(false);
		this.m_ActionButtonText.text = this.m_Event.LocalizedMainPhaseActionButtonText;
		this.m_ViewTeamsButtonMainPhase.gameObject.SetActive(true);
		this.m_ViewTeamsButtonMainPhase.onClick.RemoveAllListeners();
		this.m_ViewTeamsButtonMainPhase.onClick.AddListener(new UnityAction(this.OnViewTeamsButtonClicked));
		this.m_LeaderboardButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Requests the current boost from the server to refresh the meter, and opens the boost item
	/// panel right away. Chosen items are passed back to UseBoostItem. A null reply leaves the
	/// meter unchanged.
	/// </summary>
	public void OnPotionButtonClicked()
	{
		Singleton<RaidEventManager>.Instance.GetBoost(this.m_Event.id, delegate(RaidEventBoostData resp)
		{
			if (resp != null)
			{
				this.m_BoostMeter.Refresh();
			}
		});
		ZoopAnimation.StartZoop(this.m_BoostItemsMenu.gameObject, true, null);
		this.m_BoostItemsMenu.Setup(this.m_Event, new Action<int>(this.UseBoostItem));
	}

	public void UseBoostItem(int itemID)
	{
		Singleton<RaidEventManager>.Instance.UseBoostItem(this.m_Event.id, itemID, delegate(RaidEventBoostData resp)
		{
			if (resp != null)
			{
				this.m_BoostMeter.Refresh();
			}
		});
	}

	/// <summary>
	/// Acts only in the main phase. For each linked progression event with a daily-action item, a
	/// positive ticket count shows a short load, hides the village top UI, refetches the raid data
	/// and opens the hero picker with it. With no tickets, the resupply menu opens for that item
	/// with a quantity of one, and the loop stops there.
	/// </summary>
	protected override void OnActionButtonClicked()
	{
		if (this.m_Event != null)
		{
			if (this.m_Event.schedule.state == ScheduleState.MainPhase)
			{
				if (this.m_Event != null && this.m_Event.schedule != null)
				{
					string linkingId = this.m_Event.schedule.linkingId;
					if (linkingId != null && linkingId != Str.EMPTY)
					{
						List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(linkingId);
						if (linkedEvents != null && linkedEvents.Count > 0)
						{
							for (int i = 0; i < linkedEvents.Count; i++)
							{
								if (linkedEvents[i].dailyActionItemID > 0)
								{
									int ticketCount = 0;
									BlitzHelper.currentUser.items.TryGetValue(linkedEvents[i].dailyActionItemID, out ticketCount);
									if (ticketCount > 0)
									{
										Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null, -1f);
										VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
										Singleton<RaidEventManager>.Instance.GetEventData(this.EventData.EventID, new Action<RaidEventData>(this.OpenFightMenu));
									}
									else if (!BlitzHelper.currentUser.items.ContainsKey(linkedEvents[i].dailyActionItemID) || BlitzHelper.currentUser.items[linkedEvents[i].dailyActionItemID] <= 0)
									{
										GSItem item = ItemDB.GetItem(linkedEvents[i].dailyActionItemID);
										int dif = 1;
										VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, delegate(Menu_Resupply menu)
										{
											menu.Setup(item, menu_Shop.StoreCategory.currencies, dif, true, this, true, null);
										});
										break;
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Handles team updates broadcast by the raid manager by rebuilding the row straight from the
	/// units given; a null unit becomes an empty slot. The template prefab is enabled only while
	/// clones are made, so the clones come out active.
	/// </summary>
	private void OnUserTeamUpdated(RaidEventUnitData[] units)
	{
		this.CleanUpUserTeamChildren();
		this.m_SelectedHeroPrefab.SetActive(true);
		for (int i = 0; i < units.Length; i++)
		{
			int unitID = (units[i] != null) ? units[i].UnitID : -1;
			this.CreateSelectedUserHero(unitID);
		}
		this.m_PrePhaseActionButtonFX.SetActive(false);
		this.m_SelectedHeroPrefab.SetActive(false);
		this.m_SelectedHeroesInfoText.text = this.m_Event.LocalizedPrePhaseHeroesSelectedtext;
	}

	/// <summary>
	/// Opens team selection; the chosen unit ids come back through the int-array overload of
	/// OnUserTeamUpdated.
	/// </summary>
	private void OnActionButtonClickedPrePhase()
	{
		VillageManager.Instance.OpenMenu<menu_EventRaidTeamSelect>(VillageManager.MenuType.Menu_EventRaidTeamSelect, delegate(menu_EventRaidTeamSelect menu)
		{
			menu.Setup(this.m_Event, this.m_EventData, new Action<int[]>(this.OnUserTeamUpdated));
		});
	}

	/// <summary>
	/// Leaderboards exist only in the main and post phases. Guild members start on the guild tab,
	/// and everyone else starts on the personal tab.
	/// </summary>
	public void OnLeaderboardButtonClicked()
	{
		if (this.m_Event != null && (this.m_Event.schedule.state == ScheduleState.MainPhase || this.m_Event.schedule.state == ScheduleState.PostPhase))
		{
			VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard, delegate(menu_PvpLeaderboard menu)
			{
				menu.Setup(this.m_Event, (BlitzHelper.currentUser.guild != null) ? "guild" : "personal", 0);
			});
		}
	}

	private void OnViewTeamsButtonClicked()
	{
		VillageManager.Instance.OpenMenu<menu_EventRaidGuildTeams>(VillageManager.MenuType.Menu_EventRaidGuildTeams, delegate(menu_EventRaidGuildTeams menu)
		{
			menu.Setup(this.m_EventData);
		});
	}

	/// <summary>
	/// Tapping any hero slot, filled or empty, reopens team selection.
	/// </summary>
	private void OnUserCharacterClicked(Character character)
	{
		this.OnActionButtonClickedPrePhase();
	}

	/// <summary>
	/// Stores the chosen ids in the local raid data first, because SetupUserTeam reads the team
	/// back from it. It then switches the labels to their team-selected wording.
	/// </summary>
	private void OnUserTeamUpdated(int[] unitIDs)
	{
		this.m_EventData.UpdateLocalUserTeam(unitIDs);
		this.SetupUserTeam();
		this.m_SelectedHeroesInfoText.text = this.m_Event.LocalizedPrePhaseHeroesSelectedtext;
		this.m_PrePhaseActionButtonText.text = this.m_Event.LocalizedPrePhaseActionButtonTeamSelectedText;
		this.m_SelectHeroesText.text = this.m_Event.LocalizedPrePhaseEditTeamText;
	}

	/// <summary>
	/// Runs once, since it unsubscribes itself after the first batch. If the raid itself started,
	/// its data is refetched; if the linked progression event started, its progress is fetched and
	/// the tickets are redrawn.
	/// </summary>
	private void OnEventsStarted(ISchedulable[] schedulables)
	{
		string linkedProgressionEventID = this.m_Event.GetLinkedProgressionEventID();
		for (int i = 0; i < schedulables.Length; i++)
		{
			if (schedulables[i].schedule.scheduleItemID == this.m_Event.id)
			{
				Singleton<RaidEventManager>.Instance.GetEventData(this.m_Event.id, new Action<RaidEventData>(this.RefreshAfterRaidEventStart));
			}
			else if (schedulables[i].schedule.scheduleItemID == linkedProgressionEventID)
			{
				ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(linkedProgressionEventID, new Action<ProgressionEventProgress>(this.RefreshAfterProgressionEventStart));
			}
		}
		ScheduleManager.Instance.OnEventsStarted -= new Action<ISchedulable[]>(this.OnEventsStarted);
	}

	/// <summary>
	/// Also runs once. Leaderboard rewards are checked only when the linked leaderboard event is
	/// among the events that ended.
	/// </summary>
	private void OnEventsEnded(ISchedulable[] schedulables)
	{
		string linkedLeaderboardEventID = this.m_Event.GetLinkedLeaderboardEventID();
		for (int i = 0; i < schedulables.Length; i++)
		{
			if (schedulables[i].schedule.scheduleItemID == linkedLeaderboardEventID)
			{
				this.CheckForLeaderboardRewards();
			}
		}
		ScheduleManager.Instance.OnEventsEnded -= new Action<ISchedulable[]>(this.OnEventsEnded);
	}

	/// <summary>
	/// Recomputes the rank labels from m_EventData with the same dash rule as Refresh.
	/// </summary>
	private void RefreshAfterRaidEventStart(RaidEventData data)
	{
		if (this.m_EventData != null)
		{
			this.m_YourRank.text = ((this.m_EventData.PersonalRank <= 0) ? "-" : this.m_EventData.PersonalRank.ToString());
			this.m_GuildRank.text = ((this.m_EventData.GuildRank <= 0) ? "-" : this.m_EventData.GuildRank.ToString());
		}
	}

	private void RefreshAfterProgressionEventStart(ProgressionEventProgress progress)
	{
		this.SetupTickets();
	}

	/// <summary>
	/// Rebuilds the team row from m_EventData. Old clones are removed, then one slot per team entry
	/// is cloned from the template, which is active only during cloning. Null data or a null team
	/// leaves the row empty.
	/// </summary>
	private void SetupUserTeam()
	{
		this.CleanUpUserTeamChildren();
		this.m_SelectedHeroPrefab.SetActive(true);
		if (this.m_EventData != null)
		{
			RaidEventUnitData[] selectedUserTeam = this.m_EventData.GetSelectedUserTeam();
			if (selectedUserTeam != null)
			{
				for (int i = 0; i < selectedUserTeam.Length; i++)
				{
					int unitID = (selectedUserTeam[i] != null) ? selectedUserTeam[i].UnitID : -1;
					this.CreateSelectedUserHero(unitID);
				}
			}
		}
		this.m_SelectedHeroPrefab.SetActive(false);
	}

	/// <summary>
	/// Skips the template so it survives for later rebuilds. Destroy takes effect at the end of the
	/// frame, so childCount stays fixed while the loop iterates by index.
	/// </summary>
	private void CleanUpUserTeamChildren()
	{
		for (int i = 0; i < this.m_SelectedHeroesParent.childCount; i++)
		{
			Transform child = this.m_SelectedHeroesParent.GetChild(i);
			if (!(child == null) && !(child.gameObject == this.m_SelectedHeroPrefab))
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}
	}

	/// <summary>
	/// A unit id of zero or below, including the -1 used for null entries, gives an empty slot; a
	/// positive id is looked up among the player's units. Every slot, empty or not, sends clicks to
	/// OnUserCharacterClicked.
	/// </summary>
	private void CreateSelectedUserHero(int unitID)
	{
		GameObject heroObject = UnityEngine.Object.Instantiate<GameObject>(this.m_SelectedHeroPrefab, this.m_SelectedHeroesParent, false);
		listItem_SelectedRaidEventHero heroItem = heroObject.GetComponent<listItem_SelectedRaidEventHero>();
		if (unitID > 0)
		{
			Character character = BlitzHelper.currentUser.units[unitID];
			heroItem.Setup(character, true, new Action<Character>(this.OnUserCharacterClicked), null);
		}
		else
		{
			heroItem.Setup(null, false, new Action<Character>(this.OnUserCharacterClicked), null);
		}
	}

	/// <summary>
	/// The guild flag is static and is set before the menu opens, because the phase setup methods
	/// branch on it. The data fetch and the menu opening run side by side. If the reply arrives
	/// after the menu exists, the menu is refreshed; otherwise the lazy EventData property falls
	/// back to the cache.
	/// </summary>
	public static void OpenMenu(RaidEvent raidEvent)
	{
		menu_EventRaid.m_InGuild = (BlitzHelper.currentUser.guild != null);
		RaidEventManager raidEventManager = Singleton<RaidEventManager>.Instance;
		string id = raidEvent.id;
		raidEventManager.GetEventData(id, delegate(RaidEventData eventData)
		{
			menu_EventRaid menu = VillageManager.Instance.GetMenu<menu_EventRaid>();
			if (menu != null)
			{
				menu.Refresh(eventData);
			}
		});
		VillageManager.Instance.OpenMenu<menu_EventRaid>(VillageManager.MenuType.Menu_EventRaid, delegate(menu_EventRaid menu)
		{
			menu.Setup(raidEvent);
		});
	}

	/// <summary>
	/// Button hook that runs the same ticket check as the main action button.
	/// </summary>
	public void FightMenuButton()
	{
		this.OnActionButtonClicked();
	}

	private void OpenFightMenu(RaidEventData data)
	{
		VillageManager.Instance.OpenMenu<Menu_EventRaidHeroPicker>(VillageManager.MenuType.Menu_EventRaidHeroPicker, delegate(Menu_EventRaidHeroPicker menu)
		{
			menu.Initialize(data);
		});
	}

	/// <summary>
	/// Shows one goal's reward details at the target's screen position. If shared goals can't be
	/// collected yet and shared progress is past the goal's requirement, a tooltip with the time
	/// until collection opens instead. Otherwise the header combines the required count and the
	/// resource name; with no reward tooltip, it falls back to the count, a space and the name,
	/// such as 500 and XP. The reward item is then flattened, like items are grouped, and the list
	/// is sorted by category.
	/// </summary>
	public void ShowBattleProgressTooltip(string goalID, RectTransform target)
	{
		ProgressionEvent linkedEvent = base.GetLinkedEvent<ProgressionEvent>(GSSchedule.EventType.ProgressionEvent);
		if (linkedEvent == null)
		{
			return;
		}
		GSProgressionEventGoal goalDataByID = linkedEvent.GetGoalDataByID(goalID);
		if (goalDataByID == null)
		{
			return;
		}
		if (!linkedEvent.CanCollectSharedGoals() && linkedEvent.sharedProgress > goalDataByID.requiredCount)
		{
			GSTooltip gstooltip = GSStaticData<GSTooltip>.ByID(this.m_Event.CantCollectSharedRewardsTooltipID);
			long timeToCollectGoals = linkedEvent.GetTimeToCollectGoals();
			string text = TimeStringConverter.SecToString((int)timeToCollectGoals, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			GSTooltip tooltipData = new GSTooltip();
			tooltipData.localizedHeaderText = gstooltip.localizedHeaderText;
			tooltipData.localizedInfoText = string.Format(gstooltip.localizedInfoText, text);
			Tooltip.Get().OpenTooltip(tooltipData);
		}
		else
		{
			GSProgressionEvent gsprogressionEvent = GSStaticData<GSProgressionEvent>.ByID(goalDataByID.progressionEventID);
			if (gsprogressionEvent != null)
			{
				string resourceName = string.Empty;
				// Item goals use the item's display name, XP goals use a fixed label, and the
				// listed counting types use a localized resource name. Any other type logs a
				// warning and leaves the name empty.
				switch (gsprogressionEvent.progressionType)
				{
				case GSProgressionEvent.ProgressionType.item:
				{
					GSItem item = ItemDB.GetItem(gsprogressionEvent.progressionId);
					if (item != null)
					{
						resourceName = item.localizedDisplayName;
					}
					break;
				}
				case GSProgressionEvent.ProgressionType.xp:
					resourceName = "XP";
					break;
				case GSProgressionEvent.ProgressionType.summon:
				case GSProgressionEvent.ProgressionType.bounty:
				case GSProgressionEvent.ProgressionType.pvp_kills:
				case GSProgressionEvent.ProgressionType.titan_raid:
					resourceName = LocUtil.Localize(gsprogressionEvent.resourceName);
					break;
				default:
					Debug.LogWarningFormat("Unsupported progression type during tooltip setup: {0}", new object[]
					{
						gsprogressionEvent.progressionType
					});
					break;
				}
				GSTooltip rewardTooltip = GSStaticData<GSTooltip>.ByID(goalDataByID.rewardTooltipID);
				string displayText = (rewardTooltip != null) ? LocUtil.Localize(rewardTooltip.headerText, new object[]
				{
					goalDataByID.requiredCount,
					resourceName
				}) : Str.Build(goalDataByID.requiredCount.ToString(), " ", resourceName);
				GSItem gsitem = GSStaticData<GSItem>.ByID(goalDataByID.rewardItemID.ToString());
				if (gsitem != null)
				{
					List<CraftingDB.QuantityChanceItem> rewardItems = CraftingDB.FlattenItemQC(goalDataByID.rewardItemID);
					List<CraftingDB.QuantityChanceItem> groupedItems = new List<CraftingDB.QuantityChanceItem>(CraftingDB.GroupLikeItems(rewardItems, true).Values);
					groupedItems = CraftingDB.SortItemsByCategory(groupedItems);
					RewardTooltip.Get().OpenTooltip(groupedItems, displayText, new Vector2?(target.GetScreenPosition()));
				}
			}
		}
	}

	/// <summary>
	/// Opens the daily-action tooltip of every linked progression event that has one. Without a
	/// linking id nothing happens.
	/// </summary>
	public void OpenStaminaTooltip()
	{
		if (this.m_Event != null && this.m_Event.schedule != null)
		{
			string linkingId = this.m_Event.schedule.linkingId;
			if (linkingId != null && linkingId != Str.EMPTY)
			{
				List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(linkingId);
				if (linkedEvents != null && linkedEvents.Count > 0)
				{
					for (int i = 0; i < linkedEvents.Count; i++)
					{
						if (linkedEvents[i].dailyActionsTooltipID != null && linkedEvents[i].dailyActionsTooltipID != Str.EMPTY)
						{
							Tooltip.Get().OpenTooltip(linkedEvents[i].dailyActionsTooltipID);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// m_CollectingRewards marks the sequence as running. It waits for any story to finish, blocks
	/// input and collects goals in CompareGoals order. For each goal it shows the tooltip until a
	/// click, sends the collect request, waits for the reply and plays the reward screen until it
	/// closes. Afterwards it clears the alerts, and if a personal or guild ranking is still
	/// uncollected, it opens the leaderboard reward menu.
	/// </summary>
	private IEnumerator CollectRewardsSequence(List<GSProgressionEventGoal> goalsToCollect)
	{
		this.m_CollectingRewards = true;
		yield return new WaitWhile(() => this.PlayingStory);
		this.m_TooltipInputBlocker.SetActive(true);
		goalsToCollect.Sort(new Comparison<GSProgressionEventGoal>(this.CompareGoals));
		for (int i = 0; i < goalsToCollect.Count; i++)
		{
			string goalID = goalsToCollect[i].id;
			yield return base.StartCoroutine(this.CollectRewardTooltipSequence(goalID));
			ServerManager.Instance.SendMSG_eventCollectProgressionReward(this.m_Event.GetLinkedProgressionEventID(), goalID, delegate(respObj response)
			{
				this.m_PendingRewardResponse = response;
			});
			yield return new WaitWhile(() => this.m_PendingRewardResponse == null);
			yield return base.StartCoroutine(this.CollectRewardMenuSequence(goalID));
			// Clearing the reply is what makes the next goal's WaitWhile block again. If it stayed
			// set, the next reward screen would open with the previous response.
			this.m_PendingRewardResponse = null;
			if (i < goalsToCollect.Count - 1)
			{
				yield return new WaitForSeconds(this.m_PostRewardOpenDelay);
			}
		}
		AlertManager.Get().ClearNotifications(AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.RaidEvent, true);
		this.m_TooltipInputBlocker.SetActive(false);
		if ((this.m_PersonalRanking != null && !this.m_PersonalRanking.Collected) || (this.m_GuildRanking != null && !this.m_GuildRanking.Collected))
		{
			this.OpenLeaderboardRewardMenu();
		}
		this.m_CollectingRewards = false;
	}

	/// <summary>
	/// Anchors the goal tooltip to the tracker's button and fills it with the current shared
	/// progress and claimed state. It then holds the sequence until the primary mouse button is
	/// pressed.
	/// </summary>
	private IEnumerator CollectRewardTooltipSequence(string goalID)
	{
		RectTransform targetTransform = this.GetRectTransformForGoal(goalID);
		GSProgressionEventGoal goalData = this.m_Event.GetGoalDataByID(goalID);
		if (goalData != null)
		{
			ProgressionEventProgress currentProgressionEventProgress = this.m_Event.GetCurrentProgressionEventProgress();
			bool wasClaimed = currentProgressionEventProgress.IsGoalCollected(goalData.id);
			int currentSharedProgress = currentProgressionEventProgress.SharedProgress;
			this.m_Tooltip.Setup(goalData, currentSharedProgress, wasClaimed, targetTransform);
		}
		yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
	}

	/// <summary>
	/// The goal is marked collected locally before the reward screen opens, so the tracker update
	/// inside the callback already shows it as claimed. The coroutine ends when the screen's close
	/// callback sets the flag.
	/// </summary>
	private IEnumerator CollectRewardMenuSequence(string goalID)
	{
		bool menuClosed = false;
		ProgressionEventProgress progression = this.m_Event.GetCurrentProgressionEventProgress();
		progression.MarkGoalAsCollected(goalID);
		VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, delegate(RewardSequenceScreen menu)
		{
			menu.Setup(this.m_PendingRewardResponse, RewardSequenceScreen.Skintype.Events, delegate()
			{
				menuClosed = true;
			}, null, false);
			this.m_BattleTracker.UpdateDisplay();
			this.m_Tooltip.gameObject.SetActive(false);
		});
		yield return new WaitUntil(() => menuClosed);
	}

	/// <summary>
	/// Returns the battle tracker's tooltip button for the goal, which anchors the collection
	/// tooltip.
	/// </summary>
	private RectTransform GetRectTransformForGoal(string goalID)
	{
		GSProgressionEventGoal goalDataByID = this.m_Event.GetGoalDataByID(goalID);
		return this.m_BattleTracker.GetTooltipButtonTransform(goalID);
	}

	/// <summary>
	/// Sort order for collection: personal goals come before any other type, and goals of one type
	/// are ordered by required count, ascending. For example, shared 5, personal 25 and personal 10
	/// come out as personal 10, personal 25, shared 5. A goal of another type compared against a
	/// shared one ranks after it.
	/// </summary>
	private int CompareGoals(GSProgressionEventGoal x, GSProgressionEventGoal y)
	{
		if (x.goalType == y.goalType)
		{
			return x.requiredCount.CompareTo(y.requiredCount);
		}
		if (x.goalType == "personal")
		{
			return -1;
		}
		if (y.goalType == "personal")
		{
			return 1;
		}
		if (y.goalType == "shared")
		{
			return 1;
		}
		return 0;
	}
}
