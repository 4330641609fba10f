/*
 * Queues requests to open village menus and opens them one at a time, with the lowest priority
 * number first. Add and AddFunction get a priority from GetPriority, which turns away a type that
 * is already queued or disabled in static data, and wrap the request in a MenuBase subclass. Each
 * Update call opens at most one entry, and only when nothing is loading and no menu is open. It
 * records the type it opened in m_OpeningMenuType. MenuOpened then compares the menu that actually
 * appeared with that type and empties the queue if a different menu got in first. A running
 * tutorial also empties the queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class VillageMenuQueue
{
	/// <summary>
	/// Queue entry base class: the queue reads only its type and priority and calls Open.
	/// </summary>
	public class MenuBase
	{
		public VillageManager.MenuType m_MenuType;
		/// <summary>
		/// Lower values open sooner; both subclass constructors overwrite this default.
		/// </summary>
		protected int m_Priority = VillageMenuQueue.LOWEST_PRIORITY;

		public virtual void Open()
		{
			// Do nothing
		}

		public int GetPriority()
		{
			return m_Priority;
		}
	}

	public partial class Menu<T> : MenuBase where T : GameMenu
	{
		public Action<T> m_OnOpen = null;

		public Menu(VillageManager.MenuType type, int priority, Action<T> onOpen = null)
		{
			m_MenuType = type;
			m_OnOpen = onOpen;
			m_Priority = priority;
		}

		/// <summary>
		/// Hands the stored callback to VillageManager, which receives the opened menu as type T.
		/// </summary>
		public override void Open()
		{
			VillageManager.Instance.OpenMenu<T>(m_MenuType, m_OnOpen);
		}
	}

	/// <summary>
	/// Entry that runs an arbitrary action instead of opening a typed menu.
	/// </summary>
	public class MenuFunction : MenuBase
	{
		public Action m_OpenFunction;

		public MenuFunction(VillageManager.MenuType type, int priority, Action openFunction)
		{
			m_MenuType = type;
			m_OpenFunction = openFunction;
			m_Priority = priority;
		}

		public override void Open()
		{
			m_OpenFunction();
		}
	}

	/// <summary>
	/// Priority used when no override is given and static data has no entry for the type.
	/// </summary>
	public static readonly int LOW_PRIORITY = 1000;
	public static readonly int LOWEST_PRIORITY = 9999;

	/// <summary>
	/// Type most recently opened by Update; set back to Menu_None once MenuOpened sees that menu.
	/// </summary>
	private VillageManager.MenuType m_OpeningMenuType;
	private List<MenuBase> m_MenuQueue = new List<MenuBase>();

	public VillageMenuQueue()
	{
	}

	/// <summary>
	/// A false result makes Add and AddFunction drop the request. A negative priority means no
	/// override, and it becomes LOW_PRIORITY or the value from static data. For example, the
	/// default -1 with a static entry of priority 50 gives 50. An override of 5 skips static data
	/// entirely, including its enabled flag.
	/// </summary>
	public bool GetPriority(VillageManager.MenuType type, ref int priority)
	{
		// Check for duplicates
		foreach (MenuBase menu in m_MenuQueue)
		{
			if (menu.m_MenuType == type)
			{
				Debug.Log("VillageMenuQueue.GetPriority() Duplicate type " + type.ToString());
				return false;
			}
		}

		// Priorities are also set in static data
		if (priority < 0)
		{
			priority = VillageMenuQueue.LOW_PRIORITY;	// Low priority by default

			// The enum name is used as the static-data ID.
			string id = type.ToString();
			if (GSStaticData<GSMenuQueuePriority>.IDExists(id))
			{
				GSMenuQueuePriority menuQueuePriority = GSStaticData<GSMenuQueuePriority>.ByID(id);

				// Check if disabled
				if (!menuQueuePriority.enabled)
				{
					Debug.Log("VillageMenuQueue.GetPriority() Disabled type " + type.ToString());
					return false;
				}

				priority = menuQueuePriority.priority;
			}
		}

		return true;
	}

	public void Add<T>(VillageManager.MenuType type, Action<T> onOpen = null
		, int overridePriority = -1) where T : GameMenu
	{
		int priority = overridePriority;
		if (!GetPriority(type, ref priority))
		{
			return;
		}

		Debug.Log("VillageMenuQueue.Add() " + type.ToString() + " with priority " + priority.ToString());
		m_MenuQueue.Add(new Menu<T>(type, priority, onOpen));
	}

	public void AddFunction(VillageManager.MenuType type, Action openFunction
		, int overridePriority = -1)
	{
		int priority = overridePriority;
		if (!GetPriority(type, ref priority))
		{
			return;
		}

		Debug.Log("VillageMenuQueue.AddFunction() " + type.ToString() + " with priority " + priority.ToString());
		m_MenuQueue.Add(new MenuFunction(type, priority, openFunction));
	}

	/// <summary>
	/// When the menu matches the expected type, it is accepted. Any other menu empties the pending
	/// queue, except the reward sequence, which may appear without discarding queued menus.
	/// </summary>
	public void MenuOpened(GameMenu menu)
	{
		if (menu.m_MenuType == m_OpeningMenuType)
		{
			Debug.Log("VillageMenuQueue.MenuOpened() Opened expected menu " + m_OpeningMenuType.ToString());
			m_OpeningMenuType = VillageManager.MenuType.Menu_None;
		}
		else
		{
			// Don't log menu reward sequence
			if (menu.m_MenuType == VillageManager.MenuType.Menu_RewardSequence)
			{
				return;
			}

			// Log unexpected menus
			if (m_MenuQueue.Count > 0)
			{
				Debug.Log("VillageMenuQueue.MenuOpened() Opened unexpected menu " + menu.m_MenuType.ToString() + " clearing queue...");
				m_MenuQueue.Clear();
			}
		}
	}

	public void Update()
	{
		// Clear queued menus if Tutorial running
		if (!IntroTutorialManager.isShowingLevelUp && IntroTutorialManager.isTutorial)
		{
			if (m_MenuQueue.Count > 0)
			{
				Debug.Log("VillageMenuQueue.Update() Clearing " + m_MenuQueue.Count.ToString() + " queued menus for a tutorial");
				m_MenuQueue.Clear();
			}
		}

		// Dont do anything if loading or a menu is open
		if (Singleton<LoadingManager>.Instance.IsLoading() || VillageManager.Instance.IsAnyMenuOpen())
		{
			return;
		}

		// Linear scan using a strict less-than, so among equal priorities the earliest added wins;
		// priorities [1000, 50, 50] pick index 1.
		int highestPriority = int.MaxValue;
		int highestPriorityIndex = -1;

		// Get the next highest priority menu to open
		for (int i = 0; i < m_MenuQueue.Count; i++)
		{
			MenuBase menu = m_MenuQueue[i];
			int priority = menu.GetPriority();
			if (priority < highestPriority)
			{
				highestPriorityIndex = i;
				highestPriority = priority;
			}
		}

		// Open the next highest priority menu
		if (highestPriorityIndex >= 0)
		{
			MenuBase menu = m_MenuQueue[highestPriorityIndex];

			Debug.Log("VillageMenuQueue.Update() Opening " + menu.m_MenuType.ToString());
			// The type is recorded before Open, so a MenuOpened call made while the menu opens
			// finds the matching type.
			m_OpeningMenuType = menu.m_MenuType;
			menu.Open();
			m_MenuQueue.RemoveAt(highestPriorityIndex);
		}
	}
}
