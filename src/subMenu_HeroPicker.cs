/*
 * Runs the pre-battle team picker: one of the mode-specific SetUp entry points records the enemy
 * waves, sizes the per-slot state to the shared hero windows, builds a scrolling roster of the
 * player's heroes (with the dice items in front during a dice event) and restores the picks saved
 * for that mode and subtype. Tapping or dragging a roster panel fills a slot, which loads a 3D
 * model asynchronously into that window; a per-slot loading key lets a late callback see that it
 * is stale and discard its object. Update polls the pointer every frame for drags out of windows
 * and drops onto them, and also drives the loading spinners, the die flip animation and the roster
 * edge gradients. A die drop consumes one item, animates the slot and asks the server for a rolled
 * hero, which arrives as a temporary pick. On disable, persistent picks are saved and temporary
 * ones are unloaded and saved as empty.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class subMenu_HeroPicker : SubMenu
{
    /// <summary>
    /// Five fixed positions at the same height, each one step of 1.5 further left and 4 deeper than
    /// the previous one.
    /// </summary>
    private static Vector3[] HERO_POSITIONS = new Vector3[]
    { new Vector3( 0.0f, -0.9f, 30.0f)
    , new Vector3(-1.5f, -0.9f, 34.0f)
    , new Vector3(-3.0f, -0.9f, 38.0f)
    , new Vector3(-4.5f, -0.9f, 42.0f)
    , new Vector3(-6.0f, -0.9f, 46.0f)
    };

    /// <summary>
    /// Marks an empty slot in the selection, loaded-model and loading-key arrays, and is also the
    /// value written to the saved-pick store for a slot with nothing to restore.
    /// </summary>
    public static int INVALID_ID = -1;
    /// <summary>
    /// UpdateCount enables the fight button only once at least this many slots hold a unit.
    /// </summary>
    private static int MIN_UNITS = 1;
    /// <summary>
    /// Shown as the denominator of the hero count text, e.g. "2/4".
    /// </summary>
    public static int MAX_UNITS = 4;
    /// <summary>
    /// Sizes m_HeroObjects; the slot loops are bounded by both this array and m_SelectedUnits, so
    /// the smaller of the two lengths wins.
    /// </summary>
    public static int MAX_SELECTABLE_UNITS = 4;
    private static string REMEMBER_SELECTED_UNIT_KEY = "SelectUnitIDInSlot{0}";

    /// <summary>
    /// Maps a lowered affinity name to its icon in m_OpponentProperties; an enemy with an affinity
    /// outside these five keys makes the dictionary lookup in SetupOpponentProperties throw
    /// KeyNotFoundException.
    /// </summary>
    private static Dictionary<string, int> PROPERTY_INDICES = new Dictionary<string, int>()
    { { "gaea"      , 0 }
    , { "mirror"    , 1 }
    , { "elemental" , 2 }
    , { "wyld"      , 3 }
    , { "dark"      , 4 }
    };

    private static int MAX_LOADED_UNITS = 4;

    /// <summary>
    /// Item IDs of the two dice; they are looked up both in the user's item counts and in
    /// m_DiceStringIDs, so InitHeroes needs both keys in the current event's items when it inserts
    /// the dice.
    /// </summary>
    public static int WHITE_DICE_ID = 501;
    public static int GOLD_DICE_ID = 502;

    /// <summary>
    /// Minimum height used when sinking a loaded model into its window; taller characters use their
    /// own summed height instead.
    /// </summary>
    private const float UNIT_BIG_HEIGHT = 5.5f;
    /// <summary>
    /// Pulls each friendship heart back along the forward axis from the top of its hero's collider.
    /// </summary>
    private const float UNIT_FRIEND_HEART_OFFSET = -2.0f;

    /// <summary>
    /// Seconds each frame of the die flip animation lasts.
    /// </summary>
    [SerializeField] private float m_FlipInterval = 0.1f;
    /// <summary>
    /// The flip animation keeps running at least this long, even when the server answered sooner.
    /// </summary>
    [SerializeField] private float m_FlipAnimationMinDuration = 1.0f;
    [SerializeField] private float m_CharacterScale = 1.0f;
    [SerializeField] private float m_MaxCharacterHeight = 4.0f;
    /// <summary>
    /// Indexed by slot, so it needs at least as many entries as there are hero windows.
    /// </summary>
    [SerializeField] private Image[] m_FriendIcons = new Image[0];
    /// <summary>
    /// Indexed through PROPERTY_INDICES, so it needs at least five entries.
    /// </summary>
    [SerializeField] private Image[] m_OpponentProperties = new Image[0];
    [SerializeField] private Color m_EmptyWindowColor = Color.black;

    /// <summary>
    /// Roster indices eligible for a random roll; rebuilt whenever a die starts, and Update uses
    /// its count as the modulus for the flip index.
    /// </summary>
    private List<int> m_FlipList = new List<int>();
    /// <summary>
    /// Roster entries in scroll box order: during a dice event the gold and white dice sit at
    /// indices 0 and 1, followed by the heroes. The indices given to the scroll box and to
    /// GetListItem are indices into this list.
    /// </summary>
    private List<MapHeroPanelData> m_HeroPanelData = new List<MapHeroPanelData>();
    /// <summary>
    /// Model currently shown in each slot's window, set by the load callback.
    /// </summary>
    private GameObject[] m_HeroObjects = new GameObject[MAX_SELECTABLE_UNITS];
    /// <summary>
    /// This array and the per-slot arrays below it start empty, and Reset gives all of them one
    /// entry per hero window.
    /// </summary>
    private bool[] m_WindowsLoading = new bool[0];
    private float[] m_LoadStartTimes = new float[0];
    /// <summary>
    /// Class ID whose model was requested for each slot, kept so it can be unloaded through
    /// MenuModelLoader later.
    /// </summary>
    private int[] m_LoadedUnits = new int[0];
    private int[] m_SelectedUnits = new int[0];
    /// <summary>
    /// Key of the newest load requested for each slot; a load callback whose own key no longer
    /// matches destroys what it produced.
    /// </summary>
    private int[] m_LoadingKeys = new int[0];
    /// <summary>
    /// True for picks made directly by the player, false for hero results from a die roll, which
    /// OnDisable unloads and does not remember.
    /// </summary>
    private bool[] m_IsPersistentSelection = new bool[0];
    /// <summary>
    /// XP multiplier from the die that filled the slot, set once the server confirms the roll and
    /// reset to 0 on drops and on disable.
    /// </summary>
    private int[] m_XpMultiplier = new int[0];
    /// <summary>
    /// Negative or zero means idle; LoadUnit sets it to one second, and Update hides every
    /// friendship icon when it runs out.
    /// </summary>
    private float m_FriendIconTimer = -1.0f;
    /// <summary>
    /// Roster index of the entry being dragged, or -1 when no drag is in progress.
    /// </summary>
    private int m_DraggingUnitIndex = -1;
    /// <summary>
    /// Pointer position at the start of a touch, used to measure how far it has moved toward a
    /// drag.
    /// </summary>
    private Vector3 m_InitialTouchPosition = Vector3.zero;
    private int m_NumWaves = 1;
    /// <summary>
    /// Enemy characters keyed by wave number; PvP always supplies a single wave under key 1.
    /// </summary>
    private Dictionary<int, List<Character>> enemies = new Dictionary<int, List<Character>>();
    /// <summary>
    /// A positive value makes InitHeroes take its roster from the draft list and stop after this
    /// many available heroes; OnDisable sets it back to -1.
    /// </summary>
    private int m_DraftCount = -1;
    /// <summary>
    /// Maps a die's item ID to the string ID used to look up its GSDiceEventItem static data.
    /// </summary>
    private Dictionary<int, string> m_DiceStringIDs = new Dictionary<int, string>();
    /// <summary>
    /// Part of the key for saved picks; SetUpDailyDungeonBattle sets it to the property filter so
    /// each filter keeps its own remembered team.
    /// </summary>
    public string HeroPickerSubType = Core.Str.EMPTY;

    public bool IsPVPMode()
    {
        return m_IsPvp;
    }

    /// <summary>
    /// SetUp may run before Awake and calls AwakeSetup itself, so the doneAwake flag keeps this
    /// from running twice.
    /// </summary>
    private void Awake()
    {
        if (!doneAwake)
        {
            AwakeSetup();
        }
    }

    /// <summary>
    /// Caches the hero windows owned by VillageManager, which are shared with other menus, and
    /// hides the drag tile until a drag begins.
    /// </summary>
    private void AwakeSetup()
    {
        m_MapHeroWindows = VillageManager.Instance.m_MapHeroWindows;

        m_DraggableUnitTile.gameObject.SetActive(false);

        doneAwake = true;
    }

    /// <summary>
    /// Subscribes to pet activation and tutorial end; OnDisable removes the same two handlers, so
    /// enable and disable must stay paired.
    /// </summary>
    protected override void OnEnable()
    {
        PetManager.OnPetActivated += OnPetActivated;
        IntroTutorialManager.OnTutorialEnd += UpdateCount;
        base.OnEnable();
        if (m_MapHeroWindows != null) { m_MapHeroWindows.gameObject.SetActive(true); }
    }

    protected override void OnDisable()
    {
        PetManager.OnPetActivated -= OnPetActivated;
        IntroTutorialManager.OnTutorialEnd -= UpdateCount;

        // Temporary picks (dice results) are unloaded when the screen closes. The first time this
        // happens a tooltip is also shown, and the rest of the cleanup below still runs.
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            if (!m_IsPersistentSelection[i] && m_SelectedUnits[i] != INVALID_ID)
            {
                // The DiceLeave preference works as a shown-once flag: any non-empty value
                // suppresses the tooltip.
                if (String.IsNullOrEmpty(BlitzPlayerPrefs.GetString("DiceLeave")))
                {
                    Tooltip.Get().OpenTooltip("ItemDiceLeaveTT");
                    BlitzPlayerPrefs.SetString("DiceLeave", "TRUE");
                }

                // UnLoadUnit also sends a slot clear request to the server when a dice event is
                // running.
                int heroIndex = GetHeroPanelIndex(m_SelectedUnits[i]);
                UnLoadUnit(heroIndex, i, m_SelectedUnits[i]);

                m_XpMultiplier[i] = 0;
            }
        }

        base.OnDisable();

        // m_SetUp is set only by SetUp, so a picker that was never set up leaves the saved picks
        // untouched.
        if (m_SetUp)
        {
            for (int i = 0; i < m_SelectedUnits.Length; ++i)
            {
                // Temporary slots were already emptied by the loop above, and they are saved as
                // INVALID_ID so a rolled hero is not restored next time.
                if (m_IsPersistentSelection[i])
                {
                    GameUtil.SetHeroPickerSavedUnit((int)HeroPickerForGameMode, i, HeroPickerSubType, m_SelectedUnits[i]);
                }
                else
                {
                    GameUtil.SetHeroPickerSavedUnit((int)HeroPickerForGameMode, i, HeroPickerSubType, INVALID_ID);
                }
            }
        }

        // Also resets m_Init, so the next SetUp rebuilds the roster instead of keeping this one.
        ClearHeroPanels();
        m_DraftCount = -1;

        foreach (GameObject hero in m_HeroObjects)
        {
            if (hero != null) { hero.SetActive(false); }
        }

        // Every slot's model is released by class ID, including slots that still hold INVALID_ID.
        foreach (int loadedUnit in m_LoadedUnits) { MenuModelLoader.Unload3DModel(loadedUnit); }
        if (m_MapHeroWindows != null) { m_MapHeroWindows.gameObject.SetActive(false); }

        // Dropping the callbacks means ButtonFight and ButtonBack do nothing until the next SetUp
        // provides new ones.
        fightPressed = null;
        backPressed = null;
    }

    /// <summary>
    /// Each frame, in order: spinners, die flip animation, dice item availability, touch start and
    /// drag detection, drag tile movement and drop, friendship icon timeout, scroll edge gradients
    /// and tutorial slot flags.
    /// </summary>
    private void Update()
    {
        for (int i = 0; i < m_WindowsLoading.Length; ++i)
        {
            // The spinner appears only after a load has taken longer than the threshold, and never
            // over a slot whose die is still rolling.
            if (  m_WindowsLoading[i]
               && !m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.gameObject.activeSelf
               && (Time.realtimeSinceStartup - m_LoadStartTimes[i]) > GameUtil.LOADING_SPINNER_THRESHOLD_DURATION
               && !(IsSlotRollingEventDie(i))
               )
            {
                m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.ZoopEvent(true);
            }

            // Hides the spinner once loading is done, but not while its zoop animation is still
            // playing.
            if (!m_WindowsLoading[i] && m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.gameObject.activeSelf && !m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.IsZooping())
            {
                m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.ZoopEvent(false);
            }
        }
        for (int i = 0; i < m_MapHeroWindows.m_Windows.Length; i++)
        {
            if (IsSlotRollingEventDie(i))
            {
                m_MapHeroWindows.m_Windows[i].m_FlipTimer += Time.deltaTime;
                if (m_MapHeroWindows.m_Windows[i].m_FlipTimer > m_FlipInterval)
                {
                    // With an interval of 0.1 and five candidates, a timer of 0.35 gives
                    // floor(3.5) = 3, so index 3; at 0.52 it gives 5 % 5 = 0 and the sequence
                    // wraps.
                    int flipIndex = Mathf.FloorToInt(m_MapHeroWindows.m_Windows[i].m_FlipTimer / m_FlipInterval) % m_FlipList.Count;
                    if (m_MapHeroWindows.m_Windows[i].m_FlipIndex != flipIndex)
                    {
                        m_MapHeroWindows.m_Windows[i].m_FlipIndex = flipIndex;
                    }
                }

                // Both conditions are needed: the server reply must be in, and the default one
                // second must have passed, before the slot shows its result.
                if (!m_DiceRollResponsePending && m_MapHeroWindows.m_Windows[i].m_FlipTimer > m_FlipAnimationMinDuration)
                {
                    EndRandomHeroAnimation(i);
                }
            }
        }

        var validCount = CountValidHeroes();

        // if we are currently doing a core event
        // disable and enable the dice items
        if (DiceEvent.currentEvent != null)
        {
            // With no hero left that can be rolled, every die is disabled; otherwise a die is
            // re-enabled only if it is locked and still has items left.
            for (int i = 0; i < m_HeroPanelData.Count; i++)
            {
                if (m_HeroPanelData[i].IsItem())
                {
                    MapHeroPanel item = m_ScrollBox.GetListItem<MapHeroPanel>(i);
                    if (validCount <= 0)
                    {
                        m_HeroPanelData[i].DisableItem();
                        if (item != null)
                        {
                            item.DisableItem();
                        }
                    }
                    else if (m_HeroPanelData[i].IsLocked && m_HeroPanelData[i].GetItemCount() > 0)
                    {
                        m_HeroPanelData[i].EnableItem();
                        if (item != null)
                        {
                            item.EnableItem();
                        }
                    }
                }
            }
        }

        // A press starts a touch on the first window whose camera pixel rect contains the pointer;
        // a press outside every window starts nothing.
        if (Input.GetMouseButtonDown(0))
        {
            if (OutOfKitsune != null)
            {
                ZoopAnimation.StartZoop(OutOfKitsune, false);
            }
            for (int i = 0; i < m_MapHeroWindows.m_Windows.Length; ++i)
            {
                Rect windowRect = m_MapHeroWindows.m_Windows[i].m_Camera.pixelRect;
                if (windowRect.Contains(Input.mousePosition))
                {
                    m_InTouch = true;
                    m_TouchedWindowIndex = i;
                    m_InitialTouchPosition = Input.mousePosition;
                    break;
                }
            }
        }

        // A held touch becomes a drag out of the window once it moves more than 1% of the screen
        // width, e.g. 10.8 pixels on a 1080 pixel wide screen, or leaves the window's rect.
        if (m_InTouch)
        {
            if (!Input.GetMouseButton(0))
            {
                m_InTouch = false;
            }
            else if (Vector3.Distance(Input.mousePosition, m_InitialTouchPosition) > (Screen.width * 0.01f) //drag distance threshold
                || !m_MapHeroWindows.m_Windows[m_TouchedWindowIndex].m_Camera.pixelRect.Contains(Input.mousePosition))
            {
                OnWindowDrag(m_TouchedWindowIndex);
            }
        }

        // The drag tile follows the pointer: screen pixels are divided by the canvas scale to get
        // canvas units, then shifted left by the safe zone inset.
        if (m_DraggingUnitIndex >= 0)
        {
            var safeZone = SafeZoneManager.Instance.GetSafeZoneFromCalculation();

            Vector2 draggableUnitTilePosition = m_DraggableUnitTile.GetRectTransform().anchoredPosition;
            draggableUnitTilePosition = Input.mousePosition / Core.Util.GetCanvasScale(m_DraggableUnitTile.GetRectTransform());
            draggableUnitTilePosition.x = draggableUnitTilePosition.x - safeZone.left;
            m_DraggableUnitTile.GetRectTransform().anchoredPosition = draggableUnitTilePosition;

            // Releasing the button ends the drag; UnitDroppedEvent decides which slot, if any,
            // receives the entry.
            if (!Input.GetMouseButton(0))
            {
                UnitDroppedEvent();
            }
        }
        if (m_FriendIconTimer > 0.0f)
        {
            m_FriendIconTimer -= Time.deltaTime;
            if (m_FriendIconTimer <= 0.0f)
            {
                foreach (Image icon in m_FriendIcons)
                {
                    icon.gameObject.SetActive(false);
                }
            }
        }
        // When the roster fits inside the viewport both gradients are hidden; otherwise the left
        // one shows once scrolled away from the start and the right one until the end is reached.
        if (m_ScrollBox != null && m_ScrollBox.scrollRect != null)
        {
            var viewportRect = m_ScrollBox.scrollRect.viewport.rect;
            if (viewportRect.width > m_ScrollBox.scrollRect.content.rect.width)
            {
                m_LeftEdgeGradient.gameObject.SetActive(false);
                m_RightEdgeGradient.gameObject.SetActive(false);
            }
            else
            {
                m_LeftEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x > Core.Util.SUPER_LOW_PRECISION_EPSILON);
                m_RightEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x < (1.0f - Core.Util.SUPER_LOW_PRECISION_EPSILON));
            }
        }

        // These flags are set once three, and then four, slots are filled, which lifts the
        // corresponding tutorial step.
        if (!tutorialSlotDone && m_SelectedUnitCount >= 3)
        {
            tutorialSlotDone = true;
        }

        if (!tutorialFourthSlotDone && m_SelectedUnitCount >= 4)
        {
            tutorialFourthSlotDone = true;
        }
    }

    /// <summary>
    /// Distinct collapses repeated empty slots, so the result can still include a single INVALID_ID
    /// entry.
    /// </summary>
    public int[] GetSelectedUnits()
    {
        return m_SelectedUnits.Distinct().ToArray();
    }

    /// <summary>
    /// While the tutorial runs, the lock makes ButtonClearSlot and OnWindowDrag return early, and
    /// UnitDroppedEvent refuses drops onto filled windows.
    /// </summary>
    public void SetTutorialLock_FourthSlot()
    {
        tutorialFourthSlotDone = false;
        tutorialLock = true;
        m_StartGameButton.interactable = false;
    }

    /// <summary>
    /// Besides locking, this reloads the saved picks into the slots.
    /// </summary>
    public void SetTutorialLock()
    {
        tutorialSlotDone = false;
        tutorialLock = true;
        m_StartGameButton.interactable = false;

        RememberUnits();
    }

    /// <summary>
    /// During the tutorial this blocks every drop, while the fight button stays usable and glows.
    /// </summary>
    public void SetTutorialFightLock()
    {
        tutorialFightLock = true;
        m_StartGameButton.interactable = true;
        m_TutorialFightGlow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Wraps the single enemy list as wave 1 and sets the Arena mode, which also selects the
    /// saved-pick key.
    /// </summary>
    public void SetUpPvp(List<Character> enemies, System.Action fightPressed, System.Action backPressed)
    {
        if (m_TutorialFightGlow)
        {
            m_TutorialFightGlow.gameObject.SetActive(false);
        }

        m_IsPvp = true;
        m_IsEvent = false;
        HeroPickerForGameMode = GameMode.Arena;
        Dictionary<int, List<Character>> enemyWaves = new Dictionary<int, List<Character>>();
        enemyWaves.Add(1, enemies);
        SetUp(enemyWaves, fightPressed, backPressed);
    }

    public void SetUpPve(menu_Map.MapLocation location, menu_Map.MapLocation.Mission mission, int stamCost, System.Action fightPressed, System.Action backPressed)
    {
        // Any hero rolls already stored on the server are cleared before a new PvE selection
        // starts; the response is ignored.
        if (DiceEvent.currentEvent != null)
        {
            // Reset dice stats on the server
            ServerManager.Instance.SendMSG_eventClearRolledHeroes(delegate (ServerObjects.ServerObj_Response resp)
            {
            });
        }

        if (m_TutorialFightGlow)
        {
            m_TutorialFightGlow.gameObject.SetActive(false);
        }

        // Die counts default to zero when the user's item table has no entry for a die.
        if (DiceEvent.currentEvent != null)
        {
            // Setup Core Event Items
            int whiteCount = 0;
            int goldCount = 0;
            m_DiceStringIDs = new Dictionary<int, string>();
            foreach (var i in DiceEvent.currentEvent.items)
            {
                m_DiceStringIDs.Add(i.itemID, i.id);
            }
            if (BlitzHelper.currentUser.items.ContainsKey(WHITE_DICE_ID))
            {
                whiteCount = BlitzHelper.currentUser.items[WHITE_DICE_ID];
            }
            if (BlitzHelper.currentUser.items.ContainsKey(GOLD_DICE_ID))
            {
                goldCount = BlitzHelper.currentUser.items[GOLD_DICE_ID];
            }
            m_WhiteDice = whiteCount;
            m_GoldDice = goldCount;
        }

        m_SelectedMission = mission;
        m_LocationNameText.text = location.m_LocationName.ToUpper();
        m_MissionNameText.text = string.Format("{0} {1}", location.m_LocationName.ToUpper(), mission.m_MissionName.ToUpper());
        m_MissionNameText.text = mission.m_MissionName;

        Dictionary<int, List<Character>> enemyWaves = GSBattleEnemy.GetBattleEnemies(mission.m_BattleID);

        // The out-of-stamina notice appears only for an already beaten battle when quick-loot
        // stamina is below 1; the next press hides it again in Update.
        if (OutOfKitsune != null && Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina() < 1f && DB.BattleDB.BattleIsBeaten(m_SelectedMission.m_BattleID) )
        {
            OutOfKitsune.SetActive(true);
        }
        m_IsPvp = false;
        m_IsEvent = false;
        HeroPickerForGameMode = GameMode.Story;
        SetUp(enemyWaves, fightPressed, backPressed);
    }

    /// <summary>
    /// Marks the battle as an event and passes the property filter on to limit the roster.
    /// </summary>
    public void SetUpChallengeEventBattle(GSChallengeEventBattle challengeBattle, System.Action fightPressed, System.Action backPressed, string useOnlyProperty)
    {
        if (m_TutorialFightGlow)
        {
            m_TutorialFightGlow.gameObject.SetActive(false);
        }

        m_IsPvp = false;
        m_IsEvent = true;
        HeroPickerForGameMode = GameMode.ChallengeEvent;
        int staminaCost = DB.BattleDB.GetBattleStaminaCost(challengeBattle.battleID);

        Dictionary<int, List<Character>> enemyWaves = GSBattleEnemy.GetBattleEnemies(challengeBattle.battleID);
        SetUp(enemyWaves, fightPressed, backPressed, useOnlyProperty);
    }

    /// <summary>
    /// The subtype is set before SetUp because RememberUnits reads it to pick which saved team to
    /// load.
    /// </summary>
    public void SetUpDailyDungeonBattle(int battleID, System.Action fightPressed, System.Action backPressed, string useOnlyProperty)
    {
        if (m_TutorialFightGlow)
        {
            m_TutorialFightGlow.gameObject.SetActive(false);
        }

        m_IsPvp = false;
        m_IsEvent = false;
        HeroPickerForGameMode = GameMode.DailyDungeon;
        HeroPickerSubType = useOnlyProperty;

        Dictionary<int, List<Character>> enemyWaves = GSBattleEnemy.GetBattleEnemies(battleID);
        SetUp(enemyWaves, fightPressed, backPressed, useOnlyProperty);
    }


    public void SetUpTowerBattle(int battleID, System.Action fightPressed, System.Action backPressed, CharacterRestriction[] restrictions)
    {
        if (m_TutorialFightGlow)
        {
            m_TutorialFightGlow.gameObject.SetActive(false);
        }

        m_IsPvp = false;
        m_IsEvent = false;
        HeroPickerForGameMode = GameMode.Tower;

        Dictionary<int, List<Character>> enemyWaves = GSBattleEnemy.GetBattleEnemies(battleID);
        SetUp(enemyWaves, fightPressed, backPressed);
    }

    /// <summary>
    /// A positive draft count switches InitHeroes to the draft list.
    /// </summary>
    public void SetUpDraftDungeonBattle(Dictionary<int, List<Character>> enemies, System.Action fightPressed, System.Action backPressed, int draftCount)
    {
        m_DraftCount = draftCount;
        HeroPickerForGameMode = GameMode.DraftDungeon;
        SetUp(enemies, fightPressed, backPressed);
    }

    /// <summary>
    /// Every property icon starts desaturated; each affinity present in any wave has its material
    /// cleared so it shows in colour. The returned map keeps one entry per class ID with the
    /// display power of the first enemy of that class found.
    /// </summary>
    public Dictionary<int, float> SetupOpponentProperties()
    {
        Dictionary<int, float> enemyClassIDs = new Dictionary<int, float>();
        foreach (Image property in m_OpponentProperties)
        {
            property.material = m_DesaturateMaterial;
        }
        m_NumWaves = enemies.Count;
        foreach (List<Character> wave in enemies.Values)
        {
            foreach (Character enemy in wave)
            {
                if (!enemyClassIDs.ContainsKey(enemy.classID))
                {
                    enemyClassIDs.Add(enemy.classID, enemy.displayPower);
                }
                int propertyIndex = PROPERTY_INDICES[enemy.affinity.ToLower()];
                m_OpponentProperties[propertyIndex].material = null;
            }
        }

        return enemyClassIDs;
    }

    /// <summary>
    /// Rebuilds per-slot state to match the hero windows. Every slot ends empty, not loading and
    /// not persistent, with its window redrawn as empty.
    /// </summary>
    private void Reset()
    {
        m_EnemyScrollBox.Clear();
        foreach (GameObject hero in m_HeroObjects)
        {
            if (hero != null)
            {
                hero.SetActive(true);
            }
        }

        m_WindowsLoading = new bool[m_MapHeroWindows.m_Windows.Length];
        m_LoadStartTimes = new float[m_MapHeroWindows.m_Windows.Length];
        m_LoadedUnits = new int[m_MapHeroWindows.m_Windows.Length];
        m_SelectedUnits = new int[m_MapHeroWindows.m_Windows.Length];
        m_LoadingKeys = new int[m_MapHeroWindows.m_Windows.Length];
        m_IsPersistentSelection = new bool[m_MapHeroWindows.m_Windows.Length];
        m_XpMultiplier = new int[m_MapHeroWindows.m_Windows.Length];
        for (int i = 0; i < m_MapHeroWindows.m_Windows.Length; ++i)
        {
            // The copy gives each listener its own slot number; capturing the loop variable would
            // make every listener see the final value.
            int index = i;
            m_MapHeroWindows.m_Windows[index].m_InfoWindow.SetActive(false);

            m_MapHeroWindows.m_Windows[index].m_ClearButton.onClick.RemoveAllListeners();
            m_MapHeroWindows.m_Windows[index].m_ClearButton.onClick.AddListener(delegate ()
                {
                    ButtonClearSlot(index);
                }
            );

            m_MapHeroWindows.m_Windows[index].m_ClearButton.onHold.RemoveAllListeners();
            m_MapHeroWindows.m_Windows[index].m_ClearButton.onHold.AddListener(delegate ()
                {
                    OnWindowHold(index);
                }
            );

            // Destroys anything still parented to the window's anchor, such as models left over
            // from earlier use.
            foreach (Transform hero in m_MapHeroWindows.m_Windows[index].m_HeroAnchor)
            {
                UnityEngine.Object.Destroy(hero.gameObject);
            }

            m_WindowsLoading[i] = false;
            m_LoadStartTimes[i] = 0.0f;
            m_LoadedUnits[i] = INVALID_ID;
            m_SelectedUnits[i] = INVALID_ID;
            m_LoadingKeys[i] = INVALID_ID;
            m_IsPersistentSelection[i] = false;
            m_XpMultiplier[i] = 0;
            UpdateUnitWindowState(i);
        }

        m_MapHeroWindows.ResetDiceEventAnimations();
    }

    /// <summary>
    /// The order matters: AwakeSetup, then Reset sizes the arrays, then the enemies are stored
    /// before SetupOpponentProperties reads them, then the roster is built and saved picks are
    /// loaded.
    /// </summary>
    public void SetUp(Dictionary<int, List<Character>> enemies, System.Action fightPressed, System.Action backPressed, string useOnlyProperty = null)
    {
        if (!doneAwake)
        {
            AwakeSetup();
        }
        Reset();

        m_SetUp = true;

        this.enemies = enemies;
        this.fightPressed = fightPressed;
        this.backPressed = backPressed;
        Dictionary<int, float> enemyClassIDs = SetupOpponentProperties();
        foreach (int classId in enemyClassIDs.Keys)
        {
            MapHeroPanel mapHeroPanel = Instantiate<MapHeroPanel>(m_EnemyPanelPrefab);
            mapHeroPanel.SimpleSetUp(classId, enemyClassIDs[classId], 0);
            m_EnemyScrollBox.AddItem(mapHeroPanel.GetComponent<RectTransform>());
        }

        // The multiplier is read per wave count, and a value of 0 is treated as 1. Two waves with
        // powers 100.4 and 200.6 round to 100 + 201 = 301; with a multiplier of 1.2 that is 361.2,
        // shown as 361.
        float multiplier = GSProperties.ByIdAsFloat("enemy team power multiplier waves " + enemies.Count);
        multiplier = (multiplier == 0f) ? 1f : multiplier;
        m_EnemyPowerText.text = Mathf.RoundToInt(enemies.Values.Sum(wave => wave.Sum(c => Mathf.RoundToInt(c.displayPower))) * multiplier).ToString();

        // Returns early if the roster already exists; it is cleared only through ClearHeroPanels.
        InitHeroes(useOnlyProperty);

        TryEventFX();
    }

    /// <summary>
    /// Shows the fight button's XP banner only when the player meets the lowest level requirement
    /// among today's events; each event overwrites the banner, so the last event in the list
    /// decides what is shown.
    /// </summary>
    public void TryEventFX()
    {
        if (m_FightButtonFXEvent != null && m_FightButtonEventText != null)
        {
            List<ExpEvent> expEvents = GSExpEvent.GetSchedulablesForCurrentDate();

            if (expEvents != null && expEvents.Count > 0)
            {
                var minLevelForEvent = expEvents.Min(x => x.schedule.minPlayerLevel);

                if (BlitzHelper.currentUser.GetLevel() >= minLevelForEvent)
                {
                    foreach (ExpEvent expEvent in expEvents)
                    {
                        if (m_StartGameButton.enabled && expEvent.CurrentlyRunningPeriod() != null)
                        {
                            m_FightButtonFXEvent.SetActive(true);
                            m_FightButtonEventText.gameObject.SetActive(true);

                            m_FightButtonEventText.text = LocUtil.Localize("TXT_UI_ExpEvent_SideQuestBanner", expEvent.BattleXP);
                        }
                        else
                        {
                            m_FightButtonFXEvent.SetActive(false);
                            m_FightButtonEventText.gameObject.SetActive(false);

                            m_FightButtonEventText.text = Core.Str.EMPTY;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when no fight callback is set, for example after OnDisable has cleared it.
    /// </summary>
    public void ButtonFight()
    {
        if (fightPressed != null)
        {
            fightPressed();
        }
    }

    /// <summary>
    /// The back callback runs before the object is deactivated, and deactivation triggers
    /// OnDisable.
    /// </summary>
    public void ButtonBack()
    {
        if (backPressed != null)
        {
            backPressed();
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Linear search by unit ID over the roster, returning -1 when no entry matches.
    /// </summary>
    private int GetHeroPanelIndex(int id)
    {
        for (int i = 0; i < m_HeroPanelData.Count; ++i)
        {
            if (m_HeroPanelData[i].GetUnitID() == id)
            {
                return i;
            }
        }

        return -1;
    }
    /// <summary>
    /// Ignored during a tutorial lock, for empty slots and for a slot whose die is still rolling.
    /// </summary>
    public void ButtonClearSlot(int slotIndex)
    {
        if (IntroTutorialManager.isTutorial)
        {
            if (tutorialFightLock || tutorialLock)
            {
                return;
            }
        }
        if (m_SelectedUnits[slotIndex] == INVALID_ID || IsSlotRollingEventDie(slotIndex))
        {
            return;
        }

        int heroIndex = GetHeroPanelIndex(m_SelectedUnits[slotIndex]);
        if (heroIndex == -1)
        {
            Debug.LogError(string.Format("MapHeroPicker.ButtonClearSlot: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", m_SelectedUnits[slotIndex]));
            return;
        }
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
        UnLoadUnit(heroIndex, slotIndex, m_SelectedUnits[slotIndex]);
    }

    /// <summary>
    /// Re-enables the scroll rect that was turned off at the start of a drag and keeps its position
    /// within 0 to 1.
    /// </summary>
    private void UpdateUnitScrollRect()
    {
        m_ScrollBox.scrollRect.enabled = true;
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);
    }

    /// <summary>
    /// Redraws one window from its slot contents. The slot at index 3 shows a level lock below the
    /// unlock level outside PvP and returns early. An empty slot shows the empty look, and a filled
    /// slot shows affinity colour, stars, power, pet and XP event banner.
    /// </summary>
    private void UpdateUnitWindowState(int selectionIndex)
    {

        if (selectionIndex == 3)
        {
            if (!m_IsPvp && BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("fourth slot"))
            {
                m_MapHeroWindows.m_FourthWindowLockIcon.SetActive(true);
                m_MapHeroWindows.m_FourthWindowLockText.gameObject.SetActive(true);
                m_MapHeroWindows.m_FourthWindowLockText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_HeroPicker_UnlocksAt
                                        + "\n"
                                        + I2.Loc.ScriptLocalization.TXT_UI_Generic_Level + " "
                                        + GSLevelUnlock.ByFeature("fourth slot");
                m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.color = Color.grey;
                m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.SetColor("_HighlightColor", Color.black);
                m_MapHeroWindows.m_Windows[selectionIndex].m_InfoWindow.SetActive(false);
                m_MapHeroWindows.m_Windows[selectionIndex].m_EmptyIcon.SetActive(false);
                m_MapHeroWindows.m_Windows[selectionIndex].m_PetContainer.SetActive(false);
                return;
            }
            else
            {
                m_MapHeroWindows.m_FourthWindowLockIcon.SetActive(false);
                m_MapHeroWindows.m_FourthWindowLockText.gameObject.SetActive(false);
            }
        }

        if (m_SelectedUnits[selectionIndex] == INVALID_ID)
        {
            m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.color = m_EmptyWindowColor;
            m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.SetColor("_HighlightColor", Color.black);
            m_MapHeroWindows.m_Windows[selectionIndex].m_InfoWindow.SetActive(false);
            m_MapHeroWindows.m_Windows[selectionIndex].m_EmptyIcon.SetActive(true);
            m_MapHeroWindows.m_Windows[selectionIndex].m_PetContainer.SetActive(false);

            m_MapHeroWindows.m_Windows[selectionIndex].SetEventBanner(false, Core.Str.EMPTY);
        }
        else
        {
            int characterID = m_SelectedUnits[selectionIndex];
            // Reads the unit through the indexer, so the ID must be present in the user's units or
            // this throws.
            Character character = BlitzHelper.currentUser.units[characterID];
            m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.color = ColorConstants.GetAffinityColor(character.affinity);
            m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.SetColor("_HighlightColor", Color.white);
            m_MapHeroWindows.m_Windows[selectionIndex].m_InfoWindow.SetActive(true);
            m_MapHeroWindows.m_Windows[selectionIndex].m_EmptyIcon.SetActive(false);
            m_MapHeroWindows.m_Windows[selectionIndex].m_Rank.SetStars(character.rank);
            m_MapHeroWindows.m_Windows[selectionIndex].m_PowerText.text = Mathf.RoundToInt(character.displayPower).ToString();


            var pet = character.activePet;
            if (pet != null)
            {
                m_MapHeroWindows.m_Windows[selectionIndex].m_PetContainer.SetActive(true);
                m_MapHeroWindows.m_Windows[selectionIndex].m_PetImage.SetSprite(pet.image);

                Button petButton = m_MapHeroWindows.m_Windows[selectionIndex].m_PetContainer.GetComponent<Button>();
                if (petButton != null)
                {
                    petButton.onClick.RemoveAllListeners();
                    petButton.onClick.AddListener(() => OnPetButtonClicked(character));
                }
            }
            else
            {
                m_MapHeroWindows.m_Windows[selectionIndex].m_PetContainer.SetActive(false);
            }

            List<ExpEvent> expEvents = GSExpEvent.GetSchedulablesForCurrentDate();

            if (expEvents != null && expEvents.Count > 0)
            {
                var minLevelForEvent = expEvents.Min(x => x.schedule.minPlayerLevel);
                if (BlitzHelper.currentUser.GetLevel() >= minLevelForEvent)
                {
                    // Heroes below max level get the banner; a max-level hero triggers a tooltip
                    // for each running event instead.
                    if (character.maxLevel != character.level)
                    {
                        foreach (ExpEvent expEvent in expEvents)
                        {
                            GSExpEventPeriod runningPeriod = expEvent.CurrentlyRunningPeriod();
                            if (runningPeriod != null)
                            {
                                m_MapHeroWindows.m_Windows[selectionIndex].SetEventBanner(true, LocUtil.Localize("TXT_UI_ExpEvent_SideQuestBanner", expEvent.BattleXP));
                            }
                        }
                    }
                    else
                    {
                        foreach (ExpEvent expEvent in expEvents)
                        {
                            GSExpEventPeriod runningPeriod = expEvent.CurrentlyRunningPeriod();
                            if (runningPeriod != null)
                            {
                                Tooltip.Get().OpenTooltip("XPEvent_MaxLevelHero");
                            }
                        }
                    }
                }
            }
        }

        IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SLOT4UNLOCK);
    }

    /// <summary>
    /// A tap toggles: a hero already in a slot is removed, otherwise the entry goes to the first
    /// empty slot whose die is not rolling. Dice go through HandleItemDrop and heroes through
    /// LoadUnit, and with no free slot nothing happens.
    /// </summary>
    private void ButtonUnitSelected(Character character, int unitIndex)
    {
        int unitID = m_HeroPanelData[unitIndex].GetUnitID();
        for (int i = 0; i < m_SelectedUnits.Length && i < m_HeroObjects.Length; ++i)
        {
            if (m_SelectedUnits[i] == unitID)
            {
                UnLoadUnit(unitIndex, i, unitID);
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                UpdateUnitScrollRect();
                return;
            }
        }
        for (int i = 0; i < m_SelectedUnits.Length && i < m_HeroObjects.Length; ++i)
        {
            if (m_SelectedUnits[i] == INVALID_ID && !IsSlotRollingEventDie(i))
            {
                if (m_HeroPanelData[unitIndex].IsItem())
                {
                    // Keeps only positive IDs, which drops the INVALID_ID markers of empty slots.
                    List<int> currentHeroes = m_SelectedUnits.Where(x => x > 0).ToList();
                    HandleItemDrop(m_HeroPanelData[unitIndex].GetItemID(), i, currentHeroes, unitIndex);
                }
                else
                {
                    LoadUnit(unitIndex, i, unitID);
                }
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
                UpdateUnitScrollRect();
                return;
            }
        }
    }

    /// <summary>
    /// Finds the window under the pointer, or -1, and then either fills that slot, replacing its
    /// occupant, or returns the dragged entry to the roster.
    /// </summary>
    private void UnitDroppedEvent()
    {
        int windowIndex = Array.FindIndex(m_MapHeroWindows.m_Windows, x =>
        {
            return x.m_Camera.pixelRect.Contains(Input.mousePosition);
        });

        // Under the tutorial lock a drop onto a filled window counts as a drop outside every
        // window.
        if (tutorialLock && windowIndex >= 0)
        {
            if (m_SelectedUnits[windowIndex] != INVALID_ID)
            {
                windowIndex = -1;
            }
        }
        if (IntroTutorialManager.isTutorial && tutorialFightLock)
        {
            return;
        }



        if (windowIndex >= 0 && !IsSlotRollingEventDie(windowIndex))
        {
            m_XpMultiplier[windowIndex] = 0;

            List<int> currentHeroes = m_SelectedUnits.Where(x => x > 0).ToList();
            // The current occupant is unloaded first. When the dragged entry is a die, shouldClear
            // is false, so UnLoadUnit skips its own server clear request.
            if (m_SelectedUnits[windowIndex] != INVALID_ID)
            {
                //clear dice if target slot is filled with regular hero
                if (!String.IsNullOrEmpty(BlitzPlayerPrefs.GetString("DiceEquipWarning")))
                {
                    // If in core event and the dice is coming from map hero panel,
                    // Clear dice stats
                    if (!m_IsPersistentSelection[windowIndex] && !m_HeroPanelData[m_DraggingUnitIndex].IsItem() && DiceEvent.currentEvent != null)
                    {
                        ServerManager.Instance.SendMSG_eventClearRolledHeroSlot(windowIndex, (ServerObjects.ServerObj_Response resp) =>
                        {
                        });
                    }
                }
                int unitIndex = GetHeroPanelIndex(m_SelectedUnits[windowIndex]);
                if (unitIndex == -1)
                {
                    Debug.LogError(string.Format("MapHeroPicker.UnitDroppedEvent: Cannot find index of map hero panel with id {0}.", m_SelectedUnits[windowIndex]));
                    return;
                }
                // The occupant's roster index must be found; if it is missing the drop stops here
                // and the drag tile stays up.
                UnLoadUnit(unitIndex, windowIndex, m_SelectedUnits[windowIndex], !m_HeroPanelData[m_DraggingUnitIndex].IsItem());
            }

            if (m_HeroPanelData[m_DraggingUnitIndex].IsItem())
            {
                HandleItemDrop(m_HeroPanelData[m_DraggingUnitIndex].GetItemID(), windowIndex, currentHeroes, m_DraggingUnitIndex);
            }
            else
            {
                LoadUnit(m_DraggingUnitIndex, windowIndex, m_HeroPanelData[m_DraggingUnitIndex].GetUnitID());
            }
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
        }
        else
        {
            // No valid target: the entry is unmarked and the filter shows it in the roster again.
            m_HeroPanelData[m_DraggingUnitIndex].SetSelected(false);
            m_ScrollBox.ApplyFilter(ScrollBoxFilter);
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
        }

        ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, false);

        // Clearing the index ends the drag, so Update stops moving the tile.
        m_DraggingUnitIndex = -1;
        UpdateUnitScrollRect();
    }

    /// <summary>
    /// A die with no items left cannot be picked up. A hero is marked selected and filtered out of
    /// the roster while it is dragged; the scroll rect is disabled until the drop.
    /// </summary>
    private void UnitDragStartEvent(Character character, int unitIndex)
    {
        if (m_HeroPanelData[unitIndex].IsItem() && m_HeroPanelData[unitIndex].GetItemCount() <= 0)
        {
            return;
        }

        m_HeroPanelData[unitIndex].SetSelected(true);
        if (!m_HeroPanelData[unitIndex].IsItem())
        {
            m_ScrollBox.ApplyFilter(ScrollBoxFilter);
        }
        m_ScrollBox.scrollRect.enabled = false;

        if (character != null)
        {
            m_DraggableUnitTile.InitializeStaticCharacter(character);
        }
        else if (m_HeroPanelData[unitIndex].IsItem())
        {
            m_DraggableUnitTile.InitializeItemPortrait(m_HeroPanelData[unitIndex].GetItemID());
        }
        ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, true);

        m_DraggingUnitIndex = unitIndex;
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");

        // Running Update right away puts the tile under the pointer in the same frame instead of
        // at its old position.
        Update();
    }

    /// <summary>
    /// A hold opens the hero's info menu, except during the tutorial.
    /// </summary>
    private void UnitHoldEvent(Character character, int unitIndex)
    {
        if (IntroTutorialManager.isTutorial)
        {
            return;
        }
        if (character != null && !IntroTutorialManager.isTutorial)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate (Menu_HeroInfo menu)
            {
                menu.Setup(character, false);
            });
        }
    }

    /// <summary>
    /// Empties one slot: the server clear request, when asked for and a dice event runs, then the
    /// slot arrays, the model, the roster mark, the window and the totals. Resetting the loading
    /// key makes any load still in flight destroy its object on arrival.
    /// </summary>
    private void UnLoadUnit(int unitIndex, int selectionIndex, int unitId, bool shouldClear = true)
    {
        if (shouldClear && DiceEvent.currentEvent != null)
        {
            ServerManager.Instance.SendMSG_eventClearRolledHeroSlot(selectionIndex, (ServerObjects.ServerObj_Response resp) =>
            {
            });
        }

        m_WindowsLoading[selectionIndex] = false;
        m_LoadingKeys[selectionIndex] = INVALID_ID;
        m_SelectedUnits[selectionIndex] = INVALID_ID;

        Character unit = BlitzHelper.currentUser.units[unitId];
        MenuModelLoader.Unload3DModel(m_LoadedUnits[selectionIndex]);
        m_LoadedUnits[selectionIndex] = INVALID_ID;

        m_HeroPanelData[unitIndex].SetSelected(false);
        m_ScrollBox.ApplyFilter(ScrollBoxFilter);

        if (m_HeroObjects[selectionIndex] != null)
        {
            UnityEngine.Object.Destroy(m_HeroObjects[selectionIndex]);
        }
        m_FriendIcons[selectionIndex].gameObject.SetActive(false);

        UpdateUnitWindowState(selectionIndex);
        UpdateCount();
    }

    /// <summary>
    /// Fills one slot and starts loading its model. isPersistent is false for die results, which
    /// OnDisable then unloads.
    /// </summary>
    private void LoadUnit(int unitIndex, int selectionIndex, int unitId, bool isPersistent = true)
    {
        // The fourth slot stays locked below the unlock level outside PvP; the entry is unmarked
        // and shown in the roster again.
        if (selectionIndex == 3 && !m_IsPvp && BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("fourth slot"))
        {
            m_HeroPanelData[unitIndex].SetSelected(false);
            m_ScrollBox.ApplyFilter(ScrollBoxFilter);
            return;
        }

        // Each load gets a fresh key from an increasing counter, stored for the slot so the
        // callback can tell whether it is still current.
        int loadingKey = m_NextLoadingKey;
        m_NextLoadingKey++;
        m_LoadingKeys[selectionIndex] = loadingKey;

        m_SelectedUnits[selectionIndex] = unitId;
        m_IsPersistentSelection[selectionIndex] = isPersistent;
        m_HeroPanelData[unitIndex].SetSelected(true);

        MapHeroPanel mapHeroPanel = m_ScrollBox.GetListItem<MapHeroPanel>(unitIndex);
        if (mapHeroPanel != null)
        {
            mapHeroPanel.SetSelected(true);
        }

        if (!m_HeroPanelData[unitIndex].IsItem())
        {
            // Don't update this panel if slot is/was filled with an item
            m_ScrollBox.ApplyFilter(ScrollBoxFilter);
        }


        int classId = -1;
        if (BlitzHelper.currentUser.units.ContainsKey(unitId))
        {
            classId = BlitzHelper.currentUser.units[unitId].classID;
        }
        else
        {
            UnLoadUnit(unitIndex, selectionIndex, unitId);
        }
        // While a die rolls, the window keeps its rolling look; EndRandomHeroAnimation redraws it
        // afterwards.
        if (!IsSlotRollingEventDie(selectionIndex))
        {
            UpdateUnitWindowState(selectionIndex);
        }

        UpdateCount();

        if (m_HeroObjects != null)
        {
            UnityEngine.Object.Destroy(m_HeroObjects[selectionIndex]);
        }

        // The flag and start time are what Update compares with the spinner threshold.
        m_WindowsLoading[selectionIndex] = true;
        m_LoadStartTimes[selectionIndex] = Time.realtimeSinceStartup;
        MenuModelLoader.Unload3DModel(m_LoadedUnits[selectionIndex]);
        m_LoadedUnits[selectionIndex] = classId;

        
        MenuModelLoader.Load3DModel(classId, m_MapHeroWindows.m_Windows[selectionIndex].m_HeroAnchor, Vector3.zero, Quaternion.Euler(0, 150, 0), 2.0f, GetComponentInParent<Canvas>().worldCamera, gameObject, (GameObject go) =>
        {
            // Example: a load with key 7 is requested, then the slot is reloaded with key 8; when
            // the key 7 model arrives it is destroyed and the slot waits for key 8.
            if (m_LoadingKeys[selectionIndex] != loadingKey)
            {
                UnityEngine.Object.Destroy(go);
                return;
            }
            m_WindowsLoading[selectionIndex] = false;
            if (go == null)
                return;

            // A model that arrives mid-roll stays hidden until EndRandomHeroAnimation activates
            // it.
            if (IsSlotRollingEventDie(selectionIndex)) { go.SetActive(false); }

            m_HeroObjects[selectionIndex] = go;
            m_HeroObjects[selectionIndex].name = "unit3dmodel";

            BattleCharacter battleChar = m_HeroObjects[selectionIndex].AddComponent<BattleCharacter>();
            battleChar.character = new Character();
            battleChar.character.rarity = GSCharacter.Rarity.Rare; //we don't have a good way to control sorting order with rarity, just override as the same for all
            battleChar.character.hp = 1;
            battleChar.character.classID = classId;
            battleChar.isHeroTeam = true;
            BattleChar charScript = battleChar.GetComponentInChildren<BattleChar>();
            // With a lower height of 2 and an upper height of 2.5 the sum 4.5 is below 5.5, so 5.5
            // is used and the model sits at verticalMenuOffset minus 5.5.
            float height = Mathf.Max(UNIT_BIG_HEIGHT, charScript.fixedLowerHeight + charScript.fixedUpperHeight);

            go.transform.localPosition = Vector3.up * (charScript.verticalMenuOffset - height);
            go.transform.localRotation *= Quaternion.Euler(charScript.menuRotationOffset);

            // For one second, every other filled slot with a model shows a heart above it giving
            // its friendship level with the newly loaded hero.
            m_FriendIconTimer = 1.0f;
            for (int i = 0; i < m_SelectedUnits.Length && i < m_HeroObjects.Length; ++i)
            {
                m_FriendIcons[i].gameObject.SetActive(false);
                if (m_SelectedUnits[i] != INVALID_ID && m_SelectedUnits[i] != m_SelectedUnits[selectionIndex] && m_HeroObjects[i] != null)
                {
                    Collider collider = m_HeroObjects[i].GetComponentInChildren<Collider>();
                    if (collider != null)
                    {
                        m_FriendIcons[i].transform.position = m_HeroObjects[i].transform.position + collider.bounds.size.y * Vector3.up + UNIT_FRIEND_HEART_OFFSET * Vector3.forward;
                    }
                    m_FriendIcons[i].GetComponentInChildren<Text>(true).text = BlitzHelper.currentUser.GetFriendshipLevel(BlitzHelper.currentUser.units[m_SelectedUnits[i]].classID, BlitzHelper.currentUser.units[m_SelectedUnits[selectionIndex]].classID).ToString();
                    m_FriendIcons[i].gameObject.SetActive(true);
                }
            }
        });
    }

    // Core Event Helpers
    private bool IsSlotRollingEventDie(int slot)
    {
        // The rolling state lives on the shared window, so it is read from there rather than
        // stored here.
        return m_MapHeroWindows.m_Windows[slot].m_RollingDie;
    }

    /// <summary>
    /// Counts roster entries that a die roll may pick; zero disables the dice.
    /// </summary>
    public int CountValidHeroes()
    {
        int validHeroCount = 0;
        for (int i = 0; i < m_HeroPanelData.Count; ++i)
        {
            if (m_HeroPanelData[i].IsValidRandomSelection())
            {
                validHeroCount++;
            }
        }

        return validHeroCount;
    }

    private int GetRandomLevelableUnit()
    {
        List<int> selections = new List<int>();
        foreach (int key in BlitzHelper.currentUser.units.Keys)
        {
            Character unit = BlitzHelper.currentUser.units[key];
            if (!unit.isMaxRank)
            {
                selections.Add(key);
            }
        }
        if (selections.Count == 0)
        {
            return 0;
        }
        else
        {
            int index = UnityEngine.Random.Range(0, selections.Count - 1);
            return index;
        }
    }

    // itemID is the same as the die GSItem
    private void HandleItemDrop(int dieID, int slot, List<int> currentHeroes, int selectedUnitIndex)
    {
        if (slot == 3 && !m_IsPvp && BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("fourth slot"))
        {
            return;
        }

        if (m_HeroPanelData[selectedUnitIndex].GetItemCount() <= 0)
        {
            return;
        }

        if (m_DiceRollResponsePending || IsSlotRollingEventDie(slot))
        {
            return;
        }

        m_HeroPanelData[selectedUnitIndex].ConsumeItem();

        MapHeroPanel mapHeroPanel = m_ScrollBox.GetListItem<MapHeroPanel>(selectedUnitIndex);
        if (mapHeroPanel != null)
        {
            mapHeroPanel.ConsumeItem();
        }

        StartRandomHeroAnimation(dieID, slot);

        if (DiceEvent.currentEvent != null)
        {
            // While this is set, new rolls are refused and Update keeps every running flip
            // animation going.
            m_DiceRollResponsePending = true;
            ServerManager.Instance.SendMSG_eventRollHeroDie(dieID, slot, currentHeroes.ToArray(), (ServerObjects.ServerObj_Response resp) =>
            {
                m_DiceRollResponsePending = false;
                if (resp != null && resp.success)
                {
                    GSDiceEventItem GSItem = GSStaticData<GSDiceEventItem>.ByID(m_DiceStringIDs[dieID]);
                    if (GSItem != null)
                    {
                        // The multiplier from the die's static data is stored for the slot as an
                        // integer, so any fraction is cut off.
                        m_XpMultiplier[slot] = (int)GSItem.xpMultiplier;
                    }

                    Singleton<AnalyticsManager>.Instance.DieHeroRolled(resp, GSItem);

                    
                    int unitId = resp.unitID;

                    // Find the unit index from the unit ID
                    for (int i = 0; i < m_HeroPanelData.Count; ++i)
                    {
                        if (m_HeroPanelData[i].GetUnitID() == unitId)
                        {
                            // The rolled hero is loaded as a temporary pick; a unit ID not found
                            // in the roster leaves the slot empty.
                            LoadUnit(i, slot, unitId, false);
                            break;
                        }
                    }
                }
                else
                {
                    // On failure the animation ends with no hero loaded.
                    EndRandomHeroAnimation(slot);
                }
            });
        }
    }

    /// <summary>
    /// Builds the candidate list; with no candidates the slot is never marked as rolling, so no
    /// animation runs.
    /// </summary>
    private void StartRandomHeroAnimation(int dieID, int slot)
    {
        m_FlipList = new List<int>();
        for (int i = 0; i < m_HeroPanelData.Count; ++i)
        {
            if (m_HeroPanelData[i].IsValidRandomSelection())
            {
                m_FlipList.Add(i);
            }
        }
        if (m_FlipList.Count > 0)
        {
            m_MapHeroWindows.m_Windows[slot].m_RollingDie = true;
            m_MapHeroWindows.m_Windows[slot].m_FlipTimer = 0.0f;
            m_MapHeroWindows.m_Windows[slot].m_FlipIndex = 0;

            GSDiceEventItem GSItem = GSStaticData<GSDiceEventItem>.ByID(m_DiceStringIDs[dieID]);
        }
    }

    /// <summary>
    /// Reveals a model hidden during the roll, redraws the window and only then clears the rolling
    /// flag.
    /// </summary>
    private void EndRandomHeroAnimation(int slot)
    {
        if (m_HeroObjects[slot] != null)
        {
            m_HeroObjects[slot].SetActive(true);
        }
        UpdateUnitWindowState(slot);
        m_MapHeroWindows.m_Windows[slot].m_RollingDie = false;
    }

    /// <summary>
    /// Returns true if any slot is not persistent. Slots left empty since Reset also count, because
    /// Reset sets every flag to false.
    /// </summary>
    public bool AreAnySelectionsTemporary()
    {
        for (int i = 0; i < m_IsPersistentSelection.Length; ++i)
        {
            if (!m_IsPersistentSelection[i])
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Totals display power over filled slots. Example: 120.4 and 80.7 with two empty slots give
    /// 201.1, shown as 201 with "2/4"; the fight button is enabled and shown in colour from one
    /// hero up.
    /// </summary>
    public void UpdateCount()
    {
        float teamPower = 0;
        m_SelectedUnitCount = 0;
        foreach (int selectedUnit in m_SelectedUnits)
        {

            if (selectedUnit != INVALID_ID)
            {
                teamPower += BlitzHelper.currentUser.units[selectedUnit].displayPower;
                m_SelectedUnitCount++;
            }

        }
        m_TeamPowerText.text = Mathf.RoundToInt(teamPower).ToString();
        m_UnitCountText.text = m_SelectedUnitCount + "/" + MAX_UNITS + " " + I2.Loc.ScriptLocalization.TXT_UI_Village_Heroes.ToUpper();

        m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);

        bool enoughHeroes = m_SelectedUnitCount >= MIN_UNITS;
        m_StartGameButton.enabled = enoughHeroes;
        UIDesaturater.SetDesaturated(m_StartGameButton.gameObject, !enoughHeroes);


        TryEventFX();
    }
    /// <summary>
    /// Builds the roster once per m_Init cycle: heroes from the draft list or sorted by power and
    /// filtered, then the dice in front, then the saved picks loaded.
    /// </summary>
    private void InitHeroes(string useOnlyProperty = null)
    {

        if (m_Init)
        {
            return;
        }

        ClearHeroPanels();
        m_Init = true;

        var cachedUserSideQuests = Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests();
        // Collects unit IDs from side quests that are not complete and whose end time is still
        // ahead; any other quest contributes nothing.
        var heroesInSideQuests = cachedUserSideQuests != null
            ? cachedUserSideQuests.SelectMany(x =>
            {
                if (x == null 
                    || x.units == null 
                    || x.complete != 0 
                    || x.endTS - DBTimeHelper.GetCurrentDBTimestamp() <= 0)
                {
                    return new int[0];
                }
                return x.units;
            }).ToList()
            : new List<int>();
        
        List<Character> units = null;
        if (m_DraftCount > 0)
        {
            units = Singleton<DraftDungeonManager>.Instance.GetDraftList();
        }
        else
        {
            units = BlitzHelper.currentUser.units.Values.OrderByDescending(x => x.displayPower).ToList();
            // A hero passes the filter if its affinity matches, its race matches, or the filter
            // names a rarity and the hero has that rarity.
            if (useOnlyProperty != null)
            {
                string lowered = useOnlyProperty.ToLower();
                units = units.Where(x => { return x.affinity.ToLower() == lowered || x.race == lowered || (GSCharacter.rarityNames.ContainsValue(lowered) && x.rarity == GSCharacter.rarityNumberForName(lowered)); }).ToList();
            }
        }


        m_HeroPanelData = new List<MapHeroPanelData>();

        int count = 0;
        for (int i = 0; i < units.Count; ++i)
        {
            var unit = units[i];
            // The index is raised by 2 when the dice will be inserted in front later, so each
            // hero's index matches its final position in the list.
            MapHeroPanelData data = new MapHeroPanelData(m_HeroPanelData.Count + (DiceEvent.currentEvent != null && m_DiceStringIDs.Count > 0 ? 2 : 0), unit, ButtonUnitSelected, UnitDragStartEvent, UnitHoldEvent);
            data.SetupType = MapHeroPanelData.SetupFunction.Advanced;

            // In live monster form, IsHeroInAwaySideQuest will always evaluate to false because the unit to be checked is the same as the one in the monster form.
            // Check in advance if the hero IS actually in an away hero side quest in game.
            var heroSideQuestIndex = heroesInSideQuests.FindIndex(x => x == unit.unitID);
            if (heroSideQuestIndex > -1)
            {
                Debug.Log("Away in quest!!!");

                var hero = heroesInSideQuests[heroSideQuestIndex];

                Debug.Log("Found hero ? " + hero != null ? "we found it" : "it's null");

                var heroSideQuest = cachedUserSideQuests.FirstOrDefault(x => x != null && x.units != null && x.units.Contains(hero));
                if (heroSideQuest != null)
                {
                    Debug.Log("Got heroSideQuest");
                }
                else
                {
                    Debug.Log("Couldn't find userSideQuest where the hero is WTF");
                }
            }
            else
            {
                // Only heroes not away on a side quest count toward the draft limit, but away
                // heroes are still added to the roster.
                count++;
            }

            // Heroes already in a slot start selected, so the filter hides them from the roster.
            foreach( var key in m_SelectedUnits )
            {
                if( key == unit.unitID )
                {
                    data.SetSelected(true);
                    break;
                }
            }

            m_HeroPanelData.Add(data);

            if( m_DraftCount > 0 )
            {
                if( count >= m_DraftCount )
                {
                    break;
                }
            }
        }
        // Heroes go into the scroll box before the dice; the dice are inserted at the front
        // afterwards.
        m_ScrollBox.AddItems(m_HeroPanelData, m_UnitPanelPrefab.gameObject, false);

        int validCount = CountValidHeroes();

        // Insert dice into hero roster
        if (DiceEvent.currentEvent != null && m_DiceStringIDs.Count > 0)
        {
            // Each die is placed at the front, gold last so it ends up first; the index each one
            // is built with is its position after both inserts.
            MapHeroPanelData dataWhiteDice = new MapHeroPanelData(1, WHITE_DICE_ID, m_DiceStringIDs[WHITE_DICE_ID], m_WhiteDice, this, ButtonUnitSelected, UnitDragStartEvent);
            dataWhiteDice.SetupType = MapHeroPanelData.SetupFunction.Item;
            m_HeroPanelData.Insert(0, dataWhiteDice);

            MapHeroPanelData dataGoldDice = new MapHeroPanelData(0, GOLD_DICE_ID, m_DiceStringIDs[GOLD_DICE_ID], m_GoldDice, this, ButtonUnitSelected, UnitDragStartEvent);
            dataGoldDice.SetupType = MapHeroPanelData.SetupFunction.Item;
            m_HeroPanelData.Insert(0, dataGoldDice);

            m_ScrollBox.InsertRange(0, new MapHeroPanelData[] { dataGoldDice, dataWhiteDice }, m_UnitPanelPrefab.gameObject, false);
        }

        // Only the first two entries are checked, since that is where the dice sit.
        if (DiceEvent.currentEvent != null && validCount <= 0)
        {
            for (int i = 0; i < 2; i++)
            {
                if (m_HeroPanelData[i].IsItem())
                {
                    m_HeroPanelData[i].DisableItem();


                    MapHeroPanel item = m_ScrollBox.GetListItem<MapHeroPanel>(i);
                    if (item != null)
                    {
                        item.DisableItem();
                    }
                }
            }
        }

        RememberUnits();
    }

    /// <summary>
    /// Loads the saved pick for each slot of the current mode and subtype. A first pass deletes any
    /// later slot that repeats an ID already seen; a saved ID not in the roster is skipped.
    /// </summary>
    private void RememberUnits()
    {
        //check for duplicate IDs
        List<int> cachedIDs = new List<int>();
        for (int i = 0; i < m_SelectedUnits.Length; ++i)
        {
            int memorizedID = GameUtil.GetHeroPickerSavedUnit((int)HeroPickerForGameMode, i, HeroPickerSubType);
            if (memorizedID != INVALID_ID)
            {
                if (!cachedIDs.Contains(memorizedID))
                {
                    cachedIDs.Add(memorizedID);
                }
                else
                {
                    Debug.LogWarningFormat("Found a duplicate remembered Unit ID: {0}. Unsetting it PlayerPrefs", memorizedID);
                    GameUtil.DeleteHeroPickerSavedUnit((int)HeroPickerForGameMode, i, HeroPickerSubType);
                }
            }
        }

        for (int i = 0; i < m_SelectedUnits.Length; ++i)
        {
            int rememberedUnitID = GameUtil.GetHeroPickerSavedUnit((int)HeroPickerForGameMode, i, HeroPickerSubType);

            if (rememberedUnitID == INVALID_ID)
            {
                Debug.Log("InitHeroes()::heroesInSideQuests.Contains(rememberedUnitID) = " + rememberedUnitID + " continue");
                continue;
            }
            Debug.Log("InitHeroes()::rememberedUnitID = " + rememberedUnitID);

            int unitIndex = GetHeroPanelIndex(rememberedUnitID);

            Debug.Log("unitIndex array.FindIndex = " + unitIndex);

            if (unitIndex < 0)
            {
                Debug.Log("unitIndex < 0 so continue");
                continue;
            }

            Debug.Log("LoadUnit(" + unitIndex + ", " + i + ", " + rememberedUnitID + ")");
            LoadUnit(unitIndex, i, rememberedUnitID);
        }

        UpdateCount();
        // After restoring, the roster scrolls back to its start.
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = 0.0f;
    }

    /// <summary>
    /// Resetting m_Init is what lets the next InitHeroes rebuild the roster.
    /// </summary>
    private void ClearHeroPanels()
    {
        m_Init = false;

        if (m_HeroPanelData != null)
        {
            m_HeroPanelData.Clear();
        }

        m_ScrollBox.Clear();
    }

    /// <summary>
    /// Picks a hero back up out of its window: the slot is emptied and a normal drag starts with
    /// that hero, so it can be dropped elsewhere or back in the roster. Temporary die results and
    /// rolling slots cannot be dragged out.
    /// </summary>
    private void OnWindowDrag(int slotIndex)
    {
        if (IntroTutorialManager.isTutorial)
        {
            if (tutorialFightLock || tutorialLock)
            {
                return;
            }
        }
        if (m_SelectedUnits[slotIndex] == INVALID_ID || IsSlotRollingEventDie(slotIndex) || !m_IsPersistentSelection[slotIndex])
        {
            return;
        }

        int heroIndex = GetHeroPanelIndex(m_SelectedUnits[slotIndex]);
        if (heroIndex == -1)
        {
            Debug.LogError(string.Format("MapHeroPicker.OnWindowDrag: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", m_SelectedUnits[slotIndex]));
            return;
        }
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");

        int unitID = m_SelectedUnits[slotIndex];
        UnLoadUnit(heroIndex, slotIndex, unitID);
        Character character = BlitzHelper.currentUser.units[unitID];
        UnitDragStartEvent(character, heroIndex);
    }

    /// <summary>
    /// A hold on a filled window opens hero info. Clearing m_InTouch keeps the same hold from also
    /// turning into a drag.
    /// </summary>
    private void OnWindowHold(int slotIndex)
    {
        if (IntroTutorialManager.isTutorial || m_SelectedUnits[slotIndex] == INVALID_ID || IsSlotRollingEventDie(slotIndex))
        {
            return;
        }

        int heroIndex = GetHeroPanelIndex(m_SelectedUnits[slotIndex]);
        if (heroIndex == -1)
        {
            return;
        }

        int unitID = m_SelectedUnits[slotIndex];
        Character character = BlitzHelper.currentUser.units[unitID];

        if (character != null)
        {
            m_InTouch = false;
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate (Menu_HeroInfo menu)
            {
                menu.Setup(character, false);
            });
        }
    }

    /// <summary>
    /// Shows the new pet on the first slot holding that pet's unit.
    /// </summary>
    private void OnPetActivated(Pet pet, string source)
    {
        if (pet != null)
        {
            for (int i = 0; i < m_SelectedUnits.Length; ++i)
            {
                if (m_SelectedUnits[i] == pet.unitID)
                {
                    m_MapHeroWindows.m_Windows[i].m_PetContainer.SetActive(true);
                    m_MapHeroWindows.m_Windows[i].m_PetImage.SetSprite(pet.image);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Shares the hold behaviour: opens the hero's info menu, except during the tutorial.
    /// </summary>
    private void OnPetButtonClicked(Character character)
    {
        if (IntroTutorialManager.isTutorial)
        {
            return;
        }
        if (character != null)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate (Menu_HeroInfo menu)
            {
                menu.Setup(character, false);
            });
        }
    }

    /// <summary>
    /// The roster shows only entries not marked selected; any data source that is not
    /// MapHeroPanelData is hidden.
    /// </summary>
    private bool ScrollBoxFilter(ScrollBox2DataSource dataSource)
    {
        MapHeroPanelData mapHeroPanelData = dataSource as MapHeroPanelData;

        if( mapHeroPanelData == null )
        {
            return false;
        }

        return !mapHeroPanelData.Selected;
    }

    /// <summary>
    /// The trailing notes label each positional flag; the first one is left unlabelled and is set
    /// to false.
    /// </summary>
    public override void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(
                false,
                true,   //petallevel
                true,   //super
                true,   //gold
                true,   //essence
                true,   //hourglass
                true,   //helm
                false,  //menubutton
                false,  //backbutton
                false,  //energy
                ReadoutEvent.ReadoutCategory.defaulted
                );
            VillageManager.Instance.SetLeftVisible(false);
            VillageManager.Instance.SetBottomVisible(false);
        }
    }
}
