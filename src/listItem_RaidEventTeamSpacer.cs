/*
 * Fills a spacer row's text with a localized description that includes the event's teams-per-guild
 * count.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_RaidEventTeamSpacer : MonoBehaviour {
    [SerializeField]
    private Text m_Text;

    public void Setup(RaidEventData raidEventData) {
        // Looks up the static event definition by the event ID.
        var raidEvent = GSStaticData<GSRaidEvent>.ByID(raidEventData.EventID);
        m_Text.text = LocUtil.Localize("TXT_UI_EventRaid_GuildTeamsDescription", raidEvent.TeamsPerGuild);
    }
}
