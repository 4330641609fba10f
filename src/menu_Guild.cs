/*
 * Drives the guild screen. It shows the guild header, the member count, the titan model with its
 * level, XP and donation bars, a chat and activity log, and the titan chest. Setup resets the view
 * and shows cached guild data, then asks GuildManager for fresh info; that callback fills the UI
 * and sets guildInfoLoaded. LoadTitan loads the 3D model for the render texture and sets
 * titanLoaded, and Update sets the canvas alpha to 1 only once both flags are true. Update also
 * reads the native keyboard, polls for chat on a timer, and swaps the donation area for the chest
 * button while a chest waits. Chat entries become GuildChatObject items that are filtered by
 * LogFilterState and relabelled when the member popup changes a rank.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using I2.Loc;
using System.Linq;
using Spine.Unity;
using ServerObjects;
using UnityEngine.EventSystems;
using Holoville.HOTween.Plugins;

public partial class menu_Guild : GameMenu, IGameMenu
{
	/// <summary>
	/// Inspector entry that ties a titan id to a placement. LoadTitan takes pos, rot and scale from
	/// titanValues for the model, and pos, rot and size from cameraValues for the guildMenu camera.
	/// </summary>
	[Serializable]
	public class PositionData
	{
		public int id;
		public Vector3 pos;
		public Vector3 rot;
		public Vector3 scale;
		public float size;
	}

	/// <summary>
	/// Maximum chat length; Update cuts the on-screen keyboard text to this many characters while
	/// the keyboard is open.
	/// </summary>
	public int chatCharacterLimit = 140;

    public Image titanXPImage;
    /// <summary>
    /// startPoint and endPoint bound the titan XP fill. SetTitanXPBar maps progress 0..1 onto this
    /// range, so with the defaults an empty bar fills to 0.047 and a full one to 0.957.
    /// </summary>
    public float startPoint = 0.047f;
    public float endPoint = 0.957f;

	public GameObject modifyGo;

    /// <summary>
    /// Every log item made by CreateChatObject. Used to reapply filters and rank labels, and
    /// destroyed in Setup when the guild id changes.
    /// </summary>
    private List<GuildChatObject> m_ChatObject = new List<GuildChatObject>();

	public float repeatTime = 5;

	private float chatUpdateTimer = 0.0f;

	private float scrollBottomPosition = -0.2f;

	private bool m_RenderNotSetUp = true;
	
	/// <summary>
	/// Per-frame work: reveals the canvas once data and model are loaded, reads the native
	/// keyboard, polls chat on a timer, keeps the activity log scrolled and its edge gradients in
	/// step, and toggles the chest button.
	/// </summary>
	private void Update() 
	{
        // While the guild gods menu is open on top, this menu is kept fully transparent; only the
        // branch below makes it visible again.
        if (VillageManager.Instance != null && VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildGods))
        {
            canvasGroup.alpha = 0f;
        }
        else
        {
            // guildInfoLoaded is set by the LoadGuildData callback and titanLoaded by the model
            // load callback. Both are needed before the small loader is hidden and alpha is set to
            // 1.
            if (titanLoaded && guildInfoLoaded)
            {
                Singleton<LoadingManager>.Instance.HideSmallLoad();
                canvasGroup.alpha = 1f;
            }
        }

		// Check to see if someone typed in the chat input
		if (chatKeyboard != null) {
			// A finished, not cancelled keyboard sends its trimmed text once. Clearing
			// chatKeyboard afterwards stops the same text from being sent again on the next frame.
			if(chatKeyboard.done && !chatKeyboard.wasCanceled) { 
				SendChatMessage(FilterBullshit(chatKeyboard.text));
				chatKeyboard = null;
            }
            else if (chatKeyboard.active)
            {
                // Truncates while the user types; with the default limit of 140, a 150-character
                // entry is cut to its first 140 characters.
                if (chatKeyboard.text.Length > chatCharacterLimit)
                {
                    chatKeyboard.text = chatKeyboard.text.Substring(0, chatCharacterLimit);
                }
            }
		}
		
		// Re-request chat if our timer says so
		chatUpdateTimer += Time.deltaTime;
		// Polls the server for chat newer than m_LastID whenever the user's
		// guildChatUpdateTime elapses. SendChatMessage sets this timer to one second short of that
		// time so a sent message shows up about a second later.
		if (chatUpdateTimer > BlitzHelper.currentUser.guildChatUpdateTime) {
			chatUpdateTimer = 0;
			// The response itself is ignored. PopulateChat reads whatever GuildManager now holds
			// after m_LastID, so only entries not yet shown are added.
			Singleton<GuildManager>.Instance.GetLatestChatMessages((int)m_LastID, delegate(ServerObjects.ServerObj_Response resp){ PopulateChat(); });
		}

        // Jumps to the bottom (normalized position 0) when the log first outgrows its viewport
        // after Setup. It does so again whenever the content grows taller than the last recorded
        // height, so new entries stay in view.
        if ((needInitialScrollDown && activityLogScrollRect.content.rect.height > activityLogScrollRect.viewport.rect.height)
            || activityLogScrollRect.content.rect.height > lastLogContentHeight)
        {
            activityLogScrollRect.verticalNormalizedPosition = 0f;
            needInitialScrollDown = false;
            lastLogContentHeight = activityLogScrollRect.content.rect.height;
        }

        // Above 0.95 (near the top) the top gradient is hidden, and below 0.05 the bottom one; in
        // between both are shown. OnScrollViewDragged applies the same rule.
        if (activityLogScrollRect.verticalNormalizedPosition > 0.95f)
        {
            topGradient.SetActive(false);
        }
        else if (activityLogScrollRect.verticalNormalizedPosition < 0.05f)
        {
            bottomGradient.SetActive(false);
        }
        else
        {
            topGradient.SetActive(true);
            bottomGradient.SetActive(true);
        }

        //Check if chest Is Ready
        if(Singleton<GuildManager>.Instance.NextChest != null)
        {
            // Checked every frame. While GuildManager holds an unopened chest, the chest button
            // replaces the donation area; otherwise the donation area is shown.
            SetChestReadyToOpen();
        }
        else
        {
            donationArea.SetActive(true);
        }
	}

    /// <summary>
    /// Strips only leading and trailing newline and carriage-return characters. Text ending in a
    /// line break loses it, while spaces and inner line breaks are kept.
    /// </summary>
    private string FilterBullshit(string raw)
    {
        var returnText = raw.Trim(new char[] { '\n', '\r' });

        return returnText;
    }

    /// <summary>
    /// Shows and animates the chest button and hides the donation area; Update calls it while
    /// NextChest is set.
    /// </summary>
    private void SetChestReadyToOpen()
    {
        ActivateChestButton();
        donationArea.SetActive(false);
    }

    public GameObject chestSparkles;
    public SkeletonGraphic gauntletChestButton;
    public Transform gauntletChestButtonTransform;

    /// <summary>
    /// Opens the reward sequence with currentResponse, which TitanChestCollectButton stores on a
    /// successful open. The completion callback resets the chest UI for the next chest.
    /// </summary>
    public void InitializeRewardsSequenceEvent()
    {
        VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, delegate(RewardSequenceScreen menu)
            {
                menu.Setup(currentResponse, RewardSequenceScreen.Skintype.Treasure, delegate
                    {                     
                        gauntletChestButton.gameObject.SetActive(false);
                        // Removes the opened chest from GuildManager, so Update stops treating a
                        // chest as ready unless another one is waiting.
                        Singleton<GuildManager>.Instance.ConsumeChest();
                        currentResponse = null;
                        chestSkeletonGraphic.Skeleton.SetToSetupPose();
                        buttonSkeletonGraphic.startingAnimation = "Idle";
                        buttonSkeletonGraphic.startingLoop = true;
                        buttonSkeletonGraphic.Skeleton.SetToSetupPose();
                        // Restores full opacity, keeping the RGB, after FadeOutChest lowered the
                        // chest graphic's alpha.
                        chestSkeletonGraphic.color = new Color(chestSkeletonGraphic.color.r, chestSkeletonGraphic.color.g, chestSkeletonGraphic.color.b, 1f);
                    });
            });
    }


    /// <summary>
    /// Prepares the menu on each open. It clears guild alerts, hides header and titan widgets until
    /// data arrives, rebuilds the chat prefab lookup and creates a fresh member popup. It then
    /// shows cached guild data, requests fresh data and sizes the render texture. m_MenuIsClosed is
    /// reset here so the LoadGuildData callback is accepted.
    /// </summary>
    public void Setup(Action closeCallback = null)
    {
        m_MenuIsClosed = false;
        m_CloseCallback = closeCallback;

        // These alerts stay cleared while the menu is open; CloseMenu raises the gift and chest
        // alerts again if any remain.
        AlertManager.Unnotify((int)GSBuildingsData.BuildingType.GuildHub, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
        AlertManager.Unnotify(AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE, AlertManager.AlertType.New, AlertManager.AlertCategory.GuildChatMessage);
        AlertManager.Unnotify(AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildChatMessage);
        AlertManager.Unnotify((int)GSBuildingsData.BuildingType.GuildTitan, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildChest);
        m_RenderNotSetUp = true;
        input.gameObject.SetActive(false);

        // SetGuildHeader and LoadTitan show these widgets again once data is available.
        gauntletChestButton.gameObject.SetActive(false);
        titanProperty.gameObject.SetActive(false);
        titanName.gameObject.SetActive(false);
        titanLevelText.gameObject.SetActive(false);
        titanBG.gameObject.SetActive(false);
        titanBonusText.gameObject.SetActive(false);
        guildName.gameObject.SetActive(false);
        guildFlag.gameObject.SetActive(false);

        // Empties the donation bar until UpdatePointsBar runs from PopupateGuildInfo.
        progressBar.fillAmount = 0;
        progressText.text = string.Empty;
        
        // Maps prefab name to chat prefab for CreateChatObject. When two prefabs share a name, the
        // later list entry replaces the earlier one.
        for (int i = 0; i < m_ChatPrefabs.Count; i++)
        {
            if (!m_ChatPrefabsDictionary.ContainsKey(m_ChatPrefabs[i].name))
            {
                m_ChatPrefabsDictionary.Add(m_ChatPrefabs[i].name, m_ChatPrefabs[i]);
            }
            else
            {
                m_ChatPrefabsDictionary[m_ChatPrefabs[i].name] = m_ChatPrefabs[i];
            }
        }

        // Instantiate guildMemberModify object. Set the Instantiated gameObjects to inactive, THEN set the mdeifyGO to the new guildMemberModify


        guildMemberModify = Instantiate<GuildMemberModify>(guildMemberModifyPrefab);
        // Passing false keeps the popup's local layout values relative to frameParent instead of
        // preserving its world position. A new popup instance is created on every Setup.
        guildMemberModify.transform.SetParent(frameParent, false);

        guildMemberModify.gameObject.SetActive(false);

        // Caches parts of the popup; gmm_modifyNameText receives the clicked name in
        // OnActivityLogClicked.
        gmm_guildMemberModifyGO = guildMemberModify.modifyGO;
        gmm_guildMemberRect = guildMemberModify.m_RectTransform;
        gmm_modifyNameText = guildMemberModify.m_Playername;

		// Shows the cached guild at once when the user has one; LoadGuildData below refreshes it
		// from the server.
		if(BlitzHelper.currentUser.guild != null)
			PopupateGuildInfo();
		
		LoadGuildData();

		// The render texture is created at the end of the frame; see WaitAFrame.
		StartCoroutine(WaitAFrame());

        if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_EventTournament))
        {
            VillageManager.Instance.GetMenu<menu_EventTournament>(VillageManager.MenuType.Menu_EventTournament).ReSetup();
        }

        // Both buttons are shown desaturated whenever the menu is set up.
        UIDesaturater.SetDesaturated(guildWarsButton, true);
        UIDesaturater.SetDesaturated(borrowHeroesButton, true);

        // Lets Update scroll the log to the bottom once its content first exceeds the viewport.
        needInitialScrollDown = true;

        AlertManager.Get().ClearNotification(AlertManager.NOTIFICATION_ID_FOR_GUILD_JOINED, AlertManager.AlertType.New, AlertManager.AlertCategory.GuildJoined, true);

        // For a different guild than last time, every chat object is destroyed and m_LastID is
        // reset to -1, so the chat cursor starts over for the new guild.
        if(m_LastGuildID != BlitzHelper.currentUser.guildId)
        {
            m_LastGuildID = BlitzHelper.currentUser.guildId;
            m_LastID = -1;

            for (int i = 0; i < m_ChatObject.Count; ++i)
            {
                Destroy(m_ChatObject[i].gameObject);
            }
            m_ChatObject.Clear();
        }
    }

    /// <summary>
    /// Always refreshes the header and member count from the cached guild. With didTitanChange it
    /// also resets the level text and both bars and reloads the titan model.
    /// </summary>
    public void RefreshGuildInfo(bool didTitanChange = false)
    {
        if (didTitanChange)
        {
            titanLevelText.text = "Lv " + BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl;
            UpdatePointsBar(BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl, BlitzHelper.currentUser.guild.guildInfo.currentTitanExp, false, true);
            SetTitanXPBar(BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl, BlitzHelper.currentUser.guild.guildInfo.currentTitanExp);
            LoadTitan(BlitzHelper.currentUser.guild.guildInfo.guildTitanID);
        }

        SetGuildHeader(BlitzHelper.currentUser.guild.guildInfo.name, BlitzHelper.currentUser.guild.guildInfo.flag);
        SetMemberAndPointText(BlitzHelper.currentUser.guild.guildInfo.numMembers, GSProperties.ByIdAsInt("guild max members"), BlitzHelper.currentUser.guild.guildInfo.currentTitanExp);
    }

    /// <summary>
    /// Fills the menu from the cached guild: header, member count, titan level, donation and XP
    /// bars, titan model, new chat entries and the donation bonus hero. Setup calls it with cached
    /// data and the LoadGuildData callback with fresh data.
    /// </summary>
    public void PopupateGuildInfo()
	{
		var guild = BlitzHelper.currentUser.guild;
		// Without guild info nothing is drawn, and the header stays hidden from Setup.
		if(guild.guildInfo == null)
			return;

		SetGuildHeader(guild.guildInfo.name, guild.guildInfo.flag);
		SetMemberAndPointText(guild.guildInfo.numMembers, GSProperties.ByIdAsInt("guild max members"), guild.guildInfo.currentTitanExp);
        titanLevelText.text = "Lv " + guild.guildInfo.currentTitanLvl;
        // useAbsoluteValue true replaces the bar's running total with the titan's current exp
        // instead of adding to it.
        UpdatePointsBar(guild.guildInfo.currentTitanLvl, guild.guildInfo.currentTitanExp, false, true);
        SetTitanXPBar(guild.guildInfo.currentTitanLvl, guild.guildInfo.currentTitanExp);

        // Reloads the model only when the titan changed, because LoadTitan unloads and recreates
        // it.
        if (currentTitanID != guild.guildInfo.guildTitanID)
        {
            LoadTitan(guild.guildInfo.guildTitanID);
        }

        PopulateChat();

		// The bonus hero is looked up by token id. If no character matches, only an error is
		// logged and the previous image and tooltip stay.
		if (guild.guildInfo.donationBonus != null)
		{
			m_DonationBonus = guild.guildInfo.donationBonus;
			var character = GSCharacter.ByTokenID(m_DonationBonus.itemID);
			if (character != null)
			{
				var icon = character.image;
				m_HeroImage.SetSprite(icon);
				m_TT.SetCustomTooltipWithHeroToken(LocUtil.Localize("Text_ToolTip_Bonus_Title"), LocUtil.Localize("Text_ToolTip_Bonus_Desc", character.localizedName), character.id);
			}
			else
			{
				Debug.LogError("Missing GSCharacter for itemID " + m_DonationBonus.itemID);
			}
		}
	}
	
	/// <summary>
	/// Requests guild info from GuildManager and applies it in the callback. The callback may
	/// arrive after the menu has closed. On success it sets guildInfoLoaded, which Update needs
	/// before revealing the canvas.
	/// </summary>
	public void LoadGuildData()
	{
        Singleton<GuildManager>.Instance.GetLocalGuildInfo(true,
            true,
            true,
            true,
            true,
            delegate(ServerObjects.ServerObj_Response resp)
            {
                // CloseMenu sets m_MenuIsClosed, so a late response leaves a closed menu
                // untouched.
                if (m_MenuIsClosed)
                {
                    Debug.LogError("Guild menu is already closed, not setting up menu");
                    return;
                }

                if (resp != null)
                {
                    // Error code 6 clears the user's guild, opens the guild hub in create mode and
                    // closes this menu.
                    if (resp.errorCode == 6)
                    {
                        BlitzHelper.currentUser.guild = null;
                        Debug.Log("Closing menu)Guild errorCode 6");
                        VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub, delegate(menu_GuildHub menu) { menu.Setup(menu_GuildHub.GuildHubType.Create); });
                        CloseMenu();
                    }
                    if (resp.success)
                    {
                        Debug.Log("Received guild info response.\n" + resp.ToString());

                        // Copies the response into the cached guild and replaces its member list
                        // with a copy of resp.guildMembers, then redraws through
                        // PopupateGuildInfo.
                        if (resp.guildInfo != null)
                        {
                            BlitzHelper.currentUser.guild.PopulateFromGuildInfo(resp.guildInfo);
                            BlitzHelper.currentUser.guild.guildInfo.guildMembers = new List<GuildMemberEntry>(resp.guildMembers);
                            PopupateGuildInfo();
                        }

                        if (resp.gGifts != null)
                        {
                            // Counts only gifts whose giftId has GSGuildGifts data, and notifies
                            // only when that count is above zero. For example, 3 gifts of which 2
                            // are known notify with 2.
                            int available = resp.gGifts.FindAll(match => GSGuildGifts.ByNameId(match.giftId) != null).Count;
                            if (available > 0)
                            {
                                AlertManager.Notify((int)GSBuildingsData.BuildingType.GuildHub, available, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
                            }
                        }
                        if (resp.guildMembers != null)
                        {
                            BlitzHelper.currentUser.guild.SetMembers(resp.guildMembers, resp.guildInfo.guildID);
                        }

                        PopulateChat();

                        if (resp.guildInfo == null)
                        {
                            // We are no longer in a guild, so close this menu
                            CloseMenu();
                        }
                        else
                        {
                            BlitzPlayerPrefs.SetInt(LoginManager.GUILD_ID_FOR_JOIN_NOTIFICATION, resp.guildInfo.guildID);
                        }

                        Singleton<GuildManager>.Instance.SetLeadershipTransfer(resp.leadershipTransferAvailable);

                        // Set only on success; after a failed response Update never sets the alpha
                        // to 1 on this flag's account.
                        guildInfoLoaded = true;
                    }
                    else
                    {
                        Debug.LogError("GetGuildInfo failed response false");
                    }
                }
            }
        );
		
    }

    /// <summary>
    /// Waits for the end of the frame, then builds the guildMenu camera's render texture at
    /// rawImageRect's current width and height, truncated to int, and assigns it to rawImage.
    /// </summary>
    private IEnumerator WaitAFrame()
    {
        yield return new WaitForEndOfFrame();
        rawImage.texture = CameraManager.Instance.MakeRenderTexture("guildMenu", (int)rawImageRect.rect.width, (int)rawImageRect.rect.height, 24);
    }
	
	/// <summary>
	/// Swaps the displayed titan. It unloads the old model, places the guildMenu camera and loads
	/// the new model using the inspector entries for this id. It then shows the titan's affinity,
	/// name, level and bonus and tints the background.
	/// </summary>
	public void LoadTitan(int id)
	{
		// Uses the previous currentTitanID, so it must run before the id is overwritten.
		MenuModelLoader.Unload3DModel(currentTitanID);
		currentTitanID = id;
		if(currentTitanGO != null)
			Destroy(currentTitanGO);

		float titanSize = 1f;
		PositionData data = null;

		// Linear search by id, where a later duplicate entry wins over an earlier one. data stays
		// null when no entry matches.
		for (int i = 0; i < titanValues.Length; i++)
		{
			if(titanValues[i].id == id)
			{
				data = titanValues[i];
			}
		}

        PositionData cameraValue = null;
		for (int i = 0; i < cameraValues.Length; i++)
		{
			if(cameraValues[i].id == id)
			{
				cameraValue = cameraValues[i];
			}
		}

        CameraManager.Instance.ChangeCameraDimensions("guildMenu", cameraValue.pos, Quaternion.Euler(cameraValue.rot), cameraValue.size);

		if (data != null)
		{
			MenuModelLoader.Load3DModel(id, null, data.pos, Quaternion.Euler(data.rot),
				                                        titanSize, CameraManager.Instance.GetCamera("guildMenu"), gameObject, delegate(GameObject go)	{
					// Marks the titan loaded even when go is null, so Update can still reveal the
					// menu.
					titanLoaded = true;
					if ((bool)go)
					{
						Core.Util.SetLayer(go, LayerMask.NameToLayer("character layer"), true);
						currentTitanGO = go;
						// Scale comes from the inspector entry; the load itself uses a size of 1.
						go.transform.localScale = data.scale;
					}
				});
		}
		else
		{
			Debug.LogError("LoadTitan position data not found!");
		}

        // Titan labels are filled only when the guild has a Titan object; the background below is
        // set in either case.
        if (BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.guild.Titan != null)
        {
            Debug.Log("Refreshing Titan Data on Menu_Guild");
            titanProperty.gameObject.SetActive(true);
            titanName.gameObject.SetActive(true);
            titanLevelText.gameObject.SetActive(true);
            titanBonusText.gameObject.SetActive(true);

            SetTitanBonusText(titanBonusText, BlitzHelper.currentUser.guild.guildInfo.guildTitanID, BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl);

            if (titanProperty != null)
            {
                titanProperty.SetSprite(BlitzHelper.currentUser.guild.Titan.affinityImage);
                titanProperty.gameObject.AddComponent<TooltipButton>().SetTooltip(BlitzHelper.currentUser.guild.Titan.affinity);
            }


            if (titanName != null)
            {
                titanName.text = BlitzHelper.currentUser.guild.Titan.localizedDisplayName.ToUpper();
            }
        }
        titanBG.gameObject.SetActive(true);
        // The background colour is read from titanBGColor by titan id.
        titanBG.color = ColorConstants.FromHex(titanBGColor[id]);
	}

    /// <summary>
    /// Background hex colour for each titan id, read by LoadTitan.
    /// </summary>
    public Dictionary<int, string> titanBGColor = new Dictionary<int, string>() {
        { 295, "#2CB0FFFF" },
        { 296, "#2A722AFF" },
        { 297, "#633F00FF" },
        { 298, "#3A2A79FF" },
        { 299, "#974128FF" }
    };
    public int id = 295;
    /// <summary>
    /// Popup prefab cloned in Setup. The clone is the guildMemberModify used by the chat click and
    /// rank handlers.
    /// </summary>
    [Header("StartInactive GO's")]
    [SerializeField] private GuildMemberModify guildMemberModifyPrefab;
	/// <summary>
	/// titanValues place the model and cameraValues the camera; LoadTitan matches both by
	/// PositionData.id.
	/// </summary>
	[Header("Set in inspector")]
	public PositionData[] titanValues;
    public PositionData[] cameraValues;

    /// <summary>
    /// Chat prefabs set in the inspector. Setup copies them into m_ChatPrefabsDictionary keyed by
    /// object name, and GSChatMessages.prefab values must match those names.
    /// </summary>
    public List<GuildChatObject> m_ChatPrefabs = new List<GuildChatObject>();
    public Dictionary<string, GuildChatObject> m_ChatPrefabsDictionary = new Dictionary<string, GuildChatObject>();

    /// <summary>
    /// Shows the reward list for the current titan and level; nothing opens when the lookup returns
    /// null.
    /// </summary>
    public void OpenRewardToolTip()
    {
        var rewardItems = GSGuildTitanReward.GetRewardQuantityChanceItemsForTitan(BlitzHelper.currentUser.guild.guildInfo.guildTitanID, BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl);

        if (rewardItems != null)
        {
            RewardTooltip.Get().OpenTooltip(rewardItems, header: "TXT_SCRIPTS_Generic_Reward");
        }
    }

	/// <summary>
	/// Opens the waiting chest on the server using its titanExp and titanID, with input blocked
	/// until the reply arrives. On success the response is kept for InitializeRewardsSequenceEvent,
	/// and the despawn animation and fade start.
	/// </summary>
	public void TitanChestCollectButton()
	{
        if (Singleton<GuildManager>.Instance.NextChest != null)
        {
            Singleton<LoadingManager>.Instance.EnableInputBlocker();
            Singleton<GuildManager>.Instance.OpenChest(Singleton<GuildManager>.Instance.NextChest.titanExp, Singleton<GuildManager>.Instance.NextChest.titanID, delegate(ServerObjects.ServerObj_Response resp)
            {
                if (resp.success)
                {
                    currentResponse = resp;
                    PlayChestAnimation();
                    Singleton<AnalyticsManager>.Instance.GuildRewardCollected(BlitzHelper.currentUser.guild.guildInfo);
                }
                else
                {
                    Debug.LogError("No Chest Items!");
                }
                // Runs on both success and failure. While a chest is still pending, Update hides
                // the donation area again on the next frame.
                donationArea.SetActive(true);
                Singleton<LoadingManager>.Instance.DisableInputBlocker();
            });
        }
	}

    /// <summary>
    /// Plays the despawn animation and fades the chest graphic at the same time.
    /// </summary>
    private void PlayChestAnimation()
    {
        gauntletChestDespawnAnimation.Play();
        StartCoroutine(FadeOutChest());
    }

    /// <summary>
    /// Lowers alpha by 0.15 every 0.1 seconds, setting 1, 0.85, 0.7, 0.55, 0.4, 0.25 and about 0.1,
    /// then stops once alpha falls below zero. InitializeRewardsSequenceEvent later sets it back to
    /// 1.
    /// </summary>
    public IEnumerator FadeOutChest()
    {
        float alpha = 1f;
        float r = chestSkeletonGraphic.color.r;
        float g = chestSkeletonGraphic.color.g;
        float b = chestSkeletonGraphic.color.b;
        while (alpha >= 0)
        {
            chestSkeletonGraphic.color = new Color(r, g, b, alpha);
            alpha -= .15f;
            yield return new WaitForSeconds(.1f);
        }

        yield return null;
    }

    /// <summary>
    /// Hides the member popup if it is open, then opens the native keyboard seeded with chatInput;
    /// Update reads and sends its text.
    /// </summary>
    public void OnChatClicked()
    {
        if (guildMemberModify.gameObject.activeSelf)
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);

        chatKeyboard = TouchScreenKeyboard.Open(chatInput);
    }

    /// <summary>
    /// Click callback given to each chat object. With enable true it records the clicked user and
    /// fills the popup: rank actions for current members, only the profile action for anyone else.
    /// It then places the popup at position and shows the name. With enable false it only hides the
    /// popup.
    /// </summary>
    public void OnActivityLogClicked(Vector3 position, int memberID, string name, bool enable)
    {
        if (enable)
        {
            currentSelectedUserID = memberID;
            GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(memberID);

            if (member != null)
            {
                guildMemberModify.InitializeGuildMember(member, OnProfileClicked, OnDemote, OnKick, OnPromote);
            }
            else
            {
                guildMemberModify.InitializeNonMember(OnProfileClicked);
            }

            guildMemberModify.SetPosition(position);
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, true);

            if (gmm_modifyNameText != null)
            {
                // The user's own name comes from the current user; any other name is decoded from
                // the chat entry's text.
                if (memberID == BlitzHelper.currentUser.ID)
                {
                    gmm_modifyNameText.text = BlitzHelper.currentUser.GetUsername();
                }
                else
                {
                    gmm_modifyNameText.text = GameUtil.DecodeNonAsciiString(name);
                }
            }
        }
        else
        {
			if (guildMemberModify.gameObject.activeSelf)
				ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
		}
    }

    /// <summary>
    /// Opens the profile of currentSelectedUserID, set by the last OnActivityLogClicked.
    /// </summary>
    public void OnProfileClicked()
    {
        ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);

        VillageManager.Instance.OpenPlayerProfile(currentSelectedUserID);
    }

    /// <summary>
    /// Scrolling the log hides the member popup.
    /// </summary>
    public void ScrolledChat()
    {
        if (guildMemberModify.gameObject.activeSelf)
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
    }

    /// <summary>
    /// Moves the selected member up to the rank picked in the popup. The checks treat a greater
    /// GuildRank as more senior: the new rank must be above the member's and below the promoter's
    /// own. The button is disabled while the request runs.
    /// </summary>
    public void OnPromote()
    {
        Button promoteButtonObj = guildMemberModify.promoteButton.GetComponentInChildren<Button>();

        if (promoteButtonObj != null)
        {
            promoteButtonObj.interactable = false;
        }

        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(currentSelectedUserID);
        GuildMember promotingMember = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
        if (member != null && promotingMember != null)
        {
            GuildRank promotionRank = guildMemberModify.GetSelectedRank();

            // Picking the current rank or a lower one does nothing.
            if (promotionRank <= member.MemberRank)
            {
                return;
            }

            // Nobody can promote to their own rank or higher; the user gets a popup and the button
            // is enabled again.
            if (promotionRank >= promotingMember.MemberRank)
            {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotPromote, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotPromoteHigherRank);
                if (promoteButtonObj != null)
                {
                    promoteButtonObj.interactable = true;
                }

                return;
            }


            guildMemberModify.CloseRankSelector();

            Singleton<GuildManager>.Instance.AdjustRank(member.PlayerID, (int)promotionRank, delegate(ServerObjects.ServerObj_Response response)
            {
                if (response.success)
                {
                    if (promoteButtonObj != null)
                    {
                        promoteButtonObj.interactable = true;
                    }
                    // Local state changes only after the server accepts. Promote stays visible
                    // only if the next rank up is still below the promoter's rank, and demote
                    // hides at Goblin.
                    GuildRank oldMemberRank = member.MemberRank;
                    member.MemberRank = promotionRank;
                    //Promotions cannot promote someone up to an equal rank
                    promotionRank = Guild.GetNextHigherRank(member.MemberRank);

                    guildMemberModify.demoteButton.SetActive(member.MemberRank == GuildRank.Goblin ? false : true);
                    guildMemberModify.promoteButton.SetActive(promotionRank < promotingMember.MemberRank ? true : false);

                    Singleton<AnalyticsManager>.Instance.GuildManagement(member.PlayerID, (int)oldMemberRank, (int)member.MemberRank);

                    // Existing chat items from this member get the new rank label.
                    UpdateRankOnAllChatMessages(member.PlayerID);
                }
            });
        }
    }

    /// <summary>
    /// Mirror of OnPromote. The picked rank must be below the member's current one, and the demoter
    /// must outrank the member.
    /// </summary>
    public void OnDemote()
    {
        Button demoteButtonObj = guildMemberModify.demoteButton.GetComponentInChildren<Button>();

        if (demoteButtonObj != null)
        {
            demoteButtonObj.interactable = false;
        }

        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(currentSelectedUserID);
        GuildMember demotingMember = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
        if (member != null && demotingMember != null)
        {
            GuildRank demotionRank = guildMemberModify.GetSelectedRank();

            if (demotionRank >= member.MemberRank)
            {
                return;
            }

            // Equal rank is refused too, so a member cannot demote a peer.
            if (member.MemberRank >= demotingMember.MemberRank)
            {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotDemote, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotDemoteHigherRank);
                if (demoteButtonObj != null)
                {
                    demoteButtonObj.interactable = true;
                }
                return;
            }

            guildMemberModify.CloseRankSelector();

            Singleton<GuildManager>.Instance.AdjustRank(member.PlayerID, (int)demotionRank, delegate(ServerObjects.ServerObj_Response response)
           {
			   if (response.success)
			   {
                    if (demoteButtonObj != null)
                    {
                        demoteButtonObj.interactable = true;
                    }

                    GuildRank oldMemberRank = member.MemberRank;
                    member.MemberRank = demotionRank;
                    // Demote hides once the member reaches Goblin; promote hides only for
                    // GuildLeader.
                    guildMemberModify.demoteButton.SetActive(member.MemberRank == GuildRank.Goblin ? false : true);
                    guildMemberModify.promoteButton.SetActive(member.MemberRank == GuildRank.GuildLeader ? false : true);

                    Singleton<AnalyticsManager>.Instance.GuildManagement(member.PlayerID, (int)oldMemberRank, (int)member.MemberRank);

                    UpdateRankOnAllChatMessages(member.PlayerID);
                }
           });
        }
    }

    /// <summary>
    /// Looks the member up again to get the stored rank, then relabels every chat object whose
    /// UserID matches.
    /// </summary>
    private void UpdateRankOnAllChatMessages(int memberID)
    {
        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(memberID);
        string newRank = GetRankStringForRank(member.MemberRank);

        for (int i = 0; i < m_ChatObject.Count; i++)
        {
            if(m_ChatObject[i].UserID == memberID)
            {
                m_ChatObject[i].UpdateRank(newRank);
            }
        }
    }

    /// <summary>
    /// Removes the selected member after a confirmation popup, and only if the kicker outranks
    /// them. The button stays disabled until the popup is cancelled or the rank check fails.
    /// </summary>
    public void OnKick()
    {
        Button kickButtonObj = guildMemberModify.kickButton.GetComponentInChildren<Button>();

        if (kickButtonObj != null)
        {
            kickButtonObj.interactable = false;            
        }

        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(currentSelectedUserID);
        GuildMember demotingMember = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);

        if (member != null && demotingMember != null)
        {
            // Computed before the popup. On success it is written to the member just before the
            // member leaves the cached list.
            GuildRank demotionRank = Guild.GetNextLowerRank(member.MemberRank);

            if (member.MemberRank >= demotingMember.MemberRank)
            {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotKick, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotKickHigherRank);
                if (kickButtonObj != null)
                {
                    kickButtonObj.interactable = true;
                }
                return;
            }

            PopupManager.Instance().NewConfirmationPopup(ScriptLocalization.TXT_UI_GuildMenu_KickMember.ToUpper(),
                                                         string.Format(ScriptLocalization.TXT_UI_GuildMenu_KickMemberConfirmation, GetSafeName(member.Username)),
                                                         ScriptLocalization.TXT_UI_Generic_Cancel.ToUpper(),
                                                         ScriptLocalization.TXT_UI_Generic_OKAY.ToUpper(),
                                                         delegate()
                                                         {
                                                             if (kickButtonObj != null)
                                                             {
                                                                 kickButtonObj.interactable = true;
                                                             }
                                                         },
                                                         delegate()
                                                         {
                                                             // Confirming sends the kick. On success all three
                                                             // action buttons hide, the member is removed from
                                                             // the cached guild, and analytics receives 0 as the
                                                             // new rank.
                                                             Singleton<GuildManager>.Instance.KickMember(member.PlayerID, delegate(ServerObjects.ServerObj_Response response)
                                                             {
							if (response.success)
                                                                 {
                                                                     if (kickButtonObj != null)
                                                                     {
                                                                         guildMemberModify.kickButton.SetActive(false);
                                                                     }
                                                                     guildMemberModify.promoteButton.SetActive(false);
                                                                     guildMemberModify.demoteButton.SetActive(false);

                                        GuildRank oldMemberRank = member.MemberRank;
                                                                     member.MemberRank = demotionRank;

                                        BlitzHelper.currentUser.guild.RemoveGuildMemberByID(member.PlayerID);

                                        Singleton<AnalyticsManager>.Instance.GuildManagement(member.PlayerID, (int)oldMemberRank, 0);
                                                                 }
                                                             });
                                                         } 
                                                         , ColorConstants.buttonRed
                                                         , ColorConstants.buttonYellow);
        }
    }

    /// <summary>
    /// Only sends the text to the server; it appears in the log once the poll in Update fetches it.
    /// </summary>
    public void SendChatMessage(string chatText)
    {
		Singleton<GuildManager>.Instance.SendChatMessage(chatText, delegate(ServerObjects.ServerObj_Response resp)
		                                                     {
			if(resp.success)
			{
				chatUpdateTimer = BlitzHelper.currentUser.guildChatUpdateTime - 1.0f;
			}
		});
    }

    public GameObject topGradient;
    public GameObject bottomGradient;
    public bool needInitialScrollDown = true;

    /// <summary>
    /// Shows the guild name and the flag sprite for flagId, skipping either widget when it is not
    /// assigned.
    /// </summary>
    public void SetGuildHeader(string name, int flagId)
    {
        if (guildName != null)
        {
            guildName.gameObject.SetActive(true);
            guildName.text = name;
        }


        if (guildFlag != null)
        {
            guildFlag.gameObject.SetActive(true);
            guildFlag.SetSprite(VillageManager.Instance.GetGuildFlag(flagId));
        }
    }

    /// <summary>
    /// Update reveals the canvas only when both flags are true.
    /// </summary>
    public bool guildInfoLoaded = false;
    public bool titanLoaded = false;
	
	/// <summary>
	/// Chat cursor: the id of the last entry turned into a chat object, and -1 after a guild
	/// change.
	/// </summary>
	long m_LastID = -1;
	/// <summary>
	/// Creates chat objects for every entry GuildManager holds after m_LastID and advances the
	/// cursor, so repeated calls add no duplicates.
	/// </summary>
	private void PopulateChat()
	{
        List<GuildManager.ChatEntry> newEntries = Singleton<GuildManager>.Instance.ChatStackSince(m_LastID);
        if (newEntries != null)
        {
            foreach (var entry in newEntries)
            {
                CreateChatObject(entry);
                // The cursor takes each entry's id in turn, ending at the last one, and that
                // entry's timestamp is saved as LastSeenChat.
                m_LastID = entry.m_id;
                BlitzPlayerPrefs.SetString("LastSeenChat", entry.m_ts.ToString());
            }
        }
	}

    /// <summary>
    /// Guild id that the current chat objects belong to; Setup compares it with the user's guild.
    /// </summary>
    public int m_LastGuildID = -1;
    /// <summary>
    /// Builds one log item from an entry. It picks the prefab by name through the GSChatMessages
    /// record for the entry's type and message id, then wires the click callback and applies the
    /// current filter.
    /// </summary>
    void CreateChatObject(GuildManager.ChatEntry entry)
    {
        GSChatMessages GSMessage = GSChatMessages.ByChatTypeId(entry.m_ChatType, entry.messageId);
        GuildChatObject newChatObj = GuildChatObject.InstantiateObject(entry.m_ChatType, entry, activityLogTransform, GSMessage, m_ChatPrefabsDictionary[GSMessage.prefab]);
        if (newChatObj != null)
        {
            newChatObj.ClickCallback = OnActivityLogClicked;
            m_ChatObject.Add(newChatObj);
            SetObjectActiveForFilter(newChatObj);
        }
    }

	/// <summary>
	/// Marks the menu closed for pending callbacks and re-raises the gift and chest alerts Setup
	/// cleared, when any remain. It then turns off the guildMenu camera and destroys the titan
	/// model before the base close.
	/// </summary>
	public override void CloseMenu()
	{
        m_MenuIsClosed = true;

        int available = BlitzHelper.currentUser.AvailableGuildGiftsCount();
        if (available > 0)
        {
            // Calling Unnotify before Notify replaces any older badge with the current count.
            AlertManager.Unnotify((int)GSBuildingsData.BuildingType.GuildHub, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
            AlertManager.Notify((int)GSBuildingsData.BuildingType.GuildHub, available, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
        }

        if (Singleton<GuildManager>.Instance.ChestCount > 0)
        {
            AlertManager.Notify((int)GSBuildingsData.BuildingType.GuildTitan, Singleton<GuildManager>.Instance.ChestCount, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildChest);
        }

        if (CameraManager.Instance != null)
        {
            CameraManager.Instance.DeactivateCamera("guildMenu");
        }

        if (currentTitanGO != null)
        {
            Destroy(currentTitanGO);
        }

        base.CloseMenu();
	}
	
	/// <summary>
	/// Each navigation button hides the member popup first.
	/// </summary>
	public void MembersClick()
	{
        if (guildMemberModify.gameObject.activeSelf)
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        VillageManager.Instance.OpenMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers, delegate(menu_GuildMembers menu)
                                                                                                     {
                                                                                                         menu.Setup(BlitzHelper.currentUser.guild, null, null);
                                                                                                     });
	}
	
	public void SearchClick()
	{
        if (guildMemberModify.gameObject.activeSelf)
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub, delegate(menu_GuildHub menu) { menu.Setup(menu_GuildHub.GuildHubType.Search); });
	}
	
	/// <summary>
	/// Opens the donation panel with the bonus hero stored by PopupateGuildInfo.
	/// </summary>
	public void DonateTokenClick()
	{
        if (guildMemberModify.gameObject.activeSelf)
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);

        donateTokenGO.Init(m_DonationBonus);
    }

    public void DonateTokenClose()
    {
        donateTokenGO.Close();
    }

    /// <summary>
    /// Runs the callback passed to Setup, then destroys the titan object and unloads the model for
    /// currentTitanID.
    /// </summary>
    public override void OnMenuClose()
    {
        if (m_CloseCallback != null)
        {
            m_CloseCallback();
        }

        base.OnMenuClose();
        if (currentTitanGO != null)
            Destroy(currentTitanGO);
		
		MenuModelLoader.Unload3DModel(currentTitanID);
	}

	/// <summary>
	/// Null or empty names give an empty string; any other name is decoded.
	/// </summary>
	public static string GetSafeName(string rawName)
	{
		if(String.IsNullOrEmpty(rawName))
			return String.Empty;

		return GameUtil.DecodeNonAsciiString(rawName);
	}

	public void ChangeTopConfig()
	{
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true);
        }
    }

    /// <summary>
    /// Maps a rank to localized text. Any rank not listed, Goblin included, gets the Goblin text.
    /// </summary>
    public static string GetRankStringForRank(GuildRank memberRank)
    {
        switch (memberRank)
        {
            case GuildRank.GuildLeader:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_GuildLeader;
            case GuildRank.ViceLeader:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_ViceLeader;
            case GuildRank.Officer:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Officer;
            case GuildRank.KeyMaster:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_KeyMaster;
            case GuildRank.Reaper:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Reaper;
            case GuildRank.Scaleguard:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Scaleguard;
            case GuildRank.Mercenary:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Mercenary;
            case GuildRank.Lancer:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Lancer;
            case GuildRank.Scholar:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Scholar;
            default:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Goblin;
        }
    }

    /// <summary>
    /// Shows the chest button and plays its spawn animation with the skin named after
    /// Skintype.Treasure.
    /// </summary>
    public void ActivateChestButton()
    {
        gauntletChestButton.gameObject.SetActive(true);
        gauntletChestSpawnAnimation.SetSpineSkin(0, RewardSequenceScreen.Skintype.Treasure.ToString());
        gauntletChestSpawnAnimation.Play();
    }

    public SkeletonGraphic explosionGraphic;
    public SkeletonGraphic floorGraphic;

    public void PlayLevelUpExplosion()
    {
        StartCoroutine(DelayExplosion());
    }

    /// <summary>
    /// After 0.2 seconds, enables the burst graphics and starts animations whose names end in a
    /// colour chosen by currentTitanID. An id outside the five cases gives an empty suffix, for
    /// example Sphere_Burst_ alone.
    /// </summary>
    IEnumerator DelayExplosion()
    {
        yield return new WaitForSeconds(.2f);

        Debug.Log("PlayLevelUpExplosion!!!");

        explosionGraphic.enabled = true;
        floorGraphic.enabled = true;
        string titanColor = string.Empty;

        if (currentTitanID == 295)
        {
            titanColor = "Green";
        }
        else if (currentTitanID == 296)
        {
            titanColor = "Green_Poison";
        }
        else if (currentTitanID == 297)
        {
            titanColor = "Yellow";
        }
        else if (currentTitanID == 298)
        {
            titanColor = "Purple";
        }
        else if (currentTitanID == 299)
        {
            titanColor = "Red";
        }

        explosionGraphic.startingAnimation = "Sphere_Burst_" + titanColor;
        floorGraphic.startingAnimation = "Floor_Burst_" + titanColor;

        // Initialize(true) rebuilds each graphic so the new starting animation takes effect.
        explosionGraphic.Initialize(true);
        floorGraphic.Initialize(true);
    }

	/// <summary>
	/// Types counted as chat; the filter treats every other type as an activity.
	/// </summary>
	public List<ChatType> m_ChatFilterTypes = new List<ChatType> { ChatType.devMessage, ChatType.messageOther, ChatType.messageOwn };
	/// <summary>
	/// OnlyActivities shows entries whose type is not in m_ChatFilterTypes, OnlyChat shows those
	/// whose type is in it, and Both shows all.
	/// </summary>
	private void SetObjectActiveForFilter(GuildChatObject chatObject)
	{
		bool visible = true;

		switch(filterState)
		{
			case LogFilterState.OnlyActivities:
				visible = !m_ChatFilterTypes.Contains(chatObject.Type);
				break;
			
			case LogFilterState.OnlyChat:
				visible = m_ChatFilterTypes.Contains(chatObject.Type);
				break;
			
			case LogFilterState.Both:
				break;

		}
		
		chatObject.gameObject.SetActive(visible);
	}

    /// <summary>
    /// The UI passes state as an int cast to LogFilterState. Reselecting the current state does
    /// nothing; otherwise every existing chat object is filtered again.
    /// </summary>
    public void FilterActivityLog(int state)
    {
        if (this.filterState == (LogFilterState)state)
        {
            return;
        }

        this.filterState = (LogFilterState)state;

        for (int i = 0; i < m_ChatObject.Count; i++)
        {
            SetObjectActiveForFilter(m_ChatObject[i]);
        }
    }

    /// <summary>
    /// Same gradient rule as Update, applied while dragging.
    /// </summary>
    public void OnScrollViewDragged(BaseEventData data)
    {
        if (activityLogScrollRect.verticalNormalizedPosition > 0.95f)
        {
            topGradient.SetActive(false);
        }
        else if (activityLogScrollRect.verticalNormalizedPosition < 0.05f)
        {
            bottomGradient.SetActive(false);
        }
        else
        {
            topGradient.SetActive(true);
            bottomGradient.SetActive(true);
        }
    }

    /// <summary>
    /// Fills the titan XP gauge with the progress between this level's and the next level's
    /// exp_required, padded into startPoint..endPoint. At or above the last level in the table the
    /// gauge is left unchanged.
    /// </summary>
    public void SetTitanXPBar(int titanLevel, int currentXP)
    {
        int maxLevel = GSStaticData<GSGuildTitanLevels>.data.Count;

        if (titanLevel < maxLevel)
        {
            GSGuildTitanLevels currentLevelTitan = GSGuildTitanLevels.ByLevel(titanLevel);
            GSGuildTitanLevels nextLevelTitan = GSGuildTitanLevels.ByLevel(titanLevel + 1);

            if (currentLevelTitan != null)
            {
                // bar is from previous level's total xp to this level's total.
                // EX. 100 to 750. Take the 'current xp' and subtract this so we get the number of points earned
                // for the bar's purposes ONLY...so that we can create a fraction out of it 0 -> 1 of how filled the bar is
                // Need to eliminate this subtraction at the first level, because the 'bar' goes from 0 -> 1st level's cost, so we don't need to subtract that.
                if (titanLevel != 1)
                {
                    currentXP -= currentLevelTitan.exp_required;
                }

                Debug.Log("titan currentXP = " + currentXP);

                // Sets the filled amount of the gauge
                // Normalized percentage with added start point
                float percent = (float)currentXP / (float)((float)nextLevelTitan.exp_required - (float)currentLevelTitan.exp_required);
                //Pads the percentage with a start and end point
                percent = percent * (endPoint - startPoint) + startPoint;
                Debug.Log("percent = " + percent);

                // Example: level 2 needs 100, level 3 needs 750, and 425 exp gives 325 / 650 =
                // 0.5, padded to 0.5 * 0.91 + 0.047 = 0.502.
                titanXPImage.fillAmount = percent;
            }
            else
            {
                Debug.Log("titanXP fillamount = startpoint ");

                // Without level data the gauge shows only its start padding.
                titanXPImage.fillAmount = startPoint;
            }
        }
    }

    /// <summary>
    /// Writes the localized description of the first skill of the passive bonus for this titan and
    /// level. Missing data only logs an error and leaves the text unchanged.
    /// </summary>
    public static void SetTitanBonusText(Text bonusText, int titanID, int level)
    {
        GSGuildTitanPassiveBonus titanPassiveBonus = GSGuildTitanPassiveBonus.ByTitanIDLevel(titanID, level);

        if (titanPassiveBonus == null)
        {
            Debug.LogError("Missing Passive Bonus for TitanID: " + titanID + " level:" + level);
            return;
        }

        List<GSSkill> skillToUse = GSSkill.BySkillID(titanPassiveBonus.skillID);

        if (skillToUse == null)
        {
            Debug.LogError("Missing skillID: " + titanPassiveBonus.skillID + " for TitanID: " + titanID + " level:" + level);
            return;
        }

        if (skillToUse.Count > 0)
        {
            GSSkill skill = skillToUse[0];

            if (skill != null)
            {
                bonusText.text = skill.localizedDescription;
            }
            else
            {
                Debug.LogError("SkillToUse is null!!");
            }

        }
        else
        {
            Debug.LogError("no skill found for level " + level);
        }
    }

    /// <summary>
    /// Finds the last chest threshold at or below currentXP. It first finds the highest level whose
    /// exp_required is reached, then steps up from that amount by the level's points_per_chest.
    /// With getCeiling it adds one more step, giving the next threshold.
    /// </summary>
    private int GetDonationXPFloor(int currentXP, bool getCeiling = false)
    {
        int xpFloor = 0;
        int titanLevelFloor = 0;
        // Levels are scanned upward from 1, and the scan stops at the first requirement not met.
        for(int i=1;i<=GSStaticData<GSGuildTitanLevels>.data.Count;i++)
        {
            if(currentXP>=GSGuildTitanLevels.ByLevel(i).exp_required)
            {
                xpFloor = GSGuildTitanLevels.ByLevel(i).exp_required;
                titanLevelFloor = i;
            }
            else
            {
                break;
            }
        }

        var currentLevelInfo = GSGuildTitanLevels.ByLevel(titanLevelFloor);
        bool fromFloor = false;

        // Example: the reached level needs 100 with points_per_chest 50. 130 exp gives floor 100
        // and ceiling 150, while 150 exp gives floor 150 and ceiling 200.
        while(!fromFloor)
        {
            if(currentXP>=(xpFloor+currentLevelInfo.points_per_chest))
            {
                xpFloor += currentLevelInfo.points_per_chest;
            }
            else
            {
                if (getCeiling)
                    xpFloor += currentLevelInfo.points_per_chest;

                fromFloor = true;
            }
        }

        return xpFloor;
    }

    private int GetDonationXPCeiling(int currentXP)
    {
        return GetDonationXPFloor(currentXP, true);
    }

    public Image progressBar;
    public Text progressText;
    int currentPoints = 0;
    /// <summary>
    /// Sets or adds to currentPoints and shows progress toward the next chest, between the floor
    /// and ceiling from GetDonationXPFloor. With 130 points, floor 100 and ceiling 150, the fill is
    /// 30 / 50 = 0.6 and the text reads 30/50.
    /// </summary>
    public void UpdatePointsBar(int titanLevel, int pointsToAdd, bool levelledUp = false, bool useAbsoluteValue = false)
    {
        if (useAbsoluteValue)
        {
            currentPoints = pointsToAdd;
        }
        else
        {
            currentPoints += pointsToAdd;
        }

        int ceiling = GetDonationXPCeiling(currentPoints);
        int floor = GetDonationXPFloor(currentPoints);

        float percent = (float)(currentPoints-floor) / (ceiling-floor);

        progressBar.fillAmount = percent;
        progressText.text = (currentPoints-floor).ToString() + "/" + (ceiling-floor).ToString();
    }

    /// <summary>
    /// Shows the member count in rich text, with the count coloured and the maximum plain, so 12 of
    /// 30 reads as a coloured 12 followed by /30.
    /// </summary>
    public void SetMemberAndPointText(int memberCount, int memberMax, int points)
    {
        string memberText = "<color=#04e0b9>" + memberCount + "</color>/" + memberMax;

        if (memberCountText != null)
        {
            memberCountText.text = memberText;
        }
    }

    static int kMAX_DONATION_LOGS = 3;
    /// <summary>
    /// Fetches guild items from the server, then opens the gifts menu whatever the response holds.
    /// m_OpeningGuildGifts ignores repeat taps until the reply arrives.
    /// </summary>
    public void OpenGuildItemMenu()
    {
        if(m_OpeningGuildGifts)
        {
            return;
        }

        m_OpeningGuildGifts = true;

        ServerManager.Instance.SendMSG_getGuildItem(delegate(ServerObjects.ServerObj_Response resp) {
            
            VillageManager.Instance.OpenMenu<menu_GuildGifts>(VillageManager.MenuType.Menu_GuildGifts, delegate(menu_GuildGifts menu) {
                menu.Init();
            });
            m_OpeningGuildGifts = false;   
        });
    }

}
