// Where the battle loop stands.
public partial class BattleManager
{
	public enum BattleState
	{
		INITIALIZING,
		TRANSITION,
		PLAYER_SKILL_SELECTION,
		CPU_SKILL_SELECTION,
		ACTION_IN_PROGRESS,
		ACTION_DONE
	}
}
