using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using ServerObjects;

///-----------------------------------------------------------------------------

public abstract partial class submenu_DailyGoalsBase : MonoBehaviour
{
    ///-----------------------------------------------------------------------------

    public void Setup(ActiveQuest[] quests)
    {
        m_ActiveQuests = new List<ActiveQuest>(quests);
        // Setup sorts by priority and completion; a refresh re-sorts the data list by priority
        // only, while the scroll box uses both.
        m_ActiveQuests.Sort(DailyQuestSorting.CompareByPriorityAndCompletion);

        // Resetting these on each Setup clears any collecting state left from an earlier sequence.
        m_IsCollecting = false;
        m_GoButtonHandler = new DailyGoalGoButtonHandler();

        SetupScrollBox();

        OnSetup();
    }

    /// <summary>
    /// Performs setup logic when daily quests are setup.
    /// </summary>
    protected abstract void OnSetup();

    /// <summary>
    /// Handles behaviour after daily rewards have been collected
    /// </summary>
    protected abstract void OnRewardsCollected();

    /// <summary>
    /// Retrieves the collection of active quests (not collected and not expired).
    /// </summary>
    /// <returns></returns>
    protected abstract IEnumerable<ActiveQuest> GetVisibleQuests();

    /// <summary>
    /// Updates the key quest display after the key quest has changed.
    /// </summary>
    protected abstract void OnKeyQuestRefresh();

    /// <summary>
    /// Performs logic after the quest list has been refreshed.
    /// </summary>
    protected abstract void OnQuestsRefreshed();

    public void Activate()
    {
        gameObject.SetActive(true);
        // A value of 1 is the top of a vertical ScrollRect, so each activation starts scrolled to
        // the top.
        m_ScrollView.verticalNormalizedPosition = 1f;
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    public bool IsCollecting()
    {
        return m_IsCollecting;
    }

    protected void RefreshQuests()
    {
        QuestManager.Instance.RefreshQuestList(OnQuestsRefreshed);
    }

    ///-----------------------------------------------------------------------------

    private void SetupScrollBox()
    {
        m_ScrollBox.Clear();

        List<DailyQuestData> activeQuestData = new List<DailyQuestData>();

        // The key quest must be found before building the list, because it appears in its own
        // widget and is left out of the scroll box.
        CheckForKeyQuest();

        foreach (ActiveQuest quest in m_ActiveQuests)
        {
            if (m_KeyQuest != null && quest == m_KeyQuest)
            {
                continue;
            }

            activeQuestData.Add(new DailyQuestData(quest, OnGoButtonClicked, OnCollectButtonClicked));
        }

        m_ScrollBox.AddItems(activeQuestData, m_ListItemPrefab, true);
    }

    protected void OnGoButtonClicked(DB.QuestDB.QuestDaily questData)
    {
        if (!m_IsCollecting)
        {
            GetComponentInParent<menu_DailyGoalsAndAchievements>().CloseMenu();
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

            m_GoButtonHandler.OnGoButtonClicked(questData);
        }
    }

    protected void OnCollectButtonClicked(ActiveQuest activeQuest, RectTransform targetTransform)
    {
        // Collect reward that player is eligible for
        if (!m_IsCollecting)
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

            // Set before the coroutine starts, so Go and Collect clicks are ignored until
            // DoPostCollectRewardSequence clears it.
            m_IsCollecting = true;
            StartCoroutine(CollectRewardSequence(activeQuest, targetTransform));
        }
    }

    private System.Collections.IEnumerator CollectRewardSequence(ActiveQuest activeQuest, RectTransform targetTransform)
    {
        // Setup callback for receiving rewards
        ServerObj_Response response = null;
        QuestManager.Instance.CollectQuest(activeQuest, (ServerObj_Response serverResponse) =>
        {
            response = serverResponse;
        });

        // Wait for quest to be collected
        yield return new WaitWhile(() =>
        {
            return response == null;
        });

        // Get quest data for the active quest
        DB.QuestDB.QuestDaily questData = DB.QuestDB.GetDataForActiveQuest(activeQuest);

        // Show rewards
        bool rewardComplete = false;
        menu_ShowRewards.ShowRewards(response, (bool b) =>
        {
            rewardComplete = true;
        });

        yield return new WaitUntil(() =>
        {
            return rewardComplete;
        });

        // If quest data is non-null, then the collected quest was a server side quest. Refresh the quest list
        if (questData != null)
        {
            RefreshQuests();
        }

        DoPostCollectRewardSequence(activeQuest);

        OnRewardsCollected();
    }

    private void DoPostCollectRewardSequence(ActiveQuest activeQuest)
    {
        // Update scrollbox
        // If goal collected was not the key goal, remove it from the scrollbox
        if (activeQuest != m_KeyQuest)
        {
            RemoveQuestFromScrollBox(activeQuest);
        }
        else
        {
            // Remove key goal
            m_KeyQuest = null;
            OnKeyQuestRefresh();
        }

        // Clear post goal collected alerts
        AlertManager.AlertType alertType = AlertManager.AlertType.ActionAvailable;
        AlertManager.AlertCategory alertCategory = activeQuest.GetQuestData().isAchievement == 1 ? AlertManager.AlertCategory.Achievement : AlertManager.AlertCategory.DailyGoal;
        AlertManager.Get().ClearNotification(activeQuest.ID, alertType, alertCategory, true);

        m_IsCollecting = false;
    }

