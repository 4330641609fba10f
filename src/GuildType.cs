// Who may join a guild (GuildInfo.guildType): anyone (Open), or only on a request that the guild
// accepts (Private). The values follow menu_GuildHub's guildTypes list.
public enum GuildType
{
	Open = 0,
	Private = 1,
}
