/*
 * Runs the introductory tutorial. Start waits for the tutorial data, finds saved progress from the
 * checkpoint keys the user holds, and plays the story. It then runs the intro battle if its key is
 * missing, loads or waits for the village, and runs each intro sequence step. The static helpers
 * compare the checkpointKeys map (checkpoint number to key id) with the user's key set to grant
 * keys and report progress. The battle coroutines pause the flow until the player taps an overlay,
 * taps a character or picks a skill, and they toggle the shared blockCharacterSelection flag while
 * they wait.
 */
using System;
using System.Linq;           
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;       
using Core;

using Hashtable = System.Collections.Hashtable;
using Random = UnityEngine.Random;

public partial class IntroTutorialManager : MonoBehaviour {

    /// <summary>
    /// Becomes true only at the end of Start, after every intro step has run.
    /// </summary>
    public static bool IsInitialized() {return Instance != null && Instance.initialized; }

    public static event TutorialEnded OnTutorialEnd;

    /// <summary>
    /// Unknown checkpoint numbers log an error and add nothing. The server message and the local
    /// add (count 1) happen only when the user lacks the key, so repeat calls send nothing.
    /// </summary>
    public static void GiveCheckpointKey(int checkpoint) {
        Debug.Log($"{nameof(IntroTutorialManager)}.ClearedCheckpoint: {checkpointsCleared}.");
        if (!checkpointKeys.ContainsKey(checkpoint)) { Debug.LogError("[INTRO TUTORIAL MANAGER] checkpoint key not found for checkpoint:" + checkpoint); return; }
        if (!BlitzHelper.currentUser.keys.ContainsKey(checkpointKeys[checkpoint])) {
            ServerManager.Instance.SendMSG_addKey(checkpointKeys[checkpoint]);
            BlitzHelper.currentUser.keys.Add(checkpointKeys[checkpoint], 1);
        }
    }

