using System.Collections;
using Core;
using UnityEngine;
using UnityEngine.UI;

/*
 * Description: Shows the progress the summoner has made so far on the current progression event
 *              Slides the progress from the previous progress to the new progress
 */
public class submenu_SummonerProgressionTracker : SubMenu
{
	// Editor Controls
	[SerializeField] private GameObject m_MainWindow;
	[SerializeField] private Text m_EventTitleText;
	[SerializeField] private Text m_RewardTierText;
	[SerializeField] private SpriteSwapper m_ResourceImage;
	[SerializeField] private TooltipButton m_ResourceTooltip;
	[SerializeField] private Slider m_Slider;
	[SerializeField] private Image m_ProgressBarImage;
	[SerializeField] private Text m_ProgressText;
	[SerializeField] private float m_ProgressDuration = 1f;
	[SerializeField][EnumList(typeof(DelayDuration))] float[] m_OpeningDelays = new float[0];
	[SerializeField] private float m_PreSequenceDelay = 0.25f;
	[SerializeField] private float m_MidSequenceDelay;
	[SerializeField] private float m_PostSequenceDelay = 1;

	// Internal Data
	private ProgressionEvent m_EventData;
	private Coroutine m_ProgressCoroutine;

	public enum DelayDuration
	{
		Immediate,
		Short,
		Long,
		Summon,
		Purchase
	}

	#region Initialization
	protected override void OnDisable()
	{
		base.OnDisable();

		// Stops the sequence and hides the window so a later Show starts from a closed panel.
		HideImmediate();
	}

	/// <summary>
	/// Null data is ignored and the previously set event stays in place.
	/// </summary>
	public void Initialize(ProgressionEvent eventData)
	{
		if (eventData == null) return;
		m_EventData = eventData;
		m_EventTitleText.text = LocUtil.Localize(m_EventData.title);
		m_ResourceTooltip.SetTooltip(m_EventData.resourceTooltipID);
		if (m_ProgressBarImage != null) m_ProgressBarImage.color = m_EventData.PersonalProgressBarColor;
		GSItem resource = DB.ItemDB.GetItem(m_EventData.progressionId);
		if (resource != null) m_ResourceImage.SetSprite(resource.img, false);
	}
	#endregion

	#region Show Hide
	public void Show(bool hideWhenComplete = false, DelayDuration delayType = DelayDuration.Immediate)
	{
		// Events must be active to show this
		if (m_EventData == null || m_EventData.schedule.state != ScheduleState.MainPhase) return;
		// ProgressionEvent.ProgressData contains the data that was recorded when the summoner last opened the menu
		ProgressionEventProgress progressData = m_EventData.GetPreviousProgress();
		if (progressData == null) return;
		// Check if the summoner has made progress since then
		long start = progressData.PersonalProgress;
		long end = m_EventData.personalProgress;
		// If summoner is already complete then do not bother the summoner with this
		GSProgressionEventGoal finalGoal = m_EventData.GetFinalPersonalGoal();
		// Progress above the final goal's required count means every tier was already passed
		// before this showing; landing exactly on it still animates.
		if (finalGoal == null || start > finalGoal.requiredCount) return;
		// If progress did not change then do not show this
		if (start == end) return;
		// Setup the text to the start progress
		SetupFromProgress(start);
		// Stop the previous progression if we are particularly quick off the draw
		StopProgressCoroutine();
		m_ProgressCoroutine = StartCoroutine(ProgressCoroutine(start, end, hideWhenComplete, delayType));
	}

	public void Hide()
	{
		// The running sequence is stopped only after the closing zoop finishes, so the bar keeps
		// animating while the panel shrinks.
		ZoopAnimation.StartZoop(m_MainWindow, false, StopProgressCoroutine);
	}

	public void HideImmediate()
	{
		StopProgressCoroutine();
		if (m_MainWindow != null) m_MainWindow.SetActive(false);
	}

