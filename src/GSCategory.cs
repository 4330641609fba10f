// Item category numbers of the game data (GSItem.category).
public static class GSCategory
{
	public const int ACCESSORY = 5;
	public const int CURRENCY = 10;
	public const int MULTIPURPOSE = (int)ItemCategory.MultipurposeItem;
}
