/*
 * Base view for one entry in the guild chat list. InstantiateObject takes a prefab, either passed
 * in or loaded from Resources under UI/ListItems/ by the message's prefab name. It copies the
 * prefab under a container and calls the virtual Init. Subclasses override Init to fill text,
 * calling base.Init for colours, sprite and activation. Taps go through ClickCallback, which must
 * be assigned first, and toggle the static menu_Guild.currentSelectedUserID.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class GuildChatObject : MonoBehaviour
{
    [SerializeField] protected Text m_Body;
    [SerializeField] protected Text m_HeaderText;
    [SerializeField] protected Text m_Sub;
    [SerializeField] protected Text m_PlayerName;
    [SerializeField] protected Text m_TimeStamp;
    [SerializeField] protected Text m_Rank;
    [SerializeField] protected SpriteSwapper m_Bg;
    [SerializeField] protected Image m_Header;
    [SerializeField] protected Outline m_Outline;
    [SerializeField] protected Image m_Gradient;
    [SerializeField] protected SpriteSwapper m_Sprite;
    [SerializeField] Transform m_ModifyAnchor;

    protected GuildManager.ChatEntry m_Entry;
    /// <summary>
    /// Receives the modify anchor's world position, a user id, a username, and true to show the
    /// selection or false to clear it.
    /// </summary>
    System.Action<Vector3,int,string,bool> m_ClickCallback;
    protected GSChatMessages m_Message;
    public ChatType Type{
        get{
            return m_Entry.m_ChatType;
        }
    }

    public int UserID{
        get{
            return m_Entry.m_UserId;
        }
    }

    public virtual void UpdateRank(string rank){        
    }

    public System.Action<Vector3, int, string, bool> ClickCallback{
        set{
            m_ClickCallback = value;
        }
    }

    /// <summary>
    /// Every styling target is optional and skipped when not wired in the prefab; the object is
    /// activated only after styling.
    /// </summary>
    public virtual void Init(GSChatMessages message, GuildManager.ChatEntry entry){
        m_Entry = entry;
        m_Message = message;

        if (m_Bg != null){
            m_Bg.myImg.color = ColorConstants.FromHex(message.insideColor);            
        }
        

        if (m_Header != null){
            m_Header.color = ColorConstants.FromHex(message.headerColor);
        }        

        if (m_Gradient != null){
            m_Gradient.color = ColorConstants.FromHex(message.gradientColor);
        }

        if (m_Outline != null){
            m_Outline.effectColor = ColorConstants.FromHex(message.outlineColor);
        }

        if (m_Sprite != null && !string.IsNullOrEmpty(message.image)){
            m_Sprite.SetSprite(message.image);
        }        

        gameObject.SetActive(true);
    }


    public static GuildChatObject InstantiateObject(ChatType type, GuildManager.ChatEntry entry, Transform container, GSChatMessages message, GuildChatObject obj = null){

        GuildChatObject instance = null;
        GuildChatObject prefab = null;

        // A passed object serves only as the template; a new copy is always instantiated from it.
        if (obj != null){
            prefab = obj;
        } else {
            prefab = Resources.Load<GuildChatObject>("UI/ListItems/" + message.prefab);
        }
        
        // Returns null when no prefab is found, and logs only when chat logging is enabled, so
        // callers must handle null.
        if (prefab == null){
            if (DebugLogSettings.ChatLogs){
                Debug.LogError( "Failed to find prefab " + message.prefab + " in UI/ListItems/ and on menu_Guild or GuildChatObjectScript was not attatched" );
            }            
            return null;
        }

        instance = GameObject.Instantiate(prefab);
        // Passing false keeps the prefab's local layout relative to the container instead of its
        // world position; scale is then reset to one.
        instance.gameObject.transform.SetParent(container, false);
        instance.gameObject.transform.localScale = Vector3.one;
        instance.Init(message, entry);


        return instance;
    }

    public void OnItemClicked(){
        if (m_Entry != null){
            // Join requests and entries with user id 0 only clear the selection.
            if (m_Entry.m_ChatType != ChatType.joinRequested && m_Entry.m_UserId != 0) {
                //if its the guild side bar -> ignor
                //if its the guild main window -> proced to modify

                if ( menu_Guild.currentSelectedUserID != m_Entry.m_UserId || menu_Guild.currentSelectedUserID == 0) {
                    menu_Guild.currentSelectedUserID = m_Entry.m_UserId;
                    var member = BlitzHelper.currentUser.guild.GetGuildMemberByID(m_Entry.m_UserId);
                    if (member != null) {
                        m_ClickCallback(m_ModifyAnchor.position, m_Entry.m_UserId, member.Username, true);
                    }
                } else {
                    menu_Guild.currentSelectedUserID = 0;
                    m_ClickCallback(m_ModifyAnchor.position, 0, null, false);
                }
            } else {
                menu_Guild.currentSelectedUserID = 0;
                m_ClickCallback(m_ModifyAnchor.position, 0, null, false);
            }
        }
    }


    /// <summary>
    /// Clears any selection panel before opening the profile of the entry's user.
    /// </summary>
    public void ProfileButtonClicked() {
        if (m_Entry != null)
        {
            m_ClickCallback(m_ModifyAnchor.position, 0, null, false);
            menu_Guild.currentSelectedUserID = 0;
            VillageManager.Instance.OpenPlayerProfile(m_Entry.m_UserId);            
        }
    }

    /// <summary>
    /// Null or empty names get a placeholder. Others are re-read by reading their Windows-1252
    /// bytes as UTF-8.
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
