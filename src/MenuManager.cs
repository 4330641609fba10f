/*
 * Builds a lookup from menu type to GameMenu. It first takes child objects named after each global
 * menu type, then loads prefabs from the event menus asset bundle for every scheduled event type,
 * and serves typed lookups through a static accessor. Awake registers the singleton and
 * deactivates the children. Initialize must run after Awake and after the event bundle is loaded.
 * GetMenu logs and returns null until Initialize has built the dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

//---
public class MenuManager : MonoBehaviour
{
    #region Public Data

    public static readonly string EVENT_MENUS_BUNDLE_NAME = "menu_events";

    #endregion

    #region Public Functions

    //---
    public static MenuManager Get()
    {
        return s_Singleton;
    }

    //---
    public void Initialize()
    {
        // Capacity matches the global type count; event menus added by LoadMenu can grow the
        // dictionary beyond it.
        m_Menus = new Dictionary<VillageManager.MenuType, GameMenu>(VillageManager.ALL_MENU_TYPES.Length);

        //Load global menus
        for (int i = 0; i < VillageManager.ALL_MENU_TYPES.Length; i++)
        {
            VillageManager.MenuType menuType = VillageManager.ALL_MENU_TYPES[i];
            string menuName = menuType.ToString();

            // Only the first child whose name equals the type name is used, and the break ends the
            // scan whether or not that child had a GameMenu.
            foreach (Transform child in transform)
            {
                if (Core.Str.Equals(child.name, menuName))
                {
                    GameMenu gameMenu = child.GetComponent<GameMenu>();
                    if (gameMenu != null)
                    {
                        // Dictionary.Add throws if a type is already present, so each global type
                        // must be listed once.
                        m_Menus.Add(menuType, gameMenu);
                    }
                    else
                    {
                        Debug.LogError(Core.Str.Build("MenuManager.Awake() No GameMenu on object ", menuName));
                    }
                    break;
                }
            }
        }

        //Load event menus
        Debug.Assert(MenusABM.Get().IsAssetBundleLoaded(EVENT_MENUS_BUNDLE_NAME), Core.Str.Build("MenuManager.Initialize() ", EVENT_MENUS_BUNDLE_NAME, " bundle is not loaded"));

        // The AddLine calls in this loop pair with the Finish call whose result is logged after
        // the loop.
        Core.Str.AddLine("MenuManager.Initialize()");
        foreach (GSSchedule schedule in GSStaticData<GSSchedule>.data.Values)
        {
            // A schedule whose event type has no bundle data is skipped with a warning, and the
            // other schedules still load.
            if (!GSEventBundle.EventTypeExists(schedule.event_type))
            {
                Debug.LogWarning(Core.Str.Build("MenuManager.Initialize() No GSEventBundle data for event type ", schedule.event_type.ToString()));
                continue;
            }

            Core.Str.AddLine("MenuManager.Initialize() Loading menus for ", schedule.id);

            VillageManager.MenuType[] menus = GSEventBundle.ByEventType(schedule.event_type);
            for (int i = 0; i < menus.Length; i++)
            {
                LoadMenu(menus[i]);
            }
        }
        Debug.Log(Core.Str.Finish());

        //Collect all menus and set up
        foreach (GameMenu menu in m_Menus.Values)
        {
            // Menus reporting DestroyOnClose are not initialized here; event menus of that kind
            // are stored by LoadMenu as the prefab's own component. Every menu still gets
            // OnEnterVillage.
            if (!menu.DestroyOnClose())
            {
                menu.Initialize();
            }
            menu.OnEnterVillage();
        }
    }

    //---
    void LoadMenu(VillageManager.MenuType type)
    {
        if (type == VillageManager.MenuType.None)
        {
            return;
        }

        // Returning on a known type lets several schedules share a menu type, and keeps the later
        // Add from throwing.
        if (m_Menus.ContainsKey(type))
        {
            return;
        }

        GameObject prefab = MenusABM.Get().LoadAsset<GameObject>(EVENT_MENUS_BUNDLE_NAME, type.ToString());

        if(prefab == null)
        {
            Debug.LogError(Core.Str.Build("MenuManager.Initialize() Failed to load menu ", type.ToString()));
            return;
        }

        GameMenu menuComponent = prefab.GetComponent<GameMenu>();
        if (menuComponent == null)
        {
            Debug.LogError(Core.Str.Build("MenuManager.Initialize() Prefab ", type.ToString(), " does not have a GameMenu component"));
            return;
        }

        // Only persistent menus are instantiated and parented here; DestroyOnClose menus keep the
        // prefab's component in the dictionary.
        if (!menuComponent.DestroyOnClose())
        {
            GameObject go = Instantiate(prefab);
            // Re-reads the component from the clone, so the dictionary holds the live instance
            // rather than the prefab asset.
            menuComponent = go.GetComponent<GameMenu>();
            // The false argument keeps the clone's local position, rotation and scale under this
            // transform, instead of preserving its world placement.
            menuComponent.transform.SetParent(transform, false);
        }

        m_Menus.Add(type, menuComponent);
    }

    //---
    public static T GetMenu<T>(VillageManager.MenuType menuType) where T : GameMenu
    {
        if (s_Singleton == null)
        {
            Debug.LogError("MenuManager.GetMenu() Doesn't exist");
            return null;
        }

        if (s_Singleton.m_Menus == null)
        {
            Debug.LogError("MenuManager.GetMenu() Has not been initialized");
            return null;
        }

        GameMenu menu = null;
        if (!s_Singleton.m_Menus.TryGetValue(menuType, out menu))
        {
            Debug.LogError(Core.Str.Build("MenuManager.GetMenu() Could not find ", menuType.ToString()));
            return null;
        }

        // The 'as' cast gives null when the stored menu is not a T, and that case is logged
        // instead of throwing.
        T t = menu as T;
        if (t == null)
        {
            Debug.LogError(Core.Str.Build("MenuManager.GetMenu() Menu ", menuType.ToString(), " is not of type ", typeof(T).ToString()));
            return null;
        }

        return t;
    }

    #endregion

    #region Unity Functions

    //---
    private void Awake()
    {
        // Children start inactive; Initialize registers them without activating any.
        s_Singleton = this;

        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Private Data

    static MenuManager s_Singleton;

    Dictionary<VillageManager.MenuType, GameMenu> m_Menus;

    #endregion

};
//---
