/*
 * Runs the options side of a menu that switches between an options tab and a profile tab. OnEnable
 * calls Setup, which fills the sound effects, music and guild chat toggles, the IDs, the version
 * and credits, the social and Facebook state and the language list. It also subscribes to static
 * WeChat login events, and OnDisable drops them. Each button handler flips one setting in
 * AudioManager or PlayerPrefs and repaints the same icon, text and strike mark that Setup paints,
 * so the two must change together. A language change goes from the picker to a confirm popup to
 * DoLanguageChange, which applies the language and restarts the game.
 */
using System;
using System.Collections.Generic;
using Core;
using DG.Tweening;
using Facebook.Unity;
using I2.Loc;
using Random = UnityEngine.Random;
using ServerObjects;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public partial class menu_Options02 : GameMenu, IGameMenu
{
    /// <summary>
    /// Serializable so the Inspector can fill each tab's parts; ToggleOptions reads entries 0 and 1
    /// of m_Tabs and repaints one as active and the other as inactive.
    /// </summary>
    [Serializable]
    public class ProfileMenuTabs
    {
        public Image m_Icon;
        public Text m_Txt;
        public RectCanvasTransparency m_Mask;
        public Canvas m_Canvas;
        public GameObject m_OnOff;
    }

    /// <summary>
    /// Setup runs on every enable, so the screen is rebuilt from current state each time it opens.
    /// The WeChat flow then runs through these handlers: Button_WeChat starts Login, success asks
    /// for user info, and user info goes to the conflict popup.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        Setup();
        Debug.Log("STARTED LISTENING TO CMPLOGINUTILS EVENTS");
        CMPLoginUtils.OnLoginSuccess += OnWeChatLoginSuccessful;
        CMPLoginUtils.OnLoginFail += OnWeChatLoginFailed;
        CMPLoginUtils.OnGetUserInfoSuccess += OnGetWeChatUserInfoSuccessful;
        CMPLoginUtils.OnGetUserInfoFail += OnGetWeChatUserInfoFailed;
    }

    /// <summary>
    /// These events are static, so without removing the handlers here a disabled menu would still
    /// get login callbacks. Each -= must match a += in OnEnable.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        Debug.Log("STOPPED LISTENING TO CMPLOGINUTILS EVENTS");
        CMPLoginUtils.OnLoginSuccess -= OnWeChatLoginSuccessful;
        CMPLoginUtils.OnLoginFail -= OnWeChatLoginFailed;
        CMPLoginUtils.OnGetUserInfoSuccess -= OnGetWeChatUserInfoSuccessful;
        CMPLoginUtils.OnGetUserInfoFail -= OnGetWeChatUserInfoFailed;
    }

    public void Setup()
    {
        //sound settings
        bool sfx_active = AudioManager.Instance.IsSFXEnabled();
        // Blue with the On text and no strike means enabled; grey with the Off text and the strike
        // shown means disabled. Button_SFX paints the same states.
        if (sfx_active)
        {
            sfxIcon.color = ColorConstants.optionsBlue;
            sfxText.text = ScriptLocalization.TXT_SCRIPTS_Options_SFXOn;
            sfxText.color = ColorConstants.optionsBlue;
        }
        else
        {
            sfxIcon.color = ColorConstants.optionsGrey;
            sfxText.text = ScriptLocalization.TXT_SCRIPTS_Options_SFXOff;
            sfxText.color = ColorConstants.optionsGrey;
        }

        sfxStrike.gameObject.SetActive(!sfx_active);


        bool music_active = AudioManager.Instance.IsMusicEnabled();

        if (music_active)
        {
            musicIcon.color = ColorConstants.optionsBlue;
            musicText.text = ScriptLocalization.TXT_SCRIPTS_Options_MusicOn;
            musicText.color = ColorConstants.optionsBlue;
        }
        else
        {
            musicIcon.color = ColorConstants.optionsGrey;
            musicText.text = ScriptLocalization.TXT_SCRIPTS_Options_MusicOff;
            musicText.color = ColorConstants.optionsGrey;
        }

        musicStrike.gameObject.SetActive(!music_active);

        // A missing key reads as 1, so guild chat counts as enabled until the player turns it off;
        // any value above 0 counts as on.
        int guild_chat_enabled = PlayerPrefs.GetInt("VILLAGEGUILDCHATENABLED", 1);

        if (guild_chat_enabled > 0)
        {
            guildChatIcon.color = ColorConstants.optionsBlue;
            guildChatText.text = ScriptLocalization.TXT_SCRIPTS_Options_GuildChatOn;
            guildChatText.color = ColorConstants.optionsBlue;
            guildChatStrike.gameObject.SetActive(false);
        }
        else
        {
            guildChatIcon.color = ColorConstants.optionsGrey;
            guildChatText.text = ScriptLocalization.TXT_SCRIPTS_Options_GuildChatOff;
            guildChatText.color = ColorConstants.optionsGrey;
            guildChatStrike.gameObject.SetActive(true);
        }

        userID.text = BlitzHelper.currentUser.ID.ToString();
        m_PlayerID.text = BlitzHelper.currentUser.ID.ToString();
        gameVersion.text = Application.version;
        credits.text = GSProperties.ByIdAsString("credits");

        // The social buttons change only after a successful sign-in. Otherwise the Game Center and
        // Google Play buttons keep their scene state, and a null manager is only logged.
        if (SingletonWithoutMonoBehaviour<SocialManager>.Instance != null)
        {
            if (SingletonWithoutMonoBehaviour<SocialManager>.Instance.authenticationSuccessful)
            {
                m_SocialConnectText.gameObject.SetActive(true);
                gameCenterButton.SetActive(false);
                googlePlayButton.SetActive(true);
            }
        }
        else
        {
            Debug.LogError("Menu_Option02.Setup - SocialManager Instance is null!");
        }

        // LanguageSetup must run before the current language's name is read, because it creates
        // the items that hold that name.
        LanguageSetup();
        if (LanguageItem.currentLanguageSelected != null)
            m_CurrentLangaugeText.text = LanguageItem.currentLanguageSelected.languageText.text;

        SetupFacebook();
    }

    /// <summary>
    /// When logged in, the server checks which account the Facebook user ID is linked to, and
    /// UpdateFacebookStatus hides the small loading indicator later. When not logged in, the text
    /// is set white and the indicator is hidden at once, so both paths end with it hidden.
    /// </summary>
    private void SetupFacebook()
    {
        if (FB.IsLoggedIn)
        {
            AccessToken token = AccessToken.CurrentAccessToken;

            ServerManager.Instance.SendMSG_checkLinkedAccounts("fb", token.UserId, UpdateFacebookStatus);
        }
        else
        {
            facebookText.color = Color.white;
            LoadingManager.Instance.HideSmallLoad();
        }
    }

    /// <summary>
    /// The text turns blue only when the linked account's userID equals the current user. A linked
    /// account that belongs to someone else, or no linked account at all, gives white. On a failed
    /// response the color is left as it was, but loading is still hidden.
    /// </summary>
    private void UpdateFacebookStatus(ServerObjects.ServerObj_Response response)
    {
        if (response.success)
        {
            // check for conflict
            if (response.accountConflicts != null)
            {
                // Kept in a field so the conflicted account ID outlives this callback.
                m_ConflictedID = response.accountConflicts.userID;

                if (m_ConflictedID == BlitzHelper.currentUser.ID)
                {
                    facebookText.color = ColorConstants.optionsBlue;
                }
                else
                {
                    facebookText.color = Color.white;
                }
            }
            // no conflict, set to white
            else
            {
                facebookText.color = Color.white;
            }
        }

        LoadingManager.Instance.HideSmallLoad();
    }

    protected override void Update()
    {
        base.Update();
        // The About credits scroll up at scrollSpeed from the time and start Y set in
        // Button_About. The position is computed from elapsed time, not added per frame, so frame
        // rate does not change the speed.
        if (m_LayoutAbout.activeSelf)
        {
            var v = scrollContent.anchoredPosition;
            var dt = Time.time - scrollStartTime;
            v.y = scrollStartY + dt * scrollSpeed;

            var parent = scrollContent.parent.GetComponent<RectTransform>();
            var parentHeight = parent.rect.size.y;
            var height = scrollContent.rect.size.y;
            // The scroll wraps once y passes the content height plus this menu's own height. For
            // example, with content 2000 tall and the menu 1200 tall, it restarts after y exceeds
            // 3200, from -0.9 of the parent height (-900 for a 1000-high parent).
            if (v.y > height + GetComponent<RectTransform>().rect.size.y)
            {
                scrollStartTime = Time.time;
                scrollStartY = -parentHeight*0.9f;
            }

            scrollContent.anchoredPosition = v;
        }

        // When all languages fit in the viewport, no fade is shown. Otherwise normalizedPosition.y
        // runs from 0 at the bottom to 1 at the top: the bottom fade shows unless scrolled to the
        // bottom, and the top fade shows unless at the top, within the epsilon.
        if (m_LanguageScrollRect.viewport.rect.height > m_LanguageScrollRect.content.rect.height)
        {
            m_LanguageBottomGradient.gameObject.SetActive(false);
            m_LanguageTopGradient.gameObject.SetActive(false);
        }
        else
        {
            m_LanguageBottomGradient.gameObject.SetActive(m_LanguageScrollRect.normalizedPosition.y > Util.SUPER_LOW_PRECISION_EPSILON);
            m_LanguageTopGradient.gameObject.SetActive(m_LanguageScrollRect.normalizedPosition.y < 1 - Util.SUPER_LOW_PRECISION_EPSILON);
        }
    }

    public void Button_ChangeLanguage(int index)
    {
        StartSceneManager.RestartGame();
    }

    /// <summary>
    /// If the player is not logged in, Facebook asks for profile and email read access and passes
    /// the result to the conflict popup. If already logged in, the popup callback gets null
    /// directly, so it must handle a null result.
    /// </summary>
    public void Button_Facebook()
    {
        if (!FB.IsLoggedIn)
        {
            var perms = new List<string>() { "public_profile", "email" };
            FB.LogInWithReadPermissions(perms, m_ConflictPopup.FacebookCallback);
        }
        else
        {
            m_ConflictPopup.FacebookCallback(null);
        }
    }

    public void Button_WeChat()
    {
        // Both singletons are created on first use, because the calls below need their Instance.
        if (CMPShareUtils.Instance == null)
        {
            CMPShareUtils.Initialize();
        }

        if (CMPLoginUtils.Instance == null)
        {
            CMPLoginUtils.Initialize();
        }

        // Without WeChat installed, only a tooltip is shown and no login is tried.
        if (!CMPShareUtils.Instance.IsWechatInstalled())
        {
            Tooltip.Get().OpenTooltip("WeChat_NotInstalled");
            return;
        }

        bool loginStatus = CMPLoginUtils.Instance.HasLogin(WE_CHAT_LOGIN_TYPE);

        Debug.LogFormat("WeChat button clicked, logged in: {0}", loginStatus);

        // Login is started whether or not the player already has a login; loginStatus is only
        // written to the log.
        CMPLoginUtils.Instance.Login(WE_CHAT_LOGIN_TYPE);
    }

    private void OnWeChatLoginSuccessful(string message)
    {
        Debug.LogFormat("Getting WeChat user info");
        CMPLoginUtils.Instance.GetUserInfo(WE_CHAT_LOGIN_TYPE);
    }

    private void OnWeChatLoginFailed(string message)
    {
        PopupManager.Instance().NewOkayPopup("WeChat Login failed", "WeChat login failed with message: " + message);
    }

    private void OnGetWeChatUserInfoSuccessful(string message)
    {

        m_ConflictPopup.WeChatLoginCallback(message);
    }

    private void OnGetWeChatUserInfoFailed(string message)
    {
        PopupManager.Instance().NewOkayPopup("WeChat Login failed", "WeChat get user info failed with message: " + message);
    }

    public void Button_GooglePlay()
    {
        SingletonWithoutMonoBehaviour<SocialManager>.Instance.ShowAchievements();
    }

    public void Button_GameCenter()
    {
        SingletonWithoutMonoBehaviour<SocialManager>.Instance.ShowAchievements();
    }

    /// <summary>
    /// Swaps the options layout and header for the About ones and resets the credits to y 0.
    /// Setting scrollStartY to half the parent height below zero makes Update move the content
    /// there on the next frame. For example, a 1000-high parent gives -500.
    /// </summary>
    public void Button_About()
    {
        m_LayoutOptions.SetActive(false);
        m_LayoutAbout.SetActive(true);

        m_OptionsHeader.SetActive(false);
        m_AboutHeader.SetActive(true);

        var position = scrollContent.anchoredPosition;
        position.y = 0;
        scrollContent.anchoredPosition = position;
        scrollStartTime = Time.time;

        var parent = scrollContent.parent.GetComponent<RectTransform>();
        var parentHeight = parent.rect.size.y;
        scrollStartY = -parentHeight * 0.5f;
    }

    /// <summary>
    /// Reads the current state, stores its inverse in AudioManager, then repaints to match Setup.
    /// </summary>
    public void Button_SFX()
    {
        bool sfx_active = AudioManager.Instance.IsSFXEnabled();

        sfx_active = !sfx_active;


        AudioManager.Instance.SetSFXEnabled(sfx_active);

        if (sfx_active)
        {
            sfxIcon.color = ColorConstants.optionsBlue;
            sfxText.text = ScriptLocalization.TXT_SCRIPTS_Options_SFXOn;
            sfxText.color = ColorConstants.optionsBlue;
        }
        else
        {
            sfxIcon.color = ColorConstants.optionsGrey;
            sfxText.text = ScriptLocalization.TXT_SCRIPTS_Options_SFXOff;
            sfxText.color = ColorConstants.optionsGrey;
        }

        sfxStrike.gameObject.SetActive(!sfx_active);
    }

    public void Button_Music()
    {
        bool music_active = AudioManager.Instance.IsMusicEnabled();

        music_active = !music_active;


        AudioManager.Instance.SetMusicEnabled(music_active);

        if (music_active)
        {
            musicIcon.color = ColorConstants.optionsBlue;
            musicText.text = ScriptLocalization.TXT_SCRIPTS_Options_MusicOn;
            musicText.color = ColorConstants.optionsBlue;
        }
        else
        {
            musicIcon.color = ColorConstants.optionsGrey;
            musicText.text = ScriptLocalization.TXT_SCRIPTS_Options_MusicOff;
            musicText.color = ColorConstants.optionsGrey;
        }

        musicStrike.gameObject.SetActive(!music_active);
    }

    /// <summary>
    /// Stores the new state as 1 or 0 under the same key Setup reads. The village is told only if a
    /// VillageManager exists, but the preference is saved either way.
    /// </summary>
    public void Button_GuildChat()
    {
        int guild_chat_enabled = PlayerPrefs.GetInt("VILLAGEGUILDCHATENABLED", 1);

        bool local_chat_active = guild_chat_enabled > 0;

        local_chat_active = !local_chat_active;

        PlayerPrefs.SetInt("VILLAGEGUILDCHATENABLED", local_chat_active ? 1 : 0);

        if (local_chat_active)
        {
            guildChatIcon.color = ColorConstants.optionsBlue;
            guildChatText.text = ScriptLocalization.TXT_SCRIPTS_Options_GuildChatOn;
            guildChatText.color = ColorConstants.optionsBlue;
        }
        else
        {
            guildChatIcon.color = ColorConstants.optionsGrey;
            guildChatText.text = ScriptLocalization.TXT_SCRIPTS_Options_GuildChatOff;
            guildChatText.color = ColorConstants.optionsGrey;
        }

        guildChatStrike.gameObject.SetActive(!local_chat_active);

        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetChatActive(local_chat_active);
        }
    }

    public void Button_ContactCustomerSupport()
    {
        m_LayoutSupport.SetActive(true);
    }

    public void ButtonCSEmail(string subject)
    {
        CSEmail("Dark Moon Feedback - " + subject, BlitzHelper.currentUser.ID, BlitzHelper.currentUser.GetUsername(), BlitzHelper.currentUser.GetLevel());
    }

    public void ButtonFAQs()
    {
        CSEmail("Dark Moon Feedback", BlitzHelper.currentUser.ID, BlitzHelper.currentUser.GetUsername(), BlitzHelper.currentUser.GetLevel());
    }

    /// <summary>
    /// Static, so support mail can be built without this menu. The body lists the user ID, name,
    /// level, app version, platform, device, GPU and OS, each line ending in " \n\r". Every part is
    /// escaped with Uri.EscapeDataString, so spaces, line breaks and '&amp;' don't break the mailto
    /// query.
    /// </summary>
    public static void CSEmail(string subject, int userID, string username, int level)
    {
        string email = "support@studio.example";
        string body = "userID: " + userID + " \n\r" +
                "name: " + username + " \n\r" +
                "level: " + level + " \n\r" +
                "version: v." + Application.version + " \n\r" +
                "platform: " + Application.platform + " \n\r" +
               "model: " + SystemInfo.deviceModel + " \n\r" +
               "gpu model: " + SystemInfo.graphicsDeviceName + " \n\r" +
               "os: " + SystemInfo.operatingSystem + " \n\r\n\r" +
            "Message: \n\r\n\r";

        var mailto = "mailto:" + Uri.EscapeDataString(email)
            + "?subject=" + Uri.EscapeDataString(subject)
            + "&body=" + Uri.EscapeDataString(body);
        
        Application.OpenURL(mailto);
        Debug.Log("Customer Support\n" + mailto);
    }

    public void Button_CancelFeedback()
    {
    }

    public void Button_SendFeedback()
    {
        string platform = Application.platform.ToString();
        string deviceModel = SystemInfo.deviceModel;
        string os = SystemInfo.operatingSystem;
        string message = null;
    }
    
    public void Button_MelvaRio()
    {
        Application.OpenURL("https://www.studio.example/");
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }

    /// <summary>
    /// True shows the options layout and header and hides the profile ones; false does the reverse.
    /// About and Support are always closed. m_Tabs needs at least two entries.
    /// </summary>
    public void ToggleOptions(bool optionsOn)
    {
        gameObject.SetActive(optionsOn);
        m_ProfileParent.SetActive(!optionsOn);
        m_ProfileHeader.SetActive(!optionsOn);

        m_LayoutOptions.SetActive(optionsOn);
        m_OptionsHeader.SetActive(optionsOn);
        m_LayoutAbout.SetActive(false);
        m_AboutHeader.SetActive(false);
        m_LayoutSupport.SetActive(false);

        if (optionsOn)
        {
            // The active tab overrides canvas sorting at order 1 so it draws above the other tab,
            // at full white with its mask off. The other tab falls back to order 0 at 70% alpha
            // with its mask on.
            m_Tabs[0].m_Canvas.overrideSorting = true;
            m_Tabs[0].m_Canvas.sortingOrder = 1;
            m_Tabs[0].m_Icon.color = Color.white;
            m_Tabs[0].m_Txt.color = Color.white;
            m_Tabs[0].m_Mask.enabled = false;
            m_Tabs[1].m_Icon.rectTransform.localScale = new Vector3(1, 1, 1);

            m_Tabs[1].m_Canvas.overrideSorting = false;
            m_Tabs[1].m_Canvas.sortingOrder = 0;
            m_Tabs[1].m_Icon.color = new Color(1, 1, 1, 0.7f);
            m_Tabs[1].m_Txt.color = new Color(1, 1, 1, 0.7f);
            m_Tabs[1].m_Mask.enabled = true;
        }
        else
        {
            m_Tabs[1].m_Canvas.overrideSorting = true;
            m_Tabs[1].m_Canvas.sortingOrder = 1;
            m_Tabs[1].m_Icon.color = Color.white;
            m_Tabs[1].m_Txt.color = Color.white;
            m_Tabs[1].m_Mask.enabled = false;
            m_Tabs[0].m_Icon.rectTransform.localScale = new Vector3(1, 1, 1);

            m_Tabs[0].m_Canvas.overrideSorting = false;
            m_Tabs[0].m_Canvas.sortingOrder = 0;
            m_Tabs[0].m_Icon.color = new Color(1, 1, 1, 0.7f);
            m_Tabs[0].m_Txt.color = new Color(1, 1, 1, 0.7f);
            m_Tabs[0].m_Mask.enabled = true;
        }
    }

    /// <summary>
    /// Re-runs Initialize on each item, so flagItems must already hold at least as many items as
    /// languageFlags. LanguageSetup, called from Setup, builds them.
    /// </summary>
    public void Button_LanguageSelect()
    {
        ZoopAnimation.StartZoop(m_LanguageSelect, true, null);

        for (int i = 0; i < VillageManager.Instance.languageFlags.Count; i++)
        {
            flagItems[i].Initialize(i);
        }
    }

    public List<LanguageItem> flagItems = new List<LanguageItem>();

    /// <summary>
    /// Items are built only while the list is empty, so later enables reuse them and don't create
    /// duplicates. Item i takes its label from languages[i], so that list must be at least as long
    /// as languageFlags.
    /// </summary>
    private void LanguageSetup()
    {
        // Setup languages
        if (flagItems.Count < 1)
        {
            for (int i = 0; i < VillageManager.Instance.languageFlags.Count; i++)
            {
                GameObject itemObject = Instantiate(m_LanguageItemPrefab);
                itemObject.SetActive(true);
                itemObject.transform.SetParent(m_LanguageTransform, false);
                itemObject.transform.localScale = Vector3.one;

                LanguageItem item = itemObject.GetComponent<LanguageItem>();
                item.Initialize(i);
                item.languageText.text = VillageManager.Instance.languages[i];
                flagItems.Add(item);
            }
        }
    }

    public void Button_LanguageConfirm()
    {

        // The selected item's ID is used as an index into the localization manager's language
        // list, so item order must match that list's order. Picking the current language only
        // closes the popups; any other choice opens the restart popup with the chosen name filled
        // in.
        string language = LocalizationManager.GetAllLanguages()[LanguageItem.currentLanguageSelected.ID];
        if (language == LocalizationManager.CurrentLanguage)
        {
            CancelLanguageChange();
        }
        else
        {
            ZoopAnimation.StartZoop(m_RestartRequiredPopup, true, null);

            m_LanguageChangePopupDescription.text = string.Format(ScriptLocalization.TXT_SCRIPTS_Options_LanguageChangeConfirm, LanguageItem.currentLanguageSelected.languageText.text);
        }
    }

    /// <summary>
    /// The language is applied only if the selected item has a SetLanguage component. The game
    /// restarts in both cases.
    /// </summary>
    public void DoLanguageChange()
    {
        SetLanguage setLanguage = LanguageItem.currentLanguageSelected.GetComponent<SetLanguage>();
        if (setLanguage != null)
        {
            setLanguage._Language = LocalizationManager.GetAllLanguages()[LanguageItem.currentLanguageSelected.ID];
            setLanguage.ApplyLanguage();
        }

        StartSceneManager.RestartGame();
    }

    /// <summary>
    /// Passes false for both the restart popup and the language picker, where
    /// Button_LanguageConfirm and Button_LanguageSelect pass true when showing them.
    /// </summary>
    public void CancelLanguageChange()
    {
        ZoopAnimation.StartZoop(m_RestartRequiredPopup, false, null);
        ZoopAnimation.StartZoop(m_LanguageSelect, false, null);
    }

    /// <summary>
    /// Copies the ID text that Setup wrote, not a fresh read of the user.
    /// </summary>
    public void Button_CopyIDToClipboard()
    {
        UniPasteBoard.SetClipBoardString(userID.text);
    }

    public void Button_PrivacyPolicy()
    {
        Application.OpenURL("https://www.publisher.example/protocol/site/privacy.html");
    }
}
