// The music and sound states the audio follows, and the ground under the characters' feet.
public partial class AudioManager
{
	public enum GameState
	{
		STOP,
		TEST,
		INTRO,
		INTRO_BATTLE,
		VILLAGE,
		VILLAGE_MAP,
		VILLAGE_SUMMONER,
		BATTLE,
		BATTLE_WON,
		BATTLE_LOST,
		BATTLE_FLEE,
		VICTORYJINGLE,
		LOSSJINGLE
	}

	public enum GroundType
	{
		HARD,
		DIRT
	}
}
