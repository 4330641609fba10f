/*
 * Drives a raid-event screen where the player assigns a team of heroes to each titan phase. Setup
 * picks the editable phase, builds one set of slots per phase from the saved teams, fills a
 * power-sorted hero list, and wires up the buttons. Clicks move heroes between the list and the
 * current phase's slots. The hero list is filtered by the static affinity and by whether a hero
 * already sits in that phase's team. Update ticks once a second toward the phase's lockdown,
 * saving a changed full team and moving on when time runs out. Confirm sends each full, changed
 * team to RaidEventManager and reports it through the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class menu_EventRaidTeamSelect : GameMenu, IGameMenu
{
	[SerializeField]
	private Text m_ChooseHeroesDescriptionText;

	[SerializeField]
	private TooltipButton[] m_TitanTooltipButtons;

	[SerializeField]
	private Button[] m_CloseButtons;

	[SerializeField]
	private SortHeroesButton[] m_SortButtons;

	[SerializeField]
	private RectTransform m_SelectedHeroesParent;

	[SerializeField]
	private GameObject m_SelectedHeroPrefab;

	[SerializeField]
	private GameObject m_HeroPrefab;

	[SerializeField]
	private ScrollBox2 m_ScrollBox;

	[SerializeField]
	private Button m_ConfirmButton;

	private RaidEvent m_Event;
	private RaidEventData m_EventData;

	/// <summary>
	/// Static, so the chosen affinity filter carries over to later instances of this menu; an empty
	/// string means no filter.
	/// </summary>
	private static string s_SortAffinity = string.Empty;

	/// <summary>
	/// Per-event flag stored as 0 or 1 in player prefs, keyed by the tooltip key joined with the
	/// event id, so each event shows its warning once.
	/// </summary>
	private bool HasSeenEmptyTeamTooltip
	{
		get
		{
			return BlitzPlayerPrefs.GetInt(menu_EventRaidTeamSelect.EMPTY_HEROES_TOOLTIP_KEY + this.m_Event.id, 0) == 1;
		}
		set
		{
			BlitzPlayerPrefs.SetInt(menu_EventRaidTeamSelect.EMPTY_HEROES_TOOLTIP_KEY + this.m_Event.id, (!value) ? 0 : 1);
		}
	}

	/// <summary>
	/// Per-event 0/1 prefs flag, keyed like HasSeenEmptyTeamTooltip, that keeps the multi-team
	/// popup to one showing for each event.
	/// </summary>
	private bool HasSeenMultiTeamHelpMessage
	{
		get
		{
			return BlitzPlayerPrefs.GetInt(menu_EventRaidTeamSelect.MULTI_TEAM_MESSAGE_KEY + this.m_Event.id, 0) == 1;
		}
		set
		{
			BlitzPlayerPrefs.SetInt(menu_EventRaidTeamSelect.MULTI_TEAM_MESSAGE_KEY + this.m_Event.id, (!value) ? 0 : 1);
		}
	}

	/// <summary>
	/// Gives every TitanPhase except Invalid an empty slot list and an empty original-ID list, so
	/// later lookups by phase find a key. The automatic phase switch waits 0.1 seconds.
	/// </summary>
	private menu_EventRaidTeamSelect()
	{
		this.m_AutoPhaseSwitchDelay = 0.1f;
		this.m_SelectedUserHeroes = new Dictionary<GSRaidEventPhase.TitanPhase, List<listItem_SelectedRaidEventHero>>();
		this.m_OriginalTeamUnitIDs = new Dictionary<GSRaidEventPhase.TitanPhase, List<int>>();
		Array values = Enum.GetValues(typeof(GSRaidEventPhase.TitanPhase));
		for (int i = 0; i < values.Length; i++)
		{
			GSRaidEventPhase.TitanPhase titanPhase = (GSRaidEventPhase.TitanPhase)values.GetValue(i);
			if (titanPhase == GSRaidEventPhase.TitanPhase.Invalid)
			{
				continue;
			}
			this.m_SelectedUserHeroes.Add(titanPhase, new List<listItem_SelectedRaidEventHero>());
			this.m_OriginalTeamUnitIDs.Add(titanPhase, new List<int>());
		}
		this.m_TitanPhaseWidgets = new List<RaidEventTitanPhaseWidget>();
	}

	protected override void Update()
	{
		base.Update();
		// The timer collects frame time and is capped at 1, so the body below runs about once a
		// second. For example, at 0.016 s per frame it runs on roughly the 63rd frame, then the
		// timer resets to 0.
		this.m_Timer = Mathf.Clamp01(this.m_Timer + Time.deltaTime);
		if (this.m_Timer < 1f)
		{
			return;
		}
		this.m_Timer = 0f;
		int secondsToTeamSelectLockdown = this.m_EventData.GetSecondsToTeamSelectLockdown(this.m_Phase);
		this.UpdateLockdownText(secondsToTeamSelectLockdown);
		// Once the phase's team selection locks, the menu closes if this is the Enraged phase.
		// Otherwise a full, changed team is saved first, and the screen then moves to the next
		// phase and refreshes it.
		if (secondsToTeamSelectLockdown <= 0)
		{
			if (this.m_Phase == GSRaidEventPhase.TitanPhase.Enraged)
			{
				this.CloseMenu();
				return;
			}
			if (this.TeamIsFull(this.m_Phase) && this.TeamHasChanged(this.m_Phase))
			{
				this.UpdateUserTeam(this.m_Phase);
			}
			this.m_Phase++;
			this.UpdatePhaseButtonSaturation();
			this.ActivatePhase(this.m_Phase);
			this.SetPhaseButtonsActive(this.m_Phase);
			this.ApplyFilter(menu_EventRaidTeamSelect.s_SortAffinity);
			this.UpdateConfirmButtonSaturation();
		}
	}

	/// <summary>
	/// The order of calls matters here. ChoosePhase sets m_Phase, which SetupTitanPhases uses to
	/// decide which widget is active. Every phase's slots must exist before ActivatePhase,
	/// ApplyFilter and the saturation check look them up by phase.
	/// </summary>
	public void Setup(RaidEvent raidEvent, RaidEventData raidEventData, Action<int[], GSRaidEventPhase.TitanPhase> onUserTeamUpdated)
	{
		this.m_Event = raidEvent;
		this.m_EventData = raidEventData;
		this.m_OnTeamUpdatedCallback = onUserTeamUpdated;
		this.ChoosePhase();
		// Fills in the description text with the event's UserDonatedHeroes value.
		this.m_ChooseHeroesDescriptionText.text = LocUtil.Localize("TXT_UI_RaidEvent_ChooseYourHeroes", new object[]
		{
			this.m_Event.UserDonatedHeroes
		});
		for (int i = 0; i < this.m_TitanTooltipButtons.Length; i++)
		{
			if (this.m_TitanTooltipButtons[i] != null)
			{
				this.m_TitanTooltipButtons[i].SetTooltip(this.m_Event.TitanInfoTooltipID);
			}
		}
		for (int j = 0; j < this.m_CloseButtons.Length; j++)
		{
			if (this.m_CloseButtons[j] != null)
			{
				// Adds a listener each time Setup runs, so Setup is expected to run once for each
				// menu instance.
				this.m_CloseButtons[j].onClick.AddListener(new UnityAction(this.OnCloseButtonClicked));
			}
		}
		this.m_ConfirmButton.onClick.AddListener(new UnityAction(this.OnConfirmButtonClicked));
		Array values = Enum.GetValues(typeof(GSRaidEventPhase.TitanPhase));
		for (int k = 0; k < values.Length; k++)
		{
			GSRaidEventPhase.TitanPhase phase = (GSRaidEventPhase.TitanPhase)values.GetValue(k);
			if (phase == GSRaidEventPhase.TitanPhase.Invalid)
			{
				continue;
			}
			this.SetupUserHeroes(phase);
		}
		this.SetupTitanPhases();
		this.SetupSortButtons();
		this.SetupScrollBox();
		this.ActivatePhase(this.m_Phase);
		this.ApplyFilter(menu_EventRaidTeamSelect.s_SortAffinity);
		this.UpdateConfirmButtonSaturation();
		int secondsToTeamSelectLockdown = this.m_EventData.GetSecondsToTeamSelectLockdown(this.m_Phase);
		this.UpdateLockdownText(secondsToTeamSelectLockdown);
		this.ShowMultiTeamHelpMessage();
	}

	private void ShowMultiTeamHelpMessage()
	{
		if (this.HasSeenMultiTeamHelpMessage)
		{
			return;
		}
		this.HasSeenMultiTeamHelpMessage = true;
		PopupManager.Instance().NewConfirmationPopup("RaidEvent_MultiTeam", null, null, null);
	}

	/// <summary>
	/// Starts from the server's current phase, or from Invalid when damage drives the phases, and
	/// an Enraged start closes the menu. If the phase's selection is locked, it moves to the next
	/// phase. It then moves one more if that phase has no time left, so it can advance by up to two
	/// phases.
	/// </summary>
	private void ChoosePhase()
	{
		if (this.m_EventData.Event.PhaseDriver == GSRaidEventPhase.PhaseDriver.Damage)
		{
			this.m_Phase = GSRaidEventPhase.TitanPhase.Invalid;
		}
		else
		{
			this.m_Phase = this.m_EventData.GetCurrentTitanPhase();
		}
		if (this.m_Phase == GSRaidEventPhase.TitanPhase.Enraged)
		{
			Debug.LogErrorFormat("Entered menu while phase is Enraged. This shouldn't be possible", new object[0]);
			this.CloseMenu();
			return;
		}
		if (this.m_EventData.IsTeamSelectionLocked(this.m_Phase))
		{
			this.m_Phase++;
		}
		if (this.m_EventData.GetSecondsToTeamSelectLockdown(this.m_Phase) <= 0)
		{
			this.m_Phase++;
		}
	}

	public void ChangeTopConfig()
	{
		VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
	}

	private void SetupSortButtons()
	{
		for (int i = 0; i < this.m_SortButtons.Length; i++)
		{
			this.m_SortButtons[i].SetOnClickCallback(new Action<string>(this.OnSortButtonClicked));
		}
	}

	/// <summary>
	/// The example widget is switched on only while clones are made, so each clone starts active
	/// while the template stays hidden.
	/// </summary>
	private void SetupTitanPhases()
	{
		this.m_TitanPhaseExample.SetActive(true);
		switch (this.m_Event.PhaseDriver)
		{
		case GSRaidEventPhase.PhaseDriver.Time:
			this.SetupTimedTitanPhases();
			break;
		case GSRaidEventPhase.PhaseDriver.Damage:
			this.SetupDamageTitanPhases();
			break;
		default:
			Debug.LogErrorFormat("TitanRaid PhaseDriver is not valid: {0}", new object[]
			{
				this.m_Event.PhaseDriver
			});
			break;
		}
		this.m_TitanPhaseExample.SetActive(false);
	}

	private void SetupTimedTitanPhases()
	{
		// The Passive widget is also shown as active whenever the schedule state is PrePhase, in
		// addition to the widget for m_Phase.
		bool isAfterFirstPhase = this.m_EventData.GetScheduleState() == ScheduleState.PrePhase;
		Array values = Enum.GetValues(typeof(GSRaidEventPhase.TitanPhase));
		for (int i = 0; i < values.Length; i++)
		{
			GSRaidEventPhase.TitanPhase titanPhase = (GSRaidEventPhase.TitanPhase)values.GetValue(i);
			if (titanPhase == GSRaidEventPhase.TitanPhase.Invalid)
			{
				continue;
			}
			bool active = titanPhase == this.m_Phase || ((int)titanPhase == (int)GSRaidEventPhase.TitanPhase.Passive && isAfterFirstPhase);
			this.CreateTitanPhaseItem(titanPhase, active);
		}
	}

	/// <summary>
	/// With damage-driven phases, only the current phase gets a widget, and it starts inactive.
	/// </summary>
	private void SetupDamageTitanPhases()
	{
		GSRaidEventPhase.TitanPhase currentTitanPhase = this.m_EventData.GetCurrentTitanPhase();
		this.CreateTitanPhaseItem(currentTitanPhase, false);
	}

	private void CreateTitanPhaseItem(GSRaidEventPhase.TitanPhase phase, bool active)
	{
		GameObject widgetObject = UnityEngine.Object.Instantiate<GameObject>(this.m_TitanPhaseExample, this.m_TitanPhaseContainer, false);
		RaidEventTitanPhaseWidget widget = widgetObject.GetComponent<RaidEventTitanPhaseWidget>();
		widget.Setup(this.m_EventData, phase, new Action<GSRaidEventPhase.TitanPhase>(this.OnTitanPhaseButtonClicked), new Action<GSRaidEventPhase.TitanPhase>(this.OnTitanPhaseButtonHeld));
		widget.SetActive(active);
		this.m_TitanPhaseWidgets.Add(widget);
	}

	/// <summary>
	/// The template is switched on while cloning so each slot starts active, then hidden again.
	/// There is one slot for each entry in the saved team, including null entries, which become
	/// empty slots.
	/// </summary>
	private void SetupUserHeroes(GSRaidEventPhase.TitanPhase phase)
	{
		this.m_SelectedHeroPrefab.SetActive(true);
		RaidEventUnitData[] selectedUserTeam = this.m_EventData.GetSelectedUserTeam(phase);
		for (int i = 0; i < selectedUserTeam.Length; i++)
		{
			this.CreateUserHero(selectedUserTeam[i], phase);
		}
		this.m_SelectedHeroPrefab.SetActive(false);
	}

	private void UpdateLockdownText(int seconds)
	{
		string lockdownTime = TimeStringConverter.SecToString(seconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
		this.m_PhaseLocksInText.text = LocUtil.Localize("TXT_UI_RaidEvent_TeamSelect_LocksIn", new object[]
		{
			lockdownTime
		});
	}

	/// <summary>
	/// Records the starting unit ID for each slot, using -1 for an empty one, at the same index as
	/// the slot. TeamHasChanged relies on this pairing. A null unit gives an empty slot with no
	/// click handlers.
	/// </summary>
	private void CreateUserHero(RaidEventUnitData unit, GSRaidEventPhase.TitanPhase phase)
	{
		GameObject slotObject = UnityEngine.Object.Instantiate<GameObject>(this.m_SelectedHeroPrefab, this.m_SelectedHeroesParent, false);
		listItem_SelectedRaidEventHero slot = slotObject.GetComponent<listItem_SelectedRaidEventHero>();
		if (unit != null)
		{
			Character character = BlitzHelper.currentUser.units[unit.UnitID];
			slot.Setup(character, phase, true, new Action<Character>(this.OnSelectedCharacterClicked), new Action<Character>(this.OnCharacterHeld));
		}
		else
		{
			slot.Setup(null, phase, false, null, null);
		}
		this.m_SelectedUserHeroes[phase].Add(slot);
		this.m_OriginalTeamUnitIDs[phase].Add((unit != null) ? unit.UnitID : -1);
	}

	/// <summary>
	/// Shows only the slots of the given phase and hides every other phase's slots. The label
	/// counts from one, so the enum value 0 is shown as team 1.
	/// </summary>
	private void ActivatePhase(GSRaidEventPhase.TitanPhase phase)
	{
		using (Dictionary<GSRaidEventPhase.TitanPhase, List<listItem_SelectedRaidEventHero>>.Enumerator enumerator = this.m_SelectedUserHeroes.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<GSRaidEventPhase.TitanPhase, List<listItem_SelectedRaidEventHero>> kvp = enumerator.Current;
				for (int i = 0; i < kvp.Value.Count; i++)
				{
					kvp.Value[i].gameObject.SetActive(kvp.Value[i].Phase == phase);
				}
			}
		}
		this.m_PhaseText.text = LocUtil.Localize("TXT_UI_RaidEvent_TitanPhaseTeam", new object[]
		{
			(int)(phase + 1)
		});
		int secondsToTeamSelectLockdown = this.m_EventData.GetSecondsToTeamSelectLockdown(phase);
		this.UpdateLockdownText(secondsToTeamSelectLockdown);
	}

	/// <summary>
	/// Builds one list entry for each unit the user owns, sorted by displayPower from highest to
	/// lowest, because the comparison is y against x. For example, powers 500 and 900 are listed as
	/// 900, then 500.
	/// </summary>
	private void SetupScrollBox()
	{
		this.m_ScrollBox.Clear();
		List<RaidEventScrollBoxHeroData> heroData = new List<RaidEventScrollBoxHeroData>();
		foreach (Character character in BlitzHelper.currentUser.units.Values)
		{
			heroData.Add(new RaidEventScrollBoxHeroData(character, GSRaidEventPhase.TitanPhase.Invalid, true, new Action<Character>(this.OnCharacterClicked), new Action<Character>(this.OnCharacterHeld)));
		}
		heroData.Sort((RaidEventScrollBoxHeroData x, RaidEventScrollBoxHeroData y) => y.Character.displayPower.CompareTo(x.Character.displayPower));
		this.m_ScrollBox.AddItems<RaidEventScrollBoxHeroData>(heroData, this.m_HeroPrefab, false);
		this.ApplyFilter(menu_EventRaidTeamSelect.s_SortAffinity);
		this.m_HeroPrefab.SetActive(false);
	}

	/// <summary>
	/// Stores the affinity, lights only the sort button whose affinity matches, and then filters
	/// the list again with CharacterIsVisible.
	/// </summary>
	private void ApplyFilter(string affinity)
	{
		menu_EventRaidTeamSelect.s_SortAffinity = affinity;
		for (int i = 0; i < this.m_SortButtons.Length; i++)
		{
			this.m_SortButtons[i].SetGlowActive(this.m_SortButtons[i].GetAffinity() == menu_EventRaidTeamSelect.s_SortAffinity);
		}
		this.m_ScrollBox.ApplyFilter(new Func<ScrollBox2DataSource, bool>(this.CharacterIsVisible));
	}

	/// <summary>
	/// A full team only shows a tooltip. Otherwise the hero goes into the first empty slot and the
	/// list is rebuilt so that hero disappears from it. Filling the last slot switches to the next
	/// phase after a delay, unless this is Enraged or the next team is already full.
	/// </summary>
	private void TryAddCharacterToTeam(Character character)
	{
		if (this.TeamIsFull(this.m_Phase))
		{
			Tooltip.Get().OpenTooltip(this.m_Event.FullTeamTooltipID);
			return;
		}
		int nextEmptyTeamSlot = this.GetNextEmptyTeamSlot(this.m_Phase);
		if (nextEmptyTeamSlot == -1)
		{
			return;
		}
		this.m_SelectedUserHeroes[this.m_Phase][nextEmptyTeamSlot].Setup(character, this.m_Phase, true, new Action<Character>(this.OnSelectedCharacterClicked), new Action<Character>(this.OnCharacterHeld));
		this.m_ScrollBox.Rebuild();
		this.UpdateConfirmButtonSaturation();
		if (this.TeamIsFull(this.m_Phase) && this.m_Phase != GSRaidEventPhase.TitanPhase.Enraged && !this.TeamIsFull(this.m_Phase + 1))
		{
			base.StartCoroutine(this.SwitchPhases());
		}
	}

	/// <summary>
	/// Matches on unitID and empties only the first matching slot in the current phase. The hero
	/// then shows up in the list again after the rebuild.
	/// </summary>
	private void TryRemoveCharacterFromTeam(Character character)
	{
		List<listItem_SelectedRaidEventHero> slots = this.m_SelectedUserHeroes[this.m_Phase];
		for (int i = 0; i < slots.Count; i++)
		{
			if (slots[i].Character != null && slots[i].Character.unitID == character.unitID)
			{
				slots[i].Setup(null, this.m_Phase, false, null, null);
				this.m_ScrollBox.Rebuild();
				this.UpdateConfirmButtonSaturation();
				break;
			}
		}
	}

	/// <summary>
	/// Greys out the confirm button until every phase still ahead has a full team.
	/// </summary>
	private void UpdateConfirmButtonSaturation()
	{
		UIDesaturater.SetDesaturated(this.m_ConfirmButton.gameObject, !this.AllTeamsFull());
	}

	/// <summary>
	/// Skips phases that have already passed. When the current phase is Awoken, Passive is not
	/// checked. When it is Enraged, neither Passive nor Awoken is checked.
	/// </summary>
	private bool AllTeamsFull()
	{
		Array values = Enum.GetValues(typeof(GSRaidEventPhase.TitanPhase));
		for (int i = 0; i < values.Length; i++)
		{
			GSRaidEventPhase.TitanPhase titanPhase = (GSRaidEventPhase.TitanPhase)values.GetValue(i);
			if (titanPhase == GSRaidEventPhase.TitanPhase.Invalid)
			{
				continue;
			}
			if (this.m_EventData.GetCurrentTitanPhase() == GSRaidEventPhase.TitanPhase.Awoken && titanPhase == GSRaidEventPhase.TitanPhase.Passive)
			{
				continue;
			}
			if (this.m_EventData.GetCurrentTitanPhase() == GSRaidEventPhase.TitanPhase.Enraged && (titanPhase == GSRaidEventPhase.TitanPhase.Passive || titanPhase == GSRaidEventPhase.TitanPhase.Awoken))
			{
				continue;
			}
			if (!this.TeamIsFull(titanPhase))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A phase counts as full when none of its slots is empty, so a phase with no slots counts as
	/// full.
	/// </summary>
	private bool TeamIsFull(GSRaidEventPhase.TitanPhase phase)
	{
		List<listItem_SelectedRaidEventHero> slots = this.m_SelectedUserHeroes[phase];
		for (int i = 0; i < slots.Count; i++)
		{
			if (slots[i].Character == null)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Compares each slot's unit ID, with -1 for empty, against the ID recorded at that index when
	/// the slots were built. The first difference returns true.
	/// </summary>
	private bool TeamHasChanged(GSRaidEventPhase.TitanPhase phase)
	{
		List<int> originalUnitIDs = this.m_OriginalTeamUnitIDs[phase];
		List<listItem_SelectedRaidEventHero> slots = this.m_SelectedUserHeroes[phase];
		for (int i = 0; i < originalUnitIDs.Count; i++)
		{
			int unitID = (slots[i].Character == null) ? -1 : slots[i].Character.unitID;
			if (unitID != originalUnitIDs[i])
			{
				return true;
			}
		}
		return false;
	}

	private bool CharacterIsVisible(ScrollBox2DataSource dataSource)
	{
		RaidEventScrollBoxHeroData raidEventScrollBoxHeroData = dataSource as RaidEventScrollBoxHeroData;
		if (raidEventScrollBoxHeroData == null)
		{
			return false;
		}
		// An empty affinity lets every hero through. Heroes already in the current phase's team
		// are always hidden, so one hero can still be picked for other phases.
		bool matchesAffinity = string.IsNullOrEmpty(menu_EventRaidTeamSelect.s_SortAffinity) || (raidEventScrollBoxHeroData.Character != null && raidEventScrollBoxHeroData.Character.affinity == menu_EventRaidTeamSelect.s_SortAffinity);
		return matchesAffinity && !this.CharacterIsPartOfUserTeam(raidEventScrollBoxHeroData.Character, this.m_Phase);
	}

	private bool CharacterIsPartOfUserTeam(Character character, GSRaidEventPhase.TitanPhase phase)
	{
		List<listItem_SelectedRaidEventHero> slots = this.m_SelectedUserHeroes[phase];
		for (int i = 0; i < slots.Count; i++)
		{
			if (slots[i].Character != null)
			{
				// Compares by object reference, not by unitID.
				if (slots[i].Character == character)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the index of the first empty slot, or -1 when every slot is filled.
	/// </summary>
	private int GetNextEmptyTeamSlot(GSRaidEventPhase.TitanPhase phase)
	{
		List<listItem_SelectedRaidEventHero> slots = this.m_SelectedUserHeroes[phase];
		for (int i = 0; i < slots.Count; i++)
		{
			if (slots[i].Character == null)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// When the phase can't be edited, this shows the first matching reason as a tooltip: the phase
	/// is active, the phase is over, or selection is locked. If none of these applies, it returns
	/// without showing anything.
	/// </summary>
	private void OnTitanPhaseButtonClicked(GSRaidEventPhase.TitanPhase phase)
	{
		if (!this.m_EventData.CanEditTeamForPhase(phase))
		{
			if (this.m_EventData.GetCurrentTitanPhase() == phase)
			{
				Tooltip.Get().OpenTooltip("Event_RaidPhaseActive");
			}
			else if (this.m_EventData.IsPhaseComplete(phase))
			{
				Tooltip.Get().OpenTooltip("Event_RaidPhaseOver");
			}
			else if (this.m_EventData.IsTeamSelectionLocked(phase))
			{
				Tooltip.Get().OpenTooltip("Event_RaidPhaseTeamSelectLocked");
			}
			return;
		}
		this.m_Phase = phase;
		this.SetPhaseButtonsActive(this.m_Phase);
		this.ActivatePhase(this.m_Phase);
		this.ApplyFilter(menu_EventRaidTeamSelect.s_SortAffinity);
	}

	/// <summary>
	/// Opens the hero info menu for the phase's titan, and only when a titan character exists.
	/// </summary>
	private void OnTitanPhaseButtonHeld(GSRaidEventPhase.TitanPhase phase)
	{
		Character titanCharacterForPhase = this.m_EventData.GetTitanCharacterForPhase(phase);
		if (titanCharacterForPhase == null)
		{
			return;
		}
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate(Menu_HeroInfo menu)
		{
			menu.Setup(titanCharacterForPhase, false);
		});
	}

	private void SetPhaseButtonsActive(GSRaidEventPhase.TitanPhase phase)
	{
		for (int i = 0; i < this.m_TitanPhaseWidgets.Count; i++)
		{
			this.m_TitanPhaseWidgets[i].SetActive(phase == this.m_TitanPhaseWidgets[i].Phase);
		}
	}

	private void UpdatePhaseButtonSaturation()
	{
		for (int i = 0; i < this.m_TitanPhaseWidgets.Count; i++)
		{
			this.m_TitanPhaseWidgets[i].UpdateSaturation();
		}
	}

	private void OnCharacterClicked(Character character)
	{
		this.TryAddCharacterToTeam(character);
	}

	private void OnSelectedCharacterClicked(Character character)
	{
		this.TryRemoveCharacterFromTeam(character);
	}

	private void OnCharacterHeld(Character character)
	{
		Menu_HeroInfo menu_HeroInfo = VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, null);
		menu_HeroInfo.Setup(character, false);
	}

	/// <summary>
	/// Clicking the affinity that is already selected only plays the sound; it does not clear the
	/// filter.
	/// </summary>
	private void OnSortButtonClicked(string affinity)
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
		if (menu_EventRaidTeamSelect.s_SortAffinity != affinity)
		{
			this.ApplyFilter(affinity);
		}
	}

	/// <summary>
	/// The first close with an incomplete team shows a warning once for each event and keeps the
	/// menu open. Any close after that goes through.
	/// </summary>
	private void OnCloseButtonClicked()
	{
		if (!this.AllTeamsFull() && !this.HasSeenEmptyTeamTooltip)
		{
			this.HasSeenEmptyTeamTooltip = true;
			Tooltip.Get().OpenTooltip(this.m_Event.NotEnoughHeroesTooltipID);
			return;
		}
		this.CloseMenu();
	}

	/// <summary>
	/// Sends only teams that are full and differ from how they started. The menu then closes if
	/// every phase still ahead is full; otherwise the not-enough-heroes tooltip is shown.
	/// </summary>
	private void OnConfirmButtonClicked()
	{
		Array values = Enum.GetValues(typeof(GSRaidEventPhase.TitanPhase));
		for (int i = 0; i < values.Length; i++)
		{
			GSRaidEventPhase.TitanPhase titanPhase = (GSRaidEventPhase.TitanPhase)values.GetValue(i);
			if (titanPhase == GSRaidEventPhase.TitanPhase.Invalid)
			{
				continue;
			}
			if (this.TeamIsFull(titanPhase) && this.TeamHasChanged(titanPhase))
			{
				this.UpdateUserTeam(titanPhase);
			}
		}
		if (this.AllTeamsFull())
		{
			this.CloseMenu();
		}
		else
		{
			Tooltip.Get().OpenTooltip(this.m_Event.NotEnoughHeroesTooltipID);
		}
	}

	private void UpdateUserTeam(GSRaidEventPhase.TitanPhase phase)
	{
		// One unit a slot of this phase's list. Every slot read must hold a character; callers only
		// reach this when TeamIsFull(phase) is true.
		List<listItem_SelectedRaidEventHero> slots = this.m_SelectedUserHeroes[phase];
		int[] unitIDs = new int[slots.Count];
		for (int i = 0; i < unitIDs.Length; i++)
		{
			unitIDs[i] = slots[i].Character.unitID;
		}
		Singleton<RaidEventManager>.Instance.UpdateUserTeam(this.m_Event.id, unitIDs, phase, null);
		if (this.m_OnTeamUpdatedCallback != null)
		{
			this.m_OnTeamUpdatedCallback(unitIDs, phase);
		}
		this.CloseMenu();
	}

	/// <summary>
	/// Waits m_AutoPhaseSwitchDelay, then moves to the next phase and refreshes the slots, the
	/// widgets and the filter.
	/// </summary>
	private IEnumerator SwitchPhases()
	{
		yield return new WaitForSeconds(this.m_AutoPhaseSwitchDelay);
		this.m_Phase++;
		this.SetPhaseButtonsActive(this.m_Phase);
		this.ActivatePhase(this.m_Phase);
		this.ApplyFilter(menu_EventRaidTeamSelect.s_SortAffinity);
		yield break;
	}

	static menu_EventRaidTeamSelect()
	{
		menu_EventRaidTeamSelect.s_SortAffinity = string.Empty;
	}
}
