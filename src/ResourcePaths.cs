// Where prefabs and images are loaded from: the shared list item prefabs with Resources.Load (each
// under its own class name), and the prefixes of item and currency images and item prefabs, which
// are found by the item's own image name as the other callers of SpriteSwapper and Resources do.
public static class ResourcePaths
{
	public const string LISTITEM_UNIT_RESOURCES_PATH = "listItem_Unit";
	public const string LISTITEM_DAILYQUEST_RESOURCES_PATH = "listItem_DailyQuest";
	public const string LISTITEM_PETEGGS_RESOURCES_PATH = "expandListItem_PetEggs";
	public const string PATH_ITEM_AND_CURRENCY = "";
	public const string PATH_ITEM_ICONS = "";
	public const string PATH_ITEM_PREFABS = "";
}
