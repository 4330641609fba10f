using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class EventProgressionPersonalProgressTracker : MonoBehaviour
{
	public void Setup(ProgressionEvent progressionEvent)
	{
		m_Event = progressionEvent;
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

	public RectTransform GetTooltipButtonTransform(string goalID)
	{
		for (int goalIndex = 0; goalIndex < m_RewardItems.Count; ++goalIndex)
		{
			if (m_RewardItems[goalIndex].GetGoalID() == goalID)
			{
				return m_RewardItems[goalIndex].GetComponent<RectTransform>();
			}
		}

		return null;
	}

	private void SetupResourceEarnedContainer()
	{
		long nextGoalCount = m_Event.GetNextPersonalGoalRequiredCount();
		// Capped at the next goal so the count never shows past it; float conversion can lose
		// precision for very large counts.
		long displayedResourceCount = (long)Mathf.Min(m_Event.personalProgress, (float)nextGoalCount);

		string resourceName = LocUtil.Localize(m_Event.resourceName);
		m_ResourceEarnedText.text = LocUtil.Localize("Data_GSProgressionEvent_ResourceEarned", resourceName);
		m_ResourceCountText.text = "x" + displayedResourceCount;

		float fractionalValue = GetAdjustedFractionalValue();

		// The label is placed along the reward bar at the same fraction as the slider.
		float anchoredXPosition = Mathf.Lerp(m_RewardItemParent.rect.xMin, m_RewardItemParent.rect.xMax, fractionalValue);
		m_ResourceEarnedContainer.anchoredPosition = new Vector2(anchoredXPosition, 0.0f);
	}

	private void SetupSlider()
	{
		m_TargetSlider.value = GetAdjustedFractionalValue();

		if (m_TargetSlider.fillRect != null)
		{
			Image sliderFill = m_TargetSlider.fillRect.GetComponent<Image>();

			if (sliderFill != null)
			{
				sliderFill.color = m_Event.PersonalProgressBarColor;
			}
		}
	}

	private void SetupGoals()
	{
		// The bar is split evenly into one interval per goal, with goal i at the end of interval
		// i. For example, 4 goals on a 400-wide rect start the first goal at xMin+100 and the last
		// at xMax.
		float itemSpacingSize = m_Goals.Count > 0 ? m_RewardItemParent.rect.width / m_Goals.Count : 0.0f;
		float anchoredXPosition = m_Goals.Count > 1 ? (m_RewardItemParent.rect.xMin + itemSpacingSize) : m_RewardItemParent.rect.xMax; // First should be at the start of the 2nd interval.
		float anchoredYPosition = 0.0f;

		for (int i = 0; i < m_Goals.Count; ++i)
		{
			Vector2 anchoredPosition = new Vector2(anchoredXPosition, anchoredYPosition);
			CreateGoalItem(m_Goals[i], anchoredPosition);

			anchoredXPosition += itemSpacingSize;
		}

		m_RewardItemPrefab.SetActive(false);
	}

	private void CreateGoalItem(GSProgressionEventGoal goalData, Vector2 anchoredPosition)
	{
		GameObject itemObject = GameObject.Instantiate(m_RewardItemPrefab);

		RectTransform itemTransform = itemObject.transform as RectTransform;
		itemTransform.SetParent(m_RewardItemParent, false);
		itemTransform.anchoredPosition = anchoredPosition;

		listItem_EventProgressionPersonalReward goalItem = itemObject.GetComponent<listItem_EventProgressionPersonalReward>();
		goalItem.Setup(m_Event, goalData);
		m_RewardItems.Add(goalItem);
	}

	private void UpdateGoals()
	{
		for (int i = 0; i < m_RewardItems.Count; ++i)
		{
			m_RewardItems[i].UpdateDisplay();
		}
	}

	/// <summary>
	/// Each goal owns an equal slice of the bar, 1/count. Collected goals fill their slice fully.
	/// The first uncollected goal fills its slice by progress between the previous goal's count and
	/// its own, or is full if it has been reached. For example, with goals 100, 200 and progress
	/// 150, goal 1 collected gives 0.5 + 0.25 = 0.75. With no goals, the division makes the slice
	/// infinite.
	/// </summary>
	private float GetAdjustedFractionalValue()
	{
		float areaPerSegment = 1.0f / m_Goals.Count;
		float fractionalValue = 0.0f;

		// Calculate the total value from each completed segment,
		// Including a calculation of true progression for the current segment.
		for (int i = 0; i < m_Goals.Count; ++i)
		{
			ProgressionEventProgress progress = m_Event.GetProgress();

			// True progress for the currently collectable goal is full, as long as it hasn't been collected.
			if (progress.PersonalProgress >= m_Goals[i].requiredCount && !progress.IsGoalCollected(m_Goals[i].id))
			{
				fractionalValue += areaPerSegment;
				// A reached goal that has not been collected stops the scan there, so the bar
				// shows it as ready to claim.
				break;
			}
			// Couldn't have been sure about some earlier goals, so this is a check to ensure all earlier goals were actually collected.
			// Hitting this statement first for any generic goal means the progress fall within it, but not its collection.
			else if (!progress.IsGoalCollected(m_Goals[i].id))
			{
				// Calculate the adjusted fractional value for the current segment.
				if (i > 0)
				{
					float prevGoalCountValue = m_Goals[i - 1].requiredCount;
					float fractionalSegmentValue = Mathf.InverseLerp(prevGoalCountValue, m_Goals[i].requiredCount, progress.PersonalProgress);
					float adjustedSegmentValue = MathUtil.ConvertRange(fractionalSegmentValue, 0, 1, 0, areaPerSegment);

					fractionalValue += adjustedSegmentValue;
				}
				else
				{
					float fractionalSegmentValue = Mathf.InverseLerp(0.0f, m_Goals[i].requiredCount, progress.PersonalProgress);
					float adjustedSegmentValue = MathUtil.ConvertRange(fractionalSegmentValue, 0, 1, 0, areaPerSegment);

					fractionalValue += adjustedSegmentValue;
				}
				break;
			}
			// Only count the full segment if it's been collected already.
			else
			{
				fractionalValue += areaPerSegment;
			}
		}

		return fractionalValue;
	}
}
