/*
 * Shows the invasion phase countdown on every update. ToMap sets m_ToMap and closes the menu, and
 * OnDisable then opens the map before running the base cleanup.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class menu_EventInvasion : EventMenu<InvasionEvent>
{
    protected override void OnUpdate()
    {
        m_PhaseTimer.text = LocUtil.Localize("TXT_UI_Invasion_Timer", TimeStringConverter.SecToString(GSInvasionEventPhase.TimeLeft(m_Event), TimeStringConverter.timeFormat.dayHourMinSec_Letters));
    }
    
    protected override void OnDisable()
    {
        if (m_ToMap)
            VillageManager.Instance.ButtonMap();
        base.OnDisable();
    }

    public void ToMap()
    {
        m_ToMap = true;
        CloseMenu();
    }
}
