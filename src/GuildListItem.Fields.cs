using UnityEngine.UI;

// A guild row's scene references and the guild it shows.
public partial class GuildListItem
{
	public SpriteSwapper guildIcon;
	public Text guildName;
	public Text guildLevelText;
	public Text guildMemberCountText;
	public SpriteSwapper property;
	public Text guildType;
	public Text guildOpen;

	private Guild guild;
}
