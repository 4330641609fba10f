using System.Collections.Generic;

[System.Serializable]
public class GSStoreEvent : GSEvent<GSStoreEvent>
{
	public menu_Shop.StoreCategory storeCategory;
	public int storeItemID;
	public string shopButtonOverride;
	// 1: the offer renews every day.
	public int daily;

	public static List<StoreEvent> GetSchedulablesForCurrentDate()
	{
		return GSSchedule.GetSchedulablesForCurrentDate<StoreEvent>();
	}
}
