// The order in which the village opens queued menus, by menu type.
[System.Serializable]
public class GSMenuQueuePriority : GSStaticData<GSMenuQueuePriority>
{
	public bool enabled = true;
	public int priority;

	public static int ChallengeEventWithUncollectedRewardsPriority
	{
		get
		{
			const string id = "ChallengeEventWithUncollectedRewards";
			return IDExists(id) ? ByID(id).priority : 0;
		}
	}
}
