// A character as it enters a battle.
public class BattleInitChar
{
	public enum BossType
	{
		NotBoss,
		Boss,
		RaidBoss,
		GuildTitan
	}
}
