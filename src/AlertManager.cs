using System;
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;

// The badges of the menus: "new" and "action available" alerts by category, each for an id (a
// unit, a quest, a building ...) with a count. NotificationHandlers on the buttons check in and
// are told the alerts of their categories whenever those change.
public class AlertManager : MonoBehaviour
{
	public const int NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE = 1;
	public const int NOTIFICATION_ID_FOR_GUILD_JOINED = 2;

	public enum AlertType
	{
		New,
		ActionAvailable
	}

	public enum AlertCategory
	{
		Hero,
		GearUpgrade,
		Talents,
		Awaken,
		Pet,
		Achievement,
		DailyGoal,
		DailyRewards,
		DailyDungeon,
		DraftDungeon,
		Tower,
		SideQuest,
		Pvp,
		RaidEvent,
		ProgressionEvent,
		ShopEventItems,
		FeatureShop,
		VIP,
		AdViews,
		News,
		FriendRequest,
		FriendAccepted,
		FriendCoin,
		HeroShareRequestFriend,
		GuildJoined,
		GuildChatMessage,
		GuildGifts,
		GuildChest,
		SharedRewardEvent
	}

	// One alert: for an id (a unit, a quest ...), told apart from others for the same id by a
	// unique id, with the count its badge adds.
	public class Alert
	{
		public const int DEFAULT_ASSOCIATED_ID = -1;
		public const int DEFAULT_UNIQUE_ID = -1;
		public const int DEFAULT_QUANTITY = 1;

		public int m_AssociatedID;
		public int m_UniqueID;
		public int m_Quantity;

		public Alert(int associatedID, int uniqueID, int quantity)
		{
			m_AssociatedID = associatedID;
			m_UniqueID = uniqueID;
			m_Quantity = quantity;
		}
	}

	public GameObject m_NewNotificationPrefab;
	public GameObject m_ActionAvailableNotificationPrefab;

	private static AlertManager s_Instance;
	private static readonly Dictionary<AlertType, Dictionary<AlertCategory, List<Alert>>> s_Alerts = new Dictionary<AlertType, Dictionary<AlertCategory, List<Alert>>>();
	private static List<UserSideQuest> s_SideQuests;
	private static bool s_UpgradesDirty;
	private static readonly HashSet<AlertCategory> s_DirtyCategories = new HashSet<AlertCategory>();

	private readonly List<NotificationHandler> m_Handlers = new List<NotificationHandler>();

	public static AlertManager Get()
	{
		return s_Instance;
	}

	private void Awake()
	{
		s_Instance = this;
	}

