/// <summary>
/// Progress count, collected flag and goal ID for one progression event goal.
/// </summary>
public class ProgressionEventGoalProgress
{
	public int progress;
	public bool collected;
	public string goalID = string.Empty;
}
