/*
 * Runs one data-driven step of the tutorial as a Unity coroutine. DoTutorialStep first applies the
 * step's overlay settings (safe zone, allowed buttons, enabled UI types), then switches on the
 * step's type string to a handler that drives village menus, battles, story popups, server
 * messages or analytics. Most handlers wait by yielding null each frame until a condition owned by
 * another system turns true, then clear highlights and restore the overlay. Handlers hand state to
 * later steps through manager fields, such as the fade-in queued after the intro battle, battle
 * stories queued before a battle step, checkpoint counters and the character and skill selection
 * blocks.
 */
using DG.Tweening;
using Core;
using DB;
using I2.Loc;
using ServerObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class IntroTutorialManager : MonoBehaviour
{
    /// <summary>
    /// Coroutine that performs one step and completes when its case reaches break or hits yield
    /// break. A yield break skips the rest of its case, including any cleanup written after the
    /// wait. Each type string matches one case label; an unknown non-empty type is logged by the
    /// default case and the step completes at once.
    /// </summary>
    private IEnumerator DoTutorialStep(TutorialStepData step)
    {
        Debug.Log("IntroTutorialManager.DoTutorialStep() " + step.name + " " + step.type);
        // Overwritten at the start of every step, so it names the step currently in progress even
        // when that step is stuck in one of the wait loops below.
        debugMostRecentStep = step.name + " " + step.type;
        // The safe-zone flag is applied on every step. Allowed buttons and enabled UI types are
        // only changed when the step provides them, so a null array leaves the previous step's
        // setting in place.
        overlay.SetUseSafeZone(step.useSafeZone);
        if (step.allowedUIButtons != null)
        {
            overlay.SetAllowedButtons(step.allowedUIButtons);
        }

        if (step.enabledUITypes != null)
        {
            // Every listed UI type is switched on before the type-specific handler runs, so the
            // elements a handler waits on are already enabled when its wait loop starts.
            for (int enableUITypeIndex = 0; enableUITypeIndex < step.enabledUITypes.Length; enableUITypeIndex++)
            {
                UITutorialStateManager.Instance.SetEnabled(step.enabledUITypes[enableUITypeIndex]);
            }
        }

        switch (step.type)
        {
            case "preventSleepTimeout":
                // Keeps the device screen from dimming or locking while the tutorial plays; within
                // this method only the reenableSleepTimeout case puts the system setting back.
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                Debug.Log("Sleep Timeout Disabled");
                break;
            case "reenableSleepTimeout":
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                Debug.Log("Sleep Timeout Re-enabled");
                break;
            case "enterCheckpoint":
                // Checkpoints are counted in the order their steps run. The key is only granted
                // when the new count exceeds savedIntroProgress: with savedIntroProgress 3,
                // checkpoints 1 to 3 give no key and checkpoint 4 calls GiveCheckpointKey(4).
                checkpointsCleared++;
                if (savedIntroProgress < checkpointsCleared)
                {
                    GiveCheckpointKey(checkpointsCleared);
                }

                inCheckpoint = true;
                break;
            case "leaveCheckpoint":
                inCheckpoint = false;
                // The background is only deactivated if it exists and is currently active in the
                // hierarchy.
                if (background != null && background.gameObject.activeInHierarchy)
                {
                    background.gameObject.SetActive(false);
                }

                // When the run reaches exactly the saved checkpoint and it is not the first one
                // (for example count 2 with savedIntroProgress 2), a black cover that is more than
                // half opaque is hidden. At checkpoint 1, or at any count other than the saved
                // one, the cover is left as it is.
                if (checkpointsCleared > 1 && (savedIntroProgress == checkpointsCleared))
                {
                    if (overlay.blackCover.color.a > 0.5f)
                    {
                        overlay.blackCover.gameObject.SetActive(false);
                    }
                }

                break;
            case "selectUserName":
                {
                    // Local flag captured by the menu callback below; the callback sets it and the
                    // wait loop polls it each frame.
                    bool nameSelected = false;
                    // set UI non-interactive and invisible
                    VillageManager.Instance.SetTopVisible(false);
                    // Top and bottom village bars are hidden while the name is chosen and shown
                    // again after the callback fires.
                    VillageManager.Instance.SetBottomVisible(false);

                    VillageManager.Instance.OpenMenu<menu_AccountName>(VillageManager.MenuType.Menu_AccountName, (menu) =>
                    {
                        // The first argument is the completion callback that ends the wait below;
                        // the boolean arguments are passed through to the menu as they are.
                        menu.Setup(() => nameSelected = true, false, false, false, true);
                    }
                    );

                    // No timeout: the step only moves on once menu_AccountName invokes the
                    // callback.
                    while (!nameSelected)
                    {
                        yield return null;
                    }

                    // then set it to interactable and visible
                    VillageManager.Instance.SetTopVisible(true);
                    VillageManager.Instance.SetBottomVisible(true);
                }

                break;
            case "prefab screen":
                // If the prefab's asset bundle is not loaded yet, a load is requested and the
                // coroutine polls until the bundle reports loaded. A false return from
                // LoadBundleForAsset only logs a warning; the polling loop is still entered.
                if (!DMBundleUtil.IsAssetsBundleLoaded(step.prefab))
                {
                    if (!DMBundleUtil.LoadBundleForAsset(step.prefab))
                    {
                        Debug.LogWarningFormat("COULD NOT FIND BUNDLE NAME FOR ASSET {0}", step.prefab);
                    }

                    while (!DMBundleUtil.IsAssetsBundleLoaded(step.prefab))
                    {
                        yield return null;
                    }
                }

                // Switches audio to the intro state keyed by the lowercased prefab name.
                // m_wasStepSkipped still holds the result of the previous prefab screen step here,
                // because it is reset and recomputed only after the wait further down.
                Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.INTRO, step.prefab.ToLower(), m_wasStepSkipped);
                // Configures the prefab screen with scale, texts and the step's own timescale
                // before activating it, so the first visible frame already uses these values.
                tutorialPrefabScreen.Setup(step.prefab, step.prefabScale, step.texts, step.prefabTimescale);
                tutorialPrefabScreen.gameObject.SetActive(true);
                // Labels are created for this step only and kept in this list so they can be
                // destroyed once the wait ends.
                var labels = new List<UITutorialLabel>();
                if (step.labels != null)
                {

                    foreach (var label in step.labels)
                    {
                        // Each label is instantiated from the overlay's label prefab under its
                        // fullscreen parent.
                        labels.Add(UITutorialLabel.StartTutorialLabel(overlay.labelPrefab, overlay.m_FullscreenParent, label));
                    }
                }

                // Hides the black cover so the prefab is visible; the fade branch below turns it
                // back on when a fade-in is queued.
                overlay.blackCover.gameObject.SetActive(false);
                // The clearLoad special action hides the big loading screen at the moment the
                // prefab screen appears.
                if (step.specialAction == "clearLoad")
                {
                    Singleton<LoadingManager>.Instance.HideBigLoad();
                }
                // The village summon hitbox is switched off for the duration of every prefab
                // screen step.
                UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_ButtonSummonHitbox, false, false);
                // shouldFadeIn and queuedFadeInDuration are set by the introBattle case. The first
                // prefab screen afterwards consumes the flag, shows the cover and fades it to
                // alpha 0; with step.duration 4 and timescale 1 in introBattle, the fade lasts 2
                // seconds.
                if (shouldFadeIn)
                {
                    shouldFadeIn = false;
                    overlay.blackCover.gameObject.SetActive(true);
                    yield return overlay.FadeOverlay(0f, queuedFadeInDuration);
                }

                // realtimeSinceStartup is not affected by Time.timeScale, so the elapsed check
                // below measures wall-clock time even while the game runs slowed or sped up.
                float makeSkippableTimestamp = Time.realtimeSinceStartup;
                m_wasStepSkipped = false;
                // Both durations are multiplied by the global tutorial timescale; the second
                // argument is the step's non-skippable duration, scaled the same way.
                yield return SkippableWait(step.duration * TutorialData.Instance.timescale, step.nonSkipableDuration * TutorialData.Instance.timescale);
                // The step counts as skipped when less wall-clock time passed than the scaled
                // duration: with duration 5 and timescale 1, returning after 2.3 seconds sets the
                // flag, returning after 5.0 does not. The audio call at the start of the next
                // prefab screen step receives it.
                if (Time.realtimeSinceStartup - makeSkippableTimestamp < step.duration * TutorialData.Instance.timescale)
                {
                    m_wasStepSkipped = true;
                }

                foreach (var label in labels)
                {
                    // Uses Unity's overloaded null check, so labels whose GameObjects are already
                    // destroyed are skipped instead of being destroyed twice.
                    if (label != null)
                    {
                        Destroy(label.gameObject);
                    }
                }

                // blackoutAfter leaves a fully black cover up when the step ends, so the following
                // step starts from black; otherwise the cover is hidden.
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
                // When the overlay object itself is inactive, the cover is activated and made
                // fully black first, so the fade below starts from black.
                if (overlay.gameObject.activeSelf == false)
                {
                    overlay.blackCover.gameObject.SetActive(true);
                    overlay.SetOverlayBlack();
                }

                tutorialPrefabScreen.gameObject.SetActive(false);
                // sceneCam is cached the first time a step needs it; Camera.main only finds an
                // enabled camera tagged MainCamera, so the lookup can return null while scenes
                // change.
                if (sceneCam == null)
                {
                    sceneCam = Camera.main;
                }

                if (sceneCam != null)
                {
                    // The camera is disabled and immediately re-enabled in the same frame, leaving
                    // it enabled.
                    sceneCam.enabled = false;
                    sceneCam.enabled = true;
                }
                else
                {
                    Debug.LogError("TutorialManager.DoTutorialStep() In step 'transition' sceneCam is null, is this bad?");
                }
                tutorialPrefabScreen.gameObject.SetActive(false);
                background.gameObject.SetActive(false);
                // Fades the cover to alpha 0 over half the step's scaled duration: duration 2 and
                // timescale 1 give a 1 second fade.
                yield return overlay.FadeOverlay(0f, step.duration * 0.5f * TutorialData.Instance.timescale);
                // Once the fade is done the cover object is deactivated so it stops drawing.
                overlay.blackCover.gameObject.SetActive(false);
                break;
            case "load_battle":
                tutorialPrefabScreen.gameObject.SetActive(false);
                // Local function so the same readiness test decides both whether to start loading
                // and when the wait ends: a BattleManager must exist and report loadingComplete.
                bool HasLoadedBattleScene() => BattleManager.Instance() != null && BattleManager.Instance ().loadingComplete;
                // The big loading screen into a story battle is only requested when the battle is
                // not already loaded.
                if (!HasLoadedBattleScene())
                        Singleton<LoadingManager>.Instance.ShowBigLoad(null, 0f, null, GameState.Battle, GameMode.Story);
                // Polls every frame with no timeout until the battle scene reports
                // loadingComplete.
                while (!HasLoadedBattleScene())
                {
                    yield return null;
                }
                if (sceneCam == null)
                {
                    sceneCam = Camera.main;
                }

                if (sceneCam != null)
                {
                    // Here the camera is only enabled; the introBattle case later disables the
                    // cached camera when the intro battle is over.
                    sceneCam.enabled = true;
                }
                else
                {
                    Debug.LogError("TutorialManager.DoTutorialStep() In step 'load_battle' sceneCam is null, is this bad?");
                }
                break;
            case "introBattle":
                {
                    // The intro battle flags are raised before any wait. Character selection
                    // starts blocked and is only unblocked while the tutorial waits for a specific
                    // tap.
                    isIntroBattle = true;
                    isIntroBattleReady = true;
                    // Prefab screen textures are released for the battle; the screen object is
                    // shown again after the battle ends.
                    tutorialPrefabScreen.UnloadTextures();
                    blockCharacterSelection = true;
                    bool firstTap = false;
                    overlay.blackCover.gameObject.SetActive(false);
                    Singleton<LoadingManager>.Instance.HideBigLoad();
                    // Waits in WaitForBattleWave with argument 1 before any skill button is
                    // restricted.
                    yield return WaitForBattleWave(1);

                    // For the first attack skill selection is blocked, skill button 0 is usable
                    // and skill button 1 is locked until the second wave.
                    blockSkillSelection = true;
                    BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[0].interactable = true;
                    BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[1].interactable = false;
                    // One second of scaled time passes before the tap-to-attack prompt appears.
                    yield return new WaitForSeconds(1f);

                    overlay.tapToAttack.SetActive(true);
                    ZoopAnimation.StartZoop(overlay.zoopTapToAttack.gameObject, true);
                    BattleManager.characterTapped firstCharTap = null;
                    // The handler is stored in a local so the same delegate instance can be
                    // removed later; a second lambda with the same body would not match on
                    // unsubscribe.
                    firstCharTap = delegate
                    {
                        firstTap = true;
                    };
                    // Subscribing before clearing blockCharacterSelection means no tap can come in
                    // between the unblock and the subscription.
                    BattleManager.onCharacterTapped += firstCharTap;
                    blockCharacterSelection = false;

                    // Any character tap ends this wait; the handler ignores which character was
                    // tapped.
                    while (!firstTap)
                    {
                        yield return null;
                    }

                    // Unsubscribed right after the first tap so later taps no longer touch
                    // firstTap.
                    BattleManager.onCharacterTapped -= firstCharTap;
                    overlay.tapToAttack.SetActive(false);
                    bool battleOver = false;
                    // The battle-over handler is subscribed now, before the scripted waits, so the
                    // end of the battle is recorded even if it happens during them; it is removed
                    // only after the final wait.
                    BattleManager.battleOver battleOverHandler = delegate
                    {
                        battleOver = true;
                    };
                    BattleManager.onBattleOver += battleOverHandler;
                    overlay.tapToAttack.SetActive(false);
                    blockCharacterSelection = true;
                    // Character selection is blocked again until the player has chosen the
                    // highlighted skill in the second wave.
                    yield return WaitForBattleWave(2);

                    // Skill selection is unblocked and tutorialSkillSelected reset so only a
                    // choice made from here ends the wait; only skill button 1 is usable.
                    blockSkillSelection = false;
                    BattleUIManager.Instance().skillSelectionPanel.tutorialSkillSelected = false;
                    BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[0].interactable = false;
                    BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[1].interactable = true;
                    // Passing false as the first argument places the arrow on skill button 1's
                    // icon mask without the glow.
                    CreateGlowAndArrowHighlight(false, BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[1].mIconMask.gameObject, step.tipArrowData);
                    // Polls the panel's tutorialSkillSelected flag every frame; nothing in this
                    // step sets it to true.
                    while (!BattleUIManager.Instance().skillSelectionPanel.tutorialSkillSelected)
                    {
                        yield return null;
                    }
                    ClearTutorialIndicators();

                    // Both skill buttons are locked while the player picks a target, the enemy
                    // arrows are shown and character taps are unblocked.
                    BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[0].interactable = false;
                    BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[1].interactable = false;
                    overlay.SelectEnemiesArrows.SetActive(true);
                    BattleManager.characterTapped enemyTap = null;
                    bool tappedEnemy = false;
                    enemyTap = delegate
                    {
                        tappedEnemy = true;
                    };
                    BattleManager.onCharacterTapped += enemyTap;
                    blockCharacterSelection = false;
                    // As with the first tap, the handler only records that some character was
                    // tapped.
                    while (!tappedEnemy)
                    {
                        yield return null;
                    }

                    ClearTutorialIndicators();
                    BattleManager.onCharacterTapped -= enemyTap;
                    overlay.SelectEnemiesArrows.SetActive(false);
                    blockCharacterSelection = false;
                    // From here on skill button 0 is usable again while button 1 stays locked.
                    BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[0].interactable = true;
                    // Ends when the battle-over event has fired or skipClicked is set.
                    while (!battleOver && !skipClicked)
                    {
                        yield return null;
                    }
                    BattleManager.onBattleOver -= battleOverHandler;
                    overlay.blackCover.gameObject.SetActive(true);
                    // Fades the cover up to full opacity over half the step's scaled duration; the
                    // prefab screen and background are then re-activated behind the black.
                    yield return overlay.FadeOverlay(1f, step.duration * 0.5f * TutorialData.Instance.timescale);

                    tutorialPrefabScreen.gameObject.SetActive(true);
                    background.gameObject.SetActive(true);
                    // Sets alpha 0 on the CanvasRenderer of the skip button's transforms through
                    // TransformExtensions.ApplyRecursively, then deactivates the button.
                    TransformExtensions.ApplyRecursively(overlay.skipButton.transform, t => t.GetComponent<CanvasRenderer>().SetAlpha(0f));
                    overlay.skipButton.gameObject.SetActive(false);
                    // Disables the battle camera cached by the load_battle or transition case; a
                    // null cache only logs an error.
                    if (sceneCam != null)
                    {
                        sceneCam.enabled = false;
                    }
                    else
                    {
                        Debug.LogError("TutorialManager.DoTutorialStep() In step 'introBattle' sceneCam is null, is this bad?");
                    }

                    // Queues the fade-in consumed by the next prefab screen step, using half this
                    // step's scaled duration: duration 3 and timescale 1 give 1.5 seconds.
                    shouldFadeIn = true;
                    queuedFadeInDuration = step.duration * 0.5f * TutorialData.Instance.timescale;
                    blockCharacterSelection = false;
                    // LoadVillage runs as a separate coroutine; this step ends without waiting for
                    // it, and the waitForVillage case is what waits for the village.
                    StartCoroutine(LoadVillage());
                    break;
                }

            case "waitForVillage":
                {
                    // The big loading screen is only shown when the village is not ready and the
                    // game is not in the Battle state.
                    if (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
                    {
                        if(GameStateManager.GetGameState() != GameState.Battle)
                        Singleton<LoadingManager>.Instance.ShowBigLoad();
                    }

                    while (GameStateManager.GetGameState() != GameState.Village) yield return null;
                    while (VillageManager.Instance == null || !VillageManager.Instance.IsReady()) yield return null;
                    // The audio switch to the village state happens only after the game state is
                    // Village and VillageManager exists and reports IsReady; the second loop also
                    // tolerates a null instance.
                    Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.VILLAGE, string.Empty, false);
                    break;
                }

            case "waitForLevelUp":
                // Polls isShowingLevelUp; when it is already false the step finishes at once.
                while (isShowingLevelUp)
                {
                    yield return null;
                }

                break;
            case "queue_battle_speech":
                {
                    // Builds a battle story from the step's group, spawn-on value and story lines
                    // without showing it. The other IDs are passed as -1, and the battle case
                    // later writes its battle ID into every queued story.
                    DB.StoryDB.BattleStory sp = new DB.StoryDB.BattleStory(-1, -1, step.storyGroup, step.storySpawnOn, -1, -1, step.story.ToArray());
                    queuedBattleStories.Add(sp);
                    break;
                }

            case "dragKey":
                // The key-drag prompt is shown before the item count is checked; a count of 0 or
                // less for category 4 ends the step right away.
                overlay.specialActionKey.SetActive(true);
                if (BlitzHelper.currentUser.GetItemCategoryCount(4) <= 0)
                {
                    yield break;
                }

                menu_HeroSummoner summon = null;
                // Polls TryGetMenu every frame, with no timeout, until the hero summoner menu
                // exists.
                while (summon == null)
                {
                    summon = VillageManager.TryGetMenu<menu_HeroSummoner>();
                    yield return null;
                }

                // Passing true here puts the summoner into its tutorial drag; the dragKey2 case
                // passes false instead.
                summon.DoTutorialWaitForDrag(true);
                //{201, 1} = chaos
                Dictionary<int, int> chaosDict;
                {
                    chaosDict = new Dictionary<int, int>();
                    // This dictionary is the required item set handed to HasItems in the loop
                    // below.
                    chaosDict.Add(201, 1);
                }

                // Loops while the summoner is doing its tutorial drag. The step ends early if the
                // summoner menu can no longer be found or the user no longer holds the item set,
                // so the wait cannot outlast either.
                while (summon.isDoingTutorialDrag && summon != null)
                {
                    if (VillageManager.TryGetMenu<menu_HeroSummoner>() == null)
                    {
                        yield break;
                    }

                    if (!BlitzHelper.currentUser.HasItems(chaosDict))
                    {
                        yield break;
                    }

                    yield return null;
                }

                overlay.specialActionKey.SetActive(false);
                break;
            case "dragKey2":
                // Same pattern as dragKey, but the menu is looked up with GetMenu and the explicit
                // menu type, isTutorialCentuar is set and false is passed to
                // DoTutorialWaitForDrag. There is no item check or early exit, so the step lasts
                // until isDoingTutorialDrag turns false.
                overlay.specialActionKey2.SetActive(true);
                menu_HeroSummoner summon2 = null;
                while (summon2 == null)
                {
                    summon2 = VillageManager.Instance.GetMenu<menu_HeroSummoner>(VillageManager.MenuType.Menu_HeroSummoner);
                    yield return null;
                }

                summon2.isTutorialCentuar = true;
                summon2.DoTutorialWaitForDrag(false);
                while (summon2.isDoingTutorialDrag)
                {
                    yield return null;
                }
                overlay.specialActionKey2.SetActive(false);
                break;
            case "speech":
                // Waits out any loading screen before opening the popup; a missing LoadingManager
                // counts as not loading.
                while (Singleton<LoadingManager>.Instance != null && Singleton<LoadingManager>.Instance.IsLoading())
                {
                    yield return null;
                }

                tutorialPrefabScreen.gameObject.SetActive(false);
                // Speech stories carry only the step's lines; every ID argument is -1.
                DB.StoryDB.BattleStory story = new DB.StoryDB.BattleStory(-1, -1, -1, -1, -1, -1, step.story.ToArray());
                // Only the step named Story_VillageIntro00 enables the village camera before its
                // speech.
                if (step.name == "Story_VillageIntro00")
                {
                    VillageManager.Instance.EnableVillageCamera();
                }

                // Without a special action the step waits for the popup's completion callback.
                // With one, the popup is opened through the boolean overload without a callback,
                // SpecialAction runs to the end and the popup is closed afterwards, so the
                // action's own condition decides when the step ends.
                if (string.IsNullOrEmpty(step.specialAction))
                {
                    bool storyCompleted = false;
                    PopupManager.Instance().NewStoryPopup(story, delegate ()
                        {
                            storyCompleted = true;
                        }
                        , step.hideBattleUI);
                    while (!storyCompleted)
                    {
                        yield return null;
                    }
                }
                else
                {
                    PopupManager.Instance().NewStoryPopup(story, true, step.hideBattleUI);
                    // yield return on StartCoroutine nests the coroutine: this step resumes only
                    // after SpecialAction has finished.
                    yield return StartCoroutine(SpecialAction(step));
                    PopupManager.Instance().CloseStoryPopup();
                }

                break;
            case "WaitForFirstCutscene":
                {
                    bool cutscenePlaying = false;
                    // Asks the story DB for a pending village world-map story. When none comes
                    // back the step ends at once; otherwise it plays in a popup and the step waits
                    // for the close callback.
                    DB.StoryDB.BattleStory bs = DB.StoryDB.CheckForVillageStory(DB.StoryDB.storyType.villageWorldMap);
                    if (bs != null)
                    {
                        cutscenePlaying = true;
                        PopupManager.Instance().NewStoryPopup(bs, delegate
                        {
                            cutscenePlaying = false;
                        }, true);
                    }

                    while (cutscenePlaying)
                    {
                        yield return null;
                    }
                    break;
                }
            case "giveFirstDefeatPotions":
                {
                    // Shows the defeat potions animation for 3.3 seconds of scaled game time,
                    // which is not multiplied by the tutorial timescale.
                    overlay.specialActionDefeatPotions.SetActive(true);
                    ZoopAnimation.StartZoop(overlay.zoopDefeatPotions.gameObject, true);
                    yield return new WaitForSeconds(3.3f);
                    overlay.specialActionDefeatPotions.SetActive(false);
                    // The server message is sent after the animation is hidden; the step does not
                    // wait for any reply.
                    ServerManager.Instance.SendMSG_villageCraft(38, "tut first defeat", -10);
                    break;
                }
            case "waitForAction":
                tutorialPrefabScreen.gameObject.SetActive(false);

                // An empty glowFocus skips all highlighting, and the step then only runs
                // SpecialAction.
                if (!String.IsNullOrEmpty(step.glowFocus))
                {
                    // GameObject.Find returns only active objects, so for these three names the
                    // matching village button is set up for the step before the lookup.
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

                    // The lookup is by object name in the loaded scenes. A miss only logs an error
                    // with the step id, and the step still runs SpecialAction.
                    GameObject glowFocus = GameObject.Find(step.glowFocus);

                    if (glowFocus != null)
                    {
                        // step.showGlow decides whether the target gets a glow in addition to the
                        // arrow.
                        CreateGlowAndArrowHighlight(step.showGlow, glowFocus, step.tipArrowData);
                    }
                    else
                    {
                        Debug.LogError("[TUTORIAL ERROR] Gameobject not found for tutorial step: " + step.id + " glowfocus object: " + step.glowFocus);
                    }
                }

                // SpecialAction decides when the player's action is done; indicators are cleared
                // afterwards whether or not a highlight was created.
                yield return StartCoroutine(SpecialAction(step));
                ClearTutorialIndicators();
                break;
            case "summon":
                menu_HeroSummoner summoner = null;
                // maxWait counts down by each frame's deltaTime, so the limit is 3 seconds of
                // scaled game time; when it runs out the key prompt is hidden and the step ends
                // without summoning.
                float maxWait = 3f;

                // maxWait is an extra security measure we don't want the tutorial to stall.
                while (summoner == null)
                {
                    summoner = VillageManager.TryGetMenu<menu_HeroSummoner>();
                    maxWait -= Time.deltaTime;

                    if (maxWait < 0)
                    {
                        overlay.specialActionKey.SetActive(false);
                        yield break;
                    }

                    yield return null;
                }
                
                // The prefab screen is hidden only once the summoner menu has been found.
                tutorialPrefabScreen.gameObject.SetActive(false);

                // Summons the step's character with the step's hero piece quantity and an empty
                // string as the third argument.
                summoner.SummonHero(step.character, step.heroPieceQuantity, string.Empty);

                // After 5 seconds of scaled time the character's class ID is added to
                // availableClasses; a step interrupted before then adds nothing.
                yield return new WaitForSeconds(5f);
                availableClasses.Add(step.character.classID);
                break;
            case "summonReal":
                // Logs a warning, then waits each frame until the user owns a unit of class ID 41.
                Debug.LogWarning("summoning");

                while (BlitzHelper.currentUser.GetUnitByClassID(41) == null)
                {
                    yield return null;
                }

                // The extra wait uses step.duration as plain scaled seconds, without the tutorial
                // timescale factor that most other steps apply.
                yield return new WaitForSeconds(step.duration);
                break;
            case "WaitForSummonerClose":
                {
                    subMenu_SummonResult summonResultMenu = null;
                    //choose button was pressed or chaos shards ran out
                    float summonResultWaitTimeout = 0.5f;
                    while (summonResultMenu == null && summonResultWaitTimeout >= 0.0f)
                    {
                        summonResultMenu = UnityEngine.Object.FindObjectOfType<subMenu_SummonResult>();
                        summonResultWaitTimeout -= Time.deltaTime;
                        yield return null;
                    }

                    // The back button is set up for the step before waiting on the result screen.
                    UIStateHelper_SetActiveForStep(UITutorialType.Back_Button);
                    // activeInHierarchy turns false when the result object or any parent is
                    // deactivated; a destroyed menu compares equal to null and also ends the loop.
                    while (summonResultMenu != null && summonResultMenu.gameObject.activeInHierarchy)
                    {
                        yield return null;
                    }
                    // Closes the summoner and disables its hitbox, the same pair of calls the
                    // leaveSummoner case makes.
                    VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroSummoner);
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_ButtonSummonHitbox, false, false);
                    break;
                }
            case "leaveSummoner":
                // Each leave step hides the prefab screen, closes one menu and then waits a
                // skippable duration scaled by the tutorial timescale.
                tutorialPrefabScreen.gameObject.SetActive(false);
                VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroSummoner);
                UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_ButtonSummonHitbox, false, false);
                yield return SkippableWait(step.duration * TutorialData.Instance.timescale);
                break;
            case "leaveMap":
                tutorialPrefabScreen.gameObject.SetActive(false);
                // Only the map menu is closed; the summon hitbox is left unchanged here.
                VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_Map);
                yield return SkippableWait(step.duration * TutorialData.Instance.timescale);
                break;
            case "leaveHeroCollection":
                tutorialPrefabScreen.gameObject.SetActive(false);
                // Besides closing the hero collection, any open story popup is closed first.
                PopupManager.Instance().CloseStoryPopup();
                VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
                yield return SkippableWait(step.duration * TutorialData.Instance.timescale);
                break;
            case "battle":
                // Requests the big load into a story battle, passing -1 as the second argument,
                // and waits until the loader stops fading before touching the battle setup.
                Singleton<LoadingManager>.Instance.ShowBigLoad(null, -1f, null, GameState.Battle, GameMode.Story);
                while (Singleton<LoadingManager>.Instance.isFading == true)
                {
                    yield return null;
                }

                tutorialPrefabScreen.gameObject.SetActive(false);
                PopupManager.Instance().CloseStoryPopup();
                background.gameObject.SetActive(false);
                // BattleInitData gets the map and battle ID from the step, then the display names
                // looked up in BattleDB by battle ID and by that battle's zone ID.
                BattleInitData.SetMap(step.mapID);
                BattleInitData.SetBattleID(step.battleID);
                DB.Battle bd = DB.BattleDB.GetAllBattles()[step.battleID];
                BattleInitData.levelName = bd.localizedDisplayName;
                BattleInitData.areaName = DB.BattleDB.s_BattleZones[bd.zoneID].localizedName;

                // this allows us to modify the queued story battle
                // so that it appears at the correct time and place
                foreach (var sp in queuedBattleStories)
                {
                    // Every story still in queuedBattleStories gets this step's battle ID,
                    // including stories queued before earlier battle steps.
                    sp.battleID = step.battleID;
                }

                // check if we allow hero picker to select the heroes
                // or if we force a specific set
                if (step.useHeroPicker)
                    BattleInitData.heroes =
                        BattleInitData.heroes.Where(step.FilterHeroesForBattle).ToList();
                else
                    BattleInitData.heroes =
                        BlitzHelper.currentUser.units.Values.Where(step.FilterUnitForProperHeroPicker).ToList();
                // Enemies are rebuilt as one array per wave, in the order GSBattleEnemy returns
                // the waves for this battle.
                BattleInitData.enemies = new List<Character[]>();

                foreach (var enemyWave in GSBattleEnemy.GetBattleEnemies(step.battleID))
                {
                    BattleInitData.enemies.Add(enemyWave.Value.ToArray());
                }

                // Heroes are matched to owned units by class ID. The unit loop does not stop at
                // the first match, so the last owned unit of that class wins. Heroes without an
                // owned unit get placeholder IDs counting down from 0: with two unowned heroes,
                // the first gets 0 and the second -1.
                int fakeUnits = 0;
                foreach (var character in BattleInitData.heroes)
                {
                    bool hasUnit = false;
                    foreach (var unit in BlitzHelper.currentUser.units)
                    {
                        if (character.classID == unit.Value.classID)
                        {
                            character.unitID = unit.Key;
                            hasUnit = true;
                        }
                    }

                    if (hasUnit == false) character.unitID = fakeUnits--;
                }

                // Auto battle is switched off in PlayerPrefs before the battle is entered.
                PlayerPrefs.SetInt("BattleOptions_AutoBattle", 0);
                // EnterBattle is only called when the game is not already in the Battle state; the
                // step then waits for the pre-battle transition to finish either way.
                if (GameStateManager.GetGameState() != GameState.Battle)
                {
                    Singleton<PreBattleClearManager>.Instance.EnterBattle();
                }

                while (Singleton<PreBattleClearManager>.Instance.IsTransitioning())
                {
                    yield return null;
                }
                // Before the scripted parts the base time scale is set to 1, delayStart is on only
                // for the delayEnemies special action, and the battle is flagged as a tutorial
                // battle.
                Core.TimeScaleManager.SetBaseTimeScale(1f);
                BattleManager.Instance().delayStart = step.specialAction == "delayEnemies";
                BattleManager.Instance().isTutorialBattle = true;
                // Battle 105 is started here through BattleStartAuthentication with the heroes'
                // unit IDs, placeholders included. Dialogue stays off until the skill panel is
                // active. Every wait loop in the scripted battles breaks out once
                // CombatHelper_IsBattleScene reports false, so leaving the battle scene releases
                // the step.
                if (bd.ID == 105)
                {
                    DialogueManager.s_Enabled = false;
                    BattleStart.BattleStartAuthentication(step.battleID, BattleInitData.heroes.Select(c => c.unitID).ToList());

                    while (!BattleUIManager.Instance().skillSelectionPanel.isActiveAndEnabled)
                    {
                        if (!CombatHelper_IsBattleScene()) break;
                        yield return null;
                    }

                    // During the scripted part hero crits are off and the forced friendship chance
                    // is 0; after the battle the chance is set to float.MinValue.
                    CombatHelper_DisableHeroCrits();
                    CombatHelper_SetForcedHeroFriendshipChance(0.0f);
                    DialogueManager.s_Enabled = true;
                    // After wave 2 is reached and 0.2 seconds pass, the step also waits until no
                    // popup is active.
                    yield return WaitForBattleWave(2);
                    yield return new WaitForSeconds(0.2f);

                    while (PopupManager.Instance().IsPopupActive())
                    {
                        if (!CombatHelper_IsBattleScene()) break;
                        yield return null;
                    }

                    // Waits for class 183 to become the active character, then for currentWave to
                    // reach at least 1; the active character is read from characterTurnManager on
                    // every frame.
                    while (BattleManager.Instance().characterTurnManager.activeCharacter.character.classID != 183)
                    {
                        if (!CombatHelper_IsBattleScene()) break;
                        yield return null;
                    }

                    while (BattleManager.Instance().currentWave < 1)
                    {
                        if (!CombatHelper_IsBattleScene()) break;
                        Debug.LogWarning("starting group: " + BattleManager.Instance().currentWave);
                        yield return null;
                    }

                    yield return new WaitForSeconds(0.1f);
                    // tutorialTrueStrike is raised 0.1 seconds after the wave condition, and the
                    // step then waits until class 183 is no longer the active character.
                    tutorialTrueStrike = true;

                    while (BattleManager.Instance().characterTurnManager.activeCharacter.character.classID == 183)
                    {
                        if (!CombatHelper_IsBattleScene()) break;
                        yield return null;
                    }

                    Debug.LogWarning("step ended");
                }

                if (bd.ID == 106)
                {
                    // start wave 1

                    while (!BattleUIManager.Instance().skillSelectionPanel.isActiveAndEnabled)
                    {
                        if (!CombatHelper_IsBattleScene()) break;
                        yield return null;
                    }

                    // Battle 106 records analytics events 101061 to 101063 as it passes each
                    // phase. Crits are off, the friendship chance is forced to 0 and the
                    // auto-skill description is hidden until the forced heal is done.
                    Singleton<AnalyticsManager>.Instance.DoTutorialStep("battle 106, wave 1", 101061);
                    CombatHelper_DisableHeroCrits();
                    CombatHelper_SetForcedHeroFriendshipChance(0.0f);
                    hideAutoSkillDescription = true;
                    // The forced heal begins on the turn of class 155.
                    while (BattleManager.Instance().characterTurnManager.activeCharacter.character.classID != 155)
                    {
                        if (!CombatHelper_IsBattleScene()) break;
                        yield return null;
                    }

                    // Places the focus highlight at a fixed position with a 2.5 scale before skill
                    // 1 is forced; the focus is hidden again once the skill is selected.
                    overlay.Focus(
                        new Vector2(183.5f, 63f),
                        Vector2.zero,
                        Vector2.zero,
                        Vector2.one * 0.5f,
                        Vector3.one * 2.5f);
                    yield return Battle_ForceSkillSelect(1, ScriptLocalization.TXT_SCRIPTS_Tutorial_UseYourHeal);

                    overlay.HideFocus();
                    // After the skill, the tap-to-attack prompt is placed at a fixed position with
                    // the heal hint, and both class arguments are 183.
                    yield return Battle_TapToAttackWait(new Vector2(-767f, 291f), ScriptLocalization.TXT_SCRIPTS_Tutorial_HealNatalia, 183, 183);

                    overlay.tapToAttack.SetActive(false);
                    // Three seconds of scaled time after the tap prompt is hidden, the description
                    // flag is cleared and skill button 1 loses its greyscale.
                    yield return new WaitForSeconds(3f);

                    hideAutoSkillDescription = false;
                    BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[1].GetComponentInChildren<UIDesaturater>().SetGreyscaled(false);
                    Singleton<AnalyticsManager>.Instance.DoTutorialStep("battle 106, wave 2", 101062);

                    // Waits for currentWave 2, then 6 seconds of scaled time, then the end of the
                    // heroes' turn.
                    while (BattleManager.Instance().currentWave < 2)
                    {
                        if (!CombatHelper_IsBattleScene()) break;
                        yield return null;
                    }

                    yield return new WaitForSeconds(6f);

                    while (BattleManager.Instance().isHeroesTurn)
                    {
                        if (!CombatHelper_IsBattleScene()) break;
                        yield return null;
                    }

                    // Waits until a hero of class 89 is present, then until no class 89 hero has
                    // more than 8 hp; Any returns false when none are left, so the loop also ends
                    // if that hero is gone.
                    while (!BattleManager.Instance().characterManager.getChars(BattleCharacter.Group.HERO).Any(bc => bc.character.classID == 89))
                    {
                        if (!CombatHelper_IsBattleScene()) break;
                        yield return null;
                    }

                    Singleton<AnalyticsManager>.Instance.DoTutorialStep("battle 106, wave 3", 101063);

                    while (BattleManager.Instance().characterManager.getChars(BattleCharacter.Group.HERO).Any(bc => (bc.character.classID == 89) && bc.character.hp > 8))
                    {
                        if (!CombatHelper_IsBattleScene()) break;
                        yield return null;
                    }

                    // From that point the forced friendship chance is 1 for the rest of the
                    // battle.
                    CombatHelper_SetForcedHeroFriendshipChance(1.0f);
                }

                if (bd.ID == 107)
                {
                    // Battle 107 only records analytics. The wave numbers in the labels run one
                    // ahead of currentWave: the "wave 2" event is sent once currentWave reaches 1,
                    // and "wave 3" once it reaches 2.
                    Singleton<AnalyticsManager>.Instance.DoTutorialStep("battle 107, wave 1", 101071);

                    while (BattleManager.Instance().currentWave < 1)
                    {
                        if (!CombatHelper_IsBattleScene()) break;
                        yield return null;
                    }

                    Singleton<AnalyticsManager>.Instance.DoTutorialStep("battle 107, wave 2", 101072);

                    while (BattleManager.Instance().currentWave < 2)
                    {
                        if (!CombatHelper_IsBattleScene()) break;
                        yield return null;
                    }

                    Singleton<AnalyticsManager>.Instance.DoTutorialStep("battle 107, wave 3", 101073);
                }

                if (bd.ID == 203)
                {
                    // Battle 203 enables the combat options UI, then waits for the skill panel to
                    // become active.
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Combat_Options);

                    while (!BattleUIManager.Instance().skillSelectionPanel.isActiveAndEnabled)
                    {
                        if (!CombatHelper_IsBattleScene()) break;
                        yield return null;
                    }
                }

                // Every battle step ends by waiting for BattleManager.IsBattleOver, without the
                // battle scene check used by the scripted waits.
                while (!BattleManager.IsBattleOver())
                {
                    yield return null;
                }

                // The forced friendship chance is reset to float.MinValue once the battle is over;
                // the scripted parts set it to 0 and 1.
                CombatHelper_SetForcedHeroFriendshipChance(float.MinValue);
                break;
            case "startWave":
                // make sure that the battle is not delayed after the speech
                FindObjectOfType<BattleManager>().delayStart = false;

                // the previous pre-battle speech may still be running
                // close it to allow the wave to start
                PopupManager.Instance().CloseStoryPopup();

                break;
            case "hideSpeech":
                // close the speech that may still be open
                PopupManager.Instance().CloseStoryPopup();

                break;
            case "tracking":
                {
                    // The step's specialAction string is sent as the analytics label and
                    // stepNumber as its numeric id.
                    Singleton<AnalyticsManager>.Instance.DoTutorialStep(step.specialAction, step.stepNumber);
                    break;
                }
            case "rankupTutorial":
                {
                    // Destroys the intro tutorial camera if one exists, then opens the hero
                    // collection set up for the user's unit of class 86.
                    if (introTutorialCamera != null) Destroy(introTutorialCamera.gameObject);
                    VillageManager.Instance.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, (menu) =>
                    {
                        menu.Setup(true, BlitzHelper.currentUser.GetUnitByClassID(86).unitID);
                    });

                    menu_HeroCollections collectionMenu = null;

                    // Polls TryGetMenu every frame, with no timeout, until the hero collection
                    // menu exists.
                    while (collectionMenu == null)
                    {
                        collectionMenu = VillageManager.TryGetMenu<menu_HeroCollections>();
                        yield return null;
                    }

                    // Only the rank-up button is enabled and allowed, and it gets glow and arrow.
                    UITutorialType[] tutButtons = { UITutorialType.Village_HeroRankupButton };
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_HeroRankupButton); 
                    overlay.SetAllowedButtons(tutButtons);
                    CreateGlowAndArrowHighlight(true, collectionMenu.m_ButtonRankup.gameObject, step.tipArrowData);
                    // After the menu reports rankupTutDone, indicators are cleared at once but the
                    // required target only after 5 more seconds of scaled time.
                    while (!collectionMenu.rankupTutDone)
                    {
                        yield return null;
                    }

                    ClearTutorialIndicators();
                    yield return new WaitForSeconds(5f);
                    overlay.ClearUITutorialRequiredTarget();
                    break;
                }

            case "ARENASTART_unlockArenaButton":
                {
                    // After 0.1 seconds the arena button type is enabled; the button is then
                    // deactivated and set to half scale on X and Y before ZoopAnimation starts on
                    // it, and the step lasts another 0.5 seconds.
                    yield return new WaitForSeconds(0.1f);

                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_ButtonArena);
                    VillageManager.Instance.m_ButtonArena.gameObject.SetActive(false);
                    VillageManager.Instance.m_ButtonArena.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                    ZoopAnimation.StartZoop(VillageManager.Instance.m_ButtonArena.gameObject, true);
                    yield return new WaitForSeconds(0.5f);
                    break;
                }

