// A character as it enters a battle.
public class BattleInitChar
{
	// Whether the character fights as a boss, a raid boss or a guild titan; the battle tester
	// clears it with NONE, the same as NotBoss.
	public enum BossType
	{
		NotBoss,
		BOSS,
		RAID,
		GUILD,
		NONE = NotBoss
	}
}
