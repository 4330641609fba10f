// The shop's tabs; the numbers are the tab ids of the store items (GSStoreItems.tabID).
public partial class menu_Shop
{
	public enum StoreCategory
	{
		deals = 1,
		packs = 2,
		currencies = 3,
		keys = 4,
		vip = 5,
	}
}
