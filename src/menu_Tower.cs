/*
 * Drives the Tower screen: a window of up to ten floor list items centred on the player's current
 * floor, a tiled wallpaper behind them, a reset/lock countdown, and battle, skip, strike-reset and
 * shop actions that read and change state on the TowerManager singleton. Setup runs repeatedly on
 * the same instance, reusing list items and wallpaper sheets from earlier calls, while
 * OnEnterVillage must run first to hide the templates and create the hero picker once. Battle and
 * skip store the chosen floor index, open the hero picker, and start the fight from that stored
 * index when the picker confirms. Update calls UpdateTimers about once per second, and when the
 * reset time has passed it rebuilds the screen through Setup. Currency changes are observed only
 * while the menu is enabled.
 */
using Core;
using Core.UI;
using System.Collections.Generic;
using Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Menu for the player to progress, farm, and strike out within the Tower module.
/// </summary>
public class menu_Tower : GameMenu, IGameMenu
{
    public static readonly string LOCKED_TOOLTIP_ID = "Tower_Locked";
    public static readonly string CANT_SKIP_TOOLTIP_ID = "Tower_CantSkip";
    public static readonly string BEYOND_SKIPPABLE_FLOORS_TOOLTIP_ID = "Tower_BeyondSkippableFloors";

    // Self-contained Tower Shop config data.
    private static readonly string TOWER_SHOP_ID = "tower_shop";

    // Count for the number of tower floor list items to display.
    // The lower this number is the better.
    private static readonly int VISIBLE_FLOOR_COUNT = 10;
    /// <summary>
    /// PlayerPrefs key set to 1 once the info button has been clicked; it stops the info button's
    /// scale tween on later entries.
    /// </summary>
    private static readonly string TOWER_INFO_SEEN_PREFKEY = "TowerInfoSeen";

    #region Serialized Fields
    [SerializeField]
    private GameObject m_MainLayer = null;
    [SerializeField]
    private listItem_TowerFloor m_SourceTowerFloor = null;
    [SerializeField]
    private ScrollRect m_FloorsScrollRect = null;
    [SerializeField]
    private UILayout m_FloorsLayout = null;
    [SerializeField]
    private RectTransform m_SourceWallpaperSheet = null;
    [SerializeField]
    private Text m_TimerText = null;
    [SerializeField]
    private Text m_TimerLabel = null;
    [SerializeField]
    private subMenu_TowerHeroPicker m_HeroPickerPrefab = null;
    [SerializeField]
    private Button m_SkipButton = null;
    [SerializeField]
    private TooltipButton m_CantSkipButton = null;
    [SerializeField]
    private Text m_SkipToText = null;
    [SerializeField]
    private TooltipButton m_InfoButton;
    #endregion
    #region Private Member Data

    /// <summary>
    /// Single hero picker instance, created in OnEnterVillage and shown or hidden as battles are
    /// chosen or backed out of.
    /// </summary>
    private subMenu_TowerHeroPicker m_HeroPicker = null;
    // Counter to update time once per second
    private float m_DisplayUpdateTimer = -1.0f;
    // A list of all the GSTowerFloors.
    private List<GSTowerFloor> m_TowerFloors = new List<GSTowerFloor>();
    // A list of all the list items instantiated from m_SourceTowerFloor.
    private List<listItem_TowerFloor> m_TowerFloorListItems = new List<listItem_TowerFloor>();
    // For use in the wallpaper background, instantiated copies of m_SourceWallpaperSheet.
    private List<RectTransform> m_WallpaperSheets = new List<RectTransform>();
    // The selected floor index when trying to battle that floor or skip to it.
    private int m_SelectedFloorIndex = -1;

    #endregion
    /// <summary>
    /// Returns false, which is why Setup reuses the list items and wallpaper sheets it created on
    /// earlier calls instead of rebuilding them.
    /// </summary>
    public override bool DestroyOnClose() { return false; }

    private void SetInfoSeen()
    {
        PlayerPrefs.SetInt(TOWER_INFO_SEEN_PREFKEY, 1);
    }

