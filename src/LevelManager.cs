// The player's account level: adds experience and tells the listeners of the new share of the level
// and of a new level.
public static class LevelManager
{
	public delegate void levelUpdated(bool isNew);
	public static event levelUpdated OnLevelUpdate;

	public delegate void expUpdated(float expPercent);
	public static event expUpdated OnEXPUpdated;

	public static void AddExp(long exp)
	{
		if (BlitzHelper.currentUser == null)
		{
			return;
		}
		int level = BlitzHelper.currentUser.GetLevel();
		BlitzHelper.currentUser.exp += exp;
		bool isNew = BlitzHelper.currentUser.GetLevel() > level;

		if (OnEXPUpdated != null)
		{
			OnEXPUpdated(DB.AccountLevelDB.GetExpPctToNextLevel());
		}
		if (OnLevelUpdate != null)
		{
			OnLevelUpdate(isNew);
		}
	}
}
