// What the guild hub opens for: looking through guilds, searching, making one, or editing one's own.
public partial class menu_GuildHub
{
	public enum GuildHubType
	{
		Browse,
		Search,
		Create,
		Edit
	}
}
