/*
 * Row for a guild phase event. The body is localized with the log's values, and the header and sub
 * lines are hidden when their keys are empty. The action button is shown only when the log carries
 * an action.
 */
using UnityEngine;

public partial class GuildEventObject : GuildChatObject
{
    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry)
    {
        base.Init(message, entry);
        m_GuildPhaseLog = GuildManager.Instance.GetLog(entry.m_id);
        m_Body.text = LocUtil.Localize(message.bodyLoc, m_GuildPhaseLog.vals);
        if (m_HeaderText != null)
        {
            bool hasHeader = !string.IsNullOrEmpty(message.headerLoc);
            m_HeaderText.gameObject.SetActive(hasHeader);
            if (hasHeader)
            {
                m_HeaderText.text = LocUtil.Localize(message.headerLoc);
            }
        }
        if (m_Sub != null)
        {
            bool hasSub = !string.IsNullOrEmpty(message.subLoc);
            m_Sub.gameObject.SetActive(hasSub);
            if (hasSub)
            {
                m_Sub.text = LocUtil.Localize(message.subLoc);
            }
        }
        if (m_Button != null)
        {
            // Visibility depends only on the action, although a click may instead open the
            // definition's popup.
            m_Button.SetActive(m_GuildPhaseLog.action != null);
        }
    }

    /// <summary>
    /// The guild menu is always closed first; a set buttonPopup takes priority over the log's
    /// action, and with neither the click only closes the menu.
    /// </summary>
    public void OnButtonClick()
    {
        VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_Guild);
        if (m_Message.buttonPopup != VillageManager.MenuType.None)
        {
            VillageManager.Instance.OpenMenu(m_Message.buttonPopup);
        }
        else if (m_GuildPhaseLog.action != null)
        {
            m_GuildPhaseLog.action();
        }
    }
}
