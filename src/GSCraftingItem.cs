using System.Collections.Generic;

// One result of a crafting recipe: the item, how many (min to max) and its chance.
[System.Serializable]
public class GSCraftingItem : GSStaticData<GSCraftingItem>
{
	public int craftingID;
	public int itemID;
	public int min = 1;
	public int max = 1;
	public float chance = 1f;

	public static List<GSCraftingItem> ByCraftingId(int craftingID)
	{
		List<GSCraftingItem> items = new List<GSCraftingItem>();
		if (data != null)
		{
			foreach (GSCraftingItem item in data.Values)
			{
				if (item.craftingID == craftingID)
				{
					items.Add(item);
				}
			}
		}

		return items;
	}
}
