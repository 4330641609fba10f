/*
 * Shows an XP event's period countdown and ties the fight button's look to whether a period is
 * running. OnUpdate refreshes the timer only when the server-time timestamp changes.
 * UpdatePeriodTimer picks between a running period, the next one, or none, and ToMap leaves for
 * the map only during a running period.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class Menu_EventXP : EventMenu<ExpEvent> 
{
    protected override void OnUpdate()
    {
        // Comparing against the stored timestamp limits the rebuild to once per timestamp change
        // rather than every frame.
        if(m_Event != null && m_timeSeconds != DBTimeHelper.GetCurrentDBTimestamp()) 
        {
            m_timeSeconds = DBTimeHelper.GetCurrentDBTimestamp();
            UpdatePeriodTimer();
		}
    }

    private void UpdatePeriodTimer()
    {
        int eventTime;

        System.TimeSpan ts = m_Event.schedule.TimeElapsed;
        eventTime = Mathf.FloorToInt((float)ts.TotalSeconds);

        if (m_Event != null)
        {
            GSExpEventPeriod runningPeriod = m_Event.CurrentlyRunningPeriod();
            if (runningPeriod != null)
            {
                System.DateTime dbTime = DBTimeHelper.GetCurrentDBDateTime();
                System.TimeSpan elapsed = dbTime.Subtract(m_Event.schedule.start);
                // timeOff and timeOn are offsets from the schedule start, so the remaining time is
                // the offset minus the seconds elapsed; example: timeOff 7200 with 5000 elapsed
                // shows 2200 seconds.
                int timer = runningPeriod.timeOff - (int)elapsed.TotalSeconds;
                m_PhaseTimer.text = LocUtil.Localize("TXT_SCRIPTS_ExpEvent_RunningTimer", TimeStringConverter.SecToString(timer, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
                UIDesaturater.SetDesaturated(m_FightButton, false);
            }
            else
            {
                GSExpEventPeriod period = m_Event.NextPeriod();
                if (period != null)
                {
                    System.DateTime dbTime = DBTimeHelper.GetCurrentDBDateTime();
                    System.TimeSpan elapsed = dbTime.Subtract(m_Event.schedule.start);
                    int timer = period.timeOn - (int)elapsed.TotalSeconds;
                    m_PhaseTimer.text = LocUtil.Localize("TXT_SCRIPTS_ExpEvent_NextRunningPeriod", TimeStringConverter.SecToString(timer, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
                }
                else
                {
                    m_PhaseTimer.text = LocUtil.Localize("TXT_SCRIPTS_ExpEvent_NoRunningPeriod");
                }
                // The button is only desaturated, not disabled; ToMap shows a tooltip instead of
                // leaving when no period is running.
                UIDesaturater.SetDesaturated(m_FightButton, true);
            }
        }
    }
    protected override void OnDisable()
    {
        if (m_ToMap)
            VillageManager.Instance.ButtonMap();
        base.OnDisable();
    }

    public void ToMap()
    {
        GSExpEventPeriod runningPeriod = m_Event.CurrentlyRunningPeriod();
        if (runningPeriod != null)
        {
            m_ToMap = true;
            CloseMenu();

        }
        else
        {
            Tooltip.Get().OpenTooltip("XPEvent_DisabledFight");
        }

    }
}
