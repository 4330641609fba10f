using System.Collections.Generic;

// The player's items (BlitzHelper.currentUser.items): tells the listeners when they change, and keeps
// the summon items grouped for the summoner.
public static class ItemManager
{
	public delegate void itemsUpdated(Dictionary<int, int> newItems, string source);
	public static event itemsUpdated OnItemsUpdate;

	public static SummonItemsCache summonItemCache = new SummonItemsCache();

	// The player's items have changed (source names what changed them).
	public static void ItemsChanged(string source)
	{
		if (BlitzHelper.currentUser != null)
		{
			summonItemCache.UpdateItems(BlitzHelper.currentUser.items);
		}
		if (OnItemsUpdate != null && BlitzHelper.currentUser != null)
		{
			OnItemsUpdate(BlitzHelper.currentUser.items, source);
		}
	}
}
