/*
 * Decides when one-off tutorials should play and runs them. CheckForConditionalTutorials walks a
 * prioritized chain of condition predicates and starts DoConditionalTutorial for the first match,
 * so at most one tutorial starts per check. The coroutine sets isTutorial, plays the step ids from
 * TutorialData in order, records a completion key with AddTutorialKey and restores the village UI.
 * One frame later it calls the check again, so pending tutorials play back to back. Each predicate
 * returns false once its own key exists, and several record that key themselves when the player
 * has already done what the tutorial covers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class IntroTutorialManager : MonoBehaviour
{
    /// <summary>
    /// Unity coroutine for one conditional tutorial. closeAllMenusBefore and closeAllMenusAfter
    /// decide whether village menus are closed before the first step and again at the end. Callers
    /// pass false where the trigger is an open menu, as in the side quest tutorials, so that the
    /// menu stays on screen. StartCoroutine runs everything up to the first yield synchronously,
    /// which lets the caller read isTutorial straight away.
    /// </summary>
    private IEnumerator DoConditionalTutorial(ConditionalTutType tutType, List<string> tutSteps, bool closeAllMenusAfter = true, bool closeAllMenusBefore = true)
    {
        // Together these two checks run in-battle types only in Battle and every other type only
        // in Village. They exit before any flag is set, so a tutorial rejected here leaves
        // isTutorial false and the caller reports that nothing started.
        if (GameStateManager.GetGameState() != GameState.Village && !IN_BATTLE_TUTORIAL_TYPES.Contains(tutType))
            yield break;
        if (GameStateManager.GetGameState() != GameState.Battle && IN_BATTLE_TUTORIAL_TYPES.Contains(tutType))
            yield break;

        string tutText = string.Format("<color=#8888FFFF>IntroTutorialManager DoConditionalTutorial() -></color> ConditionalTutType: {0}  \n", tutType);
        Debug.Log("IntroTutorialManager.DoConditionalTutorial: Starting conditional tutorial " + tutType + ".");

        // Set before the first yield so that CheckForConditionalTutorials, which returns early
        // while this is true, cannot start a second tutorial during the waits below. It also makes
        // that method's return value true for a tutorial that got this far.
        isTutorial = true;
        isConditionalTutorial = true;

        // Don't start showing the tutorial until the level is done being shown
        while (isShowingLevelUp)
        {
            yield return null;
        }

        // Paired with UIStateHelper_SetAllTutorialEndState after the steps. Both run even when
        // some step ids were invalid.
        UIStateHelper_SetAllTutorialStartState();

        if (GameStateManager.GetGameState() == GameState.Village)
        {
            // Don't start the tutorial until the village is set up
            while (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
                yield return null;

            // The summoner and gacha portal click boxes stay off while the tutorial runs. At the
            // end they are turned back on only if the game is still in the Village state.
            VillageManager.Instance.m_SummonerClickBox.SetActive(false);
            VillageManager.Instance.m_GachaPortalClickBox.SetActive(false);

            if (closeAllMenusBefore)
                VillageManager.Instance.CloseAllMenus();
        }

        // Steps run in list order. An empty list plays nothing but still records the completion
        // key below. An unknown id is logged and skipped rather than ending the sequence.
        foreach (string stepId in tutSteps)
        {
            if (!TutorialData.Instance.steps.ContainsKey(stepId))
            {
                Debug.LogError(tutType + ": Invalid step id \"" + stepId + "\".");
                continue;
            }

            TutorialStep step = TutorialData.Instance.steps[stepId];
            // Yielding the step's IEnumerator makes Unity run it as a nested coroutine, so the
            // next step starts only after this one finishes.
            yield return DoTutorialStep(step);

            // If isTutorial was cleared while a step ran, the remaining steps are dropped. The
            // completion key is still added below, so the tutorial counts as done.
            if (!isTutorial)
                break;
        }

        isTutorial = false;

        // Once this key exists, the matching predicate returns false through
        // UserHasConditionalCompletionKey. In the arena and side quest chains it also lets the
        // next tutorial qualify.
        AddTutorialKey(tutType);

        UIStateHelper_SetAllTutorialEndState();

        isConditionalTutorial = false;

        // All cleanup below touches only village objects and is skipped when no VillageManager
        // exists. The recheck at the end still runs.
        if (VillageManager.Instance != null)
        {
            if (GameStateManager.GetGameState() == GameState.Village)
            {
                VillageManager.Instance.m_SummonerClickBox.SetActive(true);
                VillageManager.Instance.m_GachaPortalClickBox.SetActive(true);
            }

            menu_Map menu_Map = VillageManager.Instance.GetMenu<menu_Map>();
            if (menu_Map != null){
                if (menu_Map.heroPicker != null){
                    menu_Map.heroPicker.SetupOpponentProperties();    
                }

            }


            // While the hero summoner menu is still open, the left and bottom bars are hidden and
            // the top bar is reconfigured. The home check below can override the top and bottom
            // bars again.
            if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_HeroSummoner))
            {
                VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
                VillageManager.Instance.SetLeftVisible(false);
                VillageManager.Instance.SetBottomVisible(false);
            }

            if (closeAllMenusAfter)
            {
                if (GameStateManager.GetGameState() == GameState.Village)
                    VillageManager.Instance.CloseAllMenus();
            }

            // At village home the top and bottom bars are shown. Elsewhere ResetTopConfig restores
            // the top bar's default configuration.
            if (VillageManager.Instance.AtVillageHome())
            {
                VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, true, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
                VillageManager.Instance.SetBottomVisible(true);
            }
            else
                VillageManager.Instance.ResetTopConfig();
        }

        yield return null;



        // The recheck runs one frame after cleanup, with isTutorial already false, so a tutorial
        // whose conditions now hold starts right after this one. It passes no forced type, so
        // forced-only types are never chained this way.
        CheckForConditionalTutorials();
    }

    /// <summary>
    /// Returns false when no manager instance exists. With a specific type only that type's branch
    /// can start, so true means the requested tutorial began.
    /// </summary>
    public static bool ForceConditionalTutorialCheck(ConditionalTutType tut)
    {
        if (Instance == null)
            return false;

        return Instance.CheckForConditionalTutorials(tut);
    }

    /// <summary>
    /// Evaluated top to bottom, and the first branch whose test passes starts its coroutine. With
    /// the default NONE, every branch written with "forceTutCheck == NONE ||" can fire. HARDMODE,
    /// SLOT4UNLOCK, SUMMONER_REVIEW, LOOT_TOKEN, SPEED, AUTOPLAY, TALENTS_LOW_LEVEL, TALENTS and
    /// FRIENDS fire only when that exact type is passed. Each predicate is called before the force
    /// comparison, so predicates above the matching branch run even for a different forced type,
    /// including their AddTutorialKey side effects.
    /// </summary>
    private bool CheckForConditionalTutorials(ConditionalTutType forceTutCheck = ConditionalTutType.NONE)
    {
        // Returns false before initialization and while another tutorial runs, which keeps
        // conditional tutorials from overlapping.
        if (!initialized || isTutorial)
            return false;

        // Worked case: with forceTutCheck set to SPEED and rank-up conditions met, this branch
        // fails the force test and evaluation falls through. With NONE, rank-up wins over every
        // later tutorial that also qualifies.
        if (RankupTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.RANKUP))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.RANKUP, TutorialData.Instance.rankupSequence, false, false));

        else if (FirstDefeatTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.FIRST_DEFEAT))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.FIRST_DEFEAT, TutorialData.Instance.firstDefeatSequence, true, true));

        else if (FirstPetTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.FIRST_PET))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.FIRST_PET, TutorialData.Instance.petSequence, true, true));

        else if (ArenaFirstBattleTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.ARENA_START_FIRST_BATTLE))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.ARENA_START_FIRST_BATTLE, TutorialData.Instance.arenaFirstBattleSequence, false));

        else if (ArenaFirstWinTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.ARENA_START_FIRST_WIN))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.ARENA_START_FIRST_WIN, TutorialData.Instance.arenaFirstWinSequence));

        else if (ArenaPostStartTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.ARENA_POST_START))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.ARENA_POST_START, TutorialData.Instance.arenaPostFirstBattle, false));

        else if (ArenaEndTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.ARENA_END))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.ARENA_END, TutorialData.Instance.arenaEndSequence, false));

        else if (SkillGemTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SKILL_GEM))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SKILL_GEM, TutorialData.Instance.skillGemSequence));

        else if (PreCaerPropertiesConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.PRE_CAER_PROPERTY))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.PRE_CAER_PROPERTY, TutorialData.Instance.preCaerProperties, false, false));

        else if (HardModeConditionsMet() && forceTutCheck == ConditionalTutType.HARDMODE)
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.HARDMODE, TutorialData.Instance.hardmode, false));

        else if (Slot4ConditionsMet() && forceTutCheck == ConditionalTutType.SLOT4UNLOCK)
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SLOT4UNLOCK, TutorialData.Instance.slot4unlock, false, false));

        else if (SummonerReviewConditionsMet() && forceTutCheck == ConditionalTutType.SUMMONER_REVIEW)
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SUMMONER_REVIEW, TutorialData.Instance.summonerReview, false, false));

        else if (SideQuestPart1StartConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART1START))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART1START, TutorialData.Instance.sideQuest_Part1Start, false));

        else if (SideQuestPart1SpeedUpConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART1SPEEDUP))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART1SPEEDUP, TutorialData.Instance.sideQuest_Part1SpeedUp, false, false));

        else if (SideQuestPart1CollectConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART1COLLECT))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART1COLLECT, TutorialData.Instance.sideQuest_Part1Collect, false, false));

        else if (SideQuestPart1EndConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART1END))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART1END, TutorialData.Instance.sideQuest_Part1End, true, false));

        else if (SideQuestPart2StartConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART2START))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART2START, TutorialData.Instance.sideQuest_Part2Start, false, false));

        else if (SideQuestPart2EndConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART2END))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART2END, TutorialData.Instance.sideQuest_Part2End, false, false));

        else if (SideQuestFirstLossConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_FIRSTLOSS))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_FIRSTLOSS, TutorialData.Instance.sideQuest_FirstLoss, false, false));

        else if (DraftDungeonPart1StartConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.DRAFTDUNGEON_PART1START))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.DRAFTDUNGEON_PART1START, TutorialData.Instance.draftDungeon_Part1Start, false));

        else if (LootTokenConditionsMet() && forceTutCheck == ConditionalTutType.LOOT_TOKEN)
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.LOOT_TOKEN, TutorialData.Instance.lootToken));

        else if (QuickLootConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.QUICK_LOOT))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.QUICK_LOOT, TutorialData.Instance.quickLoot, false, false));

        else if (SpeedConditionsMet() && forceTutCheck == ConditionalTutType.SPEED)
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SPEED, TutorialData.Instance.speed, false, false));

        else if (AutoPlayConditionsMet() && forceTutCheck == ConditionalTutType.AUTOPLAY)
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.AUTOPLAY, TutorialData.Instance.autoPlay, false, false));

        else if (TowerStartConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.TOWER))
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.TOWER, TutorialData.Instance.tower, false));

        else if (TalentsLowLevelStartConditionsMet() && forceTutCheck == ConditionalTutType.TALENTS_LOW_LEVEL)
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.TALENTS_LOW_LEVEL, TutorialData.Instance.talentsLowLevel, false, false));   

        else if (TalentsStartConditionsMet() && forceTutCheck == ConditionalTutType.TALENTS)
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.TALENTS, TutorialData.Instance.talents, false, false));

        else if (FriendsStartConditionsMet() && forceTutCheck == ConditionalTutType.FRIENDS)
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.FRIENDS, TutorialData.Instance.friends, false, false));

        // A started coroutine that passed its game-state gate has already set isTutorial
        // synchronously. One rejected at that gate leaves it false, as does the case where no
        // branch matched.
        return isTutorial;
    }

    /// <summary>
    /// Needs the Village, no FIRST_PET key and at least one pet. A null pets collection counts as
    /// none.
    /// </summary>
    private bool FirstPetTutorialConditionsMet()
    {
        if (GameStateManager.GetGameState() != GameState.Village) return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.FIRST_PET)) return false;

        if (BlitzHelper.currentUser.pets != null && BlitzHelper.currentUser.pets.Values.Count > 0)
            return true;

        return false;
    }

    /// <summary>
    /// Fires in the Village after a battle with a positive id whose lastBattleWon flag is false,
    /// until FIRST_DEFEAT is recorded.
    /// </summary>
    private bool FirstDefeatTutorialConditionsMet()
    {
        if (GameStateManager.GetGameState() != GameState.Village) return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.FIRST_DEFEAT)) return false;

        if (BattleInitData.GetBattleID() > 0 && !BattleInitData.lastBattleWon)
            return true;

        return false;
    }
    /// <summary>
    /// The placement key at index 0 is checked before the completion key, so a player who already
    /// has it gets ARENA_START_FIRST_BATTLE recorded without seeing the tutorial. Otherwise this
    /// fires once the user level reaches the "pvp" unlock level. For example, with an unlock level
    /// of 10, a level-10 user qualifies.
    /// </summary>
    private bool ArenaFirstBattleTutorialConditionsMet()
    {
        if (GameStateManager.GetGameState() != GameState.Village) return false;

        //Check for server indicating they completed the placement match
        if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[0]))
        {
            AddTutorialKey(ConditionalTutType.ARENA_START_FIRST_BATTLE);
            return false;
        }

        if (UserHasConditionalCompletionKey(ConditionalTutType.ARENA_START_FIRST_BATTLE)) return false;

        //Need to have reached where arena is unlocked
        if (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("pvp")) 
           return true;

        return false;
    }
    /// <summary>
    /// Needs the "pvp" unlock level, the Village, no ARENA_START_FIRST_WIN key, the placement key
    /// at index 0 and the ARENA_START_FIRST_BATTLE key, so it can only follow the first-battle
    /// tutorial. If the placement key at index 1 exists, it records a completion key and returns
    /// false instead.
    /// </summary>
    private bool ArenaFirstWinTutorialConditionsMet()
    {
        //Need to have reached where arena is unlocked
        if (BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("pvp"))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village) return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.ARENA_START_FIRST_WIN)) return false;

        if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[1]))
        {
            AddTutorialKey(ConditionalTutType.ARENA_START_FIRST_BATTLE);
            return false;
        }

        if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[0])
            && UserHasConditionalCompletionKey(ConditionalTutType.ARENA_START_FIRST_BATTLE))
                return true;

        return false;
    }
    /// <summary>
    /// True at or above the "pvp" unlock level once the placement key at index 0 exists, until
    /// ARENA_POST_START is recorded. ARENA_START_FIRST_WIN sits earlier in the chain, so it plays
    /// first when both qualify.
    /// </summary>
    private bool ArenaPostStartTutorialConditionsMet()
    {
		//Need to have reached where arena is unlocked and completed the first placement match
		if (BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("pvp"))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.ARENA_POST_START)) return false;

        bool placementStarted = BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("pvp")
            && BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[0]);

        if (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("pvp")
            && BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[0]))
                return true;

        return false;
    }

    /// <summary>
    /// Fires in the Village at or above the "pvp" unlock level once the placement key at index 2 is
    /// present.
    /// </summary>
    private bool ArenaEndTutorialConditionsMet()
    {
        //Need to have reached where arena is unlocked
        if (BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("pvp"))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.ARENA_END)) return false;

        if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[2]))
            return true;

        return false;
    }
    /// <summary>
    /// If the unit of class ID 86 holds unit key 101, the key is recorded and false is returned.
    /// Otherwise it needs a ready VillageManager with the PvP menu closed, and HasItems must accept
    /// the one-entry requirement {341: 5}. There is no game-state check here;
    /// DoConditionalTutorial's own gate still applies.
    /// </summary>
    private bool SkillGemTutorialConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SKILL_GEM)) return false;

        if (BlitzHelper.currentUser.GetUnitByClassID(86) != null && BlitzHelper.currentUser.GetUnitByClassID(86).unitKeys.ContainsKey(101))
        {
            //Gem Skill 1
            AddTutorialKey(ConditionalTutType.SKILL_GEM);
            return false;
        }

        //Do not show in battle and if currently in PVP menu
        if (VillageManager.Instance == null ||
            !VillageManager.Instance.IsReady() ||
            VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Pvp))
            return false;

        return BlitzHelper.currentUser.HasItems(new Dictionary<int, int> { { 341, 5 } });
    }
    /// <summary>
    /// Finds any subMenu_HeroPicker in the scene and fires when its selected mission has battle ID
    /// 203, until PRE_CAER_PROPERTY is recorded.
    /// </summary>
    private bool PreCaerPropertiesConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.PRE_CAER_PROPERTY)) return false;

        subMenu_HeroPicker picker = Object.FindObjectOfType<subMenu_HeroPicker>();
        if (picker != null && picker.m_SelectedMission != null && picker.m_SelectedMission.m_BattleID == 203)
            return true;

        return false;
    }

    /// <summary>
    /// Forced-only. Needs a MapHeroWindows object in the scene, the map menu open and a level at or
    /// above the "fourth slot" unlock. The scene's subMenu_HeroPicker must not be in PvP mode. The
    /// level test runs first, so a lower-level user never reaches the picker lookup.
    /// </summary>
    private bool Slot4ConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SLOT4UNLOCK)) return false;

        if (Object.FindObjectOfType<MapHeroWindows>() == null || VillageManager.Instance == null ||
            !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map))
            return false;

        if (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("fourth slot") &&
                          !Object.FindObjectOfType<subMenu_HeroPicker>().IsPVPMode())
            return true;

        return false;
    }

    /// <summary>
    /// Forced-only. True whenever VillageManager.TryGetMenu finds a menu_HeroSummoner, until
    /// SUMMONER_REVIEW is recorded.
    /// </summary>
    private bool SummonerReviewConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SUMMONER_REVIEW)) return false;

        menu_HeroSummoner heroSummoner = null;
        if (VillageManager.TryGetMenu<menu_HeroSummoner>() == null)
            return false;

        return true;
    }

    /// <summary>
    /// Forced-only. Needs the map menu open, the battle named by the
    /// HARD_MODE_TUTORIAL_BATTLE_PROPERTY property beaten and HARD_BATTLE_ID_SKEIN_1 not yet
    /// beaten. Once that hard battle is beaten, the tutorial never qualifies.
    /// </summary>
    private bool HardModeConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.HARDMODE)) return false;

        if (DB.BattleDB.BattleIsBeaten(GSProperties.ByIdAsInt(HARD_MODE_TUTORIAL_BATTLE_PROPERTY))
            && !DB.BattleDB.BattleIsBeaten(DB.BattleDB.HARD_BATTLE_ID_SKEIN_1)){

            return VillageManager.Instance != null && VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map);
        }

        return false;
    }

    /// <summary>
    /// Fires in the Village when the unit of class ID 86 has enough of its token item and the user
    /// has enough coins for its next rank-up. Returns false when the user has no such unit.
    /// </summary>
    private bool RankupTutorialConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.RANKUP)) return false;

        if (GameStateManager.GetGameState() != GameState.Village) return false;

        const int charClassID = 86;
        if (BlitzHelper.currentUser.GetUnitByClassID(charClassID) != null)
        {
            var unit = BlitzHelper.currentUser.GetUnitByClassID(charClassID);
            GSCharacterRankUp rankUpCosts = GSCharacterRankUp.GetRankUpCosts(unit);

            bool pass = false;
            if (rankUpCosts != null && BlitzHelper.currentUser.items.ContainsKey(unit.tokenItemID))
            {
                // Ratio of owned to required tokens. For example, 30 owned against 25 required
                // gives 1.2 and passes, while 20 gives 0.8 and fails. A tokenQuantity of zero
                // makes the float division infinite for a positive count, which passes.
                float itemRowPercent = ((float)BlitzHelper.currentUser.items[unit.tokenItemID] / (float)rankUpCosts.tokenQuantity);
                if (itemRowPercent >= 1)
                    pass = true;
            }

            // Missing costs fall back to int.MaxValue, and pass is already false in that case. The
            // coin test runs last and can only turn a token pass into a fail.
            int coinCost = rankUpCosts != null ? rankUpCosts.coinCost : int.MaxValue;
            if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, coinCost, false))
                pass = false;

            return pass;
        }

        return false;
    }

    /// <summary>
    /// Heads a chain of PART1START, PART1SPEEDUP, PART1COLLECT, PART1END, PART2START and PART2END.
    /// Each later predicate needs the previous key, so they play in that order. This first one
    /// fires in the Village once the "side quests" unlock level is reached.
    /// </summary>
    private bool SideQuestPart1StartConditionsMet()
    {
        bool canAccessSideQuests = (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests"));
        if (!canAccessSideQuests) return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1START))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        return true;
    }

    /// <summary>
    /// Works from the first quest frame of the side quests menu and needs a quest there. A quest
    /// already marked complete gets the key recorded instead, which lets the collect tutorial
    /// qualify next.
    /// </summary>
    private bool SideQuestPart1SpeedUpConditionsMet()
    {
        bool canAccessSideQuests = (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests"));
        if (!canAccessSideQuests) return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1SPEEDUP))
            return false;

        if (!UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1START))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        menu_SideQuests sideQuestsMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
        if (sideQuestsMenu == null || sideQuestsMenu.questFrames[0].currentUserSideQuest == null)
            return false;

        //First side quest is already complete
        if (sideQuestsMenu.questFrames[0].currentUserSideQuest.complete != 0)
        {
            AddTutorialKey(ConditionalTutType.SIDEQUEST_PART1SPEEDUP);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Fires while the first frame's quest is uncollected. A missing quest or a nonzero collected
    /// value records the key instead, which moves the chain on to PART1END.
    /// </summary>
    private bool SideQuestPart1CollectConditionsMet()
    {
        bool canAccessSideQuests = (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests"));
		if (!canAccessSideQuests) return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1COLLECT))
            return false;

        if (!UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1SPEEDUP))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        menu_SideQuests sideQuestsMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
        if (sideQuestsMenu == null)
            return false;

        //First side quest is missing or its reward was already collected
        if (sideQuestsMenu.questFrames[0].currentUserSideQuest == null || sideQuestsMenu.questFrames[0].currentUserSideQuest.collected != 0)
        {
            AddTutorialKey(ConditionalTutType.SIDEQUEST_PART1COLLECT);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Beyond the unlock level and the PART1COLLECT key, this only needs the side quests menu open
    /// in the Village.
    /// </summary>
    private bool SideQuestPart1EndConditionsMet()
    {
        //They should be able to access side quests by now, but check anyway
        bool canAccessSideQuests = (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests"));
        if (!canAccessSideQuests) return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1END))
            return false;

        if (!UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1COLLECT))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        return VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_SideQuests);
    }

    /// <summary>
    /// Fires after PART1END when the side quests menu shows its questList screen state.
    /// </summary>
    private bool SideQuestPart2StartConditionsMet()
    {
        bool canAccessSideQuests = (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests"));
        if (!canAccessSideQuests) return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART2START))
            return false;

        if (!UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1END))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        menu_SideQuests sideQuestsMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
        if (sideQuestsMenu == null)
            return false;

        //Side quest menu is showing side quest list
        return sideQuestsMenu.currentState == menu_SideQuests.ScreenState.questList;
    }

    /// <summary>
    /// Fires after PART2START once the first frame's quest has complete equal to 1. Any other
    /// value, including 0, keeps waiting.
    /// </summary>
    private bool SideQuestPart2EndConditionsMet()
    {
        bool canAccessSideQuests = (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests"));
        if (!canAccessSideQuests) return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART2END))
            return false;

        if (!UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART2START))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        menu_SideQuests sideQuestsMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
        if (sideQuestsMenu == null)
            return false;

        if (sideQuestsMenu.questFrames[0].currentUserSideQuest == null
            || sideQuestsMenu.questFrames[0].currentUserSideQuest.complete != 1)
            return false;

        return true;
    }

    /// <summary>
    /// Sits outside the chain and scans every quest frame, returning true at the first quest with
    /// complete == 1 and won == 0. It comes after the chain's branches in
    /// CheckForConditionalTutorials, so a pending chain tutorial plays first.
    /// </summary>
    private bool SideQuestFirstLossConditionsMet()
    {
        bool canAccessSideQuests = (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests"));
        if (!canAccessSideQuests) return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_FIRSTLOSS))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        if (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_SideQuests))
        {
            return false;
        }

        menu_SideQuests sideQuestsMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);

        for (int i = 0; i < sideQuestsMenu.questFrames.Count; i++)
        {
            if (sideQuestsMenu.questFrames[i].currentUserSideQuest != null
                && sideQuestsMenu.questFrames[i].currentUserSideQuest.complete == 1
                && sideQuestsMenu.questFrames[i].currentUserSideQuest.won == 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Fires in the Village when the DraftDungeonManager singleton exists, is not locked and the
    /// user level reaches the "draft dungeon" unlock.
    /// </summary>
    private bool DraftDungeonPart1StartConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.DRAFTDUNGEON_PART1START))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        if (Singleton<DraftDungeonManager>.Instance == null || Singleton<DraftDungeonManager>.Instance.IsLocked())
            return false;

        bool canAccessDraftDungeon = (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("draft dungeon"));
        return canAccessDraftDungeon;
    }

    /// <summary>
    /// Forced-only. Fires when the hero collections menu is available and GSTalentUnlock reports
    /// zero or fewer unlocked talent columns for the selected unit's rarity and level.
    /// </summary>
    private bool TalentsLowLevelStartConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.TALENTS_LOW_LEVEL))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        menu_HeroCollections heroCollectionsMenu = VillageManager.TryGetMenu<menu_HeroCollections>();
        if (heroCollectionsMenu == null)
            return false;

        int numUnlockedColumns = GSTalentUnlock.GetUnlockedColumnCount((int)heroCollectionsMenu.m_SelectedUnit.rarity, heroCollectionsMenu.m_SelectedUnit.level);
        return numUnlockedColumns <= 0;
    }
}
