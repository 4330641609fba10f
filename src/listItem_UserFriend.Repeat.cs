/*
 * A row in the friends scroll box that shows one user in one of four modes: friend, search result,
 * incoming friend request or hero request. The mode comes from the FriendDataSource passed to
 * Setup. Setup fills in the avatar, name and guild, last-online time and then the mode-specific
 * widgets. SetupState unsubscribes from all four static manager events before subscribing only the
 * ones the current mode needs, and OnDestroy removes them again. Button handlers re-check their
 * preconditions on click; a refusal plays a notification sound and opens a tooltip, otherwise the
 * handler calls the data source's callback if one is set.
 */
using System;
using UnityEngine;
using I2.Loc;

public partial class listItem_UserFriend : MonoBehaviour, ScrollBox2ListItem<FriendDataSource>
{
	public RectTransform AvatarContainer { get { return m_AvatarContainer; } }
	/// <summary>
	/// Returns 0 while no friend has been assigned, for example before the first Setup.
	/// </summary>
	public int FriendID { get { return m_Friend == null ? 0 : m_Friend.UserID; } }

	/// <summary>
	/// Listeners are attached once for the component's lifetime. They read m_DataSource and
	/// m_Friend at click time, so they assume Setup has already run.
	/// </summary>
	private void Awake()
	{
		m_SendRequestButton.onClick.AddListener(OnSendFriendRequestButtonClicked);
		m_AcceptFriendRequestButton.onClick.AddListener(OnAcceptFriendRequestButtonClicked);
		m_RejectFriendRequestButton.onClick.AddListener(OnRejectFriendRequestButtonClicked);
		
		m_SendCoinButton.onClick.AddListener(OnSendCoinButtonClicked);
		m_CollectCoinButton.onClick.AddListener(OnCollectCoinButtonClicked);

		m_RequestRestrictionButton.onClick.AddListener(OnRequestRestrictionButtonClicked);
		m_SendHeroRequestButton.onClick.AddListener(OnSendHeroRequestButtonClicked);
	}

	/// <summary>
	/// The manager events are static and keep this component reachable through its handlers, so
	/// they are detached here. Removing a handler that was never added has no effect.
	/// </summary>
	private void OnDestroy()
	{
		FriendManager.OnFriendRequestSent -= OnFriendRequestSent;
		FriendManager.OnFriendsAcceptedSeen -= OnFriendsAcceptedSeen;
		UnitBorrowingManager.OnUnitShared -= OnUnitShared;
		UnitBorrowingManager.OnUnitsBatchShared -= OnUnitsBatchShared;
	}

	/// <summary>
	/// m_Friend must be assigned before the helper calls, because every helper reads it. SetupState
	/// runs last because it rebinds the events for the new mode.
	/// </summary>
	public void Setup(FriendDataSource data)
	{
		m_DataSource = data;
		m_Friend = data.Friend;

		SetupPlayerAvatar();
		SetupPlayerInfo();
		SetupOnlineStatus();
		SetupState();
	}

	/// <summary>
	/// Does nothing before Setup. Otherwise it rebuilds only the mode-dependent widgets and leaves
	/// avatar, name and online status untouched.
	/// </summary>
	public void UpdateState()
	{
		if (m_DataSource != null && m_Friend != null)
		{
			SetupState();
		}
	}

	public void DesaturateSendCoinButton(bool state)
	{
		UIDesaturater.SetDesaturated(m_SendCoinButton.gameObject, state);
	}

	public void DesaturateCollectCoinButton(bool state)
	{
		UIDesaturater.SetDesaturated(m_CollectCoinButton.gameObject, state);
	}

	/// <summary>
	/// The avatar is instantiated only on the first call, and later calls just reconfigure it with
	/// the new friend's data.
	/// </summary>
	private void SetupPlayerAvatar()
	{
		if (m_PlayerAvatar == null)
		{
			m_PlayerAvatar = PlayerAvatar.Instantiate(m_AvatarContainer);
		}

		m_PlayerAvatar.SetupForRemoteUser(m_Friend.AvatarID, m_Friend.UserLevel, m_Friend.VipPoints, 86, OnPlayerAvatarClicked);
	}