	private IEnumerator ProgressCoroutine(long start, long end, bool hideWhenComplete, DelayDuration delayType)
	{
		// The delay type's integer value indexes this array, so it needs one entry per
		// DelayDuration value or this throws.
		float delay = m_OpeningDelays[(int)delayType];
		if (delay > 0) yield return new WaitForSeconds(delay);

		// Present the panel
		bool zooped = false;
		// The flag is set by the zoop callback so the sequence only starts once the panel has
		// finished opening.
		ZoopAnimation.StartZoop(m_MainWindow, true, () => zooped = true);
		yield return new WaitUntil(() => zooped);
		if (m_PreSequenceDelay > 0f) yield return new WaitForSeconds(m_PreSequenceDelay);
		// Process the sliding progress as chunks. Moving along the goals one by one to account for looping goals.
		long currentProgress = start;
		// Runs once per tier that progress crosses, so the bar fills to the edge of each tier
		// before resetting for the next.
		do
		{
			// The next goal that the current progress has not completed yet
			// i.e. progress=5: Goal2=5 -> Goal2
			GSProgressionEventGoal targetGoal = m_EventData.GetNextPersonalGoalByProgress(currentProgress);
			// No further goal means every tier is complete, so the sequence ends early.
			if (targetGoal == null) break;
			// Index 0 has no previous goal, so the first tier's slider starts from zero.
			GSProgressionEventGoal previousGoal = m_EventData.GetPersonalGoalByIndex(targetGoal.goalIndex - 1);
			// Capture the start point of the slider progress for this next goal
			long sliderStartValue = previousGoal != null ? previousGoal.requiredCount : 0;
			// Capture the start point of the text progress for this next goal
			long textStartValue = (long)Mathf.Max(sliderStartValue, start);
			// Capture the end point for the progress for this next goal
			long endValue = (long)Mathf.Min(targetGoal.requiredCount, end);
			// Update the tier to the goal for this next goal
			m_RewardTierText.text = LocUtil.Localize("TXT_UI_ProgressionEvent_RewardTier", targetGoal.goalIndex);
			float timer = 0f;
			// A non-positive duration fills each tier in about one frame instead of dividing by
			// zero.
			float delta = m_ProgressDuration > 0f ? 1f / m_ProgressDuration : 1000f;
			do
			{
				// Clamped so the final frame lands exactly on the tier's end value, which is what
				// ends the inner loop.
				timer = Mathf.Clamp01(timer + (delta * Time.deltaTime));
				// Linearly convert the timer value to the progress value: timer=0.5f progress=50
				float value = ConvertValue(timer, 0, 1, textStartValue, endValue);
				// Linearly convert the progress value to the slider's normalized range: progress=50 sliderValue=0.5f
				m_Slider.value = ConvertValue(value, sliderStartValue, targetGoal.requiredCount, 0, 1);
				// Set the text for the current progress
				m_ProgressText.text = $"{(int)value}/{targetGoal.requiredCount}";
				// For intermediary progress indicators we need to delay before going to the next goal, because progress must be shown to haved filled to the edge before jumping to the next goal.
				if (timer >= 1f)
				{
					// Keep track of how much has been progressed
					currentProgress = targetGoal.requiredCount;
					// Wait if there is a mid-sequence delay. The delay is to ensure that the player has time to see that progress has been fully accumulated
					if (m_MidSequenceDelay > 0f) yield return new WaitForSeconds(m_MidSequenceDelay);
				}
				// Wait the end of the frame
				yield return null;
			} while (timer < 1f);
		} while (currentProgress < end);
		if (m_PostSequenceDelay > 0f) yield return new WaitForSeconds(m_PostSequenceDelay);
		if (hideWhenComplete) ZoopAnimation.StartZoop(m_MainWindow, false, null);
		yield break;
	}

	private void SetupFromProgress(long progress)
	{
		// With no next goal the fields are left unchanged from their previous values.
		GSProgressionEventGoal nextGoal = m_EventData.GetNextPersonalGoalByProgress(progress);
		if (nextGoal != null)
		{
			GSProgressionEventGoal previousGoal = m_EventData.GetPersonalGoalByIndex(nextGoal.goalIndex - 1);
			long sliderStartValue = previousGoal != null ? previousGoal.requiredCount : 0;
			m_RewardTierText.text = LocUtil.Localize("TXT_UI_ProgressionEvent_RewardTier", nextGoal.goalIndex);
			m_Slider.value = ConvertValue(progress, sliderStartValue, nextGoal.requiredCount, 0, 1);
			m_ProgressText.text = $"{progress}/{nextGoal.requiredCount}";
		}
	}
	#endregion

	#region Helpers
	/// <summary>
	/// Linear remap from one range to another, e.g. 50 in 0..100 maps to 0.5 in 0..1; equal oldMin
	/// and oldMax divide by zero.
	/// </summary>
	private float ConvertValue(float value, float oldMin, float oldMax, float newMin, float newMax)
	{
		return (value - oldMin) / (oldMax - oldMin) * (newMax - newMin) + newMin;
	}

	private void StopProgressCoroutine()
	{
		if (m_ProgressCoroutine != null) StopCoroutine(m_ProgressCoroutine);
	}
	#endregion
}
