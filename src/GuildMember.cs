/*
 * A guild member built from the server's GuildMemberEntry, copying its fields and casting the rank
 * number to GuildRank.
 */
using ServerObjects;

public class GuildMember
{
	public int PlayerID;
	public string Username;
	public int guildID;
	public GuildRank MemberRank;
	public int Level;
	public int vipPoints;
	public int avatarId;
	public int guildPointsDonated;
	public int trophies;
	public long eventScore;
	public long lastActiveTime;

	public GuildMember(GuildMemberEntry entry)
	{
		PlayerID = entry.userID;
		Username = entry.username;
		guildID = entry.guildID;
		MemberRank = (GuildRank)entry.rank;
		Level = entry.level;
		vipPoints = entry.vipPoints;
		avatarId = entry.avatarClassID;
		guildPointsDonated = entry.guildPointsDonated;
		trophies = entry.trophies;
		eventScore = entry.eventScore;
		// The entry gives time since last activity; subtracting it from the current DB timestamp
		// gives an absolute time, e.g. 1000 minus 300 gives 700.
		lastActiveTime = DBTimeHelper.GetCurrentDBTimestamp() - entry.timeSinceActive;
	}
}
