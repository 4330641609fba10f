/*
 * Refreshes an invasion event's action button label and optional image about once a second while
 * the event is in its main phase and its current phase is incomplete.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Description:  Our event link from xml defs to link an invasionBattle with a prefab.
/// </summary>
public partial class InvasionActionButtonLink : EventLinkBase<InvasionEvent>
{
    public InvasionActionButtonLink()
    {
        // Starting below zero makes the first OnUpdate refresh at once.
        m_Timer = -1f;
    }

    protected override void OnUpdate()
    {
        m_Timer -= Time.deltaTime;
        if (m_Timer > 0f) { return; }
        if (m_Event.schedule.state != ScheduleState.MainPhase) { return; }
        GSInvasionEventPhase phase = GSInvasionEventPhase.GetCurrentPhase(m_Event);
        if (phase == null || m_Event.IsCurrentPhaseComplete(phase)) { return; }
        // The timer is reset only after a refresh, so while the checks above fail they are retried
        // every frame.
        m_Timer = 1f;
        m_ActionButtonText.text = LocUtil.Localize(m_Event.phaseActionButtonLoc);

        if (m_ActionButtonImage != null)
        {
            if (Core.Str.IsEmpty(m_Event.ActionButtonImage))
            {
                m_ActionButtonImage.gameObject.SetActive(false);
            }
            else
            {
                m_ActionButtonImage.SetSprite(m_Event.ActionButtonImage);
                m_ActionButtonImage.gameObject.SetActive(true);
            }
        }
    }
}
