/*
 * Pairs a static store event definition with its schedule so it can be shown as a schedulable
 * badge. Clicking acts only during the main phase, opening either the event's store item or its
 * store category, and the badge shows while any of the event's items is visible in the store.
 * Notification hooks are empty, and the explicit interface members forward to inherited values.
 */
using UnityEngine;

public class StoreEvent : GSStoreEvent, ISchedulable
{
//ISchedulable
	public GSSchedule schedule {get;set;}

	public static StoreEvent FromStatic(string id, GSSchedule schedule)
	{
		// Copies the static definition's fields into a new instance and attaches the given
		// schedule.
		var staticEvent = GSStaticData<GSStoreEvent>.ByID(id);
		return new StoreEvent()
		{
			id = staticEvent.id,
			storeCategory = staticEvent.storeCategory,
			storeItemID = staticEvent.storeItemID,
			shopButtonOverride = staticEvent.shopButtonOverride,
			daily = staticEvent.daily,
			schedule = schedule
		};
	}

	public void BadgeClicked()
	{
		switch(schedule.state)
		{
		case ScheduleState.PrePhase:
			break;
		case ScheduleState.MainPhase:
			// A positive storeItemID targets one item; zero or less falls back to the shop
			// category page.
			if(storeItemID > 0)
			{
				OpenStoreEventMenu(this);
			}
			else
			{
				VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, delegate(menu_Shop aMenu)
				{
					aMenu.Setup(storeCategory, false, false, LocalUser.UserResoureType.none);
				});
			}
			break;
		case ScheduleState.PostPhase:
			break;
		default:
			break;
		}
	}

	public bool BadgeVisible()
	{
		// With no items the badge stays hidden.
		foreach(var item in this.items)
		{
			var storeItem = DB.StoreDB.GetStoreItemFaster(item.storeItemID);
			if(storeItem != null && DB.StoreDB.IsItemVisible(storeItem))
			{
				return true;
			}
		}

		return false;
	}

	#region Based on listItem_EventBadge code

	void OpenStoreEventMenu(StoreEvent storeEvent)
	{
		var storeItem = DB.StoreDB.GetStoreItem(storeEvent.storeItemID);
		// An unknown store item ID is logged and the menu stays closed.
		if(storeItem == null) 
		{
			Debug.LogError("listItem_TrackerBadge.OpenStoreEventMenu: Store event with id \"" + storeEvent.id + "\" has an invalid store item id \"" + storeEvent.storeItemID + "\".");
			return;
		}
        DB.StoreDB.OpenStoreMenu(storeItem);
	}

	public void UpdateNotifications()
	{
		// no notifications for Store Events
	}

	public void MarkSeen()
	{
		// no notifications for Store Events
	}

	public void CreatePhaseMessage()
	{
		// no notifications for Store Events
	}

	#endregion

	#region ISchedulable Conformance

	string ISchedulable.Title { get { return Title; } }
	string ISchedulable.Desc { get { return Desc; } }
	string ISchedulable.ActionButtonImage { get { return ActionButtonImage; } }
	string ISchedulable.InfoTooltipID { get { return InfoTooltipID; } }
	string ISchedulable.RulesTitleText { get { return RulesTitleText; } }
	string ISchedulable.RulesTooltipHeaderText { get { return RulesTooltipHeaderText; } }
	string ISchedulable.RulesTooltipInfoText { get { return RulesTooltipInfoText; } }

	#endregion
}
