/*
 * Extra values of an item, grouped by item_id in a static cache that is built lazily and dropped
 * by OnClearStaticCache.
 */
using System.Collections.Generic;

[System.Serializable]
public class GSItemAttributes : GSStaticData<GSItemAttributes>
{
	public int item_id;
	public int val1;
	public int val2;
	public int val3;
	public string stringValA;

	private static Dictionary<int, List<GSItemAttributes>> s_ByItemId = null;

	public static List<GSItemAttributes> ByItemId(int itemID)
	{
		if (s_ByItemId == null)
		{
			s_ByItemId = new Dictionary<int, List<GSItemAttributes>>();

			if (data != null)
			{
				foreach (GSItemAttributes attributes in data.Values)
				{
					List<GSItemAttributes> itemAttributes = null;
					if (!s_ByItemId.TryGetValue(attributes.item_id, out itemAttributes))
					{
						itemAttributes = new List<GSItemAttributes>();
						s_ByItemId[attributes.item_id] = itemAttributes;
					}

					// An item may have several rows, and they keep their data order.
					itemAttributes.Add(attributes);
				}
			}
		}

		List<GSItemAttributes> found = null;
		// Returns the cached list itself, so callers must not modify it. Unknown items get a new
		// empty list.
		return s_ByItemId.TryGetValue(itemID, out found) ? found : new List<GSItemAttributes>();
	}

	protected override void OnClearStaticCache()
	{
		s_ByItemId = null;
	}
}
