/*
 * Runs one scripted tutorial step as a Unity coroutine. DoTutorialStep first applies the step's
 * overlay settings and UI unlocks, then switches on the step's type string to a case that drives
 * menus, battles, story popups and highlights, yielding frame by frame until the player or the
 * game reaches the state that case waits for. Cases share state through manager fields: checkpoint
 * counters, battle stories queued earlier and stamped by a later battle step, a fade-in queued by
 * introBattle and used by the next prefab screen, and a skip flag read by the following prefab
 * screen. Several cases depend on an earlier or later step, so step order matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DB;
using Core;
using UnityEngine;
using UnityEngine.Events;
using I2.Loc;

public partial class IntroTutorialManager : MonoBehaviour
{
	#region Runtime

	/// <summary>
	/// Coroutine for a single step; the caller must run it with StartCoroutine and wait on it to
	/// keep steps in sequence. A case that hits yield break ends the step at once, so any lines
	/// after that point in the case, such as clearing indicators or hiding overlays, do not run for
	/// that step.
	/// </summary>
	IEnumerator DoTutorialStep(TutorialStep step)
	{
		Debug.Log(Core.Str.Build("IntroTutorialManager.DoTutorialStep() ", step.name, " ", step.type));
		// Kept as plain text so the last step started can be inspected after the fact; it is
		// overwritten on every call, before the switch runs.
		debugMostRecentStep = Core.Str.Build(step.name, " ", step.type);
		overlay.SetUseSafeZone(step.useSafeZone);
		// A null array leaves the overlay's current allowed-button set unchanged rather than
		// clearing it, so buttons allowed by an earlier step carry over.
		if (step.allowedUIButtons != null)
		{
			overlay.SetAllowedButtons(step.allowedUIButtons);
		}
		if (step.enabledUITypes != null)
		{
			// Each listed UI type is switched on before the case logic runs, so a case can rely on
			// those elements already being enabled when it starts waiting on them.
			for (int i = 0; i < step.enabledUITypes.Length; i++)
			{
				Singleton<UITutorialStateManager>.Instance.SetEnabled(step.enabledUITypes[i], true, true);
			}
		}

		// Dispatch is by exact, case-sensitive string match; a misspelled type in the tutorial
		// data falls through to the default branch.
		switch (step.type)
		{
			case "preventSleepTimeout":
				// Keeps the device screen awake during long unattended sequences; it stays that
				// way until a later reenableSleepTimeout step restores the system setting.
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
				Debug.Log("Sleep Timeout Disabled");
				break;
			case "reenableSleepTimeout":
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
				Debug.Log("Sleep Timeout Re-enabled");
				break;
			case "enterCheckpoint":
				// checkpointsCleared counts checkpoints entered in this run, and
				// savedIntroProgress is how far a previous run got. Example: saved progress 2, the
				// third checkpoint raises the counter to 3, 2 < 3, so GiveCheckpointKey(3) runs;
				// replaying checkpoint 1 or 2 gives no key.
				checkpointsCleared += 1;
				if (savedIntroProgress < checkpointsCleared)
				{
					GiveCheckpointKey(checkpointsCleared);
				}
				// Marks that the flow is between enterCheckpoint and leaveCheckpoint;
				// leaveCheckpoint clears it.
				inCheckpoint = true;
			break;
			case "leaveCheckpoint":
				inCheckpoint = false;
				// The background is only hidden, not destroyed; introBattle turns it back on
				// later.
				if (background != null)
				{
					if (background.gameObject.activeInHierarchy)
					{
						background.gameObject.SetActive(false);
					}
				}
				// When the run resumes exactly at the saved checkpoint (for example counter 3 and
				// saved progress 3), a mostly opaque black cover (alpha above 0.5) is hidden
				// instead of shown. The first checkpoint is excluded by the greater-than-1 test.
				if (checkpointsCleared > 1 && savedIntroProgress == checkpointsCleared) // Seeing this checkpoint was cleared already, prevent unnecessary blackout
				{
					if (overlay.blackCover.color.a > 0.5f)
					{
						overlay.blackCover.gameObject.SetActive(false);
					}
				}
				break;
			case "selectUserName":
				// Captured by the callback below; the loop polls it once per frame until the name
				// menu reports a change.
				bool nameSelected = false;
				// Both village bars are hidden while the name menu is up and restored only after a
				// name has been chosen.
				VillageManager.Instance.SetTopVisible(false);
				VillageManager.Instance.SetBottomVisible(false);
				VillageManager.Instance.OpenMenu<menu_AccountName>(VillageManager.MenuType.Menu_AccountName, delegate (menu_AccountName menu)
				{
					menu.SetNameChangeCallback(delegate
					{
						nameSelected = true;
					});
				});
				while (!nameSelected)
				{
					yield return null;
				}
				VillageManager.Instance.SetTopVisible(true);
				VillageManager.Instance.SetBottomVisible(true);
				break;
			case "prefab screen":
				// Starts loading the asset bundle only if it isn't loaded yet; a failed lookup
				// just logs a warning, and the wait loop below keeps polling.
				if (!DMBundleUtil.IsAssetsBundleLoaded(step.prefab))
				{
					if (!DMBundleUtil.LoadBundleForAsset(step.prefab))
					{
						Debug.LogWarningFormat("COULD NOT FIND BUNDLE NAME FOR ASSET {0}", step.prefab);
					}
				}
				// This loop has no timeout, so a prefab whose bundle never loads keeps the step
				// waiting indefinitely.
				while (!DMBundleUtil.IsAssetsBundleLoaded(step.prefab))
				{
					yield return null;
				}
				
				// m_wasStepSkipped is read here before it is reset below, so the audio change is
				// told whether the previous prefab screen was skipped, not this one.
				AudioManager.Instance.SetGameState(AudioManager.GameState.INTRO, step.prefab.ToLower(),m_wasStepSkipped);
				
				tutorialPrefabScreen.Setup(step.prefab, step.prefabScale, step.texts, step.prefabTimescale);
				tutorialPrefabScreen.gameObject.SetActive(true);

				// Labels created for this screen are kept in a list so the same step can destroy
				// them after the wait.
				List<UITutorialLabel> myLabels = new List<UITutorialLabel>();

				if (step.labels != null)
				{
					foreach (TutorialLabelData data in step.labels)
					{
						myLabels.Add(UITutorialLabel.StartTutorialLabel(overlay.labelPrefab, overlay.m_FullscreenParent, data));
					}
				}
				overlay.blackCover.gameObject.SetActive(false);

				// clearLoad hides the big loading screen once the prefab screen is set up
				// underneath it.
				if (step.specialAction == "clearLoad")
				{
					Singleton<LoadingManager>.Instance.HideBigLoad(false);
				}
				UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_ButtonSummonHitbox, false, false);

				// shouldFadeIn and queuedFadeInDuration are set at the end of introBattle; the
				// first prefab screen after that battle uses them up, fading the black cover to
				// transparent over the queued duration.
				if (shouldFadeIn)
				{
					shouldFadeIn = false;
					overlay.blackCover.gameObject.SetActive(true);
					yield return overlay.FadeOverlay(0, queuedFadeInDuration);
				}					

				// Real time is taken after any fade-in, so fade time does not count toward the
				// display time checked below.
				float fullyLoadedTime = Time.realtimeSinceStartup;

				m_wasStepSkipped = false;
				// Both durations are multiplied by the global tutorial timescale. Example:
				// duration 4, non-skippable 1, timescale 0.5 means up to 2 s on screen, and the
				// first 0.5 s cannot be skipped.
				yield return SkippableWait(step.duration*TutorialData.Instance.timescale, step.nonSkipableDuration*TutorialData.Instance.timescale);
				
				// A wait that returns early counts as a skip. Example: scaled duration 2 s, real
				// elapsed 1.2 s, so m_wasStepSkipped becomes true and the next prefab screen
				// passes it to the audio manager.
				if (Time.realtimeSinceStartup - fullyLoadedTime < step.duration*TutorialData.Instance.timescale)
				{
					m_wasStepSkipped = true;
				}

				foreach (UITutorialLabel label in myLabels)
				{
					// A null check, because a label may already have been destroyed while the wait
					// ran.
					if (label != null)
					{
						GameObject.Destroy(label.gameObject);
					}
				}

				// blackoutAfter leaves the screen black so the next step can start from black;
				// otherwise the cover is hidden.
				if (step.blackoutAfter)
				{
					overlay.SetOverlayBlack();
					overlay.blackCover.gameObject.SetActive(true);
				}
				else
				{
					overlay.blackCover.gameObject.SetActive(false);
				}
				break;
			case "transition":
				// If the overlay object itself is inactive, the cover is set up black first so the
				// later fade has something to fade from.
				if (!overlay.gameObject.activeSelf)
				{
					overlay.blackCover.gameObject.SetActive(true);
					overlay.SetOverlayBlack();
				}
				tutorialPrefabScreen.gameObject.SetActive(false);
				// The camera is looked up once and cached in sceneCam; introBattle and load_battle
				// read the same field later.
				if (sceneCam == null)
				{
					sceneCam = Camera.main;
				}
				if (sceneCam != null)
				{
					// Disabling and then enabling the camera forces a fresh enable, as the inline
					// comment says.
					sceneCam.enabled = false; // Do it, because sometimes might not get disabled when the map is loaded
					sceneCam.enabled = true;
				}
				else
				{
					Debug.LogError("TutorialManager.DoTutorialStep() In step 'transition' sceneCam is null, is this bad?");
				}
				tutorialPrefabScreen.gameObject.SetActive(false);
				background.gameObject.SetActive(false);
				// Fades the overlay to alpha 0 over half the step duration, scaled by timescale.
				// Example: duration 2, timescale 1 gives a 1 s fade; the cover is turned off only
				// after the fade finishes.
				yield return overlay.FadeOverlay(0, step.duration*0.5f*TutorialData.Instance.timescale);
				overlay.blackCover.gameObject.SetActive(false);
				break;
			case "load_battle":
				// The battle counts as loaded only when a BattleManager instance exists and
				// reports loadingComplete; the check is used once to decide whether to show the
				// loading screen and then polled every frame.
				Func<bool> delegate_battleLoaded = delegate
				{
					return BattleManager.Instance() != null && BattleManager.Instance().loadingComplete;
				};

				tutorialPrefabScreen.gameObject.SetActive(false);
				
				// The big loading screen is requested only when the battle isn't already loaded,
				// so a battle already loaded does not bring the loading screen back.
				if (!delegate_battleLoaded())
				{
					LoadingManager.Instance.ShowBigLoad(null, 0f, null, GameState.Battle, GameMode.Story);
				}
				while (!delegate_battleLoaded())
				{
					yield return null;
				}

				if (sceneCam == null)
				{
					sceneCam = Camera.main;
				}
				if (sceneCam != null)
				{
					sceneCam.enabled = true;
				}
				else
				{
					Debug.LogError("TutorialManager.DoTutorialStep() In step 'load_battle' sceneCam is null, is this bad?");
				}
			break;
			case "introBattle":
				// Both intro battle flags are set before any waiting so other code can see the
				// intro battle has started; blockCharacterSelection stops taps until the step
				// opens them.
				isIntroBattle = true;
				isIntroBattleReady = true;
				tutorialPrefabScreen.UnloadTextures();
				blockCharacterSelection = true;
				overlay.blackCover.gameObject.SetActive(false);

				Singleton<LoadingManager>.Instance.HideBigLoad(false);

				// Waits until the battle reaches wave 1 before limiting the skill bar to the first
				// button.
				yield return WaitForBattleWave(1);

				blockSkillSelection = true;
				BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[0].interactable = true;
				BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[1].interactable = false;

				// One second before the tap prompt appears.
				yield return new WaitForSeconds(1);

				overlay.tapToAttack.SetActive(true);
					ZoopAnimation.StartZoop(overlay.zoopTapToAttack.gameObject, true);

				bool firstTap = false;
				// The lambda sets a local flag; it is removed right after the first tap so later
				// taps no longer affect this step.
				BattleManager.characterTapped tapDelegate = (character) => { firstTap = true; };
				BattleManager.onCharacterTapped += tapDelegate;
				blockCharacterSelection = false;
				while (!firstTap)
				{
					yield return null;
				}
				BattleManager.onCharacterTapped -= tapDelegate;
				overlay.tapToAttack.SetActive(false);

				bool battleOver = false;
				// Subscribed before wave 2 starts, so a battle that ends at any later point is
				// still caught by the wait near the end of this case.
				BattleManager.battleOver battleOverDelegate = delegate { battleOver = true; };
				BattleManager.onBattleOver += battleOverDelegate;
				overlay.tapToAttack.SetActive(false);
				blockCharacterSelection = true;

				yield return WaitForBattleWave(2);

				// Wave 2 teaches the second skill: only button 1 is usable and highlighted, and
				// tutorialSkillSelected is reset so the wait below needs a new selection.
				blockSkillSelection = false;
				BattleUIManager.Instance().skillSelectionPanel.tutorialSkillSelected = false;
				BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[0].interactable = false;
				BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[1].interactable = true;
				CreateGlowAndArrowHighlight(false, BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[1].mIconMask.gameObject, step.tipArrowData);

				// Polls the skill panel's flag every frame until the highlighted skill is picked.
				while (!BattleUIManager.Instance().skillSelectionPanel.tutorialSkillSelected)
				{
					yield return null;
				}

				ClearTutorialIndicators();
				BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[0].interactable = false;
				BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[1].interactable = false;
				
				// After the skill is chosen both skill buttons are locked and arrows point at the
				// enemies until any character tap is reported.
				overlay.SelectEnemiesArrows.SetActive(true);
				bool enemyTap = false;
				// The same delegate variable is reused for a new lambda; the removal below uses
				// this new instance, which matches the subscription.
				tapDelegate = (character) => { enemyTap = true; };
				BattleManager.onCharacterTapped += tapDelegate;
				blockCharacterSelection = false;

				while (!enemyTap)
				{
					yield return null;
				}

				ClearTutorialIndicators();
				BattleManager.onCharacterTapped -= tapDelegate;
				overlay.SelectEnemiesArrows.SetActive(false);

				blockCharacterSelection = false;
				BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[0].interactable = true;

				// The step continues when the battle is over or the skip button was clicked,
				// whichever comes first.
				while (!battleOver && !skipClicked)
				{
					yield return null;
				}
				// Removed so the local flag no longer receives battle-over events after this step.
				BattleManager.onBattleOver -= battleOverDelegate;
				
				overlay.blackCover.gameObject.SetActive(true);
				// Fades to black (alpha 1) over half the scaled duration, the opposite of the
				// transition fade.
				yield return overlay.FadeOverlay(1, step.duration*0.5f*TutorialData.Instance.timescale);

				tutorialPrefabScreen.gameObject.SetActive(true);
				background.gameObject.SetActive(true);
				// Every CanvasRenderer under the skip button is set to alpha 0 before the button
				// is deactivated, so it starts invisible if it is turned on again.
				TransformExtensions.ApplyRecursively(overlay.skipButton.transform, t => { t.GetComponent<CanvasRenderer>().SetAlpha(0f); });
				overlay.skipButton.gameObject.SetActive(false);
				if (sceneCam != null)
				{
					sceneCam.enabled = false;
				}
				else
				{
					Debug.LogError("TutorialManager.DoTutorialStep() In step 'introBattle' sceneCam is null, is this bad?");
				}
				// Queues the fade-in that the next prefab screen step will play, with the same
				// half-duration as the fade-out above.
				shouldFadeIn = true;
				queuedFadeInDuration = step.duration*0.5f*TutorialData.Instance.timescale;
				blockCharacterSelection = false;
				// LoadVillage is started as a separate coroutine and not waited on, so this step
				// ends while the village is still loading; a later waitForVillage step waits for
				// it.
				StartCoroutine(LoadVillage());
			break;
			case "waitForVillage":
				if (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
				{
					// The loading screen is shown here only when not in battle.
					if (GameStateManager.GetGameState() != GameState.Battle)
					{
						Singleton<LoadingManager>.Instance.ShowBigLoad(null, 0f, null, GameState.Village, GameMode.None);
					}
				}
				// Two waits in order: first for the game state to switch to Village, then for the
				// village manager to exist and report ready.
				while (GameStateManager.GetGameState() != GameState.Village)
				{
					yield return null;
				}
				while (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
				{
					yield return null;
				}
				AudioManager.Instance.SetGameState(AudioManager.GameState.VILLAGE, string.Empty, false);
			break;
			case "waitForLevelUp":
				while (isShowingLevelUp == true)
				{
					yield return null;
				}
			break;
			case "queue_battle_speech":
				// The -1 values leave the story's other identifiers unset; the battle ID is filled
				// in by the next battle step, which stamps every queued story.
				DB.StoryDB.BattleStory battleStory = new DB.StoryDB.BattleStory(
					-1,
					-1,
					step.storyGroup,
					step.storySpawnOn,
					-1,
					-1,
					step.story.ToArray()
				);
				queuedBattleStories.Add(battleStory);
			break;
			case "dragKey":
				overlay.specialActionKey.SetActive(true);
				// Without at least one item of that category the step ends at once, before looking
				// for the summoner menu.
				if (BlitzHelper.currentUser.GetItemCategoryCount((int) ItemRow.BUNDLE_HERO_FALCON) <= 0)
				{
					yield break;
				}
				menu_HeroSummoner heroSummonMenu = null;
				// Polls every frame for the summoner menu with no timeout, so the step waits until
				// the menu opens.
				while (heroSummonMenu == null)
				{
					heroSummonMenu = VillageManager.TryGetMenu<menu_HeroSummoner>();
					yield return null;
				}
				heroSummonMenu.DoTutorialWaitForDrag(true);
				// The requirement map holds a single entry, 201 mapped to 1, and is checked with
				// HasItems on each frame.
				Dictionary<int, int> requirements = new Dictionary<int, int> { {201, 1} };
				while (heroSummonMenu.isDoingTutorialDrag == true && heroSummonMenu != null)
				{
					// The step ends early if the summoner menu closes or the required item is gone
					// before the drag finishes.
					if (VillageManager.TryGetMenu<menu_HeroSummoner>() == null || BlitzHelper.currentUser.HasItems(requirements) == false)
					{
						yield break;
					}
					yield return null;
				}

				overlay.specialActionKey.SetActive(false);
				break;
			case "dragKey2":
				overlay.specialActionKey2.SetActive(true);
				menu_HeroSummoner heroSummonMenu2 = null;
				while (heroSummonMenu2 == null)
				{
					heroSummonMenu2 = VillageManager.Instance.GetMenu<menu_HeroSummoner>(VillageManager.MenuType.Menu_HeroSummoner);
					yield return null;
				}
				// Unlike dragKey, this variant fetches the menu through
				// VillageManager.Instance.GetMenu and runs the drag with false, and it has no item
				// check or early exit.
				heroSummonMenu2.isTutorialCentuar = true;
				heroSummonMenu2.DoTutorialWaitForDrag(false);
				while (heroSummonMenu2.isDoingTutorialDrag == true)
				{
					yield return null;
				}
				overlay.specialActionKey2.SetActive(false);
				break;
			case "speech":
				// Speech waits for any loading screen to finish so the popup is not shown under
				// it.
				while ((Singleton<LoadingManager>.Instance != null && Singleton<LoadingManager>.Instance.IsLoading()))
				{
					yield return null;
				}

				tutorialPrefabScreen.gameObject.SetActive(false);

				// All six identifiers are -1, so this story is bound to no battle and is shown
				// directly from the step's lines.
				DB.StoryDB.BattleStory s = new DB.StoryDB.BattleStory(
					-1,
					-1,
					-1,
					-1,
					-1,
					-1,
					step.story.ToArray()
				);

                // Only the step with this exact name enables the village camera before its
                // dialogue.
                if ( step.name == "Story_VillageIntro00" )
                {
                    VillageManager.Instance.EnableVillageCamera();
                }

                // Without a special action the step waits for the popup's completion callback;
                // with one, the popup uses the overload taking a bool, the special action runs to
                // completion, and then the popup is closed.
                if (string.IsNullOrEmpty(step.specialAction))
                {
                    bool storyCompleted = false;
                    PopupManager.Instance().NewStoryPopup(s, () => { storyCompleted = true; }, step.hideBattleUI);
                    while (!storyCompleted)
                    {
                        yield return null;
                    }
                }else
                {
                    PopupManager.Instance().NewStoryPopup(s, true, step.hideBattleUI);

	                yield return StartCoroutine(SpecialAction(step));
                    PopupManager.Instance().CloseStoryPopup();
                }
			break;
			case "WaitForFirstCutscene":
                bool cutscenePlaying = false;
				// When no village world-map story is returned, cutscenePlaying stays false and the
				// step finishes immediately.
				DB.StoryDB.BattleStory episodeOneCutsceneStoryLine = StoryDB.CheckForVillageStory(StoryDB.storyType.villageWorldMap);
				if (episodeOneCutsceneStoryLine != null)
				{
					cutscenePlaying = true;
					PopupManager.Instance().NewStoryPopup(episodeOneCutsceneStoryLine, () =>
					{
						cutscenePlaying = false;
					}, true);
				}

				while (cutscenePlaying)
				{
					yield return null;
				}
				break;
			case "giveFirstDefeatPotions":
				overlay.specialActionDefeatPotions.SetActive(true);
				ZoopAnimation.StartZoop(overlay.zoopDefeatPotions.gameObject, true);
				// The reward animation plays for 3.3 s of game time before it is hidden and the
				// server message is sent.
				yield return new WaitForSeconds(3.3f);
				overlay.specialActionDefeatPotions.SetActive(false);
				ServerManager.Instance.SendMSG_villageCraft(38, "tut first defeat", -10, null, 1);
				break;
			case "waitForAction":
				tutorialPrefabScreen.gameObject.SetActive(false);

				// Three object names also unlock a matching village button so the highlighted
				// object can be pressed; the object is then found by name in the scene.
				if (!string.IsNullOrEmpty(step.glowFocus))
				{
					if (step.glowFocus == "Butt_World")
					{
						UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonWorld);
					}
					if (step.glowFocus == "Heroes")
					{
						UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonHeroes);
					}
					if (step.glowFocus == "Butt_Shop")
					{
						UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonShop);
					}

					GameObject gobj = GameObject.Find(step.glowFocus);

					if (gobj != null)
					{
						CreateGlowAndArrowHighlight(step.showGlow, gobj, step.tipArrowData);
					}
					else
					{
						// A missing object only logs an error; the special action below still
						// runs, without a highlight.
						Debug.LogError("[TUTORIAL ERROR] Gameobject not found for tutorial step: " + step.id + " glowfocus object: " + step.glowFocus);
					}
				}

				// The step lasts as long as the SpecialAction coroutine, and indicators are
				// cleared afterwards.
				yield return StartCoroutine(SpecialAction(step));

				ClearTutorialIndicators();
			break;
			case "summon":
				menu_HeroSummoner summonHero = null;
				// Counts down by frame time; after about 3 s without the summoner menu the key
				// overlay is hidden and the step ends without summoning.
				float timeChecked = 3f;	// if you can't get the menu in this amount of time, abort
				while (summonHero == null)
				{
					summonHero = VillageManager.TryGetMenu<menu_HeroSummoner>();
					timeChecked -= Time.deltaTime;
					if (timeChecked < 0)
					{
						overlay.specialActionKey.SetActive(false);
						yield break;
					}
					yield return null;
				}
				this.tutorialPrefabScreen.gameObject.SetActive(false);
				summonHero.SummonHero(step.character, step.heroPieceQuantity, string.Empty);
				// Waits 5 s of game time for the summon to play before the class is added to
				// availableClasses.
				yield return new WaitForSeconds(5);
				availableClasses.Add(step.character.classID);
				break;
			case "summonReal":
				Debug.LogWarning("summoning");
				// Waits with no timeout until the user owns a unit of class 41, then holds for
				// step.duration, which is not multiplied by the tutorial timescale here.
				while (BlitzHelper.currentUser.GetUnitByClassID(41) == null)
				{
					yield return null;
				}
				yield return new WaitForSeconds(step.duration);
				break;
			case "WaitForSummonerClose":
				subMenu_SummonResult summonResult = null;
				// Looks for the result submenu for at most about 0.5 s. If none is found,
				// summonResult stays null, the next loop is skipped and the summoner closes at
				// once.
				float backTimer = 0.5f;
					while (summonResult == null && backTimer >= 0)
					{
						summonResult = FindObjectOfType<subMenu_SummonResult>();
						backTimer -= Time.deltaTime;
						yield return null;
					}
				// The back button is enabled so the player can dismiss the result screen; the step
				// waits until it is gone or inactive.
				UIStateHelper_SetActiveForStep(UITutorialType.Back_Button);
					while (summonResult != null && summonResult.gameObject.activeInHierarchy)
					{
						yield return null;
					}
				VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroSummoner);
				// The summon hitbox is disabled again after the summoner closes, as the prefab
				// screen case also does.
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonSummonHitbox, false, false);
				break;
			case "leaveSummoner":
				tutorialPrefabScreen.gameObject.SetActive(false);
				VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroSummoner);
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonSummonHitbox, false, false);
				// The leave steps close their menu and then wait the scaled duration with no
				// non-skippable part, so the player can skip at once.
				yield return SkippableWait(step.duration*TutorialData.Instance.timescale, 0f);
				break;
			case "leaveMap":
				tutorialPrefabScreen.gameObject.SetActive(false);
				VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_Map);
				yield return SkippableWait(step.duration*TutorialData.Instance.timescale, 0f);
				break;
			case "leaveHeroCollection":
				tutorialPrefabScreen.gameObject.SetActive(false);
				PopupManager.Instance().CloseStoryPopup();
				VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
				yield return SkippableWait(step.duration*TutorialData.Instance.timescale, 0f);
				break;
			case "battle":
				// Starts the loading screen toward a Story battle and waits for its fade, so the
				// changes below happen behind it.
				Singleton<LoadingManager>.Instance.ShowBigLoad(null, -1f, null, GameState.Battle, GameMode.Story);
				while (Singleton<LoadingManager>.Instance.isFading)
				{
					yield return null;
				}

				tutorialPrefabScreen.gameObject.SetActive(false);
				PopupManager.Instance().CloseStoryPopup();
				background.gameObject.SetActive(false);

				BattleInitData.SetMap(step.mapID);
				BattleInitData.SetBattleID(step.battleID);
				// The battle ID indexes GetAllBattles directly; the battle record supplies the
				// level name and zone used for display.
				BattleDB.BattleDBItem battleProps = BattleDB.GetAllBattles()[step.battleID];
				BattleInitData.levelName = battleProps.localizedDisplayName;
				BattleInitData.areaName = BattleDB.s_BattleZones[battleProps.zoneID].localizedName;

                // Every story queued by earlier queue_battle_speech steps is tied to this battle
                // here.
                foreach (DB.StoryDB.BattleStory story in queuedBattleStories)
                {
                    story.battleID = step.battleID;
                }

                // With the hero picker the already chosen heroes are filtered to the step's class;
                // otherwise the team is rebuilt from all of the user's units of that class.
                if (step.useHeroPicker)
				{
					BattleInitData.heroes = BattleInitData.heroes.Where(c => c.classID == step.character.classID).ToList();
				}
				else
				{
					var characters = BlitzHelper.currentUser.units.Values.Where(c => c.classID == step.character.classID);
					BattleInitData.heroes = characters.ToList();
				}

				List<Character[]> enemiesList = new List<Character[]>();
				// Each enemy group for the battle becomes one array, in the order the dictionary
				// returns them.
				foreach (KeyValuePair<int, List<Character>> enemies in GSBattleEnemy.GetBattleEnemies(step.battleID))
				{
					enemiesList.Add(enemies.Value.ToArray());
				}

				BattleInitData.enemies = enemiesList;

				// Each hero takes the key of a server unit with the same class; as the inner loop
				// does not stop, the last match wins. Heroes with no match get 0, -1, -2 and so
				// on, since the post-decrement assigns the value first.
				int fakeUnitID = 0;
				foreach (Character c in BattleInitData.heroes)
				{
					bool foundMatchingUnit = false;
					foreach (KeyValuePair<int, Character> serverUnit in BlitzHelper.currentUser.units)
					{
						if (c.classID == serverUnit.Value.classID)
						{
							c.unitID = serverUnit.Key;
							foundMatchingUnit = true;
						}
					}
					if (!foundMatchingUnit)
					{
						c.unitID = fakeUnitID--;
					}
				}

				// Writes the auto-battle preference as off before the battle starts, as the inline
				// comment says.
				PlayerPrefs.SetInt("BattleOptions_AutoBattle", 0); // Forcing manual mode for tutorial

				// Enters the battle only when not already in one, then waits for the transition
				// either way.
				if (GameStateManager.GetGameState() != GameState.Battle)
				{
					PreBattleClearManager.Instance.EnterBattle();
				}
				while (PreBattleClearManager.Instance.IsTransitioning())
				{
					yield return null;
				}

				Core.TimeScaleManager.SetBaseTimeScale(1.0f);

				// delayStart is true only for the delayEnemies action; a later startWave step
				// clears it.
				BattleManager.Instance().delayStart = step.specialAction == "delayEnemies"; 
				BattleManager.Instance().isTutorialBattle = true;

				// Battle 105 runs a scripted sequence; every wait here also checks
				// CombatHelper_IsBattleScene, so leaving the battle scene ends the waits instead
				// of holding the step.
				if (battleProps.ID == 105)
				{
					// Dialogue is switched off while the battle is authenticated and the skill
					// panel comes up, then switched back on.
					DialogueManager.s_Enabled = false;
					BattleStart.BattleStartAuthentication(step.battleID, BattleInitData.heroes.Select(c => c.unitID).ToList(), null);

					while (BattleUIManager.Instance().skillSelectionPanel.isActiveAndEnabled == false && CombatHelper_IsBattleScene() == true)
					{
						yield return null;
					}

					// Hero crits are disabled and the forced friendship chance is set to 0 before
					// the waves begin.
					CombatHelper_DisableHeroCrits();
					CombatHelper_SetForcedHeroFriendshipChance(0);
					DialogueManager.s_Enabled = true;

					yield return WaitForBattleWave(2);
					yield return new WaitForSeconds(0.2f);
					while(PopupManager.Instance().IsPopupActive() && CombatHelper_IsBattleScene() == true)
					{
						yield return null;
					}

					// Waits for a Runicus turn, then for wave 1 or later; tutorialTrueStrike is
					// raised and holds until that turn ends.
					while(BattleManager.Instance().characterTurnManager.activeCharacter.character.classID != (int)EntityInfoID.Runicus && CombatHelper_IsBattleScene() == true)
					{
						yield return null;
					}

					while(BattleManager.Instance().currentWave < 1 && CombatHelper_IsBattleScene() == true)
					{
						Debug.LogWarning("starting group: " + BattleManager.Instance().currentWave);
						yield return null;
					}
					
					yield return new WaitForSeconds(0.1f);
					tutorialTrueStrike = true;
					
					while(BattleManager.Instance().characterTurnManager.activeCharacter.character.classID == (int)EntityInfoID.Runicus &&  CombatHelper_IsBattleScene() == true)
					{
						yield return null;
					}
					Debug.LogWarning("step ended");
				}

				if (battleProps.ID == 106)
				{
					while(BattleUIManager.Instance().skillSelectionPanel.isActiveAndEnabled == false && CombatHelper_IsBattleScene() == true)
					{
						yield return null;
					}

					// Each analytics call reports a label with a numeric step code as they appear
					// here.
					AnalyticsManager.Instance.DoTutorialStep("battle 106, wave 1", 101061);

					CombatHelper_DisableHeroCrits();
					CombatHelper_SetForcedHeroFriendshipChance(0.0f);

					hideAutoSkillDescription = true;

					while(BattleManager.Instance().characterTurnManager.activeCharacter.character.classID != (int)EntityInfoID.Kenzen && CombatHelper_IsBattleScene() == true)
					{
						yield return null;
					}
					
					// Focuses a fixed screen region and forces selection of skill 1 with a
					// localized prompt, then asks for a tap at a fixed position.
					overlay.Focus(new Vector2(183.5f, 63f), Vector2.zero, Vector2.zero, Vector2.one * 0.5f, Vector3.one * 2.5f);
					
					yield return Battle_ForceSkillSelect(1, ScriptLocalization.TXT_SCRIPTS_Tutorial_UseYourHeal, string.Empty);

					overlay.HideFocus();
					yield return Battle_TapToAttackWait(new Vector2(-767f, 291f), ScriptLocalization.TXT_SCRIPTS_Tutorial_HealNatalia, 183, 183);

					overlay.tapToAttack.SetActive(false);
					yield return new WaitForSeconds(3);

					hideAutoSkillDescription = false;
					// After the heal prompt the second skill button's greyscale is removed.
					BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[1].GetComponentInChildren<UIDesaturater>().SetGreyscaled(false);
					AnalyticsManager.Instance.DoTutorialStep("battle 106, wave 2", 101062);
					
					while(BattleManager.Instance().currentWave < 2 && CombatHelper_IsBattleScene() == true)
					{
						yield return null;
					}
					
					yield return new WaitForSeconds(6);
					
					// After wave 2 plus 6 s, waits for the heroes' turn to end.
					while(BattleManager.Instance().isHeroesTurn == true && CombatHelper_IsBattleScene() == true)
					{
						yield return null;
					}
					
					// First waits for a Templar to be on the player side, then until none has more
					// than 8 hp. Example: hp 12 keeps waiting; hp 8 moves on and the friendship
					// chance is forced to 1.0.
					while(BattleManager.Instance().characterManager.getChars(BattleCharacter.EntitySide.PLAYER).Any(bc => bc.character.classID == (int)EntityInfoID.Templar) == false && CombatHelper_IsBattleScene() == true)
					{
						yield return null;
					}

					AnalyticsManager.Instance.DoTutorialStep("battle 106, wave 3", 101063);

					while(BattleManager.Instance().characterManager.getChars(BattleCharacter.EntitySide.PLAYER).Any(bc => bc.character.classID == (int)EntityInfoID.Templar && bc.character.hp > 8) && CombatHelper_IsBattleScene() == true)
					{
						yield return null;
					}
					
					CombatHelper_SetForcedHeroFriendshipChance(1.0f);
				}

				// Battle 107 only reports analytics as waves 1 and 2 are reached; it does not
				// change the battle.
				if (battleProps.ID == 107)
				{
					AnalyticsManager.Instance.DoTutorialStep("battle 107, wave 1", 101071);
					while (BattleManager.Instance().currentWave < 1 && CombatHelper_IsBattleScene() == true)
					{
						yield return null;
					}

					AnalyticsManager.Instance.DoTutorialStep("battle 107, wave 2", 101072);
					while (BattleManager.Instance().currentWave < 2 && CombatHelper_IsBattleScene() == true)
					{
						yield return null;
					}

					AnalyticsManager.Instance.DoTutorialStep("battle 107, wave 3", 101073);
				}

				if (battleProps.ID == 203)
				{
					// Battle 203 enables the combat options UI and waits for the skill panel.
					UITutorialStateManager.Instance.SetEnabled(UITutorialType.Combat_Options, true, true);
				
					while (BattleUIManager.Instance().skillSelectionPanel.isActiveAndEnabled == false && CombatHelper_IsBattleScene() == true)
					{
						yield return null;
					}
				}

				// Every battle waits for the battle to end here, after any scripted part, with no
				// battle-scene check.
				while(BattleManager.IsBattleOver() == false)
				{
					yield return null;
				}
				
				// float.MinValue is written once the battle ends, replacing the 0 or 1.0 set
				// above.
				CombatHelper_SetForcedHeroFriendshipChance(float.MinValue);
				
				break;
			case "startWave":
				// Clears the delay set when the battle step had delayEnemies; the manager is found
				// by type, not through Instance().
				FindObjectOfType<BattleManager>().delayStart = false;
				PopupManager.Instance().CloseStoryPopup();
				break;
			case "hideSpeech":
				PopupManager.Instance().CloseStoryPopup();
				break;
			case "tracking":
				// Sends the step's specialAction text and stepNumber directly as the analytics
				// event.
				AnalyticsManager.Instance.DoTutorialStep(step.specialAction, step.stepNumber);
				break;
			case "rankupTutorial":
				if(introTutorialCamera != null)
					GameObject.Destroy(introTutorialCamera.gameObject);

				// Opens the hero collection on the user's Byrok unit; GetUnitByClassID is used
				// without a null check.
				VillageManager.Instance.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, delegate (menu_HeroCollections menu)
				{
					menu.Setup(true, BlitzHelper.currentUser.GetUnitByClassID((int)EntityInfoID.Byrok).unitID);					
				});

				menu_HeroCollections collectionMenu = null;
				while (collectionMenu == null)
				{
					collectionMenu = VillageManager.TryGetMenu<menu_HeroCollections>();
					yield return null;
				}
				
				// Only the rank-up button stays usable while it is highlighted; the step waits for
				// the static rankupTutDone flag, then 5 s.
				UITutorialType[] allowedButtons = new [] { UITutorialType.Village_HeroRankupButton};
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_HeroRankupButton, true, true);
				overlay.SetAllowedButtons(allowedButtons);
				
				CreateGlowAndArrowHighlight(true, collectionMenu.m_ButtonRankup.gameObject, step.tipArrowData);

				while (menu_HeroCollections.rankupTutDone == false)
				{
					yield return null;
				}

				ClearTutorialIndicators();

				yield return new WaitForSeconds(5);
				overlay.ClearUITutorialRequiredTarget();
				break;
			case "ARENASTART_unlockArenaButton":
				yield return new WaitForSeconds(0.1f);

				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonArena, true, true);
				// The arena button is deactivated and scaled to half before the zoop animation is
				// started on it.
				VillageManager.Instance.m_ButtonArena.gameObject.SetActive(false);
				VillageManager.Instance.m_ButtonArena.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
				ZoopAnimation.StartZoop(VillageManager.Instance.m_ButtonArena.gameObject, true);

				yield return new WaitForSeconds(0.5f);
				break;
			case "ARENASTART_forceClickArena":
				List<int> pvpHeroes = new List<int>();
				// Fills each saved PvP slot. An unowned saved ID is replaced by the unchosen unit
				// with the highest displayPower. Example: units A 100, B 300, C 200: slot 0 takes
				// A, then B because 300 > 100, and skips C because 300 >= 200; slot 1, with B
				// taken, gets C.
				for (int pvpHeroIndex = 0; pvpHeroIndex < subMenu_HeroPicker.MAX_SELECTABLE_UNITS; pvpHeroIndex++)
				{
					int pvpHeroID = PlayerPrefs.GetInt(string.Format(SubMenu_PvpTeamSelect.REMEMBER_SELECTED_UNIT_KEY, pvpHeroIndex), subMenu_HeroPicker.INVALID_ID);
					if(!BlitzHelper.currentUser.units.ContainsKey(pvpHeroID))
					{
						foreach(Character c in BlitzHelper.currentUser.units.Values)
						{
							if(pvpHeroes.Contains(c.unitID))
							{
								continue;
							}

							// A candidate is taken only if the current choice is not owned yet or
							// is weaker than it; ties keep the earlier unit.
							if(BlitzHelper.currentUser.units.ContainsKey(pvpHeroID) && BlitzHelper.currentUser.units[pvpHeroID].displayPower >= c.displayPower)
							{
								continue;
							}
							pvpHeroID = c.unitID;
						}
						// The chosen ID is written back so the team select screen reads it; if
						// every unit was already chosen, the unowned value is written back as it
						// was.
						PlayerPrefs.SetInt(string.Format(SubMenu_PvpTeamSelect.REMEMBER_SELECTED_UNIT_KEY, pvpHeroIndex), pvpHeroID);
					}
					pvpHeroes.Add(pvpHeroID);
				}

				UITutorialType[] allowedButtons2 = new [] { UITutorialType.Village_ButtonArena};
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonArena, true, true);
				overlay.SetAllowedButtons(allowedButtons2);
				
				CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonArena.gameObject, step.tipArrowData);
				
				menu_Pvp pvpMenu = null;
				while (pvpMenu == null)
				{
					pvpMenu = VillageManager.TryGetMenu<menu_Pvp>();
					yield return null;
				}
				
				ClearTutorialIndicators();
				overlay.ClearUITutorialRequiredTarget();
				break;
			case "ARENASTART_forceClickFight":
				menu_Pvp pvpMenu2 = null;
				// Gives up after about 2 s without the PvP menu, before any highlight is shown.
				float pvpMenu2Timer = 2f;
				while (pvpMenu2 == null)
				{
					pvpMenu2 = VillageManager.TryGetMenu<menu_Pvp>();
					pvpMenu2Timer -= Time.deltaTime;
					if (pvpMenu2Timer < 0)
					{
						yield break;
					}
					yield return null;
				}
				
				UITutorialType[] allowedButtons3 = new [] { UITutorialType.Arena_Fight};
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Arena_Fight, true, true);
				overlay.SetAllowedButtons(allowedButtons3);
				
				CreateGlowAndArrowHighlight(true, pvpMenu2.fightButton.gameObject, step.tipArrowData);

				// Clicking fight is detected by the versus menu appearing, not by a button
				// callback.
				menu_PvpVersusMenu versusMenu = null;
				while (versusMenu == null)
				{
					versusMenu = VillageManager.TryGetMenu<menu_PvpVersusMenu>();
					yield return null;
				}
				
				ClearTutorialIndicators();
				overlay.ClearUITutorialRequiredTarget();
				break;
			case "ARENASTART_forceClickTeamSelectFight":
				SubMenu_PvpTeamSelect teamSelectMenu = null;
				while (teamSelectMenu == null)
				{
					teamSelectMenu = FindObjectOfType<SubMenu_PvpTeamSelect>();
					yield return null;
				}
				
				UITutorialType[] allowedButtons4 = new [] { UITutorialType.Arena_Fight};
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Arena_Fight, true, true);
				overlay.SetAllowedButtons(allowedButtons4);
				
				CreateGlowAndArrowHighlight(true, teamSelectMenu.m_StartGameButton.gameObject, step.tipArrowData);
				// Uses the battle options key to keep auto-battle off for the arena fight.
				PlayerPrefs.SetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, 0);

				while (GameStateManager.GetGameState() != GameState.Battle)
				{
					yield return null;
				}
				
				ClearTutorialIndicators();
				overlay.ClearUITutorialRequiredTarget();
				// Holds 3 s into the battle before the step ends.
				yield return new WaitForSeconds(3);
				break;
			case "ARENASTART_storyBattle":
				var tutorialDataType = new DB.StoryDB.BattleStory(-1, -1, -1, -1, -1, -1, step.story.ToArray());
				bool forceStoryCompleted = false;
				PopupManager.Instance().NewStoryPopup(tutorialDataType, () => { forceStoryCompleted = true; }, true);
				while (!forceStoryCompleted)
				{
					yield return null;
				}
			break;
			case "ARENASTART_battleEnd":
                // Outside a battle the step ends at once; inside, it waits until wave 1 or until
                // the battle is left, then 1.5 s.
                if (GameStateManager.GetGameState() == GameState.Battle)
				{
					while(GameStateManager.GetGameState() == GameState.Battle && BattleManager.Instance().currentWave != 1)
					{
						yield return null;
					}

					yield return new WaitForSeconds(1.5f);
				}

				break;
			case "ARENASTART_storyBattleEnd":
				var tutorialDataType2 = new DB.StoryDB.BattleStory(-1, -1, -1, -1, -1, -1, step.story.ToArray());
				bool postBattleForceStoryCompleted = false;
				PopupManager.Instance().NewStoryPopup(tutorialDataType2, () => { postBattleForceStoryCompleted = true; }, true);
				while (!postBattleForceStoryCompleted)
				{
					yield return null;
				}
				overlay.ClearUITutorialRequiredTarget();
			break;
			case "POSTARENA_OpenPvpAnimTrophy":
				while(VillageManager.Instance == null || VillageManager.Instance.IsReady() == false)
				{
					yield return null;
				}

				menu_Pvp pvpMenu3 = null;
				// Looks for an open PvP menu for at most about 0.5 s, opens it if none was found,
				// then polls with no timeout until it appears.
				float pvpMenu3Timer = 0.5f;
				while (pvpMenu3 == null && pvpMenu3Timer > 0)
				{
					pvpMenu3Timer -= Time.deltaTime;
					pvpMenu3 = VillageManager.TryGetMenu<menu_Pvp>();
					yield return null;
				}
				
				if(pvpMenu3 == null)
				{
					VillageManager.Instance.OpenMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, delegate(menu_Pvp menu) { menu.Setup(); });
				}
				
				while (pvpMenu3 == null)
				{
					pvpMenu3 = VillageManager.TryGetMenu<menu_Pvp>();
					yield return null;
				}		

				yield return new WaitForSeconds(0.6f);
			break;
			case "Wait_HeroPickSkill":
				subMenu_HeroSkills skillMenu = null;
				while (skillMenu == null)
				{
					skillMenu = FindObjectOfType<subMenu_HeroSkills>();
					yield return null;
				}
				
				// The named skill is unlocked first so a levelable list item exists to highlight.
				skillMenu.TutorialUnlockSpecificSkill("protector 01");
				
				UITutorialType[] allowedButtons5 = new [] { UITutorialType.HeroMenu_SkillListItem};
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.HeroMenu_SkillListItem, true, true);
				overlay.SetAllowedButtons(allowedButtons5);
				CreateGlowAndArrowHighlight(true, skillMenu.GetLevelableSkillListItem().gameObject, step.tipArrowData);

				SkillInfoPopup skillInfoPopup = null;
				// The step completes when the skill info popup opens; the next step reuses it.
				while (skillInfoPopup == null)
				{
					skillInfoPopup = FindObjectOfType<SkillInfoPopup>();
					yield return null;
				}
				break;
			case "Wait_HeroUpgradeSkill":
				SkillInfoPopup upgradePopup = null;
				while (upgradePopup == null)
				{
					upgradePopup = FindObjectOfType<SkillInfoPopup>();
					yield return null;
				}

				// If the upgrade cannot be paid for, indicators are cleared and the step ends
				// without a prompt.
				if (upgradePopup.TutorialCanAffordUpgrade() == false)
				{
					ClearTutorialIndicators();
					overlay.ClearUITutorialRequiredTarget();
					yield break;
				}

				UITutorialType[] allowedButtons6 = new [] { UITutorialType.HeroMenu_SkillUpradeButton};
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.HeroMenu_SkillUpradeButton, true, true);
				overlay.SetAllowedButtons(allowedButtons6);
				CreateGlowAndArrowHighlight(true, upgradePopup.m_Button.gameObject, step.tipArrowData);
				while (upgradePopup.tutSkillIsUpgraded == false)
				{
					yield return null;
				}
				ClearTutorialIndicators();

				yield return new WaitForSeconds(1.5f);
				overlay.ClearUITutorialRequiredTarget();
				break;
			case "PRECAER_ShowWheel":
				while(VillageManager.Instance == null || VillageManager.Instance.IsReady() == false)
				{
					yield return null;
				}
				
				menu_Map mapMenu = null;
				while (mapMenu == null)
				{
					mapMenu = VillageManager.TryGetMenu<menu_Map>();
					yield return null;
				}
				
				overlay.overlayButtonPressed = false;
				overlay.overlayButton.gameObject.SetActive(true);
				overlay.specialActionPropertyWheel.SetActive(true);

				// Half-transparent black cover behind the property wheel; the step waits for the
				// full-screen overlay button to be pressed.
				overlay.blackCover.color = new Color(0, 0, 0, 0.5f);
				overlay.blackCover.gameObject.SetActive(true);
				overlay.specialActionPropertyWheel.SetActive(true);

				while (!overlay.overlayButtonPressed)
				{
					yield return null;
				}
				overlay.blackCover.gameObject.SetActive(false);
				overlay.overlayButton.gameObject.SetActive(false);
				overlay.specialActionPropertyWheel.SetActive(false);
				break;
			case "PRECAER_ClickProperties":
				while(VillageManager.Instance == null || VillageManager.Instance.IsReady() == false)
				{
					yield return null;
				}
				
				subMenu_HeroPicker heroPickerMenu = null;
				while (heroPickerMenu == null)
				{
					heroPickerMenu = FindObjectOfType<subMenu_HeroPicker>();
					yield return null;
				}
				
				overlay.arrowGeneral.gameObject.SetActive(true);
				overlay.arrowGeneralTextBox.gameObject.SetActive(false);

				// Anchors the arrow to the top-right corner with a fixed offset and rotates its
				// parent; both are reset to zero rotation and hidden at the end of the step.
				overlay.arrowGeneral.anchorMin = new Vector2(1, 1);
				overlay.arrowGeneral.anchorMax = new Vector2(1, 1);
				overlay.arrowGeneral.pivot = new Vector2(1, 1);					
				overlay.arrowGeneral.anchoredPosition = new Vector2(-297, -81);
				overlay.arrowParent.eulerAngles = new Vector3(1, 1, 133.14f);
				PointText(ScriptLocalization.Tutorial_PROPERTIES_CheckOutProperties.ToUpper(), new Vector2(0, -104));
				
				overlay.Focus(new Vector2(1263+60, 387), new Vector2(1, 1), new Vector2(1, 1), new Vector2(1, 1), new Vector3(3.6f, 1, 1));
				
				overlay.overlayButtonPressed = false;
				
				UITutorialType[] allowedButtons8 = new [] { UITutorialType.Village_MapPropertyButton};
				overlay.SetAllowedButtons(allowedButtons8);
				
				// Polls each frame for an object named PropertyToolTip; it is hidden as soon as it
				// appears, which ends the prompt.
				while (GameObject.Find("PropertyToolTip") == null)
				{
					yield return null;
				}
				GameObject.Find("PropertyToolTip").SetActive(false);

				PopupManager.Instance().CloseStoryPopup();
				yield return new WaitForSeconds(0.15f);

				overlay.HideFocus();
				overlay.ClearUITutorialRequiredTarget();
				overlay.overlayButton.gameObject.SetActive(false);
				overlay.arrowParent.eulerAngles = new Vector3(0, 0, 0);
				overlay.arrowGeneral.gameObject.SetActive(false);
				break;
			case "HARDMODE_OpenAndScrollMap":
				while(VillageManager.Instance == null || VillageManager.Instance.IsReady() == false)
				{
					yield return null;
				}

				// freeMapControl stays on until HARDMODE_WaitClickHard turns it off, so the map
				// can be scrolled between these steps.
				freeMapControl = true;
				
				// Both saved selections are reset to 0 so the map opens at the first location and
				// mission, matching the SetLocation and SetMission calls below.
				BlitzPlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, 0);
				BlitzPlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, 0);

				menu_Map mapMenu2 = null;
				VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Map);
				
				while (mapMenu2 == null)
				{
					mapMenu2 = VillageManager.TryGetMenu<menu_Map>();
					yield return null;
				}

				mapMenu2.SetLocation(0);
				mapMenu2.SetMission(0);
				
				yield return new WaitForSeconds(0.1f);
				break;
			case "HARDMODE_WaitClickHard":
				menu_Map mapMenu3 = null;
				overlay.overlayButtonPressed = false;
				
				UITutorialType[] allowedButtons9 = new [] { UITutorialType.Village_MapHardMode};
				overlay.SetAllowedButtons(allowedButtons9);
				
				overlay.Focus(new Vector2(101, 368), new Vector2(1, 1), new Vector2(1, 1), new Vector2(1, 1), Vector3.one);

				VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Map);

				while (mapMenu3 == null)
				{
					mapMenu3 = VillageManager.TryGetMenu<menu_Map>();
					yield return null;
				}

				overlay.arrowGeneral.gameObject.SetActive(true);
				overlay.arrowGeneralTextBox.gameObject.SetActive(false);

				overlay.arrowGeneral.anchorMin = new Vector2(1, 1);
				overlay.arrowGeneral.anchorMax = new Vector2(1, 1);
				overlay.arrowGeneral.pivot = new Vector2(1, 1);					
				overlay.arrowGeneral.anchoredPosition = new Vector2(-537, -167);
				// This case rotates arrowGeneral itself rather than arrowParent, and resets it to
				// zero at the end.
				overlay.arrowGeneral.eulerAngles = new Vector3(1, 1, 133.14f);

				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapHardMode, true, true);
				
				DB.StoryDB.BattleStory mapUINeedExpaining = new DB.StoryDB.BattleStory(-1, -1, -1, -1, -1, -1, step.story.ToArray());
				PopupManager.Instance().NewStoryPopup(mapUINeedExpaining, false, true);					
				
				// Waits until the static selected difficulty equals the hard-mode code.
				while (menu_Map.s_SelectedDifficulty != (int)menu_Map.DifficultyReturnCode.DIFFICULTY_HARD)
				{
					yield return null;
				}

				overlay.HideFocus();
				overlay.ClearUITutorialRequiredTarget();
				overlay.overlayButton.gameObject.SetActive(false);
				overlay.arrowGeneral.eulerAngles = new Vector3(0, 0, 0);
				overlay.arrowGeneral.gameObject.SetActive(false);
				PopupManager.Instance().CloseStoryPopup();
				freeMapControl = false;
				break;
			case "slot4Unlock":
				MapHeroWindows mapMenu4 = null;
				while (mapMenu4 == null)
				{
					mapMenu4 = FindObjectOfType<MapHeroWindows>();
					yield return null;
				}
				
				mapMenu4.m_FourthWindowLockIcon.SetActive(true);
				mapMenu4.m_FourthWindowLockText.gameObject.SetActive(true);
				// The lock text shows the unlock level from the feature table, under the localized
				// labels.
				mapMenu4.m_FourthWindowLockText.text = ScriptLocalization.TXT_SCRIPTS_HeroPicker_UnlocksAt + "\n" + ScriptLocalization.TXT_UI_Generic_Level + " " + GSLevelUnlock.ByFeature("fourth slot");
				
				// The lock is shown for 0.3 s, then replaced by the unlock animation; after 1 s
				// the fight button is enabled and the picker's count refreshed.
				yield return new WaitForSeconds(0.3f);

				overlay.specialActionSlot4UnlockAnim.SetActive(true);
				mapMenu4.m_FourthWindowLockIcon.SetActive(false);
				mapMenu4.m_FourthWindowLockText.gameObject.SetActive(false);

				yield return new WaitForSeconds(1);

				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight, true, true);
				VillageManager.Instance.GetMenu<menu_Map>(VillageManager.MenuType.Menu_Map).heroPicker.UpdateCount();
				break;
			case "SIDEQUEST_PART1START_forceClickSideQuest":
				UITutorialType[] allowedButtons10 = new [] { UITutorialType.Village_ButtonQuests};
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonQuests, true, true);
				overlay.SetAllowedButtons(allowedButtons10);
				
				CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonQuests.gameObject, step.tipArrowData);
				
				menu_SideQuests openqInvscMenu = null;
				// Opening the side quests menu is detected by GetMenu returning it, polled every
				// frame.
				while (openqInvscMenu == null)
				{
					openqInvscMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
					yield return null;
				}
				
				ClearTutorialIndicators();
				overlay.ClearUITutorialRequiredTarget();
				break;
			case "SIDEQUEST_PART1START_forceClickFindQuest":
				menu_SideQuests sideQuestMenuDiscovery = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
				
				// Waits until quest frames exist; a negative open slot means there is nothing to
				// pick, so the whole side-quest tutorial is skipped and this step ends.
				while (sideQuestMenuDiscovery.questFrames == null || (sideQuestMenuDiscovery.questFrames.Count == 0))
				{
					yield return null;
				}

				int pickSideQuestSlot = sideQuestMenuDiscovery.GetOpenQuestSlot();
				if(pickSideQuestSlot < 0)
				{
					SkipSideQuestTutorial();
					yield break;
				}

				// The picked slot's button gets the tutorial UI type so the enabled type below
				// applies to it.
				UITutorialStateHandler handler = sideQuestMenuDiscovery.questFrames[pickSideQuestSlot].pickQuestButton.GetComponent<UITutorialStateHandler>();
				if(handler != null)
					handler.SetUIType(UITutorialType.Village_SideQuestPickQuestTutorial);
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestPickQuestTutorial, true, true);
					
				CreateGlowAndArrowHighlight(true, sideQuestMenuDiscovery.questFrames[pickSideQuestSlot].pickQuestButton.gameObject, step.tipArrowData);
				
				while (sideQuestMenuDiscovery.currentState != menu_SideQuests.ScreenState.questList)
				{						
					yield return null;
				}
				
				ClearTutorialIndicators();
				break;
			case "SIDEQUEST_PART1START_forceClickGo":
				menu_SideQuests sideQuestMenu0 = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
				
				while (sideQuestMenu0.questListItems.Count == 0)
				{
					yield return null;
				}
				
				SideQuestListItem sqSlot = null;
				// List items of quest type 4 get the tutorial Go type and the first of them is
				// moved to the top; all other items get the normal Go type and are moved to the
				// end in list order.
				for(int i = 0; i < sideQuestMenu0.questListItems.Count; i++)
				{
					UITutorialStateHandler item = sideQuestMenu0.questListItems[i].buttonGO.GetComponent<UITutorialStateHandler>();
					if(sideQuestMenu0.questListItems[i].GetCurrentSideQuest().type == 4)
					{
						if(item != null)
							item.SetUIType(UITutorialType.Village_SideQuestGoTutorial);
						if(sqSlot == null)
						{
							sqSlot = sideQuestMenu0.questListItems[i];
							sideQuestMenu0.questListItems[i].transform.SetAsFirstSibling();
						}
					}
					else
					{							
						sideQuestMenu0.questListItems[i].transform.SetAsLastSibling();
						if(item != null)
							item.SetUIType(UITutorialType.Village_SideQuestGo);
					}
				}
				
				// With no quest of type 4 the side-quest tutorial is skipped and this step ends.
				if(sqSlot == null)
				{
					SkipSideQuestTutorial();
					yield break;
				}

				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestGoTutorial, true, true);
				
				CreateGlowAndArrowHighlight(true, sqSlot.button.gameObject, step.tipArrowData);
				
				while (sideQuestMenu0.currentState != menu_SideQuests.ScreenState.teamSelect)
				{
					yield return null;
				}
				
				ClearTutorialIndicators();
				
				submenu_sideQuestTeamSelect teamMenu = sideQuestMenu0.teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();
				// Uses the user's Runicus unit as the hero for the team filter; no null check is
				// made.
				int otherHeroID = BlitzHelper.currentUser.GetUnitByClassID((int)EntityInfoID.Runicus).unitID;

				teamMenu.ApplyTutorialFilter(otherHeroID);
				
				break;
			case "SIDEQUEST_PART1START_forceClickStartQuest":
				menu_SideQuests sideQuestMenu1 = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
				submenu_sideQuestTeamSelect teamSelectMenu2 = sideQuestMenu1.teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();
				
				CreateGlowAndArrowHighlight(true, teamSelectMenu2.m_StartGameButton.gameObject, step.tipArrowData);

				bool fightPressed = false;
				// The existing callback is kept in a local before the button's callback is
				// replaced.
				Action<ServerObjects.UserSideQuest> fightButtonAction = teamSelectMenu2.fightButtonCb;	// save button action
				
				// With the replacement, pressing the fight button only sets the local flag; the
				// step then waits for the menu to return to the quest list.
				teamSelectMenu2.fightButtonCb = (server) => { fightPressed = true; };	// replace button action

				while (fightPressed == false)
				{
					yield return null;
				}
				
				ClearTutorialIndicators();
				
				while (sideQuestMenu1.currentState != menu_SideQuests.ScreenState.questList)
				{
					yield return null;
				}
			break;
			case "SIDEQUEST_PART1SPEEDUP_forceClickSpeedUp":
				menu_SideQuests sideQuestMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
				// A fixed cost of 0 on the first frame, with its text refreshed, before the
				// speed-up button is highlighted; the step waits until that quest reports
				// complete.
				sideQuestMenu.questFrames[0].tutorialFixedcost = 0;
				sideQuestMenu.questFrames[0].SetCostText();
				
				CreateGlowAndArrowHighlight(true, sideQuestMenu.questFrames[0].speedUpButton.gameObject, step.tipArrowData);
									
				while (sideQuestMenu.questFrames[0].currentUserSideQuest.complete == 0)
				{
					yield return null;
				}
				
				ClearTutorialIndicators();
			break;
			case "SIDEQUEST_PART1COLLECT_forceClickCollect":
				menu_SideQuests sideQuestMenu2 = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestCollect, true, true);
				Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_SideQuestCollect, true);
				
				// Passing null as the target gives no object to point at; the collect button is
				// marked through the glowing state set above.
				CreateGlowAndArrowHighlight(false, null, step.tipArrowData);
				
				bool collectPressed = false;
				UnityAction listener0;

				listener0 = () => { collectPressed = true; };
				// The listener is added to the chest button for this step only and removed once it
				// fires.
				sideQuestMenu2.questFrames[0].openChestButton.onClick.AddListener(listener0);

				while (collectPressed == false)
				{
					yield return null;
				}

				sideQuestMenu2.questFrames[0].openChestButton.onClick.RemoveListener(listener0);
				Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_SideQuestCollect, false);
				
				ClearTutorialIndicators();

				bool rewardSequenceCompleted = false;
				RewardSequenceScreen.RewardSquenceCompleted shownSequenceListener;
				
				// After collecting, the step also waits for the reward sequence to finish, then
				// unsubscribes.
				shownSequenceListener = () => { rewardSequenceCompleted = true; };
				RewardSequenceScreen.OnRewardSquenceCompleted += shownSequenceListener;
				
				while(rewardSequenceCompleted == false)
				{
					yield return null;
				}
				
				RewardSequenceScreen.OnRewardSquenceCompleted -= shownSequenceListener;

				break;
			case "SIDEQUEST_PART2START_waitClickGo":
				menu_SideQuests sideQuestFrames = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);

				// Same reordering as the part 1 Go step, but without a highlight on the chosen
				// item.
				while (sideQuestFrames.questListItems.Count == 0)
				{
					yield return null;
				}
				
				SideQuestListItem sqSSlot = null;
				for(int i = 0; i < sideQuestFrames.questListItems.Count; i++)
				{
					UITutorialStateHandler item = sideQuestFrames.questListItems[i].buttonGO.GetComponent<UITutorialStateHandler>();
					if(sideQuestFrames.questListItems[i].GetCurrentSideQuest().type == 4)
					{
						if(item != null)
							item.SetUIType(UITutorialType.Village_SideQuestGoTutorial);
						if(sqSSlot == null)
						{
							sqSSlot = sideQuestFrames.questListItems[i];
							sideQuestFrames.questListItems[i].transform.SetAsFirstSibling();
						}
					}
					else
					{
						if(item != null)
							item.SetUIType(UITutorialType.Village_SideQuestGo);
						sideQuestFrames.questListItems[i].transform.SetAsLastSibling();
					}
				}
				
				if(sqSSlot == null)
				{
					SkipSideQuestTutorial();
					yield break;
				}

				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestGoTutorial, true, true);
				
				while (sideQuestFrames.currentState != menu_SideQuests.ScreenState.teamSelect)
				{
					yield return null;
				}
			break;
			case "SIDEQUEST_PART2START_waitClickStartQuest":
				menu_SideQuests sqMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
				submenu_sideQuestTeamSelect teamTutorialMenu = sqMenu.teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();

				// The team is filled automatically, and fight, auto-team and back are enabled; the
				// step ends when the menu leaves team select by any route.
				teamTutorialMenu.ButtonAutoTeam();

				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestSelectFight, true, true);
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestAutoTeam, true, true);
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Back_Button, true, true);

				CreateGlowAndArrowHighlight(false, null, step.tipArrowData);
				
				while (sqMenu.currentState == menu_SideQuests.ScreenState.teamSelect)
				{
					yield return null;
				}
				ClearTutorialIndicators();
			break;
			case "DRAFTDUNGEON_PART1START_forceClickDraftDungeon":
				// The draft dungeon button is enabled, glowing and indicated until its menu opens,
				// then both effects are turned off.
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_DraftDungeon, true, true);
				Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_DraftDungeon, true);
				Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.Village_DraftDungeon, true);
				
				menu_DraftDungeon happyMenu = null;
				while (happyMenu == null)
				{
					happyMenu = VillageManager.Instance.GetMenu<menu_DraftDungeon>(VillageManager.MenuType.Menu_DraftDungeon);
					yield return null;
				}
				
				Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_DraftDungeon, false);
				Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.Village_DraftDungeon, false);
			
				ClearTutorialIndicators();
				overlay.ClearUITutorialRequiredTarget();
				break;
			case "DRAFTDUNGEON_PART1START_forceClickFight":
				menu_DraftDungeon teamSelectDraftDungeon = null;
				while (teamSelectDraftDungeon == null)
				{
					teamSelectDraftDungeon = VillageManager.Instance.GetMenu<menu_DraftDungeon>(VillageManager.MenuType.Menu_DraftDungeon);
					yield return null;
				}
				
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_DraftDungeonFight, true, true);
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Back_Button, true, true);
				
				CreateGlowAndArrowHighlight(true, teamSelectDraftDungeon.m_FightButton.gameObject, step.tipArrowData);

				// Closing the draft dungeon menu before the battle starts clears isTutorial, and
				// break leaves only this while loop, so indicators are still cleared.
				while (GameStateManager.GetGameState() != GameState.Battle)
				{
					if (VillageManager.Instance != null && !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_DraftDungeon))
					{
						IntroTutorialManager.isTutorial = false;
						break;
					}
					yield return null;
				}
				
				ClearTutorialIndicators();
			break;
			case "QUICKLOOT_forceQuickLoot":
				bool waitForQuickLoot = false;
				UnityAction quickLootListener;

				menu_Map questLootMenu = null;
				// Opens the map only if it isn't open already, then asks it to select the battle
				// named by the tutorial property; if that fails the step ends.
				if(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map) == false)
					VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Map);
			
				questLootMenu = VillageManager.Instance.GetMenu<menu_Map>(VillageManager.MenuType.Menu_Map);
				if (!questLootMenu.TutorialSelectBattle(GSProperties.ByIdAsInt(QUICK_LOOT_TUTORIAL_BATTLE_PROPERTY)))
				{
					yield break;
				}

				// Waits for the location carousel to stop so the highlight lands on the quick
				// button at its final position.
				while (!questLootMenu.m_LocationCarousel.IsStopped())
				{
					yield return null;
				}

				CreateGlowAndArrowHighlight(true, questLootMenu.m_QuickButton, step.tipArrowData);
				while (questLootMenu.m_QuickLoot.activeSelf == false)
				{
					yield return null;
				}
				ClearTutorialIndicators();

				DB.SubMenu_QuickLoot qlm = questLootMenu.m_QuickLoot.GetComponent<DB.SubMenu_QuickLoot>();

				CreateGlowAndArrowHighlight(true, qlm.m_ButtonStart.gameObject, step.tipArrowData);

				// The same flag and listener are used twice: first for the start button press,
				// then for the reward sequence.
				waitForQuickLoot = true;
				quickLootListener = () => { waitForQuickLoot = false; };
				qlm.m_ButtonStart.onClick.AddListener(quickLootListener);

				while (waitForQuickLoot)
				{
					yield return null;
				}
				qlm.m_ButtonStart.onClick.RemoveListener(quickLootListener);
				ClearTutorialIndicators();

				waitForQuickLoot = true;
				// The new delegate wraps the same Invoke method on the same listener, so the later
				// removal with a new wrapper matches this subscription.
				RewardSequenceScreen.OnRewardSquenceCompleted += new RewardSequenceScreen.RewardSquenceCompleted(quickLootListener.Invoke);

				while(waitForQuickLoot)
				{
					yield return null;
				}
				RewardSequenceScreen.OnRewardSquenceCompleted -= new RewardSequenceScreen.RewardSquenceCompleted(quickLootListener.Invoke);

				// Mission selection is unlocked again once the reward sequence has finished.
				questLootMenu.TutorialUnlockMissionSelection();
				break;
			case "waitForPlayerTurn":
				// Auto-battle is turned off before the step waits for the player skill-selection
				// state.
				menu_BattleOptions.ToggleAutoBattle(false);

				while (BattleManager.GetCurrentState() != BattleManager.BattleState.PLAYER_SKILL_SELECTION)
				{
					yield return null;
				}
			break;
			default:
				// An empty or missing type is ignored quietly; any other unknown type logs an
				// error and the step ends at once.
				if(!Core.Str.IsEmpty(step.type))
				{
					Debug.LogError("unhandled tutorial step type: \""+step.type+"\".");
				}
			break;
		}
	}

	#endregion
}
