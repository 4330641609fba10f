// The kind of battle being played.
public enum GameMode
{
	None,
	Story,
	ChallengeEvent,
	Arena,
	Tournament,
	RaidEvent,
	DraftDungeon,
	DailyDungeon,
	Tower
}
