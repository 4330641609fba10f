/*
 * Shows the tower feature: a window of up to ten floor list items around the player's current
 * floor, backed by stacked wallpaper sheets, plus battle, skip, strike-reset and shop buttons. The
 * menu survives closing, so its item and sheet lists persist and Setup reuses them in slot order,
 * creating new objects only when more are needed. Battle and skip both route through a hero picker
 * submenu whose battle callback starts the fight for the remembered floor index. A countdown
 * refreshed about once per second in Update shows the lock or reset time and, once the reset time
 * has passed, closes the picker and runs Setup again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Core;
using Core.UI;

public partial class menu_Tower : GameMenu, IGameMenu
{
	public static readonly string LOCKED_TOOLTIP_ID = "Tower_Locked";
	public static readonly string CANT_SKIP_TOOLTIP_ID = "Tower_CantSkip";
	public static readonly string BEYOND_SKIPPABLE_FLOORS_TOOLTIP_ID = "Tower_BeyondSkippableFloors";
	public static readonly string TOWER_SHOP_ID = "tower_shop";
	public static readonly string TOWER_INFO_SEEN_PREFKEY = "TowerInfoSeen";

	/// <summary>
	/// Number of floor slots shown at once; Setup centres this window on the current floor where it
	/// can.
	/// </summary>
	public static readonly int VISIBLE_FLOOR_COUNT = 10;

	/// <summary>
	/// Starts negative so the first Update calls UpdateTimers immediately.
	/// </summary>
	private float m_DisplayUpdateTimer = -1;

	public menu_Tower()
	{
		m_TowerFloors = new List<GSTowerFloor>();
		m_TowerFloorListItems = new List<listItem_TowerFloor>();
		m_WallpaperSheets = new List<RectTransform>();
		m_SelectedFloorIndex = -1;
	}

	/// <summary>
	/// Keeping the instance lets Setup reuse the floor items and wallpaper sheets from earlier
	/// openings.
	/// </summary>
	public override bool DestroyOnClose() { return false; }

	private void SetInfoSeen() { PlayerPrefs.SetInt(TOWER_INFO_SEEN_PREFKEY, 1); }
	private bool GetInfoSeen() { return PlayerPrefs.GetInt(TOWER_INFO_SEEN_PREFKEY, 0) == 1; }

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			GSShop towerShop = GSStaticData<GSShop>.ByID(TOWER_SHOP_ID);

			VillageManager.Instance.TopBarMenu.ItemReadout.SetItemID(towerShop == null ? -1 : towerShop.CurrencyItem.ID);
			VillageManager.Instance.SetTopVisible(true, false, true, true, true, true, true, 
			                                      false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, true, true);
		}
	}

	public override void OnEnterVillage()
	{
		// The source floor and sheet are templates for cloning and are kept hidden themselves.
		m_SourceTowerFloor.gameObject.SetActive(false);
		m_SourceWallpaperSheet.gameObject.SetActive(false);

		m_HeroPicker = GameObject.Instantiate<subMenu_TowerHeroPicker>(m_HeroPickerPrefab);
		m_HeroPicker.transform.SetParent(this.transform, false);
		m_HeroPicker.gameObject.SetActive(false);

		m_InfoButton.OnClick.AddListener(OnInfoButtonClick);

		Tweening.ScaleTween tween = m_InfoButton.GetComponent<Tweening.ScaleTween>();
		if (tween != null)
		{
			// The info button keeps pulsing until the player has opened the info once; the flag
			// lives in PlayerPrefs, so it persists across sessions.
			tween.enabled = !GetInfoSeen();
		}
	}

	/// <summary>
	/// Initialize the tower menu to the current floor.
	/// </summary>
	public void Setup()
	{
		// A negative time until reset means the reset moment has passed; progress is refreshed
		// first so the floors below reflect the new cycle.
		if (TowerManager.Instance.TimeUntilTowerReset < 0 && !TowerManager.Instance.IsUpdating)
		{
			TowerManager.Instance.UpdateProgress();
		}

		m_TowerFloors = GSTowerFloor.GetTowerFloors();
		// Example: current floor 12 gives max(12 - 5, 0) = 7, so slots show floors 7 to 16;
		// current floor 3 clamps to 0 and shows floors 0 to 9.
		int firstFloorInView = Mathf.Max(TowerManager.Instance.CurrentFloorIndex - Mathf.FloorToInt(VISIBLE_FLOOR_COUNT * 0.5f), 0);

		// Instantiate or load tower floor list items.
		for (int i = 0; i < VISIBLE_FLOOR_COUNT; i++)
		{
			int floorIndex = firstFloorInView + i;
			if (floorIndex >= m_TowerFloors.Count)
			{
				// Near the top of the tower fewer than ten floors exist; items beyond that are hidden.
				if (i < m_TowerFloorListItems.Count)
				{
					m_TowerFloorListItems[i].gameObject.SetActive(false);
				}
				continue;
			}

			// Slot i is reused if an item already exists for it, otherwise a clone of the template
			// is added, so the item list only grows.
			if (i < m_TowerFloorListItems.Count)
			{
				m_TowerFloorListItems[i].gameObject.SetActive(true);
				m_TowerFloorListItems[i].Initialize(m_TowerFloors[floorIndex]);
			}
			else
			{
				listItem_TowerFloor floorListItem = GameObject.Instantiate<listItem_TowerFloor>(m_SourceTowerFloor);
				m_TowerFloorListItems.Add(floorListItem);
				floorListItem.gameObject.SetActive(true);
				floorListItem.transform.SetParent(m_SourceTowerFloor.transform.parent, false);
				floorListItem.Initialize(m_TowerFloors[floorIndex]);
			}
		}

		// Now that we have all len floor item positions, make sure we've got enough wallpaper sheets.
		RectTransform container = m_SourceTowerFloor.transform.parent as RectTransform;
		// The layout is forced so the container's height reflects the floors just set before the
		// sheet count is derived from it.
		UILayout.ForceLayoutUpdate(container.gameObject);
		// Example: container 1000 high and sheets 300 high give ceil(3.33) + 1 = 5 sheets; only
		// the shortfall is cloned and extra sheets are kept.
		int wallpaperSheetCount = Mathf.CeilToInt(container.sizeDelta.y/m_SourceWallpaperSheet.sizeDelta.y) + 1;
		for (int i = m_WallpaperSheets.Count; i < wallpaperSheetCount; i++)
		{
			RectTransform wallpaperSheet = GameObject.Instantiate<RectTransform>(m_SourceWallpaperSheet);
			m_WallpaperSheets.Add(wallpaperSheet);
			wallpaperSheet.gameObject.SetActive(true);
			wallpaperSheet.SetParent(m_SourceWallpaperSheet.parent, false);
		}

		// Setup the skip to text.
		m_SkipToText.gameObject.SetActive(TowerManager.Instance.CanSkipFloors);
		// The skip index is zero based, so one is added for the shown floor number.
		m_SkipToText.LocalizeAndAssignText("TXT_SCRIPTS_Tower_SkipTo", TowerManager.Instance.SkipFloorIndex + 1);
		
		// Sets the proper button tooltip depending on whether it's due to not having access to the floor or to a floor skip being disabled
		GSVipBenefit benefitSkip = GSVipBenefit.GetFinalBenefitOfType(GSVipBenefit.BenefitType.MaxTowerFloorSkipCount);
		int maxTowerSkip = benefitSkip.IntVariable;
		// The VIP benefit caps how many floors can be skipped; a current floor above that cap
		// selects the beyond-skippable tooltip, and a locked tower overrides both choices.
		bool beyondSkippableZone = TowerManager.Instance.CurrentFloorIndex > maxTowerSkip;
		if (beyondSkippableZone)
		{
			m_CantSkipButton.SetTooltip(TowerManager.Instance.Locked ? LOCKED_TOOLTIP_ID : BEYOND_SKIPPABLE_FLOORS_TOOLTIP_ID);
		}
		else
		{
			m_CantSkipButton.SetTooltip(TowerManager.Instance.Locked ? LOCKED_TOOLTIP_ID : CANT_SKIP_TOOLTIP_ID);
		}

		// Called after the floor items are initialised, because both methods look up the item
		// whose FloorIndex equals the current floor.
		UpdateTimers();
		UpdateStrikeResetCost();
		ScrollToSelectedFloor();

		//Clear the "NEW!" alert
		AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.New, AlertManager.AlertCategory.Tower);
	}

	public void ButtonBattle()
	{
		// At the strike limit neither battle nor skip opens the picker.
		if (TowerManager.Instance.StrikeCount >= TowerManager.THREE_STRIKES_YOURE_OUT)
		{
			return;
		}
		// Stored so OnHeroPickerBattle can fetch the same floor after the picker returns.
		m_SelectedFloorIndex = TowerManager.Instance.CurrentFloorIndex;
		GSTowerFloor floor = GSTowerFloor.GetTowerFloor(m_SelectedFloorIndex);
		if (floor == null)
		{
			return;
		}
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		OpenHeroPicker(floor);
	}

	public void ButtonResetStrikes()
	{
		if (!TowerManager.Instance.CanAffordResetStrikes(true))
		{
			return;
		}
		PopupManager.Instance().NewConfirmationPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Tower_ResetStrikesConfirmation_Header, 
		                                             I2.Loc.ScriptLocalization.TXT_SCRIPTS_Tower_ResetStrikesConfirmation_Message, 
		                                             I2.Loc.ScriptLocalization.TXT_UI_Generic_Yes, 
		                                             I2.Loc.ScriptLocalization.TXT_UI_Generic_Cancel, 
		                                             OnStrikeResetConfirmed, null, ColorConstants.buttonYellow, ColorConstants.buttonRed);
	}

	public void ButtonSkip()
	{
		if (TowerManager.Instance.StrikeCount >= TowerManager.THREE_STRIKES_YOURE_OUT)
		{
			return;
		}
		m_SelectedFloorIndex = TowerManager.Instance.SkipFloorIndex;
		GSTowerFloor floor = GSTowerFloor.GetTowerFloor(m_SelectedFloorIndex);
		if (floor == null)
		{
			return;
		}
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		OpenHeroPicker(floor);
	}

	public void ButtonShop()
	{
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_shop_open");
		VillageManager.Instance.OpenMenu<menu_FeatureShop>(VillageManager.MenuType.Menu_FeatureShop, (menu) =>
		{
			menu.Setup(TOWER_SHOP_ID, OnShopClose);
		});
		m_MainLayer.gameObject.SetActive(false);
	}

	public void ButtonLeaderboard()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
	}

	/// <summary>
	/// Scrolls the list to the currently selected floor.
	/// </summary>
	private void ScrollToSelectedFloor()
	{
		//Force Layout
		m_FloorsScrollRect.StopMovement();
		UILayout.ForceLayoutUpdate(m_SourceTowerFloor.transform.parent.gameObject);
		UIMatchRectTransform.ForceUpdate(m_FloorsScrollRect.content.gameObject);

		Rect viewportRect = m_FloorsScrollRect.viewport.rect;
		// Shifts the viewport's y-range up by one height before comparing it with the floor
		// position plus content offset.
		viewportRect.position += Vector2.up * viewportRect.height;

		RectTransform selectedFloor = null;
		for (int i = 0; i < m_TowerFloorListItems.Count; ++i)
		{
			if (m_TowerFloorListItems[i].FloorIndex == TowerManager.Instance.CurrentFloorIndex)
			{
				selectedFloor = m_TowerFloorListItems[i].transform as RectTransform;
				break;
			}
		}

		if (selectedFloor == null)
		{
			Debug.LogError("menu_Tower.ScrollToSelectedFloor: No list item exists for the selected index.");
		}
		else
		{
			// Floor centre in viewport space: the item's position within the content plus the
			// content's scroll offset.
			float selectedFloorY = selectedFloor.anchoredPosition.y + m_FloorsScrollRect.content.anchoredPosition.y;
			float selectedFloorHalfHeight = selectedFloor.rect.height * 0.5f;
			float floorTopInViewport = selectedFloorY + selectedFloorHalfHeight + m_FloorsLayout.m_Padding;
			float floorBottomInViewport = selectedFloorY - selectedFloorHalfHeight - m_FloorsLayout.m_Padding;

			float scrollOffset = 0.0f;
			// Only the edge that sticks out is corrected, padded by the layout padding. Example:
			// yMax 0 and floor top 40 give an offset of -40; a floor already fully visible gives 0
			// and the content does not move.
			if (floorTopInViewport > viewportRect.yMax)
			{
				scrollOffset = viewportRect.yMax - floorTopInViewport;
			}
			else if (floorBottomInViewport < viewportRect.yMin)
			{
				scrollOffset = viewportRect.yMin - floorBottomInViewport;
			}

			m_FloorsScrollRect.content.anchoredPosition = new Vector2(m_FloorsScrollRect.content.anchoredPosition.x,
			                                                          m_FloorsScrollRect.content.anchoredPosition.y + scrollOffset);
		}
	}

	private void OnInfoButtonClick()
	{
		SetInfoSeen();
		Tweening.ScaleTween tween = m_InfoButton.GetComponent<Tweening.ScaleTween>();
		if (tween != null)
		{
			tween.enabled = false;
		}
	}

	private void OnStrikeResetConfirmed()
	{
		TowerManager.Instance.ResetStrikes();
		UpdateTimers();
	}

	private void OpenHeroPicker(GSTowerFloor towerFloor)
	{
		if (VillageManager.Instance != null)
		{
			// Hides most of the top bar while the picker is shown; ChangeTopConfig restores it
			// when the player returns.
			VillageManager.Instance.SetTopVisible(true, false, false, false, false, 
			                                      false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
		}

		m_HeroPicker.gameObject.SetActive(true);
		m_MainLayer.gameObject.SetActive(false);
		m_HeroPicker.SetUpTowerBattle(towerFloor, OnHeroPickerBattle, OnHeroPickerBack);
	}

	private void OnHeroPickerBack()
	{
		m_MainLayer.gameObject.SetActive(true);
		ChangeTopConfig();
		UpdateTimers();
	}

	private void OnHeroPickerBattle()
	{
		GSTowerFloor towerFloor = GSTowerFloor.GetTowerFloor(m_SelectedFloorIndex);
		if (towerFloor == null)
		{
			return;
		}

		// A mismatch between the stored index and the floor's own index is logged but the battle
		// still starts with the stored index.
		if (towerFloor.m_Index != m_SelectedFloorIndex)
		{
			Debug.LogWarning("menu_Tower.OnHeroPickerBattle: Entering tower floor with the index " + towerFloor.m_Index + " at the progress index " + TowerManager.Instance.CurrentFloorIndex + ".");
		}

		List<Character> chars = m_HeroPicker.GetSelectedCharacters();

		// Progress is registered with the manager before the battle scene starts, with the same
		// selected characters.
		TowerManager.Instance.StartBattle(m_SelectedFloorIndex, chars);

		BattleStart.StartTowerBattle(chars, towerFloor.m_BattleID);
	}

	private void OnShopClose()
	{
		m_MainLayer.gameObject.SetActive(true);
		ChangeTopConfig();
		UpdateTimers();
	}

	private void UpdateTimers()
	{
		// Re-arms the one second countdown that Update drives with unscaled time, so the refresh
		// ignores time scaling.
		m_DisplayUpdateTimer = 1.0f;

		int duration = TowerManager.Instance.TimeUntilTowerReset;
		// After the reset moment the picker is dismissed and the whole menu rebuilt; Setup calls
		// UpdateTimers again itself.
		if (duration < 0 && !TowerManager.Instance.IsUpdating)
		{
			if (m_HeroPicker != null && m_HeroPicker.gameObject.activeSelf)
			{
				m_HeroPicker.gameObject.SetActive(false);
				m_MainLayer.gameObject.SetActive(true);
				ChangeTopConfig();
			}
			Setup();
			return;
		}

		// An unlocked tower shows when it will lock, a locked one when it will reset.
		m_TimerLabel.text = !TowerManager.Instance.Locked ? I2.Loc.ScriptLocalization.TXT_SCRIPTS_Tower_LocksIn : I2.Loc.ScriptLocalization.TXT_SCRIPTS_Tower_ResetsIn;
		m_TimerText.text = TimeStringConverter.SecToString(duration, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);

		for (int i = 0; i < m_TowerFloorListItems.Count; i++)
		{
			if (m_TowerFloorListItems[i].FloorIndex == TowerManager.Instance.CurrentFloorIndex)
			{
				m_TowerFloorListItems[i].UpdateStrikeTimer();
			}
		}
		//Skip button
		bool canSkipNow = TowerManager.Instance.CanSkipFloors &&
			TowerManager.Instance.StrikeCount < TowerManager.THREE_STRIKES_YOURE_OUT &&
            !TowerManager.Instance.Locked;
		m_SkipButton.interactable = canSkipNow;
		// The cant-skip button is the inverse of the skip button, so exactly one of them responds
		// and shows its tooltip.
		m_CantSkipButton.m_Interactable = !canSkipNow;
		UIDesaturater.SetDesaturated(m_SkipButton.gameObject, !canSkipNow);
	}

	private void UpdateStrikeResetCost()
	{
		for (int i = 0; i < m_TowerFloorListItems.Count; i++)
		{
			if (m_TowerFloorListItems[i].FloorIndex == TowerManager.Instance.CurrentFloorIndex)
			{
				m_TowerFloorListItems[i].UpdateStrikeResetCost();
			}
		}
	}

	private void OnCurrencyUpdate(long crownChange, long coinChange, string source)
	{
		// Currency changes only affect whether the strike reset is affordable, so only that cost
		// is refreshed.
		UpdateStrikeResetCost();
	}

	protected override void Update()
	{
		base.Update();

		m_DisplayUpdateTimer -= Time.unscaledDeltaTime;
		if (m_DisplayUpdateTimer < 0)
		{
			UpdateTimers();
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// Subscribed only while enabled, and removed in OnDisable, so a hidden menu receives no
		// currency events.
		CurrencyManager.OnCurrencyUpdate += OnCurrencyUpdate;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		CurrencyManager.OnCurrencyUpdate -= OnCurrencyUpdate;
	}
}
