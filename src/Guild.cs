using System.Collections.Generic;
using ServerObjects;

// The player's view of a guild: its info from the server and its members.
public class Guild
{
	// The ranks that lead up the guild, lowest first.
	private static readonly GuildRank[] s_RankLadder = { GuildRank.Goblin, GuildRank.Officer, GuildRank.ViceLeader, GuildRank.GuildLeader };

	public GuildInfo guildInfo = new GuildInfo();

	// Null until the members are fetched (menu_GuildMembers fetches them when null).
	private List<GuildMember> m_Members;

	public List<GuildMember> Members
	{
		get { return m_Members; }
	}

	public GSCharacter Titan
	{
		get { return guildInfo != null && guildInfo.guildTitanID != 0 ? GSCharacter.ByClassID(guildInfo.guildTitanID) : null; }
	}

	// The guild has moved on to another titan.
	public void RefreshTitanData(int titanID)
	{
		guildInfo.guildTitanID = titanID;
	}

	public void PopulateFromGuildInfo(GuildInfo info)
	{
		guildInfo = info;
		if (info != null && info.guildMembers != null)
		{
			SetMembers(info.guildMembers, info.guildID);
		}
	}

	public void SetMembers(List<GuildMemberEntry> entries, int guildID)
	{
		m_Members = new List<GuildMember>();
		if (entries == null)
		{
			return;
		}

		foreach (GuildMemberEntry entry in entries)
		{
			GuildMember member = new GuildMember(entry);
			member.guildID = guildID;
			m_Members.Add(member);
		}
	}

	public GuildMember GetGuildMemberByID(int playerID)
	{
		return m_Members != null ? m_Members.Find(member => member.PlayerID == playerID) : null;
	}

	public void RemoveGuildMemberByID(int playerID)
	{
		if (m_Members != null)
		{
			m_Members.RemoveAll(member => member.PlayerID == playerID);
		}
	}

	public void UpdateMemberRank(int playerID, int rank)
	{
		GuildMember member = GetGuildMemberByID(playerID);
		if (member != null)
		{
			member.MemberRank = (GuildRank)rank;
		}
	}

	public static GuildRank GetNextHigherRank(GuildRank rank)
	{
		foreach (GuildRank step in s_RankLadder)
		{
			if (step > rank)
			{
				return step;
			}
		}

		return GuildRank.GuildLeader;
	}

	public static GuildRank GetNextLowerRank(GuildRank rank)
	{
		for (int i = s_RankLadder.Length - 1; i >= 0; i--)
		{
			if (s_RankLadder[i] < rank)
			{
				return s_RankLadder[i];
			}
		}

		return GuildRank.Goblin;
	}

	public static string GetRankNameForRank(int rank)
	{
		return menu_Guild.GetRankStringForRank((GuildRank)rank);
	}
}
