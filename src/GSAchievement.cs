/*
 * Holds static achievement rows from the base class's data table, keyed by ID string.
 * QuestDataFromAchievementID turns a row into a QuestDaily and caches it per ID until
 * OnClearStaticCache empties that cache. Achievement adds a player's progress and completion to a
 * copy of a row and can turn it into an ActiveQuest.
 */
using System.Collections.Generic;
using Core;
using DB;
using Newtonsoft.Json;

[System.Serializable]
public class GSAchievement : GSStaticData<GSAchievement>
{
	public				string				name					= Str.EMPTY;
    public				int					goalType				= -1;
    public				string				description				= Str.EMPTY;
    public				int					num						= 1;
    public				string				reqProperty				= Str.EMPTY;
    public				int					reqClass				= -1;
    public				int					reqBattleDifficulty		= -1;
    public				string				icon					= Str.EMPTY;

    private static      Dictionary<string, QuestDB.QuestDaily>    s_QuestData = new Dictionary<string, QuestDB.QuestDaily>();

    public static      QuestDB.QuestDaily    QuestDataFromAchievementID(string achievementID)
    {
        // A cached quest is returned as is, so changes to the row show only after the static cache
        // is cleared.
        if (s_QuestData.ContainsKey(achievementID)) return s_QuestData[achievementID];
        // Unknown IDs return null and are not cached, so a later call looks them up again.
        if (!data.ContainsKey(achievementID)) return null;
		var ach = data[achievementID];
		QuestDB.QuestDaily daily = new QuestDB.QuestDaily();
		daily.goalType = ach.goalType;
		daily.name = ach.name;
		daily.description = ach.description;
		daily.num = ach.num;
		daily.reqProperty = ach.reqProperty;
		daily.reqClass = ach.reqClass;
		daily.reqBattleDifficulty = ach.reqBattleDifficulty;
		daily.icon = ach.icon;
		// Quest-only fields get fixed defaults: -1 markers and a level range from 0 to
		// int.MaxValue.
		daily.ID = -1;
		daily.type = -1;
		daily.var3 = -1;
		daily.minLvl = 0;
		daily.maxLvl = int.MaxValue;
		daily.weight = -1;
		daily.displayKey = -1;
		daily.smallName = Str.EMPTY;
		daily.rewardItemIDs = new List<int>();

		s_QuestData.Add(achievementID, daily);

		return daily;
    }

    protected override	void	OnClearStaticCache()
	{
		base.OnClearStaticCache();

		// The quest cache is cleared with the base cache so no quest outlives the rows it was
		// built from.
		s_QuestData.Clear();
	}
}

public class Achievement : GSAchievement
{
	public				float				percentProgress			= 0f;
	public				bool				completed				= false;

	public static Achievement FromStaticAchievement(GSAchievement staticAchievement, float progress, bool completed)
	{
		return new Achievement
		{
			id = staticAchievement.id,
			name = staticAchievement.name,
			goalType = staticAchievement.goalType,
			description = staticAchievement.description,
			num = staticAchievement.num,
			reqProperty = staticAchievement.reqProperty,
			reqClass = staticAchievement.reqClass,
			reqBattleDifficulty = staticAchievement.reqBattleDifficulty,
			icon = staticAchievement.icon,
			percentProgress = progress,
			completed = completed
		};
	}

	public static ActiveQuest ActiveQuestFromAchievement(Achievement achievement)
    {
        ActiveQuest q = new ActiveQuest();
        q.achievementID = achievement.id;
        q.expireTs = int.MaxValue;
        q.ID = -1;
        // percentProgress is on a 0–100 scale and becomes a fraction here, e.g. 45 gives 0.45.
        q.progress = achievement.percentProgress / 100;
        q.questID = -1;

        return q;
    }
}
