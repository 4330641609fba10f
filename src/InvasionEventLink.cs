using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Description:  Our event link from xml defs to link an invasionBattle with a prefab.
/// </summary>
public partial class InvasionEventLink : EventLinkBase<InvasionEvent>
{
    /// <summary>
    /// A negative start value makes the first main-phase update refresh the timer text immediately.
    /// </summary>
    public InvasionEventLink()
    {
        m_UpdateTimer = -1f;
    }

    void Start()
    {
        // Since this can be activated by the schedule before the link
        // manager starts up we try to update immediately in case we missed
        // a status change and need to show the banner.
        if (m_Event != null)
        {
            OnUpdate();
        }
    }

    protected override void OnUpdate()
    {
        if (m_Event.schedule.state != ScheduleState.MainPhase) { return; }
        // Unscaled time keeps the countdown text refreshing when the game time scale is paused or
        // changed.
        m_UpdateTimer -= Time.unscaledDeltaTime;
        if (m_UpdateTimer < 0f)
        {
            m_UpdateTimer = 1f;

            // --------------------------------------------------------------
            // Update the hunt phase description
            // --------------------------------------------------------------
            GSInvasionEventPhase phase = GSInvasionEventPhase.GetCurrentPhase(m_Event);
            if (phase == null)
            {
                m_PhaseTimer.text = Core.Str.EMPTY;
                // With no current phase the text is cleared and the timer stays at one second, so
                // the next check is a second later.
                return;
            }
            // The complete-phase text is used only when the phase is done and that text exists;
            // otherwise the normal timer text is shown.
            string loc = m_Event.IsCurrentPhaseComplete(phase) && !Core.Str.IsEmpty(m_Event.phaseCompleteTimerLoc) ? m_Event.phaseCompleteTimerLoc : m_Event.phaseTimerLoc;
            // With no text key set, the previous timer text is left as it is.
            if (!Core.Str.IsEmpty(loc))
            {
                m_PhaseTimer.text = LocUtil.Localize(loc, TimeStringConverter.SecToString(GSInvasionEventPhase.TimeLeft(m_Event)));
            }
        }
    }
}
