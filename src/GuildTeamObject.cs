/*
 * Shows a team shared through the guild activity log: the player's name, a localized body,
 * optional sub text and hero portraits built from the log's characters.
 */
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;
public class GuildTeamObject : GuildChatObject
{
    ServerObjects.GuildActivityLog m_GuildActivityLog;

    [SerializeField] List<listItem_FavoriteHero> m_Portraits = new List<listItem_FavoriteHero>();

    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry){
        m_GuildActivityLog = Singleton<GuildManager>.Instance.m_GuildActivityLog[entry.m_id];
        
        base.Init(message, entry);

        m_PlayerName.text = m_GuildActivityLog.userName;

        // Tower team shares put the first log value in the rank label; other types format it into
        // the body. Both paths need at least one value.
        if (entry.m_ChatType == ChatType.towerTeamShare){
            m_Body.text = LocUtil.Localize(message.bodyLoc);
            m_Rank.text = m_GuildActivityLog.vals[0].ToString();
        } else {
            m_Body.text = LocUtil.Localize(message.bodyLoc, m_GuildActivityLog.vals[0]);
        }

        if (m_Sub != null && !string.IsNullOrEmpty(message.subLoc))
        {
            // The second log value, when present, fills the sub text.
            if (m_GuildActivityLog.vals.Length > 1){
                LocUtil.LocalizeAndAssignText(m_Sub, message.subLoc, m_GuildActivityLog.vals[1]);
            } else {
                LocUtil.LocalizeAndAssignText(m_Sub, message.subLoc);
            }
        }

        for (int i = 0; i < m_Portraits.Count; i++){
            // Portrait slots beyond the log's character count are hidden. Characters beyond the
            // slot count are not shown.
            bool hasCharacter = m_GuildActivityLog.chars.Length > i;

            m_Portraits[i].gameObject.SetActive(hasCharacter);

            if (hasCharacter)
            {
                m_Portraits[i].Setup(m_GuildActivityLog.chars[i].MakeCharacter());
            }
        }
    }
}
