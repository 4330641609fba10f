/// <summary>
/// One goal of a progression event, by index: the count it needs and the reward it gives and shows.
/// </summary>
[System.Serializable]
public class GSProgressionEventGoal : GSStaticData<GSProgressionEventGoal>
{
	public string progressionEventID;
	public int goalIndex;
	public string goalType;
	public int requiredCount;
	public int rewardItemID;
	public string rewardTooltipID;
	public string rewardIcon;
	public string backgroundOverrideSprite;
}
