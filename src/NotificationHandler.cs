/*
 * Shows badges for "new" and "action available" alerts on a UI object, fed by an alert manager
 * that the handler checks in with at Start and out of at OnDestroy. The manager calls
 * UpdateNotifications per alert type and category, and the handler stores each total in a
 * type-by-category grid. It then sums each type across categories to decide which badge shows and
 * what number it carries. Static helpers find every handler under a GameObject, inactive ones
 * included, set its ID or categories, and ask the manager to push fresh updates for its
 * categories. ID-based handlers count only alerts whose associated ID equals their own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class NotificationHandler : MonoBehaviour
{
	/// <summary>
	/// Only ID-based handlers that list the given category take the new ID; the others keep theirs.
	/// Updates are then pushed for all of a matching handler's categories, not just the given one.
	/// </summary>
	public static void SetAssociatedID(GameObject gameObject, AlertManager.AlertCategory category, int associatedID)
	{
		var NotificationHandlerList = gameObject.GetComponentsInChildren<NotificationHandler>(true);
		foreach (var NotificationHandler in NotificationHandlerList)
		{
			if (!NotificationHandler.m_IDBasedHandler)
			{
				continue;
			}

			var isFound = false;
			for (int i = 0; i < NotificationHandler.m_AssociatedCategories.Length; i++)
			{
				// The loop keeps running after a match; once isFound is true it stays true.
				isFound = isFound || NotificationHandler.m_AssociatedCategories[i] == category;
			}

			if (!isFound)
			{
				continue;
			}

			NotificationHandler.m_AssociatedID = associatedID;

			if (AlertManager.Get() != null)
			{
				foreach (var handlerCategory in NotificationHandler.m_AssociatedCategories)
				{
					AlertManager.Get().PushNotificationUpdate(handlerCategory);
				}
			}
		}
	}

	/// <summary>
	/// Unlike the ID setters, this replaces the categories on every handler found, ID-based or not,
	/// and all of them share the same array.
	/// </summary>
	public static void SetAssociatedCategory(GameObject gameObject, AlertManager.AlertCategory[] category)
	{
		var NotificationHandlerList = gameObject.GetComponentsInChildren<NotificationHandler>(true);
		foreach (var NotificationHandler in NotificationHandlerList)
		{
			NotificationHandler.m_AssociatedCategories = category;
			if (AlertManager.Get() != null)
			{
				foreach (var handlerCategory in NotificationHandler.m_AssociatedCategories)
				{
					AlertManager.Get().PushNotificationUpdate(handlerCategory);
				}
			}
		}
	}

	/// <summary>
	/// Works like the category-filtered overload, but every ID-based handler takes the ID whatever
	/// its categories.
	/// </summary>
	public static void SetAssociatedID(GameObject gameObject, int associatedID)
	{
		var NotificationHandlerList = gameObject.GetComponentsInChildren<NotificationHandler>(true);
		foreach (var NotificationHandler in NotificationHandlerList)
		{
			if (!NotificationHandler.m_IDBasedHandler)
			{
				continue;
			}

			NotificationHandler.m_AssociatedID = associatedID;

			if (AlertManager.Get() != null)
			{
				foreach (var category in NotificationHandler.m_AssociatedCategories)
				{
					AlertManager.Get().PushNotificationUpdate(category);
				}
			}
		}
	}

	public static void HideNotificationObjects(GameObject gameObject)
	{
		// A null object is ignored.
		if (gameObject == null)
		{
			return;
		}

		var NotificationHandlerList = gameObject.GetComponentsInChildren<NotificationHandler>(true);
		foreach (var NotificationHandler in NotificationHandlerList)
		{
			NotificationHandler.HideNotificationObjects();
		}
	}
	
	public int GetAssociatedID()
	{
		return this.m_AssociatedID;
	}

	public AlertManager.AlertCategory[] GetAssociatedCategories()
	{
		return this.m_AssociatedCategories;
	}

	public void ButtonClearNewNotifications()
	{
		if (AlertManager.Get() == null)
		{
			return;
		}

		// For ID-based handlers a negative ID counts as unset.
		if (this.m_IDBasedHandler && (this.m_AssociatedID < 0))
		{
			Debug.LogError("NotificationHandler.ClearNewNotification: Failed to clear new notification because no associated id has been set.", this);
			return;
		}

		if (this.m_AssociatedCategories.Length <= 0)
		{
			Debug.LogError("NotificationHandler.ClearNewNotification: Failed to clear new notification because no associated categories have been set.", this);
			return;
		}

		// ID-based handlers clear only the New alert for their own ID in each category, while the
		// others clear all New alerts in each category.
		if (this.m_IDBasedHandler)
		{
			foreach (var category in this.m_AssociatedCategories)
			{
				AlertManager.Get().ClearNotification(this.m_AssociatedID, AlertManager.AlertType.New, category, true);
			}
		}
		else
		{
			foreach (var category in this.m_AssociatedCategories)
			{
				AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, category, true);
			}
		}
	}

	/// <summary>
	/// The indexes are the int values of AlertType and AlertCategory and address the grid that
	/// Start allocates before the handler checks in.
	/// </summary>
	public void UpdateNotifications(int notificationTypeIndex, int notificationCategoryIndex, List<AlertManager.Alert> activeNotifications)
	{
		// An ignored type leaves its stored count unchanged, so whatever was stored for it before
		// stays.
		foreach (var ignoredType in this.m_IgnoredTypes)
		{
			if (notificationTypeIndex == (int)ignoredType)
			{
				return;
			}
		}

		int counter = 0;
		foreach (var alert in activeNotifications)
		{
			// Example: given alerts for IDs 5 (quantity 2), 7 (quantity 1) and 5 (quantity 3), a
			// handler with ID 5 stores 5, and a handler that isn't ID-based stores 6.
			if (!this.m_IDBasedHandler || (this.m_AssociatedID == alert.m_AssociatedID))
			{
				counter += alert.m_Quantity;
			}
		}
		// The total overwrites the cell rather than adding to it, so each call replaces that type
		// and category's count.
		this.m_NotificationCounts[notificationTypeIndex, notificationCategoryIndex] = counter;

		DisplayNotifications();
	}

	public void HideNotificationObjects()
	{
		if (this.m_NewNotification != null)
		{
			this.m_NewNotification.SetActive(false);
		}
		if (this.m_ActionAvailableNotification != null)
		{
			this.m_ActionAvailableNotification.SetActive(false);
		}
	}

	private int GetNotificationCount(int typeIndex)
	{
		int counter = 0;
		// Sums across dimension 1, the categories: New counts of 2 and 1 in two categories give 3.
		for (int i = 0; i < this.m_NotificationCounts.GetLength(1); i++)
		{
			counter += this.m_NotificationCounts[typeIndex, i];
		}

		return counter;
	}

	private void DisplayNotifications()
	{
		var newSum = GetNotificationCount((int)AlertManager.AlertType.New);
		var actionSum = GetNotificationCount((int)AlertManager.AlertType.ActionAvailable);
		if (this.m_NewNotification != null)
		{
			this.m_NewNotification.SetActive(newSum > 0);
			// A custom badge's text is left alone; a prefab badge needs a Text child to receive
			// the sum.
			if (this.m_CustomNewNotification == null)
			{
				this.m_NewNotification.GetComponentInChildren<Text>(true).text = newSum.ToString();
			}
		}
		if (this.m_ActionAvailableNotification != null)
		{
			// The action badge shows only when action alerts exist and the New badge is either
			// hidden or absent, so New takes priority when both have counts.
			this.m_ActionAvailableNotification.SetActive(actionSum > 0 && (newSum <= 0 || this.m_NewNotification == null));
			if (this.m_CustomActionAvailableNotification == null)
			{
				this.m_ActionAvailableNotification.GetComponentInChildren<Text>(true).text = actionSum.ToString();
			}
		}
	}

	private void Awake()
	{
		// Custom badges start hidden until DisplayNotifications decides to show them.
		if (this.m_CustomNewNotification != null)
		{
			this.m_CustomNewNotification.SetActive(false);
		}
		if (this.m_CustomActionAvailableNotification != null)
		{
			this.m_CustomActionAvailableNotification.SetActive(false);
		}
	}

	// Use this for initialization
	void Start()
	{
		// The grid has one row per alert type and one column per category, sized by the number of
		// enum values, so the int casts used as indexes stay in range only if those values run
		// from 0 without gaps.
		var typeCount = Enum.GetValues(typeof(AlertManager.AlertType)).Length;
		var categoryCount = Enum.GetValues(typeof(AlertManager.AlertCategory)).Length;
		this.m_NotificationCounts = new int[typeCount, categoryCount];
		for (int i = 0; i < typeCount; i++)
		{
			for (int j = 0; j < categoryCount; j++)
			{
				this.m_NotificationCounts[i, j] = 0;
			}
		}

		// With no custom badge and an alert manager present, both prefab badges are created;
		// assigning only one custom badge leaves the other null.
		if (this.m_CustomNewNotification == null && this.m_CustomActionAvailableNotification == null && AlertManager.Get() != null)
		{
			this.m_NewNotification = UnityEngine.Object.Instantiate(AlertManager.Get().m_NewNotificationPrefab);
			var rectTransform = this.m_NewNotification.GetComponent<RectTransform>();
			// Passing false keeps the prefab's local layout, so the offset below is applied
			// relative to this object.
			this.m_NewNotification.transform.SetParent(this.transform, false);
			rectTransform.anchoredPosition += this.m_NewNotificationOffset;
			this.m_NewNotification.SetActive(false);

			this.m_ActionAvailableNotification = UnityEngine.Object.Instantiate(AlertManager.Get().m_ActionAvailableNotificationPrefab);
			rectTransform = this.m_ActionAvailableNotification.GetComponent<RectTransform>();
			this.m_ActionAvailableNotification.transform.SetParent(this.transform, false);
			rectTransform.anchoredPosition += this.m_NewNotificationOffset;
			this.m_ActionAvailableNotification.SetActive(false);
		}
		else
		{
			this.m_NewNotification = this.m_CustomNewNotification;
			this.m_ActionAvailableNotification = this.m_CustomActionAvailableNotification;
		}

		if (AlertManager.Get() != null)
		{
			// Check-in comes last, after the grid and badges are set up, because later updates
			// index the grid and touch the badges.
			AlertManager.Get().NotificationHandlerCheckIn(this);
		}
	}

	void OnDestroy()
	{
		if (AlertManager.Get() != null)
		{
			AlertManager.Get().NotificationHandlerCheckOut(this);
		}
	}
}
