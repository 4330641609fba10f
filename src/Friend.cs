/*
 * Holds one friend's data, filled from JSON through the private fields' JsonProperty names and
 * exposed read-only through properties marked JsonIgnore, so each value is serialized once under
 * its field name. Coin flags can be cleared locally, UpdateFromServer copies a fresh server copy
 * over them, and FromGuildMember builds an entry from a guild member.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class Friend
{
	[JsonIgnore]
	public int UserID
	{
		get
		{
			return this.m_UserID;
		}
	}

	[JsonIgnore]
	public string UserName
	{
		get
		{
			// An empty or null stored name yields the localized unknown-user text; any other name
			// is decoded before display.
			return (!string.IsNullOrEmpty(this.m_Username)) ? GameUtil.DecodeNonAsciiString(this.m_Username) : I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
		}
	}

	[JsonIgnore]
	public int UserLevel
	{
		get
		{
			return this.m_UserLevel;
		}
	}

	[JsonIgnore]
	public DateTime LastActiveTime
	{
		get
		{
			return DBTimeHelper.ConvertToDateTime(this.m_LastActiveTimestamp);
		}
	}

	[JsonIgnore]
	public int AvatarID
	{
		get
		{
			return this.m_AvatarID;
		}
	}

	[JsonIgnore]
	public int GuildID
	{
		get
		{
			return this.m_GuildID;
		}
	}

	[JsonIgnore]
	public string GuildName
	{
		get
		{
			return this.m_GuildName;
		}
	}

	[JsonIgnore]
	public int GuildFlag
	{
		get
		{
			return this.m_GuildFlag;
		}
	}

	[JsonIgnore]
	public int VipPoints
	{
		get
		{
			return this.m_VipPoints;
		}
	}

	[JsonIgnore]
	public TimeSpan TimeSinceFriends
	{
		get
		{
			// The stored count is whole seconds, so 90 becomes a TimeSpan of one minute thirty
			// seconds.
			return TimeSpan.FromSeconds((double)this.m_ElapsedSecondsSinceFriends);
		}
	}

	public bool CoinCollectedThisSession()
	{
		// Per-session collection state lives in the FriendManager singleton, apart from the
		// server-sent collectable flag below.
		return Singleton<FriendManager>.Instance.HasCollectedCoinThisSession(this.m_UserID);
	}

	public bool CanCollectFriendCoin()
	{
		return this.m_FriendCoinCollectable;
	}

	public bool CanSendFriendCoin()
	{
		return this.m_FriendCoinSendable;
	}

	/// <summary>
	/// Changes only this local copy; the next UpdateFromServer replaces it with the server's value.
	/// </summary>
	public void SetCoinCollected()
	{
		this.m_FriendCoinCollectable = false;
	}

	public void SetCoinSent()
	{
		this.m_FriendCoinSendable = false;
	}

	public static Friend FromGuildMember(GuildMember guildMember)
	{
		// Guild fields come from the current user, not the member. Elapsed seconds and both coin
		// flags keep their defaults of zero and false.
		return new Friend
		{
			m_UserID = guildMember.PlayerID,
			m_Username = guildMember.Username,
			m_UserLevel = guildMember.Level,
			m_LastActiveTimestamp = (int)guildMember.lastActiveTime,
			m_AvatarID = guildMember.avatarId,
			m_GuildID = BlitzHelper.currentUser.guildId,
			m_GuildName = BlitzHelper.currentUser.guild.guildInfo.name,
			m_GuildFlag = BlitzHelper.currentUser.guild.guildInfo.flag,
			m_VipPoints = guildMember.vipPoints
		};
	}

	/// <summary>
	/// User ID and elapsed seconds are not copied, so the entry keeps its own values for both.
	/// </summary>
	public void UpdateFromServer(Friend fromServer)
	{
		this.m_Username = fromServer.m_Username;
		this.m_UserLevel = fromServer.m_UserLevel;
		this.m_LastActiveTimestamp = fromServer.m_LastActiveTimestamp;
		this.m_AvatarID = fromServer.m_AvatarID;
		this.m_GuildID = fromServer.m_GuildID;
		this.m_GuildName = fromServer.m_GuildName;
		this.m_GuildFlag = fromServer.m_GuildFlag;
		this.m_VipPoints = fromServer.m_VipPoints;
		this.m_FriendCoinCollectable = fromServer.m_FriendCoinCollectable;
		this.m_FriendCoinSendable = fromServer.m_FriendCoinSendable;
	}

	[JsonProperty("userID")]
	private int m_UserID;

	[JsonProperty("username")]
	private string m_Username = string.Empty;

	[JsonProperty("level")]
	private int m_UserLevel;

	[JsonProperty("lastActiveTS")]
	private int m_LastActiveTimestamp;

	[JsonProperty("avatarClassID")]
	private int m_AvatarID;

	[JsonProperty("guildId")]
	private int m_GuildID;

	[JsonProperty("guildName")]
	private string m_GuildName = string.Empty;

	[JsonProperty("guildFlag")]
	private int m_GuildFlag;

	[JsonProperty("vipPoints")]
	private int m_VipPoints;

	[JsonProperty("elapsedSecsSinceFriends")]
	private int m_ElapsedSecondsSinceFriends;

	[JsonProperty("collectable")]
	private bool m_FriendCoinCollectable;

	[JsonProperty("sendable")]
	private bool m_FriendCoinSendable;
}
