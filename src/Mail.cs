using System.Collections.Generic;

// A letter in the player's mailbox, with what it gives when claimed.
public class Mail
{
	// The letter of the mysterious sender.
	public static readonly int MYSTERIOUS_LETTER_ID = GSProperties.ByIdAsInt("mysterious letter mail id");

	public int mailID;
	public int userMailID;
	public long readTS;
	public Dictionary<int, int> items;
	public Dictionary<int, int> currency;

	public bool IncludesItems()
	{
		return (items != null && items.Count > 0) || (currency != null && currency.Count > 0);
	}
}