    /// <summary>
    /// Complete means the user holds every key in checkpointKeys. An empty map gives true.
    /// </summary>
    public static bool IsIntroductoryTutorialComplete() {
        foreach (int key in checkpointKeys.Values) {
            if (!BlitzHelper.currentUser.keys.ContainsKey(key)) return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the highest checkpoint number whose key is held, not how many are held. For example,
    /// keys for checkpoints 1 and 3 give 3. A missing user or key set, no held keys, or an empty
    /// map all give 0.
    /// </summary>
    public static int GetIntroTutorialProgress() {
        int maxVal = 0;
        foreach (int checkpoint in checkpointKeys.Keys) {
            if (BlitzHelper.currentUser == null) return 0;
            if (BlitzHelper.currentUser.keys == null) return 0;
            if (BlitzHelper.currentUser.keys.ContainsKey(checkpointKeys[checkpoint])) {
                if (checkpoint > maxVal) { maxVal = checkpoint; }
            }
        }
        return maxVal;
    }

    /// <summary>
    /// Instance is set here so the static helpers and ConditionalTutorialsCheck can reach this
    /// component before Start runs.
    /// </summary>
    private void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Walks introSequence, where each enterCheckpoint step raises targetIndex. A battle step sets
    /// the flag and a waitForVillage step clears it, and the walk stops at the first of these
    /// reached once targetIndex &gt;= savedIntroProgress. Step keys missing from steps are skipped.
    /// For example, with [battle, enterCheckpoint, waitForVillage] and progress 0, it stops on the
    /// battle and returns false; with progress 1 it stops on waitForVillage and returns true.
    /// </summary>
    private bool ShouldLoadVillageScene() {
        bool shouldLoadVillage = false;
        int targetIndex = 0;
        for (int i = 0; i < TutorialData.Instance.introSequence.Count; i++) {
            string stepKey = TutorialData.Instance.introSequence[i];
            if (!TutorialData.Instance.steps.ContainsKey(stepKey)) continue;
            TutorialStep step = TutorialData.Instance.steps[stepKey];
            if (Str.Equals(step.type, "battle")) {
                shouldLoadVillage = true;
                if (targetIndex >= savedIntroProgress) break;
            }
            if (Str.Equals(step.type, "waitForVillage")) {
                shouldLoadVillage = false;
                if (targetIndex >= savedIntroProgress) break;
            }
            if (Str.Equals(step.type, "enterCheckpoint")) { targetIndex++; }

        }
        return !shouldLoadVillage;
    }

    /// <summary>
    /// Each stage is awaited before the next starts: data, story, intro battle, village, then the
    /// intro steps.
    /// </summary>
    private IEnumerator Start() {
        bool inVillage = GameStateManager.GetGameState() == GameState.Village;
        Debug.Log($"{nameof(IntroTutorialManager)}.{nameof(Start)}. OriginalScene: {TutorialData.Instance?.originalScene}, currentScene: {GameStateManager.GetGameState()}.");
        // The log above uses ?. because the data may not exist yet; this loop checks again once
        // per frame.
        while (TutorialData.Instance == null) {
            Debug.Log($"[INTRO TUTORIAL MANAGER] Data has not been generated.");
            yield return null;
        }

        // savedIntroProgress becomes the checkpoint whose key equals
        // checkpointData.requireCheckpointKey, but only if the user holds that key. Otherwise it
        // keeps its prior value.
        foreach (int checkpointKey in checkpointKeys.Keys) {
            if (checkpointKeys[checkpointKey] == checkpointData.requireCheckpointKey) {
                if (BlitzHelper.currentUser != null) {
                    if (BlitzHelper.currentUser.keys != null) {
                        if (BlitzHelper.currentUser.keys.ContainsKey(checkpointData.requireCheckpointKey)) {
                            savedIntroProgress = checkpointKey;
                            Debug.Log($"[INTRO TUTORIAL MANAGER] Saved Intro Progress is: {savedIntroProgress}.");
                            break;
                        }
                    }
                }

            }
        }
        // Computed before the story so it uses the progress found above.
        bool loadVillage = ShouldLoadVillageScene();
        // The story starts from the saved checkpoint and must finish before the battle or village.
        IEnumerator story = TutorialData.Instance.introStory.LoadStory(this.gameObject.transform, savedIntroProgress);
        yield return StartCoroutine(story);
        // The intro battle is loaded until its key is held, and the village logic waits until that
        // battle counts as completed.
        if (!BlitzHelper.currentUser.HasKey(StartSceneManager.INTRO_BATTLE_KEY)) {
            // LoadIntroBattle sets isIntroBattle, which later sends LoadVillage down its
            // post-battle path.
            yield return LoadIntroBattle();
            yield return new WaitUntil(() => CompletedBattleInTutorial());
        }
        // When loadVillage is false, the village is expected to be loaded already, so only its
        // readiness is awaited.
        if (loadVillage) {
            Debug.Log(loadVillage);
            yield return LoadVillage();
            // On a fresh village load, the village manager must exist and report ready before
            // the village is cached.
            while (VillageManager.Instance == null || !VillageManager.Instance.IsReady()) { yield return null; }
        } else yield return new WaitUntil(() => VillageManager.Instance.IsReady());
        // The village is cached here for use by the intro steps.
        village = VillageManager.Instance;
        // The intro sequence's steps (its checkpoints give their keys) run once the village is there.
        foreach (string stepId in TutorialData.Instance.introSequence) {
            if (TutorialData.Instance.steps.ContainsKey(stepId)) yield return DoTutorialStep(TutorialData.Instance.steps[stepId]);
        }
        initialized = true;
    }

    /// <summary>
    /// Returns false when no manager exists; otherwise runs the check with ConditionalTutType.NONE.
    /// </summary>
    public static bool ConditionalTutorialsCheck() {
        if (Instance == null) return false;
        return Instance.CheckForConditionalTutorials(ConditionalTutType.NONE);
    }


    /// <summary>
    /// Overhead panels are hidden every frame during the intro battle. A pending conditional check
    /// retries once the village is ready and no tutorial is running.
    /// </summary>
    void Update() {

        if (BattleUIManager.Instance() != null && isIntroBattle) {
            BattleUIManager.Instance().hideAllOverheadPanels();
        }

        //RETRY CONDITIONAL TUTORIAL CHECKS
        if (!isTutorial && GameStateManager.GetGameState() == GameState.Village && pendingConditionalCheck && VillageManager.Instance != null && VillageManager.Instance.IsReady()) {
            // The flag is cleared before the check, so each request triggers at most one retry.
            pendingConditionalCheck = false;
            ConditionalTutorialsCheck();
        }
    }

    /// <summary>
    /// Builds BattleInitData from the firstBattleStep step: one hero, and one enemy array per group
    /// from GSBattleEnemy, in the dictionary's iteration order.
    /// </summary>
    IEnumerator LoadIntroBattle() {
        TutorialStep battleStep = TutorialData.Instance.steps[TutorialData.Instance.firstBattleStep];
        BattleInitData.SetMap(battleStep.mapID); BattleInitData.SetBattleID(battleStep.battleID);
        BattleInitData.heroes = new List<Character> { battleStep.character };
        List<Character[]> enemies = new List<Character[]>();
        Dictionary<int, List<Character>> battleEnemies = GSBattleEnemy.GetBattleEnemies(battleStep.battleID);
        foreach (KeyValuePair<int, List<Character>> group in battleEnemies) { enemies.Add(group.Value.ToArray()); }
        BattleInitData.enemies = enemies;
        // Set before entering the battle so Update hides the overhead panels.
        isIntroBattle = true;
        // Auto battle is switched off for the intro battle.
        PlayerPrefs.SetInt("BattleOptions_AutoBattle", 0);
        LoadingManager.Instance.MarkPartialProgress(0.6f);
        PreBattleClearManager.Instance.EnterBattle();
        while (PreBattleClearManager.Instance.IsTransitioning()) { yield return null; }
        isIntroBattleReady = true;
        // The battle's main camera is stored in sceneCam and disabled after the transition ends.
        if (Camera.main != null) {
            sceneCam = Camera.main;
            sceneCam.enabled = false;
        }
        TimeScaleManager.SetBaseTimeScale(1);
    }

    /// <summary>
    /// After the intro battle, the village is entered through the post-battle path. Otherwise
    /// EnterVillageFirstTime is used, and both paths wait for IsDone.
    /// </summary>
    IEnumerator LoadVillage() {
        if (isIntroBattle) {
            PostBattleClearManager.Instance.EnterVillage();
            while (!PostBattleClearManager.Instance.IsDone()) { yield return null; }
            LoadingManager.Instance.MarkPartialProgress(0.6f);
            // Resetting both flags ends the panel hiding in Update.
            isIntroBattle = false; isIntroBattleReady = false;
            // Waits until a main camera exists, then stores it and disables it as the battle path
            // does.
            while (Camera.main == null) { yield return null; }
            sceneCam = Camera.main;
            sceneCam.enabled = false;
        }
        else {
            LoadingManager.Instance.MarkPartialProgress(0.6f);
            PostBattleClearManager.Instance.EnterVillageFirstTime();
            while (!PostBattleClearManager.Instance.IsDone()) { yield return null; }
        }
    }

    /// <summary>
    /// Blocks character selection while the overlay focuses on pos, until its button is pressed.
    /// </summary>
    IEnumerator Battle_GradientHighlightWait(Vector2 pos, string txt) {
        blockCharacterSelection = true;
        overlay.Focus(pos, Vector2.one * 0.5f, Vector2.one * 0.5f, Vector2.one * 0.5f, Vector3.one, txt);
        // The pressed flag is reset before the button is shown so an earlier press cannot end the
        // wait.
        overlay.overlayButtonPressed = false;
        overlay.overlayButton.gameObject.SetActive(true);
        while (!overlay.overlayButtonPressed) { yield return null; }
        overlay.overlayButton.gameObject.SetActive(false);
        overlay.HideFocus();
        blockCharacterSelection = false;
    }
    /// <summary>
    /// A class ID of 0 or less, such as the default -10, turns off forcing or locking. The wait
    /// ends when a character of lockSelectionClassID is tapped, or any character while no lock is
    /// set. If lockClassID is not positive, that lock comes from a value set elsewhere.
    /// </summary>
    private IEnumerator Battle_TapToAttackWait(Vector2 pos, string txt, int forceSelectClassID = -10, int lockClassID = -10) {
        overlay.tapToAttack.SetActive(true);
        overlay.tapToAttack.GetComponent<RectTransform>().anchoredPosition = pos;
        ZoopAnimation.StartZoop(overlay.zoopTapToAttack.gameObject);
        overlay.zoopTapToAttack.gameObject.GetComponentInChildren<Text>().text = txt;
        bool firstTap = false;
        // The forced class is searched among heroes first, then among each enemy group. The target
        // is clicked only when a character is active and that target is not already targeted.
        if (forceSelectClassID > 0) {
            BattleCharacter forceSelectChar = null;
            foreach (BattleCharacter character in BattleManager.Instance().characterManager.heroes.Values) {
                if (character.character.classID == forceSelectClassID) { forceSelectChar = character; break; }
            }
            if (forceSelectChar == null) {
                foreach (Dictionary<int, BattleCharacter> enemyGroup in BattleManager.Instance().characterManager.enemies.Values) {
                    List<BattleCharacter> enemyGroupCharacters = enemyGroup.Values.ToList();
                    foreach (BattleCharacter enemy in enemyGroupCharacters) {
                        if (enemy.character.classID == forceSelectClassID) { forceSelectChar = enemy; break; }
                    }
                }
            }
            if (forceSelectChar != null) {
                blockCharacterSelection = false;
                if (BattleManager.Instance().characterTurnManager.activeCharacter != null &&
                BattleManager.Instance().skillManager.m_TargetedCharacter != forceSelectChar) BattleManager.Instance().charClicked(forceSelectChar);
            }
        }
        if (lockClassID > 0) {
            lockSelectionClassID = lockClassID;
        }
        // Declared before assignment so the same delegate reference can be unsubscribed after the
        // wait.
        BattleManager.characterTapped tapCallback = null;
        tapCallback = (BattleCharacter target) => {
            if (lockSelectionClassID <= 0 || target.character.classID == lockSelectionClassID) firstTap = true;
        };
        BattleManager.onCharacterTapped += tapCallback;
        blockCharacterSelection = false;
        yield return new WaitForEndOfFrame();
        while (firstTap == false) {
            // Any mouse release hides the overlay focus, while the loop keeps waiting for a
            // qualifying tap.
            if(Input.GetMouseButtonUp(0)) overlay.HideFocus();
            yield return null;
        }
        BattleManager.onCharacterTapped -= tapCallback;
        overlay.tapToAttack.SetActive(false);
        // Resetting to -10 removes the lock, so later taps are accepted for any class.
        lockSelectionClassID = -10;
    }
    /// <summary>
    /// Resets tutorialSkillSelected, highlights the button at index 1, and waits for the skill
    /// selection panel to set that flag again.
    /// </summary>
    private IEnumerator Battle_ForceSkillSelect(int skillIndex, string txtHead, string txtBody) {
        ZoopAnimation.StartZoop(overlay.zoopUseAoe.gameObject);
        blockCharacterSelection = true;

        BattleUIManager.Instance().skillSelectionPanel.tutorialSkillSelected = false;
        overlay.zoopUseAoeTextHead.text = txtHead; overlay.zoopUseAoeTextBody.text = txtBody;

        GameObject targetGo = BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[1].mIconMask.gameObject;
        CreateGlowAndArrowHighlight(true, targetGo.gameObject);
        while (BattleUIManager.Instance().skillSelectionPanel.tutorialSkillSelected == false) {
            // The other button (index 0 when skillIndex is 1, otherwise 1) is disabled and greyed
            // each frame while the wait lasts.
            if (BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[skillIndex == 1 ? 0 : 1] != null) {
                BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[skillIndex == 1 ? 0 : 1].interactable = false;
                BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[skillIndex == 1 ? 0 : 1].GetComponentInChildren<UIDesaturater>().SetGreyscaled(true);
                BattleUIManager.Instance().skillSelectionPanel.mSelectionIndicator.gameObject.SetActive(false);
            }
            // The overlay is re-shown each frame it is found inactive.
            if (!overlay.zoopUseAoe.gameObject.activeInHierarchy) overlay.zoopUseAoe.gameObject.SetActive(true);
            yield return null;
        }
        blockCharacterSelection = false;
        overlay.zoopUseAoe.gameObject.SetActive(false);
        ClearTutorialIndicators();
    }

    /// <summary>
    /// currentWave counts from 0 and targetWave from 1, so targetWave 2 matches currentWave 1. A
    /// wave transition still under way is then waited out.
    /// </summary>
    IEnumerator WaitForBattleWave(int targetWave) {
        while (BattleManager.Instance() == null || BattleManager.Instance().currentWave + 1 != targetWave) { yield return null; }
        while (BattleManager.GetCurrentState() == BattleManager.BattleState.TRANSITION) { yield return null; }
    }

}
