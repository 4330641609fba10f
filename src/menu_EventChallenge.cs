/*
 * Builds the challenge event menu: a ladder of battles grouped into floors, with checkpoint items
 * for the current floor, a progress bar, a fight button and optional guild leaderboard info.
 * OnSetUp requests guild points and rank, then FinishSetup rebuilds every checkpoint from the
 * user's progress. When a beaten but uncollected checkpoint is found, RewardSequence animates it
 * and opens its tooltip. Tapping then leads to TooltipTapped, which claims the reward on the
 * server and calls FinishSetup again once the reward screen closes. FightPressed and
 * ButtonStartBattle send the player either to the guild hub or through the hero picker into
 * currentChallengeBattle.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public partial class menu_EventChallenge : EventMenu<ChallengeEvent>
{
    int lastSecsRemaining = int.MaxValue;

    /// <summary>
    /// Guild info is queried in MainPhase for leaderboard events, or in PostPhase for any challenge
    /// event; otherwise, or with no linked leaderboard event, it is hidden. The placeholders "0"
    /// and "-" stay until a reply arrives. FinishSetup is called right after sending the request
    /// and does not use its reply.
    /// </summary>
    protected override void OnSetUp()
    {
        heroPicker.gameObject.SetActive(false);
        m_Honour.text = "0";
        m_Rank.text = "-";
        // Get guild info
        if (((m_Event.usesLeaderboard && m_Event.schedule.state == ScheduleState.MainPhase) || m_Event.schedule.state == ScheduleState.PostPhase))
        {
            var leaderboard = GetLinkedEvent<LeaderboardEvent>(GSSchedule.EventType.LeaderboardEvent);
            if (leaderboard != null)
            {
                // The callback only writes the two labels, and only on a successful reply; a null
                // or failed reply leaves the placeholders in place.
                ServerManager.Instance.SendMSG_GetLeaderboardUserAndGuildPoints(leaderboard.schedule.scheduleItemID, (resp) => {
                    if (resp != null && resp.success)
                    {
                        m_Honour.text = resp.guild_points.ToString();
                        // Only display a rank above 0 (prevents rank 0 for people that are not in a guild/guild not participating)
                        if (resp.guild_rank > 0)
                            m_Rank.text = resp.guild_rank.ToString();
                        else
                            m_Rank.text = "-";
                    }
                });
            } 
            else 
            {
                m_GuildInfo.SetActive(false);
            }
        } 
        else
        {
            m_GuildInfo.SetActive(false);
        }

        if (m_LeaderboardButton != null)
        {
            m_LeaderboardButton.gameObject.SetActive(m_Event.usesLeaderboard);
        }

        if (m_Event.usesLeaderboard)
        {
            CheckForLeaderboardRewards();
        }

        FinishSetup();
    }

    /// <summary>
    /// Rebuilds everything that depends on progress and runs again after each reward claim, so it
    /// destroys the checkpoints it made before and resets checkpointToCollect.
    /// </summary>
    void FinishSetup()
    {
        // Text
        LocUtil.LocalizeAndAssignText(title, I2.Loc.Localize.TermModification.ToUpper, m_Event.title);
        LocUtil.LocalizeAndAssignText(aboveFight, m_Event.desc);
        if (infoButton != null)
        {
            if (Core.Str.IsEmpty(m_Event.InfoTooltipID))
                infoButton.gameObject.SetActive(false);
            else
            {
                infoButton.gameObject.SetActive(true);
                infoButton.SetTooltip(m_Event.InfoTooltipID);
            }
        }
        bool showGuildJoinInsteadOfFight = false;    
        var leaderboard = GetLinkedEvent<LeaderboardEvent>(GSSchedule.EventType.LeaderboardEvent);
        // The join-guild label applies when the linked leaderboard ranks only guilds (hideGuild 0,
        // hidePersonal 1) and the user has no guild. FightPressed uses the same test to open the
        // guild hub instead of the hero picker; only the label also checks for PostPhase.
        if (leaderboard != null && leaderboard.hideGuild == 0 && leaderboard.hidePersonal == 1 && BlitzHelper.currentUser.guild == null && m_Event.schedule.state != ScheduleState.PostPhase)
            showGuildJoinInsteadOfFight = true;
        fightButtonText.text = LocUtil.Localize(showGuildJoinInsteadOfFight ? "Data_GSProgressionEvent_JoinGuildButton" : "TXT_UI_Generic_FIGHT");

        tooltip.gameObject.SetActive(false);
        tooltip.transform.SetParent(transform);     // Takes tooltip out of prefab so that deleting the prefab doesn't delete the tooltip too

        // Clear old stages
        foreach(Transform t in checkpointParent)
            Destroy(t.gameObject);

        // Destroy is deferred to the end of the frame, so destroying children while iterating the
        // Transform, here and above, does not skip any.
        foreach(Transform t in checkpointParentShort)
            Destroy(t.gameObject);

        // Variables
        int totalBattlesBeaten = 0;
        int currentFloor = 0, totalFloors = 0, battlesCompletedThisFloor = 0, battlesThisFloor = 0;
        bool checkpointToCollectAssigned = false;
        checkpointToCollect = null;

        // Get rewards 'earned' so far
        ChallengeEventProgress challengeEventProgress = BlitzHelper.currentUser.GetChallengeEventProgress(m_Event.id);

        // Create checkpoints
        List<GSChallengeEventBattle> battles = m_Event.GetBattles();
        if (battles != null)
        {
            // Find out what the current battle is
            int currentBattleIdx = battles.Count - 1;
            // currentBattleIdx ends at the first completed-but-uncollected battle, else the first
            // incomplete one, else the last battle. Counting stops at the first incomplete battle,
            // so totalBattlesBeaten counts only the unbroken run from the start. Example:
            // completed+collected, completed+uncollected, incomplete gives beaten 2, index 1, and
            // the third battle as currentChallengeBattle.
            for(int i = 0; i < battles.Count; i++)
            {
                GSChallengeEventBattle battle = battles[i];
                if (challengeEventProgress.IsCompleted(battle.id))
                {
                    totalBattlesBeaten++;
                    if (!challengeEventProgress.IsCollected(battle.id) && i < currentBattleIdx)
                        currentBattleIdx = i;
                }
                else
                {
                    currentChallengeBattle = battles[i];
                    if (i < currentBattleIdx)        // If not complete, then this has to be the current battle
                        currentBattleIdx = i;
                    break;
                }
            }

            // Find out what floor the current battle is on and how many floors there are in total
            currentFloor = battles[currentBattleIdx].floor;
            // The last battle's floor is taken as the floor count, which is the highest floor only
            // if battles are ordered by ascending floor.
            totalFloors = battles[battles.Count - 1].floor;

            // Setup progress bars
            progressBar.gameObject.SetActive(currentFloor == totalFloors);
            barFilled.gameObject.SetActive(currentFloor == totalFloors);
            shortProgressBar.gameObject.SetActive(currentFloor != totalFloors);
            shortBarFilled.gameObject.SetActive(currentFloor != totalFloors);

            // Create all checkpoints on the current floor
            Transform parentTransform = checkpointParent;
            // Below the top floor the short bar and its parent are used, leaving room for
            // finalReward, which is set up further down only in that case.
            if (currentFloor != totalFloors)
                parentTransform = checkpointParentShort;

            for(int i = 0; i < battles.Count; i++)
            {
                GSChallengeEventBattle battle = battles[i];
                if (battle.floor != currentFloor)       // Only show stuff from the current floor
                    continue;
                    
                // At the floor's first battle, i is the floor's start index, so the current
                // battle's offset into the floor is the count done here. Example: floor starts at
                // index 5 and the current index is 7, so 2 of its battles are done.
                if (battlesThisFloor == 0)
                    battlesCompletedThisFloor = currentBattleIdx - i;
                battlesThisFloor++;

                GameObject go = GameObject.Instantiate(checkpointPrefab);
                // SetParent keeps world position and scale by default, so scale and local z are
                // reset afterwards to sit flat in the layout.
                go.transform.SetParent(parentTransform);
                go.transform.localScale = Vector3.one;
                Vector3 localPos = go.transform.localPosition;
                localPos.z = 0;
                go.transform.localPosition = localPos;

                listItem_EventChallengeCheckpoint script = go.GetComponent<listItem_EventChallengeCheckpoint>();
                script.Setup(challengeEventProgress, battle, CheckpointTapped);

                // Assign rewards for claiming
                checkpointToCollectAssigned |= (script.beaten && !script.collected);
                // Once any beaten, uncollected checkpoint is seen the flag stays true, and only
                // the first such checkpoint is kept for the reward sequence.
                if (checkpointToCollectAssigned && checkpointToCollect == null)
                    checkpointToCollect = script;
            }
        }

        // If there is no current battle, then all the battles are complete
        if (currentChallengeBattle == null)
        {
            // The fight button is greyed via UIDesaturater rather than disabled; FightPressed
            // still returns early because currentChallengeBattle is null.
            allBattlesComplete.text = m_Event.allBattlesCompleteMessage;
            allBattlesComplete.gameObject.SetActive(true);
            // Disable FIGHT button
            UIDesaturater script = fight.GetComponent<UIDesaturater>();
            if(script != null)
                script.SetGreyscaled(true);
            // Hide description above the FIGHT button
            aboveFight.gameObject.SetActive(false);
        }

        // Set progress text at top part of screen
        progress.text = totalBattlesBeaten + "/" + (battles != null ? battles.Count : 0);

        // Set progress bar for floor
        Vector2 anchorMax = barFilled.anchorMax;
        // Fill fraction of the floor's bar; example: 2 of 5 battles gives anchorMax.x 0.4. Both
        // bars get the same value, and only one of them is active.
        anchorMax.x = (float)battlesCompletedThisFloor / battlesThisFloor;
        barFilled.anchorMax = anchorMax;
        shortBarFilled.anchorMax = anchorMax;

        // Show floor progress text
        if(totalFloors > 1)
        {
            // Shows total battles beaten over total battles, not floors; with one floor the floor
            // display's parent is hidden instead.
            progressHeader.text = LocUtil.Localize("TXT_UI_EventChallenge_EventProgress", totalBattlesBeaten + "", battles.Count() + "");
        }
        else
        {
            floorsComplete.transform.parent.gameObject.SetActive(false);
        }

        // Setup final checkpoint
        listItem_EventChallengeCheckpoint finalCheckpoint = finalReward;
        // The final reward previews the last battle while the player is below the top floor; on
        // the top floor that battle is already among the regular checkpoints, so the item is
        // hidden.
        if (finalCheckpoint != null && totalFloors > 0 && currentFloor < totalFloors)
        {
            GSChallengeEventBattle battle = battles.Last();
            finalCheckpoint.Setup(challengeEventProgress, battle, CheckpointTapped);
        }
        else if (finalCheckpoint != null)
        {
            finalCheckpoint.gameObject.SetActive(false);
        }

        // Hide round count header
        if (headerInfo != null)
            headerInfo.SetActive(false);

        // Combo reward active
        if (checkpointToCollectAssigned)
        {
            // Input stays blocked until RewardSequence reaches its last step.
            LoadingManager.Instance.EnableInputBlocker();
            StartCoroutine(RewardSequence(checkpointToCollect, battlesCompletedThisFloor, battlesThisFloor));
        }
    }

    /// <summary>
    /// Uses realtime waits, so it runs in unscaled time. The fill and fade coroutines started here
    /// run alongside the waits, not before them.
    /// </summary>
    IEnumerator RewardSequence(listItem_EventChallengeCheckpoint checkpoint, int battlesCompletedThisFloor, int battlesThisFloor)
    {
        progress.text = Core.Str.Build(battlesCompletedThisFloor.ToString(), "/", battlesThisFloor.ToString());

        yield return new WaitForSecondsRealtime(0.5f);

        float fillDuration = 0.6f;
        StartCoroutine(Core.Util.DoForDuration(fillDuration, (x) => {
            Vector2 anchorMax = barFilled.anchorMax;
            // Grows the bar by one battle's share: if x runs from 0 to 1, 2 of 5 goes from 0.4 to
            // 0.6, and the label then reads 3/5.
            anchorMax.x = (battlesCompletedThisFloor + x) / battlesThisFloor;
            barFilled.anchorMax = anchorMax;
        }, () => {
            progress.text = Core.Str.Build((battlesCompletedThisFloor + 1).ToString(), "/", battlesThisFloor.ToString());
        }));

        // Behind collect dark
        GameObject collectDark = tooltip.behindCollectDark;
        Button behindCollectDarkButton = collectDark.GetComponent<Button>();
        // Listeners are cleared first because the sequence can run again after each claim, and the
        // backdrop would otherwise call TooltipTapped several times.
        behindCollectDarkButton.onClick.RemoveAllListeners();
        behindCollectDarkButton.onClick.AddListener(() => {
            TooltipTapped(checkpoint);
        });
        tooltip.behindCollectDark.SetActive(true);
        StartCoroutine(Core.Util.Fade(tooltip.behindCollectDark.transform, 0.5f, 0.6f));

        Core.Util.SetAlphaRecursively(checkpoint.collectReadyBackground.transform, 0);

        yield return new WaitForSecondsRealtime(0.4f);

        StartCoroutine(Core.Util.Fade(checkpoint.collectReadyBackground.transform, 1f, 0.1f));

        yield return new WaitForSecondsRealtime(0.1f);

        // The checkpoint passed in is checkpointToCollect, so this opens its tooltip directly.
        CheckpointTapped(checkpoint);

        StartCoroutine(Core.Util.DoForDuration(0.2f, (x) => {
            // A single pop: scale is 1 at x 0 and at x 1, peaking at 1.4 at x 0.5.
            checkpoint.box.localScale = Vector3.one * (1 + 0.4f * ( -Mathf.Abs(-2 * x + 1) + 1));
        }));

        // Input is released as the pop starts; the claim itself waits for a tap on the tooltip or
        // the dark backdrop.
        LoadingManager.Instance.DisableInputBlocker();
    }

    public void DismissTooltip()
    {
        tooltip.Close();
    }

    /// <summary>
    /// While a reward is waiting, tapping any other checkpoint claims that reward instead of
    /// showing its own tooltip.
    /// </summary>
    void CheckpointTapped(listItem_EventChallengeCheckpoint checkpoint)
    {
        // If we have a checkpoint to collect rewards for, then show popup for that one, otherwise show for the selected one
        if (checkpointToCollect != null && checkpoint != checkpointToCollect)
        {
            TooltipTapped(checkpointToCollect);
            return;
        }

        tooltip.Setup(checkpoint, TooltipTapped);
    }

    /// <summary>
    /// Closes the tooltip and claims on the server only for a beaten, uncollected checkpoint; any
    /// other checkpoint just closes it. After the reward screen is done, checkpointToCollect is
    /// cleared and FinishSetup rebuilds the menu. That rebuild starts another RewardSequence if
    /// another uncollected checkpoint remains on the floor.
    /// </summary>
    void TooltipTapped(listItem_EventChallengeCheckpoint checkpoint)
    {
        DismissTooltip();

        if (checkpoint.beaten && !checkpoint.collected)
        {
            // Invoke the challenge event claim rewards
            LoadingManager.Instance.EnableInputBlocker();
            ServerManager.Instance.SendMSG_eventCollectChallengeEventBattleRewards(checkpoint.challengeBattle.id, (resp) => {
                VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (rewardSequenceScreen) => {
                    LoadingManager.Instance.DisableInputBlocker();
                    rewardSequenceScreen.Setup(resp, RewardSequenceScreen.Skintype.Events, () => {
                        checkpointToCollect = null;
                        FinishSetup();
                        if (m_Event.IsComplete())
                            VillageManager.Instance.m_TrackingBadgeList.SetReadyToTrack();
                    });
                });
            });
        }
    }

    /// <summary>
    /// Does nothing outside MainPhase or below the level requirement. Users without a guild in a
    /// guild-only leaderboard are sent to the guild hub search and this menu closes. Otherwise the
    /// hero picker replaces the window, and its cancel callback brings the window and backdrop
    /// back.
    /// </summary>
    public void FightPressed()
    {
        DismissTooltip();
        bool allowPress = m_Event != null && m_Event.schedule.state == ScheduleState.MainPhase;

        if (!allowPress || !m_Event.schedule.UserMeetsLevelRequirements())
            return;
        
        var leaderboard = GetLinkedEvent<LeaderboardEvent>(GSSchedule.EventType.LeaderboardEvent);
        if (leaderboard != null && leaderboard.hideGuild == 0 && leaderboard.hidePersonal == 1 && BlitzHelper.currentUser.guild == null)
        {
            LoadingManager.Instance.ShowSmallLoad(0.8f, () => {
                VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub, (menu) => {
                    menu.Setup(menu_GuildHub.GuildHubType.Search);
                });
            });
            CloseMenu();
        }
        else
        {
            // Show hero picker - Select units
            if (currentChallengeBattle == null)
                return;

            window.SetActive(false);
            darkBG.SetActive(false);
            heroPicker.gameObject.SetActive(true);
            heroPicker.SetUpChallengeEventBattle(currentChallengeBattle, ButtonStartBattle, () => {
                window.SetActive(true);
                darkBG.SetActive(true);
            }, m_Event.useOnlyProperty);
        }
    }

    public void ButtonStartBattle()
    {
        // The phase is checked again because it can change while the hero picker is open.
        bool allowPress = m_Event != null && m_Event.schedule.state == ScheduleState.MainPhase;
         
        if (!allowPress)
            return;
        
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.START_BATTLE);

        // Setup a battle! Start battle resource, grab battle, go to level - ServerManagerStart battle
        int[] heroIds = heroPicker.GetSelectedUnits();

        // Slots holding -1 are empty and are dropped; other ids index the user's units.
        List<Character> charList = heroIds.Where(id => id != -1).Select(id => BlitzHelper.currentUser.units[id]).ToList();
        var battle = DB.BattleDB.GetAllBattles()[currentChallengeBattle.battleID];
        BattleStart.StartBattle(currentChallengeBattle.battleID, charList, GameMode.ChallengeEvent, currentChallengeBattle.challengeEventID);
        // Battle display data is written after StartBattle; a missing zone leaves the area name
        // empty.
        BattleInitData.areaName = DB.BattleDB.GetAllBattleZones().ContainsKey(battle.zoneID) ? DB.BattleDB.GetAllBattleZones()[battle.zoneID].localizedName : string.Empty;
        BattleInitData.levelName = battle.localizedDisplayName;
        BattleInitData.difficulty = battle.difficulty;
        // A bonus ally, when one is defined and can be created, is appended to
        // BattleInitData.heroes in addition to the picked units.
        if (!Core.Str.IsEmpty(currentChallengeBattle.bonusAllyID))
        {
            Character ally = GSBattleEnemy.CreateCharacter(currentChallengeBattle.bonusAllyID, 0);
            if (ally != null)
                BattleInitData.heroes.Add(ally);
        }
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, true, false, false, true, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
    }

    public void OnLeaderboardClicked()
    {
        if (m_Event != null)
        {
            if (m_Event.schedule.state == ScheduleState.PrePhase)
            {
                Tooltip.Get().OpenTooltip("TournamentEventPrePhaseFight");
            }
            else
            {
                VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard, (menu) => {
                    // Opens the guild tab for guild members and the personal tab otherwise.
                    menu.Setup(m_Event, BlitzHelper.currentUser.guild == null ? "personal" : "guild", 0);    
                });
            }
        }
    }

    public override void OnEnterVillage()
    {
        // Queues one menu per current challenge not seen today, skipping during the intro
        // tutorial. Each lambda captures its own challenge because a foreach variable is fresh per
        // iteration.
        if (!IntroTutorialManager.isTutorial && ChallengeEvent.currentEvents != null && ChallengeEvent.currentEvents.Count() > 0)
        {
            foreach (ChallengeEvent challenge in ChallengeEvent.currentEvents)
            {
                if (!challenge.SeenToday)
                {
                    VillageManager.MenuQueue.Add<menu_EventChallenge>(VillageManager.MenuType.Menu_EventChallenge, (aMenu) => {aMenu.Setup(challenge);});
                }
            }
        }
    }

    protected override void OnPhaseChanged(ScheduleState state)
    {
        if(m_LeaderboardButton != null)
        {
            // Only the leaderboard button is refreshed on a phase change; guild info keeps what
            // OnSetUp chose.
            m_LeaderboardButton.gameObject.SetActive(m_Event.usesLeaderboard);
        }
    }
}
