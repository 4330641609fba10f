/*
 * Shop item rows, ordered within a tab by order and tied to an in-app purchase by IAPID and, for
 * event offers, to a GSStoreEventItem. Visibility and time left come from that link.
 * storeEventItem finds the event item by this row's numeric ID. storeEvent then looks among
 * today's schedulables for the running store event of that item's event. isVisible and GetTimeLeft
 * both depend on storeEvent, and all of these rescan the data on every read.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSStoreItems : GSStaticData<GSStoreItems>
{
	public string name;
	public int tabID;
	public int order;
	public int IAPID;
	public int craftingID;
	public string mpNameID;
	public string displayName;
	public string desc;
	public string bannerText;
	public int descQuantity;
	public int limit;
	public string image;
	public string frontImage;
	public string bgColor;
	public string previewBGColor;
	public int reqKey;
	public int hideKey;
	public int hideStoreItemID;
	public int vipLevelRequired;
	public bool visible = true;
	public bool useTextDescriptionPopup;
	public bool villagePopupAllowed = true;
	public int villagePopupReqKey;
	public string tooltipHeaderID;
	public string tooltipBodyID;

	[JsonIgnore]
	public int ID
	{
		get
		{
			int value = 0;
			// The row id parsed as an int; an id that is not a number gives 0.
			int.TryParse(id, out value);
			return value;
		}
	}

	[JsonIgnore]
	public string localizedDisplayName
	{
		get { return LocUtil.Localize(displayName); }
	}

	[JsonIgnore]
	public string localizedDescription
	{
		get { return LocUtil.Localize(desc); }
	}

	[JsonIgnore]
	public string localizedBannerText
	{
		// A null or empty banner id gives an empty string and is not localized.
		get { return string.IsNullOrEmpty(bannerText) ? string.Empty : LocUtil.Localize(bannerText); }
	}

	[JsonIgnore]
	public GSStoreEventItem storeEventItem
	{
		get
		{
			if (GSStaticData<GSStoreEventItem>.data == null)
			{
				return null;
			}

			foreach (GSStoreEventItem eventItem in GSStaticData<GSStoreEventItem>.data.Values)
			{
				// When several event items name this item, the first one found wins.
				if (eventItem.storeItemID == ID)
				{
					return eventItem;
				}
			}

			return null;
		}
	}

	[JsonIgnore]
	public bool isStoreEventItem
	{
		get { return storeEventItem != null; }
	}

	// The running store event that offers this item.
	[JsonIgnore]
	public StoreEvent storeEvent
	{
		get
		{
			GSStoreEventItem eventItem = storeEventItem;
			if (eventItem == null)
			{
				return null;
			}

			foreach (StoreEvent storeEvent in GSStoreEvent.GetSchedulablesForCurrentDate())
			{
				// Only an event in its main phase counts; one scheduled for today but not running
				// gives null.
				if (storeEvent.id == eventItem.storeEventID && storeEvent.schedule.state == ScheduleState.MainPhase)
				{
					return storeEvent;
				}
			}

			return null;
		}
	}

	// An event item shows only while its event runs.
	[JsonIgnore]
	public bool isVisible
	{
		// For a store event item the visible flag is not read at all.
		get { return isStoreEventItem ? storeEvent != null : visible; }
	}

	public bool IsVipRequirementMet()
	{
		// Met when the current VIP tier is at least the required one, so a requirement of 0 is met
		// by any tier of 0 or more.
		return Singleton<VipManager>.Instance.GetCurrentTierLevel() >= vipLevelRequired;
	}

	public string GetTooltipHeaderID()
	{
		return tooltipHeaderID;
	}

	public string GetTooltipBodyID()
	{
		return tooltipBodyID;
	}

	// Seconds until the item's event ends; 0 without an event.
	public float GetTimeLeft()
	{
		StoreEvent storeEvent = this.storeEvent;
		if (storeEvent == null)
		{
			return 0f;
		}

		return (float)(storeEvent.schedule.end - DBTimeHelper.GetCurrentDBDateTime()).TotalSeconds;
	}

	public void GetIAPData(out GSIAPDataIOS iosData, out GSIAPDataAndroid androidData)
	{
		// An IAPID of 0 or less means no purchase, and both outputs are then null.
		iosData = IAPID > 0 ? DB.StoreDB.GetIOSIAP(IAPID) : null;
		androidData = IAPID > 0 ? DB.StoreDB.GetAndroidIAP(IAPID) : null;
	}

	public static GSStoreItems ByIAPId(int iapID)
	{
		if (data == null)
		{
			return null;
		}

		foreach (GSStoreItems item in data.Values)
		{
			// The first item with that IAP id in the data's order.
			if (item.IAPID == iapID)
			{
				return item;
			}
		}

		return null;
	}

	public static List<GSStoreItems> ByTabId(int tabID)
	{
		List<GSStoreItems> items = new List<GSStoreItems>();
		if (data != null)
		{
			foreach (GSStoreItems item in data.Values)
			{
				if (item.tabID == tabID)
				{
					items.Add(item);
				}
			}
		}

		// Sorted by order for display within the tab.
		items.Sort((x, y) => x.order.CompareTo(y.order));
		return items;
	}
}
