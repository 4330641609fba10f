/*
 * A row in a friends scroll list that shows one user and switches between four layouts: a friend
 * with send and collect coin buttons, a search result with a send-request button, an incoming
 * friend request with accept and reject, and a hero request showing the requested unit. Setup
 * stores the data source and its Friend, then fills the avatar, name and guild, and last-online
 * status before calling SetupState. SetupState shows only the container for the current
 * ObjectState and fills it. Button clicks either open a tooltip with a notification sound when the
 * action is blocked, or play a generic sound and pass the Friend to the matching callback on the
 * data source. Setup must run before any click or event handler, because they all read
 * m_DataSource and m_Friend.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class listItem_UserFriend : MonoBehaviour, ScrollBox2ListItem<FriendDataSource>
{
	#region Members
	[Header("User Info")]
	[SerializeField] private RectTransform	m_AvatarContainer;
	[SerializeField] private Text			m_UserNameText;
	[SerializeField] private SpriteSwapper	m_GuildFlagImage;
	[SerializeField] private Text			m_GuildNameText;
	[SerializeField] private GameObject		m_NewContainer;

	[Header("Online Status")]
	[SerializeField] private SpriteSwapper	m_OnlineStateImage;
	[SerializeField] private Text			m_OnlineStatusText;

	[Header("Coins")]
	[SerializeField] private GameObject		m_CoinsContainer;
	[SerializeField] private Button			m_SendCoinButton;
	[SerializeField] private Button			m_CollectCoinButton;

	[Header("Send Request")]
	[SerializeField] private GameObject		m_RequestButtonContainer;
	[SerializeField] private Button			m_SendRequestButton;

	[Header("Friend Request")]
	[SerializeField]
	[UnityEngine.Serialization.FormerlySerializedAs("m_RequstStatusContainer")]
	private GameObject		m_FriendRequestContainer;
	[SerializeField]
	[UnityEngine.Serialization.FormerlySerializedAs("m_AcceptRequestButton")]
	private Button			m_AcceptFriendRequestButton;
	[SerializeField]
	[UnityEngine.Serialization.FormerlySerializedAs("m_RejectRequestButton")]
	private Button			m_RejectFriendRequestButton;

	[Header("Hero Request")]
	[SerializeField] private GameObject	m_HeroRequestContainer;
	[SerializeField] SimpleCharacterPortrait m_HeroRequestCharacterPortrait;
	[SerializeField] private Button		m_RequestRestrictionButton;
	[SerializeField] private Button		m_SendHeroRequestButton;
	[SerializeField] private Text		m_HeroRequestText;
	[SerializeField] private GameObject	m_HeroRequestIconContainer;
	[SerializeField] private GameObject	m_HeroRequestPlusIcon;
	[SerializeField] private GameObject	m_HeroRequestCheckIcon;
	[SerializeField] private GameObject	m_HeroSharedContainer;

	/// <summary>
	/// Both are assigned only in Setup and read by every handler, so they are null until Setup
	/// runs.
	/// </summary>
	private FriendDataSource	m_DataSource;
	private Friend				m_Friend;
	/// <summary>
	/// Created on the first SetupPlayerAvatar call and reused by every later Setup on this row.
	/// </summary>
	private PlayerAvatar		m_PlayerAvatar;

	public RectTransform AvatarContainer
	{
		get { return m_AvatarContainer; }
	}

	public int FriendID
	{
		// Gives 0 before Setup has supplied a Friend.
		get { return m_Friend != null ? m_Friend.UserID : 0; }
	}
	#endregion

	#region Unity methods
	private void Awake()
	{
		// Listeners are added once per instance here, so repeated Setup calls on the same row do
		// not stack click handlers. The avatar click is instead passed in on every
		// SetupPlayerAvatar.
		m_SendRequestButton.onClick.AddListener(OnSendFriendRequestButtonClicked);
		m_AcceptFriendRequestButton.onClick.AddListener(OnAcceptFriendRequestButtonClicked);
		m_RejectFriendRequestButton.onClick.AddListener(OnRejectFriendRequestButtonClicked);
		m_SendCoinButton.onClick.AddListener(OnSendCoinButtonClicked);
		m_CollectCoinButton.onClick.AddListener(OnCollectCoinButtonClicked);
		m_RequestRestrictionButton.onClick.AddListener(OnRequestRestrictionButtonClicked);
		m_SendHeroRequestButton.onClick.AddListener(OnSendHeroRequestButtonClicked);
	}
	
	private void OnDestroy()
	{
		// The manager events are static and keep a reference to this row, so they are removed here
		// to stop calls into a destroyed object. Removing a handler that was never added has no
		// effect.
		FriendManager.OnFriendRequestSent -= OnFriendRequestSent;
		FriendManager.OnFriendsAcceptedSeen -= OnFriendsAcceptedSeen;
		UnitBorrowingManager.OnUnitShared -= OnUnitShared;
		UnitBorrowingManager.OnUnitsBatchShared -= OnUnitsBatchShared;
	}
	#endregion

	#region Public methods
	public void Setup(FriendDataSource data)
	{
		m_DataSource = data;
		m_Friend = data.Friend;

		SetupPlayerAvatar();
		SetupPlayerInfo();
		SetupOnlineStatus();

		// Runs last because the state-specific layouts read m_Friend and m_DataSource, which are
		// set above.
		SetupState();
	}

	/// <summary>
	/// Refreshes only the state-dependent part and leaves the avatar, name and online status
	/// unchanged. The unit-sharing events use it to redraw the hero request.
	/// </summary>
	public void UpdateState()
	{
		SetupState();
	}

	/// <summary>
	/// Lets the owning list grey a coin button from outside the row without changing any friend
	/// data.
	/// </summary>
	public void DesaturateSendCoinButton(bool state)
	{
		UIDesaturater.SetDesaturated(m_SendCoinButton.gameObject, state);
	}

	public void DesaturateCollectCoinButton(bool state)
	{
		UIDesaturater.SetDesaturated(m_CollectCoinButton.gameObject, state);
	}
	#endregion

	#region Private methods
	private void SetupPlayerAvatar()
	{
		if (m_PlayerAvatar == null)
		{
			// The avatar is instantiated into m_AvatarContainer only when the row has none yet.
			m_PlayerAvatar = PlayerAvatar.Instantiate(m_AvatarContainer);
		}

		m_PlayerAvatar.SetupForRemoteUser(m_Friend.AvatarID, m_Friend.UserLevel, m_Friend.VipPoints,
			86, OnPlayerAvatarClicked);
	}

	private void SetupPlayerInfo()
	{
		m_UserNameText.text = m_Friend.UserName;

		// A GuildID above 0 counts as being in a guild. Zero or a negative value shows the
		// localized no-guild text and the no-guild sprite.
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
		DateTime currentTime = DBTimeHelper.GetCurrentDBDateTime();
		// Whole seconds since the friend was last active, with the fraction cut off. For example,
		// 90.7 seconds gives 90.
		int secondsAgo = (int)(currentTime - m_Friend.LastActiveTime).TotalSeconds;

		var localizedStringFormat = ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_LastOnline;
		m_OnlineStatusText.text = string.Format(localizedStringFormat, TimeStringConverter.SecToString(secondsAgo, TimeStringConverter.timeFormat.dayHourMinSec_Letters));

		// Both thresholds come from server properties and are compared with secondsAgo. With an
		// active period of 300 and an inactive period of 3600, a value of 120 gives the online
		// sprite, 1800 gives yellow, and 7200 gives offline. A negative secondsAgo also counts as
		// online.
		var activePeriod = GSProperties.ByIdAsInt("user_activity_active_period");
		var inactivePeriod = GSProperties.ByIdAsInt("user_activity_inactive_period");

		if (secondsAgo < activePeriod)
		{
			m_OnlineStateImage.SetSprite("guild-member-online");
		}
		else if (secondsAgo < inactivePeriod)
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
		// Every event is removed first, and then only those the current state needs are added
		// back. Without this, repeated SetupState calls through UpdateState would subscribe the
		// same handler more than once, and a row switched to another state would keep the old
		// handlers.
		FriendManager.OnFriendRequestSent -= OnFriendRequestSent;
		FriendManager.OnFriendsAcceptedSeen -= OnFriendsAcceptedSeen;
		UnitBorrowingManager.OnUnitShared -= OnUnitShared;
		UnitBorrowingManager.OnUnitsBatchShared -= OnUnitsBatchShared;

		var state = m_DataSource.ObjectState;
		// Hidden for every state. Only SetupFriendState can show it again.
		m_NewContainer.SetActive(false);
		m_CoinsContainer.SetActive(state == FriendDataSource.State.Friend);
		m_RequestButtonContainer.SetActive(state == FriendDataSource.State.Search);
		m_FriendRequestContainer.SetActive(state == FriendDataSource.State.FriendRequest);
		m_HeroRequestContainer.SetActive(state == FriendDataSource.State.HeroRequest);

		// A state outside these four cases leaves every state container hidden.
		switch (state)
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
		// Only friend rows listen for this event, which clears the new marker.
		FriendManager.OnFriendsAcceptedSeen += OnFriendsAcceptedSeen;

		// The buttons are greyed but stay clickable, so a click on a greyed button still reaches
		// its handler, which explains why the action is blocked.
		UIDesaturater.SetDesaturated(m_SendCoinButton.gameObject, !m_Friend.CanSendFriendCoin());
		UIDesaturater.SetDesaturated(m_CollectCoinButton.gameObject, !m_Friend.CanCollectFriendCoin());

		m_NewContainer.SetActive(m_DataSource.IsNew);
	}

	private void SetupSearchState()
	{
		FriendManager.OnFriendRequestSent += OnFriendRequestSent;

		bool friendListFull = FriendManager.Instance.IsListFull();
		bool friendRequestSent = FriendManager.Instance.HasSentRequestThisSession(m_Friend.UserID);

		// Greyed when the friend list is full or a request to this user has already been sent this
		// session.
		UIDesaturater.SetDesaturated(m_SendRequestButton.gameObject, friendListFull || friendRequestSent);
	}

	private void SetupFriendRequestState()
	{
		// When the list is full the button stays clickable, and OnAcceptFriendRequestButtonClicked
		// shows the max-friends tooltip.
		UIDesaturater.SetDesaturated(m_AcceptFriendRequestButton.gameObject, FriendManager.Instance.IsListFull());
	}

	private void SetupHeroRequestState()
	{
		UnitBorrowingManager.OnUnitShared += OnUnitShared;
		UnitBorrowingManager.OnUnitsBatchShared += OnUnitsBatchShared;

		// The first criterion that is set decides the portrait, checked in the order ClassID,
		// Rarity, Affinity, Race. A class shows the real character with its rarity frame. The
		// other criteria hide the rarity image and build a sprite name. For example, Rarity 3
		// gives "Frame_Rarity03" through the "00" format. If none is set, the portrait is left as
		// it was.
		if (m_DataSource.RequestedUnit.ClassID > 0)
		{
			m_HeroRequestCharacterPortrait.m_RarityImage.gameObject.SetActive(true);

			GSCharacter staticUnit = GSCharacter.ByClassID(m_DataSource.RequestedUnit.ClassID);
			m_HeroRequestCharacterPortrait.InitializeStaticCharacter(staticUnit);
		}
		else if (m_DataSource.RequestedUnit.Rarity > 0)
		{
			m_HeroRequestCharacterPortrait.m_RarityImage.gameObject.SetActive(false);
			m_HeroRequestCharacterPortrait.m_CharacterImage.SetSprite("Frame_Rarity" + m_DataSource.RequestedUnit.Rarity.ToString("00"));
		}
		else if (!String.IsNullOrEmpty(m_DataSource.RequestedUnit.Affinity))
		{
			m_HeroRequestCharacterPortrait.m_RarityImage.gameObject.SetActive(false);
			m_HeroRequestCharacterPortrait.m_CharacterImage.SetSprite("Frame_" + m_DataSource.RequestedUnit.Affinity);
		}
		else if (!String.IsNullOrEmpty(m_DataSource.RequestedUnit.Race))
		{
			m_HeroRequestCharacterPortrait.m_RarityImage.gameObject.SetActive(false);
			string prefix = GSProperties.ByIdAsString("event rule has race sprite prefix");
			m_HeroRequestCharacterPortrait.m_CharacterImage.SetSprite(prefix + m_DataSource.RequestedUnit.Race);
		}

		// Resulting layout: with no matching unit, the button is shown greyed and the icons are
		// hidden. With a unit not yet sent, the button shows the plus icon. With a unit already
		// sent, the button is hidden and the check icon and shared marker are shown.
		bool hasUnitInList = m_DataSource.RequestedUnit.CanLocalUserFulfillRequest();
		bool hasFulfilledRequest = m_DataSource.RequestedUnit.HasLocalUserFulfilledRequest();

		UIDesaturater.SetDesaturated(m_HeroRequestCharacterPortrait.gameObject, !hasUnitInList);
		UIDesaturater.SetDesaturated(m_SendHeroRequestButton.gameObject, !hasUnitInList);
		m_SendHeroRequestButton.gameObject.SetActive(!hasUnitInList || (hasUnitInList && !hasFulfilledRequest));
		m_HeroRequestIconContainer.SetActive(hasUnitInList);
		m_HeroRequestPlusIcon.SetActive(!hasFulfilledRequest);
		m_HeroRequestCheckIcon.SetActive(hasFulfilledRequest);

		m_HeroSharedContainer.SetActive(hasFulfilledRequest);
		// This later call decides the shared marker: it is visible only when the user owns a
		// matching unit and has already sent it.
		m_HeroSharedContainer.SetActive(hasUnitInList && hasFulfilledRequest);
	}
	#endregion

	#region Event methods
	private void OnSendCoinButtonClicked()
	{
		// When sending is blocked, the tooltip text comes from static data with the friend's name
		// inserted into its info text.
		if (!m_Friend.CanSendFriendCoin())
		{
			GSTooltip tipData = GSStaticData<GSTooltip>.ByID("Friends_CoinAlreadySent");
			GSTooltip resolvedTooltip =
				new GSTooltip
				{
					localizedHeaderText = tipData.localizedHeaderText,
					localizedInfoText = LocUtil.Localize(tipData.infoText, m_Friend.UserName)
				};

			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip(resolvedTooltip);
		}
		else
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			if (m_DataSource.OnSendCoinButtonClicked != null)
			{
				m_DataSource.OnSendCoinButtonClicked(m_Friend);
			}
			// Greyed right after forwarding, without waiting for any result. The next Setup or
			// UpdateState recomputes it from the Friend.
			UIDesaturater.SetDesaturated(m_SendCoinButton.gameObject, true);
		}
	}

	private void OnCollectCoinButtonClicked()
	{
		// The collected-this-session check comes before the availability check. A user who has
		// just collected therefore sees "already collected" rather than "no coin available".
		if (m_Friend.CoinCollectedThisSession())
		{
			GSTooltip tipData = GSStaticData<GSTooltip>.ByID("Friends_CoinAlreadyCollected");
			GSTooltip resolvedTooltip =
				new GSTooltip
				{
					localizedHeaderText = tipData.localizedHeaderText,
					localizedInfoText = LocUtil.Localize(tipData.infoText, m_Friend.UserName)
				};

			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip(resolvedTooltip);
		}
		else if (!m_Friend.CanCollectFriendCoin())
		{
			GSTooltip tipData = GSStaticData<GSTooltip>.ByID("Friends_NoCoinAvailable");
			GSTooltip resolvedTooltip =
				new GSTooltip
				{
					localizedHeaderText = tipData.localizedHeaderText,
					localizedInfoText = LocUtil.Localize(tipData.infoText, m_Friend.UserName)
				};

			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip(resolvedTooltip);
		}
		else
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			if (m_DataSource.OnCollectCoinButtonClicked != null)
			{
				m_DataSource.OnCollectCoinButtonClicked(m_Friend);
			}
			UIDesaturater.SetDesaturated(m_CollectCoinButton.gameObject, true);
			// Plays a single-coin effect starting at the button. This needs the row to sit under a
			// submenu_Friends in the hierarchy.
			GetComponentInParent<submenu_Friends>().PerformCoinExplosion(1, m_CollectCoinButton.transform as RectTransform);
		}
	}

	private void OnSendFriendRequestButtonClicked()
	{
		// A full list is reported before an already-sent request, so only one tooltip appears even
		// when both are true.
		if (FriendManager.Instance.IsListFull())
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip("Friends_MaxFriends");
		}
		else if (FriendManager.Instance.HasSentRequestThisSession(m_Friend.UserID))
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip("Friends_RequestAlreadySent");
		}
		else
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			if (m_DataSource.OnSendFriendRequestButtonClicked != null)
			{
				m_DataSource.OnSendFriendRequestButtonClicked(m_Friend);
			}
			// Greyed locally right away. OnFriendRequestSent also greys it when the manager
			// confirms the send for this user.
			UIDesaturater.SetDesaturated(m_SendRequestButton.gameObject, true);
		}
	}

	private void OnAcceptFriendRequestButtonClicked()
	{
		if (FriendManager.Instance.IsListFull())
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip("Friends_MaxFriends");
		}
		else
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			if (m_DataSource.OnAcceptFriendRequestButtonClicked != null)
			{
				m_DataSource.OnAcceptFriendRequestButtonClicked(m_Friend);
			}
		}
	}

	private void OnRejectFriendRequestButtonClicked()
	{
		// Rejecting has no precondition, so the callback is invoked whenever one is set.
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		if (m_DataSource.OnRejectFriendRequestButtonClicked != null)
		{
			m_DataSource.OnRejectFriendRequestButtonClicked(m_Friend);
		}
	}

	private void OnSendHeroRequestButtonClicked()
	{
		// Both values are recomputed at click time instead of being taken from SetupState, so they
		// reflect any sharing done since the row was drawn.
		bool hasUnitInList = m_DataSource.RequestedUnit.CanLocalUserFulfillRequest();
		bool hasFulfilledRequest = m_DataSource.RequestedUnit.HasLocalUserFulfilledRequest();

		// The icons switch to the check before the callback runs. When the request is already
		// fulfilled, the click does nothing.
		if (hasUnitInList && !hasFulfilledRequest)
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

			m_HeroRequestPlusIcon.SetActive(false);
			m_HeroRequestCheckIcon.SetActive(true);

			if (m_DataSource.OnSendRequestedUnitButtonClicked != null)
			{
				m_DataSource.OnSendRequestedUnitButtonClicked(m_Friend);
			}
		}
		else if (!hasUnitInList)
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip("UnitSharing_UnitNotOwned");
		}
	}

	private void OnRequestRestrictionButtonClicked()
	{
		// A request for a specific class opens hero info. It uses the user's own unit of that
		// class when there is one, and otherwise the class's static data.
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

		// Category requests get an explanatory tooltip. If no category is set or the localized
		// name is empty, the click does nothing and plays no sound.
		string tooltipCategoryString = null;
		string tooltipTitleLocID = null;

		if (m_DataSource.RequestedUnit.Rarity > 0)
		{
			var rarity = GSCharacter.rarityNameForNumber(m_DataSource.RequestedUnit.Rarity);
			tooltipCategoryString = LocUtil.LocalizeEnum(rarity);
			tooltipTitleLocID = "TXT_UI_UnitBorrowing_TooltipTitle_Rarity";
		}
		else if (!String.IsNullOrEmpty(m_DataSource.RequestedUnit.Affinity))
		{
			tooltipCategoryString = LocUtil.LocalizeEnum(m_DataSource.RequestedUnit.Affinity);
			tooltipTitleLocID = "TXT_UI_UnitBorrowing_TooltipTitle_Affinity";
		}
		else if (!String.IsNullOrEmpty(m_DataSource.RequestedUnit.Race))
		{
			// The localization key is built from the raw race string.
			tooltipCategoryString = LocUtil.Localize($"Data_GSCharacter_race_{m_DataSource.RequestedUnit.Race}");
			tooltipTitleLocID = "TXT_UI_UnitBorrowing_TooltipTitle_Race";
		}

		if (!String.IsNullOrEmpty(tooltipTitleLocID) && !String.IsNullOrEmpty(tooltipCategoryString))
		{
			GSTooltip tipData = new GSTooltip
			{
				localizedHeaderText = LocUtil.Localize(tooltipTitleLocID),
				localizedInfoText = LocUtil.Localize("TXT_UI_UnitBorrowing_TooltipInfo", tooltipCategoryString)
			};

			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
			Tooltip.Get().OpenTooltip(tipData);
		}
	}

	private void OnPlayerAvatarClicked()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		// A callback set on the data source takes precedence. Without one, the click opens the
		// player's profile by user ID.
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
		// The event fires for every row listening, so each row reacts only to its own user ID.
		if (m_Friend.UserID == friendUserID)
		{
			UIDesaturater.SetDesaturated(m_SendRequestButton.gameObject, true);
		}
	}

	private void OnFriendsAcceptedSeen()
	{
		// Clears the flag on the data source as well, so a later Setup with the same data keeps
		// the marker hidden.
		m_DataSource.IsNew = false;
		m_NewContainer.SetActive(false);
	}

	private void OnUnitShared(BorrowedUnitData.UserType userType, SharedUnit sharedUnit)
	{
		// Handlers are added only in HeroRequest state, but the state is checked again in case it
		// has changed since. Other states ignore the event.
		if (m_DataSource.ObjectState != FriendDataSource.State.HeroRequest)
			return;

		UpdateState();
	}

	private void OnUnitsBatchShared(BorrowedUnitData.UserType arg1, BatchSharedUnit[] arg2)
	{
		// Same guard as OnUnitShared. A batch of shared units redraws the hero request once.
		if (m_DataSource.ObjectState != FriendDataSource.State.HeroRequest)
			return;

		UpdateState();
	}
	#endregion
}
