/*
 * Newtonsoft.Json maps each field to its server key, including the private share timestamp;
 * ShareDateTime is computed from that timestamp and left out of JSON. ToCharacter and
 * FromLocalUnit convert between this record and Character, and each returns null when the class or
 * unit is not found. UpdateFromServer refreshes an existing object in place.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ServerObjects;

// A hero that a friend or guildmate shares for others to borrow, with what the borrower sees of
// its owner.
public class SharedUnit
{
	[JsonProperty("userID")]
	public int UserID;

	[JsonProperty("username")]
	public string UserName;

	[JsonProperty("level")]
	public int UserLevel;

	[JsonProperty("vipPoints")]
	public int UserVipPoints;

	[JsonProperty("avatarID")]
	public int AvatarID;

	[JsonProperty("guildID")]
	public int GuildID;

	[JsonProperty("guildName")]
	public string GuildName;

	[JsonProperty("guildFlag")]
	public int GuildFlag;

	[JsonProperty("userType")]
	public BorrowedUnitData.UserType UserType;

	[JsonProperty("slot")]
	public int Slot;

	[JsonProperty("unitID")]
	public int UnitID;

	[JsonProperty("classID")]
	public int ClassID;

	[JsonProperty("exp")]
	public int Exp;

	[JsonProperty("rank")]
	public int Rank;

	[JsonProperty("unitKeys")]
	public Dictionary<int, int> UnitKeys;

	[JsonProperty("upgrades")]
	public UnitUpgrade Upgrades;

	/// <summary>
	/// Private but still serialized, because Newtonsoft includes non-public members marked with
	/// JsonProperty.
	/// </summary>
	[JsonProperty("shareTimestamp")]
	private long m_ShareTimestamp;

	[JsonIgnore]
	public DateTime ShareDateTime
	{
		get { return DBTimeHelper.ConvertToDateTime(m_ShareTimestamp); }
	}

	public Character ToCharacter()
	{
		GSCharacter staticCharacter = GSCharacter.ByClassID(ClassID);
		// Unlike PlayerProfile's conversion, this one passes the shared upgrades along.
		return staticCharacter != null ? Character.FromCharacter(staticCharacter, Exp, Rank, UnitID, Upgrades, UnitKeys) : null;
	}

	/// <summary>
	/// Overwrites every field except UserID and UserType, so the object keeps its identity and
	/// borrow role. Afterwards UnitKeys refers to the same dictionary as fromServer.
	/// </summary>
	public void UpdateFromServer(SharedUnit fromServer)
	{
		UserName = fromServer.UserName;
		UserLevel = fromServer.UserLevel;
		UserVipPoints = fromServer.UserVipPoints;
		AvatarID = fromServer.AvatarID;
		GuildID = fromServer.GuildID;
		GuildName = fromServer.GuildName;
		GuildFlag = fromServer.GuildFlag;
		Slot = fromServer.Slot;
		UnitID = fromServer.UnitID;
		ClassID = fromServer.ClassID;
		Exp = fromServer.Exp;
		Rank = fromServer.Rank;
		UnitKeys = fromServer.UnitKeys;
		Upgrades = fromServer.Upgrades;
		m_ShareTimestamp = fromServer.m_ShareTimestamp;
	}

	// One of the player's own heroes, shared in a slot now.
	public static SharedUnit FromLocalUnit(int unitID, BorrowedUnitData.UserType userType, int slot)
	{
		LocalUser user = BlitzHelper.currentUser;
		Character unit = null;
		// Returns null when the current user does not own unitID.
		if (!user.units.TryGetValue(unitID, out unit))
		{
			return null;
		}

		SharedUnit shared = new SharedUnit();
		shared.UserID = user.ID;
		shared.UserName = user.GetUsername();
		shared.UserLevel = user.GetLevel();
		// VIP points come from VipManager rather than from the LocalUser.
		shared.UserVipPoints = Singleton<VipManager>.Instance.VipPoints;
		shared.AvatarID = user.Stats.avatarClassID;
		shared.GuildID = user.guildId;
		// With no guild info, GuildName stays null and GuildFlag stays 0.
		if (user.guild != null && user.guild.guildInfo != null)
		{
			shared.GuildName = user.guild.guildInfo.name;
			shared.GuildFlag = user.guild.guildInfo.flag;
		}

		shared.UserType = userType;
		shared.Slot = slot;
		shared.UnitID = unitID;
		shared.ClassID = unit.classID;
		shared.Exp = unit.GetExperience();
		shared.Rank = unit.rank;
		shared.UnitKeys = unit.unitKeys;
		// Stamped with the current DB time when the object is created.
		shared.m_ShareTimestamp = DBTimeHelper.GetCurrentDBTimestamp();
		return shared;
	}
}
