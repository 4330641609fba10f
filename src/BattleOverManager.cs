/*
 * Ends a battle for each game mode. Awake hooks BattleOver to BattleManager.onBattleOver and
 * registers the draft-dungeon week callback. Initialize must run before a battle ends, because it
 * instantiates the reward or post-battle screen that the mode's handler later drives. BattleOver
 * records the result and dispatches on BattleInitData.gameMode to a handler that reports to the
 * server, merges rewards into BattleOverData, calls CallBattleComplete and analytics, then plays a
 * reward sequence. Losses in PvE, daily dungeon and tower go through StartDefeatSequence, which
 * fades the combat UI, unloads the battle and shows the lost panel and a model before sending the
 * result; DefeatedComplete then fills the defeat screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public partial class BattleOverManager : MonoBehaviour
{
    /// <summary>
    /// Set to true once a raid response arrives or BattleOverCoroutine succeeds; nothing in this
    /// class sets it back to false.
    /// </summary>
    public bool BattleOverResponseReceived { get; private set; }

    /// <summary>
    /// Returns the instance stored by Awake, which is null before Awake runs or after OnDestroy.
    /// </summary>
    public static BattleOverManager Get()
    {
        return s_Singleton;
    }

    public void Initialize()
    {
        // Turn off the Battle Lost Panel, so it's not showing and intersecting with battle controls in the parent menu.
        m_BattleLostPanel.gameObject.SetActive(false);

        // Arena and Tournament share the PvP sequence, and only those two modes create
        // m_RewardSequencePVP, so the PvP and tournament handlers depend on this branch having
        // run.
        switch (BattleInitData.gameMode)
        {
            case GameMode.DraftDungeon:
                this.m_RewardSequenceWorldCanvas.gameObject.SetActive(true);
                // The draft dungeon needs two screens: the post-battle panel shown between fights
                // and the post-run panel for the end of a run. Both start hidden.
                this.m_DraftDungeonPostBattle = GameObject.Instantiate(this.m_DraftDungeonPostBattlePrefab);
                this.m_DraftDungeonPostRun = GameObject.Instantiate(this.m_DraftDungeonPostRunPrefab);
                this.m_DraftDungeonPostBattle.gameObject.SetActive(false);
                this.m_DraftDungeonPostRun.gameObject.SetActive(false);
                // Passing false keeps the prefab's local layout relative to the world canvas
                // instead of preserving its world position.
                this.m_DraftDungeonPostBattle.transform.SetParent(this.m_RewardSequenceWorldCanvas.transform, false);
                this.m_DraftDungeonPostRun.transform.SetParent(this.m_RewardSequenceWorldCanvas.transform, false);
                break;
            case GameMode.RaidEvent:
                this.m_RewardSequenceWorldCanvas.gameObject.SetActive(true);
                this.m_RewardSequenceRaidEvent = GameObject.Instantiate(this.m_RewardSequenceRaidEventPrefab);
                this.m_RewardSequenceRaidEvent.gameObject.SetActive(false);
                this.m_RewardSequenceRaidEvent.transform.SetParent(this.m_RewardSequenceWorldCanvas.transform, false);
                break;
            case GameMode.Tournament:
            case GameMode.Arena:
                this.m_RewardSequenceWorldCanvas.gameObject.SetActive(true);
                this.m_RewardSequencePVP = GameObject.Instantiate(this.m_RewardSequencePVPPrefab);
                this.m_RewardSequencePVP.gameObject.SetActive(false);
                this.m_RewardSequencePVP.transform.SetParent(this.m_RewardSequenceWorldCanvas.transform, false);
                break;
            // Every other mode counts as PvE: the world canvas stays off and the PvE sequence
            // hangs under this manager's own transform.
            default:
                this.m_RewardSequenceWorldCanvas.gameObject.SetActive(false);
                this.m_RewardSequencePVE = GameObject.Instantiate(this.m_RewardSequencePVEPrefab);
                this.m_RewardSequencePVE.gameObject.SetActive(false);
                this.m_RewardSequencePVE.transform.SetParent(transform, false);
                break;
        }
    }

    /// <summary>
    /// Handles leaving mid-battle. Arena reports a loss through the normal PvP path, using the
    /// current team. Draft dungeon and tower record the abandoned fight with their managers, and
    /// every mode except Arena goes straight to the village.
    /// </summary>
    public void Flee()
    {
        switch (BattleInitData.gameMode)
        {
            case GameMode.Arena:
                PvPBattleOver(false, BattleManager.Instance().GetHeroTeam(), BattleManager.Instance().defeatedEnemies);
                break;
            case GameMode.DraftDungeon:
                Singleton<DraftDungeonManager>.Instance.FleeBattle();
                Singleton<PostBattleClearManager>.Instance.EnterVillage();
                break;
            case GameMode.Tower:
                // No callback is passed, so the village is entered right after this call.
                Singleton<TowerManager>.Instance.EndBattle(false, null);
                Singleton<PostBattleClearManager>.Instance.EnterVillage();
                break;
            default:
                Singleton<PostBattleClearManager>.Instance.EnterVillage();
                break;
        }
    }

    /// <summary>
    /// Registered in Awake as the week-state callback, and acts only when the draft dungeon is
    /// locked. It hides the draft menu and post-battle panel, then shows the post-run panel if the
    /// battle had already ended, or otherwise ends the running battle as a loss.
    /// </summary>
    public void DraftDungeonWeekEnded()
    {
        if (Singleton<DraftDungeonManager>.Instance.IsLocked())
        {
            BattleUIManager.Instance().draftDungeonMenu.gameObject.SetActive(false);
            this.m_DraftDungeonPostBattle.gameObject.SetActive(false);

            if (BattleManager.IsBattleOver())
            {
                this.m_DraftDungeonPostRun.Initialize();
            }
            else
            {
                BattleManager.Instance().EndBattle(false);
            }
        }
    }

    /// <summary>
    /// Coroutine for finishing one draft-dungeon wave. It records the result, waits until the
    /// camera punch effect ends, and opens the post-battle panel. It then keeps running while that
    /// panel is active and enabled, so a caller yielding on it resumes only once the panel is
    /// closed.
    /// </summary>
    public IEnumerator DraftDungeonWaveOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        Singleton<DraftDungeonManager>.Instance.CompleteBattle(BattleManager.Instance().characterManager.heroes, playerWin);
        while (CameraMovementController.Instance().IsInPunch())
            yield return null;
        BattleUIManager.CallBattleComplete(playerWin, DB.QuestDB.BattleType.Draft, usedHeroes, defeatedEnemies, 0);            
        this.m_DraftDungeonPostBattle.Initialize();

        while (this.m_DraftDungeonPostBattle.isActiveAndEnabled)
            yield return null;
    }

    /// <summary>
    /// Subscribed to BattleManager.onBattleOver in Awake. Battle UI cleanup runs even for the intro
    /// tutorial battle, which then stops before the result is stored or reported.
    /// </summary>
    void BattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        BattleUIManager.Instance().BattleCleanUp();

        if (IntroTutorialManager.isIntroBattle)
            return;

        BattleInitData.lastBattleWon = playerWin;

        switch (BattleInitData.gameMode)
        {
            case GameMode.DraftDungeon:
                DraftDungeonBattleOver(playerWin, usedHeroes, defeatedEnemies);
                break;
            case GameMode.DailyDungeon:
                DailyDungeonBattleOver(playerWin, usedHeroes, defeatedEnemies);
                break;
            case GameMode.Tower:
                TowerBattleOver(playerWin, usedHeroes, defeatedEnemies);
                break;
            case GameMode.RaidEvent:
                RaidBattleOver(playerWin, usedHeroes, defeatedEnemies);
                break;
            case GameMode.Tournament:
                TournamentBattleOver(playerWin, usedHeroes, defeatedEnemies);
                break;
            case GameMode.Arena:
                PvPBattleOver(playerWin, usedHeroes, defeatedEnemies);
                break;
            default:
                PvEBattleOver(playerWin, usedHeroes, defeatedEnemies);
                break;
        }
    }

    void DraftDungeonBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        Singleton<DraftDungeonManager>.Instance.CompleteBattle(BattleManager.Instance().characterManager.heroes, playerWin);
        BattleUIManager.CallBattleComplete(playerWin, DB.QuestDB.BattleType.Draft, usedHeroes, defeatedEnemies, 0);

        // The post-battle panel only follows a win that leaves the dungeon unfinished and
        // unlocked; a loss, the final win or a locked dungeon all lead to the post-run panel.
        if (playerWin && !Singleton<DraftDungeonManager>.Instance.IsDungeonComplete() && !Singleton<DraftDungeonManager>.Instance.IsLocked())
        {
            this.m_DraftDungeonPostBattle.Initialize();
        }
        else
        {
            this.m_DraftDungeonPostRun.Initialize();
        }
    }
    /// <summary>
    /// Builds per-unit summaries for the server's PvP end-match call; teamPosition and
    /// team_position link each unit to its pet. The response plays m_RewardSequencePVP, so
    /// Initialize must have run in Arena or Tournament mode.
    /// </summary>
    void PvPBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        List<object> heroesUsed = new List<object>();
        List<object> opponentsUsed = new List<object>();
        List<object> heroPets = new List<object>();
        List<object> opponentPets = new List<object>();

        Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>> playerDamage = QuestManager.Instance.GetDamageDealt(true);
        Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>> opponentDamage = QuestManager.Instance.GetDamageDealt(false);

        int i = 0;
        foreach (BattleCharacter bc in usedHeroes)
        {
            float hp = bc.character.hp / bc.character.maxHP;
            float damage = 0f;
            // Sums all damage dealt to every defender by each attacker with this hero's character
            // id: 120 to one enemy and 80 to another gives 200.
            foreach (BattleCharacter attacker in playerDamage.Keys)
                if (attacker.character.id == bc.character.id)
                    foreach (BattleCharacter defender in playerDamage[attacker].Keys)
                        damage += playerDamage[attacker][defender];

            // need unit id , unit level, hp %, unit power, damage, rank
            heroesUsed.Add(new { classID = bc.character.classID, level = bc.character.level, hp = hp, power = Mathf.RoundToInt(bc.character.displayPower), damage = damage, rank = bc.character.rank, teamPosition = i, awakenedLevel = bc.character.awakenedLevel});

            // Pets are listed separately under the same position index as their hero; a hero
            // without an active pet adds nothing.
            Pet activePet = bc.character.activePet;
            if (activePet != null)
                heroPets.Add(new { id = activePet.itemID, unitId = activePet.unitID, level = activePet.level, type1 = activePet.primaryStat, type2 = activePet.secondaryStat, type3 = activePet.tertiaryStat, team_position = i});
            
            i++;
        }

        i = 0;
        // Opponent positions run on across waves rather than restarting per wave, so two waves of
        // three units give positions 0 to 5.
        foreach (Character[] enemyWave in BattleInitData.enemies)
            foreach (Character enemy in enemyWave)
            {
                float damage = 0f;
                foreach (BattleCharacter attacker in opponentDamage.Keys)
                    if (attacker.character.id == enemy.id)
                        foreach (BattleCharacter defender in opponentDamage[attacker].Keys)
                            damage += opponentDamage[attacker][defender];
                 
                float hp = enemy.hp / enemy.maxHP;

                opponentsUsed.Add(new {classID = enemy.classID, level = enemy.level, hp = hp, power = Mathf.RoundToInt(enemy.displayPower), damage = damage, rank = enemy.rank, teamPosition = i});
                Pet activePet = enemy.activePet;
                if (activePet != null)
                    opponentPets.Add(new { id = activePet.itemID, unitId = activePet.unitID, level = activePet.level, type1 = activePet.primaryStat, type2 = activePet.secondaryStat, type3 = activePet.tertiaryStat, team_position = i });
            
                i++;
            }

        ServerManager.Instance.SendMSG_pvpEndMatch(BattleInitData.pvpID, BattleInitData.pvpOpponentData.userID, playerWin, heroesUsed, opponentsUsed, defeatedEnemies, null,BattleInitData.pvpOpponentData.guildName, BattleInitData.pvpOpponentData.guildFlag, heroPets, opponentPets, resp => 
        {
            // On a missing or failed response, the brawl manager handles it and the player is sent
            // to the village; no rewards are applied.
            if (resp == null || !resp.success)
            {
                Singleton<BrawlManager>.Instance.HandleNullBrawlResponse(() =>
                {
                    Singleton<PostBattleClearManager>.Instance.EnterVillage();
                });

                return;
            }

            BattleOverData.AddRewardsFromResponse(resp);
            // The raw response is kept in PlayerPrefs under the PvP menu's uncollected-rewards key
            // when it carries non-battle-end items, keys or currency.
            if (RewardSequencePVP2.HasNonBattleEndItems(resp) || resp.keysAdded != null || resp.curAdded != null)
                PlayerPrefs.SetString(menu_Pvp.UNCOLLECTED_REWARDS_JSON_KEY, resp.rawJson);

            if (playerWin)
                BattleManager.RewardsReceived(resp, playerWin);

            BlitzHelper.currentUser.pvpDailyKills = resp.pvpDayKills;

            int pvpUnlockLevel = GSLevelUnlock.ByFeature("pvp");
            // The reward sequence plays only when the player meets the PvP unlock level and a
            // brawl comes back. The reporting below runs either way.
            if (BlitzHelper.currentUser.GetLevel() >= pvpUnlockLevel)
            {
                Singleton<BrawlManager>.Instance.GetBrawl((Brawl brawl) =>
                {
                    if (brawl == null)
                        return;
                        
                    BattleUIManager.Instance().FadeOutBattleUI();
                    this.m_RewardSequencePVP.PlaySequence(resp, brawl, playerWin);
                }, null, true);
            }
            
            if (SingletonWithoutMonoBehaviour<SocialManager>.Instance.authenticationSuccessful)
                SingletonWithoutMonoBehaviour<SocialManager>.Instance.ReportPVPScore();

            BattleUIManager.CallBattleComplete(playerWin, DB.QuestDB.BattleType.PVP, usedHeroes, defeatedEnemies, 0);
            Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, null);
            
            // After a won faked match, the first placement-match key the user lacks is requested,
            // one per win. For example, with keys a, b, c and only a held, b is added and the loop
            // stops.
            if(BattleInitData.pvpFaked)
            {
                if(playerWin)
                {
                    for(int keyIndex = 0; keyIndex<DB.PvpDB.s_PlacementMatchkeys.Length; keyIndex++)
                    {
                        if(BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[keyIndex]) == false)
                        {
                            ServerManager.Instance.SendMSG_addKey(DB.PvpDB.s_PlacementMatchkeys[keyIndex],true);
                            break;
                        }
                    }
                }
            }
        });

        // match record id used to reward it to user successfully, clearing
        BattleInitData.potentialOpponentsData = null;
    }

    /// <summary>
    /// Reports only the opponent, the result and how many enemies were defeated. A failed response
    /// shows a connection error popup whose OK sends the player to the village.
    /// </summary>
    void TournamentBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        ServerManager.Instance.SendMSG_tournamentEndMatch(BattleInitData.pvpOpponentData.userID, playerWin, defeatedEnemies.Count, (resp) =>
            {
                if (resp == null || !resp.success)
                {
                    PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_ErrorCompletingBattle, ScriptLocalization.TXT_SCRIPTS_Connection_IssueFinalizingBattle, () =>
                    {
                        Singleton<PostBattleClearManager>.Instance.EnterVillage();
                    });
                    return;
                }

                BattleOverData.AddRewardsFromResponse(resp);

                if (playerWin)
                    BattleManager.RewardsReceived(resp, playerWin);

                BattleUIManager.CallBattleComplete(playerWin, DB.QuestDB.BattleType.Tournament, usedHeroes, defeatedEnemies, 0);
                Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, null);

                BattleUIManager.Instance().FadeOutBattleUI();
                this.m_RewardSequencePVP.PlayTournamentSequence(resp, playerWin);
            }
        );
    }

    void RaidBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        // A raid is always reported as a win, so rewards and the raid sequence follow every raid
        // battle. Boss damage is sent as the final argument.
        playerWin = true;
        
        List<ServerObjects.FriendshipObj> uFriendList = ApplyFriendshipExperience();

        ServerManager.Instance.SendMSG_battleOver(playerWin, uFriendList.ToArray(), usedHeroes, defeatedEnemies, BattleManager.Instance().currentWave, resp => 
            {
                this.BattleOverResponseReceived = true;
                BattleOverData.AddRewardsFromResponse(resp);

                if (playerWin)
                    BattleManager.RewardsReceived(resp, playerWin);

                BattleUIManager.CallBattleComplete(playerWin, DB.QuestDB.BattleType.Raid, usedHeroes, defeatedEnemies, 0);
                Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, null);

                BattleUIManager.Instance().FadeOutBattleUI();
                this.m_RewardSequenceRaidEvent.PlaySequence(resp); 
            }, 
            BattleManager.Instance().GetBossDamageDealt());
    }

    void PvEBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        // Friendship experience is applied locally for wins and losses alike, and the same list
        // goes to the server.
        List<ServerObjects.FriendshipObj> uFriendList = ApplyFriendshipExperience();

        // A win fades the combat UI at once. A loss starts the defeat sequence, which sends the
        // battle-over message only after the defeat model has loaded and passes the response to
        // DefeatedComplete. For that reason the loss branch below only logs analytics and does not
        // send again.
        if (playerWin)
        {
            InvasionEvent.BattleComplete();
            BattleUIManager.Instance().FadeOutCombatUI(null);
        }
        else
            StartDefeatSequence(() => { ServerManager.Instance.SendMSG_battleOver(playerWin, uFriendList.ToArray(), usedHeroes, defeatedEnemies, BattleManager.Instance().currentWave, DefeatedComplete); });

        // Test battles go straight to the village. Outside a test, a battle ID of 0 skips the
        // server report for a win; a loss has already been sent by the defeat sequence.
        if (BattleInitData.isBattleTest)
        {
            Singleton<PostBattleClearManager>.Instance.EnterVillage();
        }
        else if(BattleInitData.GetBattleID() != 0)
        {
            if (playerWin)
            {
                if (DB.BattleDB.s_Battles.ContainsKey(BattleInitData.GetBattleID()))
                {
                    // A first-time win stores the battle's winKey under the mission panel's
                    // recent-win key.
                    if (!BattleInitData.battleHasBeenBeatenBefore)
                    {
                        PlayerPrefs.SetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, DB.BattleDB.s_Battles[BattleInitData.GetBattleID()].winKey);
                    }
                }

                ServerManager.Instance.SendMSG_battleOver(playerWin, uFriendList.ToArray(), usedHeroes, defeatedEnemies, BattleManager.Instance().currentWave,
                    resp =>
                    {
                        StartCoroutine(BattleOverCoroutine(playerWin, usedHeroes, defeatedEnemies, resp));
                    });
            }
            else
            {
                Singleton<AnalyticsManager>.Instance.DoBattleEnd(null, playerWin, null);
            }
        }
    }

    /// <summary>
    /// Wins go through the daily dungeon manager's EndBattle. Its callback logs analytics itself
    /// and passes modifiedAnalytics as true, so BattleOverCoroutine doesn't log a second time.
    /// Losses log analytics at once with no response, then report through the defeat sequence.
    /// </summary>
    void DailyDungeonBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        if (playerWin)
        {
            BattleUIManager.Instance().FadeOutCombatUI(null);
            Singleton<DailyDungeonManager>.Instance.EndBattle(true, resp => {
                Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, null);
                StartCoroutine(BattleOverCoroutine(playerWin, usedHeroes, defeatedEnemies, resp, true)); });
        }
        else
        {
            Singleton<AnalyticsManager>.Instance.DoBattleEnd(null, playerWin, null);
            StartDefeatSequence(() => 
                {
                    Singleton<DailyDungeonManager>.Instance.EndBattle(playerWin, DefeatedComplete);
                });
        }
    }

    void TowerBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        // Follows the daily dungeon pattern, but tags analytics "skipped" when the floor in
        // progress is the tower's skip floor and "normal" otherwise. A loss also fades out the
        // battle options.
        bool isSkippedFloor = Singleton<TowerManager>.Instance.InProgressFloorIndex == Singleton<TowerManager>.Instance.SkipFloorIndex;
        string context = null;
        if (isSkippedFloor)
            context = "skipped";
        else
            context = "normal";
        
        if (playerWin)
        {
            BattleUIManager.Instance().FadeOutCombatUI(null);
            Singleton<TowerManager>.Instance.EndBattle(true, resp => {
                Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, context);
                StartCoroutine(BattleOverCoroutine(playerWin, usedHeroes, defeatedEnemies, resp, true)); });
        }
        else
        {
            BattleUIManager.Instance().FadeOutBattleOptions();
            Singleton<AnalyticsManager>.Instance.DoBattleEnd(null, playerWin, context);
            StartDefeatSequence(() => 
            {
                Singleton<TowerManager>.Instance.EndBattle(playerWin, DefeatedComplete); 
            });
        }
    }

    /// <summary>
    /// Finishes a server-confirmed result. It yields only once, at its end, so all the work runs
    /// during the StartCoroutine call itself. On a missing or failed response it logs and shows a
    /// connection error; on OK it flees through the battle options menu if one exists, or otherwise
    /// goes to the village.
    /// </summary>
    IEnumerator BattleOverCoroutine(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies, ServerObjects.ServerObj_Response resp = null, bool modifiedAnalytics = false)
    {
        if (resp == null || !resp.success)
        {
            Debug.LogError((resp != null) ? "BattleUIManager.BattleOverCoroutine: Battle over server call returned success false." : "BattleUIManager.BattleOverCoroutine: Null battle over response.");
            PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_ErrorCompletingBattle, ScriptLocalization.TXT_SCRIPTS_Connection_IssueFinalizingBattle, () => 
                {
                    if (BattleUIManager.Instance().battleOptionsMenu != null)
                        BattleUIManager.Instance().battleOptionsMenu.FleeNoQuestionsAsked();
                    else
                        Singleton<PostBattleClearManager>.Instance.EnterVillage();
                });
        }
        else 
        {
            // Rewards are merged before the PvE sequence is set up and before the completion and
            // analytics calls that follow.
            BattleOverData.AddRewardsFromResponse(resp);

            if (resp != null)
                m_RewardSequencePVE.Setup(resp);

            BattleUIManager.CallBattleComplete(playerWin, DB.QuestDB.BattleType.PVE, usedHeroes, defeatedEnemies, BattleInitData.zoneID);

            if (!modifiedAnalytics)
                Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, null);

            // Raised last, after rewards and the PvE sequence are ready.
            this.BattleOverResponseReceived = true;
        }

        yield return null;
    }

    /// <summary>
    /// The callback runs only after the combat UI fade has finished and the defeat model load has
    /// completed.
    /// </summary>
    private void StartDefeatSequence(System.Action onModelLoaded)
    {
        BattleUIManager.Instance().FadeOutCombatUI(() =>
            {
                StartCoroutine(DefeatedWait(onModelLoaded));
            });
    }

    /// <summary>
    /// Shows the defeat canvas if one is assigned and waits until BattleManager.CleanUp's unload
    /// operation is done. It then pops in the lost panel and loads the defeat model in front of the
    /// main camera. onModelLoaded runs even when no asset comes back; the scale is set only on a
    /// loaded asset.
    /// </summary>
    IEnumerator DefeatedWait(System.Action onModelLoaded)
    {
        if (m_DefeatSequenceCanvas != null)
            m_DefeatSequenceCanvas.SetActive(true);

        AsyncOperation unloadOp = BattleManager.Instance().CleanUp(true);
        while (!unloadOp.isDone)
        {
            yield return null;
        }

        ZoopAnimation.StartZoop(m_BattleLostPanel.gameObject);

        MenuModelLoader.Load3DModel(1012, Camera.main.transform, new Vector3(0, -1.72f, 24), Quaternion.Euler(0, 180, 0), 1f, Camera.main, this.gameObject, assetRequest => 
        {
            if (assetRequest)
                assetRequest.transform.localScale = new Vector3(0.27f, 0.27f, 0.27f);
            
            onModelLoaded();
        });
    }

    /// <summary>
    /// Callback for the loss report: a successful response fills the defeat screen, while anything
    /// else is only logged.
    /// </summary>
    private void DefeatedComplete(ServerObjects.ServerObj_Response resp)
    {
        Debug.Log(resp != null ? resp.ToString() : "null");
        if (resp != null && resp.success)
        {
            this.m_DefeatSequence.Setup(resp);
        }
    }

    /// <summary>
    /// Resets BattleOverData.classFriendshipGained and builds one entry for every ordered pair of
    /// different units, each worth 50 plus the dev boost. Three heroes give six entries, since each
    /// pair appears once in each direction. Test battles still return the list but change neither
    /// dictionary.
    /// </summary>
    private List<ServerObjects.FriendshipObj> ApplyFriendshipExperience()
    {
        // Calculate XP earned through class friendship
        BattleOverData.classFriendshipGained = new Dictionary<int, Dictionary<int, int>>();

        List<ServerObjects.FriendshipObj> uFriendList = new List<ServerObjects.FriendshipObj>();
        foreach (Character hero in BattleInitData.heroes)
        {
            foreach (Character otherHero in BattleInitData.heroes)
            {
                ServerObjects.FriendshipObj friend = new ServerObjects.FriendshipObj();

                // Comparing unitID keeps a hero from being paired with itself.
                if (hero.unitID != otherHero.unitID)
                {
                    friend.classID1 = hero.classID;
                    friend.classID2 = otherHero.classID;
                    friend.exp = 50 + DevCheats.devFriendBoost;
                    uFriendList.Add(friend);
                }
            }
        }

        if (!BattleInitData.isBattleTest && uFriendList.Count > 0)
        {
            AddFriendshipExperience(ref BlitzHelper.currentUser.classFriendships, uFriendList);
            AddFriendshipExperience(ref BattleOverData.classFriendshipGained, uFriendList);
        }

        return uFriendList;
    }

    /// <summary>
    /// Adds each entry's exp to the nested class-to-class totals, creating the inner map when the
    /// first class is new. With {5: {7: 100}}, an entry (5, 7, 50) makes the total 150, and an
    /// entry (9, 7, 50) adds {9: {7: 50}}.
    /// </summary>
    private void AddFriendshipExperience(ref Dictionary<int, Dictionary<int, int>> classFriendships, List<ServerObjects.FriendshipObj> uFriendList)
    {
        for (int i = 0; i < uFriendList.Count; i++)
        {
            int key1 = uFriendList[i].classID1;
            int key2 = uFriendList[i].classID2;
            int exp = uFriendList[i].exp;

            if (classFriendships.ContainsKey(key1))
            {
                if (classFriendships[key1].ContainsKey(key2))
                    classFriendships[key1][key2] = classFriendships[key1][key2] + exp;
                else
                    classFriendships[key1][key2] = exp;
            }
            else
            {
                Dictionary<int, int> otherClasses = new Dictionary<int, int>();
                otherClasses.Add(key2, exp);
                classFriendships.Add(key1, otherClasses);
            }
        }
    }

    /// <summary>
    /// Registers the instance and both callbacks; OnDestroy removes them.
    /// </summary>
    void Awake()
    {
        s_Singleton = this;
        BattleManager.onBattleOver += BattleOver;

        Singleton<DraftDungeonManager>.Instance.AddWeekStateChangedAction(DraftDungeonWeekEnded);
    }

    void OnDestroy()
    {
        s_Singleton = null;
        this.m_RewardSequencePVE = null;
        this.m_RewardSequencePVP = null;
        this.m_RewardSequenceRaidEvent = null;
        this.m_DraftDungeonPostBattle = null;
        this.m_DraftDungeonPostRun = null;
        BattleManager.onBattleOver -= BattleOver;

        // The week-state callback is removed only while the draft dungeon manager still exists.
        if (Singleton<DraftDungeonManager>.Exists)
        {
            Singleton<DraftDungeonManager>.Instance.RemoveWeekStateChangedAction(DraftDungeonWeekEnded);
        }
    }

    /// <summary>
    /// Switched on only for modes whose reward screens are parented to it.
    /// </summary>
    [SerializeField]
    private GameObject m_RewardSequenceWorldCanvas;

    [SerializeField]
    private GameObject m_DefeatSequenceCanvas;

    [SerializeField]
    private RewardSequencePVE m_RewardSequencePVEPrefab;

    [SerializeField]
    private RewardSequencePVP2 m_RewardSequencePVPPrefab;

    [SerializeField]
    private RewardSequenceRaidEvent m_RewardSequenceRaidEventPrefab;

    [SerializeField]
    private menu_DraftDungeonPostBattle m_DraftDungeonPostBattlePrefab;

    [SerializeField]
    private menu_DraftDungeonPostRun m_DraftDungeonPostRunPrefab;

    /// <summary>
    /// A scene reference, unlike the prefabs above; DefeatedComplete fills it.
    /// </summary>
    [SerializeField]
    private DefeatSequence m_DefeatSequence;

    /// <summary>
    /// Hidden in Initialize and popped in by DefeatedWait.
    /// </summary>
    [SerializeField]
    private RectTransform m_BattleLostPanel;

    /// <summary>
    /// Instances created by Initialize for the current game mode; the ones for other modes stay
    /// null.
    /// </summary>
    private RewardSequencePVE m_RewardSequencePVE;

    private RewardSequencePVP2 m_RewardSequencePVP;

    private RewardSequenceRaidEvent m_RewardSequenceRaidEvent;

    private menu_DraftDungeonPostBattle m_DraftDungeonPostBattle;

    private menu_DraftDungeonPostRun m_DraftDungeonPostRun;

    private static BattleOverManager s_Singleton;
}
