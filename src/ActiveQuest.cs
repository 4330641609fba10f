/// <summary>
/// A quest the player holds. It counts as complete once progress reaches 1, and shows only while it
/// is unexpired and quest data exists for it.
/// </summary>
public class ActiveQuest
{
	public int ID;
	public int questID;
	public string achievementID;
	public int expireTs;
	public float progress;

	public DB.QuestDB.QuestDaily GetQuestData()
	{
		return DB.QuestDB.GetDataForActiveQuest(this);
	}

	public bool IsComplete()
	{
		return progress >= 1f;
	}

	public bool IsVisible()
	{
		return expireTs > DBTimeHelper.GetCurrentDBTimestamp() && GetQuestData() != null;
	}
}
