/*
 * Chat row for a guild activity entry. It looks up the activity log by the entry's id, applies the
 * base styling, and then fills in the time, the localized body with the log's values, the player
 * name, the rank and the image.
 */
using UnityEngine;

public partial class GuildActivityObject : GuildChatObject
{
    // Used to display the activity messages

    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry)
    {
        m_GuildActivityLog = GuildManager.Instance.m_GuildActivityLog[entry.m_id];
        base.Init(message, entry);
        if (m_TimeStamp != null)
        {
            // Uses the elapsed time stored on the log rather than working it out from the current
            // time.
            m_TimeStamp.text = TimeStringConverter.SecToString((int)m_GuildActivityLog.elapsedTime,
                TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        }
        m_Body.text = LocUtil.Localize(message.bodyLoc, m_GuildActivityLog.vals);
        string playerName = m_GuildActivityLog.userName;
        if (m_PlayerName != null)
        {
            m_PlayerName.text = playerName;
        }
        if (m_Rank != null)
        {
            // Whether the rank shows is set by the message definition; its text is only set while
            // the user is still found in the guild, and otherwise keeps its old value.
            m_Rank.gameObject.SetActive(message.rank);
            GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(m_GuildActivityLog.userID);
            if (member != null)
            {
                m_Rank.text = menu_Guild.GetRankStringForRank(member.MemberRank);
            }
        }
        if (m_Sprite != null && !string.IsNullOrEmpty(message.image))
        {
            m_Sprite.SetSprite(message.image, false);
        }
    }
}
