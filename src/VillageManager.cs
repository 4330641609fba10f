/*
 * Runs the village hub screen. It keeps the open menus in an array indexed by MenuType and also in
 * a lookup keyed by menu type. Menus that register form a stack, and the top of that stack decides
 * how the top bar looks. A queue holds menus to open once the village is ready.
 * StartInitialization runs after the village prefab is known: it gathers readout overrides per
 * category, hooks the currency, level, unit, item and stamina events, spawns the village assets,
 * and queues the menu that matches the last game mode before marking the village ready. Most
 * button handlers return early until then, and Update drains the menu queue only while the village
 * is ready and no popup is showing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DB;
using DG.Tweening;
using GooglePlayGames;
using Prime31;
using ServerObjects;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using Facebook.Unity;

public partial class VillageManager : MonoBehaviour
{
    // Village Element References
    [SerializeField] private DailyGoalTipBanner m_DailyGoalTipBanner;
    /// <summary>
    /// StartInitialization looks for a SpriteSwapper on this button to apply the button sprite of a
    /// store event scheduled for today.
    /// </summary>
    [SerializeField] public GameObject m_ButtonStore;
    [SerializeField] public GameObject m_ButtonQuests;
    [SerializeField] public GameObject m_ButtonHeroes;
    [SerializeField] private GameObject m_ButtonDailyGoals;
    [SerializeField] private GameObject m_ButtonAchievements;
    [SerializeField] private GameObject m_ButtonFindQuest;
    [SerializeField] private GameObject m_ButtonEventSummons;
    [SerializeField] private GameObject m_ButtonTournament;
    [SerializeField] private GameObject m_ButtonAwakening;
    [SerializeField] private GameObject m_ButtonMail;
    [SerializeField] private GameObject m_ButtonDailyReward;
    [SerializeField] private GameObject m_ButtonGuilds;
    [SerializeField] private GameObject m_ButtonPvp;
    [SerializeField] private FBLoginButton m_ButtonFacebook;
    [SerializeField] private GameObject m_ButtonAccountName;
    [SerializeField] private GameObject m_ButtonSummoner;
    [SerializeField] private GameObject m_ButtonOptions;
    [SerializeField] private GameObject m_ButtonDraftDungeon = null;
    [SerializeField] private GameObject m_ButtonDailyDungeon = null;
    [SerializeField] public GameObject m_ButtonTower = null;
    [SerializeField] private GameObject m_ButtonGachaPortal = null;
    [SerializeField] private GameObject m_ButtonRaid = null;
    [SerializeField] private GameObject m_ButtonRaidEvent = null;
    [SerializeField] private GameObject m_ButtonFriends = null;

    /// <summary>
    /// SetBottomVisible toggles this together with the bottom bar, except during the tutorial while
    /// a subMenu_HeroPicker exists in the scene.
    /// </summary>
    [SerializeField]
    public GameObject m_SummonerClickBox;
    /// <summary>
    /// Unlike the summoner click box, SetBottomVisible toggles this with the bottom bar in every
    /// case.
    /// </summary>
    [SerializeField]
    public GameObject m_GachaPortalClickBox;

    [Header("Hero / Equipment Menus")]
    [SerializeField] private GameMenu[] m_GameMenus = null;
    [SerializeField] private CurrencyDefinitions m_currencyDefinitions = null;

    /// <summary>
    /// Awake deactivates this window and the daily rewards window, whatever state the scene saved
    /// them in.
    /// </summary>
    [SerializeField] public MapHeroWindows m_MapHeroWindows = null;
    [SerializeField] public DailyRewardsHeroWindow m_DailyRewardsHeroWindow = null;
    [SerializeField] private UISkeletonPreview m_MapHeroSkeleton = null;
    [SerializeField] private SkeletonPreviewManager m_MapHeroSkeletonManager = null;
    [SerializeField] private UISkeletonPreview m_MapHeroSkeletonShadow = null;
    [SerializeField] private SkeletonPreviewManager m_MapHeroSkeletonShadowManager = null;
    [SerializeField] private UISkeletonPreview m_DailyRewardsHeroSkeleton = null;
    [SerializeField] private SkeletonPreviewManager m_DailyRewardsHeroSkeletonManager = null;
    [SerializeField] private UISkeletonPreview m_DailyRewardsHeroSkeletonShadow = null;
    [SerializeField] private SkeletonPreviewManager m_DailyRewardsHeroSkeletonShadowManager = null;


    [Header("Menu UI Prefabs")]
    public static readonly List<string> REQUIRED_BUNDLE_LIST = new List<string>() { "sprite_hero_bundle",
                                                                                     "sprite_storyavatar_bundle",
                                                                                     "sprite_background_bundle",
                                                                                     "sprite_property_bundle",
                                                                                     "sprite_itemandcurrency_bundle",
                                                                                     "sprite_skill_bundle",
                                                                                     "sprite_shared_ui",
                                                                                     "shared_menus_village",
                                                                                     "sprite_storeicon_bundle",
                                                                                     "sprite_healthbars_bundle",
                                                                                     "sprite_pet_bundle",
                                                                                     "sprite_featureshops_bundle",
                                                                                     "prefab_summonkeys",
                                                                                     "sprite_status_bundle", "sprite_status_bundle", "pets_animated_bundle","news_banners","loading_screens",
                                                                                     MenuManager.EVENT_MENUS_BUNDLE_NAME };
    public static readonly string VILLAGE_SCENE_BUNDLE = "scene_village";
    public static readonly string MENUS_SCENE_BUNDLE = "scene_menus_village";
    public static readonly string TUTORIAL_SCENE_BUNDLE = "scene_menus_tutorial";

    /// <summary>
    /// Every MenuType value in enum order. CloseAllMenusExcept walks this list, so closing all
    /// menus tries each enum value once.
    /// </summary>
    public static readonly MenuType[] ALL_MENU_TYPES = Enum.GetValues(typeof(MenuType)) as MenuType[];
    /// <summary>
    /// After any CloseMenu, the village model stays hidden while any of these menus is still open.
    /// It is shown again only when none of them is open.
    /// </summary>
    public static readonly MenuType[] HIDE_VILLAGE_MODEL_MENUS = new MenuType[] { MenuType.Menu_Shop, MenuType.Menu_Pvp, MenuType.Menu_HeroGrid, MenuType.Menu_Map, MenuType.Menu_PvpVersusMenu };
    public static readonly List<MenuType> POPUP_MENUS = new List<MenuType>() { MenuType.Menu_UserLevelPopup,
                                                                              MenuType.Menu_ShopPackPreview,
                                                                              MenuType.Menu_EventGachaBox,
                                                                              MenuType.Menu_ShopBuyFailed,
                                                                              MenuType.Menu_AdmobPopUp };
    public static readonly List<MenuType> OVERLAY_MENUS = new List<MenuType>() { MenuType.Menu_OutOfPVEStamina,
                                                                                MenuType.Menu_OutOfCoins,
                                                                                MenuType.Menu_OutOfCrowns,
                                                                                MenuType.Menu_OutOfKitsuneChips,
                                                                                MenuType.Menu_HeroInfo,
                                                                                MenuType.Menu_PlayerProfile };
    public static readonly List<MenuType> SHOW_LOADING_MENUS = new List<MenuType>() { MenuType.Menu_Shop,
                                                                                     MenuType.Menu_HeroGrid,
                                                                                     MenuType.Menu_Map };
    public static readonly List<MenuType> WORLD_SPACE_MENUS = new List<MenuType>() { MenuType.Menu_RewardSequence };
    /// <summary>
    /// Static, so it outlives this component: it stays true until the first VillageManager is
    /// destroyed, and later loads in the same process then report IsFirstVillageLoad as false.
    /// </summary>
    private static bool firstSessionVillageLoad = true;
    public static bool s_HasOpenedMapSinceStartup = false;

    // Village Assets
    [Space(6f)]
    [SerializeField] public AssetHandler m_assetHandler;


    // Misc Variables
    public static VillageManager Instance
    {
        // Null before Awake runs and again after OnDestroy, so callers from other scenes must
        // check it.
        get { return s_Instance; }
    }

    public static VillageMenuQueue MenuQueue
    {
        // Returns null instead of throwing when no village exists.
        get { return s_Instance == null ? null : s_Instance.m_MenuQueue; }
    }

    /// <summary>
    /// False from Awake until the end of StartInitialization. It gates most button handlers and the
    /// menu queue in Update.
    /// </summary>
    private bool m_VillageReady = false;

    public bool IsFirstVillageLoad
    {
        get { return firstSessionVillageLoad; }
    }

    public GSReadoutEvent ReadoutOverride
    {
        get { return readoutOverride; }
        // Clearing m_StackEmptyReset makes the next Update rerun the default top-bar setup if no
        // menu is stacked at that point.
        set { m_StackEmptyReset = false; readoutOverride = value; }
    }

    public menu_VillageTop TopBarMenu
    {
        get { return topBarMenu; }
    }

    public Transform HeroCollectionCharacterLocator
    {
        // Prefers the environment's locator and falls back to m_HeroModelAnchor when the asset
        // handler, the environment manager or the locator is missing.
        get
        {
            if (m_assetHandler != null)
            {
                if (m_assetHandler.m_EnvironmentManager != null)
                {
                    if (m_assetHandler.m_EnvironmentManager.m_HeroCollectionCharacterLocator != null)
                    {
                        return m_assetHandler.m_EnvironmentManager.m_HeroCollectionCharacterLocator;
                    }
                }
            }
            
            return m_HeroModelAnchor;
        }
    }

    // Object Lifecycle Methods
    void Awake()
    {
        // Instance and MenuQueue read this static field, and OnDestroy clears it again.
        VillageManager.s_Instance = this;

        m_VillageReady = false;
        m_MapHeroWindows.gameObject.SetActive(false);
        m_DailyRewardsHeroWindow.gameObject.SetActive(false);
    }

    public void SetChatActive(bool state)
    {
        // With no chat object assigned, the call does nothing.
        if (this.ChatObject != null)
        {
            this.ChatObject.SetActive(state);
        }
    }

    public bool IsReady()
    {
        return m_VillageReady;
    }

    public bool AtVillageHome()
    {
        // While a level-up display is showing, the village does not count as home, even with no
        // menu open.
        if (IntroTutorialManager.isShowingLevelUp)
            return false;

        return !this.IsAnyMenuOpen();
    }

    public bool IsAnyMenuOpen()
    {
        // Null slots are closed menus and are skipped. A menu counts as open only when it is
        // active in the hierarchy, so one under an inactive parent does not count.
        foreach (var menu in m_GameMenus)
        {
            if (menu != null && menu.gameObject.activeInHierarchy)
                return true;
        }
        return false;
    }

    public bool IsMenuOpen(MenuType menuType)
    {
        // A null slot means closed. GetMenu indexes the array without a bounds check, so this
        // needs a valid enum value too.
        return (this.GetMenu(menuType) != null) && (this.GetMenu(menuType).gameObject.activeInHierarchy);
    }

    public GameMenu GetMenu(MenuType menuType)
    {
        // A MenuType whose int value is at least m_GameMenus.Length throws
        // IndexOutOfRangeException here.
        return m_GameMenus[(int)menuType];
    }
    
    /// <summary>
    /// Retreives the correctly casted menu object based on the type
    /// </summary>
    /// <typeparam name="T">The type of the menu object, must extend GameMenu type</typeparam>
    /// <returns>The menu object if the matching result is found, otherwise it will return null</returns>
    public T GetMenu<T>() where T : GameMenu
    {
        GameMenu menu = null;
        // CloseMenu removes entries by menu.GetType(), so the keys are concrete types. Asking for
        // a base type finds a menu only if one of exactly that type is registered. On a miss,
        // TryGetValue leaves menu null and the cast returns null.
        m_TypeMenus.TryGetValue(typeof(T), out menu);
        return menu as T;
    }

    /// <summary>
    /// Retreives the correctly casted menu object based on the type
    /// </summary>
    /// <typeparam name="T">The type of the menu object, must extend GameMenu type</typeparam>
    /// <param name="menuType">The menu type for the search</param>
    /// <returns>The menu object if the matching result is found, otherwise it will return null</returns>
    [Obsolete("Use GetMenu<T>() instead, passing in MenuType is no longer needed")]
    public T GetMenu<T>(MenuType menuType) where T : GameMenu
    {
        return GetMenu<T>();
    }

    /// <summary>
    /// Attempts to retrieve a menu. Returns null if Village Manager doesn't exist
    /// </summary>
    public static T TryGetMenu<T>() where T : GameMenu
    {
        if (VillageManager.Instance != null)
        {
            return VillageManager.Instance.GetMenu<T>();
        }
        return null;
    }
    
    public void RegisterMenuToStack(IGameMenu menu)
    {
        // Duplicates are ignored. Registering a menu that is already stacked does not move it to
        // the top; only a newly added menu becomes the last entry.
        if (!m_MenuStack.Contains(menu))
        {
            m_MenuStack.Add(menu);
            // Lets Update reset the top bar once more the next time the stack empties.
            m_StackEmptyReset = false;
        }
        if (m_MenuStack.Count > 0)
        {
            // Runs on every call, so the top bar always follows whichever menu is last in the
            // stack.
            m_MenuStack.Last().ChangeTopConfig();
        }
    }

    public void ResetTopConfig()
    {
        // Needs a non-empty stack; Last() on an empty list throws InvalidOperationException.
        m_MenuStack.Last().ChangeTopConfig();
    }

    public void DeregisterMenuToStack(IGameMenu menu)
    {
        if (m_MenuStack.Contains(menu))
        {
            // RegisterMenuToStack never adds duplicates, so Remove drops the only copy.
            m_MenuStack.Remove(menu);
        }
        if (m_MenuStack.Count > 0)
        {
            // The new top menu reapplies its own top-bar layout.
            m_MenuStack.Last().ChangeTopConfig();
        }
        else
        {
            // With the stack empty, the bottom, left and top bars go back to the village defaults.
            // m_StackEmptyReset is not set here, so Update repeats this reset once on its next
            // frame.
            VillageManager.s_Instance.SetBottomVisible(true);
            VillageManager.s_Instance.SetLeftVisible(true);
            // In order: root, username, currency, options, quest button, PvE stamina, chat and
            // quick loot shown, sorting not overridden, extra items shown, readout category left
            // at defaulted.
            VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, true, false, true);
        }
    }

    public void CloseMenu(MenuType menuType)
    {
        GameMenu menu = this.GetMenu(menuType);
        // Nothing to do when the slot is empty, or when a kept-alive menu is already inactive. A
        // destroy-on-close menu goes on even while inactive, so it is still torn down.
        if (menu == null || ((!menu.DestroyOnClose()) && (!menu.gameObject.activeSelf)))
            return;

        // The audio state goes back to the village before the menu's own close handler runs.
        Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.VILLAGE);
        Debug.Log("VillageManager.CloseMenu() " + menuType);
        // OnMenuClose runs while the menu object is still active, before it is destroyed or
        // hidden.
        menu.OnMenuClose();
        if (menu.DestroyOnClose())
        {
            // Unity destroys the object at the end of the frame. The slot and type entry are
            // cleared below in either case.
            Destroy(menu.gameObject);
        }
        else
        {
            menu.gameObject.SetActive(false);
        }

        // Only IGameMenu menus can be on the stack, so only they are deregistered.
        if (menu is IGameMenu)
        {
            DeregisterMenuToStack((IGameMenu)menu);
        }

        // Cleared for hidden menus as well as destroyed ones, so a kept-alive menu is no longer
        // reachable through GetMenu, and IsMenuOpen reports false for it.
        m_GameMenus[(int)menuType] = null;
        m_TypeMenus.Remove(menu.GetType());

        // For example, closing Menu_HeroGrid while Menu_Shop is still open keeps the model hidden;
        // closing the last of these menus shows it again.
        bool show_models = true;
        foreach (var hide_menu_type in HIDE_VILLAGE_MODEL_MENUS)
        {
            if (this.IsMenuOpen(hide_menu_type))
            {
                show_models = false;
                break;
            }
        }
        this.SetVillageModelVisible(show_models);
    }

    public void OpenMenu(MenuType menuType)
    {
        // Takes the same path as the generic overload, with no setup callback.
        OpenMenuInternal<GameMenu>(menuType, null);
    }

    /// <summary>
    /// Opens the menu and returns the menu object of the parameterized menu
    /// </summary>
    /// <typeparam name="T">The type of the menu object, must extend GameMenu type</typeparam>
    /// <param name="menuType">The menu type for the search</param>
    /// <param name="setupCall">The setup call, which allows the client to customize the menu again after after the onMenuOpen</param>
    /// <returns>The menu object if the matching result is found, otherwise it will return null</returns>
    public T OpenMenu<T>(MenuType menuType, Action<T> setupCall) where T : GameMenu
    {
        return OpenMenuInternal<T>(menuType, setupCall);        
    }

    private void ShiftCameraPerspective(Camera camera, Transform perspectiveWorldCenter)
    {
        // Without a camera, no offset is applied.
        if (camera == null)
            return;

        // The canvas size in virtual pixels turns the pixel offset below into a fraction of the
        // screen width.
        Vector2 canvasResolution = Core.Util.GetCanvasResolution(mainCanvas);

        //Get our safezone and find out how many virtual pixels to offset the camera by
        SafeZoneManager.SafeZone sz = SafeZoneManager.Instance.CalculateSafeZone();
        float leftMarker = 37.5f + sz.left; //Hardcoded canvas width numbers based on current SafeZone viable area...
        float rightMarker = 587.5f + sz.right;
        // With zero safe-zone insets, midPoint is (37.5 - 587.5) / 2 = -275. Equal insets on both
        // sides cancel out, so only the difference between sz.left and sz.right moves it.
        float midPoint = (leftMarker - rightMarker) / 2f;

        //Take the Virtual Pixels of distance and put it in terms of AR and Perspective-World distance
        float percent = midPoint / canvasResolution.x;
        // On a 1920-wide canvas, -275 / 1920 gives about -0.143. That fraction times the plane
        // height and the aspect ratio gives a negative offset, which shifts the view to the left.
        float worldOffset = percent * CameraMovementController.GetCameraPlaneHeight(camera) * camera.aspect;

        //apply it to the camera
        CameraMovementController.SetPerspectiveOffset(camera, Vector2.right * worldOffset);
    }

    private void InitializeCameras()
    {
        // Setup cameras initial state
        CameraMovementController.SetFOV(this.villageCamera, CameraMovementController.DEFAULT_FOV);
        CameraMovementController.SetFOV(this.fxCamera, CameraMovementController.DEFAULT_FOV);
        CameraMovementController.SetFOV(this.summonCamera, CameraMovementController.DEFAULT_FOV);

        // Reads m_assetHandler.m_EnvironmentManager without a null check, so it depends on
        // InstantiateAssets having run first, as StartInitialization does.
        if (heroColletionCamera != null)
        {
            CameraMovementController cameraController = CameraMovementController.Create(heroColletionCamera);
            if (cameraController != null)
            {
                // A duration of 0 applies the hero-collection field of view at once, and the
                // transition of 0 below snaps the camera to the locator pose.
                cameraController.BlendFOV(m_assetHandler.m_EnvironmentManager.m_HeroCollectionFOV, 0f, false, null);
                if (m_assetHandler.m_EnvironmentManager.m_HeroCollectionCameraLocator != null)
                {
                    cameraController.StartTransition(
                        new Core.SimpleTransform(m_assetHandler.m_EnvironmentManager.m_HeroCollectionCameraLocator.position, m_assetHandler.m_EnvironmentManager.m_HeroCollectionCameraLocator.rotation),
                        0f, null);
                    ShiftCameraPerspective(heroColletionCamera, m_assetHandler.m_EnvironmentManager.m_HeroCollectionCharacterLocator);
                }
            }
            // The camera stays inactive until something enables it.
            heroColletionCamera.gameObject.SetActive(false);
        }

        if (gachaPortalCamera != null)
        {
            // The portal camera is set up and deactivated only when the locator exists; otherwise
            // its field of view, pose and active state are left as they were.
            if(m_assetHandler != null && m_assetHandler.m_EnvironmentManager != null && m_assetHandler.m_EnvironmentManager.m_GachaPortalCameraLocator != null)
            {
                gachaPortalCamera.fieldOfView = m_assetHandler.m_EnvironmentManager.m_GachaPortalFOV;
                gachaPortalCamera.transform.position = m_assetHandler.m_EnvironmentManager.m_GachaPortalCameraLocator.position;
                gachaPortalCamera.transform.rotation = m_assetHandler.m_EnvironmentManager.m_GachaPortalCameraLocator.rotation;
                gachaPortalCamera.gameObject.SetActive(false);
            }
        }        
    }

    public void StartInitialization(GameObject villageModelPrefab)
    {
        Debug.Log("VillageManager.Initialize() " + Singleton<LoadingManager>.Instance.GetBigLoadTime());

        if (villageModelPrefab == null)
        {
            Debug.LogWarning("VILLAGE MODEL IS NULL");
        }

        // Batched server keys are sent before any of the village setup.
        ServerManager.Instance.SendBatchedServerKeys();
        
        UpdateAvatar();

        Singleton<LoadingManager>.Instance.ApproachProgress(1.0f, 2f); // 100% (1st Estimated pass)

        // LoadScene in its default single mode takes effect on the next frame, so the rest of this
        // method still runs now.
        if (!BlitzHelper.startSceneRan)
        {
            SceneManager.LoadScene("StartScene");
        }

        // Among today's scheduled readout events, the first one per category wins, and later
        // events with the same category are skipped. A defaulted-category event with an item_id
        // other than -1 becomes the active override right away.
        List<ReadoutEvent> readoutOverrides = GSSchedule.GetSchedulablesForCurrentDate<ReadoutEvent>();
        for (int i = 0; i < readoutOverrides.Count; i++)
        {
            if (!(m_ReadoutOverrides.ContainsKey(readoutOverrides[i].readoutCategory)))
            {
                m_ReadoutOverrides.Add(readoutOverrides[i].readoutCategory, readoutOverrides[i]);
                if ((readoutOverrides[i].item_id != -1) && (readoutOverrides[i].readoutCategory == ReadoutEvent.ReadoutCategory.defaulted))
                {
                    this.ReadoutOverride = readoutOverrides[i];
                    currentCategory = ReadoutEvent.ReadoutCategory.defaulted;
                }
            }
        }
        // When no event is scheduled for this category, the first static readout event of the
        // category found while enumerating the table is used. If the table is null, nothing is
        // added.
        if (!(m_ReadoutOverrides.ContainsKey(ReadoutEvent.ReadoutCategory.dailyDungeon)) && (GSStaticData<GSReadoutEvent>.data != null))
        {
            foreach (GSReadoutEvent readoutEvent in GSStaticData<GSReadoutEvent>.data.Values)
            {
                if (readoutEvent.readoutCategory == ReadoutEvent.ReadoutCategory.dailyDungeon)
                {
                    m_ReadoutOverrides.Add(readoutEvent.readoutCategory, readoutEvent);
                    break;
                }
            }
        }
        // Debug.Assert only logs an error. Initialization continues without the category, and
        // SetTopVisible then clears the override whenever that category is requested.
        Debug.Assert(m_ReadoutOverrides.ContainsKey(ReadoutEvent.ReadoutCategory.dailyDungeon), "VillageManager.StartInitialization() No readout event of type dailyDungeon");
        // Same fallback as for dailyDungeon, applied to heroTalents.
        if (!(m_ReadoutOverrides.ContainsKey(ReadoutEvent.ReadoutCategory.heroTalents)) && (GSStaticData<GSReadoutEvent>.data != null))
        {
            foreach (GSReadoutEvent readoutEvent in GSStaticData<GSReadoutEvent>.data.Values)
            {
                if (readoutEvent.readoutCategory == ReadoutEvent.ReadoutCategory.heroTalents)
                {
                    m_ReadoutOverrides.Add(readoutEvent.readoutCategory, readoutEvent);
                    break;
                }
            }
        }
        Debug.Assert(m_ReadoutOverrides.ContainsKey(ReadoutEvent.ReadoutCategory.heroTalents), "VillageManager.StartInitialization() No readout event of type heroTalents");
        // Same fallback as for dailyDungeon, applied to portalTokens.
        if (!(m_ReadoutOverrides.ContainsKey(ReadoutEvent.ReadoutCategory.portalTokens)) && (GSStaticData<GSReadoutEvent>.data != null))
        {
            foreach (GSReadoutEvent readoutEvent in GSStaticData<GSReadoutEvent>.data.Values)
            {
                if (readoutEvent.readoutCategory == ReadoutEvent.ReadoutCategory.portalTokens)
                {
                    m_ReadoutOverrides.Add(readoutEvent.readoutCategory, readoutEvent);
                    break;
                }
            }
        }
        Debug.Assert(m_ReadoutOverrides.ContainsKey(ReadoutEvent.ReadoutCategory.portalTokens), "VillageManager.StartInitialization() No readout event of type portalTokens");
        // Same fallback as for dailyDungeon, applied to portalTokensVM.
        if (!(m_ReadoutOverrides.ContainsKey(ReadoutEvent.ReadoutCategory.portalTokensVM) ) && (GSStaticData<GSReadoutEvent>.data != null))
        {
            foreach (GSReadoutEvent readoutEvent in GSStaticData<GSReadoutEvent>.data.Values)
            {
                if (readoutEvent.readoutCategory == ReadoutEvent.ReadoutCategory.portalTokensVM)
                {
                    m_ReadoutOverrides.Add(readoutEvent.readoutCategory, readoutEvent);
                    break;
                }
            }
        }
        Debug.Assert(m_ReadoutOverrides.ContainsKey(ReadoutEvent.ReadoutCategory.portalTokensVM), "VillageManager.StartInitialization() No readout event of type portalTokensVM");

        // Register callback methods with managers
        CurrencyManager.OnCurrencyUpdate += CurrencyUpdated;
        // OnDestroy removes each of these handlers once. Each StartInitialization call on the same
        // instance adds another copy.
        LevelManager.OnLevelUpdate += lvlUpdated;
        UnitManager.OnUnitsUpdate += unitsUpdated;
        ItemManager.OnItemsUpdate += itemsUpdated;
        QuickLootStaminaManager.OnQuickLootStaminaUpdate += quicklootStaminaUpdated;
        StaminaManager.OnStaminaUpdate += staminaUpdated;

        // Update managers at least once
        CurrencyUpdated(0, 0, null);
        // Together with the call above, this fills the currency display and the readout before any
        // event fires. Both handlers ignore their arguments.
        itemsUpdated(null, null);

        // The village model and the environment manager exist only after this call;
        // InitializeCameras and SetVillageModelVisible rely on them.
        m_assetHandler.InstantiateAssets(villageModelPrefab);

        Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.VILLAGE);

        List<StoreEvent> shopOverride = GSSchedule.GetSchedulablesForCurrentDate<StoreEvent>();

        // The first event that has an override sprite, on a button with a SpriteSwapper, wins. The
        // loop stops only after a swap, so a button without a SpriteSwapper makes it try each
        // event without effect.
        foreach (StoreEvent item in shopOverride)
        {
            if (item != null && item.shopButtonOverride != null)
            {
                SpriteSwapper swapper = m_ButtonStore.GetComponent<SpriteSwapper>();
                if (swapper != null)
                {
                    swapper.SetSprite(item.shopButtonOverride);
                    break;
                }
            }
        }

        Debug.Log("VillageManager.Initialize() 1 " + Singleton<LoadingManager>.Instance.GetBigLoadTime());
        // Get guild info early

        Singleton<GuildManager>.Instance.GetBasicGuildInfo(true, true);

        Singleton<AnalyticsManager>.Instance.area = "village";

        SideQuestManager sq = Singleton<SideQuestManager>.Instance;

        // A callback chain: mail check, then news check, then the daily rewards check and, once
        // the user's level reaches the pvp unlock level, the brawl fetch. Each step runs inside
        // the previous step's callback, so they happen in that order.
        Action showVillage = () =>
        {
            Action checkPopups = () =>
            {
                Action showDailyReward = () =>
                {
                    DailyRewardsManager.CheckToOpenDailyRewardsMenu();
                    if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("pvp"))
                    {
                        Singleton<BrawlManager>.Instance.GetBrawl();
                    }
                };
                NewsManager.CheckForNews(showDailyReward);
            };

            MailManager.CheckForMail(checkPopups);
        };

        // The whole popup chain waits for the side quest callback, and the side quest list it
        // returns is not used.
        sq.GetSideQuests(delegate (List<UserSideQuest> userSideQuests)
        {
            showVillage();
        });

        InitializeCameras();

        //Process new quests
        List<ActiveQuest> newQuests = QuestManager.Instance.GetNewQuests();
        // Newly found quests update their notifications before the menus are prepared.
        QuestManager.Instance.UpdateNotifications(newQuests);

        AlertManager.SetDirtyDailyHeroNotifications();
        AlertManager.SetDirtyStoreEventNotifications();
        AlertManager.SetDirtyUpgradeNotifications();
        AlertManager.SetDirtyEventNotifications();

        // Check for new recruit to see if an intro tutorial should ensue
        IntroTutorialManager.pendingConditionalCheck = true;

        m_TrackingBadgeList.SetReadyToTrack();
        
        Debug.Log("VillageManager.Initialize() 2 " + Singleton<LoadingManager>.Instance.GetBigLoadTime());
        
        MenuManager.Get().Initialize();

        // Queues the menu for the mode of the last battle, except during the tutorial. Modes not
        // listed here queue nothing.
        if (!IntroTutorialManager.isTutorial)
        {
            // Open up the map if we should
            switch (BattleInitData.gameMode)
            {
                case GameMode.Tournament:
                    if (TournamentEvent.currentEvent != null)
                    {
                        m_MenuQueue.AddFunction(MenuType.Menu_EventTournament, () => menu_EventTournament.OpenMenu(TournamentEvent.currentEvent), VillageMenuQueue.LOWEST_PRIORITY);
                    }
                    break;

                case GameMode.RaidEvent:
                    if (RaidEvent.currentEvent != null)
                    {
                        m_MenuQueue.AddFunction(MenuType.Menu_EventRaid, () => menu_EventRaid.OpenMenu(RaidEvent.currentEvent), VillageMenuQueue.LOWEST_PRIORITY);
                    }
                    break;

                case GameMode.Arena:
                    m_MenuQueue.Add<menu_Pvp>(MenuType.Menu_Pvp, menu => menu.Setup(), VillageMenuQueue.LOWEST_PRIORITY);
                    break;

                case GameMode.DraftDungeon:
                    m_MenuQueue.Add<menu_DraftDungeon>(MenuType.Menu_DraftDungeon, menu => menu.Setup(), VillageMenuQueue.LOWEST_PRIORITY);
                    break;

                case GameMode.DailyDungeon:
                    m_MenuQueue.Add<menu_DailyDungeon>(MenuType.Menu_DailyDungeon, menu => menu.Setup(), VillageMenuQueue.LOWEST_PRIORITY);
                    break;

                case GameMode.Tower:
                    m_MenuQueue.Add<menu_Tower>(MenuType.Menu_Tower, menu => menu.Setup(), VillageMenuQueue.LOWEST_PRIORITY);
                    break;

                case GameMode.ChallengeEvent:
                    if (ChallengeEvent.currentEvents != null && BattleInitData.challangeEvent != null)
                    {
                        ChallengeEventProgress progress = BlitzHelper.currentUser.GetChallengeEventProgress(BattleInitData.challangeEvent.id);
                        // A challenge event with rewards still to collect gets
                        // GSMenuQueuePriority.ChallengeEventWithUncollectedRewardsPriority instead
                        // of the lowest priority. An event with no progress record counts as
                        // having nothing to collect.
                        int priority = (progress != null && progress.HasCollectable()) ? GSMenuQueuePriority.ChallengeEventWithUncollectedRewardsPriority : VillageMenuQueue.LOWEST_PRIORITY;
                        m_MenuQueue.Add<menu_EventChallenge>(MenuType.Menu_EventChallenge, menu => menu.Setup(BattleInitData.challangeEvent), priority);
                    }
                    break;

                case GameMode.Story:
                    // After a story battle, the map opens unless the battle asked to go back to
                    // the village home.
                    if (!BattleInitData.returnToVillageHome)
                    {
                        m_MenuQueue.Add<menu_Map>(MenuType.Menu_Map, null, VillageMenuQueue.LOWEST_PRIORITY);
                    }

                    break;
            }
        }

        Singleton<LoadingManager>.Instance.HideBigLoad(false);
        // From here on, the buttons respond and Update starts draining the queued menus.
        m_VillageReady = true;
        m_villageMain.VillageLoadingDone();
        ELog.endTimer("villageLoad");
        IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.HARDMODE);
        // Starts the countdown to the next free-summon reset, which Update checks.
        StartTimedKeyTimer();
        if (this.guildButtonTooltip != null)
        {
            // The guild button tooltip shows the level at which guilds unlock.
            string unlockText = string.Format(ScriptLocalization.Data_GSTooltip_infoText_UnlockGuild, GSLevelUnlock.ByFeature("guild"));
            this.guildButtonTooltip.SetCustomTooltip(ScriptLocalization.Data_GSTooltip_headerText_UnlockGuild, unlockText);
        }
        // LoadFlags fills its list only when it is empty. SetupLanguages and SetupLanguageFlags
        // append on every call, so their index lists line up only when each has run once.
        LoadFlags();
        SetupLanguages();
        SetupLanguageFlags();
        Debug.Log("VillageManager.Initialize() End " + Singleton<LoadingManager>.Instance.GetBigLoadTime());

        // The stored value defaults to 1, so chat shows unless a value of 0 or less was saved.
        int chatPref = PlayerPrefs.GetInt("VILLAGEGUILDCHATENABLED", 1);
        this.SetChatActive(chatPref > 0);
    }

    private void SetVillageModelVisible(bool b)
    {
        // Does nothing before the assets are instantiated or when no village model exists.
        if (m_assetHandler != null && m_assetHandler.m_VillageModel != null)
        {
            m_assetHandler.m_VillageModel.SetActive(b);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (this.checkTimedKey)
        {
            // Counts down with unscaled time, so Time.timeScale changes do not stretch the wait.
            this.timedKeyTimer -= Time.unscaledDeltaTime;
            if (this.timedKeyTimer < Core.Util.EPSILON)
            {
                // The daily key check runs once per countdown; StartTimedKeyTimer arms it again.
                this.checkTimedKey = false;
                ResetTimerManager.DailyKeyTimeCheck();
            }
        }

        //Note: Currently there's no script evaluation order set-up for the MotherKey (player's summon key that appears on the village screen)
        //      So this below call needs to run after the IntroTutorialManager.  This may need to be changed in a later update...
        if (m_SummonAlertKey == null && FindObjectOfType<MotherKey>() != null)
        {
            // The notifier is added once to the first MotherKey found. Until one exists, the scene
            // is searched every frame.
            m_SummonAlertKey = FindObjectOfType<MotherKey>().gameObject.AddComponent<SummonKeyNotifier>();
        }

        // Forces top bar to reset when done with menus but not killing their stack.
        if (m_MenuStack.Count <= 0 && !m_StackEmptyReset)
        {
            // Runs once each time the stack empties. The flag clears again when a menu registers
            // or ReadoutOverride is set.
            m_StackEmptyReset = true;

            VillageManager.s_Instance.SetBottomVisible(true);
            VillageManager.s_Instance.SetLeftVisible(true);

            VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, true, false, true);
        }
        // Queued menus wait while a popup is active, so they never open on top of one.
        if (IsReady() && !(PopupManager.Instance().IsPopupActive()))
            m_MenuQueue.Update();
    }

    // Object Clean-up Methods
    void OnDestroy()
    {
        // Remove event callbacks
        CurrencyManager.OnCurrencyUpdate -= CurrencyUpdated;
        // Each unsubscribe pairs with a subscription in StartInitialization.
        LevelManager.OnLevelUpdate -= lvlUpdated;
        UnitManager.OnUnitsUpdate -= unitsUpdated;
        ItemManager.OnItemsUpdate -= itemsUpdated;
        QuickLootStaminaManager.OnQuickLootStaminaUpdate -= quicklootStaminaUpdated;
        StaminaManager.OnStaminaUpdate -= staminaUpdated;
        // Later village loads in this process then report IsFirstVillageLoad as false.
        firstSessionVillageLoad = false;
        // Prevent Singleton Issues
        s_Instance = null;
    }

    // Manager Event Handling
    void CurrencyUpdated(long crownChange, long coinChange, string source)
    {
        // Ignores the change amounts and pushes the absolute crown and coin totals.
        m_villageMain.CurrencyUpdated(CurrencyManager.getCurrency(LocalUser.CurrencyEnum.crowns), CurrencyManager.getCurrency(LocalUser.CurrencyEnum.coins));
    }

    void lvlUpdated(bool isNew)
    {
        m_villageMain.LevelUpdated(BlitzHelper.currentUser.GetLevel(), BlitzHelper.currentUser.exp);
        // A level change also reruns the conditional tutorial checks.
        IntroTutorialManager.ConditionalTutorialsCheck();
    }

    void staminaUpdated(float before, float after, string source)
    {
        // Passes the new stamina value together with the current maximum.
        m_villageMain.StaminaUpdated(after, Singleton<StaminaManager>.Instance.GetStaminaMax());
    }

    void quicklootStaminaUpdated(float before, float after, string source)
    {
        m_villageMain.QuicklootStaminaUpdated(after, "quickLootStaminaUpdated");
    }

    void unitsUpdated(Character[] newUnits, string source)
    {
        // Refreshes the hero collection only when it exists and is active and enabled. The first
        // argument is true when at least one new unit arrived.
        if (this.GetMenu(MenuType.Menu_HeroCollection) != null && this.GetMenu(MenuType.Menu_HeroCollection).isActiveAndEnabled)
            this.GetMenu<menu_HeroCollections>(MenuType.Menu_HeroCollection).Setup(newUnits.Length > 0, -10);
    }

    void itemsUpdated(Dictionary<int, int> newItems, string source)
    {
        // Any item change refreshes the top bar readout.
        UpdateReadout();
    }

    public void UpdateAvatar()
    {
        m_villageMain.AvatarUpdate();
    }
    public void SetBottomVisible(bool b)
    {
        if (m_SummonerClickBox != null)
        {
            // Equivalent to: not in the tutorial, or in the tutorial with no subMenu_HeroPicker in
            // the scene. In the tutorial while a picker exists, the click box keeps its current
            // state.
            if (!IntroTutorialManager.isTutorial ||
                (IntroTutorialManager.isTutorial && FindObjectOfType<subMenu_HeroPicker>() == null))
                m_SummonerClickBox.SetActive(b);
        }
        if(m_GachaPortalClickBox != null)
        {
            m_GachaPortalClickBox.SetActive(b);
        }
        // bottomUI has no null check, so it must be assigned.
        bottomUI.SetActive(b);
    }

    public void UpdateReadout()
    {
        this.topBarMenu.UpdateReadout();
    }

    public void SetTopVisible(bool rootIsVisible, bool showUsername = true, bool showCurrency = true, bool showOptions = true, bool showQuestButton = true, bool showPVEStam = true, bool showChat = true, bool showQuickLoot = false, bool overrideSorting = false, bool showExtraItems = false, ReadoutEvent.ReadoutCategory readoutCategory = ReadoutEvent.ReadoutCategory.defaulted, bool showFriends = false, bool showItem = false, bool hideCoins = false)
    {
        // READOUT IS NEVER CATEGORY NULL !!!!!
        // if you see readout category in a vm_top prefab, delete it ASAP
        if (readoutCategory == ReadoutEvent.ReadoutCategory.Null || readoutCategory != currentCategory)
        {
            // Entered when the category is Null or differs from the current one. A registered
            // category becomes the override and refreshes the readout. An unregistered one clears
            // the override and sets the current category to Null. For example, asking for
            // heroTalents while defaulted is current swaps in the heroTalents event.
            if (m_ReadoutOverrides.ContainsKey(readoutCategory))
            {
                this.ReadoutOverride = m_ReadoutOverrides[readoutCategory];
                currentCategory = readoutCategory;
                UpdateReadout();
            }
            else
            {
                this.ReadoutOverride = null;
                currentCategory = ReadoutEvent.ReadoutCategory.Null;
            }
        }

        if (!rootIsVisible)
        {
            // Hiding the root also forces the quest button off, which hides topBar2 below as well.
            showQuestButton = false;
        }

        if (topBarMenu != null)
        {
            topBarMenu.Setup(rootIsVisible, showUsername, showCurrency, showOptions, showPVEStam, showChat, showQuestButton, showQuickLoot, showExtraItems, showFriends, showItem, hideCoins);
        }

        if (topBar2 != null)
        {
            topBar2.gameObject.SetActive(showQuestButton);
        }

        if (topBarCanvas != null)
        {
            // Passed straight through, so the top bar draws above other canvases only when the
            // caller asks for it.
            topBarCanvas.overrideSorting = overrideSorting;
        }

        // Runs on every call and has no null check, so the banner must be assigned.
        this.m_DailyGoalTipBanner.Setup();
    }

    public void SetLeftVisible(bool b)
    {
        // topLeft has no null check.
        topLeft.SetActive(b);
    }

    // Button Controlling Methods
    public void ButtonMap()
    {
        // Until StartInitialization finishes, taps on this button are ignored.
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        this.OpenMenu(MenuType.Menu_Map);
    }

    public void ButtonPvp()
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // The setup callback runs after the menu opens, so menu.Setup sees the opened menu.
        this.OpenMenu<menu_Pvp>(MenuType.Menu_Pvp, menu => menu.Setup());
    }

    public void OpenPvpToSelect()
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // Matchmaking starts only when menu_Pvp.CheckMax() returns true.
        if (menu_Pvp.CheckMax())
        {
            PrepMatchmaking();
        }
    }

    void PrepMatchmaking()
    {
        Singleton<LoadingManager>.Instance.ShowSmallLoad();

        // Counts how many placement match keys the user already holds. For example, holding two of
        // them gives 2, which is passed on to the versus menu.
        int placementProgress = 0;
        for (int i = 0; i < DB.PvpDB.s_PlacementMatchkeys.Length; i++)
        {
            if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[i]))
            {
                placementProgress++;
            }
        }

        //Race condition, we need to get the opponents, AND get the sidequests before we can proceed
        ServerObj_Response opponentsResponse = null;
        bool haveSideQuests = false;
        bool receivedNullResponse = false;
        // Whichever of the two callbacks arrives second opens the versus menu, so it opens once
        // both the opponents and the side quests are in. A failed or null opponents response goes
        // to BrawlManager instead. The side quest callback also hands off to BrawlManager if that
        // failure came first.
        ServerManager.Instance.SendMSG_pvpGetOpponents((resp) =>
        {
            if (resp != null && resp.success)
            {
                opponentsResponse = resp;
                if (haveSideQuests)
                {
                    menu_Pvp.ShowVersusMenu(resp, placementProgress, null, null, true);
                }
            }
            else
            {
                receivedNullResponse = true;
                Singleton<BrawlManager>.Instance.HandleNullBrawlResponse(null);
            }
        });

        Singleton<SideQuestManager>.Instance.GetSideQuests((resp) =>
        {
            haveSideQuests = true;
            if (opponentsResponse != null)
            {
                menu_Pvp.ShowVersusMenu(opponentsResponse, placementProgress, null, null, true);
            }
            else if(receivedNullResponse)
            {
                Singleton<BrawlManager>.Instance.HandleNullBrawlResponse(null);
            }
        });
    }

    public void EnableVillageCamera()
    {
        // villageCamera has no null check.
        villageCamera.enabled = true;
    }

    public void ButtonQuests()
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        this.OpenMenu<menu_SideQuests>(MenuType.Menu_SideQuests, menu => menu.Setup());
    }

    public void ButtonGuilds()
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // Members of a guild see their guild; everyone else gets the hub on its create page.
        if (BlitzHelper.currentUser.guild != null)
        {
            this.OpenMenu<menu_Guild>(MenuType.Menu_Guild, menu => menu.Setup());
        }
        else
        {
            this.OpenMenu<menu_GuildHub>(MenuType.Menu_GuildHub, menu => menu.Setup(menu_GuildHub.GuildHubType.Create));
        }
    }

    public void ButtonShopCurrencies()
    {
        ButtonShopCurrencies(0);
    }

    public void ButtonShopCurrencies(int forceScrollType)
    {
        // Lets UI events that can only pass ints choose the scroll target. The parameterless
        // overload passes 0, which goes through the same cast.
        ButtonShopCurrencies((LocalUser.UserResoureType)forceScrollType);
    }

    public void ButtonShopCurrencies(LocalUser.UserResoureType forceScrollType)
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // With the shop already open, every other menu closes and the shop is set up again in
        // place, with the third Setup argument true. Otherwise the shop opens first and the same
        // cleanup runs in its setup callback, with false.
        if (this.IsMenuOpen(MenuType.Menu_Shop))
        {
            CloseAllMenusExcept(MenuType.Menu_Shop);
            this.GetMenu<menu_Shop>(MenuType.Menu_Shop).Setup(menu_Shop.StoreCategory.currencies, false, true, forceScrollType);
        }
        else
        {
            this.OpenMenu<menu_Shop>(MenuType.Menu_Shop, menu =>
            {
                CloseAllMenusExcept(MenuType.Menu_Shop);
                menu.Setup(menu_Shop.StoreCategory.currencies, false, false, forceScrollType); });
        }
    }

    public void ButtonShopPacks()
    {
        ButtonShopPacks(0);
    }

    public void ButtonShopPacks(int forceScrollType)
    {
        // Same pattern as ButtonShopCurrencies, but for the packs category.
        LocalUser.UserResoureType force = (LocalUser.UserResoureType)forceScrollType;
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        if (this.IsMenuOpen(MenuType.Menu_Shop))
        {
            CloseAllMenusExcept(MenuType.Menu_Shop);
            this.GetMenu<menu_Shop>(MenuType.Menu_Shop).Setup(menu_Shop.StoreCategory.packs, false, true, force);
        }
        else
        {
            this.OpenMenu<menu_Shop>(MenuType.Menu_Shop, menu =>
            {
                CloseAllMenusExcept(MenuType.Menu_Shop);
                menu.Setup(menu_Shop.StoreCategory.packs, false, false, force);
            });
        }
    }

    public void ButtonShop()
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // Closes everything first, so the shop opens on an empty menu stack at the deals category.
        CloseAllMenus();
        this.OpenMenu<menu_Shop>(MenuType.Menu_Shop, menu => menu.Setup(menu_Shop.StoreCategory.deals, false, false, LocalUser.UserResoureType.none));
    }

    public void StartTimedKeyTimer()
    {
        this.checkTimedKey = true;
        // Update counts this value down to zero and then runs the daily key check.
        this.timedKeyTimer = ResetTimerManager.TimeTillNextReset(ResetTimerManager.ResetType.freeSummon);
    }

    public void CloseAllMenus()
    {
        // An empty exception list closes every menu type.
        CloseAllMenusExcept(new MenuType[] { });
    }

    public void CloseAllMenusExcept(params MenuType[] args)
    {
        // Closes menus in enum order. CloseMenu returns early for empty slots, so only open or
        // destroy-on-close menus do any work.
        for (int i = 0; i < ALL_MENU_TYPES.Length; ++i)
        {
            bool skip = false;
            for (int j = 0; j < args.Length; ++j)
            {
                if (ALL_MENU_TYPES[i] == args[j])
                {
                    skip = true;
                    break;
                }
            }

            if (skip)
                continue;

            CloseMenu(ALL_MENU_TYPES[i]);
        }
    }

    public void ButtonOptions()
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // Options and Options02 open separate menu types with no setup callback.
        OpenMenu(MenuType.Menu_Options);
    }

    public void ButtonOptions02()
    {
        if (!IsReady())
            return;
        
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        OpenMenu(MenuType.Menu_Options02);
    }

    public void ButtonHeroCollection()
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // Like the other generic openers, the Setup call runs from the callback after the menu
        // opens.
        this.OpenMenu<menu_HeroGrid>(MenuType.Menu_HeroGrid, menu => menu.Setup());
    }

    public void ButtonAwakening()
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
    }

    public void ButtonDailyQusts()
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        this.OpenMenu<menu_DailyGoalsAndAchievements>(MenuType.Menu_DailyGoalsAndAchievements, menu => menu.Setup());
    }

    public void ButtonSummoner()
    {
        if (!IsReady())
            return;
        
        if (IsReady())
            this.OpenMenu<menu_HeroSummoner>(MenuType.Menu_HeroSummoner, null);
    }

    public void ButtonDraftDungeon()
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        this.OpenMenu<menu_DraftDungeon>(MenuType.Menu_DraftDungeon, menu => menu.Setup());
    }
    
    public void ButtonGachaPortal()
    {
        if (!IsReady())
            return;

        // The small loader shows before the portal menu opens.
        Singleton<LoadingManager>.Instance.ShowSmallLoad();
        this.OpenMenu<menu_GachaPortal>(MenuType.Menu_GachaPortal, menu => menu.Setup());
    }

    public void ButtonDailyDungeon()
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        this.OpenMenu<menu_DailyDungeon>(MenuType.Menu_DailyDungeon, menu => menu.Setup());
    }

    public void ButtonTower()
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        this.OpenMenu<menu_Tower>(MenuType.Menu_Tower, menu => menu.Setup());
    }

    public void ButtonFriends()
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        this.OpenMenu<menu_Friends>(MenuType.Menu_Friends, menu => menu.Setup());
    }

    public void ButtonMail()
    {
        // Taps are ignored until the news sprites are loaded, as well as before the village is
        // ready.
        if (!IsReady() || !NewsManager.AllSpritesLoaded())
            return;

        Singleton<LoadingManager>.Instance.ShowSmallLoad();
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        this.OpenMenu<menu_Mail>(MenuType.Menu_Mail, menu => menu.Setup());
    }

    public void ButtonChangeAccountName()
    {
        if (!IsReady())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        this.OpenMenu<menu_AccountName>(MenuType.Menu_AccountName, menu => menu.Setup(true));
    }

    public void ButtonContextualBack()
    {
        // Only at exactly level 3 does the shop pack preview stay open; at every other level all
        // menus close. This handler has no IsReady check.
        if (BlitzHelper.currentUser.GetLevel() == 3)
        {
            // Because summon popUp would close rather than back
            CloseAllMenusExcept(MenuType.Menu_ShopPackPreview);
        }
        else
        {
            CloseAllMenus();
        }
    }

    /// <summary>
    /// Delay the zoop slightly to give time to the level up text to finish its zoop
    /// </summary>
    public IEnumerator DelayZoopForStarKey(expandListItem_SummonKey retItem)
    {
        // WaitForSeconds uses scaled time, so with Time.timeScale at 0 the coroutine does not
        // resume.
        yield return new WaitForSeconds(0.5f);

        // The item may have been destroyed during the wait, and Unity's null check on destroyed
        // objects catches that.
        if (retItem != null && retItem.gameObject != null)
        {
            ZoopAnimation.StartZoop(retItem.gameObject, true);
        }
    }

    public void OpenPlayerProfile(int userID)
    {
        // The input blocker and the small loader stay up until OnPlayerProfileReceived clears them
        // on every branch.
        Singleton<LoadingManager>.Instance.EnableInputBlocker();
        Singleton<LoadingManager>.Instance.ShowSmallLoad();
        ServerManager.Instance.SendMSG_getPlayerProfile(userID, OnPlayerProfileReceived);
    }

    void OnPlayerProfileReceived(PlayerProfile profile)
    {
        if (profile != null)
        {
            if (profile.IsFound())
            {
                // When the profile is found, the blocker and loader clear only after the menu's
                // setup callback has run.
                this.OpenMenu<menu_PlayerProfile>(MenuType.Menu_PlayerProfile, menu => 
                {
                    menu.Setup(profile);
                    Singleton<LoadingManager>.Instance.DisableInputBlocker();
                    Singleton<LoadingManager>.Instance.HideSmallLoad();
                });
            }
            else
            {
                //Popup Invalid User
                string infoText = ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
                string header = ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
                // The header and the body of the popup use the same unknown-user text.
                PopupManager.Instance().NewOkayPopup(header, infoText);
                Singleton<LoadingManager>.Instance.DisableInputBlocker();
                Singleton<LoadingManager>.Instance.HideSmallLoad();
            }
        }
        else
        {
            //Error
            Singleton<LoadingManager>.Instance.DisableInputBlocker();
            // A null profile means the request failed, so only the blocker and the loader are
            // cleared.
            Singleton<LoadingManager>.Instance.HideSmallLoad();
        }
    }

    //Flags
    public void LoadFlags()
    {
        // Fills the list only when it is empty, so repeated calls add nothing. Numbers below 10
        // get a leading zero: i = 0 gives "badge_flat_01" and i = 9 gives "badge_flat_10".
        if (flags.Count == 0)
        {
            for (int i = 0; i < MAXFLAGS; i++)
            {
                int flagNumber = i + 1;
                string qualifier = (flagNumber >= 10) ? flagNumber.ToString() : "0" + flagNumber.ToString();
                string spriteName = "badge_flat_" + qualifier;
                flags.Add(spriteName);
            }
        }
    }

    public string GetGuildFlag(int index)
    {
        // The list is built on first use. Any index at or above the count returns null, and a
        // negative index throws ArgumentOutOfRangeException.
        if (flags.Count == 0)
            LoadFlags();
        if (index < flags.Count)
            return flags[index];

        return null;
    }

    public void SetupLanguageFlags()
    {
        // The order matches the languages list, so GetLanguageFlag(n) gives the flag for
        // languages[n]. Simplified and traditional Chinese share one flag sprite.
        languageFlags.Add("american-flag");
        languageFlags.Add("french-flag");                  // fr
        languageFlags.Add("italian-flag");                 // it
        languageFlags.Add("japanese-flag");                // jp
        languageFlags.Add("chinese-flag");                 // sc
        languageFlags.Add("chinese-flag");                 // tc
        languageFlags.Add("german-flag");                  // de
        languageFlags.Add("spanish-flag");                 // es
        languageFlags.Add("russian-flag");                 // ru
        languageFlags.Add("korean-flag");                  // ko
        languageFlags.Add("turkish-flag");                 // tr
        languageFlags.Add("indonesian-flag");              // id
        languageFlags.Add("portuguese-flag");              // pt
        languageFlags.Add("arabic-flag");                  // ar
    }

    public void SetupLanguages()
    {
        //This list must match the order of the int enum at GuildDB.cs Language enum!
        languages.Add(ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_English);
        languages.Add(ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_French);
        languages.Add(ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Italian);
        languages.Add(ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Japanese);
        languages.Add(ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_ChineseSimple);
        languages.Add(ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_ChineseTraditional);
        languages.Add(ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_German);
        languages.Add(ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Spanish);
        languages.Add(ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Russian);
        languages.Add(ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Korean);
        languages.Add(ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Turkish);
        languages.Add(ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Indonesian);
        languages.Add(ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Portuguese);
        languages.Add(ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Arabic);
    }

    public string GetLanguageFlag(int index)
    {
        // Any index at or above the count returns null, and a negative index throws
        // ArgumentOutOfRangeException.
        if (index < languageFlags.Count)
            return languageFlags[index];

        return null;
    }
}
