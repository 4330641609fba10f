/*
 * Carries one active daily quest and its two button callbacks into a scrolling list. The scroll
 * box reads ListItemType to build a listItem_DailyQuest row, and that row can read the quest and
 * callbacks back through the getters.
 */
using DB;
using System;
using UnityEngine;

public class DailyQuestData : ScrollBox2DataSource
{
    private Action<DB.QuestDB.QuestDaily> m_OnGoButtonClicked;
    private Action<ActiveQuest, RectTransform> m_OnCollectButtonClicked;
    private ActiveQuest m_ActiveQuest;

    public DailyQuestData(ActiveQuest activeQuest, Action<DB.QuestDB.QuestDaily> onGoButtonClicked, Action<ActiveQuest, RectTransform> onCollectButtonClicked)
    {
        m_ActiveQuest = activeQuest;
        m_OnGoButtonClicked = onGoButtonClicked;
        m_OnCollectButtonClicked = onCollectButtonClicked;
    }

    public Action<DB.QuestDB.QuestDaily> OnGoButtonClicked
    {
        get { return m_OnGoButtonClicked; }
    }

    public Action<ActiveQuest, RectTransform> OnCollectButtonClicked
    {
        get { return m_OnCollectButtonClicked; }
    }

    public ActiveQuest ActiveQuest()
    {
        return m_ActiveQuest;
    }

    /// <summary>
    /// Tells the scroll box which list item component to create for this data.
    /// </summary>
    public Type ListItemType()
    {
        return typeof(listItem_DailyQuest);
    }
}