	private void SetupPlayerInfo()
	{
		m_UserNameText.text = m_Friend.UserName;

		// A GuildID of 0 or below is treated as no guild: localized placeholder text and a fixed
		// icon.
		if (m_Friend.GuildID > 0)
		{
			m_GuildNameText.text = m_Friend.GuildName;
			m_GuildFlagImage.SetSprite(VillageManager.Instance.GetGuildFlag(m_Friend.GuildFlag));
		}
		else
		{
			m_GuildNameText.text = LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
			m_GuildFlagImage.SetSprite("No_Guild_Icon");
		}
	}

	private void SetupOnlineStatus()
	{
		DateTime curTime = DBTimeHelper.GetCurrentDBDateTime();
		int secondsSinceLastAction;
		// Uses database time rather than local device time. The int cast truncates, so 125.9
		// seconds becomes 125.
		TimeSpan span = curTime - m_Friend.LastActiveTime;
		secondsSinceLastAction = (int)span.TotalSeconds;
		m_OnlineStatusText.text = string.Format(ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_LastOnline, TimeStringConverter.SecToString(secondsSinceLastAction, TimeStringConverter.timeFormat.dayHourMinSec_Letters));

		int onlinePeriod = GSProperties.ByIdAsInt("user_activity_active_period");
		int idlePeriod = GSProperties.ByIdAsInt("user_activity_inactive_period");

		// Both thresholds are in seconds and come from configuration. With an active period of 300
		// and an inactive period of 3600, a gap of 1000 seconds gives the yellow icon and a gap of
		// 4000 gives offline.
		if (secondsSinceLastAction < onlinePeriod)
		{
			m_OnlineStateImage.SetSprite("guild-member-online");
		}
		else if (secondsSinceLastAction < idlePeriod)
		{
			m_OnlineStateImage.SetSprite("guild-member-yellow");
		}
		else
		{
			m_OnlineStateImage.SetSprite("guild-member-offline");
		}
	}

	private void SetupState()
	{
		// Removing every handler first means a repeated call adds no duplicates, and switching
		// modes drops the handlers of the old mode.
		FriendManager.OnFriendRequestSent -= OnFriendRequestSent;
		FriendManager.OnFriendsAcceptedSeen -= OnFriendsAcceptedSeen;
		UnitBorrowingManager.OnUnitShared -= OnUnitShared;
		UnitBorrowingManager.OnUnitsBatchShared -= OnUnitsBatchShared;
		
		var objectState = m_DataSource.ObjectState;
		// The new badge is hidden by default and only friend mode may show it again. At most one
		// of the four containers below is active, and a state outside the switch leaves all of
		// them hidden.
		m_NewContainer.SetActive(false);
		m_CoinsContainer.SetActive(objectState == FriendDataSource.State.Friend);
		m_RequestButtonContainer.SetActive(objectState == FriendDataSource.State.Search);
		m_FriendRequestContainer.SetActive(objectState == FriendDataSource.State.FriendRequest);
		m_HeroRequestContainer.SetActive(objectState == FriendDataSource.State.HeroRequest);

		switch (objectState)
		{
		case FriendDataSource.State.Friend:
			SetupFriendState();
			break;
		case FriendDataSource.State.Search:
			SetupSearchState();
			break;
		case FriendDataSource.State.FriendRequest:
			SetupFriendRequestState();
			break;
		case FriendDataSource.State.HeroRequest:
			SetupHeroRequestState();
			break;
		}
	}

	private void SetupFriendState()
	{
		// Lets the row clear its new badge once the accepted friends have been marked as seen.
		FriendManager.OnFriendsAcceptedSeen += OnFriendsAcceptedSeen;

		// Desaturation only signals availability. The buttons stay clickable, and their handlers
		// explain a refusal with a tooltip.
		UIDesaturater.SetDesaturated(m_SendCoinButton.gameObject, !m_Friend.CanSendFriendCoin());
		UIDesaturater.SetDesaturated(m_CollectCoinButton.gameObject, !m_Friend.CanCollectFriendCoin());

		m_NewContainer.SetActive(m_DataSource.IsNew);
	}

