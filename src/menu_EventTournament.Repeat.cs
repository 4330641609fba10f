/*
 * Runs the tournament event menu. OpenMenu shows a loader, asks the server for tournament info,
 * and opens the menu only if TournamentEvent.currentState is set afterwards. The setup code reads
 * that state to compute the win-streak stone multiplier, choose description keys by guild, level
 * and phase, and show ranks only once the minimum fight count is reached. ButtonFight runs a chain
 * of checks before asking the server for an opponent, and OnGetOpponent then opens the versus
 * screen. OnUpdate sets the menu up again when the main phase ends and refreshes the refill
 * countdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;
using I2.Loc;

public partial class menu_EventTournament : EventMenu<TournamentEvent> {

	/// <summary>
	/// The menu opens from inside the server callback, so it sees the fresh
	/// TournamentEvent.currentState; if that state is still null nothing opens, though the loader
	/// is hidden either way.
	/// </summary>
	public static void OpenMenu(TournamentEvent tournamentEvent) {
		Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);
		ServerManager.Instance.SendMSG_GetTournamentEventInfo(delegate(ServerObj_Response resp) {
			Singleton<LoadingManager>.Instance.HideSmallLoad();
			if (TournamentEvent.currentState != null) {
				VillageManager.Instance.OpenMenu<menu_EventTournament>(VillageManager.MenuType.Menu_EventTournament, delegate(menu_EventTournament aMenu) {
					aMenu.Setup(tournamentEvent);
				});
			}
		});
	}

	protected override void OnSetUp() {
        TournamentEventData view = TournamentEvent.currentState;
        bool hasGuild = BlitzHelper.currentUser.guild != null;
        // The player counts as ranked once matches played reaches the event minimum. Example: with
        // a minimum of 5 and 3 played, the player is unranked, so the guild rank shows "-" and the
        // trophy and player rank panels are hidden.
        m_Ranked = view.matchesPlayed >= this.m_Event.minimum_fights;
        
		float multiplier = 0;
		string multiStr = "";

		int streakLevel = view.winStreak + 1; //Streak contains the number of wins, 0 is possible but we still want to see the first level, so we increment by 1
		// Each tier adds a line to the tooltip text. The multiplier ends as the last tier, in tier
		// order, whose required wins streakLevel reaches. Example: tiers needing 1, 3 and 5 wins
		// with winStreak 2 give streakLevel 3, so tier 2's multiplier applies.
		for (int i = 1; i <= GSProperties.ByIdAsInt("tournament event win streak tiers"); i++) {

			int reqCount = GSProperties.ByIdAsInt("tournament event win streak tier " + i + " wins required");
			float stoneMultiple = GSProperties.ByIdAsFloat("tournament event win streak tier " + i + " stones multiplier");

			multiStr = Core.Str.Build(multiStr, LocUtil.Localize("TXT_TOC_Multiplier_TT_Desc", reqCount, stoneMultiple));
			if (streakLevel >= reqCount) {
				multiplier = stoneMultiple;
			}
		}
		multiStr = multiStr.Remove(multiStr.Count() - 1);

		if (this.m_Event != null) {

			if (this.m_Event.schedule.state != ScheduleState.PostPhase) {
				m_KillStreak.text = LocUtil.Localize("TXT_Tournament_Reward_Streak");
				m_KillStreakNum.text = LocUtil.Localize("TXT_Tournament_Streak_Num", multiplier);
				m_WinStreak.text = LocUtil.Localize("TXT_Tournament_Streak", view.winStreak);
				// The streak block shows only when the streak holds at least one win.
				m_KillStreakObj.SetActive(view.winStreak > 0);
				if (m_Desc != null && !string.IsNullOrEmpty(m_Event.desc)) {
					if (m_Event.schedule.UserMeetsLevelRequirements()) {
						// Guild members get the event description key plus the schedule suffix and
						// guildless players get the "_Guildless" key; players below the level
						// requirement get the low-level key instead.
						m_Desc.text = LocUtil.Localize(hasGuild ? m_Event.desc + m_Event.schedule.DescSuffix : m_Event.desc + "_Guildless");
					} else {
						LocUtil.LocalizeAndAssignText(m_Desc, this.m_Event.Desc + GSSchedule.LowLevelSuffix);
					}
				}

				m_ButtonStaminaIcon.gameObject.SetActive(hasGuild);
				m_MultiplierTT.SetCustomTooltip(LocUtil.Localize("TXT_Tournament_Streak_Title"), multiStr);
			} else {
				SetupPostPhase();
			}
			
		}
		
		// Without a guild, the fight button shows the join-guild text; ButtonFight then opens the
		// guild search.
		m_ButtonText.text = hasGuild ? LocUtil.Localize("TXT_UI_Generic_FIGHT") : LocUtil.Localize("Data_GSProgressionEvent_JoinGuildButton");

        m_UnderGuildRank.text = LocUtil.Localize(m_Ranked ? "TXT_Tournament_Rank" : "TXT_Tournament_Minimum", view.matchesPlayed, m_Event.minimum_fights);
        m_GuildRank.text = m_Ranked ? view.guildRank.ToString() : "-";

        if (m_Ranked) {
			m_GuildTrophies.transform.parent.gameObject.SetActive(true);
			m_GuildTrophies.text = view.guildTrophies.ToString();
			m_PlayerTrophies.text = view.personalTrophies.ToString();
			m_PlayerRank.text = view.personalRank.ToString();
			m_PlayerRankPanel.SetActive(true);
        }  else {
			m_PlayerRankPanel.SetActive(false);
			m_GuildTrophies.transform.parent.gameObject.SetActive(false);
		}

		// Leaderboard rewards are checked only when the state marks a personal or guild reward as
		// available.
		if (view.personalRewardAvailable || view.guildRewardAvailable) {
			CheckForLeaderboardRewards();
		}
        
	}

    protected override void SetupMainPhase() {

		GSItem item = DB.ItemDB.GetItem(this.m_Event.stamina_item_id);
		foreach (RWFTooltipButton tt in m_StaminaTTs) {
			tt.GenerateFromItem(item);
		}

		// The ticket count is 0 when the user has no entry for the stamina item.
		int userCurr = BlitzHelper.currentUser.items.ContainsKey(this.m_Event.stamina_item_id) ? BlitzHelper.currentUser.items[this.m_Event.stamina_item_id] : 0;
		int maxCurr = this.m_Event.stamina_max;
		this.m_StaminaIcon.SetSprite(item.img);
		this.m_ButtonStaminaIcon.SetSprite(item.img);
		// A count of zero or less picks the first colour and anything else the second; the count
		// is wrapped in a rich-text colour tag.
		string currencyColor = (userCurr <= 0) ? "#EA3B58FF" : "#65FFFB";
		string userCurrencyStr = "<color=" + currencyColor + "> " + userCurr + "</color>";
		this.m_Stamina.text = LocUtil.Localize("TXT_Tournament_Tickets", userCurrencyStr, maxCurr);

		if (m_Desc != null && !string.IsNullOrEmpty(m_Event.desc)) {
			if (m_Event.schedule.UserMeetsLevelRequirements()) {
				bool hasGuild = BlitzHelper.currentUser.guild != null;
				m_Desc.text = LocUtil.Localize(!hasGuild ? m_Event.desc + "_Guildless" : m_Event.desc + m_Event.schedule.DescSuffix);
			} else {
				LocUtil.LocalizeAndAssignText(m_Desc, this.m_Event.Desc + GSSchedule.LowLevelSuffix);
			}
		}

		base.SetupMainPhase();
    }

	protected override void SetupPostPhase() {

		if (m_Desc != null && !string.IsNullOrEmpty(m_Event.desc)) {
			if(m_Event.schedule.UserMeetsLevelRequirements()) {
				// In the post phase, ranked players see the schedule-suffixed key, and unranked
				// players the same key with "NotRanked" appended.
				if (m_Ranked) {
					LocUtil.LocalizeAndAssignText(m_Desc, this.m_Event.desc + m_Event.schedule.DescSuffix);
				} else {
					LocUtil.LocalizeAndAssignText(m_Desc, this.m_Event.desc + m_Event.schedule.DescSuffix + "NotRanked");
				}
			} else {
				LocUtil.LocalizeAndAssignText(m_Desc, this.m_Event.desc + GSSchedule.LowLevelSuffix);
			}
		}

		base.SetupPostPhase();
	}


	public void ReSetup() {
		Setup(m_Event);
	}

	private void SetupEndRewards(ServerObj_Response getEventInfoResp, ServerObj_Response personalResp, ServerObj_Response guildResp) {

		GameObject endRewardObj = GameObject.Instantiate(m_DraftDungeonWeekEndPrefab);
		endRewardObj.transform.SetParent(this.transform, false);

		subMenu_DraftDungeonWeekEnd endRewards = endRewardObj.GetComponent<subMenu_DraftDungeonWeekEnd>();
		endRewards.SetUpAsTournamentEventRewards(getEventInfoResp, personalResp, guildResp, delegate {
		});
	}

    protected override void OnUpdate() {
        // If the schedule leaves the main phase while the main-phase view is showing, the whole
        // menu is set up again so the view can change.
        if (m_showingMainPhase && m_Event.schedule.state != ScheduleState.MainPhase) {
			ReSetup();
		}

		// Counts down to the next timestamp aligned to an 86400-second period, formatted with day,
		// hour, minute and second letters.
		long currentDailyTimestamp = DBTimeHelper.NextUTCAlignedPeriod(86400L);
		float diff = DBTimeHelper.SecondsUntilTimestamp(currentDailyTimestamp);
		string hoursMinutesAndSec = TimeStringConverter.SecToString((int)diff, TimeStringConverter.timeFormat.dayHourMinSec_Letters);

		m_RefillTimer.text = hoursMinutesAndSec;
	}

	/// <summary>
	/// Refreshes only the ticket text after a resupply, using the same count and colour rules as
	/// SetupMainPhase.
	/// </summary>
	public override void UpdateAfterRessuply() {

		base.UpdateAfterRessuply();

		int userCurr = BlitzHelper.currentUser.items.ContainsKey(this.m_Event.stamina_item_id) ? BlitzHelper.currentUser.items[this.m_Event.stamina_item_id] : 0;
		int maxCurr = this.m_Event.stamina_max;
		string currencyColor = (userCurr <= 0) ? "#EA3B58FF" : "#65FFFB";
		string userCurrencyStr = "<color=" + currencyColor + "> " + userCurr + "</color>";
		this.m_Stamina.text = LocUtil.Localize("TXT_Tournament_Tickets", userCurrencyStr, maxCurr);
	}

	public void ButtonFight() {
		// The checks run in order and each failing one stops the fight: phase, level requirement,
		// guild, matchmaking in progress, tickets.
		bool isEventMainPhase = m_Event != null && m_Event.schedule.state == ScheduleState.MainPhase;
		if (!isEventMainPhase) {
			// Outside the main phase, the tooltip shown depends on whether the event is in its pre
			// phase or past it.
			Tooltip.Get().OpenTooltip(m_Event.schedule.state == ScheduleState.PrePhase ? "TournamentEventPrePhaseFight" : "TournamentEventPostPhaseFight");
			return;
		}

		// Below the level requirement, the button does nothing.
		if (!m_Event.schedule.UserMeetsLevelRequirements()) { return; }

        // check for guild
        if (BlitzHelper.currentUser.guild == null) {
            // no guild, ask them to find one
			Singleton<LoadingManager>.Instance.ShowSmallLoad(0.8f, delegate {
				VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub, delegate(menu_GuildHub menu) {
					menu.Setup(menu_GuildHub.GuildHubType.Search);
				});
			});
            return;
        }

        // check for matchmaking
        if (this.m_IsMatchmaking) {
            return;
        }

        // check resupply
        if (!BlitzHelper.currentUser.items.ContainsKey(this.m_Event.stamina_item_id) || BlitzHelper.currentUser.items[this.m_Event.stamina_item_id] <= 0) {
            // A missing item entry counts the same as zero tickets; the resupply menu opens for
            // the stamina item with dif set to 1.
            GSItem item = DB.ItemDB.GetItem(this.m_Event.stamina_item_id);
            int dif = 1;
            VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, delegate (Menu_Resupply menu) {
                menu.Setup(item, menu_Shop.StoreCategory.currencies, dif, true, this);
            });
            return;
        }

        // prepare and start matchmaking
        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);
        // The flag makes further clicks return early until OnGetOpponent clears it.
        this.m_IsMatchmaking = true;
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        ServerManager.Instance.SendMSG_tournamentGetOpponent(new Action<ServerObj_Response>(this.OnGetOpponent));
	}

    private void OnGetOpponent(ServerObj_Response resp) {
        // Cleared first, whether the request succeeded or failed, so the player can try again.
        this.m_IsMatchmaking = false;
        // A null response or missing opponent data logs an error, drops the input blocker and
        // shows a popup; the small loader is hidden only when that popup is dismissed.
        if (resp == null || resp.oppData == null) {
            Singleton<LoadingManager>.Instance.DisableInputBlocker();
            Debug.LogError((resp == null) ? "menu_Pvp.StartMatchmaking: Matchmaking response is null." : "menu_Pvp.StartMatchmaking: Matchmaking opponent data is null.");
            PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_ArenaIssue, ScriptLocalization.TXT_SCRIPTS_Connection_NoOpponent, delegate {
                Singleton<LoadingManager>.Instance.HideSmallLoad();
            });
            return;
        }
        VillageManager.Instance.OpenMenu<menu_PvpVersusMenu>(VillageManager.MenuType.Menu_PvpVersusMenu, delegate (menu_PvpVersusMenu menu) {
            OnOpenMenu(menu, resp);
        });
    }

    private void OnOpenMenu(menu_PvpVersusMenu menu, ServerObj_Response resp) {
        menu.Setup(resp, TournamentEvent.currentEvent, true);
        // The versus menu is set up with the current tournament event and shows a warning tooltip
        // for the fight button.
        menu.ShowEventTooltip("Event_ToC_FightButtonWarning");
    }

    public void OnLeaderboardClicked() {
		if (this.m_Event != null) {
			if (this.m_Event.schedule.state == ScheduleState.PrePhase) {
				Tooltip.Get().OpenTooltip("TournamentEventPrePhaseFight");
				return;
			}
			VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard, delegate(menu_PvpLeaderboard menu) {
				// Guild members open the guild board and everyone else the personal board.
				menu.Setup(this.m_Event, (BlitzHelper.currentUser.guild == null) ? "personal" : "guild", 0);
			});
		}
    }

	public override void ChangeTopConfig() {
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, true, false, false, true, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
		}
	}

	public override void OnEnterVillage ()
	{
		// Queues the menu on village entry only outside the tutorial, with an active event, a
		// guild, a level at or above the guild unlock level, and the event not yet seen today.
		if (!IntroTutorialManager.isTutorial && TournamentEvent.currentEvent != null && BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("guild") && !TournamentEvent.currentEvent.SeenToday)
		{
			VillageManager.MenuQueue.AddFunction(VillageManager.MenuType.Menu_EventTournament, delegate
			{
				OpenMenu(TournamentEvent.currentEvent);
			});
		}
	}
}