// =========================================================================
// This part through the following comment explain the tutorial for challenging
// a player in arena and the extension of allowing you to choose the hero team
// under specific restrictions.

            case "ARENASTART_forceClickArena":
                {
                    // prepare the right heroes in the PlayerPrefs to allow
                    // the tutorial down the left path
                    List<int> heroIDs = new List<int>();

                    // For each of MAX_SELECTABLE_UNITS slots, reads the remembered PvP unit ID
                    // from PlayerPrefs, defaulting to INVALID_ID. An ID the user does not own is
                    // replaced by the strongest owned unit not already picked for an earlier slot,
                    // and the replacement is written back to PlayerPrefs.
                    for ( int i = 0; i < subMenu_HeroPicker.MAX_SELECTABLE_UNITS; ++i )
                    {
                        int unitID = PlayerPrefs.GetInt(
                            String.Format( SubMenu_PvpTeamSelect.REMEMBER_SELECTED_UNIT_KEY, i ),
                            subMenu_HeroPicker.INVALID_ID
                        );

                        // Find a unit for this index
                        if ( !BlitzHelper.currentUser.units.ContainsKey( unitID ) )
                        {
                            // Selection trace: the first unit not in heroIDs is taken because
                            // ContainsKey still fails for the missing ID; each later unit replaces
                            // it only with strictly higher displayPower, since equal power hits
                            // the continue. Powers 50, 80, 80 pick the first unit with 80. When
                            // every unit is already taken, the missing ID is saved as it is.
                            foreach ( var charPair in BlitzHelper.currentUser.units )
                            {
                                var chID = charPair.Value.unitID;
                                var ch = charPair.Value;

                                // do not allow duplicate units
                                if ( heroIDs.Contains( chID ) ) continue;

                                // if we already know a unit and it has a higher power, use that
                                if ( BlitzHelper.currentUser.units.ContainsKey( unitID )
                                    && BlitzHelper.currentUser.units[unitID].displayPower >= ch.displayPower ) continue;

                                // only accept this unit if it has higher power
                                unitID = chID;
                            }

                            // save the choice
                            PlayerPrefs.SetInt(
                                String.Format( SubMenu_PvpTeamSelect.REMEMBER_SELECTED_UNIT_KEY, i ),
                                unitID
                            );
                        }

                        // heroIDs holds each slot's final ID, so later slots never pick a unit
                        // already assigned to an earlier slot by replacement.
                        heroIDs.Add( unitID );
                    }

                    // setup the arena highlight.
                    // need to update here so that we can allow clicking it
                    // after the popup is closed.
                    UITutorialType[] tutButtons = { UITutorialType.Village_ButtonArena };
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_ButtonArena);
                    overlay.SetAllowedButtons(tutButtons);

                    // The arena button gets glow and arrow; the step then waits, without a
                    // timeout, until the arena menu is found.
                    CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonArena.gameObject, step.tipArrowData);

                    // wait for the Arena menu to open
                    menu_Pvp pvpMenu = null;

                    while (pvpMenu == null)
                    {
                        pvpMenu = VillageManager.TryGetMenu<menu_Pvp>();
                        yield return null;
                    }

                    // while this part of the tutorial is running, the click target is blocked
                    // forece it out here to ensure the fight button shows up like normal
                    ClearTutorialIndicators();
                    overlay.ClearUITutorialRequiredTarget();

                    break;
                }

            case "ARENASTART_forceClickFight":
                {
                    menu_Pvp pvpMenu = null;
                    // The arena menu must appear within 2 seconds of scaled time; otherwise the
                    // step ends without creating a highlight.
                    float waitTimeout = 2f;

                    while (pvpMenu == null)
                    {
                        pvpMenu = VillageManager.TryGetMenu<menu_Pvp>();
                        waitTimeout -= Time.deltaTime;

                        if ( waitTimeout < 0f ) yield break;

                        yield return null;
                    }

                    // setup the fight highlight
                    UITutorialType[] tutButtons = { UITutorialType.Arena_Fight };
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Arena_Fight);
                    overlay.SetAllowedButtons(tutButtons);

                    // Highlights the fight button with glow, then waits until a versus menu can be
                    // found before clearing the indicators and the required target.
                    CreateGlowAndArrowHighlight(true, pvpMenu.fightButton.gameObject, step.tipArrowData);

                    // wait for the fight to begin
                    menu_PvpVersusMenu versusMenu = null;

                    while (versusMenu == null)
                    {
                        versusMenu = VillageManager.TryGetMenu<menu_PvpVersusMenu>();
                        yield return null;
                    }

                    // while this part of the tutorial is running, the click target is blocked
                    // forece it out here to ensure the fight button shows up like normal
                    ClearTutorialIndicators();
                    overlay.ClearUITutorialRequiredTarget();

                    break;
                }

            case "ARENASTART_forceClickTeamSelectFight":
                {
                    SubMenu_PvpTeamSelect teamSelectMenu = null;

                    // Searches the scene by type every frame until the team select submenu exists.
                    while ( teamSelectMenu == null )
                    {
                        teamSelectMenu = UnityEngine.Object.FindObjectOfType<SubMenu_PvpTeamSelect>();
                        yield return null;
                    }

                    UITutorialType[] tutButtons = { UITutorialType.Arena_Fight };
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Arena_Fight);
                    overlay.SetAllowedButtons(tutButtons);

                    // The team select's start button is the only allowed target and gets glow and
                    // arrow.
                    CreateGlowAndArrowHighlight(true, teamSelectMenu
                        .m_StartGameButton.gameObject, step.tipArrowData);

                    // make sure the battle definitely uses step-by-step
                    // if it is enabled, this must be set BEFORE adopted units are created
                    PlayerPrefs.SetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, 0);
                    
                    // pause here and wait for the battle to start, then end the menu
                    while (GameStateManager.GetGameState() != GameState.Battle) yield return null;

                    // Indicators and the required target are cleared once the game state is
                    // Battle, then the step lasts 3 more seconds of scaled time.
                    ClearTutorialIndicators();
                    overlay.ClearUITutorialRequiredTarget();

                    yield return new WaitForSeconds( 3f );
                    break;
                }

            case "ARENASTART_storyBattle":
                {
                    // Shows the step's story lines in a popup with every ID at -1 and waits for
                    // the completion callback.
                    DB.StoryDB.BattleStory sp = new DB.StoryDB.BattleStory(-1, -1, -1, -1, -1, -1, step.story.ToArray());
                    bool storyCompleted = false;

                    PopupManager.Instance().NewStoryPopup(sp, delegate ()
                    {
                        storyCompleted = true;
                    }, true);

                    while (!storyCompleted) yield return null;
                    break;
                }

            case "ARENASTART_battleEnd":
                {
                    // Outside a battle the step ends at once; otherwise it waits until the Battle
                    // state ends or currentWave equals 1, then 1.5 more seconds.
                    if (GameStateManager.GetGameState() != GameState.Battle) break;

                    while ( GameStateManager.GetGameState() == GameState.Battle && BattleManager.Instance().currentWave != 1 )
                        yield return null;

                    yield return new WaitForSeconds(1.5f);
                    break;
                }

            case "ARENASTART_storyBattleEnd":
                {
                    // Same story popup and wait as ARENASTART_storyBattle, followed by clearing
                    // the required target.
                    DB.StoryDB.BattleStory sp = new DB.StoryDB.BattleStory(-1, -1, -1, -1, -1, -1, step.story.ToArray());
                    bool storyCompleted = false;

                    PopupManager.Instance().NewStoryPopup(sp, delegate ()
                    {
                        storyCompleted = true;
                    }, true);

                    while (!storyCompleted) yield return null;

                    overlay.ClearUITutorialRequiredTarget();
                    break;
                }

            case "POSTARENA_OpenPvpAnimTrophy":
                {
                    // wait for village to load
                    while (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
                        yield return null;

                    // wait until the win-animation has finished
                    // it was closed in a previous tutorial step
                    menu_Pvp pvpMenu = null;
                    // The 0.5 second window counts down by scaled deltaTime. If no arena menu
                    // showed up, a new one is opened with Setup, and the second loop waits for it
                    // without a timeout.
                    float waitTimeout = 0.5f;

                    // maxWait is an extra security measure we don't want the tutorial to stall.
                    while (pvpMenu == null && waitTimeout > 0.0f)
                    {
                        pvpMenu = VillageManager.TryGetMenu<menu_Pvp>();
                        waitTimeout -= Time.deltaTime;
                        yield return null;
                    }

                    // or open a new menu?
                    if (pvpMenu == null)
                    {
                        VillageManager.Instance.OpenMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, (menu) => menu.Setup());
                    }

                    while (pvpMenu == null)
                    {
                        pvpMenu = VillageManager.TryGetMenu<menu_Pvp>();
                        yield return null;
                    }

                    // A further 0.6 seconds of scaled time pass once the arena menu exists.
                    yield return new WaitForSeconds(0.6f);

                    break;
                }

            case "Wait_HeroPickSkill":
                {
                    subMenu_HeroSkills heroSkillsMenu = null;

                    // Polls the scene by type every frame until the hero skills submenu exists.
                    while (heroSkillsMenu == null)
                    {
                        heroSkillsMenu = UnityEngine.Object.FindObjectOfType<subMenu_HeroSkills>();
                        yield return null;
                    }

                    // Unlocks the skill named "protector 01", then allows and highlights the list
                    // item returned by GetLevelableSkillListItem.
                    heroSkillsMenu.TutorialUnlockSpecificSkill("protector 01");

                    UITutorialType[] skillTargets = { UITutorialType.HeroMenu_SkillListItem };
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.HeroMenu_SkillListItem);
                    overlay.SetAllowedButtons(skillTargets);
                    CreateGlowAndArrowHighlight(true, heroSkillsMenu.GetLevelableSkillListItem().gameObject, step.tipArrowData);

                    SkillInfoPopup infoPopup = null;

                    // The step ends as soon as a SkillInfoPopup exists and does not clear the
                    // highlight; Wait_HeroUpgradeSkill clears indicators in both of its branches.
                    while (infoPopup == null)
                    {
                        infoPopup = UnityEngine.Object.FindObjectOfType<SkillInfoPopup>();
                        yield return null;
                    }

                    break;
                }

            case "Wait_HeroUpgradeSkill":
                {
                    // first wait for the skill info popup
                    SkillInfoPopup infoPopup = null;

                    // Polls the scene by type every frame until the skill info popup exists.
                    while ( infoPopup == null )
                    {
                        infoPopup = UnityEngine.Object.FindObjectOfType<SkillInfoPopup>();
                        yield return null;
                    }

                    // text if we can afford the upgrade
                    // if we do not have enough gold, we will never be able to continue -> skip tutorial
                    if ( !infoPopup.TutorialCanAffordUpgrade() )
                    {
                        // In this branch the step ends right after the cleanup; the break leaves
                        // the switch.
                        ClearTutorialIndicators();
                        overlay.ClearUITutorialRequiredTarget();
                        break;
                    }
                    else
                    {
                        // When the upgrade is affordable, only the upgrade button is allowed and
                        // highlighted; the step waits for tutSkillIsUpgraded, then 1.5 seconds
                        // before releasing the required target.
                        UITutorialType[] skillTargets = { UITutorialType.HeroMenu_SkillUpradeButton };
                        UITutorialStateManager.Instance.SetEnabled(UITutorialType.HeroMenu_SkillUpradeButton);
                        overlay.SetAllowedButtons(skillTargets);
                        CreateGlowAndArrowHighlight(true, infoPopup.m_Button.gameObject, step.tipArrowData);
                    }

                    while (!infoPopup.tutSkillIsUpgraded) yield return null;
                    ClearTutorialIndicators();
                    yield return new WaitForSeconds( 1.5f );
                    overlay.ClearUITutorialRequiredTarget();
                    break;
                }

            case "PRECAER_ShowWheel":
                {
                    // wait for village
                    while (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
                        yield return null;

                    // wait for map
                    menu_Map map = null;

                    // Polls TryGetMenu every frame, with no timeout, until the map menu exists.
                    while (map == null)
                    {
                        map = VillageManager.TryGetMenu<menu_Map>();
                        yield return null;
                    }

                    // overlayButtonPressed is cleared before the button is shown, so a press from
                    // an earlier step does not end this wait.
                    overlay.overlayButtonPressed = false;
                    overlay.overlayButton.gameObject.SetActive(true);
                    overlay.specialActionPropertyWheel.SetActive(true);

                    // The cover is made half transparent black (alpha 0.5) behind the property
                    // wheel.
                    overlay.blackCover.color = new Color(0, 0, 0, 0.5f);
                    overlay.blackCover.gameObject.SetActive(true);

                    overlay.specialActionPropertyWheel.SetActive(true);

                    while (!overlay.overlayButtonPressed) yield return null;

                    // After the overlay button is pressed, the cover, button and wheel are hidden.
                    overlay.blackCover.gameObject.SetActive(false);
                    overlay.overlayButton.gameObject.SetActive(false);
                    overlay.specialActionPropertyWheel.SetActive(false);

                    break;
                }

            case "PRECAER_ClickProperties":
                {
                    // This tutorial step is meant to draw the player's attention to the property button
                    // once the map view is reached. The arrow needs to be adjusted for this.

                    // wait for village
                    while (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
                        yield return null;

                    // wait for map
                    subMenu_HeroPicker heroPicker = null;

                    // Polls the scene by type every frame until a subMenu_HeroPicker exists,
                    // before the arrow is placed.
                    while ( heroPicker == null )
                    {
                        heroPicker = UnityEngine.Object.FindObjectOfType<subMenu_HeroPicker>();
                        yield return null;
                    }

                    // The general arrow is shown without its text box; PointText supplies the hint
                    // text further down.
                    overlay.arrowGeneral.gameObject.SetActive(true);
                    overlay.arrowGeneralTextBox.gameObject.SetActive(false);

                    // no idea if these stick, but they do need to be called for the arrow to show up properly
                    overlay.arrowGeneral.anchorMin = new Vector2(1f, 1f);
                    overlay.arrowGeneral.anchorMax = new Vector2(1f, 1f);
                    overlay.arrowGeneral.pivot = new Vector2(1, 1);
                    // Anchor, pivot, position and the rotation of arrowParent place the arrow at
                    // the top right of its parent.
                    overlay.arrowGeneral.anchoredPosition = new Vector2(-297, -81);
                    overlay.arrowParent.eulerAngles = new Vector3(1, 1, 133.14f);

                    // Shows the uppercased localized hint at an offset and focuses a fixed region
                    // with a stretched scale.
                    PointText(ScriptLocalization.Tutorial_PROPERTIES_CheckOutProperties.ToUpper(), new Vector2(0, -104f));
                    overlay.Focus(new Vector2(1323f, 387f), new Vector2(1, 1), new Vector2(1, 1), new Vector2(1, 1), new Vector3(3.6f,1,1));

                    // overlayButtonPressed is reset and only the map property button is allowed
                    // while waiting for the tooltip.
                    overlay.overlayButtonPressed = false;
                    UITutorialType[] propButton = { UITutorialType.Village_MapPropertyButton };
                    overlay.SetAllowedButtons(propButton);

                    // wait for the property popup to appear
                    while (GameObject.Find("PropertyToolTip") == null) yield return null;

                    // close it
                    GameObject.Find("PropertyToolTip").SetActive(false);
                    // The tooltip found by name is deactivated and the story popup closed; after
                    // 0.15 seconds the focus, required target, overlay button and arrow are reset,
                    // with the arrow parent's rotation back at zero.
                    PopupManager.Instance().CloseStoryPopup();

                    yield return new WaitForSeconds(0.15f);

                    overlay.HideFocus();
                    overlay.ClearUITutorialRequiredTarget();
                    overlay.overlayButton.gameObject.SetActive(false);
                    overlay.arrowParent.eulerAngles = new Vector3(0f, 0f, 0f);
                    overlay.arrowGeneral.gameObject.SetActive(false);
                    break;
                }

            case "HARDMODE_OpenAndScrollMap":
                {
                    // wait for village
                    while (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
                        yield return null;

                    // tell map not to reset lastselected indices
                    freeMapControl = true;

                    // temporarily reset the map indices to the first
                    BlitzPlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, 0);
                    // Both map prefs are reset to index 0 before the map opens.
                    BlitzPlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, 0);

                    // open the map
                    menu_Map map = null;
                    // OpenMenu is called, then TryGetMenu is polled until the map is found;
                    // freeMapControl stays true until HARDMODE_WaitClickHard clears it.
                    VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Map);

                    while (map == null)
                    {
                        map = VillageManager.TryGetMenu<menu_Map>();
                        yield return null;
                    }

                    // free up scrolling and selection
                    map.SetLocation(0);
                    // SetLocation(0) and SetMission(0) put the open map at the same first indices
                    // written to the prefs above.
                    map.SetMission(0);

                    yield return new WaitForSeconds(0.1f);
                    break;
                }

            case "HARDMODE_WaitClickHard":
                {
                    // reset map
                    menu_Map map = null;

                    // The overlay button flag is reset, only the hard mode button is allowed, and
                    // the focus is placed before the map is opened.
                    overlay.overlayButtonPressed = false;

                    UITutorialType[] butTargets = { UITutorialType.Village_MapHardMode };
                    overlay.SetAllowedButtons(butTargets);
                    overlay.Focus(new Vector2(101f, 368f), new Vector2(1, 1), new Vector2(1, 1), new Vector2(1, 1), Vector3.one);

                    // Opens the map menu and polls TryGetMenu until it is found, then places the
                    // arrow.
                    VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Map);

                    while (map == null)
                    {
                        map = VillageManager.TryGetMenu<menu_Map>();
                        yield return null;
                    }

                    overlay.arrowGeneral.gameObject.SetActive(true);
                    overlay.arrowGeneralTextBox.gameObject.SetActive(false);

                    // no idea if these stick, but they do need to be called for the arrow to show up properly
                    overlay.arrowGeneral.anchorMin = new Vector2(1f, 1f);
                    overlay.arrowGeneral.anchorMax = new Vector2(1f, 1f);
                    overlay.arrowGeneral.pivot = new Vector2(1, 1);
                    // The arrow is placed at a fixed offset from the top-right anchor and rotated
                    // by setting its own eulerAngles.
                    overlay.arrowGeneral.anchoredPosition = new Vector2(-537, -167);
                    overlay.arrowGeneral.eulerAngles = new Vector3(1, 1, 133.14f);

                    // check and display the unlock popup
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_MapHardMode);

                    var unlockStory = new DB.StoryDB.BattleStory(-1, -1, -1, -1, -1, -1, step.story.ToArray());
                    // The unlock story opens without a completion callback, so the step's wait
                    // depends on the map's difficulty selection instead of the dialogue.
                    PopupManager.Instance().NewStoryPopup(unlockStory, false, true);

                    while (menu_Map.s_SelectedDifficulty != 1) yield return null;

                    // Once menu_Map.s_SelectedDifficulty equals 1, the focus, required target,
                    // overlay button and arrow are reset and the story popup is closed.
                    overlay.HideFocus();
                    overlay.ClearUITutorialRequiredTarget();
                    overlay.overlayButton.gameObject.SetActive(false);
                    overlay.arrowGeneral.eulerAngles = new Vector3(0f, 0f, 0f);
                    overlay.arrowGeneral.gameObject.SetActive(false);

                    PopupManager.Instance().CloseStoryPopup();
                    // Clears the freeMapControl flag that HARDMODE_OpenAndScrollMap set.
                    freeMapControl = false;

                    break;
                }

            case "slot4Unlock":
                {
                    // wait for the hero picker menu
                    MapHeroWindows heroPicker = null;

                    // Polls the scene by type every frame until the map hero windows exist.
                    while (heroPicker == null)
                    {
                        heroPicker = UnityEngine.Object.FindObjectOfType<MapHeroWindows>();
                        yield return null;
                    }

                    // change the text to show the EP2 level
                    heroPicker.m_FourthWindowLockIcon.SetActive(true);
                    heroPicker.m_FourthWindowLockText.gameObject.SetActive(true);
                    // The lock text joins two localized strings and the level GSLevelUnlock
                    // returns for the "fourth slot" feature; it stays visible for 0.3 seconds
                    // before the unlock animation replaces the icon and text.
                    heroPicker.m_FourthWindowLockText.text = ScriptLocalization.TXT_SCRIPTS_HeroPicker_UnlocksAt + "\n" + ScriptLocalization.TXT_UI_Generic_Level + " " + GSLevelUnlock.ByFeature("fourth slot");

                    yield return new WaitForSeconds( 0.3f );

                    overlay.specialActionSlot4UnlockAnim.SetActive(true);
                    heroPicker.m_FourthWindowLockIcon.SetActive(false);
                    heroPicker.m_FourthWindowLockText.gameObject.SetActive(false);

                    yield return new WaitForSeconds( 1f );

                    // One second after the animation starts, the hero select fight type is enabled
                    // and the map's hero picker recounts.
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight);
                    VillageManager.Instance.GetMenu<menu_Map>(VillageManager.MenuType.Menu_Map).heroPicker.UpdateCount();
                    break;
                }


            // =========================================================================
            // This part through the following comment explains how
            // the player requests the first side quest. It is significantly
            // shorter than the general arena explanation.

            case "SIDEQUEST_PART1START_forceClickSideQuest":
                {
                    // setup the quests highlight.
                    // need to update here so that we can allow clicking it
                    // after the popup is closed.
                    UITutorialType[] tutButtons = { UITutorialType.Village_ButtonQuests };
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_ButtonQuests);
                    overlay.SetAllowedButtons(tutButtons);

                    // The quests button gets glow and arrow once it is enabled and allowed.
                    CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonQuests.gameObject, step.tipArrowData);

                    // wait for the Quests menu to open
                    menu_SideQuests quests = null;

                    while (quests == null)
                    {
                        // Polls GetMenu every frame, with no timeout, until the side quest menu
                        // exists.
                        quests = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
                        yield return null;
                    }

                    // while this part of the tutorial is running, the click target is blocked
                    // forece it out here to ensure the fight button shows up like normal
                    ClearTutorialIndicators();
                    overlay.ClearUITutorialRequiredTarget();

                    break;
                }

            case "SIDEQUEST_PART1START_forceClickFindQuest":
                {
                    // GetMenu is called once, outside the wait; only the quest frames are polled
                    // until at least one exists.
                    menu_SideQuests quests = VillageManager.Instance.GetMenu<menu_SideQuests>( VillageManager.MenuType.Menu_SideQuests );

                    while (quests.questFrames == null || quests.questFrames.Count == 0)
                    {
                        yield return null;
                    }

                    // A negative slot index from GetOpenQuestSlot runs SkipSideQuestTutorial and
                    // ends the step.
                    int openSlot = quests.GetOpenQuestSlot();

                    // check if we have free slots and use the correct slot
                    if (openSlot < 0)
                    {
                        SkipSideQuestTutorial();
                        break;
                    }

                    // The chosen frame's pick button is switched to the tutorial type, so enabling
                    // Village_SideQuestPickQuestTutorial applies to that button; other frames keep
                    // their type.
                    var findButton = quests.questFrames[openSlot].pickQuestButton.GetComponent<UITutorialStateHandler>();
                    if ( findButton != null ) findButton.SetUIType( UITutorialType.Village_SideQuestPickQuestTutorial );

                    // setup the quest find highlight
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_SideQuestPickQuestTutorial);
                    // The pick button gets glow and arrow, and the step waits until the menu state
                    // is questList before clearing them.
                    CreateGlowAndArrowHighlight(true, quests.questFrames[openSlot].pickQuestButton.gameObject, step.tipArrowData);
                    while ( quests.currentState != menu_SideQuests.ScreenState.questList ) yield return null;
                    ClearTutorialIndicators();

                    break;
                }

            case "SIDEQUEST_PART1START_forceClickGo":
                {
                    // GetMenu is called once; the list items are polled until at least one exists.
                    menu_SideQuests quests = VillageManager.Instance.GetMenu<menu_SideQuests>( VillageManager.MenuType.Menu_SideQuests );
                    while ( quests.questListItems.Count == 0 ) yield return null;

                    QuestListItem beginnerSideQuest = null;

                    // Every item with side quest type 4 gets the tutorial Go type and the first of
                    // them moves to the top; every other item gets the normal Go type and moves to
                    // the bottom. Types 1, 4, 4, 2 end in sibling order 4, 4, 1, 2.
                    for ( int i = 0; i < quests.questListItems.Count; ++i )
                    {
                        // try to highlight the beginner's quest
                        var stateHandler = quests.questListItems[i].buttonGO.GetComponent<UITutorialStateHandler>();

                        if ( quests.questListItems[i].GetCurrentSideQuest().type == 4 )
                        {
                            if ( stateHandler != null ) stateHandler.SetUIType( UITutorialType.Village_SideQuestGoTutorial );

                            if ( beginnerSideQuest == null )
                            {
                                beginnerSideQuest = quests.questListItems[i];
                                quests.questListItems[i].transform.SetAsFirstSibling();
                            }
                        }
                        else
                        {
                            quests.questListItems[i].transform.SetAsLastSibling();
                            if ( stateHandler != null ) stateHandler.SetUIType( UITutorialType.Village_SideQuestGo );
                        }
                    }

                    // When no type 4 quest is in the list the side quest tutorial is skipped.
                    if ( beginnerSideQuest == null )
                    {
                        SkipSideQuestTutorial();
                        break;
                    }

                    // setup the quest go highlight
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_SideQuestGoTutorial);
                    // The first type 4 item's button gets glow and arrow, and the step waits until
                    // the menu state is teamSelect.
                    CreateGlowAndArrowHighlight(true, beginnerSideQuest.button.gameObject, step.tipArrowData);
                    while ( quests.currentState != menu_SideQuests.ScreenState.teamSelect ) yield return null;
                    ClearTutorialIndicators();

                    // now try to equip the specific hero and class
                    var tutSelectHelper = quests.teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();

                    // The team select helper is filtered to the user's unit of class 183.
                    int oCard = BlitzHelper.currentUser.GetUnitByClassID( 183 ).unitID;

                    tutSelectHelper.ApplyTutorialFilter( oCard );

                    break;
                }

            case "SIDEQUEST_PART1START_forceClickStartQuest":
                {
                    menu_SideQuests quests = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
                    // The team select component is taken from the menu's teamSelectGO; its start
                    // button gets glow and arrow.
                    var teamSelect = quests.teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();

                    CreateGlowAndArrowHighlight(true, teamSelect.m_StartGameButton.gameObject, step.tipArrowData);

                    // route the fight button through the tutorial so we know when it was pressed
                    bool fightPressed = false;
                    // The existing callback is captured first, then the field is replaced by a
                    // wrapper that sets fightPressed and forwards the quest to the captured
                    // callback when there is one.
                    Action<UserSideQuest> fightButtonAction = teamSelect.fightButtonCb;
                    teamSelect.fightButtonCb = quest =>
                    {
                        fightPressed = true;
                        if (fightButtonAction != null) fightButtonAction(quest);
                    };

                    while (!fightPressed) yield return null;
                    // After the press, indicators are cleared and the step waits until the menu
                    // state equals the ScreenState default value.
                    ClearTutorialIndicators();

                    while (quests.currentState != default(menu_SideQuests.ScreenState)) yield return null;

                    break;
                }

            case "SIDEQUEST_PART1SPEEDUP_forceClickSpeedUp":
                {
                    menu_SideQuests quests = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);

                    // the first speed up is free
                    quests.questFrames[0].tutorialFixedcost = 0;
                    // SetCostText refreshes the displayed cost of frame 0 after its tutorial cost
                    // is set to 0.
                    quests.questFrames[0].SetCostText();

                    // Highlights frame 0's speed-up button with glow and waits until the current
                    // side quest on that frame has a nonzero complete value.
                    CreateGlowAndArrowHighlight(true, quests.questFrames[0].speedUpButton.gameObject, step.tipArrowData);
                    while (quests.questFrames[0].currentUserSideQuest.complete == 0) yield return null;
                    ClearTutorialIndicators();

                    break;
                }

            case "SIDEQUEST_PART1COLLECT_forceClickCollect":
                {
                    menu_SideQuests quests = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);

                    // The collect type is enabled and its glow forced on; the arrow helper is
                    // called without a target object.
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_SideQuestCollect);
                    UITutorialStateManager.Instance.SetGlowing(UITutorialType.Village_SideQuestCollect, overrideState: true);
                    CreateGlowAndArrowHighlight(false, null, step.tipArrowData);

                    bool collectPressed = false;
                    // The listener is kept in a local so RemoveListener detaches the same instance
                    // once the press is seen.
                    UnityAction collectAction = () => collectPressed = true;
                    quests.questFrames[0].openChestButton.onClick.AddListener(collectAction);

                    while (!collectPressed) yield return null;

                    quests.questFrames[0].openChestButton.onClick.RemoveListener(collectAction);
                    UITutorialStateManager.Instance.SetGlowing(UITutorialType.Village_SideQuestCollect, overrideState: false);
                    ClearTutorialIndicators();

                    // wait until the reward sequence is closed
                    bool rewardSequenceCompleted = false;
                    // Same pattern for the reward sequence: subscribe a stored handler, poll the
                    // flag, then unsubscribe.
                    RewardSequenceScreen.RewardSquenceCompleted rewardCompletedHandler = () => rewardSequenceCompleted = true;
                    RewardSequenceScreen.OnRewardSquenceCompleted += rewardCompletedHandler;
                    while (!rewardSequenceCompleted) yield return null;
                    RewardSequenceScreen.OnRewardSquenceCompleted -= rewardCompletedHandler;

                    break;
                }

            case "SIDEQUEST_PART2START_waitClickGo":
                {
                    // setup the quest go highlight and show on-demand by when
                    // the quest is requested
                    menu_SideQuests quests = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);

                    // find the go? button
                    while (quests.questListItems.Count == 0) yield return null;

                    QuestListItem beginnerSideQuest = null;

                    // Same sorting and type changes as the part 1 Go step; the type change and the
                    // sibling move are done in the opposite order for other quests, which leaves
                    // the same result.
                    for ( int i = 0; i < quests.questListItems.Count; ++i )
                    {
                        // try to highlight the beginner's quest
                        var stateHandler = quests.questListItems[i].buttonGO.GetComponent<UITutorialStateHandler>();

                        if ( quests.questListItems[i].GetCurrentSideQuest().type == 4 )
                        {
                            if ( stateHandler != null ) stateHandler.SetUIType( UITutorialType.Village_SideQuestGoTutorial );

                            if ( beginnerSideQuest == null )
                            {
                                beginnerSideQuest = quests.questListItems[i];
                                quests.questListItems[i].transform.SetAsFirstSibling();
                            }
                        }
                        else
                        {
                            if ( stateHandler != null ) stateHandler.SetUIType( UITutorialType.Village_SideQuestGo );
                            quests.questListItems[i].transform.SetAsLastSibling();
                        }
                    }

                    // Without a type 4 quest the tutorial is skipped. Otherwise, unlike part 1, no
                    // arrow is placed: only the tutorial Go type is enabled and the step waits for
                    // the teamSelect state.
                    if ( beginnerSideQuest == null )
                    {
                        SkipSideQuestTutorial();
                        break;
                    }

                    // setup the quest go highlight
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_SideQuestGoTutorial);

                    // wait until the team picker is shown
                    while (quests.currentState != menu_SideQuests.ScreenState.teamSelect) yield return null;

                    break;
                }

            case "SIDEQUEST_PART2START_waitClickStartQuest":
                {
                    menu_SideQuests quests = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
                    var tutSelectHelper = quests.teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();

                    // this is really hacky, but we want the auto team button
                    // to work seamlessly for the main tutorial ..
                    tutSelectHelper.ButtonAutoTeam();

                    // Fight, auto team and back are all enabled and an arrow helper is created
                    // without a target; leaving the teamSelect state by any route ends the wait.
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_SideQuestSelectFight);
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_SideQuestAutoTeam);
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Back_Button);

                    CreateGlowAndArrowHighlight(false, null, step.tipArrowData);
                    while ( quests.currentState == menu_SideQuests.ScreenState.teamSelect ) yield return null;
                    ClearTutorialIndicators();

                    break;
                }

            case "DRAFTDUNGEON_PART1START_forceClickDraftDungeon":
                {
                    // Enables the draft dungeon button with forced glow and indication, waits
                    // without a timeout until its menu is returned, then turns glow and indication
                    // off before clearing.
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_DraftDungeon);
                    UITutorialStateManager.Instance.SetGlowing(UITutorialType.Village_DraftDungeon, overrideState: true);
                    UITutorialStateManager.Instance.SetIndicated(UITutorialType.Village_DraftDungeon, indicate: true);

                    menu_DraftDungeon menu = null;
                    while ( menu == null )
                    {
                        menu = VillageManager.Instance.GetMenu<menu_DraftDungeon>(VillageManager.MenuType.Menu_DraftDungeon);
                        yield return null;
                    }

                    UITutorialStateManager.Instance.SetGlowing(UITutorialType.Village_DraftDungeon, overrideState: false);
                    UITutorialStateManager.Instance.SetIndicated(UITutorialType.Village_DraftDungeon, indicate: false);
                    ClearTutorialIndicators();
                    overlay.ClearUITutorialRequiredTarget();

                    break;
                }

            case "DRAFTDUNGEON_PART1START_forceClickFight":
                {
                    menu_DraftDungeon menu = null;
                    while ( menu == null )
                    {
                        menu = VillageManager.Instance.GetMenu<menu_DraftDungeon>(VillageManager.MenuType.Menu_DraftDungeon);
                        yield return null;
                    }

                    // The draft dungeon fight and back types are enabled and the fight button gets
                    // glow and arrow.
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_DraftDungeonFight);
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Back_Button);
                    CreateGlowAndArrowHighlight(true, menu.m_FightButton.gameObject, step.tipArrowData);

                    // The wait ends when the Battle state begins. If the draft dungeon menu closes
                    // first, isTutorial is cleared and the inner break leaves only this while
                    // loop, so the indicators are still cleared.
                    while ( GameStateManager.GetGameState() != GameState.Battle )
                    {
                        // if the menu somehow closes, stop the tutorial to prevent blocking
                        if ( VillageManager.Instance != null && !VillageManager.Instance.IsMenuOpen( VillageManager.MenuType.Menu_DraftDungeon ) )
                        {
                            isTutorial = false;
                            break;
                        }

                        yield return null;
                    }

                    ClearTutorialIndicators();

                    break;
                }

            case "QUICKLOOT_forceQuickLoot":
                {
                    // ===== WAIT UNTIL MENU OPEN AND MAP LAOADED =====

                    // re-open map after correct property has been equipped
                    if ( !VillageManager.Instance.IsMenuOpen( VillageManager.MenuType.Menu_Map ) )
                    { VillageManager.Instance.OpenMenu( VillageManager.MenuType.Menu_Map ); }

                    // The map is fetched right after the open call, with no wait for it to appear.
                    menu_Map map = VillageManager.Instance.GetMenu<menu_Map>(VillageManager.MenuType.Menu_Map);

                    // The station comes from GSProperties by QUICK_LOOT_TUTORIAL_BATTLE_PROPERTY;
                    // a false return from TutorialSelectBattle ends the step without any
                    // highlight.
                    var station = GSProperties.ByIdAsInt(IntroTutorialManager.QUICK_LOOT_TUTORIAL_BATTLE_PROPERTY);
                    if (map.TutorialSelectBattle(station) == false)
                    {
                        yield break;
                    }

                    // wait for correct station to be focused
                    while (map.m_LocationCarousel.IsStopped() == false)
                        yield return null;

                    // ===== ACTUALLY SET THE FLUFFIN HIGHLIGHT =====

                    CreateGlowAndArrowHighlight(true, map.m_QuickButton, step.tipArrowData);

                    while (!map.m_QuickLoot.activeSelf) yield return null;

                    // Once the quick loot submenu is active, the highlight moves from the quick
                    // button to the submenu's start button.
                    ClearTutorialIndicators();
                    DB.SubMenu_QuickLoot quickLoot = map.m_QuickLoot.GetComponent<DB.SubMenu_QuickLoot>();
                    CreateGlowAndArrowHighlight(true, quickLoot.m_ButtonStart.gameObject, step.tipArrowData);

                    // waitForQuickLoot is used twice: the start button's listener clears it first,
                    // then it is set true again and cleared by the reward sequence event through
                    // the same action.
                    bool waitForQuickLoot = true;
                    UnityAction waitForQuickLootAction = () =>
                    {
                        waitForQuickLoot = false;
                    };
                    quickLoot.m_ButtonStart.onClick.AddListener(waitForQuickLootAction);

                    while ( waitForQuickLoot == true ) yield return null;
                    quickLoot.m_ButtonStart.onClick.RemoveListener(waitForQuickLootAction);
                    ClearTutorialIndicators();

                    // ===== WAIT UNTIL SUBMENU CLOSED OR REWARD SEQUENCE CLOSED =====

                    waitForQuickLoot = true;
                    // Each use of the method group waitForQuickLootAction.Invoke builds a new
                    // delegate, but delegates with the same target and method compare equal, so
                    // the -= below removes the one added here.
                    RewardSequenceScreen.OnRewardSquenceCompleted += waitForQuickLootAction.Invoke;
                    while ( waitForQuickLoot == true ) yield return null;
                    RewardSequenceScreen.OnRewardSquenceCompleted -= waitForQuickLootAction.Invoke;

                    // Mission selection on the map is unlocked only after the reward sequence
                    // completes.
                    map.TutorialUnlockMissionSelection();

                    break;
                }

            case "waitForPlayerTurn":
                {
                    // Turns auto battle off through menu_BattleOptions, then waits for the battle
                    // to enter PLAYER_SKILL_SELECTION.
                    menu_BattleOptions.ToggleAutoBattle(false);
                    while (BattleManager.GetCurrentState() != BattleManager.BattleState.PLAYER_SKILL_SELECTION)
                        yield return null;
                    break;
                }

            default:
                // An empty type, as judged by Core.Str.IsEmpty, passes silently; any other
                // unmatched type is logged as an error, and in both cases the step ends
                // immediately.
                if (!Core.Str.IsEmpty(step.type))
                {
                    Debug.LogError("unhandled tutorial step type: \"" + step.type + "\".");
                }

                break;
        }
    }
}
