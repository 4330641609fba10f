/*
 * Runs the screen where the player picks heroes for a raid event team. Setup stores the event, its
 * data and a callback. It then fills the fixed team slots from the saved team and fills a scroll
 * list of all owned heroes, sorted by power and filtered by affinity. Clicking a list hero puts it
 * in the first empty slot, clicking a slot hero empties that slot, and each change refreshes the
 * list and the confirm button. Confirm sends the team only when every slot is filled and differs
 * from the opening team; otherwise it closes or shows a tooltip.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_EventRaidTeamSelect : GameMenu, IGameMenu
{
	#region Vars, Properties and Structs
	[SerializeField]
	private Text m_ChooseHeroesDescriptionText;

	[SerializeField]
	private StaticUISprite m_TitanImage;

	[SerializeField]
	private RWFTooltipButton[] m_TitanTooltipButtons;

	[SerializeField]
	private Button[] m_CloseButtons;

	[SerializeField]
	private ChangeHeroAffinityTab[] m_SortButtons;

	[SerializeField]
	private RectTransform m_SelectedHeroesParent;

	[SerializeField]
	private GameObject m_SelectedHeroPrefab;

	[SerializeField]
	private GameObject m_HeroPrefab;

	[SerializeField]
	private ScrollBox2D m_ScrollBox;

	[SerializeField]
	private Button m_ConfirmButton;

	/// <summary>
	/// One entry per team slot, in slot order; a slot whose Character is null is empty. The slot
	/// count comes from the array returned by GetSelectedUserTeam, not from a fixed size.
	/// </summary>
	private List<listItem_SelectedRaidEventHero> m_SelectedUserHeroes = new List<listItem_SelectedRaidEventHero>();
	/// <summary>
	/// Unit IDs of the team as the slots were built, indexed like m_SelectedUserHeroes, with -1 for
	/// an empty slot; TeamHasChanged compares the current slots against it.
	/// </summary>
	private List<int> m_OriginalTeamUnitIDs = new List<int>();

	private RaidEvent m_Event;
	private RaidEventData m_EventData;
	private Action<int[]> m_OnTeamUpdatedCallback;

	/// <summary>
	/// Static, so the chosen affinity filter survives closing and reopening the menu; an empty
	/// string means no filter.
	/// </summary>
	private static string s_SortAffinity = string.Empty;

	/// <summary>
	/// Kept in player prefs under a key that includes the event id, so the flag is tracked
	/// separately for each event.
	/// </summary>
	private bool HasSeenEmptyTeamTooltip {
		get { return BlitzPlayerPrefs.GetInt(EMPTY_HEROES_TOOLTIP_KEY + m_Event.id) == 1; }
		set { BlitzPlayerPrefs.SetInt(EMPTY_HEROES_TOOLTIP_KEY + m_Event.id, value ? 1 : 0); }
	}

	private menu_EventRaidTeamSelect()
	{
	}
	#endregion

	#region On Setup and Cleanup
	/// <summary>
	/// Order matters here: the team slots are built before the scroll box, because the list filter
	/// hides heroes that already sit in a slot.
	/// </summary>
	public void Setup(RaidEvent raidEvent, RaidEventData raidEventData, Action<int[]> onUserTeamUpdated)
	{
		m_Event = raidEvent;
		m_EventData = raidEventData;

		m_OnTeamUpdatedCallback = onUserTeamUpdated;

		m_ChooseHeroesDescriptionText.text = LocUtil.Localize("TXT_UI_RaidEvent_ChooseYourHeroes", m_Event.UserDonatedHeroes);

		string titanImageFormat = GSProperties.ByIdAsString("titan sprite format");

		// The titan affinity is put into a server-provided format string to form the sprite name.
		m_TitanImage.SetSprite(string.Format(titanImageFormat, m_Event.TitanAffinity));

		for (int i = 0; i < m_TitanTooltipButtons.Length; i++)
		{
			if (m_TitanTooltipButtons[i] == null) { continue; }

			m_TitanTooltipButtons[i].SetTooltip(m_Event.TitanInfoTooltipID);
		}

		for (int i = 0; i < m_CloseButtons.Length; i++)
		{
			if (m_CloseButtons[i] == null) { continue; }

			m_CloseButtons[i].onClick.AddListener(OnCloseButtonClicked);
		}

		m_ConfirmButton.onClick.AddListener(OnConfirmButtonClicked);

		SetupSortButtons();
		SetupUserHeroes();
		SetupScrollBox();
		UpdateConfirmButtonSaturation();
	}

	public void ChangeTopConfig()
	{
		VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
	}
	#endregion

	#region Setups
	private void SetupSortButtons()
	{
		for (int i = 0; i < m_SortButtons.Length; i++)
		{
			m_SortButtons[i].SetOnClickCallback(OnSortButtonClicked);
		}
	}

	private void SetupUserHeroes()
	{
		int i;

		Transform child;

		// Unity defers Destroy to the end of the frame, so childCount does not shrink during the
		// loop and indexing by i reaches every child; the template object itself is kept.
		for (i = 0; i < m_SelectedHeroesParent.transform.childCount; i++)
		{
			child = m_SelectedHeroesParent.transform.GetChild(i);

			if (child.gameObject == m_SelectedHeroPrefab) { continue; }

			Destroy(child.gameObject);
		}

		m_SelectedUserHeroes.Clear();

		// The template is switched on only while cloning so the clones start active, then it is
		// hidden again.
		m_SelectedHeroPrefab.SetActive(true);

		// A null entry yields an empty slot, so the slot count equals the array length rather than
		// the number of heroes.
		RaidEventUnitData[] unitDatas = m_EventData.GetSelectedUserTeam();

		for (int j = 0; j < unitDatas.Length; j++)
		{
			CreateSelectedUserHero(unitDatas[j]);
		}

		m_SelectedHeroPrefab.SetActive(false);
	}

	private void CreateSelectedUserHero(RaidEventUnitData unitData)
	{
		GameObject instanceObj = Instantiate(m_SelectedHeroPrefab, m_SelectedHeroesParent.transform, false);

		listItem_SelectedRaidEventHero script = instanceObj.GetComponent<listItem_SelectedRaidEventHero>();

		if (unitData != null)
		{
			Character userCharacter = BlitzHelper.currentUser.units[unitData.UnitID];

			script.Setup(userCharacter, true, OnSelectedCharacterClicked, OnCharacterHeld);
		}
		else
		{
			script.Setup(null, false, null, null);
		}

		m_SelectedUserHeroes.Add(script);

		m_OriginalTeamUnitIDs.Add(unitData == null ? -1 : unitData.UnitID);
	}

	private void SetupScrollBox()
	{
		m_ScrollBox.Clear();

		List<RaidEventScrollBoxHeroData> scrollBoxHeroDatas = new List<RaidEventScrollBoxHeroData>();

		foreach (Character userCharacter in BlitzHelper.currentUser.units.Values)
		{
			scrollBoxHeroDatas.Add(new RaidEventScrollBoxHeroData(userCharacter, true, OnCharacterClicked, OnCharacterHeld));
		}

		// Descending by displayPower: heroes with power 900, 500 and 700 are listed as 900, 700,
		// 500.
		scrollBoxHeroDatas.Sort((x, y) => y.Character.displayPower.CompareTo(x.Character.displayPower));

		m_ScrollBox.AddItems(scrollBoxHeroDatas, m_HeroPrefab);

		// Reapplies the static filter, so a filter chosen on an earlier visit comes back together
		// with its sort-button glow.
		ApplyFilter(s_SortAffinity);

		m_HeroPrefab.SetActive(false);
	}
	#endregion

	#region Visuals and Logic
	/// <summary>
	/// Saves the affinity, lights only the sort button whose affinity matches it, and re-runs
	/// CharacterIsVisible over the list.
	/// </summary>
	private void ApplyFilter(string affinity)
	{
		s_SortAffinity = affinity;

		for (int i = 0; i < m_SortButtons.Length; i++)
		{
			m_SortButtons[i].SetGlowActive(m_SortButtons[i].GetAffinity() == s_SortAffinity);
		}

		m_ScrollBox.ApplyFilter(CharacterIsVisible);
	}

	private void TryAddCharacterToTeam(Character character)
	{
		if (TeamIsFull())
		{
			Tooltip.Get().OpenTooltip(m_Event.FullTeamTooltipID);

			return;
		}

		int emptyTeamSlot = GetNextEmptyTeamSlot();

		if (emptyTeamSlot == -1) { return; }

		// The slot is reconfigured in place rather than recreated; the list is then rebuilt, and
		// CharacterIsVisible now hides the placed hero.
		m_SelectedUserHeroes[emptyTeamSlot].Setup(character, true, OnSelectedCharacterClicked, OnCharacterHeld);

		m_ScrollBox.Rebuild();

		UpdateConfirmButtonSaturation();
	}

	private void TryRemoveCharacterFromTeam(Character character)
	{
		// Matches by unitID and clears only the first matching slot.
		for (int i = 0; i < m_SelectedUserHeroes.Count; i++)
		{
			if (m_SelectedUserHeroes[i].Character == null) { continue; }

			if (m_SelectedUserHeroes[i].Character.unitID != character.unitID) { continue; }

			m_SelectedUserHeroes[i].Setup(null, false, null, null);

			m_ScrollBox.Rebuild();

			UpdateConfirmButtonSaturation();

			break;
		}
	}

	private void UpdateConfirmButtonSaturation()
	{
		// A greyed-out button can still be clicked; OnConfirmButtonClicked then shows the
		// not-enough-heroes tooltip.
		UIDesaturater.SetDesaturated(m_ConfirmButton.gameObject, !TeamIsFull());
	}
	#endregion

	#region Condition Checks
	/// <summary>
	/// True when no slot is empty, which also holds when there are no slots at all.
	/// </summary>
	private bool TeamIsFull()
	{
		for (int i = 0; i < m_SelectedUserHeroes.Count; i++)
		{
			if (m_SelectedUserHeroes[i].Character == null)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Compared slot by slot, so swapping two heroes between slots counts as a change. Example:
	/// original [4, 9] and current [9, 4] returns true at slot 0.
	/// </summary>
	private bool TeamHasChanged()
	{
		for (int i = 0; i < m_SelectedUserHeroes.Count; i++)
		{
			int unitID = m_SelectedUserHeroes[i].Character == null ? -1 : m_SelectedUserHeroes[i].Character.unitID;

			if (unitID != m_OriginalTeamUnitIDs[i])
			{
				return true;
			}
		}

		return false;
	}

	private bool CharacterIsVisible(ScrollBox2DataSource dataSource)
	{
		RaidEventScrollBoxHeroData data = dataSource as RaidEventScrollBoxHeroData;

		if (data == null) { return false; }

		// A hero shows when no affinity filter is set or its affinity matches, and only if it is
		// not already in a slot. Example: with filter "fire", a water hero is hidden, and so is a
		// fire hero already placed in a slot.
		return (string.IsNullOrEmpty(s_SortAffinity) || (data.Character != null && data.Character.affinity == s_SortAffinity)) && !CharacterIsPartOfUserTeam(data.Character);
	}

	/// <summary>
	/// Compares Character references, whereas TryRemoveCharacterFromTeam compares unitID.
	/// </summary>
	private bool CharacterIsPartOfUserTeam(Character character)
	{
		for (int i = 0; i < m_SelectedUserHeroes.Count; i++)
		{
			if (m_SelectedUserHeroes[i].Character == null) { continue; }

			if (m_SelectedUserHeroes[i].Character == character)
			{
				return true;
			}
		}

		return false;
	}
	#endregion

	#region Getters
	private int GetNextEmptyTeamSlot()
	{
		for (int i = 0; i < m_SelectedUserHeroes.Count; i++)
		{
			if (m_SelectedUserHeroes[i].Character == null)
			{
				return i;
			}
		}

		return -1;
	}
	#endregion

	#region Button Callbacks
	private void OnCharacterClicked(Character character)
	{
		TryAddCharacterToTeam(character);
	}

	private void OnSelectedCharacterClicked(Character character)
	{
		TryRemoveCharacterFromTeam(character);
	}

	private void OnCharacterHeld(Character character)
	{
		Menu_HeroInfo infoMenu = VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, null);
		infoMenu.Setup(character, false);
	}

	private void OnSortButtonClicked(string affinity)
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);

		// Clicking the filter that is already active plays the sound but does not refilter.
		if (s_SortAffinity != affinity)
		{
			ApplyFilter(affinity);
		}
	}

	private void OnCloseButtonClicked()
	{
		// The first close attempt with an incomplete team shows a tooltip and keeps the menu open;
		// later attempts close it.
		if (!TeamIsFull() && !HasSeenEmptyTeamTooltip)
		{
			HasSeenEmptyTeamTooltip = true;

			Tooltip.Get().OpenTooltip(m_Event.NotEnoughHeroesTooltipID);
			
			return;
		}

		CloseMenu();
	}

	private void OnConfirmButtonClicked()
	{
		// A full but unchanged team closes the menu without calling the raid manager.
		if (TeamIsFull())
		{
			if (TeamHasChanged())
			{
				UpdateUserTeam();
			}
			else
			{
				CloseMenu();
			}
		}
		else
		{
			Tooltip.Get().OpenTooltip(m_Event.NotEnoughHeroesTooltipID);
		}
	}
	#endregion

	#region Helpers
	private void UpdateUserTeam()
	{
		// Runs only after TeamIsFull has passed, so each slot has a non-null Character here.
		int[] unitIDs = new int[m_SelectedUserHeroes.Count];

		for (int i = 0; i < unitIDs.Length; i++)
		{
			unitIDs[i] = m_SelectedUserHeroes[i].Character.unitID;
		}

		// The manager is told first, then the caller's callback receives the same array, then the
		// menu closes.
		Singleton<RaidEventManager>.Instance.UpdateUserTeam(m_Event.id, unitIDs);

		if (m_OnTeamUpdatedCallback != null)
		{
			m_OnTeamUpdatedCallback(unitIDs);
		}

		CloseMenu();
	}
	#endregion
}
