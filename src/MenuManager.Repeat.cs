using UnityEngine;
using System.Collections.Generic;
using Core;

/**
* The menu manager is responsible for creating the screens that the base village will display.
* Once created these screen are held like a map with the associated menu type as the key.
* This list can then be used to go from screen to screen.
*/
public partial class MenuManager : MonoBehaviour
{
	private static readonly string EVENT_MENUS_BUNDLE_NAME = "menu_events";

	public static MenuManager Get()
	{
		return s_Singleton;
	}

	private void Awake()
	{
		s_Singleton = this;

		// Every child starts inactive; menus become visible only when they are opened.
		foreach (Transform child in transform)
		{
			child.gameObject.SetActive(false);
		}
	}

	public void Initialize()
	{
		// Load village menus into map
		m_Menus = new Dictionary<VillageManager.MenuType, GameMenu>(VillageManager.ALL_MENU_TYPES.Length);
		for (int i = 0; i < VillageManager.ALL_MENU_TYPES.Length; ++i)
		{
			VillageManager.MenuType menuType = VillageManager.ALL_MENU_TYPES[i];
			string name = menuType.ToString();

			// Village menus are matched to child objects by the exact enum name; a type with no
			// such child is left out of the map.
			foreach (Transform child in transform)
			{
				if (child.name.Equals(name))
				{
					GameMenu menu = child.GetComponent<GameMenu>();
					if (menu != null)
					{
						// Add throws on a duplicate key, so each menu type must appear only once
						// in ALL_MENU_TYPES.
						m_Menus.Add(menuType, menu);
					}
					else
					{
						Debug.LogError("MenuManager.Awake() No GameMenu on object " + name);
					}

					break;
				}
			}
		}
		
		// Load event menus into map
		Debug.Assert(MenusABM.Get().IsAssetBundleLoaded(EVENT_MENUS_BUNDLE_NAME), "MenuManager.Initialize() " + EVENT_MENUS_BUNDLE_NAME + " bundle is not loaded");

		Str.AddLine("MenuManager.Initialize()");
		// Each schedule entry adds the menus of its event type; LoadMenu skips types already in
		// the map, so events that share menus load them once.
		var itr = GSStaticData<GSSchedule>.data.GetEnumerator();
		while (itr.MoveNext())
		{
			if (!GSEventBundle.EventTypeExists(itr.Current.Value.event_type))
			{
				Debug.LogWarning("MenuManager.Initialize() No GSEventBundle data for event type " + itr.Current.Value.event_type);
				continue;
			}

			Str.AddLine("MenuManager.Initialize() Loading menus for ", itr.Current.Value.id);

			VillageManager.MenuType[] loadMenusOfTypes = GSEventBundle.ByEventType(itr.Current.Value.event_type);
			for (int i = 0; i < loadMenusOfTypes.Length; ++i)
			{
				LoadMenu(loadMenusOfTypes[i]);
			}
		}
		itr.Dispose();
		Debug.Log(Str.Finish());

		// Initialize loaded menus
		var itr1 = m_Menus.Values.GetEnumerator();
		while (itr1.MoveNext())
		{
			// Menus that are destroyed on close are held as prefabs, so only persistent instances
			// are initialized here; every menu still gets OnEnterVillage.
			if (!itr1.Current.DestroyOnClose())
			{
				itr1.Current.Initialize();
			}

			itr1.Current.OnEnterVillage();
		}
		itr1.Dispose();
	}

	private void LoadMenu(VillageManager.MenuType type)
	{
		if (type == VillageManager.MenuType.NONE)
			return;

		if (m_Menus.ContainsKey(type))
			return;

		GameObject loadedPrefab = MenusABM.Get().LoadAsset<GameObject>(EVENT_MENUS_BUNDLE_NAME, type.ToString());
		if (loadedPrefab == null)
		{
			Debug.LogError("MenuManager.Initialize() Failed to load menu " + type.ToString());
			return;
		}

		GameMenu menu = loadedPrefab.GetComponent<GameMenu>();
		if (menu == null)
		{
			Debug.LogError("MenuManager.Initialize() Prefab " + type.ToString() + " does not have a GameMenu component");
			return;
		}

		// A prefab that is destroyed on close is stored uninstantiated, so opening it can make a
		// fresh copy each time.
		if (!menu.DestroyOnClose())
		{
			GameObject instance = Instantiate(loadedPrefab);
			menu = instance.GetComponent<GameMenu>();
			// Passing false keeps the prefab's local layout instead of its world position.
			menu.transform.SetParent(transform, false);
		}

		m_Menus.Add(type, menu);
	}

	/**
	* Find the menu belong to the given MenuType in the list of screen.
	* Returns null if no match is found.
	*/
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

		var type = menuType;
		GameMenu gm = null;
		if (!s_Singleton.m_Menus.TryGetValue(type, out gm))
		{
			Debug.LogError("MenuManager.GetMenu() Could not find " + type.ToString());
			return null;
		}

		// A menu of the wrong class gives null with an error rather than an invalid cast
		// exception.
		T result = gm as T;
		if (result == null)
		{
			Debug.LogError("MenuManager.GetMenu() Menu " + type.ToString() + " is not of type " + typeof(T).ToString());
			return null;
		}
		
		return result;
	}
}
