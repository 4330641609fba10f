using System.Collections.Generic;

// Keeps the player's currency balances (the currency dictionary of the signed-in user, keyed by
// currency id) and tells the menus when crowns or coins change.
public static class CurrencyManager
{
	public delegate void currencyUpdated(long crownChange, long coinChange, string source);

	public static event currencyUpdated OnCurrencyUpdate;

	private static long s_LastCrowns;
	private static long s_LastCoins;

	public static long getCurrency(int currencyID)
	{
		long amount = 0;
		if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.currency != null)
		{
			BlitzHelper.currentUser.currency.TryGetValue(currencyID, out amount);
		}
		return amount;
	}

	public static long getCurrency(LocalUser.CurrencyEnum currency)
	{
		return getCurrency((int)currency);
	}

	public static long getCurrency(LocalUser.UserResoureType currency)
	{
		return getCurrency((int)currency);
	}

	// Takes the new balances as the user's own and reports the change of crowns and coins since
	// the last update.
	public static void updateCurrency(Dictionary<int, long> currency, string context)
	{
		if (currency == null || BlitzHelper.currentUser == null)
		{
			return;
		}
		if (!ReferenceEquals(currency, BlitzHelper.currentUser.currency))
		{
			BlitzHelper.currentUser.currency = new Dictionary<int, long>(currency);
		}
		long crowns = getCurrency(LocalUser.CurrencyEnum.crowns);
		long coins = getCurrency(LocalUser.CurrencyEnum.coins);
		long crownChange = crowns - s_LastCrowns;
		long coinChange = coins - s_LastCoins;
		s_LastCrowns = crowns;
		s_LastCoins = coins;
		if (OnCurrencyUpdate != null)
		{
			OnCurrencyUpdate(crownChange, coinChange, context);
		}
	}
}
