/*
 * A list entry for one personal reward goal. Setup caches the event's progress and shows the goal
 * icon, and UpdateDisplay switches between the collected and uncollected visuals. A click asks the
 * enclosing event menu to show the reward tooltip anchored at this entry.
 */
using UnityEngine;
using UnityEngine.Events;

public partial class listItem_EventProgressionPersonalReward : MonoBehaviour
{
	void Awake()
	{
		m_Button.onClick.AddListener(new UnityAction(this.OnButtonClicked));
	}
	public void Setup(ProgressionEvent eventData, GSProgressionEventGoal goalData)
	{
		m_EventData = eventData;
		m_GoalData = goalData;
		m_GoalIcon.SetSprite(m_GoalData.rewardIcon, false);
		m_Progress = m_EventData.GetProgress();
		UpdateDisplay();
	}
	public void UpdateDisplay()
	{
		// Exactly one state object is active. Collected needs the goal to be reached and marked
		// collected, and every other case shows uncollected.
		m_GoalIsComplete = (m_Progress.PersonalProgress >= m_GoalData.requiredCount);
		m_CollectedState.SetActive(m_GoalIsComplete && m_Progress.IsGoalCollected(m_GoalData.id));
		m_UncollectedState.SetActive(!m_GoalIsComplete || !m_Progress.IsGoalCollected(m_GoalData.id));
	}
	public string GetGoalID()
	{
		return m_GoalData.id;
	}
	private void OnButtonClicked()
	{
		RectTransform buttonTransform = transform as RectTransform;
		// menu_EventProgression is searched for first, then menu_EventRaid. If neither is found,
		// only an error is logged.
		menu_EventProgression componentInParent = base.GetComponentInParent<menu_EventProgression>();
		if (componentInParent != null)
		{
			componentInParent.ShowRewardTooltip(m_GoalData.id, buttonTransform);
		}
		else
		{
			menu_EventRaid componentInParent2 = base.GetComponentInParent<menu_EventRaid>();
			if (componentInParent2 != null)
			{
				componentInParent2.ShowBattleProgressTooltip(m_GoalData.id, buttonTransform);
			}
			else
			{
				Debug.LogError("[listItem_EventProgression] Unable to find menu_EventProgression in parent.", null);
			}
		}
	}
}
