// The flag picker's item: its flag image, and the item picked last (one for all flag items).
public partial class GuildFlagItem
{
	public static GuildFlagItem currentFlagSelected;

	public SpriteSwapper flagImage;
}
