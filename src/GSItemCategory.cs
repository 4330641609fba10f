// Item category numbers of the game data (GSItem.category).
public static class GSItemCategory
{
	public const int SummonKeys = (int)ItemCategory.SummonKey;
}
