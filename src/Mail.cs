using System.Collections.Generic;
using ServerObjects;

// A letter in the player's mailbox, with what it gives when claimed.
public class Mail
{
	// The letter of the mysterious sender.
	public static readonly int MYSTERIOUS_LETTER_ID = GSProperties.ByIdAsInt("mysterious letter mail id");

	public int mailID;
	public int userMailID;
	public long readTS;
	// The letter's header and text, in the language that the mail was asked for.
	public string localizedHead;
	public string localizedBody;
	// Set on the letters of mail.getMailEx: their rewards are claimed (mail.claimRewards) rather
	// than the letter only marked read.
	public bool isMailEx;
	public List<itemsAddedObj> items;
	// Amounts keyed by LocalUser.CurrencyEnum.
	public Dictionary<int, int> currencies;
	public int trophies;
	public int exp;

	public bool IncludesItems()
	{
		return (items != null && items.Count > 0) || (currencies != null && currencies.Count > 0) || trophies > 0 || exp > 0;
	}
}
