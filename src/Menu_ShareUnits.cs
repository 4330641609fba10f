/*
 * Lets the player choose which of their units to share with friends or guildmates. Setup records
 * the user type, creates one list item per allowed shared slot, and fills a working batch list of
 * slot and unit pairs from the cached shared units. A second list shows the player's own units,
 * hiding any already placed in a slot or not matching the chosen affinity. Clicking a shareable
 * unit puts it in the first empty slot, and clicking a filled slot clears it. These edits change
 * only the batch list until the menu closes, when the whole batch is sent in one call for the
 * current user type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class Menu_ShareUnits : GameMenu
{
    // ########## PROPERTIES ##########
    private bool RulesButtonClicked
    {
        get
        {
            // The flag is stored as an int, and a missing key reads as 0, so this stays false
            // until the rules button is first clicked.
            return BlitzPlayerPrefs.GetInt("SHARE_UNIT_RULES_BUTTON_CLICKED", 0) == 1;
        }
        set
        {
            BlitzPlayerPrefs.SetInt("SHARE_UNIT_RULES_BUTTON_CLICKED", (value == true) ? 1 : 0);
        }
    }
    
    private Menu_ShareUnits() : base()
    {
        m_SharedUnitItems = new List<listItem_SharedUnit>();
        m_BatchSharedUnits = new List<BatchSharedUnit>();
    }
    
    
    private void Awake()
    {
        m_RulesButton.onClick.AddListener(OnRulesButtonClicked);
        for (int i = 0; i < m_FilterButtons.Length; i++)
        {
            m_FilterButtons[i].SetOnClickCallback(OnSortButtonClicked);
        }
    }
    
    
    public override void OnMenuClose()
    {
        // The batch has one entry per slot, with unit ID 0 marking an empty slot. Only Friend and
        // Guildmate send it; any other user type sends nothing.
        if (m_UserType == BorrowedUnitData.UserType.Friend)
        {
            Singleton<UnitBorrowingManager>.Instance.BatchShareUnitsToFriends(m_BatchSharedUnits.ToArray(), null);
        }
        else if (m_UserType == BorrowedUnitData.UserType.Guildmate)
        {
            Singleton<UnitBorrowingManager>.Instance.BatchShareUnitsToGuild(m_BatchSharedUnits.ToArray(), null);
        }
    }
    
    public override void Initialize()
    {
        Singleton<UnitBorrowingManager>.Instance.GetFriendSharedUnits(null, null);
    }
    
    /// <summary>
    /// Returning false keeps this instance after closing, so the slot items built in
    /// SetupSharedUnits are reused when the menu opens again.
    /// </summary>
    public override bool DestroyOnClose()
    {
        return false;
    }
    
    public void Setup(BorrowedUnitData.UserType userType)
    {
        m_UserType = userType;
        m_InfoText.text = LocUtil.Localize("TXT_UI_UnitBorrowing_ChooseYourHeroes", Singleton<UnitBorrowingManager>.Instance.MaxSharedUnits);
        // The rules button pulses until the player has clicked it once, which stops the tween and
        // saves the flag.
        if (!RulesButtonClicked)
        {
            var scaleTween = m_RulesButton.GetComponent<Tweening.ScaleTween>();
            if (scaleTween != null)
            {
                scaleTween.PlayForward();
            }
        }
        
        SetupSharedUnits();
        SetupShareableUnits();
    }
    
    private void SetupSharedUnits()
    {
        // Items are created only on the first Setup, so the slot count is fixed at the
        // MaxSharedUnits value read at that time.
        if (m_SharedUnitItems.Count == 0)
        {
            for (int i = 0; i < Singleton<UnitBorrowingManager>.Instance.MaxSharedUnits; i++)
            {
                var gameObj = GameObject.Instantiate(m_SharedUnitPrefab, m_SharedUnitsScrollRect.content, false);
                var item = gameObj.GetComponent<listItem_SharedUnit>();
                m_SharedUnitItems.Add(item);
            }
        }
        
        // The batch is rebuilt in slot order, one entry per item, so list index i is always slot
        // i. Later code relies on this when it writes m_BatchSharedUnits[slot].
        m_BatchSharedUnits = new List<BatchSharedUnit>();
        var sortedSharedUnits = new List<SharedUnit>(Singleton<UnitBorrowingManager>.Instance.GetCachedLocalUserSharedUnits(m_UserType));
        sortedSharedUnits.Sort((x, y) => x.Slot.CompareTo(y.Slot));
        int sharedIndex = 0;
        for (int i = 0; i < m_SharedUnitItems.Count; i++)
        {
            // Cached units are sorted by slot and consumed in step with the slots. With three
            // slots and cached units in slots 0 and 2, slot 0 gets the first unit, slot 1 gets ID
            // 0 and an empty item, and slot 2 gets the second unit.
            if (sharedIndex < sortedSharedUnits.Count && i == sortedSharedUnits[sharedIndex].Slot)
            {
                m_BatchSharedUnits.Add(new BatchSharedUnit(i, sortedSharedUnits[sharedIndex].UnitID));
                m_SharedUnitItems[i].Setup(sortedSharedUnits[sharedIndex], OnSharedUnitButtonClicked);
                sharedIndex++;
            }
            else
            {
                m_BatchSharedUnits.Add(new BatchSharedUnit(i, 0));
                m_SharedUnitItems[i].Setup(null, OnSharedUnitButtonClicked);
            }
        }

        m_SharedUnitPrefab.SetActive(false);
    }
    
    private void SetupShareableUnits()
    {
        m_ShareableUnitsScrollBox.Clear();

        List<Character> sortedUnits = new List<Character>(BlitzHelper.currentUser.units.Values);
        List<ShareableUnitDataSource> dataSources = new List<ShareableUnitDataSource>();
        // The comparison is reversed, so units are listed by descending displayPower, strongest
        // first.
        sortedUnits.Sort((x, y) => y.displayPower.CompareTo(x.displayPower));
        for (int i = 0; i < sortedUnits.Count; i++)
        {
            dataSources.Add(new ShareableUnitDataSource(sortedUnits[i], OnShareableUnitButtonClicked));
        }

        m_ShareableUnitsScrollBox.AddItems(dataSources, m_ShareableUnitPrefab, false);
        m_ShareableUnitsScrollBox.ApplyFilter(AvailableUnitsFilter);
        
        m_ShareableUnitPrefab.SetActive(false);
    }
    
    private bool AvailableUnitsFilter(ScrollBox2DataSource data)
    {
        ShareableUnitDataSource shareableData = data as ShareableUnitDataSource;
        if (shareableData == null)
        {
            return false;
        }
        Character character = shareableData.Unit;
        // A null or empty affinity means no affinity filter, so units of every affinity pass.
        if (!string.IsNullOrEmpty(m_FilterAffinity) && m_FilterAffinity != character.affinity)
        {
            return false;
        }
        // Units already in a slot are hidden, so one unit cannot fill two slots.
        if (m_BatchSharedUnits.Exists(match => match.UnitID == shareableData.Unit.unitID))
        {
            return false;
        }
        return true;
    }
    
    // ########## Button Callbacks ##########
    private void OnRulesButtonClicked()
    {
        if (!RulesButtonClicked)
        {
            RulesButtonClicked = true;
            var scaleTween = m_RulesButton.GetComponent<Tweening.ScaleTween>();
            if (scaleTween != null)
            {
                scaleTween.Stop();
            }
        }
    }

    private void OnSortButtonClicked(string affinity)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
        m_FilterAffinity = affinity;
        for (int i = 0; i < m_FilterButtons.Length; i++)
        {
            m_FilterButtons[i].SetGlowActive(m_FilterButtons[i].GetAffinity() == affinity);
        }
        m_ShareableUnitsScrollBox.ApplyFilter(AvailableUnitsFilter);
    }
    
    private void OnSharedUnitButtonClicked(SharedUnit sharedUnit)
    {
        if (sharedUnit == null)
        {
            // Clicked on empty item
            return;
        }
        
        int slot = sharedUnit.Slot;
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop", false);
        // Writing ID 0 frees the slot in the batch, and reapplying the filter makes that unit
        // appear in the shareable list again.
        m_BatchSharedUnits[slot] = new BatchSharedUnit(slot, 0);
        m_ShareableUnitsScrollBox.ApplyFilter(AvailableUnitsFilter);
    }
    
    private void OnShareableUnitButtonClicked(Character unit)
    {
        // When every slot is full the click is ignored and no sound plays.
        if (HasEmptySlot())
        {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup", false);
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign", false);
            // Picks the lowest-numbered empty slot. With batch unit IDs [5, 0, 0], the unit goes
            // into slot 1.
            int slot = GetFirstAvailableSlot();
            m_BatchSharedUnits[slot] = new BatchSharedUnit(slot, unit.unitID);
            SharedUnit sharedUnit = SharedUnit.FromLocalUnit(unit.unitID, m_UserType, slot);
            m_SharedUnitItems[slot].Setup(sharedUnit, OnSharedUnitButtonClicked);
            m_ShareableUnitsScrollBox.ApplyFilter(AvailableUnitsFilter);
        }
    }
    
    private bool HasEmptySlot()
    {
        return m_BatchSharedUnits.Exists(match => match.UnitID == 0);
    }
    
    private int GetFirstAvailableSlot()
    {
        // FindIndex returns -1 when no slot is empty, so callers check HasEmptySlot first.
        return m_BatchSharedUnits.FindIndex(match => match.UnitID == 0);
    }
}
