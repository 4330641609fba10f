using System.Collections.Generic;
using Newtonsoft.Json;
using ServerObjects;

// A hero of a guild member's raid team.
public class RaidEventUnitData
{
	[JsonProperty("userID")]
	public int UserID;

	[JsonProperty("unitID")]
	public int UnitID;

	public int classID;
	public int rank;
	public int exp;
	public Dictionary<int, int> unitKeys;
	public UnitUpgrade upgrades;

	// The member who owns the hero, as the team lists show them.
	[JsonProperty("userName")]
	public string UserName;

	[JsonProperty("userLevel")]
	public int UserLevel;

	[JsonProperty("avatarID")]
	public int AvatarID;

	[JsonProperty("vipPoints")]
	public int VipPoints;

	public Character ToCharacter()
	{
		GSCharacter staticCharacter = GSCharacter.ByClassID(classID);
		return staticCharacter != null ? Character.FromCharacter(staticCharacter, exp, rank, UnitID, upgrades, unitKeys) : null;
	}
}
