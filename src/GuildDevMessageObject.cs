/*
 * Shows a developer message in the guild chat. It is fetched from GuildManager by entry id and
 * styled by the base class. The body is the localized message, and the name line shows the message
 * type's localized bodyLoc.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;
public class GuildDevMessageObject : GuildChatObject
{
    ServerObjects.DeveloperMessages m_DevMessage;


    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry){
        m_DevMessage = Singleton<GuildManager>.Instance.m_DeveloperMessages[entry.m_id];

        base.Init(message, entry);

        if (m_TimeStamp != null)
        {
            // Age in whole seconds is the current DB timestamp minus the message's ts.
            string time = TimeStringConverter.SecToString((int)(DBTimeHelper.GetCurrentDBTimestamp() - m_DevMessage.ts), TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            m_TimeStamp.text = time;
        }

        m_Body.text = LocUtil.Localize(m_DevMessage.message);

        string playerName = LocUtil.Localize(message.bodyLoc);

        if (m_PlayerName != null){
            m_PlayerName.text = playerName;
        }
    }
}