	private void SetupSearchState()
	{
		FriendManager.OnFriendRequestSent += OnFriendRequestSent;

		var isListFull = FriendManager.Instance.IsListFull();
		// The send button is greyed if the friend list is full or a request to this user was
		// already sent this session. OnFriendRequestSent keeps it in sync when a request goes out
		// while the row is showing.
		var hasSentRequestThisSession = FriendManager.Instance.HasSentRequestThisSession(m_Friend.UserID);

		UIDesaturater.SetDesaturated(m_SendRequestButton.gameObject, isListFull || hasSentRequestThisSession);
	}

	private void SetupFriendRequestState()
	{
		// Only the full-list check applies here, and rejecting is never greyed.
		UIDesaturater.SetDesaturated(m_AcceptFriendRequestButton.gameObject, FriendManager.Instance.IsListFull());
	}

	private void SetupHeroRequestState()
	{
		UnitBorrowingManager.OnUnitShared += OnUnitShared;
		UnitBorrowingManager.OnUnitsBatchShared += OnUnitsBatchShared;

		// The portrait is chosen by priority: specific class, then rarity frame, then affinity
		// frame, then race sprite. Rarity is padded to two digits, so 3 gives "Frame_Rarity03". If
		// none of these is set, the portrait keeps whatever it showed before.
		if (m_DataSource.RequestedUnit.ClassID > 0)
		{
			m_HeroRequestCharacterPortrait.m_RarityImage.gameObject.SetActive(true);
			var character = GSCharacter.ByClassID(m_DataSource.RequestedUnit.ClassID);
			m_HeroRequestCharacterPortrait.InitializeStaticCharacter(character);
		}
		else if (m_DataSource.RequestedUnit.Rarity > 0)
		{
			m_HeroRequestCharacterPortrait.m_RarityImage.gameObject.SetActive(false);
			m_HeroRequestCharacterPortrait.m_CharacterImage.SetSprite("Frame_Rarity" + m_DataSource.RequestedUnit.Rarity.ToString("00"));
		}
		else if (!string.IsNullOrEmpty(m_DataSource.RequestedUnit.Affinity))
		{
			m_HeroRequestCharacterPortrait.m_RarityImage.gameObject.SetActive(false);
			m_HeroRequestCharacterPortrait.m_CharacterImage.SetSprite("Frame_" + m_DataSource.RequestedUnit.Affinity);
		}
		else if (!string.IsNullOrEmpty(m_DataSource.RequestedUnit.Race))
		{
			m_HeroRequestCharacterPortrait.m_RarityImage.gameObject.SetActive(false);
			var racePrefix = GSProperties.ByIdAsString("event rule has race sprite prefix");
			m_HeroRequestCharacterPortrait.m_CharacterImage.SetSprite(racePrefix + m_DataSource.RequestedUnit.Race);
		}
		// Both flags are read fresh on every refresh. OnUnitShared triggers such a refresh, so the
		// widgets follow sharing done elsewhere.
		bool localUserFulfillsRequest = m_DataSource.RequestedUnit.CanLocalUserFulfillRequest();
		bool localUserHasFulfilledRequest = m_DataSource.RequestedUnit.HasLocalUserFulfilledRequest();
		UIDesaturater.SetDesaturated(m_HeroRequestCharacterPortrait.gameObject, !localUserFulfillsRequest);
		UIDesaturater.SetDesaturated(m_SendHeroRequestButton.gameObject, !localUserFulfillsRequest);

		// The button is hidden only when the user can fulfill the request and already has.
		m_SendHeroRequestButton.gameObject.SetActive(!localUserFulfillsRequest || (localUserFulfillsRequest && !localUserHasFulfilledRequest));
		m_HeroRequestIconContainer.SetActive(localUserFulfillsRequest);
		// The plus icon and the check icon are mutually exclusive.
		m_HeroRequestPlusIcon.SetActive(!localUserHasFulfilledRequest);
		m_HeroRequestCheckIcon.SetActive(localUserHasFulfilledRequest);
		m_HeroSharedContainer.SetActive(localUserHasFulfilledRequest);

		// The final visibility is true only when the user can fulfill the request and has already
		// done so.
		m_HeroSharedContainer.SetActive(localUserFulfillsRequest ? localUserHasFulfilledRequest : false);
	}

