using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The options and profile menu: the profile and options tabs and layouts, the sound, music and guild
// chat switches, the player id, version and credits with their scrolling, the social buttons and the
// account conflict popup, and the language list with its popups.
public partial class menu_Options02
{
    // The CMP login platform of WeChat, as AccountRecoveryPopup has it.
    private const int WE_CHAT_LOGIN_TYPE = 1001;

    public ProfileMenuTabs[] m_Tabs;
    public GameObject m_ProfileParent;
    public GameObject m_ProfileHeader;
    public GameObject m_LayoutOptions;
    public GameObject m_OptionsHeader;
    public GameObject m_LayoutAbout;
    public GameObject m_AboutHeader;
    public GameObject m_LayoutSupport;

    public Image sfxIcon;
    public Text sfxText;
    public GameObject sfxStrike;
    public Image musicIcon;
    public Text musicText;
    public GameObject musicStrike;
    public Image guildChatIcon;
    public Text guildChatText;
    public GameObject guildChatStrike;

    public Text userID;
    public Text m_PlayerID;
    public Text gameVersion;
    public Text credits;
    public RectTransform scrollContent;
    public float scrollSpeed;

    public Text m_SocialConnectText;
    public GameObject gameCenterButton;
    public GameObject googlePlayButton;
    public Image facebookText;
    public AccountRecoveryPopup m_ConflictPopup;

    public Text m_CurrentLangaugeText;
    public GameObject m_LanguageSelect;
    public GameObject m_LanguageItemPrefab;
    public Transform m_LanguageTransform;
    public ScrollRect m_LanguageScrollRect;
    public GameObject m_LanguageTopGradient;
    public GameObject m_LanguageBottomGradient;
    public GameObject m_RestartRequiredPopup;
    public Text m_LanguageChangePopupDescription;

    private int m_ConflictedID;
    private float scrollStartTime;
    private float scrollStartY;
}
