/*
 * Shows the tournament event menu. OpenMenu fetches tournament info from the server behind a small
 * loading indicator and opens the menu only if TournamentEvent.currentState is set. OnSetUp reads
 * that shared state to fill in the win-streak multiplier, ranking, trophies and description, and
 * the phase overrides add stamina and phase-specific description text on top of the EventMenu
 * base. ButtonFight checks the phase, level, guild membership, an in-flight request and stamina,
 * then asks the server for an opponent; OnGetOpponent either opens the versus menu or shows an
 * error popup. OnUpdate rebuilds the menu when the main phase ends and ticks the daily reset
 * countdown.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_EventTournament : EventMenu<TournamentEvent> {

    public static void OpenMenu(TournamentEvent tournamentEvent)
    {

        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null);

        ServerManager.Instance.SendMSG_GetTournamentEventInfo((resp) => {
            // The loader is hidden before the state check, so it disappears even when the menu is
            // not opened.
            Singleton<LoadingManager>.Instance.HideSmallLoad();
            if (TournamentEvent.currentState != null)
                VillageManager.Instance.OpenMenu<menu_EventTournament>(VillageManager.MenuType.Menu_EventTournament, aMenu =>
                {
                    aMenu.Setup(tournamentEvent);
                });
        });
    }

    protected override void OnSetUp()
    {
        ServerObjects.TournamentEventData state = TournamentEvent.currentState;
        bool playerHasGuild = BlitzHelper.currentUser.guild != null;

        // The player counts as ranked only after reaching the minimum number of fights. For
        // example, with a minimum of 5 and 4 matches played, the ranks show "-" and the trophy
        // panels are hidden.
        m_Ranked = state.matchesPlayed >= m_Event.minimum_fights;
        m_showingMainPhase = m_Event.schedule.state == ScheduleState.MainPhase;

        float bestMultiplier = 0f;
        string tooltipText = "";
        // The next win is counted, so a current streak of 2 already qualifies for a tier that
        // needs 3 wins.
        int winStreak = state.winStreak + 1;

        // Tiers are read from properties by a 1-based index up to the configured count, and each
        // adds one line to the tooltip. The last tier in index order whose requirement is met sets
        // the multiplier. With tiers needing 3 and 5 wins and winStreak + 1 = 6, the tier-2
        // multiplier is used.
        for (int i=1; i <= GSProperties.ByIdAsInt("tournament event win streak tiers"); i++)
        {
            int winsNeeded = GSProperties.ByIdAsInt("tournament event win streak tier " + i + " wins required");
            float streakBonus = GSProperties.ByIdAsFloat("tournament event win streak tier " + i + " stones multiplier");

            tooltipText = Core.Str.Build(tooltipText, 
                LocUtil.Localize("TXT_TOC_Multiplier_TT_Desc",
                        winsNeeded, streakBonus), 
                    "\n");
            if (winStreak >= winsNeeded)
            {
                bestMultiplier = streakBonus;
            }
        }

        // Strips the final "\n" added after the last tier line. This relies on at least one tier
        // being configured.
        tooltipText = tooltipText.Remove(tooltipText.Count() - 1);

        if (m_Event != null)
        {
            if (m_Event.schedule.state != ScheduleState.PostPhase)
            {
                m_KillStreak.text = LocUtil.Localize("TXT_Tournament_Reward_Streak");
                m_KillStreakNum.text = LocUtil.Localize("TXT_Tournament_Streak_Num", bestMultiplier);
                m_WinStreak.text = LocUtil.Localize("TXT_Tournament_Streak", state.winStreak);
                // The streak row is shown only while the current streak is above zero.
                m_KillStreakObj.SetActive(state.winStreak > 0);

                // Picks the description key. Players below the level requirement get the low-level
                // suffix; above it, guild members get the schedule suffix and guildless players
                // get "_Guildless".
                if (m_Desc != null && !string.IsNullOrEmpty(m_Event.desc))
                    if (m_Event.schedule.UserMeetsLevelRequirements())
                        m_Desc.text = LocUtil.Localize((playerHasGuild == true) ? 
                                                m_Event.desc + m_Event.schedule.DescSuffix : 
                                                    m_Event.desc + "_Guildless");
                    else
                        LocUtil.LocalizeAndAssignText(m_Desc, m_Event.Desc + GSSchedule.LowLevelSuffix);

                // Guildless players see the join-guild label on the fight button, so the stamina
                // icon is hidden for them.
                m_ButtonStaminaIcon.gameObject.SetActive(playerHasGuild);

                m_MultiplierTT.SetCustomTooltip(LocUtil.Localize("TXT_Tournament_Streak_Title"), tooltipText);
            }
            else
            {
                SetupPostPhase();
            }
        }

        m_ButtonText.text = LocUtil.Localize((playerHasGuild == true)?"TXT_UI_Generic_FIGHT" : "Data_GSProgressionEvent_JoinGuildButton");

        m_UnderGuildRank.text = LocUtil.Localize((m_Ranked == true) ? "TXT_Tournament_Rank" : "TXT_Tournament_Minimum",state.matchesPlayed, m_Event.minimum_fights);

        m_GuildRank.text = (m_Ranked == true) ? state.guildRank.ToString() : "-";

        if (m_Ranked)
        {
            m_GuildTrophies.transform.parent.gameObject.SetActive(true);
            m_GuildTrophies.text = state.guildTrophies.ToString();
            m_PlayerTrophies.text = state.personalTrophies.ToString();
            m_PlayerRank.text = state.personalRank.ToString();
            m_PlayerRankPanel.SetActive(true);
        }
        else
        {
            m_PlayerRankPanel.SetActive(false);
            m_GuildTrophies.transform.parent.gameObject.SetActive(false);
        }

        // Leaderboard rewards are checked only when the server state flags a personal or guild
        // reward.
        if (state.personalRewardAvailable || state.guildRewardAvailable)
        {
            CheckForLeaderboardRewards();
        }
    }

    protected override void SetupMainPhase()
    {
        GSItem item = DB.ItemDB.GetItem(m_Event.stamina_item_id);
        for (int i = 0; i < m_StaminaTTs.Length; i++)
        {
            m_StaminaTTs[i].GenerateFromItem(item);
        }
        // If the stamina item is missing from the inventory, the player has zero stamina.
        int playerStamina = (!BlitzHelper.currentUser.items.ContainsKey(m_Event.stamina_item_id)) ? 0 : BlitzHelper.currentUser.items[m_Event.stamina_item_id];
        int maxStamina = m_Event.stamina_max;

        m_StaminaIcon.SetSprite(item.img, false);

        m_ButtonStaminaIcon.SetSprite(item.img, false);

        // Wraps the count in a rich-text colour tag, using one colour when stamina is zero or less
        // and another otherwise, and passes it as a format argument to the localized line.
        string coloredPlayerStamina = "<color=" + (((playerStamina <= 0) ? "#EA3B58FF" : "#65FFFB")) + "> " + playerStamina + "</color>";

        m_Stamina.text = LocUtil.Localize("TXT_Tournament_Tickets",coloredPlayerStamina,maxStamina); 

        if (m_Desc != null && !string.IsNullOrEmpty(m_Event.desc))
            if (m_Event.schedule.UserMeetsLevelRequirements())
            {
                var playerHasGuild = BlitzHelper.currentUser.guild != null;
                m_Desc.text = LocUtil.Localize((playerHasGuild == false) ?
                                                    m_Event.desc + "_Guildless" : m_Event.desc + m_Event.schedule.DescSuffix);
            }
            else
                LocUtil.LocalizeAndAssignText(m_Desc, m_Event.Desc + GSSchedule.LowLevelSuffix);

        base.SetupMainPhase();
    }

    protected override void SetupPostPhase()
    {
        if (m_Desc != null && !string.IsNullOrEmpty(m_Event.desc))
            if (m_Event.schedule.UserMeetsLevelRequirements())
            {
                // After the event, ranked players get the schedule suffix and unranked players get
                // the same key with "NotRanked" appended.
                LocUtil.LocalizeAndAssignText(m_Desc, ((m_Ranked) ? m_Event.desc + m_Event.schedule.DescSuffix : m_Event.desc + m_Event.schedule.DescSuffix + "NotRanked"));
            }
            else
                LocUtil.LocalizeAndAssignText(m_Desc, m_Event.desc + GSSchedule.LowLevelSuffix);
        base.SetupPostPhase();
    }

    /// <summary>
    /// Rebuilds the whole menu from the same event so that it reflects the current schedule phase.
    /// </summary>
    public void ReSetup()
    {
        Setup(m_Event);
    }

    void SetupEndRewards(ServerObjects.ServerObj_Response getEventInfoResp, ServerObjects.ServerObj_Response personalResp, ServerObjects.ServerObj_Response guildResp)
    {


        // Passing false to SetParent keeps the prefab's local layout under this menu instead of
        // its world position.
        GameObject draftDungeonRewards = Instantiate(m_DraftDungeonWeekEndPrefab);
        draftDungeonRewards.transform.SetParent(transform, false);
        subMenu_DraftDungeonWeekEnd weekEndMenu = draftDungeonRewards.GetComponent<subMenu_DraftDungeonWeekEnd>();

        weekEndMenu.SetUpAsTournamentEventRewards(getEventInfoResp, personalResp, guildResp,
        () => {
        });
    }

    protected override void OnUpdate()
    {
        // OnSetUp recomputes m_showingMainPhase, so this rebuild happens once when the main phase
        // ends, not every frame.
        if (m_showingMainPhase && m_Event.schedule.state != ScheduleState.MainPhase)
        {
            ReSetup();
        }
        // Counts down to the next UTC boundary of a 24-hour period, truncated to whole seconds for
        // display.
        var startOfDay = DBTimeHelper.NextUTCAlignedPeriod(24 * 60 * 60);
        double timeUntilReset = DBTimeHelper.SecondsUntilTimestamp(startOfDay);
        string resetCountdownText = TimeStringConverter.SecToString((int)timeUntilReset, TimeStringConverter.timeFormat.dayHourMinSec_Letters);

        m_RefillTimer.text = resetCountdownText;
    }

    public override void UpdateAfterRessuply()
    {
        // After a resupply only the stamina line is rewritten; the rest of the menu stays as it
        // was.
        base.UpdateAfterRessuply();
        int playerStamina = (!BlitzHelper.currentUser.items.ContainsKey(m_Event.stamina_item_id)) ? 0 : BlitzHelper.currentUser.items[m_Event.stamina_item_id];
        int maxStamina = m_Event.stamina_max;

        string coloredPlayerStamina = "<color=" + (((playerStamina <= 0) ? "#EA3B58FF" : "#65FFFB")) + "> " + playerStamina + "</color>";
        m_Stamina.text = LocUtil.Localize("TXT_Tournament_Tickets",coloredPlayerStamina,maxStamina); 
    }

    public void ButtonFight()
    {
        // Outside the main phase the fight is refused with a tooltip: the pre-phase one before the
        // event, the post-phase one otherwise.
        bool isInSchedule = m_Event != null && m_Event.schedule.state == ScheduleState.MainPhase;

        if (!isInSchedule)
        {
            Tooltip.Get().OpenTooltip((m_Event.schedule.state == ScheduleState.PrePhase)?"TournamentEventPrePhaseFight":"TournamentEventPostPhaseFight");
            return;
        }

        if (!m_Event.schedule.UserMeetsLevelRequirements())
            return;

        if (BlitzHelper.currentUser.guild == null)
        {

            // Guildless players are sent to the guild hub search after the loader.
            Singleton<LoadingManager>.Instance.ShowSmallLoad(0.8f, () => VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub, (menu_GuildHub menu) => menu.Setup(menu_GuildHub.GuildHubType.Search)));

            return;
        }

        // Blocks repeated presses while an opponent request is in flight; OnGetOpponent clears the
        // flag.
        if (m_IsMatchmaking)
        {
            return;
        }

        // With no stamina, the resupply menu opens for one unit of the stamina item instead of
        // starting a fight.
        if (!BlitzHelper.currentUser.items.ContainsKey(m_Event.stamina_item_id) || BlitzHelper.currentUser.items[m_Event.stamina_item_id] <= 0)
        {
            GSItem staminaItem = DB.ItemDB.GetItem(m_Event.stamina_item_id);
            int dif = 1;

            VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, (menu) =>
            {
                menu.Setup(staminaItem, menu_Shop.StoreCategory.currencies, dif, true, this, false, null);
            });
            return;
        }

        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null);

        m_IsMatchmaking = true;
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        ServerManager.Instance.SendMSG_tournamentGetOpponent(OnGetOpponent);
    }

    private void OnGetOpponent(ServerObjects.ServerObj_Response resp)
    {
        // The flag is cleared before the result is checked, so the player can press fight again
        // after either a failure or a success.
        m_IsMatchmaking = false;

        if (resp == null || resp.oppData == null)
        {
            // On failure the input blocker is released at once, but the small loader is hidden
            // only when the popup is dismissed.
            Singleton<LoadingManager>.Instance.DisableInputBlocker();
            Debug.LogError(((resp != null) ? "menu_Pvp.StartMatchmaking: Matchmaking opponent data is null." : "menu_Pvp.StartMatchmaking: Matchmaking response is null."));
            PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_ArenaIssue, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_NoOpponent, delegate
            {
                Singleton<LoadingManager>.Instance.HideSmallLoad();
            });
        }
        else
        {
            VillageManager.Instance.OpenMenu<menu_PvpVersusMenu>(VillageManager.MenuType.Menu_PvpVersusMenu, (menu) =>
            {
                OnOpenMenu(menu, resp);
            });
        }
    }

    private void OnOpenMenu(menu_PvpVersusMenu menu, ServerObjects.ServerObj_Response resp)
    {
        // The versus menu receives TournamentEvent.currentEvent rather than this menu's m_Event.
        menu.Setup(resp, TournamentEvent.currentEvent, true);
        menu.ShowEventTooltip("Event_ToC_FightButtonWarning");
    }

    public void OnLeaderboardClicked()
    {
        if (m_Event != null)
        {
            // The leaderboard is unavailable before the event starts. Otherwise it opens on the
            // guild board for guild members and on the personal board for everyone else.
            if (m_Event.schedule.state == ScheduleState.PrePhase)
            {
                Tooltip.Get().OpenTooltip("TournamentEventPrePhaseFight");
                return;
            }

            VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard, (menu) => menu.Setup(
                m_Event,
                (BlitzHelper.currentUser.guild == null) ? "personal" : "guild",
                0
            ));
        }
    }

    public override void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, true, false, false, true, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
    }

    public override void OnEnterVillage()
    {
        // The menu is queued on village entry only outside the tutorial, with a current event, a
        // guild, the guild unlock level reached, and the event not yet marked as seen today.
        if (!IntroTutorialManager.isTutorial && TournamentEvent.currentEvent != null && BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("guild") && !TournamentEvent.currentEvent.SeenToday)
        {
            VillageManager.MenuQueue.AddFunction(VillageManager.MenuType.Menu_EventTournament, () => {
                OpenMenu(TournamentEvent.currentEvent);
            });
        }
    }
}
