/*
 * Shows a guild event log entry with optional header, sub text and an action button. The log is
 * fetched via GetLog after base styling, and its values fill the localized body.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class GuildEventObject : GuildChatObject
{
    ServerObjects.GuildActivityLog m_GuildPhaseLog;
    [SerializeField] GameObject m_Button;

    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry){        
        base.Init(message, entry);

        m_GuildPhaseLog = Singleton<GuildManager>.Instance.GetLog(entry.m_id);

        m_Body.text = LocUtil.Localize(message.bodyLoc, m_GuildPhaseLog.vals);

        bool validLoc = false;

        if (m_HeaderText != null){
            // Header and sub labels are hidden when their loc key is empty.
            validLoc = !string.IsNullOrEmpty(message.headerLoc);
            m_HeaderText.gameObject.SetActive(validLoc);
            if (validLoc){
                m_HeaderText.text = LocUtil.Localize(message.headerLoc);
            }
        }

        if (m_Sub != null){
            validLoc = !string.IsNullOrEmpty(message.subLoc);
            m_Sub.gameObject.SetActive(validLoc);
            if (validLoc){
                m_Sub.text = LocUtil.Localize(message.subLoc);
            }
        }        

        if (m_Button != null){
            m_Button.SetActive(m_GuildPhaseLog.action != null);
        }
    }

    public void OnButtonClick(){
        VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_Guild);
        // The guild menu is closed first. A configured popup takes precedence over the log's own
        // action.
        if (m_Message.buttonPopup != VillageManager.MenuType.None){
            VillageManager.Instance.OpenMenu(m_Message.buttonPopup);
        } else if (m_GuildPhaseLog.action != null){
            m_GuildPhaseLog.action.Invoke();
        }
    }
}
