/*
 * Drives an options menu. It shows the audio and guild-chat settings as icons, text and
 * strike-through marks, displays user and build info, scrolls the credits, runs the language
 * picker, and links the account to Facebook or WeChat. OnEnable refreshes every widget through
 * Setup and subscribes to the CMPLoginUtils login events, and OnDisable removes those
 * subscriptions. Account linking first asks the server whether the external ID is already linked.
 * A link to a different user opens the conflict popup, whose three layouts let the player
 * overwrite or switch accounts. Switching accounts and changing language both end by restarting
 * the game.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UTest;
using System.Collections.Generic;
using Core;
using UnityEngine.Events;
using I2.Loc;
using Facebook.Unity;
using ServerObjects;
using Newtonsoft.Json.Linq;
using Spine.Unity;

public partial class menu_Options02 : GameMenu, IGameMenu
{
	#region Constructors

	public menu_Options02()
	{
		// Saved conflict data starts with an empty name and -1 sentinels; DisplayConflict fills it
		// in before any confirm text reads it.
		m_SavedName = Str.EMPTY;
		m_SavedLevel = -1;
		m_SavedUserID = -1;
		// Starts empty so LanguageSetup builds the language items on the first Setup only.
		flagItems = new List<LanguageItem>();
	}
	#endregion

	protected override void OnEnable ()
	{
		base.OnEnable();
		
		// Setup runs on every enable, so the widgets reflect settings changed elsewhere since the
		// menu was last shown.
		Setup();
        Debug.Log("STARTED LISTENING TO CMPLOGINUTILS EVENTS");
		// Each enable adds these four handlers once and OnDisable removes the same four, so
		// re-opening the menu never stacks duplicate handlers.
		CMPLoginUtils.OnLoginSuccess += this.OnWeChatLoginSuccessful;
		CMPLoginUtils.OnLoginFail += this.OnWeChatLoginFailed;
		CMPLoginUtils.OnGetUserInfoSuccess += this.OnGetWeChatUserInfoSuccessful;
		CMPLoginUtils.OnGetUserInfoFail += this.OnGetWeChatUserInfoFailed;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
        Debug.Log("STOPPED LISTENING TO CMPLOGINUTILS EVENTS");
        // Unsubscribing here stops login callbacks from reaching the menu while it is hidden.
        CMPLoginUtils.OnLoginSuccess -= this.OnWeChatLoginSuccessful;
		CMPLoginUtils.OnLoginFail -= this.OnWeChatLoginFailed;
		CMPLoginUtils.OnGetUserInfoSuccess -= this.OnGetWeChatUserInfoSuccessful;
		CMPLoginUtils.OnGetUserInfoFail -= this.OnGetWeChatUserInfoFailed;
	}

	public void Setup()
	{
		//Check SFX
		bool isSFXOn = Singleton<AudioManager>.Instance.IsSFXEnabled();
		if (isSFXOn)
		{
			// Enabled settings use the blue colour and the "on" text; disabled ones use grey, the
			// "off" text and a visible strike-through.
			sfxIcon.color = ColorConstants.optionsBlue;
			sfxText.text = ScriptLocalization.TXT_SCRIPTS_Options_SFXOn;
			sfxText.color = ColorConstants.optionsBlue;
		}
		else {
			sfxIcon.color = ColorConstants.optionsGrey;
			sfxText.text = ScriptLocalization.TXT_SCRIPTS_Options_SFXOff;
			sfxText.color = ColorConstants.optionsGrey;
		}
		sfxStrike.gameObject.SetActive (!isSFXOn);

		// Check Music
		bool isMusicOn = Singleton<AudioManager>.Instance.IsMusicEnabled();
		if (isMusicOn) {
			musicIcon.color = ColorConstants.optionsBlue;
			musicText.text = ScriptLocalization.TXT_SCRIPTS_Options_MusicOn;
			musicText.color = ColorConstants.optionsBlue;
		}
		else {
			musicIcon.color = ColorConstants.optionsGrey;
			musicText.text = ScriptLocalization.TXT_SCRIPTS_Options_MusicOff;
			musicText.color = ColorConstants.optionsGrey;
		}
		musicStrike.gameObject.SetActive (!isMusicOn);

		// Check Guild Chat
		int isGuildChatOn = PlayerPrefs.GetInt("VILLAGEGUILDCHATENABLED", 1);
		if (isGuildChatOn > 0)
		{
			guildChatIcon.color = ColorConstants.optionsBlue;
			guildChatText.text = ScriptLocalization.TXT_SCRIPTS_Options_GuildChatOn;
			guildChatText.color = ColorConstants.optionsBlue;
			guildChatStrike.gameObject.SetActive (false);
		}
		else
		{
			guildChatIcon.color = ColorConstants.optionsGrey;
			guildChatText.text = ScriptLocalization.TXT_SCRIPTS_Options_GuildChatOff;
			guildChatText.color = ColorConstants.optionsGrey;
			guildChatStrike.gameObject.SetActive (true);
		}

		userID.text = BlitzHelper.currentUser.ID.ToString();
		m_PlayerID.text = BlitzHelper.currentUser.ID.ToString();
		gameVersion.text = Application.version;
		credits.text = GSProperties.ByIdAsString("credits");

		// There is no else branch, so when authentication has not succeeded these three objects
		// keep whatever active state they already have.
		bool isAuthenticated = SingletonWithoutMonoBehaviour<SocialManager>.Instance.authenticationSuccessful;
		if (isAuthenticated)
		{
			m_SocialConnectText.gameObject.SetActive(true);
			gameCenterButton.SetActive(false);
			googlePlayButton.SetActive(true);
		}

		// LanguageSetup runs before the current language text is read, so the language items
		// already exist at that point.
		LanguageSetup();

		m_CurrentLangaugeText.text = LanguageItem.currentLanguageSelected.languageText.text;

		// SetupFacebook runs last and is responsible for hiding the small loading indicator on
		// every path.
		SetupFacebook();
	}

	private void SetupFacebook()
	{
		// When logged in, the Facebook label is tinted only after the server replies: blue if the
		// linked account is the current user, white otherwise.
		if (FB.IsLoggedIn)
		{
			AccessToken aToken = AccessToken.CurrentAccessToken;

            ServerManager.Instance.SendMSG_checkLinkedAccounts("fb", aToken.UserId, response =>
            {
                if (response.success)
                {
                    if (response.accountConflicts != null)
                    {
                        // The linked user ID is stored even when it matches the current user, so
                        // ButtonRestartOkay can later use it.
                        m_ConflictedID  = response.accountConflicts.userID;
                        if (m_ConflictedID == BlitzHelper.currentUser.ID)
                        {
                            facebookText.color = ColorConstants.optionsBlue;
                        }
                        else
                        {
                            facebookText.color = Color.white;
                        }
                    }
                    else
                    {
                        facebookText.color = Color.white;
                    }
                }

                // Placed outside the success check, so the loading indicator is hidden on any
                // reply, including a failed one.
                Singleton<LoadingManager>.Instance.HideSmallLoad();
            });
		}
		else
		{
			facebookText.color = Color.white;
			Singleton<LoadingManager>.Instance.HideSmallLoad();
		}
	}

	protected override void Update ()
	{
		base.Update ();

		// Credits roll upward at scrollSpeed units per second from scrollStartY, computed from
		// elapsed time rather than accumulated each frame.
		if (m_LayoutAbout.activeSelf)
		{
			Vector2 anchoredPosition = scrollContent.anchoredPosition;
			float t = Time.time - scrollStartTime;
			anchoredPosition.y = scrollStartY + t * scrollSpeed;
			float parentHeight = scrollContent.parent.GetComponent<RectTransform>().rect.size.y;
			float contentHeight = scrollContent.rect.size.y;

			// Once the content has moved past its own height plus this menu's height, the roll
			// restarts below the viewport. With a parent height of 1000, it restarts at y = -900.
			if (anchoredPosition.y > (contentHeight + GetComponent<RectTransform>().rect.size.y))
			{
				scrollStartTime = Time.time;
				scrollStartY = -parentHeight * 0.9f;
			}
			scrollContent.anchoredPosition = anchoredPosition;
		}

		// Scroll Rect Stuff
		{
            // True when the viewport is taller than the content, meaning there is nothing to
            // scroll and neither fade gradient is needed.
            bool contentIsBiggerThanViewport = m_LanguageScrollRect.viewport.rect.height > m_LanguageScrollRect.content.rect.height;

            if (contentIsBiggerThanViewport)
            {
                m_LanguageBottomGradient.gameObject.SetActive(false);
                m_LanguageTopGradient.gameObject.SetActive(false);
            }
            else
            {
                // ScrollRect normalized y is 1 at the top and 0 at the bottom. The bottom gradient
                // shows until the list reaches the bottom, and the top gradient shows until it
                // reaches the top.
                m_LanguageBottomGradient.gameObject.SetActive(m_LanguageScrollRect.normalizedPosition.y > Util.SUPER_LOW_PRECISION_EPSILON);
                m_LanguageTopGradient.gameObject.SetActive(m_LanguageScrollRect.normalizedPosition.y < 1 - Util.SUPER_LOW_PRECISION_EPSILON);
            }
        }
        
	}

	[System.Serializable]
	public class ProfileMenuTabs
	{
		public ProfileMenuTabs()
		{
		}
	}

	/***********
	INTERACTIONS
	***********/

	public void Button_ChangeLanguage (int index)
	{
        StartSceneManager.RestartGame();
	}

	public void Button_Facebook()
	{
		if (!FB.IsLoggedIn)
		{
			var perms = new List<string>(){"public_profile", "email"};
			// FacebookAuthCallback ignores its result argument and reads FB.IsLoggedIn instead. A
			// cancelled or failed login therefore does nothing further.
			FB.LogInWithReadPermissions(perms, FacebookAuthCallback);
		}
		else
		{
			// Already logged in, so the link check runs at once without another login prompt.
			FacebookAuthCallback(null);
			return;
		}
	}

	public void Button_WeChat()
	{
		// Only starts a login when none exists. The rest of the flow continues in
		// OnWeChatLoginSuccessful, which fires through the event subscribed in OnEnable.
		bool hasLoggedInWithWeChat = CMPLoginUtils.Instance.HasLogin(WE_CHAT_LOGIN_TYPE);

		Debug.LogFormat("WeChat button clicked, logged in: {0}", hasLoggedInWithWeChat);
		if (!hasLoggedInWithWeChat)
		{
			Debug.LogFormat("Logging in to WeChat");
			CMPLoginUtils.Instance.Login(WE_CHAT_LOGIN_TYPE);
		}
	}

	private void OnWeChatLoginSuccessful(string message)
	{
		Debug.LogFormat("Getting WeChat user info");
		// Fetching user info is the second step. Its result arrives in
		// OnGetWeChatUserInfoSuccessful or OnGetWeChatUserInfoFailed.
		CMPLoginUtils.Instance.GetUserInfo(WE_CHAT_LOGIN_TYPE);
	}

	private void OnWeChatLoginFailed(string message)
	{
		PopupManager.Instance().NewOkayPopup("WeChat Login failed", string.Format("WeChat login failed with message: {0}", message));
	}

	private void OnGetWeChatUserInfoSuccessful(string message)
	{
		// The message is parsed as JSON, and its "id" field is the external ID checked and linked
		// on the server.
		JToken tokenMessage = JToken.Parse(message);
		var id = tokenMessage["id"].ToString();

        ServerManager.Instance.SendMSG_checkLinkedAccounts("we", id, checkLinkResponse =>
        {
            if (checkLinkResponse != null && checkLinkResponse.success)
            {
                if (checkLinkResponse.accountConflicts != null)
                {
                    // A link to the current user only shows a tooltip. A link to a different user
                    // stores that user's ID and opens the conflict popup with isFacebook false.
                    if (checkLinkResponse.accountConflicts.userID == BlitzHelper.currentUser.ID)
                    {
                        Tooltip.Get ().OpenTooltip ("WeChatAlreadyLinked");
                    }
                    else {
                        m_ConflictedID = checkLinkResponse.accountConflicts.userID;
                        DisplayConflict(checkLinkResponse.accountConflicts.username, checkLinkResponse.accountConflicts.level, checkLinkResponse.accountConflicts.userID, false);
                    }
                }
                else
                {
                    // No existing link, so the WeChat ID is linked straight to the current
                    // account; the reply does not change the UI.
                    ServerManager.Instance.SendMSG_LinkAccount("we", id, loginResponse =>
                    {
                        if (loginResponse != null && loginResponse.success)
                        {
                            // Good Login!
                        }
                    });
                }
            }
        });
    }

    /// <summary>
    /// Called if for some reason we can't get we chat user info.
    /// </summary>
    /// <param name="message"></param>
    private void OnGetWeChatUserInfoFailed(string message)
    {
        PopupManager.Instance().NewOkayPopup("WeChat Login failed", string.Format("WeChat get user info failed with message: {0}", message));
    }

    private void FacebookAuthCallback(ILoginResult result)
	{
       if (FB.IsLoggedIn)
		{
			AccessToken aToken = AccessToken.CurrentAccessToken;

            // Same decision as the WeChat path: a link to the same user shows a tooltip, a link to
            // another user opens the conflict popup, and no link creates one.
            ServerManager.Instance.SendMSG_checkLinkedAccounts("fb", aToken.UserId, response =>
            {
                if (response.success)
                {
                    if (response.accountConflicts != null)
                    {
                        if (response.accountConflicts.userID == BlitzHelper.currentUser.ID)
                        {
                            Tooltip.Get ().OpenTooltip ("FacebookAlreadyLinked");
                        }
                        else
                        {
                            m_ConflictedID = response.accountConflicts.userID;
                            DisplayConflict(response.accountConflicts.username, response.accountConflicts.level, response.accountConflicts.userID, true);
                        }
                    }
                    else
                    {
                        ServerManager.Instance.SendMSG_LinkAccount("fb", aToken.UserId, response2 =>
                        {
                            if (response2.success)
                            {
                            }
                        });
                    }
                }
            });
        }
	}

	public void Button_GooglePlay()
	{
		// The Google Play and Game Center buttons both open the achievements view through
		// SocialManager.
		SingletonWithoutMonoBehaviour<SocialManager>.Instance.ShowAchievements();
	}

	public void Button_GameCenter()
	{
		SingletonWithoutMonoBehaviour<SocialManager>.Instance.ShowAchievements();
	}

	public void Button_About()
	{
		// Swaps the options layout and header for the about layout and header, which also lets
		// Update start scrolling the credits.
		m_LayoutOptions.SetActive(false);
		m_LayoutAbout.SetActive(true);
		m_OptionsHeader.SetActive(false);
		m_AboutHeader.SetActive(true);

		//reset credit roll
		Vector2 anchoredPosition = scrollContent.anchoredPosition;
		anchoredPosition.y = 0.0f;
		scrollContent.anchoredPosition = anchoredPosition;
		// Update recomputes the position from scrollStartY and elapsed time. The first roll
		// therefore starts half the parent height below the top; with a parent height of 1000,
		// that is y = -500.
		scrollStartTime = Time.time;
		float parentHeight = scrollContent.parent.GetComponent<RectTransform>().rect.size.y;
		scrollStartY = -parentHeight * 0.5f;
	}

	public void Button_SFX()
	{
		// The stored setting is flipped first, then the widgets are redrawn from the new value
		// using the same colours as Setup.
		bool isSFXOn = Singleton<AudioManager>.Instance.IsSFXEnabled();
		isSFXOn = !isSFXOn;
		Singleton<AudioManager>.Instance.SetSFXEnabled(isSFXOn);


		if (isSFXOn) {
			sfxIcon.color = ColorConstants.optionsBlue;
			sfxText.text = ScriptLocalization.TXT_SCRIPTS_Options_SFXOn;
			sfxText.color = ColorConstants.optionsBlue;
		}
		else {
			sfxIcon.color = ColorConstants.optionsGrey;
			sfxText.text = ScriptLocalization.TXT_SCRIPTS_Options_SFXOff;
			sfxText.color = ColorConstants.optionsGrey;
		}

		sfxStrike.gameObject.SetActive (!isSFXOn);
	}

	public void Button_Music()
	{
		bool isMusicOn = Singleton<AudioManager>.Instance.IsMusicEnabled();
		isMusicOn = !isMusicOn;
		Singleton<AudioManager>.Instance.SetMusicEnabled(isMusicOn);

		if (isMusicOn) {
			musicIcon.color = ColorConstants.optionsBlue;
			musicText.text = ScriptLocalization.TXT_SCRIPTS_Options_MusicOn;
			musicText.color = ColorConstants.optionsBlue;
		}
		else {
			musicIcon.color = ColorConstants.optionsGrey;
			musicText.text = ScriptLocalization.TXT_SCRIPTS_Options_MusicOff;
			musicText.color = ColorConstants.optionsGrey;
		}

		musicStrike.gameObject.SetActive (!isMusicOn);
	}

	public void Button_GuildChat()
	{
		int isGuildChatOn = PlayerPrefs.GetInt("VILLAGEGUILDCHATENABLED", 1);
		bool isGuildChatOnBool = isGuildChatOn > 0;
		isGuildChatOnBool = !isGuildChatOnBool;
		// Writes 1 or 0, so Setup reads the new state back on the next enable.
		PlayerPrefs.SetInt("VILLAGEGUILDCHATENABLED", isGuildChatOnBool ? 1 : 0);

		if (isGuildChatOnBool) {
			guildChatIcon.color = ColorConstants.optionsBlue;
			guildChatText.text = ScriptLocalization.TXT_SCRIPTS_Options_GuildChatOn;
			guildChatText.color = ColorConstants.optionsBlue;
		}
		else {
			guildChatIcon.color = ColorConstants.optionsGrey;
			guildChatText.text = ScriptLocalization.TXT_SCRIPTS_Options_GuildChatOff;
			guildChatText.color = ColorConstants.optionsGrey;
		}

		guildChatStrike.gameObject.SetActive (!isGuildChatOnBool);

		// The chat change is applied live only when a VillageManager exists; otherwise only the
		// saved preference changes.
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetChatActive(isGuildChatOnBool);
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

	/// <summary>
	/// Static, so other menus can open a support email with any user's details.
	/// </summary>
	public static void CSEmail(string subject, int userID, string username, int level)
	{
		string recipient = "support@studio.example";
		// The body lists the user, build and device details, each line ending in " \n\r", followed
		// by an empty Message section for the player to fill in.
		string body = "userID: " + userID + " \n\r" +
            "name: " + username + " \n\r" +
            "level: " + level + " \n\r" +
            "version: v." + Application.version + " \n\r" +
            "platform: " + Application.platform.ToString() + " \n\r" +
            "model: " + SystemInfo.deviceModel + " \n\r" +
            "gpu model: " + SystemInfo.graphicsDeviceName + " \n\r" +
            "os: " + SystemInfo.operatingSystem + " \n\r" +
            "\n\r" +
            "Message: \n\r" +
            "\n\r"
            ;

		// Each part is escaped with Uri.EscapeDataString, so spaces, line breaks and the & and ?
		// characters reach the mail client as text rather than URL syntax.
		string url = "mailto:" + Uri.EscapeDataString(recipient) + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body);
        Application.OpenURL(url);

        Debug.Log("Customer Support\n" + url);
	}

	public void Button_CancelFeedback()
	{
	}

	public void Button_SendFeedback()
	{
		string platform = Application.platform.ToString();
		string deviceName = SystemInfo.deviceModel;
		string os = SystemInfo.operatingSystem;
	}

	public void Button_MelvaRio()
	{
		Application.OpenURL("https://www.studio.example/");
	}

	/// <summary>
	/// Opens the conflict popup on its first layout and saves the other account's decoded name,
	/// level and ID for the confirm texts and the restart step.
	/// </summary>
	private void DisplayConflict(string username, int level, int conflictID, bool isFacebook)
	{
		m_SavedName = GameUtil.DecodeNonAsciiString(username);
		m_SavedLevel = level;
		m_SavedUserID = conflictID;

		m_ConflictPopup.SetActive(true);
		m_AccountConflictLayout.SetActive(true);
		m_ConfirmConflictLayout.SetActive(false);
		m_SuccessLayout.SetActive(false);

		if (isFacebook)
		{
			LocUtil.LocalizeAndAssignText(m_AccountFoundIn, "TXT_SCRIPTS_AccountRecovery_AccountFound_DescriptionFacebook");
		}
		else
		{
			LocUtil.LocalizeAndAssignText(m_AccountFoundIn, "TXT_SCRIPTS_AccountRecovery_AccountFound_DescriptionWeChat");
		}

		// The local account row falls back to " " and level 0 when there is no current user.
		LocUtil.LocalizeAndAssignText(m_LocalNameDesc, "TXT_UI_AccountRecovery_AccountFound_AccountNameLevel", BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetUsername() : " ", BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 0);
		LocUtil.LocalizeAndAssignText(m_RecoveredNameDesc, "TXT_UI_AccountRecovery_AccountFound_AccountNameLevel", m_SavedName, m_SavedLevel);
	}

	/// <summary>
	/// Shows the confirm layout and makes AcceptConflict the okay button's action;
	/// RemoveAllListeners clears the action set by any earlier confirm.
	/// </summary>
	private void ConfirmOverride(string description, UnityAction AcceptConflict)
	{
		m_AccountConflictLayout.SetActive(false);
		m_SuccessLayout.SetActive(false);
		m_ConfirmConflictLayout.SetActive(true);
		
		m_ConfirmOverrideDesc.text = description;
		m_ConfirmationOkayButton.onClick.RemoveAllListeners();
		m_ConfirmationOkayButton.onClick.AddListener(AcceptConflict);
	}

	public void ButtonCancelOverride()
	{
		// Goes back to the conflict layout without clearing the saved account data, so the player
		// can choose again.
		m_AccountConflictLayout.SetActive(true);
		m_SuccessLayout.SetActive(false);
		m_ConfirmConflictLayout.SetActive(false);
	}

	public void ButtonConflictOverwrite()
	{
		var overwriteAccountDescriptionText = string.Format(ScriptLocalization.TXT_SCRIPTS_AccountConflict_Overwrite_SavedAccount, 
			m_SavedName, m_SavedLevel);
		// Confirming an overwrite calls ButtonBindFacebook, which links the Facebook ID to the
		// current account.
		ConfirmOverride(overwriteAccountDescriptionText, this.ButtonBindFacebook);
	}

	public void ButtonConflictRecover()
	{
		var recoverAccountDescriptionText = string.Format(ScriptLocalization.TXT_SCRIPTS_AccountConflict_Overwrite_SavedAccount, 
			BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetUsername() : " ", 
			BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 0);
		// Confirming a recover calls AcceptConflict, which leads to the restart layout and then
		// ButtonRestartOkay.
		ConfirmOverride(recoverAccountDescriptionText, this.AcceptConflict);
	}

	private void ButtonBindFacebook()
	{
		if (FB.IsLoggedIn)
		{
			AccessToken aToken = AccessToken.CurrentAccessToken;
			// The popup closes and the label turns blue only after the server reports success.
			ServerManager.Instance.SendMSG_LinkAccount ("fb", aToken.UserId, response2 =>
			{
				if (response2.success)
				{
					CloseAccountRecoveryPopup();
					facebookText.color = ColorConstants.optionsBlue;
				}
			});
		}
	}

	public void AcceptConflict()
	{
		DisplayRestartRequired();
	}

	public void ButtonRestartOkay() {
        // The conflicted ID is saved before the restart, so the game starts again as that account.
        BlitzPlayerPrefs.SetInt("userID", m_ConflictedID);
		BlitzHelper.currentUser.ID = m_ConflictedID;

		StartSceneManager.RestartGame();
	}

	private void DisplayRestartRequired()
	{
		m_AccountConflictLayout.SetActive(false);
		m_ConfirmConflictLayout.SetActive(false);
		m_SuccessLayout.SetActive(true);
	}

	public void CloseAccountRecoveryPopup()
	{
		m_ConflictPopup.SetActive(false);
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
		}
	}

	/// <summary>
	/// Switches between the options and profile views of a shared two-tab header. About and support
	/// are always closed. Deactivating this object triggers OnDisable, and activating it triggers
	/// OnEnable and Setup.
	/// </summary>
	public void ToggleOptions(bool optionsOn)
	{
		this.gameObject.SetActive(optionsOn);

		m_ProfileParent.SetActive(!optionsOn);
		m_ProfileHeader.SetActive(!optionsOn);

		m_LayoutOptions.SetActive(optionsOn);
		m_OptionsHeader.SetActive(optionsOn);

		m_LayoutAbout.SetActive(false);
		m_AboutHeader.SetActive(false);

		m_LayoutSupport.SetActive(false);

		if (optionsOn)
		{
			// The selected tab draws above the other through sorting order 1, at full white and
			// with its mask off. The other tab uses order 0, 70% alpha and its mask on.
			m_Tabs[0].m_Canvas.overrideSorting = true;
			m_Tabs[0].m_Canvas.sortingOrder = 1;

			m_Tabs[0].m_Icon.color = Color.white;
			m_Tabs[0].m_Txt.color = Color.white;

			m_Tabs[0].m_Mask.enabled = false;

			// Resets the inactive tab's icon scale to 1.
			m_Tabs[1].m_Icon.rectTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			m_Tabs[1].m_Canvas.overrideSorting = false;
			m_Tabs[1].m_Canvas.sortingOrder = 0;

			m_Tabs[1].m_Icon.color = new Color (1.0f, 1.0f, 1.0f, 0.7f);
			m_Tabs[1].m_Txt.color = new Color (1.0f, 1.0f, 1.0f, 0.7f);

			m_Tabs[1].m_Mask.enabled = true;
		}
		else
		{
			m_Tabs[1].m_Canvas.overrideSorting = true;
			m_Tabs[1].m_Canvas.sortingOrder = 1;

			m_Tabs[1].m_Icon.color = Color.white;
			m_Tabs[1].m_Txt.color = Color.white;

			m_Tabs[1].m_Mask.enabled = false;

			m_Tabs[0].m_Icon.rectTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			m_Tabs[0].m_Canvas.overrideSorting = false;
			m_Tabs[0].m_Canvas.sortingOrder = 0;

			m_Tabs[0].m_Icon.color = new Color (1.0f, 1.0f, 1.0f, 0.7f);
			m_Tabs[0].m_Txt.color = new Color (1.0f, 1.0f, 1.0f, 0.7f);

			m_Tabs[0].m_Mask.enabled = true;
		}
	}


	public void Button_LanguageSelect()
	{
		ZoopAnimation.StartZoop (m_LanguageSelect);

		// Re-initializes each language item with its index every time the picker opens.
		for (int i = 0; i < VillageManager.Instance.languageFlags.Count; i++)
		{
			flagItems[i].Initialize(i);
		}
	}

	private void LanguageSetup()
	{
		// Items are created only once per menu instance. languages must have at least as many
		// entries as languageFlags, because it is indexed by the same i.
		if (flagItems.Count < 1)
		{
			for (int i = 0; i < VillageManager.Instance.languageFlags.Count; i++)
			{
				GameObject go = GameObject.Instantiate(m_LanguageItemPrefab);
				go.SetActive(true);
				// Passing false keeps the prefab's local layout instead of its world position when
				// it is placed under the list.
				go.transform.SetParent(m_LanguageTransform, false);
				go.transform.localScale = Vector3.one;

				LanguageItem li = go.GetComponent<LanguageItem>();
				li.Initialize(i);
				li.languageText.text = VillageManager.Instance.languages[i];

				flagItems.Add(li);
			}
		}
	}

	public void Button_LanguageConfirm()
	{
		// The selected item's ID indexes the list from GetAllLanguages(true). Choosing the
		// language already in use just closes the pickers without a restart.
		if (LocalizationManager.GetAllLanguages(true)[LanguageItem.currentLanguageSelected.ID] == LocalizationManager.CurrentLanguage)
		{
			this.CancelLanguageChange();
		}
		else
		{
			ZoopAnimation.StartZoop (m_RestartRequiredPopup);
			m_LanguageChangePopupDescription.text = string.Format(ScriptLocalization.TXT_SCRIPTS_Options_LanguageChangeConfirm, LanguageItem.currentLanguageSelected.languageText.text);
		}
	}
	
	public void DoLanguageChange()
	{
		SetLanguage setLanguageComponent = LanguageItem.currentLanguageSelected.GetComponent<SetLanguage>();
		if (setLanguageComponent != null)
		{
			// The language is applied only if the selected item carries a SetLanguage component,
			// but the game restarts in either case.
			setLanguageComponent._Language = LocalizationManager.GetAllLanguages(true)[LanguageItem.currentLanguageSelected.ID];
			setLanguageComponent.ApplyLanguage();
		}

        StartSceneManager.RestartGame();
	}

	public void CancelLanguageChange()
	{
		// Passing false to StartZoop closes both the restart prompt and the language picker.
		ZoopAnimation.StartZoop (m_RestartRequiredPopup, false);
		ZoopAnimation.StartZoop (m_LanguageSelect, false);
	}

	public void Button_CopyIDToClipboard()
	{
		// Copies the user ID text written in Setup.
		UniPasteBoard.SetClipBoardString (userID.text);
	}

	public void Button_PrivacyPolicy()
	{
		Application.OpenURL("https://www.studio.example/dark-moon-privacy-policy");
	}
	
}
