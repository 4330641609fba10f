using ServerObjects;

// DailyRewardsManager's fields (the methods are in DailyRewardsManager.cs).
public partial class DailyRewardsManager
{
	// The last daily rewards answer; s_CachedResponse is the one handed out to the menus.
	private static ServerObj_Response s_DailyRewardsResponse;
	private static ServerObj_Response s_CachedResponse;
	// The rewards are shown once a session, when there is something new to show.
	// The hero that the current daily rewards' summon key gives, shown in the village's daily rewards window.
	public static GSCharacter s_CachedHeroReward;

	private static bool s_NeedToShowRewards;
	private static bool s_DailyRewardsShown;
}
