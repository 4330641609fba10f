using System.Collections.Generic;
using ServerObjects;

/// <summary>
/// What the last battle earned, gathered from the server's answers at battle end for the reward
/// screens: items, currency, pets, the experience of each unit and the class friendship gained.
/// </summary>
public static class BattleOverData
{
	public static int battleID;
	public static Dictionary<int, int> unitExpGained;
	public static Dictionary<int, Dictionary<int, int>> classFriendshipGained;
	public static Dictionary<int, int> itemsGained;
	public static currAddedObj[] currencyGained;
	public static List<Pet> petsAdded;

	public static void AddRewardsFromResponse(ServerObj_Response response)
	{
		if (response == null)
		{
			return;
		}

		battleID = BattleInitData.GetBattleID();

		if (response.itemsAdded != null)
		{
			if (itemsGained == null)
			{
				itemsGained = new Dictionary<int, int>();
			}
			foreach (itemsAddedObj item in response.itemsAdded)
			{
				int amount;
				itemsGained.TryGetValue(item.itemID, out amount);
				itemsGained[item.itemID] = amount + item.quantity;
			}
		}

		if (response.curAdded != null)
		{
			List<currAddedObj> currency = currencyGained != null ? new List<currAddedObj>(currencyGained) : new List<currAddedObj>();
			currency.AddRange(response.curAdded);
			currencyGained = currency.ToArray();
		}

		if (response.petAdded != null)
		{
			if (petsAdded == null)
			{
				petsAdded = new List<Pet>();
			}
			petsAdded.AddRange(response.petAdded);
		}
	}

	// The part of an item's amount that came from bonuses. The server's answer lists each reward
	// as one amount, with no bonus part split out, so none of it is counted as bonus.
	public static int GetBonusItemAmount(int itemID)
	{
		return 0;
	}

	// The part of a currency's amount that came from bonuses; see GetBonusItemAmount.
	public static int GetBonusCurrencyAmount(int currencyType)
	{
		return 0;
	}

	public static void Clear()
	{
		battleID = 0;
		unitExpGained = null;
		classFriendshipGained = null;
		itemsGained = null;
		currencyGained = null;
		petsAdded = null;
	}
}
