using System.Collections.Generic;

// The three heroes the shop offers today and how many of each the player bought.
public class DailyShopHero
{
	public int classID1;
	public int classID2;
	public int classID3;
	public long resetTS;
	public Dictionary<int, int> bought = new Dictionary<int, int>();

	public int GetBoughtQ(int classID)
	{
		int quantity = 0;
		if (bought != null)
		{
			bought.TryGetValue(classID, out quantity);
		}

		return quantity;
	}
}