	private void OnSendCoinButtonClicked()
	{
		// The tooltip body is the configured text localized with the friend's name inserted.
		if (!m_Friend.CanSendFriendCoin())
		{
			var tooltipData = GSStaticData<GSTooltip>.ByID("Friends_CoinAlreadySent");
			var tooltip = new GSTooltip 
			{
				localizedHeaderText = tooltipData.localizedHeaderText,
				localizedInfoText = LocUtil.Localize(tooltipData.infoText, m_Friend.UserName),
			};

			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip(tooltip);
			return;
		}

		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		if (m_DataSource.OnSendCoinButtonClicked != null)
		{
			m_DataSource.OnSendCoinButtonClicked(m_Friend);
		}

		// The button is greyed right after the callback, without waiting for any result from it.
		UIDesaturater.SetDesaturated(m_SendCoinButton.gameObject, true);
	}

	private void OnCollectCoinButtonClicked()
	{
		// "Already collected this session" is checked before "no coin available", so a coin taken
		// this session shows the first message.
		if (m_Friend.CoinCollectedThisSession())
		{
			var tooltipData = GSStaticData<GSTooltip>.ByID("Friends_CoinAlreadyCollected");
			var tooltip = new GSTooltip
			{
				localizedHeaderText = tooltipData.localizedHeaderText,
				localizedInfoText = LocUtil.Localize(tooltipData.infoText, m_Friend.UserName),
			};

			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip(tooltip);
			return;
		}

		if (!m_Friend.CanCollectFriendCoin())
		{
			var tooltipData = GSStaticData<GSTooltip>.ByID("Friends_NoCoinAvailable");
			var tooltip = new GSTooltip
			{
				localizedHeaderText = tooltipData.localizedHeaderText,
				localizedInfoText = LocUtil.Localize(tooltipData.infoText, m_Friend.UserName),
			};

			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip(tooltip);
			return;
		}

		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		if (m_DataSource.OnCollectCoinButtonClicked != null)
		{
			m_DataSource.OnCollectCoinButtonClicked(m_Friend);
		}

		UIDesaturater.SetDesaturated(m_CollectCoinButton.gameObject, true);
		// Plays a one-coin effect from the collect button through the enclosing submenu_Friends.
		GetComponentInParent<submenu_Friends>().PerformCoinExplosion(1, m_CollectCoinButton.transform as RectTransform);
	}

	private void OnSendFriendRequestButtonClicked()
	{
		// Full list is checked before the already-sent check, so a full list always shows the
		// max-friends tooltip.
		if (FriendManager.Instance.IsListFull())
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip("Friends_MaxFriends");
			return;
		}

