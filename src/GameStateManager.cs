/// <summary>
/// Holds the current game state in one static field; leaving the Village state stops the
/// post-battle clear transition before the new state is stored.
/// </summary>
public static class GameStateManager
{
	static GameState s_GameState = GameState.None;

	public static GameState GetGameState()
	{
		return s_GameState;
	}

	public static void Reset()
	{
		SetGameState(GameState.None);
	}

	public static void SetGameState(GameState state)
	{
		var prevState = s_GameState;
		switch (prevState)
		{
			case GameState.Village:
                Singleton<PostBattleClearManager>.Instance.StopTransition();
                break;
		}

		s_GameState = state;
	}

}
