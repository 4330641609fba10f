/*
 * Row for a developer message: it fetches the message by the entry's id, styles the row, and shows
 * the time since it was posted, the localized message, and the localized bodyLoc text in the name
 * slot.
 */
using UnityEngine;

public partial class GuildDevMessageObject : GuildChatObject
{
    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry)
    {
        m_DevMessage = GuildManager.Instance.m_DeveloperMessages[entry.m_id];
        base.Init(message, entry);
        if (m_TimeStamp != null)
        {
            // The age is the current DB timestamp minus the message's ts, so a difference of 3600
            // shows as one hour.
            var elapsedSeconds = (int)(DBTimeHelper.GetCurrentDBTimestamp() - m_DevMessage.ts);
            var timeReadout = TimeStringConverter.SecToString(elapsedSeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            m_TimeStamp.text = timeReadout;
        }
        m_Body.text = LocUtil.Localize(m_DevMessage.message);
        var playerName = LocUtil.Localize(message.bodyLoc);
        if (m_PlayerName != null)
        {
            m_PlayerName.text = playerName;
        }
    }
}
