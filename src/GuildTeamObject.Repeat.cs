/*
 * Row for a shared team. The activity log supplies the player name, the values and the characters.
 * Tower team shares put the first value in the rank slot, while other types format it into the
 * body. Portraits are filled for each character in the log, and spare slots are hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class GuildTeamObject : GuildChatObject
{
    /// <summary>
    /// Starts with an empty portrait list; Init only shows or hides slots that are already in it.
    /// </summary>
    public GuildTeamObject()
    {
        m_Portraits = new List<listItem_FavoriteHero>();
    }

    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry)
    {
        m_GuildActivityLog = GuildManager.Instance.m_GuildActivityLog[entry.m_id];
        base.Init(message, entry);
        m_PlayerName.text = m_GuildActivityLog.userName;
        // The log must hold at least one value, since both branches read vals[0].
        if (entry.m_ChatType == ChatType.towerTeamShare)
        {
            m_Body.text = LocUtil.Localize(message.bodyLoc);
            m_Rank.text = m_GuildActivityLog.vals[0].ToString();
        }
        else
        {
            m_Body.text = LocUtil.Localize(message.bodyLoc, new object[] { m_GuildActivityLog.vals[0] });
        }
        if (m_Sub != null)
        {
            if (!string.IsNullOrEmpty(message.subLoc))
            {
                // The second value is passed only when the log has one.
                if (m_GuildActivityLog.vals.Length > 1)
                {
                    LocUtil.LocalizeAndAssignText(m_Sub, message.subLoc, m_GuildActivityLog.vals[1]);
                }
                else
                {
                    LocUtil.LocalizeAndAssignText(m_Sub, message.subLoc);
                 }
            }
        }
        // Show or hide portraits
        for (int i = 0; i < m_Portraits.Count; ++i)
        {
            // Example: with five slots and three characters, slots 0–2 are set up and slots 3–4
            // are hidden.
            bool shouldShowPortrait = (m_GuildActivityLog.chars.Length > i);
            m_Portraits[i].gameObject.SetActive(shouldShowPortrait);
            if (shouldShowPortrait)
            {
                m_Portraits[i].Setup(m_GuildActivityLog.chars[i].MakeCharacter());
            }
        }
    }
}
