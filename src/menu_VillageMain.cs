using UnityEngine;
using UnityEngine.UI;

using ServerObjects;

/**
* This is the village's "home page".
*/
public partial class menu_VillageMain : MonoBehaviour
{
	/// <summary>
	/// Avatar is created here, after OnEnable has already run once, so the first AvatarUpdate call
	/// finds no avatar and does nothing; later enables refresh it.
	/// </summary>
	private void Start()
	{
		txtUsername.text = BlitzHelper.currentUser.GetUsername();
		// The level text reads the current user's level rather than either argument, and the bar
		// width comes from GetExpPctToNextLevel, so the passed values only fill the signature.
		LevelUpdated(BlitzHelper.currentUser.GetLevel(), DB.AccountLevelDB.GetAccountLevel(BlitzHelper.currentUser.exp));
		expUpdated(DB.AccountLevelDB.GetExpPctToNextLevel());
		txtQuicklootStamina.text = Mathf.Floor(Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina()).ToString();
		m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarParent);
		GuildNotifCheck();
	}

	/**
	* Setup event handlers here.
	*/
	private void OnEnable()
	{
		LevelManager.OnEXPUpdated += expUpdated;
		AvatarUpdate();
	}

	public void UsernameChanged()
	{
		txtUsername.text = BlitzHelper.currentUser.GetUsername();
	}

	/**
	* The village is done loading all dynamic assets, go ahead and calculate the user's, well, user level here with a look at their current XP.
	* This will essentially trigger a Level Up if they're supposed to have one due to logging into a new version (changes in level up rewards and/or levelling math)
	*/
	public void VillageLoadingDone()
	{
		// Adding zero experience recalculates the level from stored XP, which can fire a level up
		// without any XP being gained.
		LevelManager.AddExp(0);
	}

	/**
	* Event result when a user's currency amounts are successfully updated on the server.
	*/
	public void CurrencyUpdated(long crown, long coin)
	{
		// Concatenating with an empty string turns the long into text; a zero amount shows as "0".
		txtCrowns.text = string.Empty + crown;
		txtCoins.text = string.Empty + coin;

		//For the popup readout that can be triggered to appear anywhere.
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.UpdateReadout();
		}
	}

	public void AvatarUpdate()
	{
		if (m_PlayerAvatar != null)
		{
			m_PlayerAvatar.SetupForLocalUser(false, null);
		}
	}

	public void GuildNotifCheck()
	{
		// All guild alerts are cleared first so only the gift count from the fresh server response
		// is shown.
		AlertManager.Unnotify(AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE, AlertManager.AlertType.New, AlertManager.AlertCategory.GuildChatMessage);
		AlertManager.Unnotify(AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildChatMessage);
		// Alert id 19 has to match the id used in Notify below, or the gift alert cannot be
		// cleared.
		AlertManager.Unnotify(19, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);

		int guildId = BlitzPlayerPrefs.GetInt(LoginManager.GUILD_ID_FOR_JOIN_NOTIFICATION, 0);
		// A stored guild id of zero or less, including the default when the key is absent, means
		// there is no pending join notice.
		if (guildId <= 0)
		{
			AlertManager.Unnotify(AlertManager.NOTIFICATION_ID_FOR_GUILD_JOINED, AlertManager.AlertType.New, AlertManager.AlertCategory.GuildJoined);
		}

		if (BlitzHelper.currentUser.guild != null)
		{

			Singleton<GuildManager>.Instance.GetLocalGuildInfo(false, false, true, true, false, (ServerObj_Response resp) => {
				if (resp != null)
				{
					if (resp.gGifts != null && resp.gGifts.Count > 0)
					{
						// Only gifts whose giftId resolves in GSGuildGifts are counted; unknown
						// ids never raise the alert.
						int validGifts = resp.gGifts.FindAll(delegate (GuildGift match) { return GSGuildGifts.ByNameId(match.giftId) != null; }).Count;
						if (validGifts > 0)
						{
							AlertManager.Notify(19, validGifts, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
						}
					}
				}
			}); 
		}
	}

	/**
	* Event result when a user's LEVEL is updated on the server.
	*/
	public void LevelUpdated(int lvl, long exp)
	{
		txtUserLevel.text = LocUtil.Localize("Text_LVL_Abreviated", BlitzHelper.currentUser.GetLevel());
		Vector2 t = userLevelProgressBar.rectTransform.anchorMax;
		// The bar fills by moving anchorMax.x, so the value must lie in 0..1; 0.25 fills a quarter
		// of the width.
		t.x = DB.AccountLevelDB.GetExpPctToNextLevel();
		userLevelProgressBar.rectTransform.anchorMax = t;
	}

	/**
	* Event result when a user's EXP is updated on the server.
	*/
	public void expUpdated(float expPercent)
	{
		Vector2 t = userLevelProgressBar.rectTransform.anchorMax;
		t.x = expPercent;
		userLevelProgressBar.rectTransform.anchorMax = t;

		userEXPText.text = DB.AccountLevelDB.GetExpTextToNextLevel();
	}

	public void StaminaUpdated(float cur, float max)
	{
		// Both values are floored, so 4.9 of 10 shows as "4/10".
		txtStaminaPVE.text = Mathf.Floor(cur) + "/" + Mathf.Floor(max);
	}

	/**
	* QuicklootStamina Update goes here
	*/
	public void QuicklootStaminaUpdated(float quickLootStamina, string source)
	{
		txtQuicklootStamina.text = Mathf.Floor(quickLootStamina).ToString();
	}

	/**
	* These events should ALLWAYS be deleted onDisable.
	* onDestroy may not always happen, the object may get disabled but not destroyed, which would double subscription on next enable.
	*/
	public void OnDisable()
	{
		// Has to mirror the subscription in OnEnable, or each re-enable adds one more handler.
		LevelManager.OnEXPUpdated -= expUpdated;
	}

	public void Button_OpenShop()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, (menu_Shop menu) =>
		{
			menu.Setup(menu_Shop.StoreCategory.deals, false, false, LocalUser.UserResoureType.none);
		});
	}

	public void Button_OpenPvp()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		VillageManager.Instance.OpenMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, (menu_Pvp menu) =>
		{
			menu.Setup();
		});
	}

	public void Button_ShowPlayerProfile()
	{
		VillageManager.Instance.OpenPlayerProfile(BlitzHelper.currentUser.ID);
	}
}
