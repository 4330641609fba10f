/*
 * Runs a turn-based battle as a Unity singleton MonoBehaviour. MainBattleLoop runs Initialize
 * first; for each wave it then runs StartWave and WaveBattleLoop, and finally OnBattleEnd. Each
 * round walks CharTurnManager.sortedCharacters, and every living character gets a pre-turn phase,
 * action selection, the action itself and a post-turn phase. Selection finishes once
 * selectedAction is set through UseSkill, which is reached from charClicked or FinishChargedSkill.
 * EndBattle sets battleEnded and battleEndedWinFlag, which WaveContinues and every loop check in
 * order to stop. Static accessors and events expose battle state to other systems and return
 * defaults when no instance exists.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Core;
using DB;
using I2.Loc;
using ServerObjects;
using UnityEngine;
using UnityEngine.SceneManagement;
using SkillTarget = SkillTargetManager.SkillTarget;

public partial class BattleManager : MonoBehaviour
{
	#region Variables
	
    /// <summary>
    /// Raised by StartWave with a 1-based wave number (currentWave + 1), after movement and any
    /// boss intro but before the wave indicator and passives.
    /// </summary>
    public static event BattleManager.waveStart onWaveStart;
    /// <summary>
    /// Raised as the last step of OnBattleEnd, after the win flag, end audio and end story.
    /// </summary>
    public static event BattleManager.battleOver onBattleOver;
    /// <summary>
    /// Raised only through the static RewardsReceived relay; OnDestroy clears its subscribers.
    /// </summary>
    public static event BattleManager.rewardsReceived onRewardsReceived;
    /// <summary>
    /// Raised by charClicked after the tutorial filters pass, before the tap retargets or triggers
    /// a skill.
    /// </summary>
    public static event BattleManager.characterTapped onCharacterTapped;
    /// <summary>
    /// RailManager taken from the map prefab that Initialize instantiates; CleanUp destroys it only
    /// on a full clean up.
    /// </summary>
    public RailManager map;
    public bool secondAttemptAllowed;
	public UnityEngine.Events.UnityAction secondAttemptAction;

    //intialization
    public BattleUIManager battleUIManager;
    /// <summary>
    /// Created in Initialize. It holds the heroes and, per wave index, the enemy dictionaries read
    /// by WaveContinues, GetEnemyTeam and GetEnemyCountRemainingThisWave.
    /// </summary>
    public CharManager characterManager;
    /// <summary>
    /// Both entries are also in REQUIRED_BUNDLE_LIST.
    /// </summary>
    public static List<string> TUTORIAL_REQUIRED_BUNDLE_LIST = new List<string>{"sprite_healthbars_bundle", "railmovementsettings"};
    public static List<string> REQUIRED_BUNDLE_LIST = new List<string>
    {
        "sprite_shared_ui", "sprite_storyavatar_bundle", "sprite_hero_bundle", "sprite_property_bundle", "sprite_skill_bundle", "sprite_status_bundle", "sprite_background_bundle", "sprite_itemandcurrency_bundle", "sprite_pet_bundle", "shared_menus_battle",
        "sprite_healthbars_bundle", "railmovementsettings"
    };
    /// <summary>
    /// When true, StartWave sends tutorial wave analytics and the CharacterSetupError popup takes
    /// no action on dismissal.
    /// </summary>
    public bool isTutorialBattle;
    public static string BATTLE_SCENE_BUNDLE = "scene_battle";

    //character turns
    public CharTurnManager characterTurnManager;
    /// <summary>
    /// m_TargetedCharacter is the unit currently marked as target; charClicked ignores taps while
    /// it is null.
    /// </summary>
    public SkillManager skillManager;
    /// <summary>
    /// Reset to null at the start of every SelectAction, set by UseSkill, and passed to
    /// StartAction, which does nothing when it is null.
    /// </summary>
    public ActionUseData selectedAction = null;
    public bool isHeroesTurn;
    /// <summary>
    /// Filled by setupTargetIndicators and set to null before each skill of a sequence runs in
    /// StartAction.
    /// </summary>
    public List<BattleCharacter> possibleTargets;

    //state stuff
    public int currentWave = -1;
    /// <summary>
    /// StartWave sets TRANSITION, SelectAction sets one of the two selection states, StartAction
    /// sets ACTION_IN_PROGRESS and PostTurnPhase sets ACTION_DONE. Update stops waiting for the
    /// select animation once the state leaves the selection states.
    /// </summary>
    public BattleState currentState;
    /// <summary>
    /// When the active character's animator reports either state hash, Update treats the select
    /// animation as finished.
    /// </summary>
    public static List<int> HASHED_SELECT_STATE_NAMES = new List<int>{Animator.StringToHash("Select_Loop"), Animator.StringToHash("idle2")};
    /// <summary>
    /// Seconds Update waits for the select animation before it logs a warning and lets selection go
    /// on.
    /// </summary>
    public static float FAIL_SAFE_SELECT_WAIT_TIME = 2f;
	/// <summary>
	/// Upper bound, in seconds, on how long StartWave and OnBattleEnd wait on
	/// WaitForAnimation.waiting before moving on regardless.
	/// </summary>
	public static float FAIL_SAFE_ANIMATION_WAIT_TIME = 5f;
    /// <summary>
    /// Set by EndBattle and again by OnBattleEnd. WaveContinues, the wave loop in MainBattleLoop
    /// and the draft menus all stop once it is true.
    /// </summary>
    public ObscuredBool battleEnded;
    /// <summary>
    /// Only meaningful once battleEnded is true; OnWaveEnd, StartWave and MainBattleLoop read it to
    /// choose between the win and loss paths.
    /// </summary>
    public ObscuredBool battleEndedWinFlag;

    //debug
    private static BattleManager s_Singleton = null;
    /// <summary>
    /// Start times keyed by timer name; StartDebugTimer writes them and EndDebugTimer reads them.
    /// The unscaled map uses realtimeSinceStartup and so ignores game speed, while the scaled map
    /// uses Time.time.
    /// </summary>
    private Dictionary<string, float> debugUnscaledTimers = new Dictionary<string, float>();
    private Dictionary<string, float> debugScaledTimers = new Dictionary<string, float>();
    
    //others
    public ObscuredInt currentAreaID;
    /// <summary>
    /// Adds up Time.deltaTime in Update while playingSelectAnimation is set; StartSelectAnimation
    /// resets it to zero.
    /// </summary>
    private float selectTimer;
    private float switchTimer;
    /// <summary>
    /// Set by StartSelectAnimation and cleared only in Update; WaitForSelectAnimation polls it
    /// every frame.
    /// </summary>
    private bool playingSelectAnimation;
    /// <summary>
    /// Reset to false at the start of every wave.
    /// </summary>
    public bool endOfBattlePunch;

    /// <summary>
    /// Index of the next unused entry in BattleInitData.enemyReinforcements for the current wave.
    /// StartWave resets it to 0 and DeployReinforcements increments it once for each enemy it swaps
    /// in.
    /// </summary>
    public ObscuredInt reinforcementIndex;

    /// <summary>
    /// Set by WaitForWaveEndStory to whether the current wave had an after-wave story, so
    /// OnBattleEnd does not play that same entry a second time.
    /// </summary>
    private bool waveEndStoryPlayed;
    
    #endregion //Variables

    /// <summary>
    /// The enemies argument receives defeatedEnemies, the enemies killed over the whole battle, not
    /// the current wave's team.
    /// </summary>
    public delegate void battleOver(bool win, List<BattleCharacter> allies, List<BattleCharacter> enemies);

    public delegate void rewardsReceived(ServerObj_Response response, bool playerWin);

    public delegate void characterTapped(BattleCharacter character);

    public delegate void waveStart(int wave);

    /// <summary>
    /// Returns the instance whose Awake ran most recently, or null once OnDestroy has run.
    /// </summary>
    public static BattleManager Instance()
    {
        return s_Singleton;
    }

    /// <summary>
    /// Falls back to INITIALIZING when no battle exists, so callers outside a battle never see a
    /// selection or action state.
    /// </summary>
    public static BattleState GetCurrentState()
    {
        if (Instance() == null)
        {
            return BattleState.INITIALIZING;
        }
        return Instance().currentState;
    }

    public static bool IsBattleOver()
    {
        if (Instance() == null)
        {
            return false;
        }
        return Instance().battleEnded;
    }

    public static bool DidPlayerWin()
    {
        if (Instance() == null)
        {
            return false;
        }
        return Instance().battleEndedWinFlag;
    }

    /// <summary>
    /// Null when there is no battle or no turn manager; during a round it is the character the
    /// round loop is currently handling.
    /// </summary>
    public static BattleCharacter GetActiveCharacter()
    {
        if (Instance() == null)
        {
            return null;
        }
        if (Instance().characterTurnManager == null)
        {
            return null;
        }
        return Instance().characterTurnManager.activeCharacter;
    }
    
    public static int GetEnemyCountRemainingThisWave()
    {
        if (Instance() == null)
        {
            return 0;
        }
        // Returns 0 until StartWave has set a wave that the enemy dictionary contains, and returns
        // 0 after CleanUp has cleared characterManager.
        if (Instance().characterManager == null 
            || !Instance().characterManager.enemies.ContainsKey(Instance().currentWave)) 
        {
            return 0;
        }
        // Counts reinforcements not yet deployed this wave plus living enemies. With 4 queued,
        // reinforcementIndex 1 and 2 alive, this gives 3 + 2 = 5. A wave with no reinforcement
        // entry counts no reinforcements, as in PostTurnPhase.
        int remainingCount = Instance().currentWave < BattleInitData.enemyReinforcements.Count
            ? BattleInitData.enemyReinforcements[Instance().currentWave].Length - Instance().reinforcementIndex
            : 0;
        foreach (BattleCharacter battleCharacter in Instance().characterManager.enemies[Instance().currentWave].Values)
        {
            if (!battleCharacter.character.isDead)
            {
                remainingCount++;
            }
        }
        return remainingCount;
    }

    /// <summary>
    /// Returns every character CharManager reports for the current wave; null when there is no
    /// battle or no character manager.
    /// </summary>
    public static List<BattleCharacter> GetAllCurrentCharacters()
    {
        if (Instance() == null)
        {
            return null;
        }
        if (Instance().characterManager==null)
        {
            return null;
        }
        return Instance().characterManager.getChars(Instance().currentWave);
    }

    /// <summary>
    /// Only damage dealt to boss targets is added up, and it feeds the boss damage counter in the
    /// UI.
    /// </summary>
    public static void OnDamageApplied(BattleCharacter caster, BattleCharacter target, int amount)
    {
        if (Instance() == null)
        {
            return;
        }
        if (target.character.isBoss)
        {
            Instance().OnBossDamageDealt(amount);
        }
    }

    #region Loading

    /// <summary>
    /// Entry point for the whole battle. It runs as one coroutine on this MonoBehaviour, so
    /// disabling or destroying the object stops the entire battle flow.
    /// </summary>
    public void StartInitialization(GameObject mapPrefab, CharLoader charLoader)
    {
        StartCoroutine(MainBattleLoop(mapPrefab, charLoader));
    }

    #endregion //Loading

    #region Damage Count

    /// <summary>
    /// Running total of damage dealt to bosses in this battle, kept as an obscured value.
    /// </summary>
    private ObscuredInt bossDamageDealt;

    public int GetBossDamageDealt()
    {
        return bossDamageDealt;
    }

    /// <summary>
    /// Adds the amount to the total and animates the counter up to the new total; for example, 1200
    /// followed by 300 makes the counter run to 1500.
    /// </summary>
    private void OnBossDamageDealt(int amount)
    {
        this.bossDamageDealt += amount;
        this.battleUIManager.damageCounter.StartDamageCountAnimation(this.bossDamageDealt);
    }

    #endregion //Damage Count

    #region Battle Loops

    /// <summary>
    /// Initialize must finish first because it creates the managers, the map and all enemy groups
    /// that the wave loop reads.
    /// </summary>
    private IEnumerator MainBattleLoop(GameObject mapPrefab, CharLoader charLoader)
    {
        yield return Initialize(mapPrefab, charLoader);

        if (DebugLogSettings.BattleManagerInitializationLogs)
        {
            Debug.Log("DEBUG.BattleManager.InitializationLogs: Initialization complete.");
        }

        // Scripted battles stop after initialization, so no waves and no end sequence run from
        // this loop.
        if (BattleScripter.s_ScriptedBattle)
        {
            yield break;
        }

        // The tutorial holds the start of the first wave while it sets delayStart.
        while (this.delayStart)
        {
            yield return null;
        }

        // One pass per enemy group. The loop stops early once battleEnded is set, for example by a
        // loss in WaveContinues.
        int waveCount = BattleInitData.enemies.Count;
        for (int i = 0; i < waveCount && (!this.battleEnded); i++)
        {
            yield return StartWave(i);

            if (DebugLogSettings.BattleManagerWaveStartLogs)
            {
                Debug.Log("DEBUG.BattleManager.WaveStartLogs: Wave started.");
            }

            yield return WaveBattleLoop(i);
        }
        // Getting through every wave without EndBattle having been called counts as a win.
        if (!this.battleEnded)
        {
            EndBattle(true);
        }
        yield return OnBattleEnd(this.battleEndedWinFlag);
    }

    /// <summary>
    /// Checks run in order, and the cleared-wave check comes before the loss check. A turn that
    /// kills both the last enemy and the last hero therefore ends the wave as cleared, and the loss
    /// is only noticed by the next wave's check. With m_RoundLimit 10, the battle is lost once
    /// currentRound reaches 11.
    /// </summary>
    private bool WaveContinues()
    {
        //battle already complete
        if (this.battleEnded)
        {
            return false;
        }
        //all enemies in the current wave are already defeated
        if (this.characterManager.isEnemyGroupDead(this.currentWave))
        {
            return false;
        }
        //player defeated or round limit reached
        if (this.characterManager.areAllHeroesDead() || (BattleInitData.map.HasRoundLimit() && this.characterTurnManager.currentRound > BattleInitData.map.m_RoundLimit))
        {
            // A side effect inside a query: the first time a loss is detected, it flags the battle
            // as ended and lost.
            EndBattle(false);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Hands this wave's characters to the turn manager, then runs rounds until the wave stops.
    /// currentRound is incremented only after a full round has finished.
    /// </summary>
    private IEnumerator WaveBattleLoop(int waveNumber)
    {
        this.characterTurnManager.OnWaveStart(this.characterManager.getChars(waveNumber));

        while (WaveContinues())
        {
            yield return OnRoundStart();
            yield return RoundBattleLoop();
            this.characterTurnManager.currentRound += 1;
        }
        yield return OnWaveEnd();
    }

    /// <summary>
    /// Living heroes lose every effect marked rendersInactive, so a hero disabled at the end of one
    /// wave can act in the next one.
    /// </summary>
    private IEnumerator OnWaveEnd()
    {
        //when the wave is over, remove all effects that render the heroes inactive
        foreach (BattleCharacter battleCharacter in this.characterManager.heroes.Values)
        {
            if (!battleCharacter.character.isDead)
            {
                battleCharacter.character.RemoveEffectsWhere(x => x.rendersInactive);
            }
        }
        //only wait for the story if the battle wasn't lost prematurely
        if (!this.battleEnded || this.battleEndedWinFlag)
        {
            yield return WaitForWaveEndStory();
        }
    }

    /// <summary>
    /// Entry index 1 is the after-wave story of the current wave. The event end story is skipped in
    /// draft dungeons, and draft dungeons instead report the wave as won together with the current
    /// hero team and the defeated enemies.
    /// </summary>
    private IEnumerator WaitForWaveEndStory()
    {
        bool hasStory = StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), currentWave, 1);
        this.waveEndStoryPlayed = hasStory;
        if (hasStory)
        {
            yield return StartCoroutine(PlayStory(StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), currentWave, 1)));
        }
        bool hasEventStory = BattleInitData.eventStories.ContainsKey(currentWave) && !BattleInitData.isDraftDungeon;
        if (hasEventStory && StoryDB.GetEventStoryEntry(BattleInitData.eventStories[currentWave].endId, currentWave, 0) != null)
        {
            yield return StartCoroutine(PlayStory(StoryDB.GetEventStoryEntry(BattleInitData.eventStories[currentWave].endId, currentWave, 0)));
        }
        if (BattleInitData.isDraftDungeon)
        {
            yield return BattleOverManager.Get().DraftDungeonWaveOver(true, GetHeroTeam(), defeatedEnemies);
        }
    }

    /// <summary>
    /// Weather modifiers apply before the round starts. A negative m_RoundsActive means every
    /// round; otherwise the modifier applies while currentRound is at most m_RoundsActive + 1, so a
    /// value of 2 covers rounds up to 3. Modifiers whose skill ID does not resolve are skipped.
    /// </summary>
    private IEnumerator OnRoundStart()
    {
        for (int i = 0; i < BattleInitData.weatherModifiers.Count; i++)
        {
            if (BattleInitData.weatherModifiers[i].m_RoundsActive < 0 || this.characterTurnManager.currentRound <= BattleInitData.weatherModifiers[i].m_RoundsActive + 1)
            {
                GSSkill weatherStaticSkill = GSStaticData<GSSkill>.ByID(BattleInitData.weatherModifiers[i].m_SkillID);
                if (weatherStaticSkill != null)
                {
                    yield return ApplyWeatherSkill(weatherStaticSkill, BattleInitData.weatherModifiers[i].m_TargetType);
                }
            }
        }
        // The round indicator is shown only on maps with a round limit; on maps without one,
        // StartWave shows the wave indicator instead.
        this.battleUIManager.updateProgressText(this.currentWave, this.characterTurnManager.currentRound);
        if (BattleInitData.map.HasRoundLimit())
        {
            yield return this.battleUIManager.ShowRoundIndicator(BattleInitData.areaName, BattleInitData.levelName, this.characterTurnManager.currentRound, BattleInitData.map.m_RoundLimit);
        }
    }

    /// <summary>
    /// When the turn-order log is enabled, writes one line per character with its Speed and marks
    /// the character whose turn it is.
    /// </summary>
    private void TurnOrderDebugLog()
    {
        if (DebugLogSettings.BattleManagerTurnOrderLogs)
        {
            Str.AddLine("DEBUG.BattleManager.TurnOrderLogs: Turn Order:");
            for (int i = 0; i < this.characterTurnManager.sortedCharacters.Count; i++)
            {
                if (i == this.characterTurnManager.activeCharacterIndex)
                {
                    Str.AddLine("   ", this.characterTurnManager.sortedCharacters[i].name, " ", this.characterTurnManager.sortedCharacters[i].character.Speed.ToString(), " - Current Turn");
                }
                else
                {
                    Str.AddLine("   ", this.characterTurnManager.sortedCharacters[i].name, " ", this.characterTurnManager.sortedCharacters[i].character.Speed.ToString());
                }
            }
            Debug.Log(Str.Finish());
        }
    }

    /// <summary>
    /// Iterates by index and re-reads Count on every pass, because SwapCharacter can add and remove
    /// entries in sortedCharacters during a round. Null entries are skipped. Dead characters still
    /// tick their status durations and drop expiring effects, but they take no turn.
    /// </summary>
    private IEnumerator RoundBattleLoop()
    {
        this.characterTurnManager.activeCharacterIndex = 0;
        while ((this.characterTurnManager.activeCharacterIndex < this.characterTurnManager.sortedCharacters.Count) && (WaveContinues()))
        {
            this.characterTurnManager.activeCharacter = this.characterTurnManager.sortedCharacters[this.characterTurnManager.activeCharacterIndex];
            if (this.characterTurnManager.activeCharacter == null)
            {
            }
            else if (this.characterTurnManager.activeCharacter.character.isDead)
            {
                this.characterTurnManager.activeCharacter.ReduceStatusEffectDurations();
                this.characterTurnManager.activeCharacter.character.RemoveEndingEffects();
            }
            else
            {
                TurnOrderDebugLog();
                this.characterTurnManager.StartTurn();
                yield return PreTurnPhase();
                // A living character that is rendered inactive still goes through the pre-turn and
                // post-turn phases, but it neither selects nor performs an action.
                if (WaveContinues() && !this.characterTurnManager.activeCharacter.character.IsRenderedInactive())
                {
                    yield return SelectAction();
                    yield return StartAction(this.selectedAction);
                }
                StartDebugTimer("PostTurnPhase");
                yield return PostTurnPhase();
                EndDebugTimer("PostTurnPhase");
            }
            this.characterTurnManager.activeCharacterIndex += 1;
        }
    }

    /// <summary>
    /// Ticks the active character's status durations, then tells every available character that a
    /// new turn is starting. Any deaths this causes are resolved, and the method waits for the
    /// longest death animation.
    /// </summary>
    private IEnumerator PreTurnPhase()
    {
        this.characterTurnManager.activeCharacter.ReduceStatusEffectDurations();
        foreach (BattleCharacter battleCharacter in this.characterManager.getAvailableChars(this.currentWave))
        {
            battleCharacter.newTurnStarting(this.characterTurnManager.activeCharacter);
        }
        float wait = ResolveCharacterDeaths();
        if (wait > Util.EPSILON)
        {
            yield return new WaitForSeconds(wait);
        }
    }

    /// <summary>
    /// The charged-skill early exit returns before HideSkillSelectionUI; on every other path the
    /// selection UI is hidden at the end.
    /// </summary>
    private IEnumerator SelectAction()
    {
        selectedAction = null;
        // Selection cannot start while the active character is hiding, so this waits one frame at
        // a time.
        while (this.characterTurnManager.activeCharacter.battleChar.IsHiding())
        {
            yield return null;
        }
        // A ChargeUp effect makes the turn release the stored skill instead of choosing a new one.
        // If that skill has no valid targets, FinishChargedSkill returns false and normal
        // selection follows.
        if (this.characterTurnManager.activeCharacter.character.HasEffect(EffectType.ChargeUp))
        {
            bool wasChargedSkill = FinishChargedSkill(this.characterTurnManager.activeCharacter);
            if (wasChargedSkill)
            {
                yield break;
            }
        }
        DialogueManager.Get().TurnStarting();
        this.characterManager.SetTargettingColors(this.characterTurnManager.activeCharacter, this.currentWave);
        isHeroesTurn = this.characterTurnManager.activeCharacter.isHeroTeam;
        StartSelectAnimation();
        // Enemies always use their CPU controller. Heroes use it too while auto battle is on, in
        // the branch below.
        if (!isHeroesTurn)
        {
            this.currentState = BattleState.CPU_SKILL_SELECTION;
            yield return WaitForSelectAnimation();
			// There is no wait after this call, so StartAction receives whatever selectedAction
			// holds when startCPUTurn returns.
			this.characterTurnManager.activeCharacter.cpuController.startCPUTurn();
        }
        else if (menu_BattleOptions.IsAutoBattleOn())
		{
			this.currentState = BattleState.CPU_SKILL_SELECTION;
            yield return WaitForSelectAnimation();
			this.characterTurnManager.activeCharacter.cpuController.startCPUTurn();
		}
		else
		{
			this.currentState = BattleState.PLAYER_SKILL_SELECTION;
			this.battleUIManager.initSkillMenu(this.characterTurnManager.activeCharacter.activeSkills, this.characterTurnManager.activeCharacter.character);
			// Waits until UseSkill sets selectedAction or the wave stops continuing.
			// AutoBattleActivated can hand this wait over to the CPU controller partway through.
			while ((WaveContinues()) && (this.selectedAction == null))
			{
				yield return null;
			}
		}
        HideSkillSelectionUI();
    }

    /// <summary>
    /// Runs in a fixed order: turn-ending callbacks, death resolution, draft replacements, then
    /// reinforcements, so that replacements see the deaths caused by turn-end effects.
    /// </summary>
    private IEnumerator PostTurnPhase()
    {
        this.currentState = BattleState.ACTION_DONE;
        this.characterTurnManager.activeCharacter.isFirstTurn = false;
        StartDebugTimer("currentTurnEnding");
        // Each character's turn-ending coroutine finishes before the next one starts.
        foreach (BattleCharacter battleCharacter in this.characterManager.getAvailableChars(this.currentWave))
        {
            yield return battleCharacter.currentTurnEnding(this.characterTurnManager.activeCharacter);
        }
        EndDebugTimer("currentTurnEnding");

        StartDebugTimer("ResolveCharacterDeaths");
        float wait = ResolveCharacterDeaths();
        if (wait > Util.EPSILON)
        {
            yield return new WaitForSeconds(wait);
        }
        EndDebugTimer("ResolveCharacterDeaths");

        StartDebugTimer("updateDraftDungeonBattleSelect");
        if (BattleInitData.isDraftDungeon)
        {
            yield return this.updateDraftDungeonBattleSelect();
        }
        EndDebugTimer("updateDraftDungeonBattleSelect");

        StartDebugTimer("DeployReinforcements");
        // Only waves with a reinforcement queue are handled. Dead enemies are collected, and
        // DeployReinforcements swaps them in while queue entries remain. With 3 dead enemies and 1
        // entry left, only the first dead enemy is replaced.
        if (currentWave < BattleInitData.enemyReinforcements.Count 
            && BattleInitData.enemyReinforcements[currentWave].Length > 0)
        {
			List<BattleCharacter> deadCharacters = new List<BattleCharacter>(6);
			foreach (BattleCharacter character in GetEnemyTeam())
			{
				if (character.character.isDead)
				{
					deadCharacters.Add(character);
				}
			}
			if (deadCharacters.Count > 0 && reinforcementIndex < BattleInitData.enemyReinforcements[currentWave].Length)
			{
				yield return DeployReinforcements(deadCharacters);
			}
            // Updates the progress text after reinforcement handling.
            battleUIManager.updateProgressText(currentWave, characterTurnManager.currentRound);
        }
        EndDebugTimer("DeployReinforcements");
    }

    #endregion //Battle Loops

    #region Clean Up

    /// <summary>
    /// Drops references to the managers and clears defeatedEnemies; the map is destroyed only when
    /// fullCleanUp is true. It then forces a garbage collection and returns the asset unload
    /// operation so the caller can wait for it. OnDestroy calls it with false.
    /// </summary>
    public AsyncOperation CleanUp(bool fullCleanUp = false)
    {
        this.battleUIManager = null;
        if (this.characterManager != null)
        {
            this.characterManager.CleanUp(fullCleanUp);
            this.characterManager = null;
        }
        if (this.characterTurnManager != null)
        {
            this.characterTurnManager.CleanUp();
            this.characterTurnManager = null;
        }
        if (this.skillManager != null)
        {
            this.skillManager.m_TargetedCharacter = null;
            this.skillManager = null;
        }
        this.defeatedEnemies.Clear();
        if (fullCleanUp && this.map != null)
        {
            Destroy(this.map.gameObject);
            this.map = null;
        }
        System.GC.Collect();
        return Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Static relay so that code outside the battle can notify subscribers that rewards have
    /// arrived.
    /// </summary>
    public static void RewardsReceived(ServerObj_Response response, bool playerWin)
    {
		if (onRewardsReceived != null)
        {
			onRewardsReceived(response, playerWin);
        }
    }

    #endregion //Clean Up

    #region Hooks

    /// <summary>
    /// Only sets the flags. The loops notice them at their next check, and the end sequence runs
    /// through OnBattleEnd; a second call overwrites the win flag.
    /// </summary>
    public void EndBattle(bool win)
    {
        this.battleEnded = true;
        this.battleEndedWinFlag = win;
    }

    /// <summary>
    /// Sets the audio state to the victory jingle on a win and the loss jingle otherwise.
    /// </summary>
    public void playBattleOverAudio(bool win)
    {
        AudioManager.Instance.SetGameState(!win ? AudioManager.GameState.LOSSJINGLE : AudioManager.GameState.VICTORYJINGLE, string.Empty);
    }

    #endregion //Hooks

    #region Debug

    /// <summary>
    /// Does nothing unless timer logging is enabled and an instance exists; calling it again with
    /// the same name restarts that timer.
    /// </summary>
    public static void StartDebugTimer(string name)
    {
        if (DebugLogSettings.BattleManagerTimers)
        {
            if (s_Singleton == null)
            {
                return;
            }
            s_Singleton.debugScaledTimers[name] = Time.time;
            s_Singleton.debugUnscaledTimers[name] = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// A name that was never started is ignored. Entries are not removed, so a second End call
    /// without a new Start measures from the same start time.
    /// </summary>
    public static void EndDebugTimer(string name)
    {
        if (DebugLogSettings.BattleManagerTimers)
        {
            if (s_Singleton == null)
            {
                return;
            }
            if (s_Singleton.debugScaledTimers.ContainsKey(name) && s_Singleton.debugUnscaledTimers.ContainsKey(name))
            {
                float scaled = Time.time - s_Singleton.debugScaledTimers[name];
                float unscaled = Time.realtimeSinceStartup - s_Singleton.debugUnscaledTimers[name];
                Debug.LogWarning(Str.Build("DEBUG.BattleManager.Timer: \nActive character: \"", s_Singleton.characterTurnManager.activeCharacter.character.id, "\", \nTimer: ", name, " took ", scaled.ToString(), " scaled seconds and ", unscaled.ToString(), " unscaled seconds."));
            }
        }
    }

    #endregion //Debug

    #region MonoBehaviour

    /// <summary>
    /// Registers this object as the singleton; a later Awake replaces it.
    /// </summary>
    private void Awake()
    {
        s_Singleton = this;
    }

    /// <summary>
    /// Cleans up without destroying the map, then clears the singleton and the onWaveStart,
    /// onRewardsReceived and onCharacterTapped subscriptions so they do not carry into the next
    /// battle.
    /// </summary>
    private void OnDestroy()
    {
        this.CleanUp(false);
        s_Singleton = null;
        onWaveStart = null;
        onRewardsReceived = null;
        onCharacterTapped = null;
    }

    /// <summary>
    /// Logs the area and level names whenever the component is disabled, which includes its
    /// destruction.
    /// </summary>
    private void OnDisable()
    {
        Debug.Log(Str.Build("Battle \"", BattleInitData.areaName, " ", BattleInitData.levelName, "\" Ended"));
    }

    #endregion //MonoBehaviour

    #region Initialize Battle

	/// <summary>
	/// The draft fills the free slots left by the preset heroes; a team with room for 3 more gets
	/// up to three picks. Wave 0 enemies are shown and moved in first so the player can see them
	/// while drafting. Each pick opens the menu and waits until it closes. The result replaces
	/// BattleInitData.heroes, which Initialize then passes to setupHeroes.
	/// </summary>
	private IEnumerator PerformInitialDraft()
    {
        List<Character> draftList = DraftDungeonManager.Instance.GenerateAvailableDraftList(true);
        List<Character> draftedCharacters = new List<Character>(BattleInitData.heroes);
        int draftCount = subMenu_HeroPicker.MAX_UNITS - draftedCharacters.Count;
        //Make sure the draft list contains characters and the dungeon isn't already full before continuing
        if (draftList.Count <= 0 || draftCount <= 0)
        {
            yield break;
        }
        foreach (BattleCharacter character in this.characterManager.enemies[0].Values)
        {
            if (!character.isHeroTeam)
            {
                character.gameObject.SetActive(true);
            }
        }
        float movementDuration = this.map.StartOpponentMovement(0);
        if (movementDuration > Util.LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(movementDuration);
        }
        // Picks wait until the intro tutorial is no longer active.
        while (IntroTutorialManager.isTutorial)
        {
            yield return null;
        }
        for (int i = 0; i < draftCount; i++)
        {
            //Make sure the draft list contains characters and the battle wasn't canceled before continuing
            if (draftList.Count <= 0 || this.battleEnded)
            {
                break;
            }
            this.battleUIManager.draftDungeonMenu.DraftForCharacterSetup(draftedCharacters, draftList);
            while (this.battleUIManager.draftDungeonMenu.isActiveAndEnabled)
            {
                yield return null;
            }
        }
        BattleInitData.heroes = draftedCharacters;
    }
    
    /// <summary>
    /// Order matters here. The map and every enemy group must exist before the draft can show wave
    /// 0 enemies, the draft must finish before setupHeroes reads BattleInitData.heroes, and
    /// loadingComplete must be set before the story and map-rule waits.
    /// </summary>
    private IEnumerator Initialize(GameObject mapPrefab, CharLoader charLoader)
    {
        Debug.Log("BattleManager.Initialize() " + LoadingManager.Instance.GetBigLoadTime());
        this.charLoader = charLoader;
        this.characterManager = new CharManager();
        this.characterManager.cs = new CharSetup();
        this.skillManager = SkillManager.createSkillManager();
        BattleOverManager.Get().Initialize();
        if (mapPrefab != null)
        {
            GameObject mapEnvironment = GameObject.Instantiate(mapPrefab);
            this.map = mapEnvironment.GetComponent<RailManager>();
        }
        else
        {
            Debug.LogError(Str.Build("Couldn't load the map prefab \"", BattleInitData.map.m_AssetName, "\" for map \"", BattleInitData.map.m_Name, "\" with id \"", BattleInitData.mapID.ToString(), "\""));
        }
        LoadingManager.Instance.progress = 0.98f;
        // All enemy groups are set up at once, starting from index 0 and stopping at the first
        // index with no group.
        for (int i = 0; this.characterManager.doesEnemyGroupExist(i); i++)
        {
            this.characterManager.setupEnemies(this.map, i, this.CharacterSetupError);
        }
        // Waits one frame between enemy setup and hiding the loading screen.
        yield return null;

        Debug.Log("BattleManager.Initialize() Start Battle " + LoadingManager.Instance.GetBigLoadTime());
        LoadingManager.Instance.progress = 1f;
        LoadingManager.Instance.HideBigLoad();
        AnalyticsManager.Instance.area = "battle";
        if (!BattleInitData.isRaidEvent)
        {
            this.battleUIManager.battleOptionsMenu.InitGameSpeed();
        }
        // A battle cancelled before this point flees at once, but initialization keeps running.
        if (BattleInitData.battleCanceled)
        {
            if (DebugLogSettings.BattleManagerInitializationLogs)
            {
                Debug.Log("DEBUG.BattleManager.InitializationLogs: Battle cancelled.");
            }
            this.battleUIManager.battleOptionsMenu.FleeNoQuestionsAsked();
        }
		if (BattleInitData.isDraftDungeon)
        {
            if (DebugLogSettings.BattleManagerInitializationLogs)
            {
                Debug.Log("DEBUG.BattleManager.InitializationLogs: Draft dungeon initial draft.");
            }
            yield return this.PerformInitialDraft();
        }
		//setup all heroes
        if (DebugLogSettings.BattleManagerInitializationLogs)
        {
            Debug.Log("DEBUG.BattleManager.InitializationLogs: Setting up heroes.");
        }
        this.characterManager.setupHeroes(BattleInitData.heroes, this.map, this.CharacterSetupError);
        // Cooldown carry-over depends on the game mode: draft dungeons apply hero cooldowns from
        // the dungeon manager, and tournaments apply cooldowns to both heroes and enemies.
        if (BattleInitData.gameMode == GameMode.DraftDungeon)
        {
            if (DebugLogSettings.BattleManagerInitializationLogs)
            {
                Debug.Log("DEBUG.BattleManager.InitializationLogs: Draft dungeon applying cooldowns.");
            }
            DraftDungeonManager.Instance.ApplyCooldowns(this.characterManager.heroes);
        }
        else if (BattleInitData.gameMode == GameMode.Tournament)
		{
            if (DebugLogSettings.BattleManagerInitializationLogs)
            {
                Debug.Log("DEBUG.BattleManager.InitializationLogs: Tournament applying cooldowns.");
            }
            TournamentEvent.currentEvent.ApplyCooldowns(this.characterManager.heroes, this.characterManager.enemies);
        }
        // CharacterSetupError reads this flag to decide between fleeing right away and marking the
        // battle as cancelled.
        this.loadingComplete = true;
        if (DebugLogSettings.BattleManagerInitializationLogs && IntroTutorialManager.isIntroBattle)
        {
            Debug.Log("DEBUG.BattleManager.InitializationLogs: Waiting for intro battle.");
        }
        if (IntroTutorialManager.isIntroBattle)
        {
            while (!IntroTutorialManager.isIntroBattleReady)
            {
                yield return null;
            }
        }
		AudioManager.Instance.SetGameState(AudioManager.GameState.BATTLE, string.Empty);
        // Wave -1 with index 0 is the story entry played before the first wave.
        bool hasStory = StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), -1, 0);
        if (hasStory)
        {
            if (DebugLogSettings.BattleManagerInitializationLogs)
            {
                Debug.Log("DEBUG.BattleManager.InitializationLogs: Playing pre battle story.");
            }
            yield return StartCoroutine(PlayStory(StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), -1, 0)));
        }

        IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SPEED);
        if (BattleInitData.map.HasRuleToShow())
        {
            if (DebugLogSettings.BattleManagerInitializationLogs)
            {
                Debug.Log("DEBUG.BattleManager.InitializationLogs: Displaying map rule.");
            }
            yield return battleUIManager.DisplayMapRule(BattleInitData.map);
        }
        
        //I want to keep the normal sleeptimeout while autobattling since people can lose packets
        //for an extended period of time if they sleep their device, causing the battle to get off track
        Screen.sleepTimeout = (!menu_BattleOptions.IsAutoBattleOn() && !IntroTutorialManager.isIntroBattle) ? -2 : -1;
    }

    /// <summary>
    /// Forwards to the CharLoader that Initialize stored.
    /// </summary>
    public void DownloadSingleCharacter(Character c)
    {
        this.charLoader.DownloadSingleCharacter(c);
    }

    #endregion //Initialize Battle

    #region Waves

    /// <summary>
    /// Puts a new character into the dead character's teamIndex slot, on the hero side or in the
    /// current wave's enemy group. Passives are applied in GSSkill.PASSIVE_ORDER, the newcomer
    /// joins the turn order before the dead one leaves, and the dead character's UI handler is
    /// cleared before its assets are unloaded.
    /// </summary>
    public void SwapCharacter(Character character, BattleCharacter deadCharacter)
    {
        // Called with the dead character whichever team it belongs to.
        this.characterManager.removeHero(deadCharacter.character);
        BattleCharacter battleCharacter;
        if (deadCharacter.isHeroTeam)
        {
            battleCharacter = this.characterManager.setupPlayerCharacter(character, this.map, deadCharacter.teamIndex);
        }
        else
        {
            battleCharacter = this.characterManager.setupEnemyCharacter(character, this.map, deadCharacter.teamIndex, this.currentWave, false);
        }
        foreach (SkillTargetType skillTargetType in GSSkill.PASSIVE_ORDER)
        {
            battleCharacter.ApplyPassives(skillTargetType, true);
        }
        this.characterTurnManager.AddCharacter(battleCharacter);
        this.characterTurnManager.RemoveCharacter(deadCharacter);
        DMCharacterUIHandler dmcharacterUIHandler = BattleUIManager.Instance().FindCharacterUIHandler(deadCharacter);
        dmcharacterUIHandler.ClearBattleCharacter();
        this.charLoader.Unload(deadCharacter);
    }

    /// <summary>
    /// Logs the error and shows a popup. When the popup is dismissed, a non-tutorial battle flees
    /// if loading has finished; otherwise it sets battleCanceled, which Initialize acts on when it
    /// reaches its cancellation check.
    /// </summary>
    private void CharacterSetupError(string error)
    {
        Debug.LogError(Str.Build("failed to set up characters: ", error));
		PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_ErrorLoadingCharacters, ScriptLocalization.TXT_SCRIPTS_Connection_PleaseRetryBattleLater, delegate ()
        {
            if (this.isTutorialBattle == false)
            {
                if(this.loadingComplete)
                {
                    this.battleUIManager.battleOptionsMenu.FleeNoQuestionsAsked();
                }
                else
                {
                    BattleInitData.battleCanceled = true;
                }
            }
        });
    }

    /// <summary>
    /// Waits for pending animations and any camera punch, at most FAIL_SAFE_ANIMATION_WAIT_TIME,
    /// then plays the end jingle and pauses one second. After that it plays the end story if one
    /// applies, sets battleEnded and raises onBattleOver.
    /// </summary>
    private IEnumerator OnBattleEnd(bool win)
    {
        battleEndedWinFlag = win;

		if (!IntroTutorialManager.isIntroBattle)
		{
			Screen.sleepTimeout = -2; //Unity Terminology: SleepTimeout_NeverSleep
		}
        if (DebugLogSettings.BattleManagerGeneralLogs)
        {
            Str.Add("DEBUG.BattleManager.GeneralLogs: Battle done sequence started.\n");
        }
        float animationStartTime = Time.time;
        while (WaitForAnimation.waiting || CameraMovementController.Instance().IsInPunch())
        {
            if (Time.time - animationStartTime > FAIL_SAFE_ANIMATION_WAIT_TIME)
            {
                Debug.LogWarning(Str.Build("BattleManager.OnBattleEnd: Wait for animation timed out after ", (Time.time - animationStartTime).ToString(), " seconds."));
                break;
            }
            yield return null;
        }
        playBattleOverAudio(win);
        yield return new WaitForSeconds(1f);
        if (DebugLogSettings.BattleManagerGeneralLogs)
        {
            Str.Add("DEBUG.BattleManager.GeneralLogs: Check for battle end story.\n");
        }
        // The end story plays only on a win, using the last wave's after-wave entry.
        // It is skipped if WaitForWaveEndStory already played that same entry.
        if (win && !this.waveEndStoryPlayed)
        {
            bool hasStory = StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), this.currentWave, 1);
            if (hasStory)
            {
				yield return StartCoroutine(PlayStory(StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), this.currentWave, 1)));
            }
        }
        // Makes sure battleEnded is true before subscribers run, whichever path led here.
        this.battleEnded = true;
        if (DebugLogSettings.BattleManagerGeneralLogs)
        {
            Str.Add("DEBUG.BattleManager.GeneralLogs: Start setting up rewards sequence.\n");
            Debug.Log(Str.Finish());
        }
        if (onBattleOver != null)
        {
            onBattleOver(win, this.GetHeroTeam(), this.defeatedEnemies);
        }
    }

    /// <summary>
    /// Sets the wave state, moves the characters into place, waits for movement and any boss intro,
    /// shows the story and wave indicator, and applies passives. Auto battle and game speed changes
    /// are undone at the end.
    /// </summary>
    private IEnumerator StartWave(int waveNumber)
    {
        this.currentState = BattleState.TRANSITION;
        this.currentWave = waveNumber;
        // Each wave's reinforcement queue starts again from its first entry.
        this.reinforcementIndex = 0;
        // If the battle has already ended, the end sequence is started as a separate coroutine and
        // this method returns without waiting for it.
        if (this.battleEnded)
        {
            StartCoroutine(OnBattleEnd(this.battleEndedWinFlag));
            yield break;
        }
        this.endOfBattlePunch = false;

        if (this.isTutorialBattle || IntroTutorialManager.isIntroBattle)
        {
            AnalyticsManager.Instance.DoTutorialWave(BattleInitData.GetBattleID(), this.currentWave + 1);
        }

        bool isBossWave = this.map.IsBossWave(this.currentWave);
        if (isBossWave)
        {
            map.SetupBossIntro();
        }

        if (DebugLogSettings.BattleManagerWaveStartLogs)
        {
            Debug.Log("DEBUG.BattleManager.WaveStartLogs: Setting enemies active.");
        }
        foreach (BattleCharacter battleCharacter in this.characterManager.getChars(this.currentWave))
        {
            if (!battleCharacter.isHeroTeam)
            {
                battleCharacter.gameObject.SetActive(true);
                // Enemies of this class ID are switched straight back off, so they start the wave
                // inactive.
                if (battleCharacter.character.classID == 294)
                {
                    battleCharacter.gameObject.SetActive(false);
                }
            }
        }
        // PostTurnPhase clears isFirstTurn for each character after its own turn.
        foreach (BattleCharacter battleCharacter in this.characterManager.getChars(this.currentWave))
        {
            battleCharacter.isFirstTurn = true;
        }
        float moveTime = 0.0f;
        float enemyInstantiaionDelay = 0.0f;
        this.battleUIManager.hideAllOverheadPanels();
        if (DebugLogSettings.BattleManagerWaveStartLogs)
        {
            Debug.Log("DEBUG.BattleManager.WaveStartLogs: Start movement.");
        }
        // Wave 0 moves the opponents in, while later waves move the heroes on to the next group.
        // Either way, moveTime is the duration of the movement.
        if (this.currentWave > 0)
        {
            moveTime = this.characterManager.moveHeroesToNextGroup(this.map, this.currentWave);
        }
        else
        {
            moveTime = this.map.StartOpponentMovement(0);
        }

        if (DebugLogSettings.BattleManagerWaveStartLogs)
        {
            Debug.Log("DEBUG.BattleManager.WaveStartLogs: Remove previous enemies.");
        }
        // Removes the previous wave's enemies; for wave 0 this asks for group -1.
        this.characterManager.removeEnemies(this.currentWave - 1);
        // The wait ends 1.5 seconds before the movement does, so the rest overlaps the wave
        // indicator. A 4-second move waits 2.5 seconds; a move of 1.5 seconds or less does not
        // wait at all.
        float waveIndicatorDuration = 1.5f;
        float moveWaitTime = moveTime - enemyInstantiaionDelay;
        if (moveWaitTime - waveIndicatorDuration > Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(moveWaitTime - waveIndicatorDuration);
        }
        
        // On a boss wave, this waits for the intro to finish, then activates the boss and plays
        // its passives here, which is why the passive loop below skips bosses.
        if(isBossWave)
        {
            while(!IntroManager.IsFinished())
            {
                yield return null;
            }
            BattleCharacter boss = IntroManager.Get().m_Boss.GetComponent<BattleCharacter>();
            if(boss != null)
            {
                boss.gameObject.SetActive(true);
                yield return boss.PlayPassives();
            }
        }

        // Raid battles set their game speed at every wave instead of once in Initialize.
        if (BattleInitData.isRaidEvent)
        {
            battleUIManager.battleOptionsMenu.InitGameSpeed();
        }
        if (onWaveStart != null)
        {
            onWaveStart(this.currentWave + 1);
        }
        this.battleUIManager.updateProgressText(this.currentWave, this.characterTurnManager.currentRound);

        if (DebugLogSettings.BattleManagerWaveStartLogs)
        {
            if (WaitForAnimation.waiting)
            {
                Debug.Log("DEBUG.BattleManager.WaveStartLogs: Waiting for animation.");
            }
        }
        float animationStartTime = Time.time;
        while (WaitForAnimation.waiting)
        {
            if (Time.time - animationStartTime > FAIL_SAFE_ANIMATION_WAIT_TIME)
            {
                Debug.LogWarning(Str.Build("BattleManager.StartWave: Wait for animation timed out after ", (Time.time - animationStartTime).ToString(), " seconds."));
                break;
            }
            yield return null;
        }
        if (DebugLogSettings.BattleManagerWaveStartLogs)
        {
            Debug.Log(Str.Build("DEBUG.BattleManager.WaveStartLogs: Waited ", (Time.time - animationStartTime).ToString(), " seconds for animation."));
        }

        // When delayed heroes join, or the wave shows an event banner, auto battle is switched off
        // and the game speed is set to 0 for the rest of the wave start. Only the speed is
        // restored at the end; auto battle stays off.
        bool battleSpeedReduced = false;
        if (this.currentWave > 0)
        {
            if (this.characterManager.addDelayedHeroes(this.currentWave, this.map, this.characterManager.heroes.Count()))
            {
                if (DebugLogSettings.BattleManagerWaveStartLogs)
                {
                    Debug.Log("DEBUG.BattleManager.WaveStartLogs: Adding delayed heroes.");
                }
                if (menu_BattleOptions.IsAutoBattleOn())
                {
                    menu_BattleOptions.ToggleAutoBattle(false);
                    formerGameSpeed = menu_BattleOptions.Get().GetGameSpeed();
                    menu_BattleOptions.Get().ChangeGameSpeed(0);
                    battleSpeedReduced = true;
                }
                moveTime = this.map.EnterFromOffscreen();
                yield return new WaitForSeconds(moveTime);
            }
            else if (BattleInitData.eventBannerWaves.Contains(this.currentWave) && menu_BattleOptions.IsAutoBattleOn())
            {
                menu_BattleOptions.ToggleAutoBattle(false);
                formerGameSpeed = menu_BattleOptions.Get().GetGameSpeed();
                menu_BattleOptions.Get().ChangeGameSpeed(0);
                battleSpeedReduced = true;
            }
        }
        // Index 0 for this wave is the story played before it begins.
        bool hasStory = StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), this.currentWave, 0);
        if (hasStory)
        {
            if (DebugLogSettings.BattleManagerWaveStartLogs)
            {
                Debug.Log("DEBUG.BattleManager.WaveStartLogs: Playing pre wave story.");
            }
            yield return StartCoroutine(PlayStory(StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), this.currentWave, 0)));
        }
        if (!BattleInitData.map.HasRoundLimit())
        {
            yield return this.battleUIManager.ShowWaveIndicator(BattleInitData.areaName, BattleInitData.levelName, (this.currentWave + 1), BattleInitData.enemies.Count);
        }

        if (DebugLogSettings.BattleManagerWaveStartLogs)
        {
            Debug.Log("DEBUG.BattleManager.WaveStartLogs: Applying passives.");
        }
        // Wave 0 gives passives to both teams, and later waves only to the new enemies. Heroes
        // whose 1-based entersOnWave matches this wave are added as well; entersOnWave 3 joins at
        // wave index 2.
        List<BattleCharacter> needPassives = ((this.currentWave == 0) ?
            this.GetHeroTeam().Concat(this.GetEnemyTeam()) : this.GetEnemyTeam()).ToList();
        foreach (BattleCharacter character in this.GetHeroTeam())
        {
            if (character.character.entersOnWave > 0 && character.character.entersOnWave - 1 == this.currentWave)
            {
                needPassives.Add(character);
            }
        }
        // Plays the passive presentation one character at a time; bosses are skipped because the
        // boss-wave block above already handled them.
        foreach (BattleCharacter character in needPassives)
        {
            if (character.character.isBoss)
            {
                continue;
            }
            character.gameObject.SetActive(true);
            yield return character.PlayPassives();
        }

        // Applies passives by target type in PASSIVE_ORDER, so every character applies the first
        // type before any character applies the next.
        foreach (SkillTargetType skillTargetType in GSSkill.PASSIVE_ORDER)
        {
            foreach (BattleCharacter character in needPassives)
            {
                character.ApplyPassives(skillTargetType, false);
            }
        }
        // The event start story is skipped in draft dungeons, and also when the current user
        // already holds the story's hideKey.
        bool hasEventStory = BattleInitData.eventStories.ContainsKey(this.currentWave) && !BattleInitData.isDraftDungeon;
		if (hasEventStory && StoryDB.GetEventStoryEntry(BattleInitData.eventStories[this.currentWave].startId, this.currentWave, 0) != null)
		{
			StoryDB.BattleStory story = StoryDB.GetEventStoryEntry(BattleInitData.eventStories[this.currentWave].startId, this.currentWave, 0);
            if (!BlitzHelper.currentUser.HasKey(story.hideKey))
            {
                if (DebugLogSettings.BattleManagerWaveStartLogs)
                {
                    Debug.Log("DEBUG.BattleManager.WaveStartLogs: Playing event story.");
                }
                yield return StartCoroutine(PlayStory(story));
            }
        }

        if (battleSpeedReduced)
        {
            menu_BattleOptions.Get().ChangeGameSpeed(this.formerGameSpeed);
        }
    }

    /// <summary>
    /// Reports each dead hero to the draft manager, then offers one replacement per dead hero while
    /// the draft list has entries. Each offer waits for the death animation and any camera punch,
    /// then waits for the menu to close.
    /// </summary>
    private IEnumerator updateDraftDungeonBattleSelect()
    {
		int activeCharacterCount = 0;
		List<BattleCharacter> deadCharacters = new List<BattleCharacter>(4);
        foreach (BattleCharacter character in this.characterManager.heroes.Values)
        {
            if (character.character.isDead)
            {
				deadCharacters.Add(character);
				DraftDungeonManager.Instance.UpdateBattleCharacter(character);
            }
            else
            {
                activeCharacterCount++;
            }
        }

        List<Character> draftList = DraftDungeonManager.Instance.GenerateAvailableDraftList(false);
		if (deadCharacters.Count > 0 && draftList.Count  > 0)
		{
			//Offer a new option for each dead character while the draft list still has characters
			for (int i = 0; i < deadCharacters.Count; i++)
			{
				//Make sure the draft list contains characters and the battle wasn't canceled before continuing
				if(draftList.Count <= 0 || this.battleEnded)
				{
					break;
				}
				//Make sure each new character does not spawn in the middle of the cinematic
				while (deadCharacters[i].deathHandler.IsDying() || CameraMovementController.Instance().IsInPunch())
				{
					yield return null;
				}
				BattleUIManager.Instance().draftDungeonMenu.ReplaceDeadCharacter(deadCharacters[i], draftList);
				while (BattleUIManager.Instance().draftDungeonMenu.isActiveAndEnabled)
				{
					yield return null;
				}
			}
		}
	}
    
    /// <summary>
    /// Pairs the dead enemies with the remaining queue entries in order and stops when either runs
    /// out. Each swap waits until that enemy's death animation and any camera punch have finished.
    /// </summary>
    private IEnumerator DeployReinforcements(List<BattleCharacter> deadCharacters)
    {
		if (deadCharacters.Count > 0)
		{
			for (int i = 0; i < deadCharacters.Count && reinforcementIndex < BattleInitData.enemyReinforcements[currentWave].Length; i++)
			{
				//Make sure each new character does not spawn in the middle of the cinematic
				while (deadCharacters[i].deathHandler.IsDying() || CameraMovementController.Instance().IsInPunch())
				{
					yield return null;
				}
				SwapCharacter(BattleInitData.enemyReinforcements[currentWave][reinforcementIndex], deadCharacters[i]);
				reinforcementIndex++;
			}
		}
	}
	
    /// <summary>
    /// Kills every character queued this turn and returns the longest Killed() duration for the
    /// caller to wait on; 1.2 and 0.8 seconds give 1.2. It returns 0 when nothing is queued.
    /// </summary>
    private float ResolveCharacterDeaths()
    {
        if (this.charactersKilledThisTurn.Count <= 0)
        {
            return 0f;
        }
        string text = Str.EMPTY;
        if (DebugLogSettings.BattleManagerGeneralLogs)
        {
            text = "DEBUG.BattleManager.GeneralLogs: Resolved deaths: ";
        }
        float longestDeathTime = 0f;
        // The i--, i++ step keeps i at 0, so each pass handles the first entry and removes it
        // until the list is empty.
        for (int i = 0; i < charactersKilledThisTurn.Count; i--, i++)
        {
            if (DebugLogSettings.BattleManagerGeneralLogs)
            {
                text = Str.Build(text, "\n", this.charactersKilledThisTurn[i].character.id);
            }
            BattleCharacter battleCharacter = this.charactersKilledThisTurn[i];
            longestDeathTime = Mathf.Max(battleCharacter.Killed(), longestDeathTime);
            this.charactersKilledThisTurn.RemoveAt(i);
        }
        if (DebugLogSettings.BattleManagerGeneralLogs)
        {
            Debug.Log(text);
        }
        return longestDeathTime;
    }

    /// <summary>
    /// Returns at once in battle tests. Otherwise it opens the story popup and waits frame by frame
    /// until the popup's completion callback fires.
    /// </summary>
    private IEnumerator PlayStory(StoryDB.BattleStory story)
    {
		if (BattleInitData.isBattleTest)
		{
			yield break;
		}
		bool storyComplete = false;
		PopupManager.Instance().NewStoryPopup(story, delegate ()
        {
            storyComplete = true;
		}, true);

		while (!storyComplete)
		{
			yield return null;
		}
	}

    /// <summary>
    /// Waits for any earlier activation panel to close, then shows this one and spawns the effects.
    /// With numTargets at 0 or below, the skill hits every available character. Otherwise it hits
    /// up to numTargets random, non-repeating characters per side; targetType Allies skips
    /// opponents and Enemies skips the player side.
    /// </summary>
    private IEnumerator ApplyWeatherSkill(GSSkill weatherStaticSkill, SkillTargetType targetType)
    {
        while (this.battleUIManager.skillActivationPanel.isActiveAndEnabled)
        {
            yield return null;
        }
        this.battleUIManager.ShowSkillActivation(weatherStaticSkill);
        this.SpawnWeatherFX(weatherStaticSkill);
        List<BattleCharacter> availableCharacters = this.characterManager.getAvailableChars(this.currentWave);
        List<BattleCharacter> playerCharacters = new List<BattleCharacter>(availableCharacters.Count);
        List<BattleCharacter> opponentCharacters = new List<BattleCharacter>(availableCharacters.Count);
        foreach (BattleCharacter target in availableCharacters)
        {
            if (weatherStaticSkill.numTargets > 0)
            {
                if (target.isHeroTeam)
                {
                    playerCharacters.Add(target);
                }
                else
                {
                    opponentCharacters.Add(target);
                }
            }
            else
            {
                this.ApplyWeather(weatherStaticSkill, target);
            }
        }
        if (weatherStaticSkill.numTargets > 0)
        {
            for (int i = 0; i < weatherStaticSkill.numTargets; i++)
            {
                if (targetType != SkillTargetType.Enemies && playerCharacters.Count > 0)
                {
                    int targetIndex = UnityEngine.Random.Range(0, playerCharacters.Count);
                    this.ApplyWeather(weatherStaticSkill, playerCharacters[targetIndex]);
                    playerCharacters.RemoveAt(targetIndex);
                }
                if (targetType != SkillTargetType.Allies && opponentCharacters.Count > 0)
                {
                    int targetIndex = UnityEngine.Random.Range(0, opponentCharacters.Count);
                    this.ApplyWeather(weatherStaticSkill, opponentCharacters[targetIndex]);
                    opponentCharacters.RemoveAt(targetIndex);
                }
            }
        }

        // Waits for whichever is longer, the death animations or the "weather round delay"
        // property.
        float waitTime = this.ResolveCharacterDeaths();
        waitTime = Mathf.Max(waitTime, GSProperties.ByIdAsFloat("weather round delay"));
        if (waitTime > Util.EPSILON)
        {
            yield return new WaitForSeconds(waitTime);
        }
    }

    /// <summary>
    /// Spawns the weather controller prefab at the player movement controller's position and
    /// rotation and destroys it after its computed effect lifetime. A missing controller name does
    /// nothing, and a prefab that fails to load logs an error.
    /// </summary>
    private void SpawnWeatherFX(GSSkill weatherStaticSkill)
    {
        if (weatherStaticSkill == null || string.IsNullOrEmpty(weatherStaticSkill.controller))
        {
            return;
        }
        GameObject controllerPrefab = DMBundleUtil.LoadAsset<GameObject>(weatherStaticSkill.controller);
        if (controllerPrefab == null)
        {
            Debug.LogError(Str.Build("BattleManager.SpawnWeatherFX: Could not load weather vfx named \"", weatherStaticSkill.controller, "\", for weather skill with id \"", weatherStaticSkill.id, "\"."));
            return;
        }
		CharacterMovementController heroController = this.map.GetPlayerMovementController();
        GameObject controller = GameObject.Instantiate(controllerPrefab);
        controller.transform.position = heroController.transform.position;
        controller.transform.rotation = heroController.transform.rotation;
        GameObject.Destroy(controller, GameUtil.CalculateEffectLifetime(controller));
    }

    /// <summary>
    /// Builds the skill with the target as its own caster, so both the caster-side and the
    /// target-side effects land on the target.
    /// </summary>
    private void ApplyWeather(GSSkill weatherStaticSkill, BattleCharacter target)
    {
        Skill skill = Skill.FromStaticSkill(weatherStaticSkill, target.character);
        EffectProcessor processor = new EffectProcessor(skill.SpawnCasterEffects(target, target), true);
        EffectProcessor processorTarget = new EffectProcessor(skill.SpawnEffects(target, target), true);
        processor.processEverything(target, target, true);
        processorTarget.processEverything(target, target, true);
    }
    #endregion //Waves

    #region Characters and Selections

    /// <summary>
    /// Starts the select animation and the wait that Update ends by animator state, state change or
    /// timeout.
    /// </summary>
    private void StartSelectAnimation()
    {
        this.characterTurnManager.activeCharacter.battleChar.TriggerAnimatorSelect();
        this.playingSelectAnimation = true;
        this.selectTimer = 0f;
    }

    /// <summary>
    /// Relies on Update to clear playingSelectAnimation, which happens after at most
    /// FAIL_SAFE_SELECT_WAIT_TIME.
    /// </summary>
    private IEnumerator WaitForSelectAnimation()
    {
        StartDebugTimer("WaitForSelectAnimation");

        while (this.playingSelectAnimation)
        {
            yield return null;
        }

        EndDebugTimer("WaitForSelectAnimation");
    }

    /// <summary>
    /// Targets are worked out from the active character's selectedSkill, while the skill parameter
    /// sets the indicator style (multi-target unless numTargets is 1) and the taunt check. For
    /// single-target enemy skills, the first Taunt effect on each possible target plays its looping
    /// animation and is tracked so ClearTauntFX can stop it.
    /// </summary>
    public List<BattleCharacter> setupTargetIndicators(Character character, Skill skill)
	{
		List<SkillTarget> possibleTargets = SkillTargetManager.GetAllPossibleTargets(this.characterTurnManager.activeCharacter, this.characterTurnManager.activeCharacter.selectedSkill);
        this.possibleTargets = SkillTargetManager.SkillTarget.ToCharacterList(possibleTargets);
        this.characterManager.UpdateValidTargets();
        this.characterTurnManager.indicatorManager.addTargetIndicators(this.possibleTargets, character, this.skillManager.m_TargetedCharacter, skill.numTargets != 1);
        if (skill.targetType == SkillTargetType.Enemies && skill.numTargets == 1)
        {
            foreach (BattleCharacter battleCharacter in this.possibleTargets)
            {
                using (List<Effect>.Enumerator effectEnumerator = battleCharacter.character.GetAllEffects(false).GetEnumerator())
                {
                    while (effectEnumerator.MoveNext())
                    {
                        Effect effect = effectEnumerator.Current;
                        if (effect.type == EffectType.Taunt)
                        {
                            effect.caster.StartCoroutine(effect.PlayInAnimation(true));
                            this.loopingFxEffects.Add(effect);
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            this.ClearTauntFX();
        }
        return this.possibleTargets;
    }

    /// <summary>
    /// Uses the first ChargeUp effect. If its stored target is no longer valid, a random valid
    /// target replaces it; with no valid targets it returns false. A true result only means
    /// selectedAction has been set, and the skill runs later in StartAction.
    /// </summary>
    public bool FinishChargedSkill(BattleCharacter battleCharacter)
    {
        List<Effect> effectsOfType = battleCharacter.character.GetEffectsOfType(EffectType.ChargeUp);
        if (effectsOfType.Count == 0)
        {
            Debug.LogError(gameObject.name + "." + GetType().Name + ".FinishChargedSkill: Trying to finish a charged skill with no charge up effect.");
            return false;
        }
        ChargeUpEffect chargeUpEffect = (ChargeUpEffect)effectsOfType[0];
        List<SkillTarget> allPossibleTargets = SkillTargetManager.GetAllPossibleTargets(battleCharacter, chargeUpEffect.chargeUpSkill);
        List<BattleCharacter> battleChars = SkillTargetManager.SkillTarget.ToCharacterList(allPossibleTargets);
        if(battleChars.Count <= 0)
        {
            return false;
        }
        if (!battleChars.Contains(chargeUpEffect.target))
        {
            chargeUpEffect.target = battleChars[UnityEngine.Random.Range(0, battleChars.Count)];
        }
        this.UseSkill(battleCharacter, chargeUpEffect.target, chargeUpEffect.chargeUpSkill, true);
        return true;
    }

    /// <summary>
    /// Only records the action; nothing runs until SelectAction returns and RoundBattleLoop passes
    /// it to StartAction.
    /// </summary>
    public void UseSkill(BattleCharacter battleCharacter, BattleCharacter target, Skill skill, bool chargedSkill = false)
    {
        this.selectedAction = new ActionUseData(battleCharacter, target, skill, chargedSkill);
    }

    private void HideSkillSelectionUI()
    {
        this.ClearTauntFX();
        this.characterTurnManager.indicatorManager.hideTurnIndicator();
        this.characterTurnManager.indicatorManager.hideTargetIndicators();
        this.battleUIManager.hideSkillMenu();
        this.battleUIManager.clearBottomBar();
        this.battleUIManager.minimizeOverheadPanels();
    }

    /// <summary>
    /// An incomplete action does nothing. Each skill in the sequence runs in turn, with a 2-second
    /// gap between skills, and possibleTargets is reset first so stale targets are not reused.
    /// Non-passive skills are stored as the character's lastUsedSkill.
    /// </summary>
    public IEnumerator StartAction(ActionUseData action)
    {
        if (action == null || action.battleCharacter == null || action.primaryTarget == null || action.skill == null)
        {
            yield break;
        }
        this.currentState = BattleState.ACTION_IN_PROGRESS;
        bool firstSkill = true;
        foreach (Skill sequenceSkill in action.skill.sequence)
        {
            if (!firstSkill)
            {
                yield return new WaitForSeconds(2f);
            }
            firstSkill = false;
            //check needed because we don't show an activation panel for the attack skill
            if (sequenceSkill != action.battleCharacter.character.attackSkill)
            {
                this.battleUIManager.ShowSkillActivation(sequenceSkill);
            }
            this.possibleTargets = null;
            this.characterManager.UpdateValidTargets();

            yield return skillManager.startSkill(action.battleCharacter, action.primaryTarget, sequenceSkill, this, true);

        }
        if (!action.skill.isPassive)
        {
            action.battleCharacter.lastUsedSkill = action;
        }
    }

    /// <summary>
    /// Stops every taunt animation started by setupTargetIndicators and forgets them.
    /// </summary>
    public void ClearTauntFX()
    {
        if (this.loopingFxEffects.Count > 0)
        {
            foreach (Effect effect in this.loopingFxEffects)
            {
                effect.StopInAnimation();
            }
            this.loopingFxEffects.Clear();
        }
    }

    /// <summary>
    /// If the player is choosing, the turn is handed to the CPU controller; the wait loop in
    /// SelectAction ends once selectedAction is set.
    /// </summary>
    public void AutoBattleActivated()
    {
		if (this.currentState == BattleState.PLAYER_SKILL_SELECTION)
		{
			this.currentState = BattleState.CPU_SKILL_SELECTION;
			this.characterTurnManager.activeCharacter.cpuController.startCPUTurn();
		}
    }

    /// <summary>
    /// Tapping a unit other than the current target only retargets it; tapping the current target
    /// during player selection uses the selected skill on it. With B targeted, tapping A targets A,
    /// and tapping A again fires. Tutorial locks can block taps entirely or restrict them to one
    /// class ID.
    /// </summary>
    public void charClicked(BattleCharacter target)
    {
        if (this.skillManager == null)
        {
            return;
        }
        if (this.skillManager.m_TargetedCharacter == null)
        {
            return;
        }
        if (IntroTutorialManager.blockCharacterSelection)
        {
            return;
        }
        if (IntroTutorialManager.lockSelectionClassID > 0 && 
            IntroTutorialManager.lockSelectionClassID != target.character.classID)
		{
			return;
		}
		if (onCharacterTapped != null)
		{
			onCharacterTapped(target);
		}
		// Compares unitID rather than object identity.
		if (this.skillManager.m_TargetedCharacter.character.unitID != target.character.unitID)
		{
			this.skillManager.m_TargetedCharacter = target;
			BattleUIManager.Instance().SetTarget(target, true);
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_ENEMY);
        }
        else if (this.currentState == BattleState.PLAYER_SKILL_SELECTION)
        {
            this.UseSkill(this.characterTurnManager.activeCharacter, target, this.characterTurnManager.activeCharacter.selectedSkill);
        }
    }

    /// <summary>
    /// Each enemy is recorded once, and heroes are ignored. The list is passed to onBattleOver and
    /// to the draft dungeon wave-over report.
    /// </summary>
    public void OnCharacterKilled(BattleCharacter target)
    {
        if (!target.isHeroTeam && !this.defeatedEnemies.Contains(target))
        {
            this.defeatedEnemies.Add(target);
        }
    }

    public List<BattleCharacter> GetHeroTeam()
    {
        return this.characterManager.heroes.Values.ToList();
    }

    /// <summary>
    /// Returns an empty list when no enemy groups exist; otherwise it returns the current wave's
    /// enemies.
    /// </summary>
    public List<BattleCharacter> GetEnemyTeam()
    {
		if (this.characterManager.enemies == null)
		{
			return new List<BattleCharacter>();
		}
		return this.characterManager.enemies[this.currentWave].Values.ToList();
    }

    #endregion //Characters

    /// <summary>
    /// While the select animation is pending, the wait ends when the state leaves selection, when
    /// the animator reaches a select state, or after the fail-safe time. Every frame, earlier waves
    /// are also handed to CleanUpPreviousWaves.
    /// </summary>
    private void Update()
    {
        if (this.playingSelectAnimation)
        {
            this.selectTimer += Time.deltaTime;
            if (this.currentState != BattleState.CPU_SKILL_SELECTION && this.currentState != BattleState.PLAYER_SKILL_SELECTION)
            {
                this.playingSelectAnimation = false;
            }
            if (HASHED_SELECT_STATE_NAMES.Contains(this.characterTurnManager.activeCharacter.battleChar.GetAnimatorCurrentStateHash()))
            {
                this.playingSelectAnimation = false;
            }
            if (this.selectTimer > FAIL_SAFE_SELECT_WAIT_TIME)
            {
                Debug.LogWarning(Str.Build("BattleManager.Update: Wait for select animation timed out for character with id \"", this.characterTurnManager.activeCharacter.character.id, "\" after ", this.selectTimer.ToString(), " seconds."));
                this.playingSelectAnimation = false;
            }
        }
        if (this.characterManager != null)
        {
            this.characterManager.CleanUpPreviousWaves(this.currentWave);
        }
    }
}
