/*
 * Runs the hero picker shown before a tower floor battle, where the player fills up to six slots
 * with owned or borrowed heroes. SetUpTowerBattle stores the floor and its restrictions, then
 * SetUp clears the slots, shows enemy power, sets up restricted and free slots, builds the hero
 * list, places required heroes and restores saved picks, and fills the reward row. Slot contents
 * live in m_SelectedUnits as unit IDs with INVALID_ID for empty. Each list entry's Selected flag
 * mirrors them, and ScrollBoxFilter hides selected entries. Heroes reach slots by tap, by drag
 * (polled each frame in Update) or through the borrowing menu. Fight and Back save the picks of
 * unrestricted slots.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DB;
using Core;

public partial class subMenu_TowerHeroPicker : SubMenu, IGameMenu
{
    /// <summary>
    /// Fixed limits shared by every instance. MIN_UNITS is the number of filled slots that enables
    /// Fight, and the slot loops assume six slots, matching MAX_SELECTABLE_UNITS.
    /// </summary>
    static subMenu_TowerHeroPicker()
    {
        INVALID_ID = -1;
        MIN_UNITS = 1;
        MAX_UNITS = 6;						
        MAX_SELECTABLE_UNITS = 6;			
        CANTFIGHTTOOLTIP = "TowerHeroPicker_NotEnoughHeroes";
        REMEMBER_SELECTED_TOWER_UNIT_KEY = "TowerUnitIDInSlot{0}";
    }

    /// <summary>
    /// The per-slot arrays are sized to MAX_SELECTABLE_UNITS and are indexed together with
    /// m_PlayerUnits. Loops run over one array's length and index the other, so both must hold the
    /// same number of slots.
    /// </summary>
    public subMenu_TowerHeroPicker() 
    {
        // A new int array starts at zero rather than INVALID_ID. SetUp fills it with INVALID_ID
        // before any slot is read.
        m_SelectedUnits = new int[MAX_SELECTABLE_UNITS];
        m_HeroPanelData = new List<MapHeroPanelData>();
        // A value of -1 means no hero from the list is being dragged. Update only moves the
        // floating tile while this is 0 or more.
        m_DraggingUnitIndex = -1;
        m_InitialTouchPosition = Vector3.zero;
        m_restrictions = new List<CharacterRestriction>();
        // A value of -1 means no borrow is pending. BorrowHero sets it, and OnBorrowUnit reads it
        // and resets it.
        m_BorrowingSlotIndex = -1;
        m_AffinityFilter = Str.EMPTY;
        m_IsPersistentSelection = new bool[MAX_SELECTABLE_UNITS];
    }

    /// <summary>
    /// Sets the same top-bar visibility that SetUp applies at the end of every setup.
    /// </summary>
    public override void ChangeTopConfig()
    {
        VillageManager.Instance.SetTopVisible(
            false,  // goldvisible
            true,   // diamondvisible
            true,   // bcvisible
            true,   // statusvisible
            true,   // primarycurrencyvisible
            true,   // secondarycurrencyvisible
            true,   // tertiaryCurrencyvisible
            false,  // whyAreTheseFourParamsNotShowingHelpsvisible = false,
            false,  // dailyevent...visible
            false,  // voucher_visible
            ReadoutEvent.ReadoutCategory.defaulted     // defaultEventCategory
        );
    }

    /// <summary>
    /// The restrictions are copied before SetUp runs, because SetUpRestrictedSlots reads
    /// m_restrictions to lay out the slots. The floor label is one-based, so an m_Index of 0 shows
    /// as floor 1.
    /// </summary>
    public void SetUpTowerBattle(GSTowerFloor towerFloor, Action fightPressed, Action backPressed)
    {
        m_Floor = towerFloor;
        // Enemy teams are keyed per wave. The number of keys later selects the enemy power
        // multiplier in SetPowerText.
        Dictionary<int, List<Character>> enemy_team = GSBattleEnemy.GetBattleEnemies(towerFloor.m_BattleID);
        
        // Clearing first keeps restrictions from a previous floor out of this floor's slot layout.
        m_restrictions.Clear();
        m_restrictions.AddRange(towerFloor.m_Restrictions);

        LocUtil.LocalizeAndAssignText(m_FloorText, "TXT_SCRIPTS_DraftDungeon_FloorNumber", towerFloor.m_Index + 1);
        SetUp(enemy_team, fightPressed, backPressed, towerFloor.m_BattleRewardItemMpNameID);
    }
    
    // Slot the character to their required slot
    public void SetCharacterSlot(CharacterRestriction req, int slot)
    {
        MapHeroPanel panel = m_PlayerUnits[slot];
        // The panel keeps the restriction, and every selection path reads it back through
        // GetRestriction to accept or reject a hero.
        panel.SetCharacterRestriction(req);
        switch (req.RestrictionType)
        {
            case CharacterRestrictionType.Character:
                panel.m_BorrowButton.SetActive(true);
                panel.m_BonusText.SetActive(true);
                panel.SimpleRestrictedSetUp(req, slot);
                panel.m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
                panel.m_CharacterPortrait.Desaturate(true);
                panel.m_CharacterPortrait.m_iconPlus.gameObject.SetActive(true);
                break;

            case CharacterRestrictionType.Affinity:
                panel.m_BorrowButton.SetActive(true);
                panel.m_BonusText.SetActive(true);
                panel.AffinitySetUp(req.RestrictionID, slot);
                panel.m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
                panel.m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);
                break;
        }
            
        panel.m_HeroPower.transform.parent.gameObject.SetActive(false);
        // The borrow button calls BorrowHero with this slot, so the borrowed hero returns to this
        // slot.
        panel.SetBorrowButton(BorrowHero);
        panel.Unselect();
    }

    //Setup for a slot with no character requirement (is persistent)
    public void SetCharacterSlot(int slot)
    {
        MapHeroPanel panel = m_PlayerUnits[slot];

        panel.m_BorrowButton.SetActive(false);
        panel.m_HeroPower.transform.parent.gameObject.SetActive(false);
        panel.m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
        panel.m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
        panel.m_CharacterPortrait.m_iconPlus.gameObject.SetActive(true);
        panel.Unselect();
    }

    /// <summary>
    /// Builds the hero list, places heroes required by Character restrictions, then restores saved
    /// picks. The m_Init guard skips a second build, but SetUp, ClearHeroPanels and ButtonClearSlot
    /// reset it to false, so the next setup rebuilds the list.
    /// </summary>
    public void InitHeroes()
    {
        if (m_Init)
        {
            return;
        }
        m_Init = true;//really only useful if this menu was cached, all real uses are previous code to reset

        // Empties the list data and the scroll box so heroes from a previous build are not added
        // twice.
        ClearHeroPanels();
        int i;
        // Unlocked slots let Update start dragging a hero out of them.
        for (i = 0; i < m_PlayerUnits.Length; i++)
        {
            m_PlayerUnits[i].isLocked = false;
        }

        int panelCount = 0;
        // The heroes are sorted weakest first, and the loop below walks backwards so the list
        // shows the strongest first. For powers 100, 300 and 200, the entries become index 0 for
        // 300, 1 for 200 and 2 for 100. panelCount matches each entry's position in
        // m_HeroPanelData, and callbacks pass that position back as unitIndex.
        List<Character> heroes_sorted = BlitzHelper.currentUser.units.Values.OrderBy(
            x => x.displayPower).ToList();

        m_HeroPanelData = new List<MapHeroPanelData>();

        for (int j = heroes_sorted.Count - 1; j >= 0; j--)
        {
            MapHeroPanelData mapHeroPanelData = new MapHeroPanelData(panelCount, heroes_sorted[j], ButtonUnitSelected,
                UnitDragStartEvent, UnitHoldEvent);
            mapHeroPanelData.SetupType = MapHeroPanelData.SetupFunction.Advanced;
            m_HeroPanelData.Add(mapHeroPanelData);
            panelCount++;
        }
        ApplyFilter();
        m_ScrollBox.AddItems(m_HeroPanelData, m_UnitPanelPrefab.gameObject, false);

        //Place the owned heroes that a slot's character restriction asks for
        for (i = 0; i < m_PlayerUnits.Length; i++)
        {
            // Looks for an owned hero whose id equals the slot panel's m_CharacterID. If the hero
            // is not owned the index is -1, and the slot stays empty with its borrow button.
            int heroIndex = m_HeroPanelData.FindIndex(match => match.Character.id == m_PlayerUnits[i].m_CharacterID);
            if (heroIndex != -1)
            {
                Character hero = m_HeroPanelData[heroIndex].Character;
                // Skips a hero that is already in a slot, so one hero is never placed twice.
                if (!m_SelectedUnits.Contains(hero.unitID)){
                    // SetRestrictedUnitSlot scans from the last slot down and puts the hero into
                    // the first empty slot that accepts it.
                    SetRestrictedUnitSlot(hero, heroIndex);
                }
            }
        }
        
        // Saved picks are restored after the required heroes, so they only go into slots that are
        // still empty.
        SetRemeberedUnits();
        UpdateCount();
    }

    /// <summary>
    /// Works in two passes over the saved slot entries. The first pass deletes any saved ID that
    /// repeats an earlier slot or is already in a slot. For example, slots 0 and 1 both saved as 42
    /// lose the entry for slot 1. The second pass reads the saved values again and loads each hero
    /// back into the slot it was saved from.
    /// </summary>
    private void SetRemeberedUnits()
    {
        List<int> rememberedUnits = new List<int>();
        int rememberSlotIndex, rememberedUnitID;
        for (rememberSlotIndex = 0; rememberSlotIndex < m_SelectedUnits.Length; rememberSlotIndex++)
        {
            // Slots with no saved hero come back as INVALID_ID and are skipped.
            rememberedUnitID = GameUtil.GetHeroPickerSavedUnit(6, rememberSlotIndex, Str.EMPTY);
            if (rememberedUnitID == INVALID_ID)
            {
                continue;
            }
            if (!rememberedUnits.Contains(rememberedUnitID) && !m_SelectedUnits.Contains(rememberedUnitID))
            {//if unique to the slots and it doesn't exist in the currently selected units
                rememberedUnits.Add(rememberedUnitID);
            }
            else
            {//shouldn't happen, but if there's already one in this toSpawn, will cause a lot of hurt, so remove it before it happens
                Debug.LogWarningFormat("Found a duplicate remembered Unit ID: {0}. Unsetting it PlayerPrefs", rememberedUnitID);
                GameUtil.DeleteHeroPickerSavedUnit(6, rememberSlotIndex, Str.EMPTY);
            }
        }

        bool restrictionConditionMet = true;

        for (int rememberSlotIndex2 = 0; rememberSlotIndex2 < m_SelectedUnits.Length; rememberSlotIndex2++)
        {
            int realRememberedUnitID = GameUtil.GetHeroPickerSavedUnit(6, rememberSlotIndex2, Str.EMPTY);
            if (realRememberedUnitID == INVALID_ID)
            {
                Debug.Log("InitHeroes()::heroesInSideQuests.Contains(rememberedUnitID) = "
                     + realRememberedUnitID + " continue");
                continue;
            }

            Debug.Log("InitHeroes()::rememberedUnitID = " + realRememberedUnitID);
            // A saved hero that is not in the list gets -1 and is skipped. This covers a hero no
            // longer owned, or a borrowed one, since the list only holds owned heroes.
            int unitIndex = GetHeroPanelIndex(realRememberedUnitID);
            Debug.Log("unitIndex array.FindIndex = " + unitIndex);
            if (unitIndex < 0)
            {
                Debug.Log("unitIndex < 0 so continue");
                continue;
            }
                
            Debug.Log("LoadUnit(" + unitIndex + ", " + rememberSlotIndex2 + ", " + realRememberedUnitID + ")");
            // A saved pick only goes back into its own slot, and only if that slot is still empty
            // after the required heroes were placed.
            if (m_SelectedUnits[rememberSlotIndex2] == INVALID_ID)
            {
                // Uses the same acceptance rule as the other selection paths. No restriction
                // accepts any hero. An Affinity restriction needs the owned hero's affinity to
                // equal RestrictionID. Otherwise a slot with a m_CharacterID needs that exact
                // hero.
                CharacterRestriction restriction = m_PlayerUnits[rememberSlotIndex2].GetRestriction();
                if (restriction == null)
                {
                    restrictionConditionMet = true;
                }
                else
                {
                    var characterId = m_PlayerUnits[rememberSlotIndex2].m_CharacterID;
                    if (restriction.RestrictionType == CharacterRestrictionType.Affinity)
                    {
                        Character character = null;
                        BlitzHelper.currentUser.units.TryGetValue(realRememberedUnitID, out character);
                        if (character != null)
                        {
                            if (character.affinity != restriction.RestrictionID)
                            {
                                restrictionConditionMet = false;
                            }
                            else
                            {
                                restrictionConditionMet = true;
                            }
                        }
                    }
                    else if (characterId != Str.EMPTY)
                    {
                        if (m_HeroPanelData[unitIndex].Character.id != characterId)
                        {
                            restrictionConditionMet = false;
                        }
                        else
                        {
                            restrictionConditionMet = true;
                        }
                    }
                }
                if (restrictionConditionMet)
                {
                    LoadUnit(unitIndex, rememberSlotIndex2, realRememberedUnitID);
                }
            }
        }
        // Turns scrolling back on, since a drag turns it off.
        UpdateUnitScrollRect();
    }

    /// <summary>
    /// Returns the picker's own array, not a copy, so its contents change as the player edits the
    /// slots.
    /// </summary>
    public int[] GetSelectedUnits()
    {
        return m_SelectedUnits;
    }

    /// <summary>
    /// Returns a list of Characters, each with borrower data, if borrowed
    /// Remember that this method is expensive, no caching here yet, so keep it in mind
    /// </summary>
    public List<Character> GetSelectedCharacters()
    {
        List<Character> result = new List<Character>();
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            if (m_SelectedUnits[i] != INVALID_ID)
            {
                result.Add(m_PlayerUnits[i].GetCharacter());
            }
        }
        return result;
    }

    /// <summary>
    /// Handles a tap on a list entry as a toggle. If the hero is already in a slot it is removed.
    /// Otherwise it goes into the first empty slot, counting up from slot 0, whose restriction
    /// accepts it. If no slot accepts it, nothing changes.
    /// </summary>
    public void ButtonUnitSelected(Character character, int unitIndex)
    {
        int selectedUnitID = m_HeroPanelData[unitIndex].GetUnitID();
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            if (m_SelectedUnits[i] == selectedUnitID)
            {
                // The slot's entry becomes INVALID_ID and the list entry is unhidden through
                // UnloadUnit.
                UnloadUnit(unitIndex, i, selectedUnitID);
                AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                UpdateUnitScrollRect();
                return;
            }
        }

        // Starts as true so the first empty slot without a restriction accepts the hero.
        bool restrictionConditionMet = true;

        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            if (m_SelectedUnits[i] == INVALID_ID)
            {
                CharacterRestriction restriction = m_PlayerUnits[i].GetRestriction();
                if (restriction == null)
                {
                    restrictionConditionMet = true;
                }
                else
                {                                        
                    var characterId = m_PlayerUnits[i].m_CharacterID;
                    if (restriction.RestrictionType == CharacterRestrictionType.Affinity)
                    {
                        Character selectedUnit = null;
                        BlitzHelper.currentUser.units.TryGetValue(selectedUnitID, out selectedUnit);
                        if (selectedUnit != null)
                        {
                            if (selectedUnit.affinity != restriction.RestrictionID)
                            {
                                restrictionConditionMet = false;
                            }
                            else
                            {
                                restrictionConditionMet = true;
                            }
                        }
                    }
                    else if (characterId != Str.EMPTY)
                    {
                        if (m_HeroPanelData[unitIndex].Character.id != characterId)
                        {
                            restrictionConditionMet = false;
                        }
                        else 
                        {
                            restrictionConditionMet = true;
                        }
                    }
                }


                // Stops at the first slot that accepts the hero, so it fills only one slot.
                if (restrictionConditionMet)
                {
                    LoadUnit(unitIndex, i, selectedUnitID);
                    AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                    AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
                    UpdateUnitScrollRect();
                    return;
                }
            }
        }        
    }

    /// <summary>
    /// Same acceptance rule as ButtonUnitSelected, but it scans from the last slot down. This
    /// matches SetUpRestrictedSlots, which gives restrictions to the highest slots first, so a
    /// required hero reaches its restricted slot before any free slot lower down.
    /// </summary>
    private void SetRestrictedUnitSlot(Character character, int unitIndex)
    {
        int selectedUnitID = m_HeroPanelData[unitIndex].GetUnitID();
        bool restrictionConditionMet = true;//default as true so units with no restriction can be set by default
        
        for (int i = m_SelectedUnits.Length - 1; i >= 0; i--)
        {
            if (m_SelectedUnits[i] == INVALID_ID)
            {
                CharacterRestriction restriction = m_PlayerUnits[i].GetRestriction();
                if (restriction == null)
                {
                    restrictionConditionMet = true;
                }
                else
                {             
                    var characterId = m_PlayerUnits[i].m_CharacterID;              
                    if (restriction.RestrictionType == CharacterRestrictionType.Affinity)
                    {
                        Character selectedUnit = null;
                        BlitzHelper.currentUser.units.TryGetValue(selectedUnitID, out selectedUnit);
                        if (selectedUnit != null)
                        {
                            if (selectedUnit.affinity != restriction.RestrictionID)
                            {
                                restrictionConditionMet = false;                                
                            }
                            else
                            {
                                restrictionConditionMet = true;                                
                            }
                        }
                    }
                    else if (characterId != Str.EMPTY)
                    {
                        if (m_HeroPanelData[unitIndex].Character.id != characterId)
                        {
                            restrictionConditionMet = false;
                        }
                        else
                        {
                            restrictionConditionMet = true;
                        }
                    }
                }

                if (restrictionConditionMet)
                {
                    LoadUnit(unitIndex, i, selectedUnitID);
                    AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                    AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
                    UpdateUnitScrollRect();
                    return;
                }                               
            }
        }
    }

    /// <summary>
    /// Works in two taps. The first tap on a filled slot whose m_Selected marker is inactive only
    /// highlights that slot and clears the highlight from the others. A tap on the highlighted slot
    /// empties it. Empty slots ignore the tap.
    /// </summary>
    public void ButtonClearSlot(int slotIndex)
    {
        if (m_SelectedUnits[slotIndex] == INVALID_ID)
            return;

        bool isSlotOnScreen = false;
        // The index is -1 when the slot's hero has no list entry, such as a borrowed hero. The
        // flag below then skips unhiding a list entry.
        int unitIndex = m_HeroPanelData.FindIndex(match => match.GetUnitID() == m_SelectedUnits[slotIndex]);
        if (unitIndex == INVALID_ID)
        {
            isSlotOnScreen = true;
        }
        if (!m_PlayerUnits[slotIndex].m_Selected.activeSelf && m_SelectedUnits[slotIndex] != INVALID_ID)
        {
            for (int i = 0; i < m_PlayerUnits.Length; i++)
            {
                m_PlayerUnits[i].Unselect();
            }
            m_PlayerUnits[slotIndex].Select();
        }
        else
        {
            AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
            // The unit ID is read before RefreshSlot resets the panel's m_UnitID to 0.
            int removedHero = m_PlayerUnits[slotIndex].GetUnitID();
            RefreshSlot(slotIndex);
            m_SelectedUnits[slotIndex] = INVALID_ID;
            m_SelectedUnitCount--;
            // Clearing m_Init lets the next InitHeroes call rebuild the list.
            m_Init = false;
            if (!isSlotOnScreen)
            {
                MapHeroPanelData mapHeroPanelData = m_HeroPanelData.Find(match => match.GetUnitID() == removedHero);
                if (mapHeroPanelData != null)
                {
                    mapHeroPanelData.SetSelected(false);
                    ApplyFilter();
                }
            }
            UpdateCount();
            // Total power is rebuilt from each remaining slot's m_Power, with each value rounded.
            // For example, 1200.4 and 850.6 give 1200 + 851 = 2051.
            int totalPower = 0;
            for (int i = 0; i < m_SelectedUnits.Length; i++)
            {
                if (m_SelectedUnits[i] != INVALID_ID)
                {
                    int characterPower = Mathf.RoundToInt(m_PlayerUnits[i].m_Power);
                    totalPower += characterPower;
                    m_SelectedUnitCount++;
                }
            }
            m_PowerText.text = totalPower.ToString();
        }
    }
    
    /// <summary>
    /// m_CanFight comes from UpdateCount, which needs at least MIN_UNITS filled slots. The picks
    /// are saved before the fight callback runs. Without a callback, a valid tap does nothing.
    /// </summary>
    public void ButtonFight()
    {
        if (m_CanFight)
        {
            if (m_fightPressed != null)
            {
                rememberUnitIDs();
                AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
                m_fightPressed();
            }
        }
        else
        {
            AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
            // With too few heroes, a tooltip is shown instead of starting the battle.
            Tooltip.Get().OpenTooltip(CANTFIGHTTOOLTIP);
        }
    }

    /// <summary>
    /// Saves the picks first, because the loop below empties every slot. Each slot goes through
    /// UnloadUnit. An index of -1 from GetHeroPanelIndex, for empty or borrowed slots, skips the
    /// list highlight.
    /// </summary>
    public void ButtonBack()
    {
        rememberUnitIDs();
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            int index = GetHeroPanelIndex(m_SelectedUnits[i]);
            UnloadUnit(index, i, m_SelectedUnits[i]);
        }
        if (m_backPressed != null)
        {
            m_backPressed();
        }
        // The picker hides itself after the back callback runs.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Saves one entry per slot. Persistent, unrestricted slots save their current unit, which may
    /// be INVALID_ID. Restricted slots always save INVALID_ID, so SetRemeberedUnits only restores
    /// picks made in free slots.
    /// </summary>
    private void rememberUnitIDs()
    {
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            if (m_IsPersistentSelection[i])
            {
                GameUtil.SetHeroPickerSavedUnit(6, i, Str.EMPTY, m_SelectedUnits[i]);
            }
            else
            {
                GameUtil.SetHeroPickerSavedUnit(6, i, Str.EMPTY, INVALID_ID);
            }            
        }
    }

    /// <summary>
    /// Opens the borrowing menu with the IDs of heroes already borrowed into slots, and with
    /// OnBorrowUnit as the callback. The slot is stored here so OnBorrowUnit knows which slot
    /// receives the borrowed hero.
    /// </summary>
    public void BorrowHero(CharacterRestriction req, int slot)
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
        VillageManager.Instance.OpenMenu<menu_UnitBorrowing>(VillageManager.MenuType.Menu_UnitBorrowing, menu =>
         {
             menu.Setup(req, BorrowedUnitData.BorrowType.Tower, BorrowedUnitData.UserType.Friend, GetBorrowedUnitIDs(), OnBorrowUnit);
         });
        m_BorrowingSlotIndex = slot;
    }

    /// <summary>
    /// Yields slot IDs above 0 that are not among the user's own units, which means the borrowed
    /// ones. INVALID_ID and 0 fail the test. Because this is an iterator, it reads m_SelectedUnits
    /// when the caller enumerates it, not when it is called.
    /// </summary>
    private IEnumerable<int> GetBorrowedUnitIDs()
    {        
        for (int j = 0; j < m_SelectedUnits.Length; j++)
        {
            if (m_SelectedUnits[j] > 0)
            {
                if (!BlitzHelper.currentUser.units.ContainsKey(m_SelectedUnits[j]))
                {
                    yield return m_SelectedUnits[j];
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Shows the filter buttons. Update closes them again on the next mouse press.
    /// </summary>
    public void ButtonOpenFilter()
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        ZoopAnimation.StartZoop(m_FliterButtonsParent, true);
    }

    public void ButtonFilterScrollBox(string property)
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
        // The chosen string is matched against hero affinity in ScrollBoxFilter. Str.EMPTY shows
        // every hero not already in a slot.
        m_AffinityFilter = property;
        m_Filter = ScrollBoxFilter;
        ApplyFilter();
    }

    /// <summary>
    /// The order matters. Slots are reset to INVALID_ID first. SetUpRestrictedSlots must run before
    /// InitHeroes, because placing required heroes and restoring picks read each slot's restriction
    /// and m_CharacterID. m_Init is cleared at the end so the next setup builds the list again.
    /// </summary>
    private void SetUp(Dictionary<int, List<Character>> enemies,  Action fightButton, Action backButton, string towerBattleRewardItemMpID, string useOnlyProperty = null)
    {
        // Filter Setup
        m_Filter = ScrollBoxFilter;

        m_fightPressed = fightButton;
        m_backPressed = backButton;

        for (int k = 0; k < m_SelectedUnits.Length; k++)
        {
            m_SelectedUnits[k] = INVALID_ID;
        }
        m_DraggableUnitTile.gameObject.SetActive(false);
        // Forces Unity's UI layout to be recalculated now, so rect sizes read during setup are
        // current.
        Canvas.ForceUpdateCanvases();

        SetPowerText(enemies);
        SetUpRestrictedSlots();
        InitHeroes();
        SetRewards(towerBattleRewardItemMpID);

        VillageManager.Instance.SetTopVisible(
            false,  // goldvisible
            true,   // diamondvisible
            true,   // bcvisible
            true,   // statusvisible
            true,   // primarycurrencyvisible
            true,   // secondarycurrencyvisible
            true,   // tertiaryCurrencyvisible
            false,  // whyAreTheseFourParamsNotShowingHelpsvisible = false,
            false,  // dailyevent...visible
            false,  // voucher_visible
            ReadoutEvent.ReadoutCategory.defaulted     // defaultEventCategory
        );

        // Input is unblocked only after the slots, list and rewards are built.
        LoadingManager.Instance.DisableInputBlocker();
        m_Init = false;
    }

    /// <summary>
    /// Rebuilds the reward row from the floor's reward ID.
    /// </summary>
    private void SetRewards(string m_BattleRewardItemMpNameID)
    {
        // Rewards left from a previous setup are removed first, so the list is filled with this
        // floor's rewards.
        for (int c = m_RewardsList.transform.childCount - 1; c >= 0; c--)
        {
            Transform oldReward = m_RewardsList.transform.GetChild(c);
            // Detaching matters because Destroy only takes effect at the end of the frame. A child
            // that is not detached would still count in childCount, and the check below would skip
            // filling the row.
            oldReward.SetParent(null, false);
            Destroy(oldReward.gameObject);
        }
        if (m_RewardsList.transform.childCount < 1)
        {            
            // Each entry in the flattened reward list becomes one reward tile showing its minimum
            // to maximum quantity.
            List<CraftingDB.QuantityChanceItem> prizes = CraftingDB.FlattenMultipurposeQC(m_BattleRewardItemMpNameID);

            // Instantiate a prefab for each item reward.
            for (int i = 0; i < prizes.Count; ++i)
            {
                listItem_PvpMainHorizontalReward reward = Instantiate(m_RewardsPrefab);                
                reward.gameObject.SetActive(true);
                reward.SetupWithQCItem(prizes[i].item, prizes[i].minQuantity, prizes[i].maxQuantity);
                reward.transform.SetParent(m_RewardsList.transform, false);
                reward.transform.localScale = Vector3.one;
                reward.transform.rotation = Quaternion.identity;
            }
        }
    }

    /// <summary>
    /// Resets the player's power to 0 and shows the enemy power. The multiplier property name ends
    /// with the wave count, so three waves read "enemy team power multiplier waves 3", and a value
    /// of 0 falls back to 1. Each enemy's power is rounded before summing. Waves of [1000.4, 999.6]
    /// and [500] give 2500, and a multiplier of 1.2 gives 3000.
    /// </summary>
    private void SetPowerText(Dictionary<int, List<Character>> enemies)
    {
        m_PowerText.text = "0";
        float multiplier = GSProperties.ByIdAsFloat("enemy team power multiplier waves " + enemies.Count);
        multiplier = multiplier != 0.0f ? multiplier : 1.0f;
        string enemyPower = Mathf.RoundToInt(enemies.Values.Sum(wave => wave.Sum(c => Mathf.RoundToInt(c.displayPower))) * multiplier).ToString();
        m_EnemyPowerText.text = enemyPower;
    }

    /// <summary>
    /// Restriction i goes to slot Length - 1 - i. With six slots and two restrictions, slots 5 and
    /// 4 are restricted and slots 0 to 3 are free and persistent. A null entry also makes a free
    /// slot.
    /// </summary>
    private void SetUpRestrictedSlots()
    {
        int i = 0;
        for (int j = m_PlayerUnits.Length - 1; j >= 0; j--)
        {
            m_PlayerUnits[j].gameObject.SetActive(true);
            if (i < m_restrictions.Count && m_restrictions[i] != null )
            {               
                SetCharacterSlot(m_restrictions[i], j);
                m_IsPersistentSelection[j] = false;                
            }
            else
            {
                SetCharacterSlot(j);
                m_IsPersistentSelection[j] = true;
            }
            i++;
        }
    }

    // Event is called when the UnitDraggingStart is called
    private void UnitDragStartEvent(Character character, int unitIndex)
    {
        m_HeroPanelData[unitIndex].SetSelected(true);
        ApplyFilter();
        m_ScrollBox.scrollRect.enabled = false;
        m_DraggableUnitTile.InitializeStaticCharacter(character);
        ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, true);
        m_DraggingUnitIndex = unitIndex;
        AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
        Update();
    }

    /// <summary>
    /// Event is called when the UnitHoldEvent is called
    /// </summary>
    /// <param name="character"></param>
    /// <param name="unitIndex"></param>
    private void UnitHoldEvent(Character character, int unitIndex)
    {
        if (character != null)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, menu => menu.Setup(character));
        }
    }

    /// <summary>
    /// Clears m_Init so InitHeroes will run again, and empties both the data list and the scroll
    /// box when the list exists.
    /// </summary>
    private void ClearHeroPanels()
    {
        m_Init = false;

        if (m_HeroPanelData == null) return;

        m_HeroPanelData.Clear();
        m_ScrollBox.Clear();
    }

    // Apply and filter for the scroll rect
    private void ApplyFilter()
    {
        if (m_Filter != null)
        {
            m_ScrollBox.ApplyFilter(m_Filter);
        }
    }

    // Checks if the data is not selected before displaying
    private bool ScrollBoxFilter(ScrollBox2DataSource dataSource)
    {
        MapHeroPanelData data = dataSource as MapHeroPanelData;
        if (data == null)
        {
            return false;
        }
        else
        {
            if (m_AffinityFilter == Str.EMPTY)
            {
                return !data.Selected;
            } 
            Character character = BlitzHelper.currentUser.units[data.GetUnitID()];
            if (character == null)
            {
                return false;
            }
            else
            {
                return character.affinity == m_AffinityFilter && !data.Selected;
            }
        }
    }

    /// <summary>
    /// Enables Fight once at least MIN_UNITS slots are filled, and greys the start button while it
    /// is disabled.
    /// </summary>
    private void UpdateCount()
    {
        m_CanFight = CountValidUnits() >= MIN_UNITS;
        m_StartGameButton.GetComponent<UIDesaturater>().SetGreyscaled(!m_CanFight);
    }

    private int CountValidUnits()
    {
        int count = 0;
        for (int i = 0; i < m_PlayerUnits.Length; i++)
        {
            if (m_SelectedUnits[i] != INVALID_ID)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Empties the slot and unhides the hero's list entry. A negative unitIndex, for a hero with no
    /// list entry, skips the unhide. The slot panel's look is left as it is.
    /// </summary>
    private void UnloadUnit(int unitIndex, int selectionIndex, int unitId)
    {
        m_SelectedUnits[selectionIndex] = INVALID_ID;

        // Return the highlight back to the panel
        if (unitIndex >= 0)
        {
            m_HeroPanelData[unitIndex].SetSelected(false);
        }

        ApplyFilter();

        UpdateCount();
    }

    private void UpdateUnitScrollRect()
    {
        m_ScrollBox.scrollRect.enabled = true;
    }

    /// <summary>
    /// Writes the unit into the slot, then redraws every filled slot and adds up their rounded
    /// power. Owned heroes are drawn from the user's units. A slot holding another hero, such as a
    /// borrowed one, is redrawn from the Character its panel already holds. unitIndex must point at
    /// a list entry, because that entry is marked selected at the end.
    /// </summary>
    private void LoadUnit(int unitIndex, int selectionIndex, int unitId)
    {
        m_SelectedUnits[selectionIndex] = unitId;
        int totalPower = 0;
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            //add all loaded character's power
            if (m_SelectedUnits[i] != INVALID_ID)
            {
                if (BlitzHelper.currentUser.units.ContainsKey(m_SelectedUnits[i]))
                {
                    int characterPower = Mathf.RoundToInt(BlitzHelper.currentUser.units[m_SelectedUnits[i]].displayPower);
                    m_PlayerUnits[i].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
                    m_PlayerUnits[i].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);
                    m_PlayerUnits[i].AdvancedSetUp(i, BlitzHelper.currentUser.units[m_SelectedUnits[i]], null, null, OnUnitHold);
                    m_PlayerUnits[i].m_CharacterPortrait.Desaturate(false);
                    m_PlayerUnits[i].m_HeroPower.transform.parent.gameObject.SetActive(true);
                    m_PlayerUnits[i].Unselect();
                    m_PlayerUnits[i].m_HeroPower.text = characterPower.ToString();
                    totalPower += characterPower;
                    m_SelectedUnitCount++;
                }
                else
                {
                    Character character = m_PlayerUnits[i].GetCharacter();
                    int characterPower = Mathf.RoundToInt(character.displayPower);
                    m_PlayerUnits[i].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
                    m_PlayerUnits[i].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);
                    m_PlayerUnits[i].AdvancedSetUp(i, character, null, null, OnUnitHold);
                    m_PlayerUnits[i].m_CharacterPortrait.Desaturate(false);
                    m_PlayerUnits[i].m_HeroPower.transform.parent.gameObject.SetActive(true);
                    m_PlayerUnits[i].Unselect();
                    m_PlayerUnits[i].m_HeroPower.text = characterPower.ToString();
                    totalPower += characterPower;
                    m_SelectedUnitCount++;
                }
            }
        }

        // Update power text
        m_PowerText.text = totalPower.ToString();

        // Highlight the unit panel
        m_HeroPanelData[unitIndex].SetSelected(true);

        ApplyFilter();

        UpdateCount();
    }

    /// <summary>
    /// Puts a borrowed hero into a slot. Any owned hero that was in that slot is unmarked first, so
    /// it reappears in the list. Owned slots are redrawn, and the target slot is built from the
    /// SharedUnit.
    /// </summary>
    private void LoadBorrowedUnit(int selectionIndex, SharedUnit borrowedUnit)
    {
        MapHeroPanelData removedHero = m_HeroPanelData.FirstOrDefault(x => x.Character.unitID == m_SelectedUnits[selectionIndex]);
        if (removedHero != null)
        {
            removedHero.SetSelected(false);
        }

        m_SelectedUnits[selectionIndex] = borrowedUnit.UnitID;
        int totalPower = 0;
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {            
            if (m_SelectedUnits[i] != INVALID_ID)
            {
                if (BlitzHelper.currentUser.units.ContainsKey(m_SelectedUnits[i]))
                {
                    int characterPower = Mathf.RoundToInt(BlitzHelper.currentUser.units[m_SelectedUnits[i]].displayPower);
                    m_PlayerUnits[i].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
                    m_PlayerUnits[i].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);
                    m_PlayerUnits[i].m_CharacterPortrait.Desaturate(false);
                    m_PlayerUnits[i].AdvancedSetUp(i, BlitzHelper.currentUser.units[m_SelectedUnits[i]], null, null, OnUnitHold);
                    m_PlayerUnits[i].m_HeroPower.transform.parent.gameObject.SetActive(true);
                    m_PlayerUnits[i].Unselect();
                    m_PlayerUnits[i].m_HeroPower.text = characterPower.ToString();
                    totalPower += characterPower;
                    m_SelectedUnitCount++;
                }
                else if (i == selectionIndex)
                {                    
                    int characterPower = Mathf.RoundToInt(borrowedUnit.ToCharacter().displayPower);
                    m_PlayerUnits[i].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
                    m_PlayerUnits[i].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);
                    m_PlayerUnits[i].m_CharacterPortrait.Desaturate(false);
                    Character borrowedCharacter = borrowedUnit.ToCharacter();
                    // Setting m_Owner on the borrowed Character is what GetSelectedCharacters
                    // later returns for this slot.
                    borrowedCharacter.m_Owner = borrowedUnit.UserID;
                    m_PlayerUnits[i].AdvancedSetUp(i, borrowedCharacter, null, null, OnUnitHold);
                    m_PlayerUnits[i].m_HeroPower.transform.parent.gameObject.SetActive(true);
                    m_PlayerUnits[i].Unselect();
                    m_PlayerUnits[i].m_HeroPower.text = characterPower.ToString();
                    totalPower += characterPower;
                    m_SelectedUnitCount++;
                }
            }
        }
        // Update power text
        m_PowerText.text = totalPower.ToString();

        ApplyFilter();

        UpdateCount();
    }

    /// <summary>
    /// Runs three jobs each frame. It watches for a press on a slot to drag its hero out. It moves
    /// the floating tile during a drag and drops it on release. It shows the scroll edge gradients.
    /// </summary>
    private void Update()
    {        
        // If the mouse is down update dragging timer
        if (Input.GetMouseButtonDown(0))
        {
            for (int i = 0; i < m_PlayerUnits.Length; i++)
            {
                Rect r = Util.ScreenRectForRectTransform(m_PlayerUnits[i].transform as RectTransform);
                if (r.Contains(Input.mousePosition))
                {
                    m_InTouch = true;
                    m_TouchedWindowIndex = i;
                    m_InitialTouchPosition = Input.mousePosition;
                    break;
                }
            }
            ZoopAnimation.StartZoop(m_FliterButtonsParent, false);
        }

        if (m_InTouch)
        {
            if (!Input.GetMouseButton(0))
            {
                m_InTouch = false;
            }
            else
            {
                // Once the touch moves away or leaves this window, start dragging its unit
                if (Vector3.Distance(Input.mousePosition, m_InitialTouchPosition) > Screen.width * 0.01f
                    || !Util.ScreenRectForRectTransform(m_PlayerUnits[m_TouchedWindowIndex].transform as RectTransform).Contains(Input.mousePosition))
                {
                    // Locked slots never start a drag.
                    if ( !m_PlayerUnits[m_TouchedWindowIndex].isLocked )
                    {
                        OnWindowDrag(m_TouchedWindowIndex);
                    }
                }
            }
        }

        // We are dragging an unit
        if (m_DraggingUnitIndex >= 0)
        {
            var safeZone = SafeZoneManager.Instance.GetSafeZoneFromCalculation();
            Vector2 position = m_DraggableUnitTile.GetRectTransform().anchoredPosition;
            // Converts pointer pixels to canvas units by dividing by the canvas scale, then
            // subtracts the safe zone's left inset so the tile stays under the pointer on screens
            // with notches.
            Vector2 pos = Input.mousePosition / Util.GetCanvasScale(m_DraggableUnitTile.GetRectTransform());
            pos.x -= safeZone.left;
            position = pos;
            m_DraggableUnitTile.GetRectTransform().anchoredPosition = position;
            
            // Drop the unit the mouse is released
            if (!Input.GetMouseButton(0))
            {
                UnitDroppedEvent();
            }

            // If we are dragging disable selecting units since it blocks the drag motion
            m_Dragging = true;
            for (int i = 0; i < m_PlayerUnits.Length; i++)
            {
                m_PlayerUnits[i].Unselect();
                m_PlayerUnits[i].SetDragging(m_Dragging);
            }
        }
        else
        {
            m_Dragging = false;
            for (int i = 0; i < m_PlayerUnits.Length; i++)
            {
                m_PlayerUnits[i].SetDragging(m_Dragging);
            }
        }

        //Display or hide the left and right gradients if the scrollbox can move or not
        if (m_ScrollBox.scrollRect != null){
            Rect viewportRect = m_ScrollBox.scrollRect.viewport.rect;
             
            // Both gradients are hidden when the content fits in the viewport. Otherwise the left
            // one shows once the list has scrolled away from the start, and the right one shows
            // until it reaches the end, within an epsilon.
            if ( viewportRect.width > m_ScrollBox.scrollRect.content.rect.width) {
                m_LeftEdgeGradient.gameObject.SetActive(false);
                m_RightEdgeGradient.gameObject.SetActive(false);
            } else {
                m_LeftEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x > Util.SUPER_LOW_PRECISION_EPSILON);
                m_RightEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x < (1.0f - Util.SUPER_LOW_PRECISION_EPSILON));    
            }            
        }
    }

    // Holding a slotted unit ends the touch on its window
    private void OnUnitHold(Character character, int index)
    {        
        m_InTouch = false;
    }

    /// <summary>
    /// Turns a slot's hero into a list drag. ButtonClearSlot only empties a slot whose m_Selected
    /// marker is active, and the Select call comes first on this path. A hero with no list entry,
    /// such as a borrowed one, is only cleared and not dragged.
    /// </summary>
    private void OnWindowDrag(int slotIndex)
    {
        if (m_SelectedUnits[slotIndex] == INVALID_ID)
            return;

        bool isSlotOnScreen = false;
        int unitIndex = m_HeroPanelData.FindIndex(match => match.GetUnitID() == m_SelectedUnits[slotIndex]);
        if (unitIndex == INVALID_ID)
        {
            isSlotOnScreen = true;
        }

        AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
        // The ID is kept because ButtonClearSlot overwrites the slot with INVALID_ID.
        int selecteddUnitID = m_SelectedUnits[slotIndex];
        m_PlayerUnits[slotIndex].Select();
        m_PlayerUnits[slotIndex].InvalidateCharacter();        
        ButtonClearSlot(slotIndex);

        if (!isSlotOnScreen)
        {
            UnloadUnit(unitIndex, slotIndex, selecteddUnitID);
            Character c = BlitzHelper.currentUser.units[selecteddUnitID];
            // Marks the list entry selected again and shows the floating tile, so the hero keeps
            // following the pointer.
            UnitDragStartEvent(c, unitIndex);
        }
    }

    // We dropped where the user clicked
    private void UnitDroppedEvent()
    {
        // If we dropped on top of a character panel then set that index
        int slotIndex = Array.FindIndex(m_PlayerUnits, x => Util.ScreenRectForRectTransform(x.transform as RectTransform).Contains(Input.mousePosition));
        if (slotIndex != INVALID_ID)
        {
            CharacterRestriction restriction = m_PlayerUnits[slotIndex].GetRestriction();
            if (restriction != null)
            {
                var characterId = m_PlayerUnits[slotIndex].m_CharacterID;
                if (restriction.RestrictionType == CharacterRestrictionType.Affinity)
                {
                    Character character = null;
                    BlitzHelper.currentUser.units.TryGetValue(m_HeroPanelData[m_DraggingUnitIndex].GetUnitID(), out character);
                    if (character != null)
                    {
                        if (character.affinity != restriction.RestrictionID)
                        {
                            slotIndex = INVALID_ID;
                        }
                    }
                }
                else if (characterId != Str.EMPTY)
                {
                    if (m_HeroPanelData[m_DraggingUnitIndex].Character.id != characterId)
                    {
                        slotIndex = INVALID_ID;
                    }
                }
            }
            
            if (slotIndex >= MAX_SELECTABLE_UNITS)
            {
                slotIndex = INVALID_ID;
            }
        }

        if (slotIndex >= 0)
        {
            // A hero already in the target slot is unloaded first, so it reappears in the list
            // before the dragged hero takes its place.
            if (m_SelectedUnits[slotIndex] != INVALID_ID)
            { // unload the unit already in this slot
                int index = m_HeroPanelData.FindIndex(match => match.GetUnitID() == m_SelectedUnits[slotIndex]);
                UnloadUnit(index, slotIndex, m_SelectedUnits[slotIndex]);
            }
            LoadUnit(m_DraggingUnitIndex, slotIndex, m_HeroPanelData[m_DraggingUnitIndex].GetUnitID());
            AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
            AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
        }
        else
        { // bring back into view if removed to begin with
            // When the drop misses or is rejected, the dragged hero goes back into the list.
            m_HeroPanelData[m_DraggingUnitIndex].SetSelected(false);
            ApplyFilter();
            AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
        }

        // The tile is always hidden and the drag index reset, so Update stops moving the tile.
        ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, false);        
        m_DraggingUnitIndex = INVALID_ID;

        UpdateUnitScrollRect();
    }

    /// <summary>
    /// Returns an emptied slot to its starting look, based on its restriction. With no restriction
    /// it becomes the plain empty slot with a plus icon. In every case the power readout is hidden
    /// and the panel's m_UnitID is set to 0.
    /// </summary>
    private void RefreshSlot(int slotIndex)
    {
        CharacterRestriction restriction = m_PlayerUnits[slotIndex].GetRestriction();
        if (restriction != null)
        {
            switch (restriction.RestrictionType)
            {
                case CharacterRestrictionType.Character:
                    m_PlayerUnits[slotIndex].m_BorrowButton.SetActive(true);
                    m_PlayerUnits[slotIndex].m_BonusText.SetActive(true);
                    m_PlayerUnits[slotIndex].SimpleRestrictedSetUp(restriction, slotIndex);
                    m_PlayerUnits[slotIndex].m_CharacterPortrait.Desaturate(true);
                    m_PlayerUnits[slotIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
                    m_PlayerUnits[slotIndex].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(true);
                    break;

                case CharacterRestrictionType.Affinity:
                    m_PlayerUnits[slotIndex].m_BorrowButton.SetActive(true);
                    m_PlayerUnits[slotIndex].m_BonusText.SetActive(true);
                    m_PlayerUnits[slotIndex].AffinitySetUp(restriction.RestrictionID, slotIndex);
                    m_PlayerUnits[slotIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
                    break;
            }

            m_PlayerUnits[slotIndex].m_HeroPower.transform.parent.gameObject.SetActive(false);
            m_PlayerUnits[slotIndex].Unselect();
            m_PlayerUnits[slotIndex].m_UnitID = 0;
        }
        else
        {
            m_PlayerUnits[slotIndex].RequiredTextEnable(false);
            m_PlayerUnits[slotIndex].m_BorrowButton.SetActive(false);
            m_PlayerUnits[slotIndex].m_BonusText.SetActive(false);
            m_PlayerUnits[slotIndex].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
            m_PlayerUnits[slotIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
            m_PlayerUnits[slotIndex].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(true);
            m_PlayerUnits[slotIndex].m_HeroPower.transform.parent.gameObject.SetActive(false);
            m_PlayerUnits[slotIndex].Unselect();
            m_PlayerUnits[slotIndex].m_UnitID = 0;
        }        
    }

    /// <summary>
    /// A linear search that returns -1, the same value as INVALID_ID, when no entry has that unit
    /// ID. Callers can pass the result straight to UnloadUnit, which skips negative indexes.
    /// </summary>
    private int GetHeroPanelIndex(int id) 
    {
        for ( int i = 0; i < m_HeroPanelData.Count; i++) {
            if ( m_HeroPanelData[i].GetUnitID() == id) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// The callback from the borrowing menu. It loads the unit into the slot stored by BorrowHero,
    /// then clears the pending slot.
    /// </summary>
    private void OnBorrowUnit(SharedUnit unit)
    {                
        LoadBorrowedUnit(m_BorrowingSlotIndex, unit);
        m_BorrowingSlotIndex = INVALID_ID;
    }

    /// <summary>
    /// Closes the borrowing menu when the picker is disabled, so that menu doesn't stay open after
    /// the picker is gone.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        menu_UnitBorrowing menu = VillageManager.TryGetMenu<menu_UnitBorrowing>();
        if (menu != null)
        {
            menu.CloseMenu();
        }
    }
}
