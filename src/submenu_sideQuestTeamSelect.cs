/*
 * Runs the team picker for a side quest: a scrolling list of the player's heroes above a row of
 * slots, m_PlayerUnits, with m_SelectedUnits holding the unit ID placed in each slot or INVALID_ID
 * when it is empty. Initialize must run first; it resets the slots, sets up their requirements and
 * then calls InitHeroes, which builds the list data and tags heroes already busy on active side
 * quests. Heroes reach a slot by a tap (ButtonUnitSelected) or by a drag (UnitDragStartEvent, then
 * Update moves the tile, then UnitDroppedEvent), and leave it by ButtonClearSlot, OnWindowDrag or
 * ClearSelectedUnits. Every load or unload flips the hero's Selected flag, which hides or shows it
 * in the list through the active filter, and calls UpdateCount to gate the start button. LoadUnit
 * and ButtonClearSlot also recompute the team power and success rate.
 */
using DB;
using I2.Loc;
using ServerObjects;
using Core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class submenu_sideQuestTeamSelect : SubMenu {
    /// <summary>
    /// Marks an empty entry in m_SelectedUnits. It is also compared with Array.FindIndex results,
    /// where -1 means that no slot matched.
    /// </summary>
    public static int INVALID_ID = -1;
    /// <summary>
    /// Fewest heroes that must be placed before UpdateCount enables the start button.
    /// </summary>
    private static int MIN_UNITS = 1;
    private static int MAX_UNITS = 6;
    /// <summary>
    /// Size of m_SelectedUnits. Entry i of that array belongs to slot m_PlayerUnits[i].
    /// </summary>
    private static int MAX_SELECTABLE_UNITS = 6;

    /// <summary>
    /// The selection array starts filled with 0 rather than INVALID_ID, and Initialize resets every
    /// entry to INVALID_ID before the slots are used.
    /// </summary>
    public submenu_sideQuestTeamSelect() {
        m_SelectedUnits = new int[MAX_SELECTABLE_UNITS];
        m_HeroPanels = new MapHeroPanel[0];
        m_HeroPanelData = new List<MapHeroPanelData>();
        // -1 means no hero is being dragged. Update only moves the tile while this is 0 or more.
        m_DraggingUnitIndex = -1;
        m_InitialTouchPosition = Vector3.zero;
    }

    public MapHeroPanel[] GetHeroPanels() {
        return m_HeroPanels;
    }

    public bool IsInitialized() {
        return m_Init;
    }

    /// <summary>
    /// The first tap on a filled slot that is not highlighted only highlights it and unhighlights
    /// the others. A tap on a slot whose m_Selected highlight is active empties it: the slot shows
    /// its empty look again, the hero returns to the list, and the power and success rate are
    /// recomputed.
    /// </summary>
    public void ButtonClearSlot(int slotIndex) {
        if (m_SelectedUnits[slotIndex] == INVALID_ID)  {
            return;
        }

        // The panel data is found by unit ID rather than by slot index, because m_HeroPanelData
        // follows the list order, strongest first, not the slot order.
        int heroIndex = m_HeroPanelData.FindIndex((MapHeroPanelData match) => match.GetUnitID() == m_SelectedUnits[slotIndex]);
        if (heroIndex == -1) {
            Debug.LogError(string.Format("MapHeroPicker.ButtonClearSlot: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", m_SelectedUnits[slotIndex]));
            return;
        }

        if (m_PlayerUnits[slotIndex].m_Selected.activeSelf == false && m_SelectedUnits[slotIndex] != INVALID_ID) {
            for (int i = 0; i < m_PlayerUnits.Length; i++) {
                m_PlayerUnits[i].Unselect();
            }
            m_PlayerUnits[slotIndex].Select();
        } else {
            AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
            RefreshSlot(slotIndex);
            m_SelectedUnits[slotIndex] = INVALID_ID;
            m_SelectedUnitCount--;
            // With m_Init false, a later InitHeroes call rebuilds the list instead of returning at
            // its guard.
            m_Init = false;

            // Matches the panel by the unit ID that was stored in the slot.
            MapHeroPanelData data = m_HeroPanelData[heroIndex];
            if (data != null) {
                data.SetSelected(false);
                ApplyFilter();
            }

            UpdateCount();

            m_ScrollBox.scrollRect.horizontalNormalizedPosition = 0f;

            int powerForQuest = 0;
            // The count and the total are rebuilt by scanning every slot, so they match
            // m_SelectedUnits whatever state came before.
            m_SelectedUnitCount = 0;
            for (int i = 0; i < m_SelectedUnits.Length; ++i) {
                if (m_SelectedUnits[i] != INVALID_ID) {
                    // Each hero's power is rounded before summing, so two heroes at 10.4 give 20,
                    // not 21.
                    int power = Mathf.RoundToInt(BlitzHelper.currentUser.units[m_SelectedUnits[i]].displayPower);
                    powerForQuest += power;
                    m_SelectedUnitCount += 1;
                }
            }
            m_PowerText.text = powerForQuest.ToString();

            float requiredPowerForQuest = SideQuestDB.GetSideQuestById(currentQuest.sideQuestID).power;
            // Example: a team of 750 against a required 1000 gives 75%. A team of 1500 is capped
            // at 100%, but the gradient still receives the uncapped ratio of 1.5.
            float successRate = Mathf.Min(100, (powerForQuest / requiredPowerForQuest) * 100);
            // The cast truncates, so 99.9 shows as 99%.
            int successRateInt = (int)successRate;
            m_SuccessRateText.text = successRateInt.ToString() + "%";
            m_SuccessRateText.color = successGradient.Evaluate(powerForQuest / requiredPowerForQuest);
        }
    }

    /// <summary>
    /// Empties one slot entry and returns the hero to the list. Slot visuals, the power texts and
    /// m_SelectedUnitCount are left to the caller.
    /// </summary>
    private void UnLoadUnit(int unitIndex, int selectionIndex, int unitId) {
        m_SelectedUnits[selectionIndex] = INVALID_ID;

        Character character = BlitzHelper.currentUser.units[unitId];

        m_HeroPanelData[unitIndex].SetSelected(false);
        ApplyFilter();
        UpdateCount();
    }

    /// <summary>
    /// The start button is enabled only when at least MIN_UNITS heroes are placed and
    /// menu_SideQuests reports that the quest's required characters are present.
    /// </summary>
    private void UpdateCount() {

        // Clamping keeps the scroll position within 0..1 after the list content has changed size.
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);

        bool enabled = m_SelectedUnitCount >= MIN_UNITS;
        enabled = enabled && menu_SideQuests.HasRequiredCharactersForTeamSelect(currentQuest);

        m_StartGameButton.enabled = enabled;

        // During the intro tutorial only the button's enabled state changes; its greyscale look is
        // left alone.
        if (!IntroTutorialManager.isTutorial) {
            m_StartGameButton.GetComponent<UIDesaturater>().SetGreyscaled(!enabled);
        }
    }

    /// <summary>
    /// Turns a press-and-move on a filled slot into a drag of that hero back over the list. While
    /// tutorialLock is set, only slot 0 can be dragged from.
    /// </summary>
    void OnWindowDrag(int slotIndex) {
        if (tutorialLock && slotIndex != 0) {
            return;
        }

        if (m_SelectedUnits[slotIndex] == INVALID_ID) {
            return;
        }

        int heroIndex = m_HeroPanelData.FindIndex((MapHeroPanelData match) => match.GetUnitID() == m_SelectedUnits[slotIndex]);
        if (heroIndex == -1) {
            Debug.LogError(string.Format("MapHeroPicker.OnWindowDrag: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", m_SelectedUnits[slotIndex]));
            return;
        }

        AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");

        // The ID is saved here because ButtonClearSlot sets the slot entry to INVALID_ID.
        int unitId = m_SelectedUnits[slotIndex];
        // ButtonClearSlot empties the slot only while m_Selected is active, which is why Select
        // runs before it.
        m_PlayerUnits[slotIndex].Select();
        m_PlayerUnits[slotIndex].InvalidateCharacter();
        ButtonClearSlot(slotIndex);

        UnLoadUnit(heroIndex, slotIndex, unitId);
        Character draggedCharacter = BlitzHelper.currentUser.units[unitId];
        // UnitDragStartEvent marks the hero Selected again, so it stays hidden from the list while
        // it is carried.
        UnitDragStartEvent(draggedCharacter, heroIndex);
    }

    /// <summary>
    /// Starts carrying a hero. It hides the hero from the list and disables the scroll rect so
    /// pointer movement moves the tile rather than the list. It then shows the tile with the
    /// character and stores the panel index that UnitDroppedEvent reads. Calling Update at once
    /// places the tile under the pointer in the same frame.
    /// </summary>
    void UnitDragStartEvent(Character character, int unitIndex) {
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
    /// A long press on a list hero opens the hero info menu for that character.
    /// </summary>
    void UnitHoldEvent(Character character, int unitIndex) {
        if (character != null) {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo,
                (Menu_HeroInfo menu) => {
                    menu.Setup(character, false);
                }
            );
        }
    }

    /// <summary>
    /// Resets the power readout and hides the background whenever the menu is hidden.
    /// </summary>
    protected override void OnDisable() {
        base.OnDisable();
        m_PowerText.text = "0";
        m_Background.SetActive(false);
    }

    protected override void OnEnable() {
        base.OnEnable();
        m_Background.SetActive(true);
    }

    /// <summary>
    /// Runs every frame in four steps. A press records which slot is under the pointer. While the
    /// button is held, moving beyond the threshold, or leaving that slot, pulls its hero out unless
    /// the slot is locked. While a drag is active, the tile follows the pointer and releasing drops
    /// it. Finally, the edge gradients are updated to match the scroll position.
    /// </summary>
    void Update() {
        if (Input.GetMouseButtonDown(0)) {
            for (int i = 0; i < m_PlayerUnits.Length; i++) {
                Rect ourRect = Core.Util.ScreenRectForRectTransform(m_PlayerUnits[i].transform as RectTransform);
                if (ourRect.Contains(Input.mousePosition)) {
                    m_InTouch = true;
                    m_TouchedWindowIndex = i;
                    // The drag threshold is 1% of the screen width, so on a 1920-pixel-wide screen
                    // the pointer must move more than 19.2 pixels.
                    m_InitialTouchPosition = Input.mousePosition;
                    break;
                }
            }
        }

        if (m_InTouch) {
            if (!Input.GetMouseButton(0)) {
                m_InTouch = false;
            }
            else if (!(Vector3.Distance(Input.mousePosition, m_InitialTouchPosition) > (Screen.width * .01f))
                     && Core.Util.ScreenRectForRectTransform(m_PlayerUnits[m_TouchedWindowIndex].transform as RectTransform).Contains(Input.mousePosition)) {
                //waiting for user release; too small movement not considered as drag
            }
            else if (!m_PlayerUnits[m_TouchedWindowIndex].isLocked) {
                // m_InTouch stays true after this call. On later frames the slot is empty, so
                // OnWindowDrag returns at its INVALID_ID check.
                OnWindowDrag(m_TouchedWindowIndex);
            }
        }

        if (m_DraggingUnitIndex >= 0) {
            SafeZoneManager.SafeZone zone = SafeZoneManager.Instance.GetSafeZoneFromCalculation();
            Vector2 pos = m_DraggableUnitTile.GetRectTransform().anchoredPosition;
            // Dividing the screen position by the canvas scale converts it to canvas units. The
            // safe-zone left inset is then subtracted so the tile lines up with the pointer.
            pos = Input.mousePosition / Core.Util.GetCanvasScale(m_DraggableUnitTile.GetRectTransform());
            pos.x -= zone.left;
            m_DraggableUnitTile.GetRectTransform().anchoredPosition = pos;

            // Once the drop has run, m_DraggingUnitIndex is -1, but the rest of this block still
            // runs for the current frame.
            if (!Input.GetMouseButton(0))
                UnitDroppedEvent();

            m_Dragging = true;

            for (int i = 0; i < m_PlayerUnits.Length; ++i) {
                m_PlayerUnits[i].Unselect();
                m_PlayerUnits[i].SetDragging(m_Dragging);
            }
        }
        else {
            m_Dragging = false;
            for (int i = 0; i < m_PlayerUnits.Length; ++i) {
                m_PlayerUnits[i].SetDragging(m_Dragging);
            }
        }

        if (m_ScrollBox.scrollRect != null) {
            var viewport = m_ScrollBox.scrollRect.viewport.rect;
            // When the content is narrower than the viewport, both gradients are hidden. Otherwise
            // the left one shows once the list has scrolled away from its start, and the right one
            // shows until the list reaches its end.
            if (viewport.width > m_ScrollBox.scrollRect.content.rect.width) {
                m_LeftEdgeGradient.gameObject.SetActive(false);
                m_RightEdgeGradient.gameObject.SetActive(false);
            }
            else {
                m_LeftEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x > Core.Util.SUPER_LOW_PRECISION_EPSILON);
                m_RightEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x < 1f - Core.Util.SUPER_LOW_PRECISION_EPSILON);
            }
        }
    }

    /// <summary>
    /// Resolves a drop. It finds the slot under the pointer and rejects it if the slot's
    /// requirement fails or the slot lies beyond heroCount. On an accepted slot it swaps out any
    /// current occupant and loads the carried hero. On a rejected drop the hero goes back to the
    /// list.
    /// </summary>
    void UnitDroppedEvent() {
        // FindIndex returns -1 when no slot contains the pointer, which equals INVALID_ID.
        int slotIndex = System.Array.FindIndex(m_PlayerUnits, x => Core.Util.ScreenRectForRectTransform(x.transform as RectTransform).Contains(Input.mousePosition));

        if (slotIndex != INVALID_ID && m_PlayerUnits[slotIndex].requirement != null) {
            int classID = m_PlayerUnits[slotIndex].m_ClassID;

            // An affinity slot rejects a character whose affinity string differs; a unit ID
            // missing from the user's units passes this check. For other requirements, a class ID
            // of 0 means no class restriction.
            if (m_PlayerUnits[slotIndex].requirement.type == "affinity") {
                Character character = null;
                BlitzHelper.currentUser.units.TryGetValue(m_HeroPanelData[m_DraggingUnitIndex].GetUnitID(), out character);
                if (character != null && character.affinity != m_PlayerUnits[slotIndex].requirement.valueAsString) {
                    slotIndex = -1;
                }
            }
            else if (classID != 0 && m_HeroPanelData[m_DraggingUnitIndex].Character.classID != classID) {
                slotIndex = -1;
            }
        }

        // Slots past heroCount are inactive but still present in m_PlayerUnits, so a drop over
        // them is treated as no slot.
        if (slotIndex >= sideQuest.heroCount) {
            slotIndex = -1;
        }

        if (slotIndex >= 0) {
            // The occupant is unloaded first, which returns it to the list, and LoadUnit then
            // redraws the slot with the new hero.
            if (m_SelectedUnits[slotIndex] != INVALID_ID) {
                int heroIndex = m_HeroPanelData.FindIndex((MapHeroPanelData match) => match.GetUnitID() == m_SelectedUnits[slotIndex]);
                if (heroIndex == -1) {
                    Debug.LogError(string.Format("MapHeroPicker.UnitDroppedEvent: Cannot find index of map hero panel with id {0}.", m_SelectedUnits[slotIndex]));
                    return;
                }

                UnLoadUnit(heroIndex, slotIndex, m_SelectedUnits[slotIndex]);
            }

            LoadUnit(m_DraggingUnitIndex, slotIndex, m_HeroPanelData[m_DraggingUnitIndex].GetUnitID());
            AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
            AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
        }
        else {
            m_HeroPanelData[m_DraggingUnitIndex].SetSelected(false);
            ApplyFilter();

            // If the draggable tile was put down while outside of the team select and has already been selected, deselect it
            AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
        }

        // The tile shrinks away, the drag state ends and scrolling is re-enabled.
        ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, false);
        m_DraggingUnitIndex = -1;

        UpdateUnitScrollRect();
    }

    void UpdateUnitScrollRect() {
        m_ScrollBox.scrollRect.enabled = true;
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);
    }

    /// <summary>
    /// Stores the unit ID, then redraws every filled slot and rebuilds the count, the total power
    /// and the success rate from all slots. IDs that are not among the user's units are skipped.
    /// </summary>
    private void LoadUnit(int unitIndex, int selectionIndex, int unitId) {
        m_SelectedUnits[selectionIndex] = unitId;
        m_SelectedUnitCount = 0;

        // Update total Units power on Currency 
        int powerForQuest = 0;
        for (int i = 0; i < m_SelectedUnits.Length; ++i) {
            if (m_SelectedUnits[i] != INVALID_ID && BlitzHelper.currentUser.units.ContainsKey(m_SelectedUnits[i])) {
                int power = Mathf.RoundToInt(BlitzHelper.currentUser.units[m_SelectedUnits[i]].displayPower);
                m_PlayerUnits[i].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
                m_PlayerUnits[i].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);

                // OnUnitHold clears m_InTouch, so if the slot calls it on a hold, Update stops
                // treating that touch as a possible drag.
                m_PlayerUnits[i].AdvancedSetUp(i, BlitzHelper.currentUser.units[m_SelectedUnits[i]], null, null, OnUnitHold);
                m_PlayerUnits[i].m_HeroPower.transform.parent.gameObject.SetActive(true);
                m_PlayerUnits[i].Unselect();
                m_PlayerUnits[i].m_HeroPower.text = power.ToString();

                powerForQuest += power;
                m_SelectedUnitCount += 1;
            }
        }
        m_PowerText.text = powerForQuest.ToString();

        float requiredPowerForQuest = SideQuestDB.GetSideQuestById(currentQuest.sideQuestID).power;
        float successRate = Mathf.Min(100, (powerForQuest / requiredPowerForQuest) * 100);
        int successRateInt = (int)successRate;
        m_SuccessRateText.text = successRateInt.ToString() + "%";
        m_SuccessRateText.color = successGradient.Evaluate(powerForQuest / requiredPowerForQuest);

        m_HeroPanelData[unitIndex].SetSelected(true);
        ApplyFilter();
        UpdateCount();
    }

    /// <summary>
    /// Empties both the list data and the scroll box, and sets m_Init to false.
    /// </summary>
    void ClearHeroPanels() {
        m_Init = false;
        if (m_HeroPanelData == null) {
            return;
        }

        m_HeroPanelData.Clear();
        m_ScrollBox.Clear();
    }

    /// <summary>
    /// Per-quest setup that must run before any other interaction. It resets the selection, fills
    /// the texts, configures each slot from heroCount and the requirements, then builds the hero
    /// list.
    /// </summary>
    public void Initialize(UserSideQuest selectedUserSideQuest) {
        // This is the default filter, which hides selected heroes. ApplyTutorialFilter swaps in a
        // narrower one.
        m_Filter = ScrollBoxFilter;

        currentQuest = selectedUserSideQuest;

        for ( int i = 0; i < m_SelectedUnits.Length; ++i ) {
            m_SelectedUnits[i] = INVALID_ID;
        }

        m_DraggableUnitTile.gameObject.SetActive( false );
        
        sideQuest = SideQuestDB.GetSideQuestById( selectedUserSideQuest.sideQuestID );

        //set teh reqs to first do the most specific requirement first
        if (sideQuest != null && sideQuest.reqs != null) {
            // Sorting by type string in descending order puts "classID" requirements ahead of
            // "affinity" ones, and requirement i is then applied to slot i.
            sideQuest.reqs = sideQuest.reqs.OrderByDescending(x => x.type).ToList();
        }

        storyInfoButton.SetCustomTooltip(
            "<color=#55FFEAFF>" + sideQuest.localizedName + "</color>", 
            sideQuest.localizedDescription + " <color=#FFFF80FF>" + ScriptLocalization.TXT_SCRIPTS_SideQuests_HeroesOnQuestsCantBeUsed + "</color>");

        // Forcing a canvas update makes characterCountVisible reflect the current layout before
        // StoryTextForString reads it.
        Canvas.ForceUpdateCanvases();
        m_StoryText.text = StoryTextForString( sideQuest.localizedDescription );

        m_QuestTitleText.text = sideQuest.localizedName;
        m_SuccessRateText.color = successGradient.Evaluate(0);
        m_SuccessRateText.text = "0%";
        m_PowerText.text = "0";

        // Example: with heroCount 4 and two requirements, slots 0 and 1 are requirement slots,
        // slots 2 and 3 are open, and slots 4 and 5 are hidden.
        for ( int i = 0; i < m_PlayerUnits.Length; i++ ) {
            if ( i < sideQuest.heroCount ) {
                m_PlayerUnits[i].gameObject.SetActive(true);
                if ( sideQuest.reqs != null && sideQuest.reqs.Count > 0 && i < sideQuest.reqs.Count ) {
                    SetCharacterSlot( sideQuest.reqs[i], i);
                }
                else {
                    SetCharacterSlot(i);
                }
            }
            else {
                m_PlayerUnits[i].gameObject.SetActive(false);
            }
        }
        InitHeroes();
        LoadingManager.Instance.DisableInputBlocker ();

        m_Init = false;
    }

    /// <summary>
    /// Builds the list data in order of power, strongest first, and tags heroes that are on an
    /// active side quest. It then offers heroes matching each slot's class to ButtonUnitSelected
    /// and locks every class slot against dragging.
    /// </summary>
    public void InitHeroes() {
        if ( m_Init ) {
            return;
        }

        m_Init = true;
        ClearHeroPanels();
        
        for ( int i = 0; i < m_PlayerUnits.Length; i++ ) {
            m_PlayerUnits[i].isLocked = false;
        }
        
        int index = 0;

        // Create a list of characters that are currently on an active side quest
        var currQuests = SideQuestManager.Instance.GetCachedUserSideQuests();
        // A quest counts as active when it is not complete and its endTS is still ahead of the
        // current DB time. For example, endTS 1000 at time 1200 gives -200, so its units are not
        // treated as busy. Null quests and null unit lists add nothing.
        var heroesInSideQuests = currQuests != null ? currQuests.SelectMany(x => x == null || x.units == null || x.complete != 0 || ((x.endTS - DBTimeHelper.GetCurrentDBTimestamp()) <= 0) ? new int[0] : x.units).ToList() : new List<int>();

        // The list is sorted by ascending power and then walked backwards, so panel index 0 holds
        // the strongest hero.
        var availableHeroes = BlitzHelper.currentUser.units.Values.OrderBy(x => x.displayPower).ToList();
        m_HeroPanelData = new List<MapHeroPanelData>();
                
        for (int i = availableHeroes.Count - 1; i >= 0; --i) {
            MapHeroPanelData characterHero = new MapHeroPanelData(index, availableHeroes[i], ButtonUnitSelected, UnitDragStartEvent, UnitHoldEvent);
            characterHero.SetupType = MapHeroPanelData.SetupFunction.Advanced;

            var foundIndex = heroesInSideQuests.FindIndex(x => x == availableHeroes[i].unitID);
            if (foundIndex > -1) {
                var hero = heroesInSideQuests[foundIndex];   //cheeky to prevent capture issues
                // This search runs over every cached quest, not only the active ones, and takes
                // the first quest whose units contain the hero.
                var foundQuest = currQuests.FirstOrDefault(x => x != null && x.units != null && x.units.Contains(hero));
                if (foundQuest != null) {
                    characterHero.SetSideQuest(foundQuest);
                }
            }
            
            m_HeroPanelData.Add(characterHero);

            ++index;
        }

        ApplyFilter();

        m_ScrollBox.AddItems(m_HeroPanelData, m_UnitPanelPrefab.gameObject, false);

        // re-add previously/defaulted 
        int j = 0;
        // For each slot, the first unselected hero whose classID equals the slot's m_ClassID is
        // passed to ButtonUnitSelected. That method places the hero in the first empty allowed
        // slot, which is not necessarily slot j.
        while (j < m_PlayerUnits.Length) {
            int foundIndex = m_HeroPanelData.FindIndex((MapHeroPanelData match) => match.Character.classID == m_PlayerUnits[j].m_ClassID && !match.Selected);
            if (foundIndex != -1) {
                ButtonUnitSelected(m_HeroPanelData[foundIndex].Character, foundIndex);
            }
            j++;
        }

        // Locked slots are skipped by Update, so their heroes cannot be dragged out.
        for ( int i = 0; i < m_PlayerUnits.Length; ++i ) {
            if ( m_PlayerUnits[i].m_ClassID > 0 ) {
                m_PlayerUnits[i].isLocked = true;
            }
        }

        UpdateCount();
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = 0f;
    }

    /// <summary>
    /// Acts as a toggle. A hero already in a slot is removed from it. Otherwise the hero goes into
    /// the first empty slot below heroCount if that slot's requirement allows it. Only that first
    /// empty slot is tested: if it rejects the hero, nothing is placed, even when a later empty
    /// slot would accept it.
    /// </summary>
    public void ButtonUnitSelected(Character character, int unitIndex) {
        int unitId = m_HeroPanelData[unitIndex].GetUnitID();

        for (int i = 0; i < m_SelectedUnits.Length; i++) {
            if (m_SelectedUnits[i] == unitId) {
                UnLoadUnit(unitIndex, i, unitId);
                AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                UpdateUnitScrollRect();
                return;
            }
        }

        bool allowSelect = true;

        for (int i = 0; i < m_SelectedUnits.Length && i < sideQuest.heroCount; ++i ) {
            if ( m_SelectedUnits[i] == INVALID_ID ) {
                if ( m_PlayerUnits[i].requirement != null ) {
                    //check for class
                    int classID = m_PlayerUnits[i].m_ClassID;

                    if (m_PlayerUnits[i].requirement.type == "affinity") {
                        Character unitCharacter = null;
                        BlitzHelper.currentUser.units.TryGetValue(unitId, out unitCharacter);
                        if (unitCharacter != null && unitCharacter.affinity != m_PlayerUnits[i].requirement.valueAsString) {
                            allowSelect = false;
                        }
                    } 
                    else if (classID != 0 && m_HeroPanelData[unitIndex].Character.classID != classID) {
                        allowSelect = false;
                    }
                }

                if (allowSelect) {
                    LoadUnit(unitIndex, i, unitId);
                    AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                    AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
                    UpdateUnitScrollRect();
                }
                return;
            }
        }

        //if we got here and nothing is hit, all slots are filled
    }

    /// <summary>
    /// Builds a team greedily from heroes not busy on active quests. Each requirement first takes
    /// the strongest free hero that matches it. Then the strongest remaining heroes are added, up
    /// to slotsToFill, until the total exceeds the quest power by at least 1. Example: with 1000
    /// required and picks of 400, 500 and 300, the checks see 400 and then 900, so both extra
    /// heroes are added. At 1200 the loop stops.
    /// </summary>
    public void ButtonAutoTeam()
    {
        if (currentQuest == null)  {
            return;
        }

        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // Example: with heroCount 4 and one requirement, up to 3 heroes are picked freely.
        int slotsToFill = sideQuest.heroCount - (sideQuest.reqs != null ? sideQuest.reqs.Count : 0);

        var currQuests = SideQuestManager.Instance.GetCachedUserSideQuests();
        // Uses the same busy-hero rule as InitHeroes.
        var heroesInSideQuests = currQuests != null ? currQuests.SelectMany(x => x == null || x.units == null || x.complete != 0 || ((x.endTS - DBTimeHelper.GetCurrentDBTimestamp()) <= 0) ? new int[0] : x.units).ToList() : new List<int>();

        //List all heroes that are not on a side quest, sorted by power (strongest first).
        var filteredHeroes = BlitzHelper.currentUser.units.Values.Where(x => !heroesInSideQuests.Contains(x.unitID));
        List<Character> heroes = filteredHeroes.OrderByDescending(x => x.displayPower).ToList();
        List<Character> chosenHeroes = new List<Character>();

        //is requirement, we match the requirements immediately
        foreach ( var req in sideQuest.reqs ?? Enumerable.Empty<DB.SideQuestDB.SideQuestRequirements>() ) {
            Character c = null;
            switch (req.type) {
                case "classID":
                    var classID = req.valueAsInt;
                    if (classID > 0) {
                        c = heroes.FirstOrDefault(x => x.classID == classID);
                    }
                    else {
                        Debug.LogError("Invalid side quest classID requirement: " + req.valueAsString);
                    }
                    break;
                case "affinity":
                    var affinity = req.valueAsString;
                    c = heroes.FirstOrDefault(x => x.affinity == affinity);
                    break;
                default:
                    Debug.LogError("Unsupported side quest hero requirement type: " + req.type);
                    break;
            }
            if (c != null) {
                chosenHeroes.Add(c);
                heroes.Remove(c);
            }
            else {
                Debug.Log("Character is null and couldn't add to team");
            }
        }

        for (int i = 0; (i < slotsToFill && heroes.Count > 0); ++i) {
            float currentHeroPower = chosenHeroes.Sum(x => x.displayPower);
            float powerDelta = currentHeroPower - sideQuest.power;
            if (powerDelta >= 1) {
                break;
            }

            Character hero = heroes.FirstOrDefault();
            chosenHeroes.Add(hero);
            heroes.Remove(hero);
        }

        // The current team is emptied, and each chosen hero then goes through ButtonUnitSelected
        // in the order chosen. Requirement heroes come first and so meet the slots filled by the
        // sorted requirements.
        ClearSelectedUnits();

        foreach (Character character in chosenHeroes) {
            int heroPanelDataIndex = m_HeroPanelData.FindIndex((MapHeroPanelData match) => match.GetUnitID() == character.unitID);
            if (heroPanelDataIndex != -1) {
                ButtonUnitSelected(m_HeroPanelData[heroPanelDataIndex].Character, heroPanelDataIndex);
            }
        }
    }

    /// <summary>
    /// Empties every slot that holds a known unit. INVALID_ID entries match no panel and are
    /// skipped.
    /// </summary>
    public void ClearSelectedUnits() {
        int index = 0;
        foreach (int unitID in m_SelectedUnits) {
            int heroPanelDataIndex = m_HeroPanelData.FindIndex((MapHeroPanelData match) => match.GetUnitID() == unitID);
            if (heroPanelDataIndex != -1) {
                RefreshSlot(index);
                UnLoadUnit(heroPanelDataIndex, index, unitID);
            }
            ++index;
        }
        this.m_SuccessRateText.text = "0%";
    }

    /// <summary>
    /// Restricts the list to the given unit while that unit is unselected. This filter stays until
    /// Initialize sets the default filter again.
    /// </summary>
    public void ApplyTutorialFilter( int unitID ) {
        m_TutorialUnitID = unitID;
        m_Filter = TutorialScrollBoxFilter;
        ApplyFilter();
    }

    /// <summary>
    /// Restores a slot's empty look. A requirement slot shows its class or affinity requirement
    /// again, and a free slot shows the empty sprite and plus icon. m_UnitID is set to 0, which
    /// GetHeroIDsForQuest treats as empty.
    /// </summary>
    void RefreshSlot(int slotIndex) {
        if ( m_PlayerUnits[ slotIndex ].requirement != null ) {
            switch(m_PlayerUnits[ slotIndex ].requirement.type) {
                case "classID":
                    m_PlayerUnits[slotIndex].RequiredTextEnable(true);
                    m_PlayerUnits[ slotIndex ].SimpleSetUp(m_PlayerUnits[slotIndex].requirement.valueAsInt, 0, 0);
                    break;
                case "affinity":
                    m_PlayerUnits[slotIndex].RequiredTextEnable(true);
                    m_PlayerUnits[ slotIndex ].AffinitySetUp(m_PlayerUnits[slotIndex].requirement.valueAsString, 0);
                    break;
            }

            m_PlayerUnits[ slotIndex ].m_HeroPower.transform.parent.gameObject.SetActive(false);
            m_PlayerUnits[ slotIndex ].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
            m_PlayerUnits[ slotIndex ].Unselect();
            m_PlayerUnits[ slotIndex ].m_UnitID = 0;
        }
        else {
            m_PlayerUnits[ slotIndex ].RequiredTextEnable(false);
            m_PlayerUnits[ slotIndex ].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
            m_PlayerUnits[ slotIndex ].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
            m_PlayerUnits[ slotIndex ].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(true);
            m_PlayerUnits[ slotIndex ].m_HeroPower.transform.parent.gameObject.SetActive(false);
            m_PlayerUnits[ slotIndex ].Unselect();
            m_PlayerUnits[ slotIndex ].m_UnitID = 0;
        }
    }

    /// <summary>
    /// Collects unit IDs from the active slot panels rather than from m_SelectedUnits, and returns
    /// null when none are set.
    /// </summary>
    public List<int> GetHeroIDsForQuest() {
        List<int> returnList = new List<int>();
        foreach ( MapHeroPanel panel in m_PlayerUnits ) {
            if ( panel.gameObject.activeSelf == true && panel.GetUnitID() != 0 ) {
                returnList.Add(panel.GetUnitID());
            }
        }
        if ( returnList.Count > 0 ) {
            return returnList;
        }
        print("ERROR: No Ids for SideQuest!");
        return null;
    }

    /// <summary>
    /// Wipes the unit ID, the class ID and the requirement from every slot, including hidden ones.
    /// </summary>
    public void ClearUnitIDs() {
        foreach ( MapHeroPanel panel in m_PlayerUnits ) {
            panel.m_UnitID = 0;
            panel.m_ClassID = 0;
        }

        foreach ( MapHeroPanel panel in m_PlayerUnits ) {
            panel.requirement = null;
        }
    }

    /// <summary>
    /// Passes the current quest to the fight callback, if one is set.
    /// </summary>
    public void FightButtonClicked() {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        if (this.fightButtonCb != null) {
            this.fightButtonCb(currentQuest);
        }
    }

    /// <summary>
    /// Turns a slot into a requirement slot with the plus icon hidden. Requirement types other than
    /// "classID" and "affinity" receive only the common reset.
    /// </summary>
    public void SetCharacterSlot(DB.SideQuestDB.SideQuestRequirements req, int slot) {
        m_PlayerUnits[slot].requirement = req;

        if ( req.type == "classID" ) {
            m_PlayerUnits[slot].RequiredTextEnable(true);
            m_PlayerUnits[slot].SimpleSetUp(req.valueAsInt, 0, 0);
        }
        else if( req.type == "affinity" ) {
            m_PlayerUnits[slot].RequiredTextEnable(true);
            m_PlayerUnits[slot].AffinitySetUp(req.valueAsString, 0);
        }

        m_PlayerUnits[slot].m_HeroPower.transform.parent.gameObject.SetActive(false);
        m_PlayerUnits[slot].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
        m_PlayerUnits[slot].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);
        m_PlayerUnits[slot].Unselect();
    }

    /// <summary>
    /// Turns a slot into an open slot with the empty sprite and plus icon.
    /// </summary>
    public void SetCharacterSlot(int slot) {
        m_PlayerUnits[slot].requirement = null;
        m_PlayerUnits[slot].RequiredTextEnable(false);
        m_PlayerUnits[slot].m_HeroPower.transform.parent.gameObject.SetActive(false);
        m_PlayerUnits[slot].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
        m_PlayerUnits[slot].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
        m_PlayerUnits[slot].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(true);
        m_PlayerUnits[slot].Unselect();
    }

    /// <summary>
    /// Cuts the text at the last whitespace before the visible character limit and appends "...".
    /// Example: with a limit of 20, "The quick brown fox jumps" (length 25) has spaces at 3, 9, 15
    /// and 19, so the result is "The quick brown fox...". With no whitespace at all, the cut falls
    /// exactly at the limit; if no whitespace lies before the limit, the first whitespace is used.
    /// </summary>
    public string StoryTextForString( string str ) {
        int characterCountVisible = m_StoryText.cachedTextGenerator.characterCountVisible;

        if ( str.Length > characterCountVisible ) {
            List<int> spacePlacement = new List<int>();
            for ( int i = 0; i < str.Length; i++ ) {
                if ( char.IsWhiteSpace( str[i] ) ) {
                    spacePlacement.Add(i);
                }
            }
            int breakpointIndex = 0;
            for ( int i = 0; i < spacePlacement.Count; i++ ) {
                if ( spacePlacement[i] < characterCountVisible ) {
                    breakpointIndex = i;
                }
            }
            int breakpoint = spacePlacement.Count > 0 ? spacePlacement[ breakpointIndex ] : characterCountVisible;
            str = str.Remove(breakpoint, (str.Length - breakpoint));
            str = str + "...";
        }
        return str;
    }

    /// <summary>
    /// Looks up the quest definition and hands it to menu_SideQuests for the reward chest display.
    /// </summary>
    public void RewardInfoClicked() {
        SideQuestDB.SideQuest sideQuest = SideQuestDB.GetSideQuestById(currentQuest.sideQuestID);
        
        menu_SideQuests.RewardChestClicked(sideQuest);
    }

    /// <summary>
    /// Clears m_InTouch so that a held slot is no longer treated as a pending drag.
    /// </summary>
    private void OnUnitHold(Character character, int index) {
        m_InTouch = false;
    }

    private void ApplyFilter() {
        m_ScrollBox.ApplyFilter(this.m_Filter);
    }

    /// <summary>
    /// Shows a list entry only while its hero is unselected. Entries that are not MapHeroPanelData
    /// are hidden.
    /// </summary>
    private bool ScrollBoxFilter(ScrollBox2DataSource dataSource) {
        MapHeroPanelData data = dataSource as MapHeroPanelData;
        if (data == null)  {
            return false;
        }

        return data.Selected == false;
    }

    private bool TutorialScrollBoxFilter(ScrollBox2DataSource dataSource) {
        MapHeroPanelData data = dataSource as MapHeroPanelData;
        if (data == null)  {
            return false;
        }

        return data.GetUnitID() == m_TutorialUnitID && data.Selected == false;
    }

    /// <summary>
    /// Hides all the top-bar elements while this menu is shown, if the VillageManager exists.
    /// </summary>
    public override void ChangeTopConfig ()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
        }
    }
}
