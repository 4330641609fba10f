/*
 * Shows a scheduled event's countdown and gates its Go button by the event's time window and by
 * whether its schedule resolves. OnInitialize picks one of three states from the start and end
 * timestamps, stores the schedule id and active flag, and rewires the button. OnGoClicked later
 * rereads both fields before acting.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class NewsMenuEvent : NewsMenuContent
{
	protected override void OnInitialize(ServerObjects.News content)
	{
		if (content != null)
		{
			// Example: with start 1000, end 5000 and now 900, there are 100 seconds to start, so
			// the start countdown shows and the event counts as inactive.
			int secondsToStart = (int)content.startTime - (int)DBTimeHelper.GetCurrentDBTimestamp();
			int secondsToEnd = (int)content.endTime - (int)DBTimeHelper.GetCurrentDBTimestamp();
			if (secondsToStart > 0)
			{
				m_TimerTitle.text = LocUtil.Localize("TXT_UI_Events_Start_Countdown");
				m_TimerText.text = TimeStringConverter.SecToString(secondsToStart, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
				m_EventActive = false;
			}
			else if (secondsToEnd > 0)
			{
				m_TimerTitle.text = LocUtil.Localize("TXT_UI_Events_End_Countdown");
				m_TimerText.text = TimeStringConverter.SecToString(secondsToEnd, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
				m_EventActive = true;
			}
			else
			{
				m_TimerTitle.text = LocUtil.Localize("TXT_SCRIPTS_Event_EventEnded");
				m_EventActive = false;
			}
			m_ScheduleID = content.EventScheduleID;
			GSSchedule schedule = GSSchedule.ByScheduleItemID(m_ScheduleID);
			if (schedule != null && m_EventActive)
			{
				UIDesaturater.SetDesaturated(m_GoButton, false);
				// Listeners are cleared before adding, so repeated initialization does not stack
				// handlers.
				m_GoButton.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
				m_GoButton.GetComponentInChildren<Button>().onClick.AddListener(OnGoClicked);
			}
			else
			{
				UIDesaturater.SetDesaturated(m_GoButton, true);
				m_GoButton.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
				// When the event is active but its schedule is missing, or it ends exactly now, no
				// listener is added and the greyed button does nothing.
				if (secondsToStart > 0)
				{
					m_GoButton.GetComponentInChildren<Button>().onClick.AddListener(delegate
					{
						Tooltip.Get().OpenTooltip("EventNotStartedLB");
					});
				}
				else if (secondsToEnd < 0)
				{
					m_GoButton.GetComponentInChildren<Button>().onClick.AddListener(delegate
					{
						Tooltip.Get().OpenTooltip("EventOver");
					});
				}
			}
			base.gameObject.SetActive(true);
		}
	}

	public void OnGoClicked()
	{
		if (!string.IsNullOrEmpty(m_ScheduleID))
		{
			GSSchedule schedule = GSSchedule.ByScheduleItemID(m_ScheduleID);
			// Triggers the schedule's badge action, then closes the mail menu.
			if (schedule != null && m_EventActive)
			{
				GSSchedule.GetSchedulable(schedule).BadgeClicked();
				VillageManager.TryGetMenu<menu_Mail>().CloseMenu();
			}
		}
	}
}
