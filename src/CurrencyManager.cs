using System.Collections.Generic;

// The player's currencies (BlitzHelper.currentUser.currency): reads them, takes the new totals that a
// server response gives, and tells the listeners how the crowns and coins changed.
public static class CurrencyManager
{
	public delegate void currencyUpdated(long crownChange, long coinChange, string source);
	public static event currencyUpdated OnCurrencyUpdate;

	public static long getCurrency(int type)
	{
		if (BlitzHelper.currentUser == null)
		{
			return 0;
		}
		long amount;
		BlitzHelper.currentUser.currency.TryGetValue(type, out amount);
		return amount;
	}

	public static long getCurrency(LocalUser.CurrencyEnum type)
	{
		return getCurrency((int)type);
	}

	public static long getCurrency(LocalUser.UserResoureType type)
	{
		return getCurrency((int)type);
	}

	// Sets the totals of the currencies in newCurrency; context names what changed them.
	public static void updateCurrency(Dictionary<int, long> newCurrency, string context)
	{
		if (BlitzHelper.currentUser == null || newCurrency == null)
		{
			return;
		}
		long crowns = getCurrency(LocalUser.CurrencyEnum.crowns);
		long coins = getCurrency(LocalUser.CurrencyEnum.coins);

		Dictionary<int, long> currency = BlitzHelper.currentUser.currency;
		if (newCurrency != currency)
		{
			foreach (KeyValuePair<int, long> entry in newCurrency)
			{
				currency[entry.Key] = entry.Value;
			}
		}

		if (OnCurrencyUpdate != null)
		{
			OnCurrencyUpdate(getCurrency(LocalUser.CurrencyEnum.crowns) - crowns, getCurrency(LocalUser.CurrencyEnum.coins) - coins, context);
		}
	}
}
