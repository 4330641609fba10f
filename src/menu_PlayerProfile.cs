/*
 * Fills a player profile screen from a server PlayerProfile: name, avatar, guild, friend actions,
 * online state, favourite heroes, league and lifetime awards. Awake hides the sub-menus and
 * attaches the button handlers. Setup stores the profile and works out m_IsInGuild and
 * m_IsLocalUser, which the setup helpers and click handlers read, so Setup must run before any
 * button is used. Viewing a guild asks the server for the guild's info, opens either the full
 * guild menu or a members view, and hides this screen until OnGuildMenuClosed shows it again.
 * m_GuildMenuIsOpen prevents a second guild request while one is pending or open.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using ServerObjects;

public partial class menu_PlayerProfile : GameMenu, IGameMenu
{
	public menu_PlayerProfile()
	{
		// Caps how many award rows SetupLifetimeAwards creates on this screen; the full list is in
		// the lifetime awards sub-menu.
		m_MaxLifetimeAwardsToDisplay = 10;
	}

	private void Awake()
	{
		// start the edit components off. They dont need to be activated unless they're actually used
		m_EditNameMenu.gameObject.SetActive(false);
		m_EditAvatarMenu.gameObject.SetActive(false);
		m_HeroCollectionMenu.gameObject.SetActive(false);
		m_LifetimeAwardsMenu.gameObject.SetActive(false);

        // Handlers are attached here, and Awake runs once per instance, so calling Setup again
        // does not add them a second time.
        m_EditNameButton.onClick.AddListener( OnEditNameButtonClicked  );
        m_ViewGuildButton.onClick.AddListener(OnViewGuildButtonClicked );
		m_AcceptFriendRequestButton.onClick.AddListener(OnAcceptFriendRequestButtonClicked);
		m_SendFriendRequestButton.onClick.AddListener(OnSendFriendRequestButtonClicked);
		m_RemoveFriendButton.onClick.AddListener(OnRemoveFriendButtonClicked);
        m_VipButton.onClick.AddListener(OnVipButonClicked);
		m_SeeAllHeroesButton.onClick.AddListener(OnSeeAllHeroesButtonClicked);
		m_LeagueTooltipButton.onClick.AddListener(OnLeagueTooltipButtonClicked);
		m_LifetimeAwardsButton.onClick.AddListener(OnLifetimeAwardsButtonClicked);
	}

	public void Setup(ServerObjects.PlayerProfile profile)
	{
        m_Profile          = profile;
        m_IsInGuild        = !string.IsNullOrEmpty(m_Profile.GetGuildName());
        m_IsLocalUser      = BlitzHelper.currentUser.ID == m_Profile.GetPlayerID();
        // Cleared on each Setup so the guild button works even if an earlier guild view never
        // reported that it closed.
        m_GuildMenuIsOpen  = false;

        SetupBasicInfo();
        SetupFavoriteHeroes();
        SetupLeague();
		SetupLifetimeAwards();

        SetupOptions(m_IsLocalUser);
    }

    public void UpdateUserName()
    {
        m_PlayerNameText.text = m_Profile.GetUserName();
    }

    private void SetupBasicInfo()
	{
		// SetupAvatar below relies on the avatar instance created here.
		m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarParent);
        SetupAvatar();
        UpdateUserName();

		m_ViewGuildButton.gameObject.SetActive(m_IsInGuild);
		// The VIP button shows only on your own profile and only at a VIP tier above 0.
		m_VipButton.gameObject.SetActive(m_IsLocalUser && Singleton<VipManager>.Instance.GetCurrentTierLevel() > 0);
        m_EditNameButton.gameObject.SetActive(m_IsLocalUser);
        
        if (m_IsInGuild)
        {
            m_PlayerGuildNameText.text = m_Profile.GetGuildName();
            m_PlayerGuildIconImage.gameObject.SetActive(true);
            m_NoGuildImage.SetActive(false);
            m_PlayerGuildIconImage.SetSprite(VillageManager.Instance.GetGuildFlag(m_Profile.GetGuildFlag()));
        }
        else
        {
            m_PlayerGuildNameText.text = LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
            m_PlayerGuildIconImage.gameObject.SetActive(false);
            m_NoGuildImage.SetActive(true);
        }

        // There are four cases for the friend buttons: your own profile shows none; a friend shows
        // Remove; a pending request shows Accept, greyed if your list is full; anyone else shows
        // Send, greyed if your list is full or you already sent them a request this session.
        if (BlitzHelper.currentUser.ID == m_Profile.GetPlayerID())
		{
			m_AcceptFriendRequestButton.gameObject.SetActive(false);
			m_SendFriendRequestButton.gameObject.SetActive(false);
			m_RemoveFriendButton.gameObject.SetActive(false);
		}
		else if (Singleton<FriendManager>.Instance.IsUserFriend(m_Profile.GetPlayerID()))
		{
			m_AcceptFriendRequestButton.gameObject.SetActive(false);
			m_SendFriendRequestButton.gameObject.SetActive(false);
			m_RemoveFriendButton.gameObject.SetActive(true);
		}
		else if (Singleton<FriendManager>.Instance.IsRequestPending(m_Profile.GetPlayerID()))
		{
			m_AcceptFriendRequestButton.gameObject.SetActive(true);
			m_SendFriendRequestButton.gameObject.SetActive(false);
			m_RemoveFriendButton.gameObject.SetActive(false);

			bool receiverListFull = Singleton<FriendManager>.Instance.IsListFull();
			// Greying only changes the look; the click handler checks again and shows a tooltip
			// when the list is full.
			m_AcceptFriendRequestButton.gameObject.SetDesaturated(receiverListFull);
		}
		else
		{
			m_AcceptFriendRequestButton.gameObject.SetActive(false);
			m_SendFriendRequestButton.gameObject.SetActive(true);
			m_RemoveFriendButton.gameObject.SetActive(false);

			bool senderListFull = Singleton<FriendManager>.Instance.IsListFull();
			bool receiverHasRequested = Singleton<FriendManager>.Instance.HasSentRequestThisSession(m_Profile.GetPlayerID());
			m_SendFriendRequestButton.gameObject.SetDesaturated(senderListFull || receiverHasRequested);
		}

        m_OnlineText.SetActive(m_Profile.IsOnline());
        m_OfflineText.SetActive(!m_Profile.IsOnline());
    }
    private void SetupAvatar()
    {
        int localUserID = BlitzHelper.currentUser.ID;
        // This gives the same result as m_IsLocalUser.
        bool isLocalUser = m_Profile.GetPlayerID() == localUserID;
        if (isLocalUser)
        {
            // Only the local user's avatar gets a click callback that opens the avatar editor.
            m_PlayerAvatar.SetupForLocalUser(true, OnEditAvatarButtonClicked);
        }
        else
        {
            int avatarClassID = m_Profile.GetAvatarClassID();
            int heroID = m_Profile.GetStrongestHeroClassID();
            int userLevel = m_Profile.GetUserLevel();
            m_PlayerAvatar.SetupForRemoteUser(avatarClassID, userLevel, m_Profile.GetVipPoints(), heroID, null);
        }
    }

    private void SetupFavoriteHeroes()
	{
		// The number of slots is fixed by m_FavoriteHeroes: with 5 slots and 3 favourites, slots 0
		// to 2 are filled and slots 3 and 4 are hidden, and any favourites beyond the last slot
		// are not shown.
		List<Character> favoriteHeroes = new List<Character>(m_Profile.GetFavoriteHeroes());

		int i;
		for (i = 0; i < m_FavoriteHeroes.Length; i++)
		{
			if (i < favoriteHeroes.Count)
			{
				m_FavoriteHeroes[i].Setup(favoriteHeroes[i]);
			}
			else
			{
				m_FavoriteHeroes[i].gameObject.SetActive(false);
			}
		}

        // heroes collected
		int heroesOwned = m_Profile.GetTotalHeroesCount();
        // The total counts only characters marked visible, so hidden characters do not raise the
        // number the player can collect.
        int heroesPossible = GSStaticData<GSCharacter>.data.Count(match => match.Value.visible == true);
		m_HeroesCollectedText.text = LocUtil.Localize("TXT_UI_PlayerProfile_HeroesCollected", heroesOwned, heroesPossible);
	}

	private void SetupLeague()
	{
        int highestTrophies   = m_Profile.GetHighestTrophies();
        int currentTrophies   = m_Profile.GetCurrentTrophies();
        int currentLeague     = m_Profile.GetCurrentPvpTier();

		m_HighestTrophyCountText.text = GameUtil.FormatNumber(highestTrophies);
		m_CurrentTrophyCountText.text = GameUtil.FormatNumber(currentTrophies);

		// A tier of 0 or less means the player has no league, so the fallback badge and text are
		// used.
		if (currentLeague > 0)
        {
            DB.PvpDB.pvpTier pvpTier = DB.PvpDB.GetPVPTier(currentLeague);
            m_LeagueImage.SetSprite(pvpTier.badge);

            string leagueFormat = I2.Loc.ScriptLocalization.TXT_SCRIPTS_League_TierLeague;
            m_LeagueText.text = string.Format(leagueFormat, pvpTier.localizedName).ToUpper();
        }
        else
        {
            m_LeagueText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_League_NoLeague;
            m_LeagueImage.SetSprite("No_PVP_League");
        }
	}

	private void SetupLifetimeAwards()
	{
		List<LifetimeAward> lifetimeAwards = m_Profile.GetSortedLifetimeAwards();
		m_LifetimeAwardCount = lifetimeAwards.Count;

		m_LifetimeAwardsParent.gameObject.SetActive(m_LifetimeAwardCount > 0);
		m_NoLifetimeAwardsContainer.SetActive(m_LifetimeAwardCount == 0);
		m_LifetimeAwardsButton.gameObject.SetDesaturated(m_LifetimeAwardCount == 0);

		// With 14 awards and a cap of 10, ten rows are created; with 3 awards, three are.
		int numAwardsToDisplay = Mathf.Min(m_MaxLifetimeAwardsToDisplay, m_LifetimeAwardCount);

		for (int i = 0; i < numAwardsToDisplay; i++)
		{
			GameObject newLifetimeAwardGo = GameObject.Instantiate(m_LifetimeAwardPrefab);

			// Passing false keeps the prefab's local layout instead of its world position when it
			// is moved under the parent.
			newLifetimeAwardGo.transform.SetParent(m_LifetimeAwardsParent, false);
			listItem_LifetimeAward listItem = newLifetimeAwardGo.GetComponent<listItem_LifetimeAward>();
			listItem.Setup(lifetimeAwards[i]);
		}
	}

    private string GetLocationAreaText()
    {
        int                                         farthestBattleZone = m_Profile.GetFarthestBattleZone();
        Dictionary<int, DB.BattleDB.BattleZone>     battleZonesMap     = DB.BattleDB.GetAllBattleZones();

        // If the farthest zone is not in the map, an empty string is returned rather than
        // throwing.
        return battleZonesMap.ContainsKey(farthestBattleZone) ? battleZonesMap[farthestBattleZone].localizedName : string.Empty;
    }

    // Button Callbacks ////////////////////////////////////////////////////////
    private void OnEditAvatarButtonClicked()
    {
        // The sub-menu is opened first and then filled with this profile.
        m_EditAvatarMenu.OpenMenu();
        m_EditAvatarMenu.Setup(m_Profile);
    }

    private void OnEditNameButtonClicked()
    {
        m_EditNameMenu.OpenMenu();
        m_EditNameMenu.Setup(m_Profile);
    }

    private void OnViewGuildButtonClicked()
    {
        // The flag is set before the request and cleared on failure or when the guild menu closes,
        // so taps in between send nothing.
        if (m_GuildMenuIsOpen == false)
        {
            m_GuildMenuIsOpen = true;
            ServerManager.Instance.SendMSG_GuildGetOtherGuildInfo(m_Profile.GetGuildID(), true, delegate(ServerObjects.ServerObj_Response result){
				if (result.success) {
					var guild = new Guild();
					guild.PopulateFromGuildInfo(result.guildInfo);
					guild.SetMembers(result.guildMembers, result.guildInfo.guildID);
					
					// You get the full guild menu for your own profile or for a member of your own
					// guild; any other guild opens the read-only members view.
					if (m_IsLocalUser || (BlitzHelper.currentUser.guild != null && guild.guildInfo.guildID == BlitzHelper.currentUser.guild.guildInfo.guildID)) {
						VillageManager.Instance.OpenMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild, delegate(menu_Guild menu) {
							menu.Setup(OnGuildMenuClosed);
							// The profile is hidden only once the new menu is ready, and
							// OnGuildMenuClosed makes it visible again.
							this.gameObject.SetActive(false);
						});
					}
					else {
						VillageManager.Instance.OpenMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers, delegate(menu_GuildMembers menu){
							menu.Setup(guild, OnGuildMenuClosed, null);
							this.gameObject.SetActive(false);
						});					
					}
				} else {
					m_GuildMenuIsOpen  = false;
				}
			});
        }
    }

	private void OnAcceptFriendRequestButtonClicked()
	{
		// The button is already greyed in this state, but this check blocks the action and
		// explains why.
		if (Singleton<FriendManager>.Instance.IsListFull())
		{
			Tooltip.Get().OpenTooltip("Friends_MaxFriends");
			return;
		}

		Singleton<FriendManager>.Instance.AcceptFriendRequest(m_Profile.GetPlayerID(), null, m_Profile.GetUserLevel());
		// The button is hidden straight after the request is sent, so it cannot be accepted twice
		// from this screen.
		m_AcceptFriendRequestButton.gameObject.SetActive(false);
	}

	private void OnSendFriendRequestButtonClicked()
	{
		if (Singleton<FriendManager>.Instance.IsListFull())
		{
			Tooltip.Get().OpenTooltip("Friends_MaxFriends");
			return;
		}

		if (Singleton<FriendManager>.Instance.HasSentRequestThisSession(m_Profile.GetPlayerID()))
		{
			Tooltip.Get().OpenTooltip("Friends_RequestAlreadySent");
			return;
		}

		Singleton<FriendManager>.Instance.SendFriendRequest(m_Profile.GetPlayerID(), null, m_Profile.GetUserLevel(), "playerprofile");
		// The send button is greyed rather than hidden, so a later tap reaches the already-sent
		// check above and shows a tooltip.
		m_SendFriendRequestButton.gameObject.SetDesaturated(true);
	}

	private void OnRemoveFriendButtonClicked()
	{
		PopupManager.Instance().NewConfirmationPopup("Friends_RemoveFriendConfirm", OnRemoveFriendConfirmed, null, m_Profile.GetUserName());
	}

	private void OnRemoveFriendConfirmed()
	{
		// Remove is hidden at once, but Send appears only when the removal callback runs.
		m_RemoveFriendButton.gameObject.SetActive(false);
		Singleton<FriendManager>.Instance.RemoveFriend(m_Profile.GetPlayerID(), delegate()
		{
			m_SendFriendRequestButton.gameObject.SetActive(true);
		});
	}

	private void OnVipButonClicked()
	{
        VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, delegate(menu_Shop menu){
			// The profile closes only after the shop menu has been handed over, and then the shop
			// is set to the VIP category.
			CloseMenu();
            menu.Setup(menu_Shop.StoreCategory.vip);
        });
	}

	private void OnSeeAllHeroesButtonClicked()
	{
		m_HeroCollectionMenu.OpenMenu();
		m_HeroCollectionMenu.Setup(m_Profile);
	}

	private void OnLeagueTooltipButtonClicked()
	{
		int pvpTier = m_Profile.GetCurrentPvpTier();

		if (pvpTier > 0)
		{
			// The "00" format pads the tier to two digits: tier 3 gives "League03" and tier 12
			// gives "League12".
			string gsTooltipKey = "League" + pvpTier.ToString("00");
			GSTooltip tooltip = GSStaticData<GSTooltip>.ByID(gsTooltipKey);

			Tooltip.Get().OpenTooltip(tooltip);
		}
		else
		{
			Tooltip.Get().OpenTooltip("NoLeague");
		}
	}

	private void OnLifetimeAwardsButtonClicked()
	{
		// Uses the count stored by SetupLifetimeAwards, so an empty list shows a tooltip instead
		// of an empty menu.
		if (m_LifetimeAwardCount > 0)
		{
			m_LifetimeAwardsMenu.OpenMenu();
			m_LifetimeAwardsMenu.Setup(m_Profile);
		}
		else
		{
			Tooltip.Get().OpenTooltip("NoLifetimeAwards");
		}
	}

	private void OnGuildMenuClosed()
    {
        // Unity's overloaded equality treats a destroyed object as null, so if this profile was
        // destroyed while the guild menu was open, the callback does nothing.
        if (this != null )
        {
            m_GuildMenuIsOpen = false;
            this.gameObject.SetActive(true);
            ZoopAnimation.StartZoop(gameObject);
        }
    }


	public void ChangeTopConfig() {
		if(VillageManager.Instance!=null){
            // Passes false for every visibility flag of the top bar while the profile is open.
            VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false);
		}
	}
    
    
    
    // Options Menu ////////////////////////////////////////////////////////////
    private void SetupOptions(bool isLocalUser)
    {
        // The tab selection shows only on your own profile, and there the options panel starts
        // closed.
        m_TabSelection.SetActive(isLocalUser);
        if (isLocalUser)
        {
            m_OptionsMenu.ToggleOptions(false);
        }
    }
}
