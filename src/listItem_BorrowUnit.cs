/*
 * Shows one borrowable unit in a scroll list. Setup fills in the owner's avatar, name and guild,
 * and the hero's portrait, power and pet from the data source's SharedUnit. UpdateState then asks
 * UnitBorrowingManager whether this owner's unit can be borrowed. If it can, the borrow button
 * shows; if not, the item is desaturated and shows the reset button, its crown cost and a
 * countdown. Update drives that countdown, and when no time remains UpdateState runs again; the
 * borrow and reset presses go to callbacks on the data source.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public partial class listItem_BorrowUnit : MonoBehaviour, ScrollBox2ListItem<BorrowUnitDataSource>
{
	private BorrowUnitDataSource m_DataSource;
	private SharedUnit m_SharedUnit;
	private PlayerAvatar m_PlayerAvatar;
	private BorrowedUnitData m_BorrowedUnitData;
	/// <summary>
	/// Null while the unit can be borrowed; otherwise the seconds built up since UpdateState
	/// started the countdown, capped at 1.
	/// </summary>
	private float? m_ResetTimer;

	public SharedUnit SharedUnit
	{
		get { return m_SharedUnit; }
	}


	void Awake()
	{
		m_UserNameButton.onClick.AddListener(OnPlayerAvatarClicked);
		m_GuildButton.onClick.AddListener(OnGuildButtonClicked);
		m_CharacterButton.onClick.AddListener(OnCharacterButtonClicked);
		m_BorrowButton.onClick.AddListener(OnBorrowButtonClicked);
		m_ResetButton.onClick.AddListener(OnResetButtonClicked);
	}

	void Update()
	{
		if (!m_ResetTimer.HasValue)
			return;

		// Clamp01 keeps the value between 0 and 1, so the text refresh starts once a full second
		// has built up since UpdateState set it to 0.
		m_ResetTimer = Mathf.Clamp01(m_ResetTimer.Value + Time.deltaTime);

		if (m_ResetTimer >= 1f)
			UpdateTimerText();
	}

	public void Setup(BorrowUnitDataSource data)
	{
		m_DataSource = data;
		m_SharedUnit = m_DataSource.SharedUnit;

		// The avatar is created only on the first Setup, so a recycled list item reuses it on
		// later calls.
		if (m_PlayerAvatar == null)
			m_PlayerAvatar = PlayerAvatar.Instantiate(m_AvatarContainer);

		m_PlayerAvatar.SetupForRemoteUser(m_SharedUnit.AvatarID, m_SharedUnit.UserLevel, m_SharedUnit.UserVipPoints, 86, OnPlayerAvatarClicked);
		m_UserNameText.text = m_SharedUnit.UserName;

		// A guild ID of zero or less counts as no guild, which shows the localized placeholder and
		// a fixed sprite name.
		if (m_SharedUnit.GuildID > 0)
		{
			m_GuildNameText.text = m_SharedUnit.GuildName;
			m_GuildFlagImage.SetSprite(VillageManager.Instance.GetGuildFlag(m_SharedUnit.GuildFlag));
		}
		else
		{
			m_GuildNameText.text = LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
			m_GuildFlagImage.SetSprite("No_Guild_Icon");
		}

		Character character = m_SharedUnit.ToCharacter();
		Pet pet = character.activePet;

		m_CharacterPortrait.InitializeCharacter(character);
		m_PowerText.text = ((int)character.displayPower).ToString();
		m_PetContainer.SetActive(pet != null);

		if (pet != null)
		{
			m_PetImage.SetSprite(pet.image);
		}

		UpdateState();
	}

	public void Refresh()
	{
		UpdateState();
	}

	private void UpdateState()
	{
		// Cleared first so that Update stops ticking when the unit turns out to be borrowable.
		m_ResetTimer = null;

		bool state = UnitBorrowingManager.Instance.CanBorrowUnitFromUser(m_SharedUnit.UserID, m_DataSource.BorrowType, m_SharedUnit.UserType);

		m_BorrowButtonContainer.SetActive(state);
		m_ResetButtonContainer.SetActive(!state);
		DesaturateObjects(!state);

		// Borrow data is fetched only in the blocked case, because UpdateTimerText reads its
		// remaining time.
		if (!state)
		{
			m_ResetTimer = 0f;
			UnitBorrowingManager.Instance.TryGetBorrowedUnitData(m_SharedUnit.UserID, m_DataSource.BorrowType, m_SharedUnit.UserType, out m_BorrowedUnitData);

			int price = GSUnitBorrowData.GetCrownRefreshCost(BorrowedUnitData.BorrowType.Tower, m_SharedUnit.UserType);
			m_ResetCostText.text = price.ToString();

			UpdateTimerText();
		}
	}

	private void UpdateTimerText()
	{
		int timeRemaining = m_BorrowedUnitData.GetTimeRemaining();

		// Once the wait has run out, UpdateState checks with the manager again, which may switch
		// the item back to the borrow button.
		if (timeRemaining > 0)
		{
			string timeString = TimeStringConverter.SecToString(timeRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			m_ResetTimerText.text = LocUtil.Localize("TXT_UI_UnitBorrowing_ResetsIn", timeString); // Resets in {0}
		}
		else
		{
			UpdateState();
		}
	}

	private void DesaturateObjects(bool state)
	{
		for (int i = 0; i < m_DesaturateTargets.Length; i++)
		{
			if (m_DesaturateTargets[i] == null)
				continue;

			UIDesaturater.SetDesaturated(m_DesaturateTargets[i], state);
		}
	}


	#region Button callbacks
	private void OnPlayerAvatarClicked()
	{
		VillageManager.Instance.OpenPlayerProfile(m_SharedUnit.UserID);
	}

	private void OnGuildButtonClicked()
	{
		if (m_SharedUnit.GuildFlag <= 0)
			return;

		// The reply is turned into a Guild before the members menu opens, and members are added
		// only when the server sent them.
		ServerManager.Instance.SendMSG_GuildGetOtherGuildInfo(m_SharedUnit.GuildID, true,
			(ServerObj_Response response) =>
			{
				Guild guild = new Guild();
				guild.PopulateFromGuildInfo(response.guildInfo);

				if (response.guildMembers != null)
					guild.SetMembers(response.guildMembers, guild.guildInfo.guildID);

				VillageManager.Instance.OpenMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers, (menu_GuildMembers menu) =>
				{
					menu.Setup(guild, null, null);
				});
			});
	}

	private void OnCharacterButtonClicked()
	{
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) =>
			{
				menu.Setup(m_SharedUnit.ToCharacter(), false);
			});
	}

	private void OnBorrowButtonClicked()
	{
		// Borrow and reset actions are left to the owner of the list; with no callback set, the
		// press does nothing.
		if (m_DataSource.OnBorrowButtonClicked != null)
			m_DataSource.OnBorrowButtonClicked(m_SharedUnit);
	}

	private void OnResetButtonClicked()
	{
		if (m_DataSource.OnResetButtonClicked != null)
			m_DataSource.OnResetButtonClicked(m_SharedUnit);
	}
	#endregion // Button callbacks
}
