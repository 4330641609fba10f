/*
 * Player chat row. It fetches the message by the entry's id, takes the name from the message's
 * username unless the definition's bodyLoc replaces it with localized text, and shows the body,
 * the author's rank and the time since the message was sent.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class GuildMessageObject : GuildChatObject
{
    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry)
    {
        base.Init(message, entry);
        m_ChatMessage = GuildManager.Instance.m_Messages[entry.m_id];
        string rawPlayerName = m_ChatMessage.username;
        // A non-empty bodyLoc overrides the sender's username.
        if (!string.IsNullOrEmpty(message.bodyLoc))
        {
            rawPlayerName = LocUtil.Localize(message.bodyLoc);
        }
        if (m_ChatMessage != null)
        {
            m_Body.text = m_ChatMessage.msg;
            // GetSafeName turns a missing name into a placeholder and decodes the rest.
            m_PlayerName.text = GuildChatObject.GetSafeName(rawPlayerName);

            var member = BlitzHelper.currentUser.guild.GetGuildMemberByID(m_ChatMessage.userID);
            // The rank shows only when the author is still a guild member and the definition
            // allows a rank.
            m_Rank.gameObject.SetActive((member != null && message.rank));
            if (member != null)
            {
                m_Rank.text = menu_Guild.GetRankStringForRank(member.MemberRank);
            }

            // Seconds between now and the message's ts, shown as days, hours, minutes and seconds.
            int elapsed = (int)(DBTimeHelper.GetCurrentDBTimestamp() - m_ChatMessage.ts);
            var timeReadout = TimeStringConverter.SecToString(elapsed, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            m_TimeStamp.text = timeReadout;

        }
    }
    /// <summary>
    /// Puts the given rank text in place directly, without looking up the member.
    /// </summary>
    public override void UpdateRank(string rank)
    {
        base.UpdateRank(rank);
        m_Rank.text = rank;
    }

}