    private bool GetInfoSeen()
    {
        return PlayerPrefs.GetInt(TOWER_INFO_SEEN_PREFKEY, 0) == 1;
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            GSShop towerShopData = GSStaticData<GSShop>.ByID(TOWER_SHOP_ID);
            // The top bar readout shows the Tower Shop's currency item, or -1 when no shop config
            // exists for TOWER_SHOP_ID.
            VillageManager.Instance.TopBarMenu.ItemReadout.SetItemID(towerShopData != null ? towerShopData.CurrencyItem.ID : -1);
            VillageManager.Instance.SetTopVisible(true, false, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, true, true);
        }
    }

    public override void OnEnterVillage()
    {
        // The source floor and wallpaper sheet are templates kept hidden; only their clones are
        // displayed.
        m_SourceTowerFloor.gameObject.SetActive(false);
        m_SourceWallpaperSheet.gameObject.SetActive(false);
        m_HeroPicker = Instantiate(m_HeroPickerPrefab);
        m_HeroPicker.transform.SetParent(transform, false);
        m_HeroPicker.gameObject.SetActive(false);

        m_InfoButton.OnClick.AddListener(OnInfoButtonClick);

        ScaleTween stween = m_InfoButton.GetComponent<ScaleTween>();

        if (stween != null)
        {
            // The tween stays enabled only while the info has never been opened.
            stween.enabled = !GetInfoSeen();
        }
    }

    #region Initializing
    /// <summary>
    /// Initializing data for Tower Menu.
    /// </summary>
    public void Setup()
    {
        // When the reset time has passed and no update is running, a progress update is requested
        // before floors are read.
        if (Singleton<TowerManager>.Instance.TimeUntilTowerReset < 0 && !Singleton<TowerManager>.Instance.IsUpdating)
        {
            Singleton<TowerManager>.Instance.UpdateProgress();
        }

        m_TowerFloors = GSTowerFloor.GetTowerFloors();

        // Starts the window half of VISIBLE_FLOOR_COUNT below the current floor, clamped at 0; for
        // example, current floor 12 shows floors 7 to 16, and current floor 3 shows floors 0 to 9.
        int desiredFloorIndex = Mathf.Max(Singleton<TowerManager>.Instance.CurrentFloorIndex - Mathf.FloorToInt(VISIBLE_FLOOR_COUNT * 0.5f), 0);
        for (int i = 0; i < VISIBLE_FLOOR_COUNT; ++i)
        {
            int floorIndex = desiredFloorIndex + i;
            // Past the last floor, list items left over from an earlier opening are hidden.
            if (floorIndex >= m_TowerFloors.Count)
            {
                if (i < m_TowerFloorListItems.Count)
                {
                    m_TowerFloorListItems[i].gameObject.SetActive(false);
                }
                continue;
            }

            if (i < m_TowerFloorListItems.Count)
            {
                // Reinitialize the existing floor in the list.
                m_TowerFloorListItems[i].gameObject.SetActive(true);
                // List item i always holds window slot i, so reused items are simply
                // re-initialised with whatever floor now falls in that slot.
                m_TowerFloorListItems[i].Initialize(m_TowerFloors[floorIndex]);
            }
            else
            {
                // Add a new floor to the list.
                listItem_TowerFloor floor = Instantiate(m_SourceTowerFloor);
                m_TowerFloorListItems.Add(floor);
                floor.gameObject.SetActive(true);
                // New items join the template's parent without keeping world position, so the
                // layout places them.
                floor.transform.SetParent(m_SourceTowerFloor.transform.parent, false);
                floor.Initialize(m_TowerFloors[floorIndex]);
            }
        }

        RectTransform visibleFloorsList = m_SourceTowerFloor.transform.parent as RectTransform;
        // Forces the layout first so the list height used below already includes items added or
        // hidden in this call.
        UILayout.ForceLayoutUpdate(visibleFloorsList.gameObject);

        // Update the number of wallpaper sheets.
        int wallpaperSheetsRequired = Mathf.CeilToInt(visibleFloorsList.sizeDelta.y / m_SourceWallpaperSheet.sizeDelta.y) + 1;        
        // Sheets are only ever added, never removed; for example, a 1900-unit list with 500-unit
        // sheets needs ceil(3.8) + 1 = 5 sheets.
        for (int i = m_WallpaperSheets.Count; i < wallpaperSheetsRequired; ++i)
        {
            RectTransform wallpaperSheet = Instantiate(m_SourceWallpaperSheet);
            m_WallpaperSheets.Add(wallpaperSheet);
            wallpaperSheet.gameObject.SetActive(true);
            wallpaperSheet.SetParent(m_SourceWallpaperSheet.parent, false);
        }
        
        m_SkipToText.gameObject.SetActive(Singleton<TowerManager>.Instance.CanSkipFloors);
        // SkipFloorIndex is zero-based, so one is added to show a floor number.
        m_SkipToText.LocalizeAndAssignText("TXT_SCRIPTS_Tower_SkipTo", Singleton<TowerManager>.Instance.SkipFloorIndex + 1);

        GSVipBenefit maxTowerFloorSkipCount = GSVipBenefit.GetFinalBenefitOfType(GSVipBenefit.BenefitType.MaxTowerFloorSkipCount);
        int benefitAmount = maxTowerFloorSkipCount.IntVariable;
        // When the current floor index is above the VIP skip limit, the can't-skip tooltip
        // explains that the limit was passed; a locked tower overrides either message with the
        // locked tooltip.
        bool exceededBenefitSkipAmount = Singleton<TowerManager>.Instance.CurrentFloorIndex > benefitAmount;
        if (exceededBenefitSkipAmount)
        {
            m_CantSkipButton.SetTooltip(Singleton<TowerManager>.Instance.Locked ? LOCKED_TOOLTIP_ID : BEYOND_SKIPPABLE_FLOORS_TOOLTIP_ID);
        }
        else
        {
            m_CantSkipButton.SetTooltip(Singleton<TowerManager>.Instance.Locked ? LOCKED_TOOLTIP_ID : CANT_SKIP_TOOLTIP_ID);
        }
        

        // UpdateTimers may call back into Setup when the reset time has passed and no update is
        // running.
        UpdateTimers();
        UpdateStrikeResetCost();
        ScrollToSelectedFloor();
        
        // Clear tower notification on open
        AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.New, AlertManager.AlertCategory.Tower);
    }
    #endregion

    #region Click Events

    /// <summary>
    /// Attempt to enter the Tower Floor at the current progress index.
    /// </summary>
    public void ButtonBattle()
    {
        // With strikes at the limit, neither battle nor skip opens the hero picker.
        if (Singleton<TowerManager>.Instance.StrikeCount >= TowerManager.THREE_STRIKES_YOURE_OUT)
        {
            return;
        }

        // The index is stored because OnHeroPickerBattle looks the floor up again when the picker
        // confirms.
        m_SelectedFloorIndex = Singleton<TowerManager>.Instance.CurrentFloorIndex;
        GSTowerFloor towerFloor = GSTowerFloor.GetTowerFloor(m_SelectedFloorIndex);
        if (towerFloor == null) { return; }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        OpenHeroPicker(towerFloor);
    }

    /// <summary>
    /// A strike reset button was clicked so attempt to reset the number of strikes.
    /// </summary>
    public void ButtonResetStrikes()
    {
        if (!Singleton<TowerManager>.Instance.CanAffordResetStrikes(true))
        {
            return;
        }

        // Only confirming with the yes button calls OnStrikeResetConfirmed; cancel has no
        // callback.
        PopupManager.Instance().NewConfirmationPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Tower_ResetStrikesConfirmation_Header,
                                                     I2.Loc.ScriptLocalization.TXT_SCRIPTS_Tower_ResetStrikesConfirmation_Message,
                                                     I2.Loc.ScriptLocalization.TXT_UI_Generic_Yes,
                                                     I2.Loc.ScriptLocalization.TXT_UI_Generic_Cancel,
                                                     OnStrikeResetConfirmed,
                                                     null,
                                                     ColorConstants.buttonYellow,
                                                     ColorConstants.buttonRed);
    }

    /// <summary>
    /// Attempt to enter the Tower Floor that we can skip to.
    /// </summary>
    public void ButtonSkip()
    {
        if (Singleton<TowerManager>.Instance.StrikeCount >= TowerManager.THREE_STRIKES_YOURE_OUT)
        {
            return;
        }

        m_SelectedFloorIndex = Singleton<TowerManager>.Instance.SkipFloorIndex;
        GSTowerFloor towerFloor = GSTowerFloor.GetTowerFloor(m_SelectedFloorIndex);
        if (towerFloor == null) { return; }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        OpenHeroPicker(towerFloor);
    }

    /// <summary>
    /// Open the Shop menu where Tower Energy can be bought.
    /// </summary>
    public void ButtonShop()
    {
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_shop_open", false);
        VillageManager.Instance.OpenMenu<menu_FeatureShop>(VillageManager.MenuType.Menu_FeatureShop, delegate (menu_FeatureShop menu)
        {
            // OnShopClose restores the main layer that is hidden below while the shop is open.
            menu.Setup(TOWER_SHOP_ID, OnShopClose);
        });

        m_MainLayer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Tower leaderboard button was clicked.
    /// </summary>
    public void ButtonLeaderboard()
    {
        // Plays the click sound and does nothing more.
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
    }
    #endregion

    #region Private Methods

    private void ScrollToSelectedFloor()
    {
        // Stop the scrollrect and Force the layout to update the positions to be the final value.
        m_FloorsScrollRect.StopMovement();

        // Both updates make the item and content positions read below final for this frame, not
        // values left from before Setup changed the list.
        UILayout.ForceLayoutUpdate(m_SourceTowerFloor.transform.parent.gameObject);
        UIMatchRectTransform.ForceUpdate(m_FloorsScrollRect.content.gameObject);

        // Get the position of the top of the scroll rect's mask.
        Rect scrollRectViewMask = m_FloorsScrollRect.viewport.rect;
        // Shifts the viewport rect up by its own height before its yMin/yMax are compared with
        // item positions offset by the content position.
        scrollRectViewMask.position += Vector2.up * scrollRectViewMask.height;

        // Find the list item that matches the progress index.
        RectTransform progressRectTransform = null;
        for (int i = 0; i < m_TowerFloorListItems.Count; ++i)
        {
            if (m_TowerFloorListItems[i].FloorIndex == Singleton<TowerManager>.Instance.CurrentFloorIndex)
            {
                progressRectTransform = m_TowerFloorListItems[i].transform as RectTransform;
                break;
            }
        }
        // No item matches when the current floor is not among the displayed floors, and the scroll
        // position is then left unchanged.
        if (progressRectTransform == null)
        {
            Debug.LogError("menu_Tower.ScrollToSelectedFloor: No list item exists for the selected index.");
            return;
        }


        // Find the position of the top/bottom of the list item that matches the progress index.
        float progressRectyMax = progressRectTransform.anchoredPosition.y + m_FloorsScrollRect.content.anchoredPosition.y;

        // Add the padding and height and bounding box of the list item that matches the progress index.
        float listItemExtentY = (progressRectTransform.rect.height / 2.0f);
        // The item's anchored y plus the content offset is treated as its centre, extended by half
        // its height and the layout padding on each side.
        float progressRectyMaxWithListHeight = progressRectyMax + listItemExtentY + m_FloorsLayout.m_Padding;
        float progressRectyMinWithListHeight = progressRectyMax - listItemExtentY - m_FloorsLayout.m_Padding;

        // Check if the item is outside the bounding box of the mask. 
        float differenceInHeight = 0;
        // An item above the mask gives a negative difference that moves the content down; for
        // example, a top edge at 40 against a mask top of 0 gives -40. An item below the mask
        // gives a positive one, and a fully visible item leaves it at 0.
        if (progressRectyMaxWithListHeight > scrollRectViewMask.yMax)
        {
            differenceInHeight = scrollRectViewMask.yMax - progressRectyMaxWithListHeight;
        }
        else if (progressRectyMinWithListHeight < scrollRectViewMask.yMin)
        {
            differenceInHeight = scrollRectViewMask.yMin - progressRectyMinWithListHeight;
        }

        // Update the position of the content of the list.
        m_FloorsScrollRect.content.anchoredPosition = new Vector2(m_FloorsScrollRect.content.anchoredPosition.x, m_FloorsScrollRect.content.anchoredPosition.y + differenceInHeight);
    }

    private void OnInfoButtonClick()
    {
        SetInfoSeen();

        ScaleTween stween = m_InfoButton.GetComponent<ScaleTween>();

        if (stween != null)
        {
            // Disabled here as well as in OnEnterVillage, so the tween stops at once without
            // reopening the menu.
            stween.enabled = false;
        }
    }

    private void OnStrikeResetConfirmed()
    {
        Singleton<TowerManager>.Instance.ResetStrikes();
        // Refreshes the skip button state and strike timer, which both depend on the strike count
        // just reset.
        UpdateTimers();
    }

    private void OpenHeroPicker(GSTowerFloor towerFloor)
    {
        if (VillageManager.Instance != null)
        {
			// Narrows the top bar while picking heroes; ChangeTopConfig restores it when the
			// picker goes back.
			VillageManager.Instance.SetTopVisible(true, false, false, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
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
        // Uses the index stored by ButtonBattle or ButtonSkip, not the current progress, so a skip
        // starts at the skip floor.
        GSTowerFloor towerFloor = GSTowerFloor.GetTowerFloor(m_SelectedFloorIndex);
        if (towerFloor == null) { return; }

        // Validate that the floor we're trying to enter is the right one.
        if (towerFloor.m_Index != m_SelectedFloorIndex)
        {
            // Only logs a warning on a mismatch; the battle still starts.
            Debug.LogWarning("menu_Tower.OnHeroPickerBattle: Entering tower floor with the index " + towerFloor.m_Index + 
                             " at the progress index " + Singleton<TowerManager>.Instance.CurrentFloorIndex + ".");
        }

        List<Character> selectedCharacters = m_HeroPicker.GetSelectedCharacters();

        // The manager is told about the battle before the battle scene is started with the floor's
        // battle ID.
        Singleton<TowerManager>.Instance.StartBattle(m_SelectedFloorIndex, selectedCharacters);
        BattleStart.StartTowerBattle(selectedCharacters, towerFloor.m_BattleID);
    }

    private void OnShopClose()
    {
        m_MainLayer.gameObject.SetActive(true);
        ChangeTopConfig();
        UpdateTimers();
    }

    private void UpdateTimers()
    {
        // Resetting this to one second makes Update call UpdateTimers again after roughly one
        // second.
        m_DisplayUpdateTimer = 1.0f; // set to one second since the timer will be updating.
        int timeLeft = Singleton<TowerManager>.Instance.TimeUntilTowerReset;
        if (timeLeft < 0 && !Singleton<TowerManager>.Instance.IsUpdating)
        {
            // When the reset time has passed, an open hero picker is closed and the main layer
            // restored before Setup rebuilds the screen; labels are not updated on this pass.
            if (m_HeroPicker != null && m_HeroPicker.gameObject.activeSelf)
            {
                m_HeroPicker.gameObject.SetActive(false);
                m_MainLayer.gameObject.SetActive(true);
                ChangeTopConfig();
            }
            Setup();
            return;
        }

        // A locked tower counts down to its reset, an unlocked one counts down to locking.
        m_TimerLabel.text = Singleton<TowerManager>.Instance.Locked ? I2.Loc.ScriptLocalization.TXT_SCRIPTS_Tower_ResetsIn : I2.Loc.ScriptLocalization.TXT_SCRIPTS_Tower_LocksIn;
        m_TimerText.text = TimeStringConverter.SecToString(timeLeft, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);

        for (int i = 0; i < m_TowerFloorListItems.Count; ++i)
        {
            // Only the item for the current floor shows a strike timer.
            if (m_TowerFloorListItems[i].FloorIndex == Singleton<TowerManager>.Instance.CurrentFloorIndex)
            {
                m_TowerFloorListItems[i].UpdateStrikeTimer();
            }
        }

        // Skipping needs skip permission, strikes below the limit and an unlocked tower all at
        // once.
        bool skipAvailable = Singleton<TowerManager>.Instance.CanSkipFloors &&
                             Singleton<TowerManager>.Instance.StrikeCount < TowerManager.THREE_STRIKES_YOURE_OUT &&
                             !Singleton<TowerManager>.Instance.Locked;
        m_SkipButton.interactable = skipAvailable;

        // Exactly one of the skip button and the can't-skip tooltip button is interactive at a
        // time, and the skip button is greyed out whenever it is unavailable.
        m_CantSkipButton.m_Interactable = !skipAvailable;

        UIDesaturater.SetDesaturated(m_SkipButton.gameObject, !skipAvailable);
    }

    private void UpdateStrikeResetCost()
    {
        for (int i = 0; i < m_TowerFloorListItems.Count; ++i)
        {
            // Only the current floor's item shows a strike reset cost.
            if (m_TowerFloorListItems[i].FloorIndex == Singleton<TowerManager>.Instance.CurrentFloorIndex)
            {
                m_TowerFloorListItems[i].UpdateStrikeResetCost();
            }
        }
    }

    private void OnCurrencyUpdate(long crownChange, long coinChange, string source)
    {
        // The change amounts and source are not used; any currency change just refreshes the reset
        // cost shown.
        UpdateStrikeResetCost();
    }
    #endregion

    #region MonoBehaviour Methods
    protected override void Update()
    {
        base.Update();

        // Unscaled time keeps the countdown running in real time even when Time.timeScale is
        // changed.
        m_DisplayUpdateTimer -= Time.unscaledDeltaTime;
        if (m_DisplayUpdateTimer < 0.0f)
        {
            UpdateTimers();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Subscribed here and removed in OnDisable, so the static event only calls this menu while
        // it is enabled.
        CurrencyManager.OnCurrencyUpdate += OnCurrencyUpdate;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        CurrencyManager.OnCurrencyUpdate -= OnCurrencyUpdate;
    }
    #endregion
}
