/*
 * Runs a raid-event team picker. The player fills two slots from a scrollable list of owned heroes
 * by tapping or dragging, sees the phase's enemies, its titan and a borrowed ally team, then
 * starts the battle. Initialize resolves the raid event, and RaidEventSetup fills the enemies, the
 * allies, the team-skip button and the hero list, then restores the slot picks saved in
 * PlayerPrefs under per-slot keys. The picks live in m_SelectedUnits and are mirrored into each
 * MapHeroPanelData's Selected flag by UpdateSelectedHeroes, which also filters selected heroes out
 * of the scroll box. Update drives the drag gestures, the scroll-edge gradients, the countdown
 * text and the daily-action refresh, and FightButton merges the picks with the allies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using Core;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public partial class Menu_EventRaidHeroPicker : GameMenu, IGameMenu
{
  /// <summary>
  /// The static constructor runs before this one, so the arrays get 2 player slots and 3 ally
  /// slots. INVALID_ID (-1) in m_DraggingUnitID means no drag is in progress.
  /// </summary>
  public Menu_EventRaidHeroPicker() {
    m_HeroPanelData = new Dictionary<int, MapHeroPanelData>();
    m_SelectedUnits = new Character[MAX_SELECTABLE_UNITS];
    m_AllyUnits = new Character[MAX_ALLY_UNITS];
    m_DraggingUnitID = INVALID_ID;
    m_InitialTouchPosition = Vector3.zero;
  }
  
  /// <summary>
  /// MIN_UNITS equals MAX_SELECTABLE_UNITS (2), so a fight needs both slots filled. The key
  /// template's {0} takes the slot index, so slot 1 is saved under "RaidSelectUnitIDInSlot1".
  /// </summary>
  static Menu_EventRaidHeroPicker() {
    REMEMBER_SELECTED_UNIT_KEY = "RaidSelectUnitIDInSlot{0}";
    MAX_LOADED_UNITS = 2;
    INVALID_ID = -1;
    MIN_UNITS = 2;
    MAX_UNITS = 2;
    MAX_SELECTABLE_UNITS = 2;
    MAX_ALLY_UNITS = 3;
  }
  
  /// <summary>
  /// The raid event id is appended to the key, so seeing the tooltip in one event does not suppress
  /// it in another. m_RaidEvent must be set before this is read or written.
  /// </summary>
  private bool HasSeenSkipTeamTooltip {
    get { return BlitzPlayerPrefs.GetInt(SKIP_TEAM_TOOLTIP_KEY + m_RaidEvent.id, 0) == 1; }
    set { BlitzPlayerPrefs.SetInt(SKIP_TEAM_TOOLTIP_KEY + m_RaidEvent.id, value ? 1 : 0); }
  }
  
  private void Awake() {
    m_TeamSkipButton.onClick.AddListener(OnNewTeamButtonClicked);
  }
  
  /// <summary>
  /// Builds one panel per owned hero. They are sorted ascending by displayPower and walked
  /// backwards, so index 0 goes to the strongest hero. Panel data is only added for a unitID not
  /// already in m_HeroPanelData.
  /// </summary>
  private void InitHeroes(List<UserSideQuest> userSideQuests, List<int> heroesInSideQuests) {
    m_ScrollBox.Clear();
    
    int index = 0;
    
    //insert new units sorted by their power
    List<Character> filtered = BlitzHelper.currentUser.units.Values.OrderBy(x => x.displayPower).ToList();
    for (int i = filtered.Count - 1; i >= 0; i--) {
      Character c = filtered[i];
      int heroID = c.unitID;
      
      MapHeroPanelData heroPanelData = new MapHeroPanelData(index, c, ButtonUnitSelected, UnitDragStartEvent, UnitHoldEvent);
      heroPanelData.SetupType = MapHeroPanelData.SetupFunction.Advanced;
      if (!m_HeroPanelData.ContainsKey(c.unitID)) {
        m_HeroPanelData.Add(c.unitID, heroPanelData);
      }
      
      index++;
      
      //SIDE QUEST HERO BELOW
      int questIndex = heroesInSideQuests.FindIndex(x => x == heroID);
      if (questIndex > -1) {
        Debug.Log("Away in quest!!! " + heroID);
        UserSideQuest heroSideQuest = userSideQuests.FirstOrDefault(x => x != null && x.units != null && x.units.Contains(heroID));
        if (heroSideQuest != null) {
          Debug.Log("Got heroSideQuest");
          
        }
        else {
          Debug.Log("Couldn't find userSideQuest where the hero is WTF");
        }
      }
      
      for (int j = 0; j < m_SelectedUnits.Length; ++j) {
        if (m_SelectedUnits[j] != null && m_SelectedUnits[j].unitID == c.unitID) {
          heroPanelData.SetSelected(true);
          break;
        }
      }
    }
    // Every value in m_HeroPanelData is handed to the scroll box, then the list is scrolled back
    // to its left edge.
    m_ScrollBox.AddItems(m_HeroPanelData.Values.ToList(), m_UnitPanelPrefab.gameObject);
    m_ScrollBox.scrollRect.horizontalNormalizedPosition = 0.0f;    
  }
  
  /// <summary>
  /// Fills the first empty slot with the tapped hero. When both slots are full, nothing happens.
  /// </summary>
  private void ButtonUnitSelected(Character c, int unitIndex) {
    for (int i = 0; i < m_SelectedUnits.Length; ++i) {
      Character selectedUnit = m_SelectedUnits[i];
      if (selectedUnit == null) {
        LoadUnit(i, c);
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
        UpdateUnitScrollRect();
        return;
      }
    }
  }
  
  //--- DRAG EVENTS START ---
  private void UnitDragStartEvent(Character character, int unitIndex) {
    // The hero is marked selected and the filter reapplied, so its tile leaves the list while
    // dragged. Scrolling is disabled so the drag does not also move the list. Setting
    // m_DraggingUnitID makes Update follow the pointer, and calling Update here places the tile in
    // this same frame.
    m_HeroPanelData[character.unitID].SetSelected(true);
    m_ScrollBox.ApplyFilter(ScrollBoxFilter);
    m_ScrollBox.scrollRect.enabled = false;
    m_DraggableUnitTile.InitializeStaticCharacter(character);
    ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, true);
    m_DraggingUnitID = character.unitID;
    Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
    Update();
  }
  
  private void UnitHoldEvent(Character character, int unitIndex) {
    //open hero infomenu
    if(character != null) { 
      // A long press on a list hero opens its info menu.
      VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo,
                                            (Menu_HeroInfo menu) => {
                                              menu.Setup(character, false);
                                            });
    }
  }
  //--- DRAG EVENTS END ---
  
  private void LoadUnit(int selectionIndex, Character c) {
    // Overwrites the slot without touching the previous occupant. UpdateSelectedHeroes rebuilds
    // every flag from the slots, so a replaced hero goes back into the list. The unit ID is saved
    // for the slot; unit 57 in slot 0 is stored under "RaidSelectUnitIDInSlot0".
    m_SelectedUnits[selectionIndex] = c;
    ScaleBounce sb = GetComponent<ScaleBounce>();
    if (sb.m_TargetTransforms.Length > selectionIndex) {
      sb.m_TargetTransforms[selectionIndex].gameObject.SetActive(false);
    }
    
    m_SelectedPanels[selectionIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
    m_SelectedPanels[selectionIndex].AdvancedSetUp(selectionIndex, c, null, null, OnPlayerUnitHold);
    m_SelectedPanels[selectionIndex].m_HeroPower.transform.parent.gameObject.SetActive(true);
    m_SelectedPanels[selectionIndex].Unselect();
    m_SelectedPanels[selectionIndex].m_HeroPower.text = Mathf.RoundToInt(c.displayPower).ToString();
    
    string playerPrefString = REMEMBER_SELECTED_UNIT_KEY;
    PlayerPrefs.SetInt(string.Format(playerPrefString, selectionIndex), c.unitID);
    UpdateSelectedHeroes();
  }
  
  private void UpdateSelectedHeroes() {
    // Recomputes every flag from scratch: all are cleared, then the heroes in slots are set. Slot
    // units with no panel data are skipped.
    foreach (MapHeroPanelData panelData in m_HeroPanelData.Values) {
      panelData.SetSelected(false);
    }
    
    foreach (Character c in m_SelectedUnits) {
      if (c != null) {
        MapHeroPanelData panelData = null;
        if (m_HeroPanelData.TryGetValue(c.unitID, out panelData)) {
          panelData.SetSelected(true);
        }
      }
    }
    m_ScrollBox.ApplyFilter(ScrollBoxFilter);
    {
      {
        int numSelectedUnits = 0;
        for (int i = 0; i < m_SelectedUnits.Length; ++i) {
          Character c = m_SelectedUnits[i];
          if (c != null) {
            ++numSelectedUnits;
          }
        }
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);
        {
          // The start button is greyed until at least MIN_UNITS (2) slots are filled. This is only
          // visual; FightButton checks the count again.
          bool canStartGame = numSelectedUnits >= MIN_UNITS;
          m_StartGameButton.GetComponent<UIDesaturater>().SetGreyscaled(!canStartGame);
        }
      }
    }
  }
  
  /// <summary>
  /// Re-enables the scrolling that a drag start turned off. The position is clamped into 0..1
  /// because filtering changed the content width.
  /// </summary>
  private void UpdateUnitScrollRect() {
    m_ScrollBox.scrollRect.enabled = true;
    m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);
  }
  
  /// <summary>
  /// Keeps only hero panels that are not selected. Any other data source is hidden.
  /// </summary>
  private bool ScrollBoxFilter(ScrollBox2DataSource dataSource) {
    MapHeroPanelData data = dataSource as MapHeroPanelData;
    if (data == null) {
      return false;
    }
    return !data.Selected;
  }
  
  /// <summary>
  /// A long press on a filled slot stops touch tracking, so the hold does not turn into a drag out
  /// of the slot.
  /// </summary>
  private void OnPlayerUnitHold(Character character, int index) {
    m_InTouch = false;
  }
  
  protected override void Update() {
    base.Update();
    // A press over a slot panel records that slot and the start position. The first matching panel
    // wins.
    if (Input.GetMouseButtonDown(0)) {
      for (int i = 0; i < m_SelectedPanels.Length; ++i) {
        Rect rect = Core.Util.ScreenRectForRectTransform(m_SelectedPanels[i].transform as RectTransform, null);
        if (rect.Contains(Input.mousePosition)) {
          m_InTouch = true;
          m_TouchedWindowIndex = i;
          m_InitialTouchPosition = Input.mousePosition;
          break;
        }
      }
    }
    
    if (m_InTouch) {
      if (!Input.GetMouseButton(0)) {
        m_InTouch = false;
      }
      else if ((Vector3.Distance(Input.mousePosition, m_InitialTouchPosition) > Screen.width * 0.01f || !Core.Util.ScreenRectForRectTransform(m_SelectedPanels[m_TouchedWindowIndex].transform as RectTransform, null).Contains(Input.mousePosition)) && !(m_SelectedPanels[m_TouchedWindowIndex].isLocked)) {
        OnWindowDrag(m_TouchedWindowIndex);
      }
    }
    
    if (m_DraggingUnitID != INVALID_ID) {
      SafeZoneManager.SafeZone sz = SafeZoneManager.Instance.GetSafeZoneFromCalculation();
      Vector2 pos = m_DraggableUnitTile.GetRectTransform().anchoredPosition;
      // The pointer position is divided by the canvas scale to get canvas units, then moved left
      // by the safe zone's left inset. Releasing the button drops the unit, and all slots are
      // shown in their dragging state.
      pos = Input.mousePosition / Core.Util.GetCanvasScale(m_DraggableUnitTile.GetRectTransform());
      pos.x -= sz.left;
      m_DraggableUnitTile.GetRectTransform().anchoredPosition = pos;
      if (!Input.GetMouseButton(0)) {
        UnitDroppedEvent();
      }
      m_Dragging = true;
      for(int i = 0; i < m_SelectedPanels.Length; i++) {
        m_SelectedPanels[i].Unselect();
        m_SelectedPanels[i].SetDragging(m_Dragging);
      }
    } else {
      m_Dragging = false;
      for(int i = 0; i < m_SelectedPanels.Length; i++) {
        m_SelectedPanels[i].SetDragging(m_Dragging);
      }
    }
    
    //if scroll is needed toggle on or off the gradients on edges
    if (m_ScrollBox.scrollRect != null) {
      Rect viewport = m_ScrollBox.scrollRect.viewport.rect;
      float viewWidth = viewport.width;
      // Both gradients hide when the content fits the viewport. Otherwise the left one shows once
      // scrolled away from the start, and the right one shows until the end is reached.
      if (viewWidth > m_ScrollBox.scrollRect.content.rect.width) {
        m_LeftEdgeGradient.gameObject.SetActive(false);
        m_RightEdgeGradient.gameObject.SetActive(false);
      }
      else {
        m_LeftEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x > Core.Util.SUPER_LOW_PRECISION_EPSILON);
        m_RightEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x < (1f - Core.Util.SUPER_LOW_PRECISION_EPSILON));
      }
    }

    // Update time remaining.
    float? timeRemainingSec = null;
    if (m_EventProgress != null) {
      // The countdown only runs while m_EventProgress is set. RefreshDailyActions clears it until
      // the server answers, which pauses both the countdown and further refresh checks.
      timeRemainingSec = DBTimeHelper.SecondsUntilTimestamp(m_RaidEvent.DailyActionResetTimestamp);
    }
    
    // The timer builds up and is clamped to 0..1, so the text is rebuilt at most about once a
    // second (about every 60 frames at 60 fps) and then reset to 0.
    m_RefreshTextTimer += Time.deltaTime;
    m_RefreshTextTimer = Mathf.Clamp01(m_RefreshTextTimer);
    if (timeRemainingSec.HasValue && timeRemainingSec.Value >= 0f && m_RefreshTextTimer >= 1f) {
      // Update on a throttled basis.
      timeRemainingSec = timeRemainingSec ?? 0f;
      string timeStr = TimeStringConverter.SecToString((int)timeRemainingSec.Value, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
      m_RefreshTimerText.text = string.Format(ScriptLocalization.TXT_UI_EventRaid_RefreshesIn_X, timeStr);
      m_RefreshTextTimer = 0f;
    }

    // Ask server to update daily actions.
    if (timeRemainingSec.HasValue && timeRemainingSec.Value <= 0f && !m_RefreshingDailyActions) {
      float refreshPeriod = GSProperties.ByIdAsFloat("raid event hero picker refresh period");
      if (Time.realtimeSinceStartup >= m_LastDailyActionsRefreshTime + refreshPeriod) {
        RefreshDailyActions();
      }
    }
  }
  
   private void RefreshDailyActions() {
     // Only one request at a time; the flag is cleared only in the response callback.
     if (m_RefreshingDailyActions) { return; }

     m_RefreshingDailyActions = true;
     m_LastDailyActionsRefreshTime = Time.realtimeSinceStartup;
     m_EventProgress = null;
     string linkEventId = m_RaidEvent.GetLinkedProgressionEventID();
     if (!string.IsNullOrEmpty(linkEventId)) {
       ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(
         linkEventId,
         progress => {
           m_RefreshingDailyActions = false;
           m_EventProgress = progress;
         }
       );
     }
  }

  //--- DRAG EVENTS START ---
  private void OnWindowDrag(int slotIndex) {
    // Turns a slot into a drag source. The slot's hero must still have panel data, or the drag is
    // refused with a logged error.
    Character c = m_SelectedUnits[slotIndex];
    if (c == null) {
      return;
    }
    
    if (!m_HeroPanelData.ContainsKey(c.unitID)) {
      Debug.LogError(string.Format("MapHeroPicker.OnWindowDrag: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", c.unitID));
      return;
    }
    Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
    
    // ButtonClearSlot treats a tap on an unselected slot as selection only. Selecting the panel
    // first makes it clear the slot at once.
    m_SelectedPanels[slotIndex].Select();
    ButtonClearSlot(slotIndex);
    
    // Starts the same drag a list tile would, with unit index 0.
    UnitDragStartEvent(c, 0);
  }
  
  private void UnitDroppedEvent() {
    // The drop target is whichever slot or enemy panel lies under the pointer, or -1 if none.
    int targetSlotIndex = Array.FindIndex(m_SelectedPanels, x => Core.Util.ScreenRectForRectTransform(x.transform as RectTransform, null).Contains(Input.mousePosition));
    int targetEnemyIndex = Array.FindIndex(m_EnemyPanels, x => Core.Util.ScreenRectForRectTransform(x.transform as RectTransform, null).Contains(Input.mousePosition));
    
    if (targetSlotIndex >= 0) {
      // Dropping on a filled slot replaces its hero, and the replaced hero returns to the list
      // through UpdateSelectedHeroes.
      LoadUnit(targetSlotIndex, m_HeroPanelData[m_DraggingUnitID].Character);
      Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
      Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
    } else {
      // Dropping anywhere else returns the hero to the list.
      m_HeroPanelData[m_DraggingUnitID].SetSelected(false);
      m_ScrollBox.ApplyFilter(ScrollBoxFilter);
      
      Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
      
      
      //enemy slot is cler display hint that they can swap out teams before battle
      if (targetEnemyIndex >= 0) {
        Tooltip.Get().OpenTooltip("PvpEnemies");
      }
    }
    ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, false);
    // Resetting the ID stops Update from moving the tile.
    m_DraggingUnitID = INVALID_ID;
    UpdateUnitScrollRect();
  }
  //--- DRAG EVENTS END ---
  
  //--- UI EVENTS START ---
  public void ButtonClearSlot(int slotIndex) {
    // Clearing takes two taps. The first tap on an unselected slot highlights it and unhighlights
    // the others; the next tap empties it and restores the placeholder look.
    Character c = m_SelectedUnits[slotIndex];
    if (c == null) {
      return;
    }
    
    if (!m_HeroPanelData.ContainsKey(c.unitID)) {
      Debug.LogError(string.Format("MapHeroPicker.ButtonClearSlot: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", c.unitID));
      return;
    }
    
    if (!m_SelectedPanels[slotIndex].m_Selected.activeSelf) {
      for(int i = 0; i < m_SelectedPanels.Length; i ++) {
        m_SelectedPanels[i].Unselect();
      }
      m_SelectedPanels[slotIndex].Select();
      return;
    }
    Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
    
    ScaleBounce sb = GetComponent<ScaleBounce>();
    sb.m_TargetTransforms[slotIndex].gameObject.SetActive(true);
    
    m_SelectedPanels[slotIndex].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
    m_SelectedPanels[slotIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
    m_SelectedPanels[slotIndex].m_HeroPower.transform.parent.gameObject.SetActive(false);
    m_SelectedPanels[slotIndex].m_MaxLevel.gameObject.SetActive(false);
    m_SelectedPanels[slotIndex].m_LevelText.SetActive(false);
    m_SelectedPanels[slotIndex].Unselect();
    m_SelectedPanels[slotIndex].InvalidateCharacter();
    m_SelectedUnits[slotIndex] = null;
    
    string playerPrefString = REMEMBER_SELECTED_UNIT_KEY;
    // Saving INVALID_ID makes the next setup skip this slot when restoring.
    PlayerPrefs.SetInt(string.Format(playerPrefString, slotIndex), INVALID_ID);
    UpdateSelectedHeroes();
  }
  
  public void Initialize(RaidEventData data) {
    // If no raid event matches the ID, the loading overlay is hidden and the menu closes.
    m_RaidEvent = GSSchedule.GetSchedulableByItem<RaidEvent>(data.EventID);
    if (m_RaidEvent != null) {
      RaidEventSetup(data);
    }
    else {
      Singleton<LoadingManager>.Instance.HideSmallLoad();
      CloseMenu();
    }
  }
  
  private void SetRaidEnemies() {
    // The boss fills m_Titan and other enemies fill m_EnemyPanels in order; unused panels are
    // hidden. With four enemies and the boss at index 1, panels 0–2 get enemies 0, 2 and 3. Each
    // list in the dictionary restarts at panel 0.
    bool bossPanelFound = false;
    
    if (m_RaidEvent != null) {
      GSRaidEventPhase phase = m_RaidEvent.GetCurrentPhase();
      if (phase != null) {
        Dictionary<int, List<Character>> characters = GSBattleEnemy.GetBattleEnemies(phase.BattleID);
        if(characters != null) {
          foreach(List<Character> characterList in characters.Values) {
            int panelIndex = 0;       
            for(int i = 0; i < characterList.Count; i ++) {
              if(i < characterList.Count) {
                if(characterList[i].isBoss) {
                  m_Titan.m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
                  m_Titan.AdvancedSetUp(i, characterList[i], OpenTitanHeroInfo, OpenTitanHeroInfo, OpenTitanHeroInfo);
                  m_Titan.m_HeroPower.transform.parent.gameObject.SetActive(false);
                  m_Titan.m_HeroPower.text = Mathf.RoundToInt(characterList[i].power).ToString();
                  m_Titan.Unselect();
                  
                  bossPanelFound = true;
                } else if(panelIndex < m_EnemyPanels.Length) {
                  m_EnemyPanels[panelIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
                  m_EnemyPanels[panelIndex].AdvancedSetUp(i, characterList[i], null, null, OnPlayerUnitHold);
                  m_EnemyPanels[panelIndex].m_HeroPower.transform.parent.gameObject.SetActive(true);
                  m_EnemyPanels[panelIndex].Unselect();
                  m_EnemyPanels[panelIndex].m_HeroPower.text = Mathf.RoundToInt(characterList[i].power).ToString();
                  panelIndex++;
                }
              } else if(bossPanelFound) {
                //shift characters starting at index of boss
                m_EnemyPanels[i].gameObject.SetActive(false);
              }
            }
            if(panelIndex < m_EnemyPanels.Length) {
              for(int i = panelIndex; i < m_EnemyPanels.Length; i ++) {
                m_EnemyPanels[i].gameObject.SetActive(false);
              }
            }
          }
        }
      }      
    }
  }
  
  private void SetRaidAllies() {
    // Shows the borrowed team for the current titan phase. m_AllyUnits is cleared first so allies
    // from an earlier team do not join the fight. Empty team entries hide their panel.
    GSRaidEventPhase.TitanPhase currenttPhase = m_RaidEventData.GetCurrentTitanPhase();
    RaidEventUnitData[] team = m_RaidEventData.GetNextAvailableTeam(currenttPhase);
    Array.Clear(m_AllyUnits, 0, m_AllyUnits.Length);
    if(team != null) {
      for(int i = 0; i < m_AllyPanels.Length && i < MAX_ALLY_UNITS; i ++) {
        if(i < team.Length && team[i] != null) {
          Character c = team[i].ToCharacter();
          m_AllyPanels[i].Unselect();
          m_AllyPanels[i].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
          m_AllyPanels[i].AdvancedSetUp(i, c, UnitHoldEvent, UnitHoldEvent, UnitHoldEvent);
          m_AllyPanels[i].m_HeroPower.transform.parent.gameObject.SetActive(true);
          m_AllyPanels[i].Unselect();
          m_AllyPanels[i].m_HeroPower.text = Mathf.RoundToInt(c.displayPower).ToString();       
          m_AllyUnits[i] = c;
        } else {
          m_AllyPanels[i].gameObject.SetActive(false);
        }
      }
      
      if (m_TextAllyName != null) {
        // An empty user name falls back to the localized unknown-user text.
        string userName = (m_RaidEventData.NextAvailableTeamUserName != Core.Str.EMPTY) ? m_RaidEventData.NextAvailableTeamUserName : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
        m_TextAllyName.text = string.Format(ScriptLocalization.TXT_SCRIPTS_RaidEventHeroPicker_AllyHeroes, GameUtil.DecodeNonAsciiString(userName));
      }
    }
    else
    {
      // With no team, placeholders are shown and m_AllyUnits stays empty, so the fight uses only
      // the player's heroes.
      m_TextAllyName.text = ScriptLocalization.TXT_SCRIPTS_RaidEventHeroPicker_NoGuildHeroesFound;
      for(int i = 0; i < m_AllyPanels.Length; i ++) {
        m_AllyPanels[i].m_HeroPower.transform.parent.gameObject.SetActive(false);
        m_AllyPanels[i].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
        m_AllyPanels[i].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
      }
    }
  }
  
  private void SetupTeamSkip() {
    // The button is desaturated when no skip is left or it cannot be afforded. The label shows
    // "MAX" with no skips left, the cost with an icon when above 0, and "FREE!" at 0.
    bool canSkipTeam = m_RaidEventData.CanSkipTeam();
    UIDesaturater.SetDesaturated(m_TeamSkipButton.gameObject, !m_RaidEventData.CanAffordTeamSkip() || !canSkipTeam);
    int teamSkipCoinCost = m_RaidEventData.GetTeamSkipCoinCost();
    if (!canSkipTeam) {
      m_TeamSkipCostText.text = "MAX";
      m_TeamSkipCostIcon.SetActive(false);
    } else if (teamSkipCoinCost > 0) {
      m_TeamSkipCostText.text = teamSkipCoinCost.ToString();
      m_TeamSkipCostIcon.SetActive(true);
    } else {
      m_TeamSkipCostText.text = "FREE!";
      m_TeamSkipCostIcon.SetActive(false);
    }
    ShowTeamSkipTooltip();
  }

   /// <summary>
   /// Can be run from the component's context menu in the editor. The tooltip shows only the first
   /// time per event, and the flag is saved before it opens.
   /// </summary>
   [ContextMenu("Team Skip Tooltip")]
   private void ShowTeamSkipTooltip() {
     if (HasSeenSkipTeamTooltip) {
       m_TeamSkipTooltipContainer.gameObject.SetActive(false);
       return;
     }
     
     HasSeenSkipTeamTooltip = true;
     ZoopAnimation.StartZoop(m_TeamSkipTooltipContainer.gameObject, true);
     GSTooltip data = GSTooltip.ByID("Event_RaidTeamSkip");
     m_TeamSkipTooltipHeaderText.text = data.localizedHeaderText;
     m_TeamSkipTooltipInfoText.text = data.localizedInfoText;
   }

  private void RaidEventSetup(RaidEventData data) {
    // The data is stored before SetRaidAllies and SetupTeamSkip, which read it.
    m_RaidEventData = data;
    m_EventProgress = m_RaidEvent.GetCurrentProgressionEventProgress();

    SetRaidEnemies();
    SetRaidAllies();
    SetupTeamSkip();
    
    m_DraggableUnitTile.gameObject.SetActive(false);
    
    List<UserSideQuest> userSideQuests = Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests();
    // A hero counts as away when it is in a side quest that is not complete and whose end
    // timestamp is still in the future. A null quest list gives an empty list.
    List<int> heroesAwayWithQuest = userSideQuests?.SelectMany(
      x => x == null || x.units == null || x.complete != 0 || x.endTS - DBTimeHelper.GetCurrentDBTimestamp() <= 0 ? (new int[]{}) : x.units)
      .ToList() ?? new List<int>();

    // Init hero grid.
    InitHeroes(userSideQuests, heroesAwayWithQuest);

    // Restores saved picks. Slots saved as empty, heroes away on quests and units no longer owned
    // are all left empty.
    for (int i = 0; i < m_SelectedUnits.Length; ++i) {
      m_SelectedUnits[i] = null;
      
      string playerPrefString = REMEMBER_SELECTED_UNIT_KEY;
      int characterID = PlayerPrefs.GetInt(string.Format(playerPrefString, i), INVALID_ID);
      
      if(characterID == INVALID_ID || heroesAwayWithQuest.Contains(characterID)) {
        continue;
      }
      
      Character c = null;
      if(!BlitzHelper.currentUser.units.TryGetValue(characterID, out c)) {
        continue;
      }        
      
      MapHeroPanelData mhpd = null;
      if(m_HeroPanelData.TryGetValue(c.unitID, out mhpd)) {
        LoadUnit(i, mhpd.Character);
        PlayerPrefs.SetInt(string.Format(playerPrefString, i), c.unitID);        
      } else {
        //clear slot
        if(m_SelectedUnits[i] != null) {
          m_SelectedPanels[i].m_HeroPower.transform.parent.gameObject.SetActive(false);
          ScaleBounce sb = GetComponent<ScaleBounce>();
          sb.m_TargetTransforms[i].gameObject.SetActive(true);          
          m_SelectedPanels[i].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
          m_SelectedPanels[i].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
          m_SelectedPanels[i].UpdatePetDisplay();
        }
        m_SelectedPanels[i].Unselect();
      }
    }
    
    // Applies the restored picks to the list filter and the start button.
    UpdateSelectedHeroes();
    
    if (m_RaidEvent != null && m_RaidEvent.schedule != null) {
      string linkingId = m_RaidEvent.schedule.linkingId;
      if (linkingId != null && linkingId != Core.Str.EMPTY) {
        List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(linkingId);
        if (linkedEvents != null && linkedEvents.Count > 0) {
          for (int i = 0; i < linkedEvents.Count; ++i) {
            // For each linked event with a daily-action tooltip, shows used and maximum tickets
            // and that item's icon. The timer text hides once all are used; with 3 of 5 used it
            // stays visible.
            if (linkedEvents[i].dailyActionsTooltipID != null && linkedEvents[i].dailyActionsTooltipID != Core.Str.EMPTY) {
              GSItem item = ItemDB.GetItem(linkedEvents[i].dailyActionItemID);
              int numDailyActionsUsedToday = 0;
              BlitzHelper.currentUser.items.TryGetValue(linkedEvents[i].dailyActionItemID, out numDailyActionsUsedToday);
              bool available = numDailyActionsUsedToday < linkedEvents[i].maxDailyActions;
              
              if (available) {
                m_RefreshTimerText.text = linkedEvents[i].dailyActionsTimerText;
              }
              else {
                m_RefreshTimerText.gameObject.SetActive(false);
              }
              
              m_RaidTickets.text = LocUtil.Localize("TXT_Tournament_Tickets", numDailyActionsUsedToday, linkedEvents[i].maxDailyActions);
              m_RaidTicketImage.SetSprite(item.img);
            }
          }
        }
      }
    }

    // The rage meter is given the raid event and its id.
    m_RageMeter.Initialize(m_RaidEvent, m_RaidEvent.id);
    
    // Hide loading window.
    Singleton<LoadingManager>.Instance.HideSmallLoad();
    // Loading ends by hiding the overlay and releasing the input blocker.
    Singleton<LoadingManager>.Instance.DisableInputBlocker();
  }
  
  public override void CloseMenu() {
    // Restores the top bar that ChangeTopConfig altered before closing.
    VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted,false,false,false);
    base.CloseMenu();
  }
  
  public void FightButton() {
    // Each pick is looked up again in the current user's units by ID. At least MIN_UNITS picks are
    // needed; then the allies are appended, so 2 picks and 3 allies give 5 characters. The battle
    // only starts if a current phase exists.
    if(m_SelectedUnits != null && m_AllyUnits != null) {
      List<Character> battleList = new List<Character>();
      
      foreach (Character c in m_SelectedUnits.Where(x => x != null && x.unitID != -1)) {
        if (c != null) {
          battleList.Add(BlitzHelper.currentUser.units[c.unitID]);
        }
      }
      
      //Block match if the players squad is too small
      if(battleList.Count >= MIN_UNITS) {
        battleList.AddRange(m_AllyUnits.Where(x => x != null && x.unitID != -1));
        BattleInitData.areaName = ScriptLocalization.TXT_GuildRaid_PreHeader; //sets the battle back grounds
        if (m_RaidEvent.GetCurrentPhase() != null) {
          BattleStart.StartBattle(m_RaidEvent.GetCurrentPhase().BattleID, battleList, GameMode.RaidEvent, m_RaidEventData.EventID);
        }
      }
      else {
        Tooltip.Get().OpenTooltip("RaidEvent_NotEnoughHeroes");
      }
    }
  }
  
  public void OpenTitanHeroInfo(Character character, int unitIndex) {
    // Opens the hero info menu for the titan or an enemy.
    VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo,
                                          (Menu_HeroInfo menu) => {
                                            menu.Setup(character, false);
                                          }); 
  }
  
  public void OpenTitanTooltip(Character character, int unitIndex) {
    // Opens the fixed titan portrait tooltip.
    Tooltip.Get().OpenTooltip("RaidEvent_TitanPortrait");
  }
  
  public void OpenStaminaTooltip() {
    // Opens the tooltip of every linked event that has one, so several may open.
    if (m_RaidEvent != null && m_RaidEvent.schedule != null) {
      string linkingId = m_RaidEvent.schedule.linkingId;
      if (linkingId != null && linkingId != Core.Str.EMPTY) {
        List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(linkingId);
        if (linkedEvents != null && linkedEvents.Count > 0) {
          for (int i = 0; i < linkedEvents.Count; ++i) {
              if (linkedEvents[i].dailyActionsTooltipID != null && linkedEvents[i].dailyActionsTooltipID != Core.Str.EMPTY) {
                Tooltip.Get().OpenTooltip(linkedEvents[i].dailyActionsTooltipID);
              }
            }
          }
        }
      }
  }

  public void OnPotionButtonClicked() {
    // Requests a boost and refreshes the rage meter when a response arrives. The boost items menu
    // opens at once, with UseBoostItem as its callback.
    Singleton<RaidEventManager>.Instance.GetBoost(m_RaidEvent.id, resp => {
      if (resp != null) {
        m_RageMeter.Refresh();
      }
    });
    ZoopAnimation.StartZoop(m_BoostItemsMenu.gameObject, true);
    m_BoostItemsMenu.Setup(m_RaidEvent, UseBoostItem);
  }

  public void UseBoostItem(int itemID) {
    // Uses the chosen item and refreshes the rage meter on a response.
    Singleton<RaidEventManager>.Instance.UseBoostItem(m_RaidEvent.id, itemID, resp => {
      if (resp != null) {
        m_RageMeter.Refresh();
      }
    });
  }
  
  public void ChangeTopConfig() {
    if (VillageManager.Instance != null) {
      // Hides the left and bottom bars and shows the top bar with its first flag off.
      VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
      VillageManager.Instance.SetLeftVisible(false);
      VillageManager.Instance.SetBottomVisible(false);
    }
  }

  private void OnNewTeamButtonClicked() {
    // Remaining skips are checked before affordability. On success the callback redraws the allies
    // and the skip button.
    if (!m_RaidEventData.CanSkipTeam()) {
      Tooltip.Get().OpenTooltip("Event_RaidNoTeamSkipsLeft");
      return;
    }
    if (!m_RaidEventData.CanAffordTeamSkip()) {
      TeamSkipOutOfResources();
      return;
    }

    Singleton<RaidEventManager>.Instance.SkipTeam(
      m_RaidEventData.EventID,
      m_RaidEventData.GetCurrentTitanPhase(),
      () => {
        // Update team skip graphics.
        SetRaidAllies();
        SetupTeamSkip();
      });
  }

  private void TeamSkipOutOfResources() {
    // The skip cost is compared with coins first, and the shortfall opens the out-of-coins menu: a
    // cost of 50 with 30 coins asks for 20. Otherwise the same cost is compared with crowns.
    int heroCost = m_RaidEventData.GetTeamSkipCoinCost();
    long coins = CurrencyManager.getCurrency(LocalUser.CurrencyEnum.coins);
    if(coins < heroCost) {
      int gold = (int)(heroCost - coins);
      VillageManager.Instance.OpenMenu<menu_OutOfCoins>(VillageManager.MenuType.Menu_OutOfCoins,
                                        (menu_OutOfCoins menu) => {
                                          menu.Setup(gold);
                                        });      
      return;
    }
    
    heroCost = m_RaidEventData.GetTeamSkipCoinCost();
    long crowns = CurrencyManager.getCurrency(LocalUser.CurrencyEnum.crowns);
    if(crowns < heroCost) {
      int crownsNeeded = (int)(heroCost - crowns);
      VillageManager.Instance.OpenMenu<menu_OutOfCrowns>(VillageManager.MenuType.Menu_OutOfCrowns,
                                        (menu_OutOfCrowns menu) => {
                                          menu.Setup(crownsNeeded);
                                        });      
    }
  }
}
