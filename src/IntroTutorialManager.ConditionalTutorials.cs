/*
 * Decides which one-time conditional tutorial, if any, should play next, and runs it as a
 * coroutine. CheckForConditionalTutorials walks a fixed priority chain of condition methods. It
 * starts DoConditionalTutorial for the first tutorial whose condition holds and whose type passes
 * the requested filter. DoConditionalTutorial plays that tutorial's step list, records its
 * completion key, restores the village UI and then calls CheckForConditionalTutorials again, so
 * eligible tutorials run one after another. The shared flags isTutorial and isConditionalTutorial
 * mark a sequence in progress, and while isTutorial is set no new check can start one. Completion
 * keys, read through UserHasConditionalCompletionKey and written through AddTutorialKey, keep each
 * tutorial from being offered twice, and several condition methods write the key themselves to
 * mark a tutorial as done without showing it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using DB;

//The IntroTutorialManager is a class that manages the game's tutorial sequences.
public partial class IntroTutorialManager : MonoBehaviour {

    /// <summary>
    /// Marks all six side-quest part tutorials as completed so their condition methods stop
    /// matching; SIDEQUEST_FIRSTLOSS is not among them. It then clears isTutorial. If a side-quest
    /// sequence is running in DoConditionalTutorial at that point, its step loop stops after the
    /// current step, because it checks isTutorial after every step.
    /// </summary>
    private void SkipSideQuestTutorial()
    {
        Debug.Log("IntroTutorialManager.SkipSideQuestTutorial: User is not in a state where they can successfully complete the side quest tutorial. Skipping it.");
        ConditionalTutType[] tutTypesToSkip = new ConditionalTutType[] { ConditionalTutType.SIDEQUEST_PART1START, ConditionalTutType.SIDEQUEST_PART1SPEEDUP, ConditionalTutType.SIDEQUEST_PART1COLLECT, ConditionalTutType.SIDEQUEST_PART1END, ConditionalTutType.SIDEQUEST_PART2START, ConditionalTutType.SIDEQUEST_PART2END };
        foreach (ConditionalTutType c in tutTypesToSkip)
        {
            AddTutorialKey(c);
        }
        isTutorial = false;
    }

    /// <summary>
    /// Coroutine that plays one conditional tutorial; closeAllMenusBefore and closeAllMenusAfter
    /// only take effect in the village. It must be started with StartCoroutine. Unity runs the body
    /// up to the first yield at once, so isTutorial is already true when
    /// CheckForConditionalTutorials reads it right after starting this.
    /// </summary>
    IEnumerator DoConditionalTutorial(ConditionalTutType tutType, List<string> tutSteps, bool closeAllMenusAfter = true, bool closeAllMenusBefore = true) {
        //we shouldn't do direct tutorials when we are in the wrong part of the game
        if(GameStateManager.GetGameState() != GameState.Village && !IN_BATTLE_TUTORIAL_TYPES.Contains(tutType)) {
            yield break;
        }
        // This is the mirror of the check above: types outside IN_BATTLE_TUTORIAL_TYPES run only
        // in the village, and types inside it run only in battle. Leaving here happens before
        // isTutorial is set, so the caller sees false and no completion key is written.
        if (GameStateManager.GetGameState() != GameState.Battle && IN_BATTLE_TUTORIAL_TYPES.Contains(tutType))
        {
            yield break;
        }

        var tutText = string.Format("<color=#8888FFFF>IntroTutorialManager DoConditionalTutorial() -></color> ConditionalTutType: {0}  \n", tutType);

        Debug.Log("IntroTutorialManager.DoConditionalTutorial: Starting conditional tutorial " + tutType.ToString() + ".");
		// Set before the first yield so that callers and later checks see a tutorial as running;
		// CheckForConditionalTutorials refuses to start another one while this is true.
		isTutorial = true;
		isConditionalTutorial = true;


        // Waits frame by frame until the level-up display ends, so the tutorial does not overlap
        // it.
        while (isShowingLevelUp)
        {
            yield return null;
        }

		//move some common initializations to here to condense the Di module.
		UIStateHelper_SetAllTutorialStartState();


		if (GameStateManager.GetGameState() == GameState.Village) {
			// Village objects may not exist yet right after a scene change, so this waits until
			// VillageManager exists and reports ready before touching its click boxes or menus.
			while (VillageManager.Instance == null || !VillageManager.Instance.IsReady()) {
				yield return null;
			}

			// The summoner and gacha portal click boxes stay disabled for the whole sequence. They
			// are re-enabled after it only if the game is still in the village.
			VillageManager.Instance.m_SummonerClickBox.SetActive (false);
			VillageManager.Instance.m_GachaPortalClickBox.SetActive (false);

			// Close all the menus before the start of the tutorial.
			if (closeAllMenusBefore) {
				VillageManager.Instance.CloseAllMenus ();
			}

		    
		}


        // Step ids are looked up in TutorialData; an unknown id is logged and skipped rather than
        // ending the sequence. Each step is awaited fully before the next one starts.
        foreach (string stepId in tutSteps)
        {
            if (!TutorialData.Instance.steps.ContainsKey(stepId))
            {
                Debug.LogError(tutType + ": Invalid step id \"" + stepId + "\".");
                continue;
            }
            TutorialStep step = TutorialData.Instance.steps[stepId];
            yield return DoTutorialStep(step);
            // If anything clears isTutorial during a step, such as SkipSideQuestTutorial, the
            // remaining steps are dropped.
            if (!isTutorial)
            {
                break;
            }
        }


		isTutorial = false;
		// The completion key is written whether the loop ran every step or broke out early, so an
		// interrupted or partly invalid sequence is still never offered again.
		AddTutorialKey(tutType);
		UIStateHelper_SetAllTutorialEndState(); //do cleanup for this sequence


		isConditionalTutorial = false;

        // The restore steps are skipped entirely when no VillageManager exists. Click boxes are
        // re-enabled only in the village, while the menu, top bar and bottom bar adjustments below
        // run in either state.
        if (VillageManager.Instance != null)
        {
            if (GameStateManager.GetGameState() == GameState.Village)
            {
                VillageManager.Instance.m_SummonerClickBox.SetActive(true);
                VillageManager.Instance.m_GachaPortalClickBox.SetActive(true);
            }

            menu_Map mapMenu = VillageManager.Instance.GetMenu<menu_Map>();
            //this needs to be called after the tutorial because the properties exist in the tutorial data and are needed to set up opponent stats
            if(mapMenu != null && mapMenu.heroPicker != null)
            {
                mapMenu.heroPicker.SetupOpponentProperties();
            }

            // If the hero summoner menu is still open, the left and bottom bars are hidden and the
            // top bar gets this flag combination. The close and home checks below may change them
            // again.
            if (VillageManager.Instance.IsMenuOpen (VillageManager.MenuType.Menu_HeroSummoner)) {
				VillageManager.Instance.SetTopVisible (false, true, true, true, true, true, true, false);
				VillageManager.Instance.SetLeftVisible (false);
				VillageManager.Instance.SetBottomVisible (false);
			}
			
			// Menus close here only in the village, so a battle tutorial never closes village
			// menus even when closeAllMenusAfter is true.
			if (closeAllMenusAfter && GameStateManager.GetGameState() == GameState.Village) {
				VillageManager.Instance.CloseAllMenus ();
			}
			
			// Re-display Village UI if we're back at the home screen.
			if (VillageManager.Instance.AtVillageHome()) {
				VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, true);
				VillageManager.Instance.SetBottomVisible(true);
			}
            else
            {
                // Return to default top menu
                VillageManager.Instance.ResetTopConfig();
            }
		}

		//Add a delay before we look for the next conditional tutorial to make sure things UI things like portrait animations can finish before we potentially start the next tutorial
		yield return null;

        // Chains to the next eligible tutorial. isTutorial is false again by now, so the check can
        // start another sequence, and this repeats until no condition matches.
        CheckForConditionalTutorials(ConditionalTutType.NONE);
	}

    //this allow us to specifically ask if we have triggered a certain conditional tutorial
    public static bool ForceConditionalTutorialCheck(ConditionalTutType tut)
    {
        // Without a manager instance there is nothing to run, so the check reports that no
        // tutorial started.
        if (Instance == null)
        {
            return false;
        }

        // Passing a specific type lets only that type's branch start. It also reaches branches
        // that the unfiltered NONE check never starts, such as HARDMODE, SLOT4UNLOCK or FRIENDS.
        return Instance.CheckForConditionalTutorials(tut);
    }

    /// <summary>
    /// Branches are tried in the order written, and at most one starts. Each branch calls its
    /// condition method before comparing the filter, so condition methods run even for branches the
    /// filter excludes, up to the branch that starts. That includes the methods that write
    /// completion keys as a side effect.
    /// </summary>
    bool CheckForConditionalTutorials(ConditionalTutType forceTutCheck=ConditionalTutType.NONE) {
		// initialized keeps the chain from running before the manager is set up; isTutorial keeps
		// a second sequence from starting while one plays.
		if (!initialized || isTutorial) {
			return false;
		}

        if (RankupTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.RANKUP)) {
            // Each call passes a sequence list from TutorialData, then closeAllMenusAfter and
            // closeAllMenusBefore, and any argument left out defaults to true. RANKUP keeps menus
            // open on both sides.
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.RANKUP, TutorialData.Instance.rankupSequence, false, false));
        }
        else if(FirstDefeatTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.FIRST_DEFEAT))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.FIRST_DEFEAT, TutorialData.Instance.firstDefeatSequence, true));
        }
        else if (FirstPetTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.FIRST_PET)) {
			StartCoroutine(DoConditionalTutorial(ConditionalTutType.FIRST_PET, TutorialData.Instance.petSequence));
		}
        else if (ArenaFirstBattleTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.ARENA_START_FIRST_BATTLE)) {
			StartCoroutine (DoConditionalTutorial (ConditionalTutType.ARENA_START_FIRST_BATTLE, TutorialData.Instance.arenaFirstBattleSequence, false));
		}
        else if (ArenaFirstWinTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.ARENA_START_FIRST_WIN))
        {
			StartCoroutine(DoConditionalTutorial(ConditionalTutType.ARENA_START_FIRST_WIN, TutorialData.Instance.arenaFirstWinSequence));
		}
        else if (ArenaPostStartTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.ARENA_POST_START) ) {
		    StartCoroutine(DoConditionalTutorial(ConditionalTutType.ARENA_POST_START, TutorialData.Instance.arenaPostFirstBattle, false));

		} else if (ArenaEndTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.ARENA_END) ) {
			StartCoroutine(DoConditionalTutorial(ConditionalTutType.ARENA_END, TutorialData.Instance.arenaEndSequence, false));

        } else if (SkillGemTutorialConditionsMet()  && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SKILL_GEM) ) {
			StartCoroutine(DoConditionalTutorial(ConditionalTutType.SKILL_GEM, TutorialData.Instance.skillGemSequence, true));

		} else if (PreCaerPropertiesConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.PRE_CAER_PROPERTY)) {
			StartCoroutine(DoConditionalTutorial(ConditionalTutType.PRE_CAER_PROPERTY, TutorialData.Instance.preCaerProperties, false, false));

        } else if (HardModeConditionsMet() && forceTutCheck == ConditionalTutType.HARDMODE) {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.HARDMODE, TutorialData.Instance.hardmode, false));

        } else if (Slot4ConditionsMet() && forceTutCheck == ConditionalTutType.SLOT4UNLOCK) {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SLOT4UNLOCK, TutorialData.Instance.slot4unlock, false, false));

        } else if (SummonerReviewConditionsMet() && forceTutCheck == ConditionalTutType.SUMMONER_REVIEW) {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SUMMONER_REVIEW, TutorialData.Instance.summonerReview, false, false));
        }
		else if (SideQuestPart1StartConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART1START))
		{
			StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART1START, TutorialData.Instance.sideQuest_Part1Start, false));
        }
        else if (SideQuestPart1SpeedUpConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART1SPEEDUP))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART1SPEEDUP, TutorialData.Instance.sideQuest_Part1SpeedUp, false, false));
        }
        else if (SideQuestPart1CollectConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART1COLLECT))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART1COLLECT, TutorialData.Instance.sideQuest_Part1Collect, false, false));
        }
        else if (SideQuestPart1EndConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART1END))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART1END, TutorialData.Instance.sideQuest_Part1End, true, false));
        }
        else if (SideQuestPart2StartConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART2START))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART2START, TutorialData.Instance.sideQuest_Part2Start, false, false));
        }
        else if (SideQuestPart2EndConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART2END))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART2END, TutorialData.Instance.sideQuest_Part2End, false, false));
        }
        else if (SideQuestFirstLossConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_FIRSTLOSS))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_FIRSTLOSS, TutorialData.Instance.sideQuest_FirstLoss, false, false));
        }
        else if (DraftDungeonPart1StartConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.DRAFTDUNGEON_PART1START))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.DRAFTDUNGEON_PART1START, TutorialData.Instance.draftDungeon_Part1Start, false));
        }
        else if (LootTokenConditionsMet() && forceTutCheck == ConditionalTutType.LOOT_TOKEN) {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.LOOT_TOKEN, TutorialData.Instance.lootToken));
        } else if (QuickLootConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.QUICK_LOOT)) {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.QUICK_LOOT, TutorialData.Instance.quickLoot, false, false));
        } else if (SpeedConditionsMet() && forceTutCheck == ConditionalTutType.SPEED) {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SPEED, TutorialData.Instance.speed, false, false));

        } else if (AutoPlayConditionsMet() && forceTutCheck == ConditionalTutType.AUTOPLAY) {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.AUTOPLAY, TutorialData.Instance.autoPlay, false, false));


        } else if (TowerStartConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.TOWER)) {
			StartCoroutine(DoConditionalTutorial(ConditionalTutType.TOWER, TutorialData.Instance.tower, false));

		} else if (TalentsLowLevelStartConditionsMet() && forceTutCheck == ConditionalTutType.TALENTS_LOW_LEVEL) {
			StartCoroutine(DoConditionalTutorial(ConditionalTutType.TALENTS_LOW_LEVEL, TutorialData.Instance.talentsLowLevel, false, false));

		} else if (TalentsStartConditionsMet () && forceTutCheck == ConditionalTutType.TALENTS) {
			StartCoroutine (DoConditionalTutorial (ConditionalTutType.TALENTS, TutorialData.Instance.talents, false, false));

		} else if (FriendsStartConditionsMet() && forceTutCheck == ConditionalTutType.FRIENDS) {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.FRIENDS, TutorialData.Instance.friends, false, false));

        }
        // StartCoroutine has already run the started tutorial up to its first yield. So this is
        // true when a sequence began, and false when nothing matched or the tutorial left early on
        // a game-state mismatch.
        return isTutorial; 
	}

    /// <summary>
    /// True for a user in the village who lacks the FIRST_PET key and owns at least one pet; a null
    /// pets collection counts as no pets.
    /// </summary>
    bool FirstPetTutorialConditionsMet() {
		if (GameStateManager.GetGameState() != GameState.Village) {
			return false;
		}

		if (UserHasConditionalCompletionKey(ConditionalTutType.FIRST_PET))
        {
			return false;
		}

		if (BlitzHelper.currentUser.pets != null && BlitzHelper.currentUser.pets.Values.Count > 0) {
			return true;
		}

		return false;
	}

    bool FirstDefeatTutorialConditionsMet()
    {
        if (GameStateManager.GetGameState() != GameState.Village)
        {
            return false;
        }

        if (UserHasConditionalCompletionKey(ConditionalTutType.FIRST_DEFEAT))
        {
            return false;
        }

        // A positive battle ID from BattleInitData means a battle has been played; losing it while
        // the key is missing triggers the tutorial.
        if (BattleInitData.GetBattleID() > 0 && !BattleInitData.lastBattleWon)
        {
            return true;
        }

        return false;
    }

    bool ArenaFirstBattleTutorialConditionsMet() {
		if (GameStateManager.GetGameState() != GameState.Village) {
			return false;
		}

		// Once placement match key 0 is in the user's keys, this tutorial is recorded as done
		// without being shown. Otherwise it is offered in the village once the user's level
		// reaches the pvp unlock level from GSLevelUnlock.
		if (BlitzHelper.currentUser.keys.ContainsKey (PvpDB.s_PlacementMatchkeys [0])) {
			AddTutorialKey (ConditionalTutType.ARENA_START_FIRST_BATTLE);
			return false;
		}
		
		if (UserHasConditionalCompletionKey(ConditionalTutType.ARENA_START_FIRST_BATTLE))
        {
			return false;
		}

        return BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("pvp");
	}

	bool ArenaFirstWinTutorialConditionsMet() {
		if (BlitzHelper.currentUser.GetLevel () < GSLevelUnlock.ByFeature ("pvp"))
		{
			return false;
		}
		if (GameStateManager.GetGameState() != GameState.Village) {
			return false;
		}
        if (UserHasConditionalCompletionKey(ConditionalTutType.ARENA_START_FIRST_WIN))
        {
			return false;
		}
        // When placement key 1 is already held, this writes the ARENA_START_FIRST_BATTLE key
        // rather than its own, and returns false. Otherwise it matches only with placement key 0
        // and the first-battle key both present.
        if (BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[1]))
        {
			AddTutorialKey(ConditionalTutType.ARENA_START_FIRST_BATTLE);
			return false;
		}
		
		return (BlitzHelper.currentUser.keys.ContainsKey (PvpDB.s_PlacementMatchkeys [0]) && UserHasConditionalCompletionKey(ConditionalTutType.ARENA_START_FIRST_BATTLE));
	}

	/// <summary>
	/// Needs the pvp unlock level, the village, a missing ARENA_POST_START key and placement key 0;
	/// the final expression repeats the level test together with the key test.
	/// </summary>
	bool ArenaPostStartTutorialConditionsMet() {
		if (BlitzHelper.currentUser.GetLevel () < GSLevelUnlock.ByFeature ("pvp"))
		{
			return false;
		}
		if (GameStateManager.GetGameState() != GameState.Village) {
			return false;
		}
        if (UserHasConditionalCompletionKey(ConditionalTutType.ARENA_POST_START))
        {
			return false;
		}

		bool firstBattleTutorialComplete = BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("pvp") &&
			   BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[0]);

		return (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("pvp") &&
				BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[0]));
    }

    /// <summary>
    /// Matches once placement key 2 exists, for a user at the pvp unlock level who is in the
    /// village.
    /// </summary>
    bool ArenaEndTutorialConditionsMet() {
		if (BlitzHelper.currentUser.GetLevel () < GSLevelUnlock.ByFeature ("pvp"))
		{
			return false;
		}
		if (GameStateManager.GetGameState() != GameState.Village) {
			return false;
		}
        if (UserHasConditionalCompletionKey(ConditionalTutType.ARENA_END))
        {
			return false;
		}

		return BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[2]);
    }

    bool SkillGemTutorialConditionsMet() {		
        if (UserHasConditionalCompletionKey(ConditionalTutType.SKILL_GEM))
        {
			return false;
		}

		// If the unit of class 86 already holds unit key 101, the tutorial is recorded as done
		// without being shown. A user without the class 86 unit skips this check.
		Character skillGemUnit = BlitzHelper.currentUser.GetUnitByClassID (86);
		if (skillGemUnit != null && skillGemUnit.unitKeys.ContainsKey (101)) {
			AddTutorialKey (ConditionalTutType.SKILL_GEM);
			return false;
		}

		// Don't offer while the village isn't ready or the PvP menu is open
		if (VillageManager.Instance == null || !VillageManager.Instance.IsReady () || VillageManager.Instance.IsMenuOpen (VillageManager.MenuType.Menu_Pvp)) {
			return false;
		}

		LocalUser user = BlitzHelper.currentUser;

		Dictionary<int, int> gemConditions = new Dictionary<int, int> (); 
		gemConditions.Add (341, 5); //requires 5 gems

		// This check has no game-state test; only the VillageManager checks above limit where it
		// can match. The dictionary maps item id 341 to the quantity passed to HasItems.
		if (user.HasItems (gemConditions))
        {
			return true;
		}

        return false;
    }


	bool PreCaerPropertiesConditionsMet() {
		if (UserHasConditionalCompletionKey(ConditionalTutType.PRE_CAER_PROPERTY))
        {
			return false;	
		}

		// Matches while a hero picker exists whose selected mission has battle ID 203.
		// FindObjectOfType searches the scene on each of its three calls.
		if (FindObjectOfType<subMenu_HeroPicker>() != null && FindObjectOfType<subMenu_HeroPicker>().m_SelectedMission != null && 
		    FindObjectOfType<subMenu_HeroPicker>().m_SelectedMission.m_BattleID == 203) { 
			return true; 
		}
		return false;
	}

    /// <summary>
    /// Requires the map menu open with a MapHeroWindows present, the level that GSLevelUnlock gives
    /// for the fourth slot, and a hero picker that is not in PVP mode.
    /// </summary>
    bool Slot4ConditionsMet() {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SLOT4UNLOCK))
        {
            return false;
        }

        if(FindObjectOfType<MapHeroWindows>() == null || VillageManager.Instance == null || !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map)) {
            return false;
        }

        if(BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("fourth slot")) {
			return false;
		}

		if (FindObjectOfType<subMenu_HeroPicker> ().IsPVPMode ()) {
			return false;
		}

        return true;
    }

    /// <summary>
    /// Needs only a missing key and a hero summoner menu found through TryGetMenu. It starts only
    /// when forced, since its branch has no NONE alternative.
    /// </summary>
    bool SummonerReviewConditionsMet() {
        if(UserHasConditionalCompletionKey(ConditionalTutType.SUMMONER_REVIEW))
        {
            return false;
        }
        
		menu_HeroSummoner menu = null;
		if (VillageManager.TryGetMenu<menu_HeroSummoner>() == null) {
            return false;
        }

        return true;
    }

    bool HardModeConditionsMet() {
        if (UserHasConditionalCompletionKey(ConditionalTutType.HARDMODE))
        {
            return false;
        }

        // The tutorial battle's ID is read from the GSProperties value named by
        // HARD_MODE_TUTORIAL_BATTLE_PROPERTY. The tutorial can match after that battle is beaten
        // but before HARD_BATTLE_ID_SKEIN_1 is, and only while the map menu is open.
        if (BattleDB.BattleIsBeaten(GSProperties.ByIdAsInt(HARD_MODE_TUTORIAL_BATTLE_PROPERTY)) && !BattleDB.BattleIsBeaten(BattleDB.HARD_BATTLE_ID_SKEIN_1)) {
            return VillageManager.Instance != null && VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map);
        }

        return false;
    }


    bool RankupTutorialConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.RANKUP))
        {
            return false;
        }

        if (GameStateManager.GetGameState() != GameState.Village)
        {
            return false;
        }

        // Tracks the unit with class ID 86, the same class that the skill gem check looks up.
        int repeaterClassId = 86;

        if (BlitzHelper.currentUser.GetUnitByClassID(repeaterClassId) != null)
        {
            Character phred = BlitzHelper.currentUser.GetUnitByClassID(repeaterClassId);
            GSCharacterRankUp rankupData = GSCharacterRankUp.GetRankUpCosts(phred);

            bool tokenRequirementsMet = false;
            if (rankupData != null)
            {
                if (BlitzHelper.currentUser.items.ContainsKey(phred.tokenItemID))
                {
                    // Computes the fraction of required tokens held. For example, 30 tokens
                    // against a tokenQuantity of 25 gives 1.2 and passes, while 20 gives 0.8 and
                    // fails. With no entry for the token item, the flag stays false.
                    float numTokensFraction = (float) BlitzHelper.currentUser.items[phred.tokenItemID] / rankupData.tokenQuantity;
                    if (numTokensFraction >= 1.0f)
                    {
                        tokenRequirementsMet = true;
                    }
                }
            }


            // Without rank-up data the token flag is already false, so the result is false
            // whatever the coin check returns; Int32.MaxValue only gives that call a value.
            int requiredCoins = (rankupData == null) ? System.Int32.MaxValue : rankupData.coinCost;
            bool coinRequirementsMet = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, requiredCoins, false);
            // Both requirements must hold, so a failed coin check clears a met token requirement.
            if (!coinRequirementsMet)
            {
                tokenRequirementsMet = false;
            }

            return tokenRequirementsMet;
        }
        return false;
    }

    /// <summary>
    /// First part of the side-quest chain: it needs the side quests unlock level and the village,
    /// but no earlier part's key.
    /// </summary>
    bool SideQuestPart1StartConditionsMet()
    {
        bool levelReq = BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests");
        if (!levelReq)
            return false;

        bool hasAlreadyShown = UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1START);
        if (hasAlreadyShown)
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        return true;
    }

    bool SideQuestPart1SpeedUpConditionsMet()
    {
        bool levelReq = BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests");
        if (!levelReq)
            return false;
        bool hasAlreadyShown = UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1SPEEDUP);
        if (hasAlreadyShown)
            return false;

        // This part and each later side-quest part require the previous part's completion key, so
        // the parts can only be offered in order.
        bool hasSeenPreviousStep = UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1START);
        if (!hasSeenPreviousStep)
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        menu_SideQuests sideQuestsMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
        if (sideQuestsMenu == null || sideQuestsMenu.questFrames[0].currentUserSideQuest == null)
            return false;
        // If the quest in the first frame has a nonzero complete value, this part is recorded as
        // done without being shown. A missing menu or quest only returns false, which leaves the
        // part open for a later check.
        if (sideQuestsMenu.questFrames[0].currentUserSideQuest.complete != 0)
        {
            AddTutorialKey(ConditionalTutType.SIDEQUEST_PART1SPEEDUP);
            return false;
        }
        return true;
    }

    bool SideQuestPart1CollectConditionsMet()
    {
        bool levelReq = BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests");
        if (!levelReq)
            return false;
        bool hasAlreadyShown = UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1COLLECT);
        if (hasAlreadyShown)
            return false;

        bool hasSeenPreviousStep = UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1SPEEDUP);
        if (!hasSeenPreviousStep)
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        menu_SideQuests sideQuestsMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
        if (sideQuestsMenu == null)
            return false;
        // Unlike the speed-up check, a missing quest here also records this part as done, the same
        // as a nonzero collected value, so the chain can move on to the end part.
        if (sideQuestsMenu.questFrames[0].currentUserSideQuest == null || sideQuestsMenu.questFrames[0].currentUserSideQuest.collected != 0)
        {
            AddTutorialKey(ConditionalTutType.SIDEQUEST_PART1COLLECT);
            return false;
        }
        return true;
    }

    bool SideQuestPart1EndConditionsMet()
    {
        bool levelReq = BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests");
        if (!levelReq)
            return false;
        bool hasAlreadyShown = UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1END);
        if (hasAlreadyShown)
            return false;

        bool hasSeenPreviousStep = UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1COLLECT);
        if (!hasSeenPreviousStep)
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        // The end part matches only while the side quests menu is open.
        return VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_SideQuests);
    }

    bool SideQuestPart2StartConditionsMet()
    {
        bool levelReq = BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests");
        if (!levelReq)
            return false;

        bool hasAlreadyShown = UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART2START);
        if (hasAlreadyShown)
            return false;

        bool hasSeenPreviousStep = UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1END);
        if (!hasSeenPreviousStep)
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        menu_SideQuests sideQuestsMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
        if (sideQuestsMenu == null)
            return false;

        // Part 2 starts only while the side quests menu is showing its quest list screen.
        return sideQuestsMenu.currentState == menu_SideQuests.ScreenState.questList;
    }
}
