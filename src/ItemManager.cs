using System.Collections.Generic;

// The items of the signed-in user: tells the menus when they change, and keeps the summon items
// grouped for the summoner (built again when the user's item dictionary is replaced).
public static class ItemManager
{
	public delegate void itemsUpdated(Dictionary<int, int> newItems, string source);

	public static event itemsUpdated OnItemsUpdate;

	private static SummonItemsCache s_SummonItemCache;
	private static Dictionary<int, int> s_CachedItems;

	public static SummonItemsCache summonItemCache
	{
		get
		{
			Dictionary<int, int> items = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.items : null;
			if (s_SummonItemCache == null || !ReferenceEquals(items, s_CachedItems))
			{
				s_CachedItems = items;
				s_SummonItemCache = new SummonItemsCache();
			}
			return s_SummonItemCache;
		}
	}
}
