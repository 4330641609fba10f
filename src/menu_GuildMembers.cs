/*
 * Shows one guild's details and member list, and handles join, request-to-join, leave, edit,
 * promote, demote and kick. Setup hides every detail label and fades the canvas group to zero,
 * then fills the screen either from members already cached on the Guild or from a GuildManager
 * request; SetDataForGuild then fills the labels and SetButtons picks the visible buttons.
 * PopulateMembers builds one GuildMemberItem per member and records leader and edit rights, which
 * SetButtons and the rank actions read. Event points can arrive before the list exists, so they
 * wait on m_MembersPopulated. Pending join-request guild IDs are read from player prefs in Setup
 * and written back in OnMenuClose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using I2.Loc;
using Newtonsoft.Json;
using Prime31;
using ServerObjects;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Util = Core.Util;

public partial class menu_GuildMembers : GameMenu, IGameMenu
{
	/// <summary>
	/// Popup instance created in Setup under m_FrameParent; it offers profile, promote, demote and
	/// kick for the selected member.
	/// </summary>
	private GuildMemberModify guildMemberModify;

	/// <summary>
	/// Cached from the popup in Setup, as are the two fields below; Update uses the rect for
	/// hit-testing clicks.
	/// </summary>
	private GameObject gmm_guildMemberModifyGO;

	private RectTransform gmm_guildMemberRect;

	private Text gmm_modifyNameText;

	/// <summary>
	/// Rows in display order, as built by PopulateMembers; the promote, demote, kick and points
	/// updates find rows here by player ID.
	/// </summary>
	private List<GuildMemberItem> guildMembers = new List<GuildMemberItem>();

	/// <summary>
	/// Maps a titan affinity string to the sprite shown in guildTitanImage; an affinity with no key
	/// here leaves that image hidden.
	/// </summary>
	private Dictionary<string, string> titanSprites = new Dictionary<string, string>
	{
		{
			"Mirror",
			"guildgod_mirror"
		},
		{
			"Dark",
			"guildgod_dark"
		},
		{
			"Gaea",
			"guildgod_gaea"
		},
		{
			"Elemental",
			"guildgod_elemental"
		},
		{
			"Wyld",
			"guildgod_wyld"
		}
	};

	/// <summary>
	/// Guild IDs with a join request sent; stored as JSON under "PendingGuildIds" so the pending
	/// state survives reopening the menu.
	/// </summary>
	private List<int> pendingGuildApprovalIds = new List<int>();

	/// <summary>
	/// Recomputed in SetButtons from pendingGuildApprovalIds, and set early in OnJoinClicked so
	/// repeat taps show the pending tooltip.
	/// </summary>
	private bool waitingForApproval;

	/// <summary>
	/// Setup must run before the menu is used because it creates the modify popup and the guild
	/// reference that the other handlers read. When guild is null it returns after hiding
	/// everything, and alpha stays at zero.
	/// </summary>
	public void Setup(Guild guild, Action onCloseCallback = null, GSLeaderboardEvent overrideEvent = null)
	{
		m_CloseCallback = onCloseCallback;
		m_OverrideEvent = overrideEvent;
		m_MembersPopulated = false;
		guildMemberModify = UnityEngine.Object.Instantiate(guildMemberModifyPrefab);
		guildMemberModify.transform.SetParent(m_FrameParent, false);
		guildMemberModify.gameObject.SetActive(false);
		gmm_guildMemberModifyGO = guildMemberModify.modifyGO;
		gmm_guildMemberRect = guildMemberModify.m_RectTransform;
		gmm_modifyNameText = guildMemberModify.m_Playername;
		guildNameText.gameObject.SetActive(false);
		guildLevelText.gameObject.SetActive(false);
		guildTitanLevelText.gameObject.SetActive(false);
		guildType.gameObject.SetActive(false);
		guildMembersText.gameObject.SetActive(false);
		guildProperty.gameObject.SetActive(false);
		guildTitanImage.gameObject.SetActive(false);
		guildDescription.gameObject.SetActive(false);
		guildFlag.gameObject.SetActive(false);
		joinButton.SetActive(false);
		requestJoinButton.SetActive(false);
		leaveButton.SetActive(false);
		editButton.SetActive(false);
		gmm_guildMemberModifyGO.SetActive(true);
		guildRankInfo.Initialize();
		guildRankInfo.gameObject.SetActive(false);
		// The menu stays invisible until SetDataForGuild has run, in either the cached branch or
		// the server callback.
		canvasGroup.alpha = 0f;
		canvas = Util.GetComponentInHighestParent<Canvas>(base.transform);
		if (canvas == null)
		{
			Debug.LogError("Canvas is null!");
		}
		if (guild == null)
		{
			Debug.LogError("Guild is null!");
			return;
		}
		// Reloads the request list saved by OnMenuClose; an empty or missing value keeps the
		// field's empty list.
		string @string = BlitzPlayerPrefs.GetString("PendingGuildIds");
		if (!string.IsNullOrEmpty(@string))
		{
			pendingGuildApprovalIds = JsonConvert.DeserializeObject<List<int>>(@string);
		}
		// A user already in a guild has no use for pending requests, so the list is emptied;
		// OnMenuClose then saves the empty list.
		if (BlitzHelper.currentUser.guild != null)
		{
			pendingGuildApprovalIds.Clear();
		}
		this.guild = guild;
		// Members already present on the Guild skip the network call; otherwise the server reply
		// fills the members and info before the labels are set.
		if (guild.Members != null)
		{
			PopulateMembers(guild.Members);
			SetDataForGuild();
			Singleton<LoadingManager>.Instance.HideSmallLoad();
			canvasGroup.alpha = 1f;
		}
		else
		{
			Singleton<GuildManager>.Instance.GetGuildInfo(guild.guildInfo.guildID, true, delegate(ServerObj_Response response)
			{
                if (response.guildMembers != null)
                {
                    guild.SetMembers(response.guildMembers, guild.guildInfo.guildID);
                    PopulateMembers(guild.Members);
                }
                if (response.guildInfo != null)
                {
                    guild.PopulateFromGuildInfo(response.guildInfo);
                }
                SetDataForGuild();
                Singleton<LoadingManager>.Instance.HideSmallLoad();
                canvasGroup.alpha = 1f;
            });
        }
        // Runs whether or not members are present yet, which is why OnMemberPointsReceived can
        // wait for m_MembersPopulated.
        GetLeaderboardPoints();
    }

    /// <summary>
    /// Refreshes the current user's own guild from the server and points this menu at it, then
    /// redraws the labels and buttons. The member rows are not rebuilt here; RefreshMembers does
    /// that.
    /// </summary>
    public void RefreshGuildData()
    {
        Singleton<GuildManager>.Instance.GetLocalGuildInfo(false, true, false, false, false, delegate (ServerObj_Response resp)
        {
            if (resp != null)
            {
                if (resp.success)
                {
                    Debug.Log("Received guild info response.\n" + resp);
                    if (resp.guildInfo != null)
                    {
                        BlitzHelper.currentUser.guild.PopulateFromGuildInfo(resp.guildInfo);
                        // Copies the response list into a new List so the guild does not share the
                        // response's list instance.
                        BlitzHelper.currentUser.guild.guildInfo.guildMembers = new List<GuildMemberEntry>(resp.guildMembers);
                        guild = BlitzHelper.currentUser.guild;
                        SetDataForGuild();
                    }
                    // Runs on any successful response, even when guildInfo is missing.
                    Singleton<GuildManager>.Instance.SetLeadershipTransfer(resp.leadershipTransferAvailable);
                }
            }
        });
    }

    /// <summary>
    /// The close callback runs before the base close, so the caller sees it while this menu still
    /// exists.
    /// </summary>
    public override void CloseMenu()
    {
        if (m_CloseCallback != null)
        {
            m_CloseCallback();
        }
        base.CloseMenu();
    }

    /// <summary>
    /// Each UI reference is null-checked, so a prefab missing a label just skips it. guildType 0
    /// shows the public text and any other value the private text. The member count reads as
    /// Members.Count over the "guild max members" property, for example 12/30, and shows 0 when
    /// Members is null.
    /// </summary>
    private void SetDataForGuild()
    {
        if (guildNameText != null)
        {
            guildNameText.gameObject.SetActive(true);
            guildNameText.text = guild.guildInfo.name;
        }
        if (guildTitanLevelText != null)
        {
            guildTitanLevelText.gameObject.SetActive(true);
            guildTitanLevelText.text = "Lv " + guild.guildInfo.currentTitanLvl;
        }
        if (guildLevelText != null)
        {
            guildLevelText.gameObject.SetActive(true);
            guildLevelText.text = guild.guildInfo.level.ToString();
        }
        if (guildType != null)
        {
            guildType.gameObject.SetActive(true);
            guildType.text = ((guild.guildInfo.guildType == 0) ? ScriptLocalization.TXT_SCRIPTS_GuildMembers_Public : ScriptLocalization.TXT_SCRIPTS_GuildMembers_Private);
        }
        if (guildMembersText != null)
        {
            guildMembersText.gameObject.SetActive(true);
            guildMembersText.text = $"{((guild.Members != null) ? guild.Members.Count : 0)}/{GSProperties.ByIdAsInt("guild max members")}";
        }
        // guildProperty and guildTitanImage show only when the guild has a Titan; the image also
        // needs the affinity to be a titanSprites key.
        if (guildProperty != null && guild.Titan != null)
        {
            guildProperty.gameObject.SetActive(true);
            guildProperty.SetSprite(guild.Titan.affinityImage);
        }
        if (guildTitanImage != null && guild.Titan != null && titanSprites.ContainsKey(guild.Titan.affinity))
        {
            guildTitanImage.gameObject.SetActive(true);
            guildTitanImage.SetSprite(titanSprites[guild.Titan.affinity]);
        }
        if (guildDescription != null)
        {
            guildDescription.gameObject.SetActive(true);
            guildDescription.text = guild.guildInfo.description;
        }
        if (guildFlag != null)
        {
            guildFlag.gameObject.SetActive(true);
            guildFlag.SetSprite(VillageManager.Instance.GetGuildFlag(guild.guildInfo.flag));
        }
        if (languageText != null)
        {
            languageText.gameObject.SetActive(true);
            languageText.text = VillageManager.Instance.languages[guild.guildInfo.language];
        }
        SetButtons();
    }

    private void SetButtons()
    {
        // inGuild is true when the current user belongs to any guild. The && short-circuit keeps the
        // guild ID lookups below from running when the user has no guild.
        bool inGuild = BlitzHelper.currentUser.guild != null;
        // The join button is for public guilds (type 0); it stays visible but greyed out once
        // numMembers reaches the maximum.
        joinButton.SetActive(!inGuild && guild.guildInfo.guildType == 0);
        if (guild.guildInfo.numMembers < GSProperties.ByIdAsInt("guild max members"))
        {
            UIDesaturater.SetDesaturated(joinButton, false);
        }
        else
        {
            UIDesaturater.SetDesaturated(joinButton, true);
        }
        // The request button is for private guilds (type 1); it is greyed out while a request is
        // pending or the guild is full.
        requestJoinButton.SetActive(!inGuild && guild.guildInfo.guildType == 1);
        waitingForApproval = pendingGuildApprovalIds.Contains(guild.guildInfo.guildID);
        if (waitingForApproval || guild.guildInfo.numMembers >= GSProperties.ByIdAsInt("guild max members"))
        {
            UIDesaturater.SetDesaturated(requestJoinButton, true);
        }
        else
        {
            UIDesaturater.SetDesaturated(requestJoinButton, false);
        }
        // Leave and edit appear only when viewing the user's own guild; edit also needs
        // hasEditPrivilege, set by PopulateMembers.
        leaveButton.SetActive(inGuild && guild.guildInfo.guildID == BlitzHelper.currentUser.guild.guildInfo.guildID);
        editButton.SetActive(inGuild && guild.guildInfo.guildID == BlitzHelper.currentUser.guild.guildInfo.guildID && hasEditPrivilege);
    }

    /// <summary>
    /// Builds one row per member and numbers them, so it must run before SetButtons relies on
    /// hasEditPrivilege. With an override event each member's eventScore is filled from
    /// LeaderboardEvent before sorting.
    /// </summary>
    private void PopulateMembers(List<GuildMember> members)
    {
        if (m_OverrideEvent != null)
        {
            foreach (GuildMember member in members)
            {
                member.eventScore = LeaderboardEvent.GetEventPointsForUser(m_OverrideEvent.id, member.PlayerID);
            }
        }
        // LINQ ordering is stable, so the second sort becomes the main key and this rank sort only
        // breaks its ties. Scores use donated guild points when there is neither an override event
        // nor a current tournament, and event score otherwise.
        List<GuildMember> sortedMembers = members.OrderByDescending((GuildMember o) => (int)o.MemberRank).ToList();
        sortedMembers = ((m_OverrideEvent == null && TournamentEvent.currentEvent == null) ? sortedMembers.OrderByDescending((GuildMember o) => o.guildPointsDonated).ToList() : sortedMembers.OrderByDescending((GuildMember o) => o.eventScore).ToList());
        // Rows share a number until score or rank drops. Scores 500 (rank 900), 500 (rank 900),
        // 500 (rank 500), 300 give 1, 1, 2, 3. The MaxValue starting values make the first member
        // always 1.
        int ranking = 0;
        int previousRank = int.MaxValue;
        long previousScore = long.MaxValue;
        foreach (GuildMember member in sortedMembers)
        {
            GameObject memberObject = UnityEngine.Object.Instantiate(guildMemberPrefab);
            memberObject.name = member.Username;
            memberObject.transform.SetParent(guildMemberTransform, false);
            memberObject.transform.localScale = Vector3.one;
            GuildMemberItem memberItem = memberObject.GetComponent<GuildMemberItem>();
            // Rows report clicks to OnMemberClicked with a screen position and an open or close
            // flag.
            memberItem.clickCallback = OnMemberClicked;
            memberItem.Initialize(member, m_OverrideEvent);
            long score = 0L;
            score = ((m_OverrideEvent == null && TournamentEvent.currentEvent == null) ? member.guildPointsDonated : member.eventScore);
            if ((int)member.MemberRank < previousRank || score < previousScore)
            {
                ranking++;
            }
            previousRank = (int)member.MemberRank;
            previousScore = score;
            memberItem.SetRanking(ranking);
            guildMembers.Add(memberItem);
            // isLeader follows the row whose rank is GuildLeader: true only if that row is the
            // current user.
            if (member.MemberRank == GuildRank.GuildLeader)
            {
                isLeader = member.PlayerID == BlitzHelper.currentUser.ID;
            }
            // Only set to true here; a current-user rank above 800 turns on the edit button in
            // SetButtons.
            if (BlitzHelper.currentUser.ID == member.PlayerID && (int)member.MemberRank > 800)
            {
                hasEditPrivilege = true;
            }
        }
        // Lets OnMemberPointsReceived and its coroutine know the rows exist.
        m_MembersPopulated = true;
    }

    /// <summary>
    /// Hides each row and removes it from guildMembers, last first, then rebuilds from
    /// guild.Members so the list holds only the new rows.
    /// </summary>
    public void RefreshMembers()
    {
        while (guildMembers.Count > 0)
        {
            GuildMemberItem guildMemberItem = guildMembers.Last();
            guildMemberItem.gameObject.SetActive(false);
            guildMembers.Remove(guildMemberItem);
            Destroy(guildMemberItem);
        }
        PopulateMembers(guild.Members);
    }

    /// <summary>
    /// Opens or closes the modify popup for currentSelected, which must already be set when enable
    /// is true. The full rank and kick controls appear only when the selected player is in the
    /// current user's guild roster with a matching guild ID; anyone else gets only the profile
    /// action.
    /// </summary>
    public void OnMemberClicked(Vector3 position, bool enable)
    {
        if (enable)
        {
            int playerID = currentSelected.GetMember().PlayerID;
            GuildMember guildMember = null;
            if (BlitzHelper.currentUser.guild != null)
            {
                guildMember = BlitzHelper.currentUser.guild.GetGuildMemberByID(playerID);
            }
            if (BlitzHelper.currentUser.guild != null && guildMember != null && guildMember.guildID == BlitzHelper.currentUser.guild.guildInfo.guildID)
            {
                guildMemberModify.InitializeGuildMember(currentSelected.GetMember(), OnProfileClicked, OnDemote, OnKick, OnPromote);
            }
            else
            {
                guildMemberModify.InitializeNonMember(OnProfileClicked);
            }
            guildMemberModify.SetPosition(position);
            ZoopAnimation.StartZoop(guildMemberModify.gameObject);
            if (gmm_modifyNameText != null)
            {
                gmm_modifyNameText.text = currentSelected.nameText.text;
            }
        }
        else
        {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }
    }

    /// <summary>
    /// Dragging the scroll view closes an open popup so it is not left beside rows that moved.
    /// </summary>
    public void OnScrollViewDragged(BaseEventData data)
    {
        if (guildMemberModify.gameObject.activeSelf)
        {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }
    }

    /// <summary>
    /// The checks run in order: pending request, full guild, public join, then private request. A
    /// public join also needs the user's level to be at least minPlayerLevel.
    /// </summary>
    public void OnJoinClicked()
    {
        if (waitingForApproval)
        {
            Tooltip.Get().OpenTooltip("GuildPendingJoin");
        }
        else if (guild.guildInfo.numMembers >= GSProperties.ByIdAsInt("guild max members"))
        {
            Tooltip.Get().OpenTooltip("GuildFull");
        }
        else if (guild.guildInfo.guildType == 0)
        {
            if (guild.guildInfo.minPlayerLevel <= BlitzHelper.currentUser.GetLevel())
            {
                // On a successful join with a positive guild ID, this Guild becomes the user's
                // guild with the server's guildInfo, the hub closes and the guild menu opens. This
                // menu closes whatever the result.
                Singleton<GuildManager>.Instance.GuildJoinOpen(guild.guildInfo.guildID, delegate (ServerObj_Response response)
                {
                    if (response.success && response.joinedGuildID > 0)
                    {
                        BlitzHelper.currentUser.guild = guild;
                        BlitzHelper.currentUser.guild.guildInfo = response.guildInfo;
                        BlitzHelper.currentUser.guildId = response.joinedGuildID;
                        Singleton<AnalyticsManager>.Instance.GuildJoined(false);
                        VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_GuildHub);
                        VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Guild, delegate (menu_Guild menu)
                        {
                            menu.Setup(null);
                        });
                        QuestManager.Instance.OnGuildJoinedOrCreated();
                    }
                    CloseMenu();
                });
            }
            else
            {
                Tooltip.Get().OpenTooltip("Guild_RequiredLevel");
            }
        }
        else
        {
            // The button is greyed out and the flag set before the request goes out, so a second
            // tap shows the pending tooltip. The ID is stored only on success, and not twice.
            UIDesaturater.SetDesaturated(requestJoinButton, true);
            waitingForApproval = true;
            Singleton<GuildManager>.Instance.GuildJoinRequest(guild.guildInfo.guildID, delegate (ServerObj_Response response)
            {
                if (response.success)
                {
                    Tooltip.Get().OpenTooltip("JoinRequestConfirmed");
                    if (!pendingGuildApprovalIds.Contains(guild.guildInfo.guildID))
                    {
                        pendingGuildApprovalIds.Add(guild.guildInfo.guildID);
                    }
                }
            });
        }
    }

    public void OnLeaveClicked()
    {
        PopupManager.Instance().NewYesNoPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_LeaveGuild, ScriptLocalization.TXT_SCRIPTS_GuildMembers_SureWantToLeave, OnLeaveConfirmed);
    }

    /// <summary>
    /// After confirmation and a successful server leave, this menu and the guild menu close and the
    /// user's guild, guild ID, join-notification pref and guild gifts are cleared before the badges
    /// update.
    /// </summary>
    private void OnLeaveConfirmed(bool confirmed)
    {
        if (!confirmed)
        {
            return;
        }
        Singleton<GuildManager>.Instance.Leave(delegate (ServerObj_Response response)
        {
            if (response.success)
            {
                CloseMenu();
                VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_Guild);
                Singleton<AnalyticsManager>.Instance.GuildLeft();
                BlitzHelper.currentUser.guild = null;
                BlitzHelper.currentUser.guildId = 0;
                BlitzPlayerPrefs.SetInt(LoginManager.GUILD_ID_FOR_JOIN_NOTIFICATION, 0);
                BlitzHelper.currentUser.SetGuildGifts(new List<GuildGift>());
                VillageManager.Instance.m_TrackingBadgeList.UpdateBadges();
            }
        });
    }

    /// <summary>
    /// Opens the rank info panel only when it is closed; Update closes it on an outside click.
    /// </summary>
    public void OnRankInfoClicked()
    {
        if (!guildRankInfo.gameObject.activeSelf)
        {
            ZoopAnimation.StartZoop(guildRankInfo.gameObject);
        }
    }

    /// <summary>
    /// On each left-button press outside the popup, unless the press lands on a member row or on an
    /// object whose name contains "Rank", the selection is cleared and any open popup or rank panel
    /// closes.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (Input.GetMouseButtonDown(0))
        {
            Debug.Log("GetMouseButtonDown(0)");
            // A press inside the popup's rect leaves everything open so its own buttons can handle
            // it.
            if (RectTransformUtility.RectangleContainsScreenPoint(gmm_guildMemberRect, Input.mousePosition, canvas.worldCamera))
            {
                return;
            }
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };
            // The UI raycast lists every object under the pointer; any of them being a row or a
            // rank element keeps the current state.
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerEventData, raycastResults);
            if (raycastResults.Count > 0)
            {
                foreach (RaycastResult hit in raycastResults)
                {
                    if (hit.gameObject.name == "GuildMemberItem")
                    {
                        return;
                    }
                    if (hit.gameObject.name.Contains("Rank"))
                    {
                        return;
                    }
                }
            }
            currentSelected = null;
            if (guildMemberModify.gameObject.activeSelf)
            {
                // GuildMemberItem is told to ignore the next mouse-up, so the release of this
                // closing click is not handled by a row.
                GuildMemberItem.IgnoreNextMouseUp(true);
            }
            if (guildMemberModify.gameObject.activeSelf)
            {
                ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
            }
            if (guildRankInfo.gameObject.activeSelf)
            {
                ZoopAnimation.StartZoop(guildRankInfo.gameObject, false);
            }
        }
    }

    /// <summary>
    /// Waits on the small loading overlay, then opens the guild hub in Edit mode and closes this
    /// menu.
    /// </summary>
    public void EditClicked()
    {
        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, delegate
        {
            VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_GuildHub, delegate (menu_GuildHub menu)
            {
                menu.Setup(menu_GuildHub.GuildHubType.Edit);
            });
            CloseMenu();
        });
    }

    /// <summary>
    /// The promote button is disabled while the change is checked and sent, and re-enabled on a
    /// rejected rank or a successful change. The chosen rank must be above the member's rank and
    /// below the promoter's. For example, a promoter at rank 900 cannot raise anyone to 900.
    /// </summary>
    public void OnPromote()
    {
        Button button = guildMemberModify.promoteButton.GetComponentInChildren<Button>();
        if (button != null)
        {
            button.interactable = false;
        }
        GuildMember member = currentSelected.GetMember();
        GuildMember promotingMember = guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
        if (member != null && promotingMember != null)
        {
            GuildRank promotionRank = guildMemberModify.GetSelectedRank();
            if (promotionRank <= member.MemberRank)
            {
                return;
            }
            if (promotionRank >= promotingMember.MemberRank)
            {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotPromote, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotPromoteHigherRank);
                if (button != null)
                {
                    button.interactable = true;
                }
            }
            else
            {
                guildMemberModify.CloseRankSelector();
                Singleton<GuildManager>.Instance.AdjustRank(member.PlayerID, (int)promotionRank, delegate (ServerObj_Response response)
                {
                    if (response.success)
                    {
                        if (button != null)
                        {
                            button.interactable = true;
                        }
                        // After the model rank changes, promotionRank becomes the next rank up,
                        // and the promote button stays visible only while that is still below the
                        // promoter. The old and new ranks go to analytics.
                        GuildRank memberRank = member.MemberRank;
                        member.MemberRank = promotionRank;
                        promotionRank = Guild.GetNextHigherRank(member.MemberRank);
                        GuildMemberItem guildMemberItem = guildMembers.FirstOrDefault((GuildMemberItem x) => x.GetMember().PlayerID == member.PlayerID);
                        if (guildMemberItem != null)
                        {
                            guildMemberItem.rankText.text = menu_Guild.GetRankStringForRank(member.MemberRank);
                        }
                        guildMemberModify.demoteButton.SetActive(member.MemberRank != GuildRank.Goblin);
                        guildMemberModify.promoteButton.SetActive(promotionRank < promotingMember.MemberRank);
                        Singleton<AnalyticsManager>.Instance.GuildManagement(member.PlayerID, (int)memberRank, (int)member.MemberRank);
                        // Re-initializes the selected row so it shows the new rank.
                        currentSelected.Initialize(member, m_OverrideEvent);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Mirrors OnPromote: the chosen rank must be below the member's current rank, and the member
    /// must rank below the user doing the demoting. The button is re-enabled on rejection or
    /// success.
    /// </summary>
    public void OnDemote()
    {
        Button button = guildMemberModify.demoteButton.GetComponentInChildren<Button>();
        if (button != null)
        {
            button.interactable = false;
        }
        GuildMember member = currentSelected.GetMember();
        GuildMember guildMemberByID = guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
        if (member != null && guildMemberByID != null)
        {
            GuildRank demotionRank = guildMemberModify.GetSelectedRank();
            if (demotionRank >= member.MemberRank)
            {
                return;
            }
            if (member.MemberRank >= guildMemberByID.MemberRank)
            {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotDemote, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotDemoteHigherRank);
                if (button != null)
                {
                    button.interactable = true;
                }
            }
            else
            {
                guildMemberModify.CloseRankSelector();
                Singleton<GuildManager>.Instance.AdjustRank(member.PlayerID, (int)demotionRank, delegate (ServerObj_Response response)
                {
                    if (response.success)
                    {
                        if (button != null)
                        {
                            button.interactable = true;
                        }
                        GuildRank memberRank = member.MemberRank;
                        member.MemberRank = demotionRank;
                        GuildMemberItem guildMemberItem = guildMembers.FirstOrDefault((GuildMemberItem x) => x.GetMember().PlayerID == member.PlayerID);
                        if (guildMemberItem != null)
                        {
                            guildMemberItem.rankText.text = menu_Guild.GetRankStringForRank(member.MemberRank);
                        }
                        // Demote hides once the member is Goblin, and promote hides only when the
                        // member is GuildLeader.
                        guildMemberModify.demoteButton.SetActive(member.MemberRank != GuildRank.Goblin);
                        guildMemberModify.promoteButton.SetActive(member.MemberRank != GuildRank.GuildLeader);
                        Singleton<AnalyticsManager>.Instance.GuildManagement(member.PlayerID, (int)memberRank, (int)member.MemberRank);
                        currentSelected.Initialize(member, m_OverrideEvent);
                    }
                });
            }
        }
    }

    /// <summary>
    /// kickInProgress ignores further taps from the first tap until the kick is refused, cancelled
    /// or answered by the server. A member ranked at or above the kicker is refused with a popup.
    /// </summary>
    public void OnKick()
    {
        if (!kickInProgress)
        {
            Button button = guildMemberModify.kickButton.GetComponentInChildren<Button>();
            if (button != null)
            {
                button.interactable = false;
            }
            kickInProgress = true;
            GuildMember member = currentSelected.GetMember();
            GuildMember guildMemberByID = guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
            if (member != null && guildMemberByID != null)
            {
                if (member.MemberRank >= guildMemberByID.MemberRank)
                {
                    PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotKick, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotKickHigherRank);
                    kickInProgress = false;
                    if (button != null)
                    {
                        button.interactable = true;
                    }
                }
                else
                {
                    // The first callback only clears the flag and re-enables the button; the
                    // second sends the kick.
                    PopupManager.Instance().NewConfirmationPopup(ScriptLocalization.TXT_UI_GuildMenu_KickMember.ToUpper(), string.Format(ScriptLocalization.TXT_UI_GuildMenu_KickMemberConfirmation, member.Username), ScriptLocalization.TXT_UI_Generic_Cancel.ToUpper(), ScriptLocalization.TXT_UI_Generic_OKAY.ToUpper(), delegate
                    {
                        kickInProgress = false;
                        if (button != null)
                        {
                            button.interactable = true;
                        }
                    }, delegate
                    {
                        Singleton<GuildManager>.Instance.KickMember(member.PlayerID, delegate (ServerObj_Response response)
                        {
                            // Cleared on any server reply so a failed kick can be retried; the
                            // button is re-enabled only on success.
                            kickInProgress = false;
                            if (response.success)
                            {
                                if (button != null)
                                {
                                    button.interactable = true;
                                }
                                Singleton<AnalyticsManager>.Instance.GuildManagement(member.PlayerID, (int)member.MemberRank, 0);
                                GuildMemberItem guildMemberItem = guildMembers.FirstOrDefault((GuildMemberItem x) => x.GetMember().PlayerID == member.PlayerID);
                                // On success the row's GameObject is destroyed and the member is
                                // removed from both the row list and the user's guild Members,
                                // then the popup closes.
                                if (guildMemberItem != null && guildMemberItem.gameObject != null)
                                {
                                    Destroy(guildMemberItem.gameObject);
                                    guildMembers.Remove(guildMemberItem);
                                    BlitzHelper.currentUser.guild.Members.Remove(member);
                                    ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
                                }
                            }
                        });
                    }, ColorConstants.buttonRed, ColorConstants.buttonYellow);
                }
            }
        }
    }

    public void OnProfileClicked()
    {
        VillageManager.Instance.OpenPlayerProfile(currentSelected.GetMember().PlayerID);
    }

    /// <summary>
    /// The current titan affinity string is used directly as the tooltip key, so it needs
    /// guild.Titan.
    /// </summary>
    public void OnPropertyClicked()
    {
        Tooltip.Get().OpenTooltip(guild.Titan.affinity);
    }

    /// <summary>
    /// Saves the pending request IDs as JSON before closing; Setup reads them back next time.
    /// </summary>
    public override void OnMenuClose()
    {
        string json = JsonConvert.SerializeObject(pendingGuildApprovalIds);
        BlitzPlayerPrefs.SetString("PendingGuildIds", json);
        base.OnMenuClose();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }

    /// <summary>
    /// Event points are requested only when an override event was given to Setup.
    /// </summary>
    private void GetLeaderboardPoints()
    {
        if (m_OverrideEvent != null)
        {
            ServerManager.Instance.SendMSG_GetEventPointsForGuildUsers(m_OverrideEvent.id, guild.guildInfo.guildID, OnMemberPointsReceived);
        }
    }

    /// <summary>
    /// Updates the shared leaderboard entries first. If the rows are not built yet, a coroutine
    /// waits for m_MembersPopulated and then applies the points.
    /// </summary>
    private void OnMemberPointsReceived(ServerObj_Response response)
    {
        if (response != null && response.success)
        {
            LeaderboardEvent.UpdateEntries(m_OverrideEvent.id, response);
            if (response.users != null)
            {
                if (m_MembersPopulated)
                {
                    UpdateMemberPoints(response.users);
                }
                else
                {
                    StartCoroutine(UpdateMemberPointsCoroutine(response.users));
                }
            }
        }
    }

    private IEnumerator UpdateMemberPointsCoroutine(List<LeaderboardUser> users)
    {
        yield return new WaitUntil(() => m_MembersPopulated);
        UpdateMemberPoints(users);
    }

    /// <summary>
    /// Matches each leaderboard user to a row by user ID and updates its points text; users without
    /// a row are skipped.
    /// </summary>
    private void UpdateMemberPoints(List<LeaderboardUser> users)
    {
        for (int i = 0; i < users.Count; i++)
        {
            GuildMemberItem guildMemberItem = guildMembers.Find((GuildMemberItem member) => member.GetUserID() == users[i].userID);
            if (guildMemberItem != null)
            {
                guildMemberItem.UpdatePointsText(users[i].points);
            }
        }
    }

    /// <summary>
    /// Returns a new sorted list for the given key, highest first. In the default case the rank
    /// sort runs second, and since the sort is stable rank becomes the main key with donations
    /// breaking ties. For example, two rank-900 members with 50 and 80 points come out as 80 then
    /// 50.
    /// </summary>
    private List<GuildMember> SortByType(SortType sortType, List<GuildMember> members)
    {
        List<GuildMember> sortedMembers = members;
        switch (sortType)
        {
            case SortType.Donations:
                sortedMembers = sortedMembers.OrderByDescending((GuildMember o) => o.guildPointsDonated).ToList();
                break;
            case SortType.Event:
                sortedMembers = sortedMembers.OrderByDescending((GuildMember o) => o.eventScore).ToList();
                break;
            case SortType.Rank:
                sortedMembers = sortedMembers.OrderByDescending((GuildMember o) => (int)o.MemberRank).ToList();
                break;
            case SortType.Trophies:
                sortedMembers = sortedMembers.OrderByDescending((GuildMember o) => o.trophies).ToList();
                break;
            default:
                sortedMembers = sortedMembers.OrderByDescending((GuildMember o) => o.guildPointsDonated).ToList();
                sortedMembers = sortedMembers.OrderByDescending((GuildMember o) => (int)o.MemberRank).ToList();
                break;
        }
        return sortedMembers;
    }
}