		if (FriendManager.Instance.HasSentRequestThisSession(m_Friend.UserID))
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip("Friends_RequestAlreadySent");
			return;
		}

		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		if (m_DataSource.OnSendFriendRequestButtonClicked != null)
		{
			m_DataSource.OnSendFriendRequestButtonClicked(m_Friend);
		}

		UIDesaturater.SetDesaturated(m_SendRequestButton.gameObject, true);
	}

	/// <summary>
	/// Unlike sending, accepting does not grey its own button after the callback.
	/// </summary>
	private void OnAcceptFriendRequestButtonClicked()
	{
		if (FriendManager.Instance.IsListFull())
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip("Friends_MaxFriends");
			return;
		}

		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		if (m_DataSource.OnAcceptFriendRequestButtonClicked != null)
		{
			m_DataSource.OnAcceptFriendRequestButtonClicked(m_Friend);
		}
	}

	private void OnRejectFriendRequestButtonClicked()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		if (m_DataSource.OnRejectFriendRequestButtonClicked != null)
		{
			m_DataSource.OnRejectFriendRequestButtonClicked(m_Friend);
		}
	}

	/// <summary>
	/// Recomputes both flags at click time rather than trusting the button's current look.
	/// </summary>
	private void OnSendHeroRequestButtonClicked()
	{
		bool localUserFulfillsRequest = m_DataSource.RequestedUnit.CanLocalUserFulfillRequest();
		bool localUserHasFulfilledRequest = m_DataSource.RequestedUnit.HasLocalUserFulfilledRequest();

		if (localUserFulfillsRequest && !localUserHasFulfilledRequest)
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

			// The check icon is switched on immediately, before the callback runs.
			m_HeroRequestPlusIcon.SetActive(false);
			m_HeroRequestCheckIcon.SetActive(true);

			if (m_DataSource.OnSendRequestedUnitButtonClicked != null)
			{
				m_DataSource.OnSendRequestedUnitButtonClicked(m_Friend);
			}
		}
		else if (!localUserFulfillsRequest)
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip("UnitSharing_UnitNotOwned");
		}
	}

	/// <summary>
	/// A specific class opens the hero info menu, using the user's own unit if they have one and
	/// static character data otherwise.
	/// </summary>
	private void OnRequestRestrictionButtonClicked()
	{
		if (m_DataSource.RequestedUnit.ClassID > 0)
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			var character = BlitzHelper.currentUser.GetUnitByClassID(m_DataSource.RequestedUnit.ClassID);
			if (character != null)
			{
				VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
				{
					menu.Setup(character, false);
				});
			}
			else
			{
				var staticCharacter = GSCharacter.ByClassID(m_DataSource.RequestedUnit.ClassID);
				VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
				{
					menu.SetupFromStatic(staticCharacter, false);
				});
			}

			return;
		}

		string restrictionValue = null;
		string tooltipHeader = null;

		// For non-class requests, the priority is rarity, then affinity, then race, matching the
		// portrait choice in SetupHeroRequestState.
		if (m_DataSource.RequestedUnit.Rarity > 0)
		{
            var rarityString = GSCharacter.rarityNameForNumber(m_DataSource.RequestedUnit.Rarity);
            restrictionValue = LocUtil.LocalizeEnum(rarityString);
			tooltipHeader = "TXT_UI_UnitBorrowing_TooltipTitle_Rarity";
		} 
		else if (!string.IsNullOrEmpty(m_DataSource.RequestedUnit.Affinity))
		{
			restrictionValue = LocUtil.LocalizeEnum(m_DataSource.RequestedUnit.Affinity);
			tooltipHeader = "TXT_UI_UnitBorrowing_TooltipTitle_Affinity";
		} 
		else if (!string.IsNullOrEmpty(m_DataSource.RequestedUnit.Race))
		{
			restrictionValue = LocUtil.Localize("Data_GSCharacter_race_" + m_DataSource.RequestedUnit.Race);
			tooltipHeader = "TXT_UI_UnitBorrowing_TooltipTitle_Race";
		}

		// If no restriction field is set, the click has no effect and plays no sound.
		if (!string.IsNullOrEmpty(tooltipHeader) && !string.IsNullOrEmpty(restrictionValue))
		{
			var tooltip = new GSTooltip 
			{
				localizedHeaderText = LocUtil.Localize(tooltipHeader),
				localizedInfoText = LocUtil.Localize("TXT_UI_UnitBorrowing_TooltipInfo", restrictionValue),
			};

			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip(tooltip);
		}
	}

	private void OnPlayerAvatarClicked()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		// A callback on the data source takes precedence; the profile opens only when no callback
		// is set.
		if (m_DataSource.OnAvatarButtonClicked != null)
		{
			m_DataSource.OnAvatarButtonClicked(m_Friend);
		}
		else
		{
			VillageManager.Instance.OpenPlayerProfile(m_Friend.UserID);
		}
	}

	private void OnFriendRequestSent(int friendUserID)
	{
		// The event fires for requests to any user, so only the matching row greys its button.
		if (m_Friend.UserID == friendUserID)
		{
			UIDesaturater.SetDesaturated(m_SendRequestButton.gameObject, true);
		}
	}

	private void OnFriendsAcceptedSeen()
	{
		// Clearing the flag on the data source keeps the badge hidden if the same data is passed
		// to Setup again.
		m_DataSource.IsNew = false;
		m_NewContainer.SetActive(false);
	}

	private void OnUnitShared(BorrowedUnitData.UserType userType, SharedUnit sharedUnit)
	{
		// Which user shared and which units were shared are ignored; a hero-request row simply
		// rebuilds its whole state from RequestedUnit.
		if (m_DataSource.ObjectState != FriendDataSource.State.HeroRequest)
		{
			return;
		}

		UpdateState();
	}

	private void OnUnitsBatchShared(BorrowedUnitData.UserType userType, BatchSharedUnit[] batchSharedUnits)
	{
		// Batch sharing is handled the same way as a single share: a hero-request row re-runs
		// UpdateState.
		if (m_DataSource.ObjectState != FriendDataSource.State.HeroRequest)
		{
			return;
		}

		UpdateState();
	}
}
