/*
 * Shows one raid goal's reward icon and optional background, and switches between collected and
 * uncollected states based on shared progress. On a click, it asks the nearest parent menu that it
 * finds to show a tooltip for this goal.
 */
using Prime31;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_EventRaidReward : MonoBehaviour
{
    private void Awake()
    {
        m_Button.onClick.AddListener(OnButtonClicked);
    }

	public void Setup(ProgressionEvent eventData, GSProgressionEventGoal goalData)
	{
		m_EventData = eventData;
		m_GoalData = goalData;
		m_GoalIcon.SetSprite(m_GoalData.rewardIcon);
		// Progress is read once here. UpdateDisplay reuses this object and does not fetch it
		// again.
		m_Progress = m_EventData.GetProgress();
		if (!string.IsNullOrEmpty(m_GoalData.backgroundOverrideSprite))
		{
			m_BackgroundImage.SetSprite(m_GoalData.backgroundOverrideSprite);
		}
		UpdateDisplay();
	}

	public void UpdateDisplay()
	{
		// A goal that is complete and collected shows only the collected state. Any other case
		// shows the uncollected state, including when progress is null.
		m_GoalIsComplete =
			m_Progress != null &&
			m_Progress.SharedProgress >= m_GoalData.requiredCount;

		m_CollectedState.SetActive(m_GoalIsComplete && (m_Progress != null && m_Progress.IsGoalCollected(m_GoalData.id)));
		m_UncollectedState.SetActive(!m_GoalIsComplete || (m_Progress != null && !m_Progress.IsGoalCollected(m_GoalData.id)));
	}

	public string GetGoalID()
	{
		return m_GoalData.id;
	}

    private void OnButtonClicked()
    {
        RectTransform rect = transform as RectTransform;
        // The progression menu is looked for first, then the raid menu. If neither is found, an
        // error is logged.
        menu_EventProgression menu = GetComponentInParent<menu_EventProgression>();
        if (menu != null)
        {
            menu.ShowRewardTooltip(m_GoalData.id, rect);
        }
        else 
        {
            menu_EventRaid raidMenu = GetComponentInParent<menu_EventRaid>();
            if (raidMenu != null)
            {
                raidMenu.ShowBattleProgressTooltip(m_GoalData.id, rect);
            }
            else
            {
                Debug.LogError("[listItem_EventProgression] Unable to find menu_EventProgression in parent.");
            }
        }
    }
}
