/*
 * Shows a player chat message: its text, the sender's sanitized name, rank and time since it was
 * sent. When the message type has a bodyLoc, its localized text replaces the sender's name.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class GuildMessageObject : GuildChatObject
{
    GuildChatMessage m_ChatMessage;

    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry){
        base.Init(message, entry);

        m_ChatMessage = Singleton<GuildManager>.Instance.m_Messages[entry.m_id];
        string playerName = m_ChatMessage.username;

        if (!string.IsNullOrEmpty(message.bodyLoc))
        {
            playerName = LocUtil.Localize(message.bodyLoc);
        }

        if (m_ChatMessage != null){
            m_Body.text = m_ChatMessage.msg;
            m_PlayerName.text = GuildChatObject.GetSafeName(playerName);
            GuildMember m = BlitzHelper.currentUser.guild.GetGuildMemberByID(m_ChatMessage.userID);

            // Rank shows only if the sender is still a guild member and the message type enables
            // ranks.
            m_Rank.gameObject.SetActive(m != null && message.rank);

            if (m != null){
                m_Rank.text = menu_Guild.GetRankStringForRank(m.MemberRank);
            }  

            string time = TimeStringConverter.SecToString((int)(DBTimeHelper.GetCurrentDBTimestamp() - m_ChatMessage.ts), TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            m_TimeStamp.text = time;   
        }
    }

    /// <summary>
    /// Lets the list refresh the rank label without running Init again.
    /// </summary>
    public override void UpdateRank(string rank){
        base.UpdateRank(rank);
        m_Rank.text = rank;
    }
}