	private void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}
	}

	private static List<Alert> GetAlerts(AlertType type, AlertCategory category)
	{
		Dictionary<AlertCategory, List<Alert>> byCategory;
		if (!s_Alerts.TryGetValue(type, out byCategory))
		{
			byCategory = new Dictionary<AlertCategory, List<Alert>>();
			s_Alerts.Add(type, byCategory);
		}
		List<Alert> alerts;
		if (!byCategory.TryGetValue(category, out alerts))
		{
			alerts = new List<Alert>();
			byCategory.Add(category, alerts);
		}
		return alerts;
	}

	// Sets the alert for the id and unique id to the count; a count of zero or less takes it away.
	public static void Notify(int associatedID, int uniqueID, int quantity, AlertType type, AlertCategory category)
	{
		List<Alert> alerts = GetAlerts(type, category);
		Alert current = alerts.Find(a => a.m_AssociatedID == associatedID && a.m_UniqueID == uniqueID);
		if (current != null ? current.m_Quantity == quantity : quantity <= 0)
		{
			return;
		}
		alerts.RemoveAll(a => a.m_AssociatedID == associatedID && a.m_UniqueID == uniqueID);
		if (quantity > 0)
		{
			alerts.Add(new Alert(associatedID, uniqueID, quantity));
		}
		Push(category);
	}

	public static void Notify(int associatedID, int quantity, AlertType type, AlertCategory category)
	{
		Notify(associatedID, Alert.DEFAULT_UNIQUE_ID, quantity, type, category);
	}

	public static void Notify(int associatedID, AlertType type, AlertCategory category)
	{
		Notify(associatedID, Alert.DEFAULT_UNIQUE_ID, Alert.DEFAULT_QUANTITY, type, category);
	}

	public static void Unnotify(int associatedID, AlertType type, AlertCategory category)
	{
		if (GetAlerts(type, category).RemoveAll(a => a.m_AssociatedID == associatedID) > 0)
		{
			Push(category);
		}
	}

	public void ClearNotification(int associatedID, AlertType type, AlertCategory category, bool pushUpdate)
	{
		GetAlerts(type, category).RemoveAll(a => a.m_AssociatedID == associatedID);
		if (pushUpdate)
		{
			PushNotificationUpdate(category);
		}
	}

	public void ClearNotifications(AlertType type, AlertCategory category, bool pushUpdate = false)
	{
		GetAlerts(type, category).Clear();
		if (pushUpdate)
		{
			PushNotificationUpdate(category);
		}
	}

	private static void Push(AlertCategory category)
	{
		if (s_Instance != null)
		{
			s_Instance.PushNotificationUpdate(category);
		}
	}

	// Tells each checked-in handler of the category the alerts of each type in it.
	public void PushNotificationUpdate(AlertCategory category)
	{
		foreach (NotificationHandler handler in m_Handlers.ToArray())
		{
			if (handler == null || !handler.GetAssociatedCategories().Contains(category))
			{
				continue;
			}
			foreach (AlertType type in Enum.GetValues(typeof(AlertType)))
			{
				handler.UpdateNotifications((int)type, (int)category, GetAlerts(type, category));
			}
		}
	}

	public void NotificationHandlerCheckIn(NotificationHandler handler)
	{
		if (!m_Handlers.Contains(handler))
		{
			m_Handlers.Add(handler);
		}
		foreach (AlertCategory category in handler.GetAssociatedCategories())
		{
			foreach (AlertType type in Enum.GetValues(typeof(AlertType)))
			{
				handler.UpdateNotifications((int)type, (int)category, GetAlerts(type, category));
			}
		}
	}

	public void NotificationHandlerCheckOut(NotificationHandler handler)
	{
		m_Handlers.Remove(handler);
	}

	// ---- side quests: a quest whose time is up and that is not yet collected can be collected ----

	public static void UpdateSideQuestNotifications(List<UserSideQuest> sideQuests)
	{
		s_SideQuests = sideQuests;
		RefreshSideQuests();
	}

	public static void CleanUpdateSideQuestNotifications(List<UserSideQuest> sideQuests)
	{
		GetAlerts(AlertType.ActionAvailable, AlertCategory.SideQuest).Clear();
		UpdateSideQuestNotifications(sideQuests);
	}

	private static void RefreshSideQuests()
	{
		if (s_SideQuests == null)
		{
			return;
		}
		long now = DBTimeHelper.GetCurrentDBTimestamp();
		foreach (UserSideQuest quest in s_SideQuests)
		{
			if (quest == null)
			{
				continue;
			}
			bool collectable = quest.collected == 0 && (quest.complete != 0 || quest.endTS - now <= 0);
			if (collectable)
			{
				Notify(quest.ID, AlertType.ActionAvailable, AlertCategory.SideQuest);
			}
			else
			{
				Unnotify(quest.ID, AlertType.ActionAvailable, AlertCategory.SideQuest);
			}
		}
	}

	// ---- alerts worked out again on the next frame ----

	public static void SetDirtyUpgradeNotifications()
	{
		s_UpgradesDirty = true;
	}

	public static void SetDirtyDailyHeroNotifications()
	{
		s_DirtyCategories.Add(AlertCategory.Hero);
	}

	public static void SetDirtyStoreEventNotifications()
	{
		s_DirtyCategories.Add(AlertCategory.ShopEventItems);
	}

	public static void SetDirtyEventNotifications()
	{
		s_DirtyCategories.Add(AlertCategory.ProgressionEvent);
	}

	public static void SetDirtyDraftDungeonNotifications()
	{
		s_DirtyCategories.Add(AlertCategory.DraftDungeon);
	}

	public static void SetDirtySharedUnitNotifications()
	{
		s_DirtyCategories.Add(AlertCategory.HeroShareRequestFriend);
	}

	// A hero can be upgraded when a gear slot can be upgraded or it has talent points to spend.
	private static void RefreshUpgrades()
	{
		if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.units == null)
		{
			return;
		}
		foreach (Character unit in BlitzHelper.currentUser.units.Values)
		{
			bool gear = false;
			for (int i = 1; i < GSGearUpgrade.GEAR_SLOTS.Length && !gear; i++)
			{
				gear = GearUpgradeManager.IsUpgradePossible(unit, GSGearUpgrade.GEAR_SLOTS[i]);
			}
			Notify(unit.unitID, gear ? 1 : 0, AlertType.ActionAvailable, AlertCategory.GearUpgrade);
			Notify(unit.unitID, unit.TalentPoints > 0 ? 1 : 0, AlertType.ActionAvailable, AlertCategory.Talents);
		}
	}

	private void Update()
	{
		if (s_UpgradesDirty)
		{
			s_UpgradesDirty = false;
			RefreshUpgrades();
		}
		if (s_DirtyCategories.Count > 0)
		{
			AlertCategory[] dirty = s_DirtyCategories.ToArray();
			s_DirtyCategories.Clear();
			foreach (AlertCategory category in dirty)
			{
				PushNotificationUpdate(category);
			}
		}
		RefreshSideQuests();
	}
}
