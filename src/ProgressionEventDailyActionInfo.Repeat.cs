/*
 * Shows an event's daily actions: the number remaining, or a countdown to the reset once none
 * remain. If no progress is cached, Setup hides the object and asks the server. The reply reveals
 * the object and runs SetupInternal only when the reset time is not after the event's end. Update
 * handles the once-a-second countdown, the delayed auto tooltip, and closing the tooltip on a
 * click outside it.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class ProgressionEventDailyActionInfo : MonoBehaviour
{
	private void Start()
	{
		m_InfoButton.onClick.AddListener(OnInfoButtonClicked);
	}

	private void Update()
	{
        // Reset the tooltip toggle with an 'R' key press
        if (Input.GetKeyDown(KeyCode.R))
        {
            // Removes the stored PlayerPrefs key for this event's id.
            PlayerPrefs.DeleteKey("ProgressionEventDailyActionAutoTooltip" + m_EventData.id);
        }

		if (m_RefreshTimer.HasValue)
		{
			// A null timer means the countdown is off. It ticks once per accumulated second.
			m_RefreshTimer = Mathf.Clamp01(m_RefreshTimer.Value + Time.deltaTime);
			if (m_RefreshTimer >= 1f)
			{
				m_RefreshTimer = 0f;

				long timeLeft = (m_ResetTimestamp - DBTimeHelper.GetCurrentDBTimestamp());
				// Once the reset time has passed, the countdown stops and progress is fetched
				// again.
				if(timeLeft >= 0)
				{
					string timeString = TimeStringConverter.SecToString((int)timeLeft, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
					m_Text.text = LocUtil.Localize(m_EventData.dailyActionsTimerText, timeString).Replace("\n", " ");
				}
				else
				{
					// If the progression data  is out of date, check it from the server
					m_RefreshTimer = null;
					GetProgress();
				}
			}
		}

		if (m_TooltipTimer.HasValue)
		{
			// The auto tooltip opens half a second after its timer starts at 0.
			m_TooltipTimer = Mathf.Clamp(m_TooltipTimer.Value + Time.deltaTime, 0f, 0.5f);
			if (m_TooltipTimer >= 0.5f)
			{
				m_TooltipTimer = null;
				ShowTooltip();
			}
		}

		// A click outside the open tooltip closes it with an animation.
		if (m_TooltipContainer.activeInHierarchy && m_TooltipTransform != null && Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(m_TooltipTransform, Input.mousePosition))
		{
			HideToolTip(false);
		}
	}

	public void Setup(ProgressionEvent eventData)
	{
		m_TooltipTransform = m_TooltipContainer.transform as RectTransform;
		m_EventData = eventData;
		m_EventProgress = m_EventData.GetProgress();
        if (m_EventProgress == null)
        {
			// Deactivate until we get the progress from the server
			gameObject.SetActive(false);
			GetProgress();
		}
		else
		{
			SetupInternal();
		}
	}

	private void SetupInternal()
	{
		if (m_EventProgress.DailyActions.HasActionsRemaining)
		{
			var dailyActionData = m_EventData.GetProgress().DailyActions;
			int actionsRemaining = dailyActionData.RemainingActions;
			m_Text.text = LocUtil.Localize(m_EventData.dailyActionsRemainingText, actionsRemaining, dailyActionData.MaxDailyActions).Replace("\n", " ");
		}
		else
		{
			// Starting the timer at 1 and calling Update fills in the countdown text immediately,
			// instead of after a second.
			m_RefreshTimer = 1f;
			m_ResetTimestamp = m_EventData.GetProgress().DailyActions.ResetTimestamp;
			Update();
		}

		SetupTooltip();
		HideToolTip(true);

		// The auto tooltip is scheduled only while an id is set and it has not been seen. It is
		// marked as seen as soon as it is scheduled.
		if (!string.IsNullOrEmpty(m_EventData.dailyActionsAutoTooltipID) && !m_EventData.DidShowDailyActionAutoTooltip())
		{
			m_TooltipTimer = 0f;
			m_EventData.MarkDailyActionAutoTooltipSeen();
		}
	}

	private void SetupTooltip()
	{
		GSTooltip tooltip = GSTooltip.ByID(m_EventData.dailyActionsAutoTooltipID);
		m_TooltipHeaderText.text = tooltip.localizedHeaderText;
		m_TooltipBodyText.text = tooltip.localizedInfoText;

		// The layout is rebuilt first so the height read below is current. The tooltip is then
		// raised by half its height.
		LayoutRebuilder.ForceRebuildLayoutImmediate(m_TooltipTransform);

		float height = m_TooltipTransform.rect.height / 2f;
		m_TooltipTransform.anchoredPosition = new Vector2(0f, height);
	}

	private void HideToolTip(bool instant)
	{
		if (instant)
		{
			m_TooltipContainer.SetActive(false);
		}
		else
		{
			ZoopAnimation.StartZoop(m_TooltipContainer, false);
		}
	}

	private void ShowTooltip()
	{
		ZoopAnimation.StartZoop(m_TooltipContainer);
	}

	private void OnInfoButtonClicked()
	{
		ShowTooltip();
	}


	void GetProgress()
	{
		ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(m_EventData.id, delegate (ProgressionEventProgress progress)
		{
			if (progress != null)
			{
				m_EventProgress = progress;
				// If we're outside of the event window and the progress hasn't been reset,
				// leave the tracker and the event hidden.
				if (m_EventProgress.DailyActions.ResetTimestamp <= DBTimeHelper.ConvertToTimestamp(m_EventData.schedule.end))
				{
					gameObject.SetActive(true);
					SetupInternal();
				}
			}
		});
	}
}
