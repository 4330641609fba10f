/*
 * Base for guild chat rows. It holds the chat entry and the message definition, colors the row
 * from the definition, and reports clicks through a callback set by its owner. InstantiateObject
 * loads a prefab named by message.prefab from Resources unless a template is passed, parents it
 * and calls the virtual Init, which subclasses override to fill in their content. The selected
 * user is shared across rows through the static menu_Guild.currentSelectedUserID.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class GuildChatObject : MonoBehaviour
{
    public ChatType Type
    {
        get
        {
            return m_Entry.m_ChatType;
        }
    }

    public int UserID
    {
        get
        {
            return m_Entry.m_UserId;
        }
    }

    /// <summary>
    /// Does nothing here; subclasses that show a rank override it.
    /// </summary>
    public virtual void UpdateRank(string rank) { }

    /// <summary>
    /// Write-only; it must be set before any click handler runs, because they call it directly.
    /// </summary>
    public System.Action<Vector3, int, string, bool> ClickCallback
    {
        set
        {
            m_ClickCallback = value;
        }

    }

    /// <summary>
    /// Each styled element is optional and is skipped when it is not assigned on the prefab.
    /// </summary>
    public virtual void Init(GSChatMessages message, GuildManager.ChatEntry entry)
    {
        m_Entry = entry;
        m_Message = message;
        if (m_Bg != null)
        {
            m_Bg.myImg.color = ColorConstants.FromHex(message.insideColor);
        }
        if (m_Header != null)
        {
            m_Header.color = ColorConstants.FromHex(message.headerColor);
        }
        if (m_Gradient != null)
        {
            m_Gradient.color = ColorConstants.FromHex(message.gradientColor);
        }
        if (m_Outline != null)
        {
            m_Outline.effectColor = ColorConstants.FromHex(message.outlineColor);
        }
        if (m_Sprite != null && !string.IsNullOrEmpty(message.image))
        {
            m_Sprite.SetSprite(message.image, false);
        }
        gameObject.SetActive(true);
    }

    public static GuildChatObject InstantiateObject(ChatType type, GuildManager.ChatEntry entry, Transform container,
        GSChatMessages message, GuildChatObject obj = null)
    {
        GuildChatObject newItem = null;
        GuildChatObject prefab = null;
        // A passed template takes priority over the Resources lookup.
        if (obj != null)
        {
            prefab = obj;
        }
        else
        {
            prefab = Resources.Load<GuildChatObject>("UI/ListItems/" + message.prefab);
        }
        if (prefab == null)
        {
            // Returns null when no prefab is found, so callers must handle a missing row; the
            // error is only logged when chat logging is on.
            if (DebugLogSettings.ChatLogs) Debug.LogError("Failed to find prefab " + message.prefab + " in UI/ListItems/ and on menu_Guild or GuildChatObjectScript was not attatched", null);
            return null;
        }
        newItem = Instantiate(prefab);
        // Passing false keeps the prefab's local layout under the container, and the scale is
        // reset to one.
        newItem.gameObject.transform.SetParent(container, false);
        newItem.gameObject.transform.localScale = Vector3.one;
        newItem.Init(message, entry);
        return newItem;
    }

    public void OnItemClicked()
    {
        if (m_Entry != null)
        {
            // Rows that are not join requests and have a non-zero user toggle selection: with user
            // 42 selected, clicking 42's row again deselects, while clicking user 7's row selects
            // 7. The callback only fires on select if 7 is still a guild member, even though the
            // selection is stored.
            if (m_Entry.m_ChatType != ChatType.joinRequested && m_Entry.m_UserId != 0 &&
                (menu_Guild.currentSelectedUserID != m_Entry.m_UserId || menu_Guild.currentSelectedUserID == 0))
            {
                menu_Guild.currentSelectedUserID = m_Entry.m_UserId;
                GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(m_Entry.m_UserId);
                if (member != null)
                {
                    m_ClickCallback(m_ModifyAnchor.position, m_Entry.m_UserId, member.Username, true);
                }
            }
            else
            {
                // Join requests, rows with user 0 and repeat clicks clear the selection and close
                // the popup.
                menu_Guild.currentSelectedUserID = 0;
                m_ClickCallback(m_ModifyAnchor.position, 0, null, false);
            }
        }
    }
    /// <summary>
    /// Closes the user popup and clears the selection before opening the profile.
    /// </summary>
    public void ProfileButtonClicked()
    {
        if (m_Entry != null)
        {
            m_ClickCallback(m_ModifyAnchor.position, 0, null, false);
            menu_Guild.currentSelectedUserID = 0;
            VillageManager.Instance.OpenPlayerProfile(m_Entry.m_UserId);
        }
    }

    /// <summary>
    /// Null or empty names become a fixed placeholder instead of being decoded.
    /// </summary>
    public static string GetSafeName(string rawName)
    {
        if (string.IsNullOrEmpty(rawName))
        {
            return "~UNKNOWNNAME~";
        }
        else
        {
            return GameUtil.DecodeNonAsciiString(rawName);
        }
    }
}
