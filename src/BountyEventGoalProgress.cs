/// <summary>
/// Per-goal kill count and reward state; any positive collected means collected.
/// </summary>
public class BountyEventGoalProgress
{
	public int kills;
	public int collected;
	public int ID = -1;
	public string eventID = Core.Str.EMPTY;
	public string goalID = Core.Str.EMPTY;

	public bool IsGoalRewardCollected()
	{
		return this.collected > 0;
	}
}