    ///-----------------------------------------------------------------------------

    private void OnQuestsRefreshed(List<ActiveQuest> newQuests)
    {
        // Get new visible quests (quests can become invisible due to level)
        List<ActiveQuest> visibleQuests = new List<ActiveQuest>(GetVisibleQuests());

        // Remove any invisible quests
        List<ActiveQuest> invisibleQuests = m_ActiveQuests.FindAll(match => !visibleQuests.Exists(q => q.ID == match.ID));
        foreach (ActiveQuest quest in invisibleQuests)
        {
            RemoveQuestFromScrollBox(quest);
        }

        // Get quests that are new
        List<ActiveQuest> newlyVisibleQuests = visibleQuests.FindAll(match => !m_ActiveQuests.Exists(q => q.ID == match.ID));
        m_ActiveQuests = visibleQuests;
        m_ActiveQuests.Sort(DailyQuestSorting.CompareByPriority);

        // Check for key quests and remove the key goal from the scrollbox
        ActiveQuest previousKeyQuest = m_KeyQuest;
        CheckForKeyQuest();
        if (m_KeyQuest != null)
        {
            // A quest that was in the scroll box may now be the key quest, so it is removed from
            // the box to avoid showing it twice.
            RemoveQuestFromScrollBox(m_KeyQuest);
        }

        // A former key quest that is still visible was never in the scroll box, so it is added too
        if (previousKeyQuest != null && (m_KeyQuest == null || m_KeyQuest.ID != previousKeyQuest.ID))
        {
            ActiveQuest formerKeyQuest = m_ActiveQuests.Find(match => match.ID == previousKeyQuest.ID);
            if (formerKeyQuest != null && !newlyVisibleQuests.Exists(q => q.ID == previousKeyQuest.ID))
            {
                newlyVisibleQuests.Add(formerKeyQuest);
            }
        }

        // Add new quests to scrollbox
        foreach (ActiveQuest questToAdd in newlyVisibleQuests)
        {
            // Current quest is already the key quest, exclude it from the scroll box list
            if (m_KeyQuest != null && questToAdd == m_KeyQuest)
            {
                continue;
            }

            // Add to view
            int dataIndex = m_ActiveQuests.FindIndex(match => match.ID == questToAdd.ID);
            DailyQuestData questData = new DailyQuestData(questToAdd, OnGoButtonClicked, OnCollectButtonClicked);
            // The insert position comes from the sorted data list; the Sort call after the loop
            // fixes any order that is still off.
            m_ScrollBox.Insert(dataIndex, questData, m_ListItemPrefab, false);
        }

        // Sort scroll box
        m_ScrollBox.Sort(SortScrollBox);

        OnQuestsRefreshed();
    }

    private void CheckForKeyQuest()
    {
        // Find all resource quests in update quest list
        bool IsResourceQuest(ActiveQuest q)
        {
            return q.GetQuestData().goalType == (int)DB.QuestDB.GoalType.Collect;
        }

        List<ActiveQuest> potentialKeyQuests = m_ActiveQuests.FindAll(IsResourceQuest);

        // Find the lowest resource quest (amount required to collect) or none if not available
        m_KeyQuest = null;
        foreach (ActiveQuest quest in potentialKeyQuests)
        {
            if (m_KeyQuest == null)
            {
                m_KeyQuest = quest;
            }

            DB.QuestDB.QuestDaily keyQuestData = m_KeyQuest.GetQuestData();
            if (keyQuestData != null && quest.GetQuestData().num < keyQuestData.num)
            {
                m_KeyQuest = quest;
            }
        }

        // Refesh quest
        OnKeyQuestRefresh();
    }

    private void RemoveQuestFromScrollBox(ActiveQuest questToRemove)
    {
        // Remove from view
        Predicate<ScrollBox2DataSource> dataMatch = (ScrollBox2DataSource data) =>
        {
            DailyQuestData questData = data as DailyQuestData;
            return questData != null && questData.ActiveQuest().ID == questToRemove.ID;
        };
        m_ScrollBox.Remove(dataMatch);

        // Remove from data
        m_ActiveQuests.RemoveAll(match => match.ID == questToRemove.ID);
    }

    private int SortScrollBox(ScrollBox2DataSource x, ScrollBox2DataSource y)
    {
        DailyQuestData xData = x as DailyQuestData;
        DailyQuestData yData = y as DailyQuestData;

        if (xData != null && yData != null)
        {
            return DailyQuestSorting.CompareByPriorityAndCompletion(xData.ActiveQuest(), yData.ActiveQuest());
        }
        else
        {
            // Falls back to the default comparer for entries that are not DailyQuestData.
            return System.Collections.Comparer.Default.Compare(x, y);
        }
    }
}
