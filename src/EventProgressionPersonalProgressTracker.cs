using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Drives the personal progress bar, the reward markers spread along it and the earned-count label
/// that rides on the bar.
/// </summary>
public class EventProgressionPersonalProgressTracker : MonoBehaviour
{
	[SerializeField]
	private Slider m_TargetSlider;
	[SerializeField]
	private Text m_ResourceNameText;
	[SerializeField]
	private RectTransform m_ResourceEarnedContainer;
	[SerializeField]
	private Text m_ResourceEarnedText;
	[SerializeField]
	private Text m_ResourceCountText;

	[SerializeField]
	private GameObject m_RewardItemPrefab;
	[SerializeField]
	private RectTransform m_RewardItemParent;

	private ProgressionEvent m_Event;
	private List<GSProgressionEventGoal> m_Goals;
	private List<listItem_EventProgressionPersonalReward> m_RewardItems;

	public void Setup(ProgressionEvent progressionEvent)
	{
		m_Event = progressionEvent;
		// Goals must stay in requiredCount order, because the adjusted fraction interpolates from
		// each goal to the one before it.
		m_Goals = m_Event.GetSortedPersonalGoals();
		m_RewardItems = new List<listItem_EventProgressionPersonalReward>();

		m_ResourceNameText.text = LocUtil.Localize(m_Event.resourceName);

		SetupResourceEarnedContainer();
		SetupSlider();
		SetupGoals();
	}

	public void UpdateDisplay()
	{
		SetupResourceEarnedContainer();
		SetupSlider();
		UpdateGoals();
	}

	/// <summary>
	/// Returns null when no marker has that goal ID.
	/// </summary>
	public RectTransform GetTooltipButtonTransform(string goalID)
	{
		for (int i = 0; i < m_RewardItems.Count; i++)
		{
			if (m_RewardItems[i].GetGoalID() == goalID)
				return m_RewardItems[i].GetComponent<RectTransform>();
		}

		return null;
	}

	#region Private Functions
	private void SetupResourceEarnedContainer()
	{
		long nextGoalRequired = m_Event.GetNextPersonalGoalRequiredCount();
		// The count shown stops at the next goal's requirement, so 130 progress against a goal of
		// 100 shows "x100".
		long clampedValue = (long)Mathf.Min(m_Event.personalProgress, nextGoalRequired);
		string resourceName = LocUtil.Localize(m_Event.resourceName);

		m_ResourceEarnedText.text = LocUtil.Localize("Data_GSProgressionEvent_ResourceEarned", resourceName);
		m_ResourceCountText.text = "x" + clampedValue;

		float fractionalValue = GetAdjustedFractionalValue();
		// The label tracks the same adjusted fraction as the slider, so it stays over the fill
		// edge.
		float normalizedXPosition = Mathf.Lerp(m_RewardItemParent.rect.xMin, m_RewardItemParent.rect.xMax, fractionalValue);

		m_ResourceEarnedContainer.anchoredPosition = new Vector2(normalizedXPosition, 0f);
	}

	private void SetupSlider()
	{
		m_TargetSlider.value = GetAdjustedFractionalValue();

		if (m_TargetSlider.fillRect != null)
		{
			var image = m_TargetSlider.fillRect.GetComponent<Image>();
			if (image != null)
			{
				image.color = m_Event.PersonalProgressBarColor;
			}
		}
	}

	private void SetupGoals()
	{
		// Goals are evenly spaced: with four goals on a 400-wide parent, they sit 100 apart at
		// xMin+100, +200, +300 and +400, so the last lands on xMax.
		float distanceBetweenPositions = (m_Goals.Count > 0) ? m_RewardItemParent.rect.width / m_Goals.Count : 0f;
		// A single goal sits at the right end of the bar.
		float startingXPos = (m_Goals.Count > 1) ? m_RewardItemParent.rect.xMin + distanceBetweenPositions : m_RewardItemParent.rect.xMax;
		float startingYPos = 0f;

		for (int i = 0; i < m_Goals.Count; i++)
		{
			var anchoredPosition = new Vector2(startingXPos, startingYPos);
			CreateGoalItem(m_Goals[i], anchoredPosition);
			startingXPos += distanceBetweenPositions;
		}

		m_RewardItemPrefab.SetActive(false);
	}

	private void CreateGoalItem(GSProgressionEventGoal goalData, Vector2 anchoredPosition)
	{
		GameObject goalItem = GameObject.Instantiate(m_RewardItemPrefab);
		RectTransform goalItemTransform = goalItem.transform as RectTransform;
		goalItemTransform.SetParent(m_RewardItemParent, false);
		goalItemTransform.anchoredPosition = anchoredPosition;

		var goalElement = goalItem.GetComponent<listItem_EventProgressionPersonalReward>();
		goalElement.Setup(m_Event, goalData);

		m_RewardItems.Add(goalElement);
	}

	private void UpdateGoals()
	{
		for (int i = 0; i < m_RewardItems.Count; i++)
		{
			m_RewardItems[i].UpdateDisplay();
		}
	}

	// Can't just use the fractional progress for the slider as the sizes of the goal spacings aren't the right sizes
	// Thus we need to adjust the fractional value according so that a 20 progression increase would push the counter to the next marker if it was required to do so
	// We do this by basing componentValue off the size of the RectTransform based on the number of goals and their position relative to the previous marker
	private float GetAdjustedFractionalValue()
	{
		// Each goal owns an equal share of the bar, for example 0.25 each with four goals. With no
		// goals this divides by zero, but the loop then adds nothing and returns 0.
		float componentValue = 1f / m_Goals.Count;
		float total = 0f;

		for (int i = 0; i < m_Goals.Count; i++)
		{
			ProgressionEventProgress progress = m_Event.GetProgress();
			// A goal that is reached but not collected fills its own share and stops there, so
			// later goals add nothing yet.
			if (progress.PersonalProgress >= m_Goals[i].requiredCount && !progress.IsGoalCollected(m_Goals[i].id))
			{
				total += componentValue;
				break;
			}
			else if (progress.IsGoalCollected(m_Goals[i].id))
			{
				// Completely full
				total += componentValue;
			}
			else
			{
				// Somewhere in between, need to lerp it in the same way we track how much progress we've made overall to get to the next progression requirement
				if (i > 0)
				{
					// Between two progression points
					float previousMilestoneCount = m_Goals[i - 1].requiredCount;
					// Progress between goals is scaled within this goal's share. With goals at 100
					// and 200 and progress at 150, the second share is half full, giving 0.25 +
					// 0.125 = 0.375 with four goals.
					float interpolation = Mathf.InverseLerp(previousMilestoneCount, m_Goals[i].requiredCount, progress.PersonalProgress);
					float newValue = MathUtil.ConvertRange(interpolation, 0f, 1f, 0f, componentValue);
					total += newValue;
				}
				else
				{
					float interpolation = Mathf.InverseLerp(0f, m_Goals[i].requiredCount, progress.PersonalProgress);
					float newValue = MathUtil.ConvertRange(interpolation, 0f, 1f, 0f, componentValue);
					total += newValue;
				}
				break;
			}
		}

		return total;
	}
	#endregion
}
