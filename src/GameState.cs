// Where the game is: none yet, the village, or a battle.
public enum GameState
{
	None,
	Village,
	Battle
}
