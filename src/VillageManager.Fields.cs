using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// VillageManager's fields and the menu opener (the rest is in VillageManager.cs).
public partial class VillageManager
{
    // The number of guild flag sprites ("badge_flat_01" ...).
    private const int MAXFLAGS = 20;

    private static VillageManager s_Instance;

    // The village screen, its bars and canvases.
    [SerializeField] public menu_VillageMain m_villageMain;
    [SerializeField] private menu_VillageTop topBarMenu;
    [SerializeField] private GameObject topBar2;
    [SerializeField] private Canvas topBarCanvas;
    [SerializeField] private Canvas mainCanvas;
    [SerializeField] private GameObject topLeft;
    [SerializeField] private GameObject bottomUI;
    [SerializeField] private GameObject ChatObject;
    [SerializeField] private TooltipButton guildButtonTooltip;
    [SerializeField] public TrackingBadgeListController m_TrackingBadgeList;
    // Where a hero model stands when no environment locator is there, the right-hand spot, and the
    // shop pack preview's hero.
    [SerializeField] public Transform m_HeroModelAnchor;
    [SerializeField] public Transform m_HeroModelAnchorRight;
    [SerializeField] public Transform shopPackHeroAnchor;
    // The spot under the character camera where the pvp match-found menu stands the heroes.
    [SerializeField] public Transform m_CharacterCamera;
    [SerializeField] public GameObject m_ButtonArena;
    [SerializeField] public GameObject m_ButtonSummon;
    // The daily goals button's tutorial state.
    [SerializeField] public UITutorialStateHandler m_GoalsTutorialStateHandler;
    // Where the quick-loot stamina flies to, and the dark backdrop of a summon.
    [SerializeField] public GameObject m_TargetQuickLoot;
    [SerializeField] public GameObject m_DarkSummonBG;
    // The summon result asks for a rating at most once a session.
    [NonSerialized] public bool hasSeenRateUsThisSession;

    [SerializeField] public Camera villageCamera;
    [SerializeField] public Camera fxCamera;
    [SerializeField] private Camera summonCamera;
    [SerializeField] public Camera heroColletionCamera;
    [SerializeField] public Camera gachaPortalCamera;

    [NonSerialized] public SummonKeyNotifier m_SummonAlertKey;

    // The open menus by type, and the menus that set the top bar, the last one on top.
    private Dictionary<Type, GameMenu> m_TypeMenus = new Dictionary<Type, GameMenu>();
    private List<IGameMenu> m_MenuStack = new List<IGameMenu>();
    // Set once the bars have been reset for an empty stack.
    private bool m_StackEmptyReset;
    private VillageMenuQueue m_MenuQueue = new VillageMenuQueue();

    // The top bar's readout: the override in use, and the scheduled overrides by category.
    private GSReadoutEvent readoutOverride;
    private Dictionary<ReadoutEvent.ReadoutCategory, GSReadoutEvent> m_ReadoutOverrides = new Dictionary<ReadoutEvent.ReadoutCategory, GSReadoutEvent>();
    private ReadoutEvent.ReadoutCategory currentCategory = ReadoutEvent.ReadoutCategory.Null;

    // Counts down to the free summon's reset while checkTimedKey is set.
    private bool checkTimedKey;
    private float timedKeyTimer;

    // Guild flag sprite names, and the guild languages with their flags, in the same order.
    public List<string> flags = new List<string>();
    public List<string> languages = new List<string>();
    public List<string> languageFlags = new List<string>();

    // Opens the menu of that type (LoadMenuInternal) and returns it as T; setupCall gets it once it is open (SetupWhenOpen).
    private T OpenMenuInternal<T>(MenuType menuType, Action<T> setupCall) where T : GameMenu
    {
        GameMenu menu = LoadMenuInternal(menuType);
        if (menu == null)
        {
            return null;
        }

        Debug.Log("VillageManager.OpenMenu() " + menuType);
        menu.gameObject.SetActive(true);
        menu.OpenMenu();
        if (menu is IGameMenu)
        {
            RegisterMenuToStack((IGameMenu)menu);
        }
        if (Array.IndexOf(HIDE_VILLAGE_MODEL_MENUS, menuType) >= 0)
        {
            this.SetVillageModelVisible(false);
        }

        T typedMenu = menu as T;
        if (setupCall != null && typedMenu != null)
        {
            if (typedMenu.GetComponent<CanvasGroup>() != null)
            {
                StartCoroutine(SetupWhenOpen(typedMenu, setupCall));
            }
            else
            {
                setupCall(typedMenu);
            }
        }
        return typedMenu;
    }

    // A menu with a canvas group is set up once it has run a frame: by then its Update (GameMenu's) has found
    // the canvas group, which such menus' Setup reads (menu_GuildHub, menu_GuildMembers). A menu without one
    // is set up at once, before its first Update, which reads what the Setup sets (EventMenu's event).
    private IEnumerator SetupWhenOpen<T>(T menu, Action<T> setupCall) where T : GameMenu
    {
        yield return null;
        if (menu != null)
        {
            setupCall(menu);
        }
    }

    // The menu of that type, ready to open: the one already held, else the one MenuManager holds, or
    // a copy of its prefab for menus that are destroyed on close. Null when there is none.
    private GameMenu LoadMenuInternal(MenuType menuType)
    {
        GameMenu menu = this.GetMenu(menuType);
        if (menu == null)
        {
            menu = MenuManager.GetMenu<GameMenu>(menuType);
            if (menu == null)
            {
                return null;
            }
            if (menu.DestroyOnClose())
            {
                menu = Instantiate(menu.gameObject, MenuManager.Get().transform, false).GetComponent<GameMenu>();
                menu.Initialize();
            }
            menu.m_MenuType = menuType;
            m_GameMenus[(int)menuType] = menu;
            m_TypeMenus[menu.GetType()] = menu;
        }
        return menu;
    }

    // Readies the menu of that type without opening it.
    public void LoadMenuAsync(MenuType menuType)
    {
        LoadMenuInternal(menuType);
    }

    public void OpenMenuAsync(MenuType menuType)
    {
        OpenMenuInternal<GameMenu>(menuType, null);
    }

    // Opens the menu of that type and hands it to setupCall once it is open.
    public void OpenMenuAsync<T>(MenuType menuType, Action<T> setupCall) where T : GameMenu
    {
        OpenMenuInternal<T>(menuType, setupCall);
    }
}
