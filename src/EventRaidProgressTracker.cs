/*
 * Draws a horizontal progress bar for a progression event linked to a raid. It picks the goals for
 * one titan phase, places one reward item per goal evenly along a parent rect, and moves the
 * resource counter to the same fraction the slider shows. Setup and SetupWithAnimation replace the
 * goal list and rebuild the reward items. UpdateDisplay only refreshes the counter, the slider and
 * the existing items, so one of the setup methods must run first. Each goal gets an equal share of
 * the bar, and the bar fills partway into the first goal that isn't finished yet.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class EventRaidProgressTracker : MonoBehaviour
{
	public void Setup(ProgressionEvent progressionEvent)
	{
		m_Event = progressionEvent;
		RaidEvent raidEvent = m_Event.GetLinkedRaidEvent();

		// This is a bit convoluted since we need the current raid phase if we're in the main part of the event,
		// and the corresponding titan phase. If we're outside of the main part, we use specific titan phases instead.
		GSRaidEventPhase currentPhase = raidEvent.GetCurrentPhase();
		GSRaidEventPhase.TitanPhase titanPhase = GSRaidEventPhase.TitanPhase.Invalid;
		// During the main phase the raid's live phase is used, or Invalid if it has none.
		// Post-phase and ended use Enraged; future, pre-phase and any other state use Dormant.
		switch (m_Event.schedule.state)
		{
			case ScheduleState.MainPhase:
				titanPhase = currentPhase == null ? GSRaidEventPhase.TitanPhase.Invalid : currentPhase.Phase;
				break;
			case ScheduleState.PostPhase:
			case ScheduleState.Ended:
				titanPhase = GSRaidEventPhase.TitanPhase.Enraged;
				break;
			case ScheduleState.Future:
			case ScheduleState.PrePhase:
			default:
				titanPhase = GSRaidEventPhase.TitanPhase.Dormant;
				break;

		}

		// These goals decide both where the reward items sit and how far the slider is filled.
		m_Goals = raidEvent.GetGoalsByPhase(titanPhase);
		m_ResourceNameText.text = LocUtil.Localize(m_Event.resourceName);

		// Old items are destroyed before SetupGoals appends new ones, so repeated setups do not
		// stack duplicate items.
		CleanUpRewardItems();
		SetupResourceEarnedContainer();
		SetupSlider();
		SetupGoals();
	}

	/// <summary>
	/// The caller supplies the phase instead of it being derived from the schedule. The slider
	/// animates from its current value to the new fraction.
	/// </summary>
	public void SetupWithAnimation(ProgressionEvent progressionEvent, GSRaidEventPhase.TitanPhase phase)
	{
		Debug.LogFormat("Setting up animated raid progress tracker with phase {0}", phase);
		m_Event = progressionEvent;
		RaidEvent raidEvent = m_Event.GetLinkedRaidEvent();

		m_Goals = raidEvent.GetGoalsByPhase(phase);
		Debug.LogFormat("Goal count: {0}", m_Goals.Count);
		m_Goals.ForEach(goal =>
		{
			Debug.LogFormat("Goal: {0}", goal.id);
		});
		m_ResourceNameText.text = LocUtil.Localize(m_Event.resourceName);

		CleanUpRewardItems();
		SetupResourceEarnedContainer();
		SetupSliderAnimated();
		SetupGoals();
	}

	public void UpdateDisplay()
	{
		SetupResourceEarnedContainer();
		SetupSlider();
		UpdateGoals();
	}

	/// <summary>
	/// Returns the rect of the first reward item whose goal id matches, or null if none matches,
	/// for example before any setup has run.
	/// </summary>
	public RectTransform GetTooltipButtonTransform(string goalID)
	{
		for(int i = 0; i < m_RewardItems.Count; i++)
		{
			if(m_RewardItems[i].GetGoalID() == goalID)
			{
				return m_RewardItems[i].GetComponent<RectTransform>();
			}
		}
		return null;
	}

	void CleanUpRewardItems()
	{
		// With a null or empty list there is nothing to destroy, and the log records which case
		// occurred.
		if(m_RewardItems == null || m_RewardItems.Count <= 0)
		{
			Debug.LogFormat("Reward items is null or empty, null: {0}", m_RewardItems == null);
			return;
		}

		Debug.LogFormat("Cleaning up reward items");
		for(int i = 0; i < m_RewardItems.Count; i++)
		{
			GameObject.Destroy(m_RewardItems[i].gameObject);
		}
		m_RewardItems.Clear();
	}

	void SetupResourceEarnedContainer()
	{
		var nextGoalRequiredCount = m_Event.GetNextSharedGoalRequiredCount();
		// When shared goals can't be collected, the cap is raised to the current progress, so the
		// full amount is shown.
		if (!m_Event.CanCollectSharedGoals())
		{
			nextGoalRequiredCount = m_Event.sharedProgress;
		}

		// The shown count is capped at the next goal. For example, progress 750 with a next goal
		// of 500 displays x500 while goals are collectible.
		long temporarySharedProgress = (long)Mathf.Min(m_Event.sharedProgress, nextGoalRequiredCount);
		string localizedEarnableResourceName = LocUtil.Localize(m_Event.resourceName);
		m_ResourceEarnedText.text = LocUtil.Localize("Data_GSProgressionEvent_ResourceEarned", localizedEarnableResourceName);
		m_ResourceCountText.text = "x" + temporarySharedProgress;

		float adjustedFractionalValue = GetAdjustedFractionalValue();
		// The counter sits at the slider's fraction along the parent's width. With xMin -200, xMax
		// 200 and a fraction of 0.5, x is 0.
		float x = Mathf.Lerp(m_RewardItemParent.rect.xMin, m_RewardItemParent.rect.xMax, adjustedFractionalValue);
		m_ResourceEarnedContainer.anchoredPosition = new Vector2(x, 0f);
	}

	void SetupSlider()
	{
		m_TargetSlider.value = GetAdjustedFractionalValue();
		SetSliderColor();
	}

	void SetupSliderAnimated()
	{
		SetSliderColor();
		float from = m_TargetSlider.value;
		float to = GetAdjustedFractionalValue();
		StartCoroutine(AnimateSlider(from, to, m_SliderAnimationDuration));
	}

	void SetSliderColor()
	{
		if (m_TargetSlider.fillRect != null)
		{
			Image targetImage = m_TargetSlider.fillRect.GetComponent<Image>();
			if (targetImage != null)
			{
				targetImage.color = m_Event.SharedProgressBarColor;
			}
		}
	}

	IEnumerator AnimateSlider(float from, float to, float duration)
	{
		// delta is the share of the animation covered per second. A zero or negative duration uses
		// 1000, which finishes in about one frame.
		float delta = (duration > 0.0f ? 1.0f / duration : 1000.0f);
		float lerp = 0.0f;
		while (lerp < 1)
		{
			m_TargetSlider.value = Mathf.SmoothStep(from, to, lerp);
			lerp = Mathf.Clamp01(lerp + delta * Time.deltaTime);
			yield return null;
		}
	}

	void SetupGoals()
	{
		// Width 400 with 4 goals gives 100 per slot. Items go to xMin+100, xMin+200 and so on, so
		// the last goal lands on xMax. A single goal is placed at xMax, and zero goals create
		// nothing.
		float width = m_Goals.Count > 0 ? m_RewardItemParent.rect.width / m_Goals.Count : 0f;
		float posX = m_Goals.Count > 1 ? m_RewardItemParent.rect.xMin + width : m_RewardItemParent.rect.xMax;
		float posY = 0f;
		// The prefab is active while it is cloned so the clones start active. It is then switched
		// off again so the template stays hidden.
		m_RewardItemPrefab.SetActive(true);
		for (int i = 0; i < m_Goals.Count; i++)
		{
			var anchoredPosition = new Vector2(posX, posY);
			CreateGoalItem(m_Goals[i], anchoredPosition);
			posX += width;
		}
		m_RewardItemPrefab.SetActive(false);
	}

	void CreateGoalItem(GSProgressionEventGoal goalData, Vector2 anchoredPosition)
	{
		GameObject goalItem = Instantiate(m_RewardItemPrefab);
		RectTransform rect = goalItem.transform as RectTransform;
		// Passing false keeps local values, so anchoredPosition is measured inside the parent.
		rect.SetParent(m_RewardItemParent, false);
		rect.anchoredPosition = anchoredPosition;

		var rewardListItem = goalItem.GetComponent<listItem_EventRaidReward>();
		rewardListItem.Setup(m_Event, goalData);
		m_RewardItems.Add(rewardListItem);
	}

	void UpdateGoals()
	{
		for (int i = 0; i < m_RewardItems.Count; i++)
		{
			m_RewardItems[i].UpdateDisplay();
		}
	}

	/// <summary>
	/// Returns 0 when there is no progress. A collected goal adds its full share. A goal that is
	/// reached but not collected adds its full share and stops the walk. The first unreached goal
	/// adds a share interpolated from the previous goal's count (or 0) and stops. Example: goals at
	/// 100, 200, 300 and 400 give 0.25 each; with the first collected and progress at 150, the
	/// result is 0.25 + 0.5×0.25 = 0.375.
	/// </summary>
	float GetAdjustedFractionalValue()
	{
		var progress = m_Event.GetProgress();
		if (progress == null)
		{
			return 0f;
		}

		if (!m_Event.CanCollectSharedGoals())
		{
			return GetCantCollectAdjustedValue();
		}

		float result = 0f;
		// With zero goals this divides by zero, but the loop never runs, so the result stays 0.
		float percentagePerGoal = 1f / m_Goals.Count;
		for (int i = 0; i < m_Goals.Count; i++)
		{
			// They've done enough to make the current goal collectible
			if (progress.SharedProgress >= m_Goals[i].requiredCount && !progress.IsGoalCollected(m_Goals[i].id))
			{
				result += percentagePerGoal;
				break;
			}

			// They already collected the current goal
			if (progress.IsGoalCollected(m_Goals[i].id))
			{
				result += percentagePerGoal;
			}
			// they haven't done enough to make this current goal collectible
			// are b/w the previous goal and the current one
			else
			{
				if (i > 0)
				{
					long prevValue = m_Goals[i - 1].requiredCount;
					float interpVal = Mathf.InverseLerp(prevValue, m_Goals[i].requiredCount, progress.SharedProgress);
					float adjustedVal = MathUtil.ConvertRange(interpVal, 0f, 1f, 0f, percentagePerGoal);
					result += adjustedVal;
				}
				else
				{
					float interpVal = Mathf.InverseLerp(0f, m_Goals[i].requiredCount, progress.SharedProgress);
					float adjustedVal = MathUtil.ConvertRange(interpVal, 0f, 1f, 0f, percentagePerGoal);
					result += adjustedVal;
				}
				break;
			}
		}

		return result;
	}

	/// <summary>
	/// Works like the method above but ignores collected state. Every reached goal adds its full
	/// share, and the first unreached goal is interpolated. Example: goals at 100 and 200 with
	/// progress 150 give 0.5 + 0.5×0.5 = 0.75.
	/// </summary>
	float GetCantCollectAdjustedValue()
	{
		var progress = m_Event.GetProgress();
		if (progress == null)
		{
			return 0f;
		}

		float result = 0f;
		float percentagePerGoal = 1f / m_Goals.Count;
		for (int i = 0; i < m_Goals.Count; i++)
		{
			// They've done enough to make the current goal collectible
			if (progress.SharedProgress >= m_Goals[i].requiredCount)
			{
				result += percentagePerGoal;
			}
			else // They aren't close enough to the current goal yet
			{
				// The first goal interpolates from zero.
				long prevValue = i <= 0 ? 0 : m_Goals[i - 1].requiredCount;
				float interpVal = Mathf.InverseLerp(prevValue, m_Goals[i].requiredCount, progress.SharedProgress);
				float adjustedVal = MathUtil.ConvertRange(interpVal, 0f, 1f, 0f, percentagePerGoal);
				result += adjustedVal;
				break;
			}
		}

		return result;
	}
}
