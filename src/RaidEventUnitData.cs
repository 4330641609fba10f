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

	public Character ToCharacter()
	{
		GSCharacter staticCharacter = GSCharacter.ByClassID(classID);
		return staticCharacter != null ? Character.FromCharacter(staticCharacter, exp, rank, UnitID, upgrades, unitKeys) : null;
	}
}
