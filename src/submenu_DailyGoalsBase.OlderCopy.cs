using System.Collections;
using System.Collections.Generic;
using DB;
using UnityEngine;

/// <summary>
/// Abstract class for daily goals submenus.
/// </summary>
public abstract partial class submenu_DailyGoalsBase : MonoBehaviour
{
    /// <summary>
    /// Setups the specified quests.
    /// </summary>
    /// <param name="quests">The quests.</param>
    public void Setup(ActiveQuest[] quests)
    {
        // The prefab must be loaded before SetupScrollBox, which creates list items from it.
        m_ListItemPrefab = Resources.Load<GameObject>(ResourcePaths.LISTITEM_DAILYQUEST_RESOURCES_PATH);
        m_ActiveQuests = new List<ActiveQuest>(quests);
        // Sorting before the scroll box is built sets the order the items are shown in.
        m_ActiveQuests.Sort(DailyQuestSorting.CompareByPriorityAndCompletion);
        // Resetting the flag lets a fresh setup accept collect clicks again.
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
    /// <param name="activeQuest"></param>
    protected abstract void OnRewardsCollected(ActiveQuest activeQuest, RectTransform targetTransform);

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

    /// <summary>
    /// Activates this instance.
    /// </summary>
    public void Activate()
    {
        gameObject.SetActive(true);
        // A value of 1 scrolls the view back to the top each time it is activated.
        m_ScrollView.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Deactivates this instance.
    /// </summary>
    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Determines whether a daily quest is collecting.
    /// </summary>
    public bool IsCollecting()
    {
        return m_IsCollecting;
    }

    /// <summary>
    /// Refreshes the quests.
    /// </summary>
    protected void RefreshQuests()
    {
        QuestManager.Instance.RefreshQuestList(OnQuestsRefreshed);
    }

    /// <summary>
    /// Sets up the scroll box.
    /// </summary>
    private void SetupScrollBox()
    {
        m_ScrollBox.Clear();

        List<DailyQuestData> dailyQuestsToAdd = new List<DailyQuestData>();
        // The key quest is chosen before the list is filled so that it can be left out of the
        // scroll box.
        CheckForKeyQuest();
        foreach (ActiveQuest q in m_ActiveQuests)
        {
            if (m_KeyQuest != null && q == m_KeyQuest) 
            {
                continue;
            }

            DailyQuestData newQuestData = new DailyQuestData(q, OnGoButtonClicked, OnCollectButtonClicked);
            dailyQuestsToAdd.Add(newQuestData);
        }
        m_ScrollBox.AddItems<DailyQuestData>(dailyQuestsToAdd, m_ListItemPrefab, true);
    }

    /// <summary>
    /// Handles the logic for when a go button is clicked.
    /// </summary>
    protected void OnGoButtonClicked(QuestDB.QuestDaily questData)
    {
        GetComponentInParent<menu_DailyGoalsAndAchievements>().CloseMenu();
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        m_GoButtonHandler.OnGoButtonClicked(questData);
    }

    /// <summary>
    /// Handles the logic for when a collect button is clicked.
    /// </summary>
    protected void OnCollectButtonClicked(ActiveQuest activeQuest, RectTransform targetTransform)
    {
        // Only one collection runs at a time; clicks are ignored until CollectRewardSequence
        // clears the flag.
        if (!m_IsCollecting)
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            m_IsCollecting = true;

            // The entry is removed right away without waiting for the server, so it cannot be
            // clicked again.
            StartCoroutine(CollectRewardSequence(activeQuest, targetTransform));
            //remove the socket listItem from ScrollBox
            if (activeQuest != m_KeyQuest)
            {
                RemoveQuestFromScrollBox(activeQuest);
            }
            else
            {
                // A collected key quest is cleared and its slot hidden, because it was never in
                // the scroll box.
                m_KeyQuest = null;
                OnKeyQuestRefresh();
            }

            AlertManager.AlertType alertType = AlertManager.AlertType.ActionAvailable;
            AlertManager.AlertCategory alertCategory = activeQuest.GetQuestData().isAchievement == 1 ? AlertManager.AlertCategory.Achievement : AlertManager.AlertCategory.Daily;
            AlertManager.Get().ClearNotification(activeQuest.ID, alertType, alertCategory, true);
        }
    }

    private IEnumerator CollectRewardSequence(ActiveQuest activeQuest, RectTransform targetTransform)
    {        
        //===== get the reward
        ServerObjects.ServerObj_Response response = null;
        QuestManager.Instance.CollectQuest(activeQuest, (serverResponse) => { response = serverResponse; });
        // The wait lasts until the server responds; if the callback never runs, m_IsCollecting
        // stays true and collecting stays blocked.
        yield return new WaitWhile(() => response == null);

        QuestDB.QuestDaily questData = QuestDB.GetDataForActiveQuest(activeQuest);

        //===== display the reward animation
        bool rewardComplete = false;
        menu_ShowRewards.ShowRewards(response, (b) => { rewardComplete = true; });

        //==== did we collect an achievement? if so it needs to be refreshed
        if (questData != null)
        {
            // Refresh when collecting achievement, Refresh when the collect action requires it.
            if (questData.refreshAfterCollect == 1 || (questData.isAchievement == 1))
            {
                // Achievements and quests flagged refreshAfterCollect reload the list, because
                // collecting them can unlock new quests.
                RefreshQuests();
            }
        }

        yield return new WaitUntil(() => rewardComplete);


        // The flag is cleared only after the reward animation has finished.
        m_IsCollecting = false;
        OnRewardsCollected(activeQuest, targetTransform);
    }

    private void OnQuestsRefreshed(List<ActiveQuest> newQuests)
    {
        // The visible list from GetVisibleQuests replaces m_ActiveQuests; quests are matched by
        // ID, not by reference.
        List<ActiveQuest> quests = new List<ActiveQuest>(GetVisibleQuests());
        //Find quests that have expired
        List<ActiveQuest> expiredQuests = m_ActiveQuests.FindAll(match => ((quests.Exists(q => q.ID == match.ID)) == false));
        foreach (ActiveQuest q in expiredQuests)
        {
            RemoveQuestFromScrollBox(q);
        }

        //However, filter the list, so we only use the visible quests in the list.

        //Find visible quests that are not yet in the active list. Likely new quests after refresh those are the only ones we will add to the list.
        List<ActiveQuest> questsToAdd = quests.FindAll(match => (!(m_ActiveQuests.Exists(q => q.ID == match.ID))));
        //The rest of the new quests will not have been added.
        m_ActiveQuests = quests;
        //I like sorting by priority here as well.
        m_ActiveQuests.Sort(DailyQuestSorting.CompareByPriority);

        // The key quest is picked again from the new list, since a refresh can bring in a new one.
        ActiveQuest previousKeyQuest = m_KeyQuest;
        CheckForKeyQuest();

        //If the goal was a brand new goal - we need to add this goal where it needs to sit according to what we have in the list.
        //Try to remove incase it was available as a normal goal as well.
        if (m_KeyQuest != null)
        {
            // The key quest may already be in the scroll box as a normal entry, so it is removed
            // from there.
            RemoveQuestFromScrollBox(m_KeyQuest);
        }

        //A former key goal that is still visible was never in the scrollbox, so it is added too.
        if (previousKeyQuest != null && (m_KeyQuest == null || m_KeyQuest.ID != previousKeyQuest.ID))
        {
            ActiveQuest formerKeyQuest = m_ActiveQuests.Find(q => q.ID == previousKeyQuest.ID);
            if (formerKeyQuest != null && !questsToAdd.Exists(q => q.ID == previousKeyQuest.ID))
            {
                questsToAdd.Add(formerKeyQuest);
            }
        }

        foreach (ActiveQuest questToAdd in questsToAdd)
        {
            if (m_KeyQuest != null && questToAdd == m_KeyQuest) 
            { 
                continue; //Key goal does not belong in the scrollbox
            }

            //Find index of the item we are inserting AFTER
            int index = m_ActiveQuests.FindIndex (match =>  match.ID == questToAdd.ID);
            //Wrap the quest data.
            DailyQuestData qData = new DailyQuestData(questToAdd, OnGoButtonClicked, OnCollectButtonClicked);
            //Add it at the correct index.
            m_ScrollBox.Insert(index, qData, m_ListItemPrefab, false);
        }

        // A full sort fixes any order that the index-based inserts left out of place.
        m_ScrollBox.Sort(SortScrollBox);

        OnQuestsRefreshed();
    }

//Check if the new goal is available and if it is visibile
//In this case the user did a result that enabled the new goal, so only check for new goals that are visible, no need to check visibility.

    private void CheckForKeyQuest()
    {
        //check if there is a new quest available.
        var availableKeyQuests = m_ActiveQuests.FindAll(q => q.GetQuestData().goalType == 14);
        // Of all quests with goal type 14, the key quest is the one with the smallest num; on a
        // tie the earlier one in the list wins.
        m_KeyQuest = null;
        foreach (ActiveQuest q in availableKeyQuests)
        {
            if (m_KeyQuest == null)
            {
                m_KeyQuest = q;
            }
						
            QuestDB.QuestDaily tmpKeyQuestData = m_KeyQuest.GetQuestData();
            if (tmpKeyQuestData != null && q.GetQuestData().num < tmpKeyQuestData.num)
            {
                m_KeyQuest = q;
            }
        }
        OnKeyQuestRefresh();
    }

    

    /// <summary>
    /// Removes the specified quest from the scroll box
    /// </summary>
    /// <param name="questToRemove"></param>
    private void RemoveQuestFromScrollBox(ActiveQuest questToRemove)
    {
        // Only DailyQuestData entries can match; other data sources in the scroll box are left
        // alone.
        System.Predicate<ScrollBox2DataSource> predicate = (data) =>
        {
            DailyQuestData dQuest = data as DailyQuestData;
            return dQuest != null && (dQuest.ActiveQuest().ID == questToRemove.ID);
        };

        m_ScrollBox.Remove(predicate);
        m_ActiveQuests.RemoveAll(match => match.ID == questToRemove.ID);
    }

    /// <summary>
    /// Sorts the scroll box using the comparer defined in DailyQuestSorting.
    /// </summary>
    private int SortScrollBox(ScrollBox2DataSource x, ScrollBox2DataSource y)
    {
        DailyQuestData u = x as DailyQuestData;
        DailyQuestData v = y as DailyQuestData;
        if ((u != null) && (v != null))
        {
            return DailyQuestSorting.CompareByPriorityAndCompletion(u.ActiveQuest(), v.ActiveQuest());
        }
        else
        {
            // Pairs that are not both DailyQuestData use the default comparer instead.
            return Comparer.Default.Compare(x, y);
        }
    }
}
