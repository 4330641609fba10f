/// <summary>
/// One player's row in a brawl ranking: identity, level, rank, trophies and guild.
/// </summary>
public class BrawlUser
{
	public int userID;
	public string username;
	public int level;
	public int avatarId;
	public int vipPoints;
	public int rank;
	public int trophies;
	public string guildname;
	public int guildFlag;
}
