/*
 * Shows the spacer text, filled with the event's teams-per-guild value looked up in static data by
 * event ID.
 */
using UnityEngine;

public partial class listItem_RaidEventTeamSpacer : MonoBehaviour
{
    public void Setup(RaidEventData raidEventData)
    {
        GSRaidEvent raidEventStaticData = GSStaticData<GSRaidEvent>.ByID(raidEventData.EventID);
        m_Text.text = LocUtil.Localize("TXT_UI_EventRaid_GuildTeamsDescription", raidEventStaticData.TeamsPerGuild);
    }
}
