/*
 * Queued menu entry that stores a menu type, priority and open callback, and on Open asks the
 * VillageManager singleton to open a menu of type T.
 */
#define NDEBUG
using System;
using UnityEngine;

public partial class VillageMenuQueue
{
	public partial class Menu<T> : MenuBase where T : GameMenu
	{

		public Menu(VillageManager.MenuType type, int priority, Action<T> onOpen = null)
		{
			this.m_MenuType = type;
			this.m_OnOpen = onOpen;
			this.m_Priority = priority;
		}

		public override void Open ()
		{
			VillageManager.Instance.OpenMenu<T>(this.m_MenuType, this.m_OnOpen);
		}
	};
}
