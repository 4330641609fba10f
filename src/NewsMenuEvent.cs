using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class NewsMenuEvent : NewsMenuContent
{
	protected override void OnInitialize(ServerObjects.News content)
	{
		if (content != null)
		{
			// Both offsets are in seconds relative to now. Example: start at 1000, now at 400
			// gives 600 seconds until start.
			int num = (int)content.startTime - (int)DBTimeHelper.GetCurrentDBTimestamp();
			int num2 = (int)content.endTime - (int)DBTimeHelper.GetCurrentDBTimestamp();
			// Not started yet takes priority over the end countdown; once both are zero or below,
			// the event counts as ended.
			if (num > 0)
			{
				m_TimerTitle.text = LocUtil.Localize("TXT_UI_Events_Start_Countdown");
				m_TimerText.text = TimeStringConverter.SecToString(num, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
				m_EventActive = false;
			}
			else if (num2 > 0)
			{
				m_TimerTitle.text = LocUtil.Localize("TXT_UI_Events_End_Countdown");
				m_TimerText.text = TimeStringConverter.SecToString(num2, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
				m_EventActive = true;
			}
			else
			{
				m_TimerTitle.text = LocUtil.Localize("TXT_SCRIPTS_Event_EventEnded");
				m_EventActive = false;
			}
			m_ScheduleID = content.EventScheduleID;
			GSSchedule gSSchedule = GSSchedule.ByScheduleItemID(m_ScheduleID);
			// Listeners are cleared in both branches so repeated Initialize calls never stack
			// handlers on the go button.
			if (gSSchedule != null && m_EventActive)
			{
				UIDesaturater.SetDesaturated(m_GoButton, false);
				m_GoButton.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
				m_GoButton.GetComponentInChildren<Button>().onClick.AddListener(OnGoClicked);
			}
			else
			{
				UIDesaturater.SetDesaturated(m_GoButton, true);
				m_GoButton.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
				if (num > 0)
				{
					m_GoButton.GetComponentInChildren<Button>().onClick.AddListener(delegate
					{
						Tooltip.Get().OpenTooltip("EventNotStartedLB");
					});
				}
				else if (num2 < 0)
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
		// Rechecks the schedule on click because the one found at setup is not kept.
		if (!string.IsNullOrEmpty(m_ScheduleID))
		{
			GSSchedule gSSchedule = GSSchedule.ByScheduleItemID(m_ScheduleID);
			if (gSSchedule != null && m_EventActive)
			{
				GSSchedule.GetSchedulable(gSSchedule).BadgeClicked();
				VillageManager.TryGetMenu<menu_Mail>().CloseMenu();
			}
		}
	}
}
