/*
 * Shows a notification image while new quests are flagged or any of the current user's active
 * quests is complete. While enabled it listens to QuestManager's update and viewed events, which
 * set or clear the new-quest flag. OnEnable also seeds the flag from GetNewQuests, and Update
 * re-evaluates both conditions every frame to toggle the image.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class QuestCheckImage : MonoBehaviour
{
    void OnEnable()
    {
        QuestManager.onQuestsUpdated += QuestsUpdated;
        QuestManager.onQuestsViewed += QuestsViewed;

        List<ActiveQuest> newQuests = QuestManager.Instance.GetNewQuests();
        if (newQuests != null && newQuests.Count > 0)
        {
            newQuestsFound = true;
        }
    }

    void OnDisable()
    {
        QuestManager.onQuestsUpdated -= QuestsUpdated;
        QuestManager.onQuestsViewed -= QuestsViewed;
    }

    void Update()
    {
        if (newQuestsFound || UnclaimedQuestRewards())
        {
            if (imgNotification.gameObject.activeSelf == false)
            {
                imgNotification.gameObject.SetActive(true);
            }
        }
        else
        {
            imgNotification.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A non-empty list sets the flag; null or empty clears it.
    /// </summary>
    void QuestsUpdated(List<ActiveQuest> updatedQuests)
    {
        if (updatedQuests != null && updatedQuests.Count > 0)
        {
            newQuestsFound = true;
        }
        else
        {
            newQuestsFound = false;
        }
    }

    /// <summary>
    /// Viewing the quests clears the new-quest flag by reusing the empty-list path.
    /// </summary>
    void QuestsViewed()
    {
        QuestsUpdated(null);
    }

    /// <summary>
    /// Scans every active quest; any completed one counts as an unclaimed reward.
    /// </summary>
    bool UnclaimedQuestRewards()
    {
        bool unclaimedQuests = false;
        foreach (ActiveQuest quest in BlitzHelper.currentUser.activeQuests)
        {
            if(quest.IsComplete())
            {
                unclaimedQuests = true;
            }
        }

        return unclaimedQuests;
    }
}
