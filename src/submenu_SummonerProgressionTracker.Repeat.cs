/*
 * Animates a progression event's personal progress bar from its previous value to the current one,
 * one reward tier at a time. Initialize stores the event and fills the title, tooltip, bar colour
 * and icon. Show runs only in the main phase and only when progress has changed; it draws the
 * starting state, stops any earlier run and starts ProgressCoroutine. The coroutine waits the
 * chosen opening delay, zooms the window open and fills each goal segment over m_ProgressDuration
 * seconds until it reaches the end value, optionally zooming closed afterwards. Disabling hides
 * the window at once and stops the animation.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

public partial class submenu_SummonerProgressionTracker : SubMenu
{
	/// <summary>
	/// ProgressCoroutine reads m_OpeningDelays[(int)value], so the array needs an entry for each
	/// value used.
	/// </summary>
	public enum DelayDuration
	{
		Immediate,
		Short,
		Long,
		Summon,
		Purchase	
	}

	public submenu_SummonerProgressionTracker() : base()
	{
		m_ProgressDuration = 1.0f;
		m_OpeningDelays = new float[0];
		m_PreSequenceDelay = 0.25f;
		m_PostSequenceDelay = 1.0f;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		HideImmediate();
	}

	public void Initialize(ProgressionEvent eventData)
	{
		if (eventData == null)
			return;

		m_EventData = eventData;

		m_EventTitleText.text = LocUtil.Localize(m_EventData.title);

		m_ResourceTooltip.SetTooltip(m_EventData.resourceTooltipID);

		if (m_ProgressBarImage != null)
		{
			m_ProgressBarImage.color = m_EventData.PersonalProgressBarColor;
		}

		var progresisonItem = DB.ItemDB.GetItem(m_EventData.progressionId);

		if (progresisonItem != null)
		{
			m_ResourceImage.SetSprite(progresisonItem.img, false);
		}
	}

	public void Show(bool hideWhenComplete = false, DelayDuration delayType = DelayDuration.Immediate)
	{
		if (m_EventData == null || m_EventData.schedule.state != ScheduleState.MainPhase)
			return;

		var previousProgressEntry = m_EventData.GetPreviousProgress();

		if (previousProgressEntry == null)
			return;

		var start = previousProgressEntry.PersonalProgress;
		var end = m_EventData.personalProgress;

		var finalGoal = m_EventData.GetFinalPersonalGoal();

		// Nothing is shown if there is no final goal or the previous progress already exceeds it.
		if (finalGoal == null || start > finalGoal.requiredCount)
			return;

		if (start != end)
		{
			SetupFromProgress(start);

			StopProgressCoroutine();

			m_ProgressCoroutine = StartCoroutine(ProgressCoroutine(start, end, hideWhenComplete, delayType));
		}
	}

	public void Hide()
	{
		// The coroutine is stopped only once the closing zoom finishes.
		ZoopAnimation.StartZoop(m_MainWindow, false, StopProgressCoroutine);
	}

	public void HideImmediate()
	{
		StopProgressCoroutine();

        if (m_MainWindow != null)
        {
			m_MainWindow.SetActive(false);
        }
	}

	IEnumerator ProgressCoroutine(long start, long end, bool hideWhenComplete, DelayDuration delayType)
	{
		var delay = m_OpeningDelays[(int)delayType];

		if (delay > 0.0f)
		{
			yield return new WaitForSeconds(delay);
		}

		bool zooped = false;

		ZoopAnimation.StartZoop(m_MainWindow, true, () => { zooped = true; });

		// Segment filling waits for the opening zoom's completion callback.
		yield return new WaitUntil(() => { return zooped; });

		if (m_PreSequenceDelay > 0.0f)
		{
			yield return new WaitForSeconds(m_PreSequenceDelay);
		}

		var currentProgress = start;

		do
		{
			// Each pass fills one goal's segment, from the previous goal's required count (0 for
			// the first) up to this goal's. The text is clamped to the start and end values, e.g.
			// with goals 100 and 200, start 50 and end 150, the first segment counts 50 to 100
			// while the slider moves 0.5 to 1.
			var targetGoal = m_EventData.GetNextPersonalGoalByProgress(currentProgress);

			if (targetGoal == null)
				break;

			var previousGoal = m_EventData.GetPersonalGoalByIndex(targetGoal.goalIndex - 1);

			var goalStart = previousGoal == null ? 0 : previousGoal.requiredCount;

			var textStart = (long)Mathf.Max(goalStart, start);
			var textEnd = (long)Mathf.Min(targetGoal.requiredCount, end);

			m_RewardTierText.text = LocUtil.Localize("TXT_UI_ProgressionEvent_RewardTier", targetGoal.goalIndex);

			var timer = 0.0f;
			// delta is the fraction of the segment per second; a zero duration uses 1e3, so a
			// segment finishes in about one frame.
			var delta = m_ProgressDuration > 0.0f ? 1.0f / m_ProgressDuration : 1e3f;

			while (timer < 1.0f)
			{
				timer = Mathf.Clamp01(timer + delta * Time.deltaTime);

				var textValue = ConvertValue(timer, 0.0f, 1.0f, textStart, textEnd);
				var sliderValue = ConvertValue(textValue, goalStart, targetGoal.requiredCount, 0.0f, 1.0f);

				m_Slider.value = sliderValue;
				m_ProgressText.text = String.Format("{0}/{1}", (int) textValue, targetGoal.requiredCount);

				if (timer >= 1.0f)
				{
					// A finished segment sets progress to the goal's full count, which ends the
					// loop once it reaches end.
					currentProgress = targetGoal.requiredCount;

                    if (m_MidSequenceDelay > 0.0f)
                    {
						yield return new WaitForSeconds(m_MidSequenceDelay);
                    }
				}

				yield return null;
			}
		}
		while (currentProgress < end);

		if (m_PostSequenceDelay > 0.0f)
		{
			yield return new WaitForSeconds(m_PostSequenceDelay);
		}

		if (hideWhenComplete)
		{
			ZoopAnimation.StartZoop(m_MainWindow, false);
		}
	}

	void SetupFromProgress(long progress)
	{
		var goal = m_EventData.GetNextPersonalGoalByProgress(progress);

		if (goal != null)
		{
			var previousGoal = m_EventData.GetPersonalGoalByIndex(goal.goalIndex - 1);

			var goalStart = previousGoal == null ? 0 : previousGoal.requiredCount;
			
			m_RewardTierText.text = LocUtil.Localize("TXT_UI_ProgressionEvent_RewardTier", goal.goalIndex);
			m_Slider.value = ConvertValue(progress, goalStart, goal.requiredCount, 0.0f, 1.0f);
			m_ProgressText.text = String.Format("{0}/{1}", progress, goal.requiredCount);
		}
	}

	/// <summary>
	/// Linear remap between ranges, e.g. 150 in 100..200 becomes 0.5 in 0..1.
	/// </summary>
	float ConvertValue(float value, float oldMin, float oldMax, float newMin, float newMax)
	{
		return (((value - oldMin) / (oldMax - oldMin)) * (newMax - newMin)) + newMin;
	}

	void StopProgressCoroutine()
	{
		if (m_ProgressCoroutine != null)
		{
			StopCoroutine(m_ProgressCoroutine);
		}
	}
}
