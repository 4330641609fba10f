/*
 * Renders one guild activity-log entry in the chat list. Init fetches the log from GuildManager by
 * the entry's id, and base.Init then applies the message's colours and sprite. After that, the
 * elapsed time, localized body (filled with the log's values), user name and rank are set.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class GuildActivityObject : GuildChatObject
{
    ServerObjects.GuildActivityLog m_GuildActivityLog;


    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry)
    {
        m_GuildActivityLog = Singleton<GuildManager>.Instance.m_GuildActivityLog[entry.m_id];

        base.Init(message, entry);
        //Empire earned 2000 touch points
        if (m_TimeStamp != null)
        {
            m_TimeStamp.text = TimeStringConverter.SecToString((int)m_GuildActivityLog.elapsedTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        }

        m_Body.text = LocUtil.Localize(message.bodyLoc, m_GuildActivityLog.vals);
        string playerName = m_GuildActivityLog.userName;

        if (m_PlayerName != null){
            m_PlayerName.text = playerName;
        }

        if (m_Rank != null){
            m_Rank.gameObject.SetActive(message.rank);
            // Shows no rank if the logged user is no longer a guild member.
            var member = BlitzHelper.currentUser.guild.GetGuildMemberByID(m_GuildActivityLog.userID);
            // The rank text is blank when the logged user is not found among the guild's members.
            m_Rank.text = member != null ? menu_Guild.GetRankStringForRank(member.MemberRank) : string.Empty;
        }

        if (m_Sprite != null && !string.IsNullOrEmpty(message.image)){
            m_Sprite.SetSprite(message.image);
        }        
    }
}
