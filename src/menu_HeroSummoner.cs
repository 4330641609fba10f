/*
 * Runs the hero summoning screen, where the player drags a key item onto a target to trigger a
 * server summon and then views the result. UpdateKeys builds the key list; KeyItemSelected starts
 * a drag, and Update follows the pointer and calls UseKey when the key is dropped. UseKey sends
 * the request through SendMessageToServer and starts the portal animation on the shared
 * SummonPortalBehaviour. The response callback hands units or hero pieces to SummonHero, which
 * spawns the hero and raises onHeroesSummoned. mServerResponseTimer is the shared "waiting" flag:
 * positive means a request is outstanding, and -1 means idle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using Facebook.MiniJSON;
using I2.Loc;
using ServerObjects;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public partial class menu_HeroSummoner : GameMenu, IGameMenu
{
  /// <summary>
  /// Starts idle: -1 makes WaitingForServerResponse false until a request sets the timer positive.
  /// </summary>
  public menu_HeroSummoner()
  {
    this.mServerResponseTimer = -1f;
    this.droppedKeyPosition = Vector3.zero;
  }

  static menu_HeroSummoner()
  {
    // Denominator for the star key fill bar; with 250 points the bar reads 250 / 1000 = 0.25.
    s_starPointsNeeded = 1000;
  }

  /// <summary>
  /// Raised by SummonHero with the character and the summon key id, for both full unlocks and hero
  /// pieces.
  /// </summary>
  public static event heroesSummoned onHeroesSummoned;

  public override bool DestroyOnClose()
  {
    // The menu object is kept after closing, so the portal instance and key list survive between
    // openings.
    return false;
  }

  public override void Initialize()
  {
    // The portal is created once and shared with the result menu, so repeated Initialize calls
    // reuse it.
    if (this.mInstance == null)
    {
      this.mInstance = UnityEngine.Object.Instantiate<SummonPortalBehaviour>(this.m_Prefab);
      this.m_SummonResultMenu.m_SummonPortal = this.mInstance;
    }
    this.m_wasDraggingKey = false;
  }

  public void ResultMenuClosed()
  {
    // Restores the idle summon screen after the result is dismissed; it undoes the hiding done by
    // the summon_Waiting state.
    this.mInstance.HideModels();
    this.m_SummonSection.SetActive(true);
    this.m_ButtonClose.SetActive(true);
    this.m_StarKeyAnimationSequence.Play();
    if (this.m_EventProgressionTracker != null)
      this.m_EventProgressionTracker.Hide();
    // The previously chosen key stays selected only if it still has stock and its list entry is
    // still expanded; otherwise the list falls back to the no-key state.
    if (this.m_CurrentKeyItem != null && this.m_CurrentKeyItem.GetItemQuantity() > 0 && this.m_CurrentKeyItem.IsOpen())
      this.SetMenuState(MenuState.default_KeySelected);
    else
      this.SetMenuState(MenuState.default_NoKeySelected);
  }

  public void KeyItemSelected(expandListItem_SummonKey anItem)
  {
    // During the tutorial centaur step, any key other than the one scripted item ID is ignored.
    if (this.isTutorialCentuar && anItem.GetItemWithQuantity().ID != 213)
      return;
    // An empty key opens the out-of-keys panel instead of a drag; its second argument is true only
    // for keys that are neither free nor star keys.
    if (anItem.GetItemQuantity() <= 0)
    {
      this.SetMenuState(MenuState.outOfKeysOpen);
      this.m_OutOfKeysMenu.Setup(anItem.GetFirstItem(), !anItem.IsFreeKey() && !anItem.IsStarKey());
      return;
    }
    this.m_FloatingKeyImage.SetSprite(anItem.GetFirstItemWithValue().img, false);
    // Collapses the previously selected entry so that only one key is expanded at a time.
    if (this.m_CurrentKeyItem != null && this.m_CurrentKeyItem != anItem)
      this.m_CurrentKeyItem.SetState(ExpandableListItem.MenuState.closed, true);
    this.m_CurrentKeyItem = anItem;
    // Setting this makes Update move the floating key image with the pointer on each frame.
    this.m_isDragging = true;
    Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_grab_key", false);
  }

  public void UseKey(GSItem item)
  {
    // A faked tutorial summon bypasses the server and the portal animation entirely.
    if (this.isDoingTutorialDrag && this.isTutorialSummonFaked)
    {
      this.DoTutorialSummon();
      return;
    }
    // The request is sent before the animation starts, so the server round trip overlaps the
    // summon sequence.
    this.SendMessageToServer(item);
    this.isTutorialCentuar = false;
    GSSummonKey summonKey = GSSummonKey.ByItemID(item.ID);
    if (summonKey != null)
    {
      Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon_start", false);
      this.mInstance.StartSummonSequence(summonKey);
    }
    else
    {
      Debug.LogError("no summon data found for itemID: " + item.ID);
    }
  }

  public void Button_StarKeySummons()
  {
    VillageManager.TryGetMenu<menu_HeroSummoner>().KeyInfoSelected(ItemDB.GetItem(expandListItem_SummonKey.s_starKeyID), null);
  }

  /// <summary>
  /// Resets the waiting timer, configures the result menu, then has the portal spawn the hero;
  /// heroPieceQuantity above zero means a duplicate that was turned into pieces.
  /// </summary>
  public void SummonHero(Character unit, int heroPieceQuantity = 0, string summonKeyID = "")
  {
    this.mServerResponseTimer = -1f;
    this.m_SummonResultMenu.Setup(unit, heroPieceQuantity > 0, heroPieceQuantity);
    if (heroPieceQuantity > 0)
    {
      GSCharacterRankUp rankUpCosts = GSCharacterRankUp.GetRankUpCosts(unit);
      // If no cost is found for the current rank, the costs for the previous rank are used
      // instead.
      if (rankUpCosts == null)
        rankUpCosts = GSCharacterRankUp.GetRankUpCosts(unit.id, unit.rarity, unit.rank - 1);
      // A missing token entry counts as 0, so the text reads, for example, "0/10 COLLECTED" in the
      // localized word.
      int collected = !BlitzHelper.currentUser.items.ContainsKey(unit.tokenItemID) ? 0 : BlitzHelper.currentUser.items[unit.tokenItemID];
      this.m_CollectedText.text = collected + "/" + rankUpCosts.tokenQuantity + " " + ScriptLocalization.TXT_SCRIPTS_Heroes_Collected.ToUpper();
      this.m_SummonResultMenu.Setup(unit, true, heroPieceQuantity);
      // For pieces, the portal receives the duplicate and collected texts to reveal; otherwise it
      // reveals the result menu object.
      this.mInstance.SpawnHero(unit, this.m_DuplicateText.gameObject, this.m_CollectedText.gameObject, this.m_SummonResultMenu, heroPieceQuantity, this);
    }
    else
    {
      this.mInstance.SpawnHero(unit, this.m_SummonResultMenu.gameObject, null, this.m_SummonResultMenu, heroPieceQuantity, this);
    }
    if (onHeroesSummoned != null)
      onHeroesSummoned(unit, summonKeyID);
  }

  public void Button_SkipAnimation()
  {
    if (IntroTutorialManager.isTutorial)
      return;
    Debug.LogWarning("SKIP ANIM PRESSED");
  }

  public void ForceCheckKeys()
  {
    this.UpdateKeys();
  }

  public void ChangeTopConfig()
  {
    // Hides the left and bottom bars and reconfigures the top bar for this screen.
    if (VillageManager.Instance != null)
    {
      VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
      VillageManager.Instance.SetLeftVisible(false);
      VillageManager.Instance.SetBottomVisible(false);
    }
  }

  protected override void OnEnable()
  {
    base.OnEnable();
    if (VillageManager.Instance != null)
      VillageManager.Instance.RegisterMenuToStack(this);
    Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.VILLAGE_SUMMONER, string.Empty, false);
    if (this.mInstance != null)
      this.mInstance.Activate();
    // A timer that is still positive on enable means the last request never answered; it is logged
    // and then cleared.
    if (this.WaitingForServerResponse())
      Debug.LogError("menu_HeroSummoner.OnEnable() Last hero summon failed");
    this.mServerResponseTimer = -1f;
    Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_focus", false);
    // The looping shine sound is kept so OnDisable can fade it out.
    this.mMagicSound = Singleton<AudioManager>.Instance.PlaySound("ui_summoning_shine_loop", 0f, false);
    this.UpdateKeys();
    this.m_SummonSection.SetActive(true);
    this.m_ButtonClose.SetActive(true);
    // Every opening starts with no key selected, after the list has been rebuilt.
    this.SetMenuState(MenuState.default_NoKeySelected);
    ResetTimerManager.DailyKeyTimeCheck(null);
    IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SUMMONER_REVIEW);
  }

  protected override void OnDisable()
  {
    if (this.mInstance != null)
      this.mInstance.Deactivate();
    // Stops the loop started in OnEnable.
    if (this.mMagicSound != null)
      this.mMagicSound.ActingVariation.FadeOutNow();
    IntroTutorialManager.ConditionalTutorialsCheck();
    if (VillageManager.Instance != null)
      VillageManager.Instance.DeregisterMenuToStack(this);
    base.OnDisable();
  }

  private void Update()
  {
    // Counts down from the 1000 set in SendMessageToServer, so waiting ends on its own after
    // roughly 1000 seconds if the callback never runs.
    if (this.WaitingForServerResponse())
      this.mServerResponseTimer -= Time.deltaTime;
    if (this.m_isDragging)
    {
      RectTransform keyTransform = this.m_FloatingKeyImage.transform as RectTransform;
      keyTransform.anchorMin = Vector2.zero;
      keyTransform.anchorMax = Vector2.zero;
      // With both anchors at the bottom-left corner, dividing the pointer position by the canvas
      // scale converts screen pixels to canvas units.
      keyTransform.anchoredPosition = (Vector2) (Input.mousePosition / Core.Util.GetCanvasScale(keyTransform));
    }
    // The tutorial drag ends if the summon section is hidden, for example by a summon in progress.
    if (this.isDoingTutorialDrag && !this.m_SummonSection.gameObject.activeInHierarchy)
      this.isDoingTutorialDrag = false;
    // While the button is held and no request is pending, or during the tutorial key step, a key
    // whose rect origin lies inside the target triggers the summon right away.
    if (Input.GetMouseButton(0) && (this.isDoingTutorialKey || !this.WaitingForServerResponse() && this.m_SummonSection.activeInHierarchy))
    {
      Rect targetRect = Core.Util.ScreenRectForRectTransform(this.m_KeyTarget, null);
      Rect keyRect = Core.Util.ScreenRectForRectTransform(this.m_FloatingKeyImage.GetComponent<RectTransform>(), null);
      if (targetRect.Contains(keyRect.position) && (this.m_CurrentKeyItem != null || this.isDoingTutorialKey))
      {
        this.SetMenuState(MenuState.summon_Waiting);
        // The tutorial key only needs to reach the target; its item was already granted by
        // DoTutorialSummon, so no key is used here.
        if (this.isDoingTutorialKey)
        {
          this.isDoingTutorialKey = false;
          this.isDoingTutorialDrag = false;
          return;
        }
        this.UseKey(this.m_CurrentKeyItem.GetItemWithQuantity());
        this.m_isDragging = false;
        return;
      }
      this.keyAnimationTimer = 0f;
      // Remembers where the key was last seen while held and restarts the short animation timer.
      this.droppedKeyPosition = this.m_FloatingKeyImage.GetComponent<RectTransform>().transform.position;
    }
    else if (this.keyAnimationTimer <= 0f && !this.m_isDragging)
    {
      // Once the button is up, the timer has run out and nothing is being dragged, the key image
      // is moved far off screen (1500, 1500) and the timer is reset to 0.2 s.
      this.keyAnimationTimer = 0.2f;
      this.m_FloatingKeyImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(1500f, 1500f);
    }
    if (this.keyAnimationTimer > 0f)
      this.keyAnimationTimer -= Time.deltaTime;
    // On release, a key dropped anywhere outside the no-summon area also summons; a drop inside it
    // just cancels the drag.
    if (this.m_isDragging && !Input.GetMouseButton(0))
    {
      if (this.isDoingTutorialKey || !this.WaitingForServerResponse() && this.m_SummonSection.activeInHierarchy)
      {
        Rect noSummonRect = Core.Util.ScreenRectForRectTransform(this.noSummonSection, null);
        if (!noSummonRect.Contains(Core.Util.ScreenRectForRectTransform(this.m_FloatingKeyImage.GetComponent<RectTransform>(), null).position))
        {
          this.SetMenuState(MenuState.summon_Waiting);
          if (this.isDoingTutorialKey)
          {
            this.isDoingTutorialKey = false;
            this.isDoingTutorialDrag = false;
            return;
          }
          this.UseKey(this.m_CurrentKeyItem.GetItemWithQuantity());
          this.m_isDragging = false;
          this.isDoingTutorialDrag = false;
          return;
        }
      }
      this.m_wasDraggingKey = false;
      this.m_isDragging = false;
    }
  }

  private void DoTutorialSummon()
  {
    // Marks the tutorial key step, keeps the key UI visible and asks the server to add item 201
    // with a quantity of -1.
    this.isDoingTutorialKey = true;
    this.SetMenuState(MenuState.default_KeySelected);
    ServerManager.Instance.SendMSG_addItem(201, -1, false, null);
  }

  /// <summary>
  /// With fakeSummon true, the next UseKey runs DoTutorialSummon instead of a real request.
  /// </summary>
  public void DoTutorialWaitForDrag(bool fakeSummon)
  {
    this.isDoingTutorialDrag = true;
    this.isTutorialSummonFaked = fakeSummon;
    this.SetMenuState(MenuState.default_NoKeySelected);
  }

  public void KeyInfoSelected(GSItem anItem, List<GSItem> keyTiers = null)
  {
    this.m_PotentialSummonsMenu.Setup(anItem, keyTiers);
  }

  /// <summary>
  /// Every state first hides all the floating panels, so each case only turns on what it needs.
  /// </summary>
  private void SetMenuState(MenuState m)
  {
    this.m_FloatKeySection.SetActive(false);
    this.m_SummonResultMenu.gameObject.SetActive(false);
    this.m_CollectedText.gameObject.SetActive(false);
    this.m_DuplicateText.gameObject.SetActive(false);
    this.m_OutOfKeysMenu.gameObject.SetActive(false);
    this.m_PotentialSummonsMenu.gameObject.SetActive(false);
    switch (m)
    {
      case MenuState.default_NoKeySelected:
        this.m_FloatKeySection.SetActive(true);
        // Collapses every key entry so that none appears selected.
        for (int index = 0; index < this.m_KeyList.GetCount(); index++)
          this.m_KeyList.GetItem(index).GetComponent<expandListItem_SummonKey>().SetState(ExpandableListItem.MenuState.closed, true);
        break;
      case MenuState.default_KeySelected:
        this.m_FloatKeySection.SetActive(true);
        break;
      case MenuState.summon_Waiting:
        // Hides the summon controls and the close button while the summon plays; ResultMenuClosed
        // brings them back.
        this.m_SummonSection.SetActive(false);
        this.m_ButtonClose.SetActive(false);
        break;
      case MenuState.outOfKeysOpen:
        // The out-of-keys panel is suppressed during either tutorial step.
        if (!this.isDoingTutorialDrag && !this.isDoingTutorialKey)
          this.m_OutOfKeysMenu.gameObject.SetActive(true);
        break;
    }
  }

  private void UpdateKeys()
  {
    // The selected key's first item ID is saved before the list is cleared, so the same key can be
    // reselected among the new entries below.
    int currentKeyID = 0;
    if (this.m_CurrentKeyItem != null)
      currentKeyID = this.m_CurrentKeyItem.GetFirstItem() == null ? 0 : this.m_CurrentKeyItem.GetFirstItem().ID;
    this.m_KeyList.Clear();
    this.UpdateStarPoints();
    if (ItemManager.summonItemCache.GroupedSummonItems == null)
      return;
    List<SummonItemsCache.GroupedSummonItem> summonItems = new List<SummonItemsCache.GroupedSummonItem>();
    foreach (SummonItemsCache.GroupedSummonItem group in ItemManager.summonItemCache.GroupedSummonItems.Values)
    {
      // Hidden groups are listed only when at least one of their items has a quantity above zero.
      if (group.hidden == 1)
      {
        if (group.items == null)
          continue;
        if (!group.items.Any<KeyValuePair<int, int>>(x => x.Value > 0))
          continue;
      }
      summonItems.Add(group);
    }
    summonItems.Sort((x, y) =>
    {
      // Groups the user owns items in get 1000 subtracted, so they come first: an owned group with
      // order 5 (-995) sorts ahead of an unowned group with order 1.
      int xOrder = x.sortOrder + (!x.userHasAnItem() ? 0 : -1000);
      int yOrder = y.sortOrder + (!y.userHasAnItem() ? 0 : -1000);
      return xOrder.CompareTo(yOrder);
    });
    // Until the intro tutorial is complete, the list is replaced by one group holding only a
    // tutorial key: the centaur key if owned, else the sap stumbler key, else a quantity-0
    // fallback chosen by isTutorialCentuar.
    if (IntroTutorialManager.isTutorial && !IntroTutorialManager.IsIntroductoryTutorialComplete())
    {
      int tutorialKeyID;
      int tutorialKeyQuantity;
      if (BlitzHelper.currentUser.items.ContainsKey(IntroTutorialManager.TUTORIAL_CENTAUR_KEY_ID) && BlitzHelper.currentUser.items[IntroTutorialManager.TUTORIAL_CENTAUR_KEY_ID] > 0)
      {
        tutorialKeyID = IntroTutorialManager.TUTORIAL_CENTAUR_KEY_ID;
        tutorialKeyQuantity = 1;
      }
      else if (BlitzHelper.currentUser.items.ContainsKey(IntroTutorialManager.TUTORIAL_SAP_STUMBLER_KEY_ID) && BlitzHelper.currentUser.items[IntroTutorialManager.TUTORIAL_SAP_STUMBLER_KEY_ID] > 0)
      {
        tutorialKeyID = IntroTutorialManager.TUTORIAL_SAP_STUMBLER_KEY_ID;
        tutorialKeyQuantity = 1;
      }
      else if (this.isTutorialCentuar)
      {
        tutorialKeyID = IntroTutorialManager.TUTORIAL_CENTAUR_KEY_ID;
        tutorialKeyQuantity = 0;
      }
      else
      {
        tutorialKeyID = IntroTutorialManager.TUTORIAL_SAP_STUMBLER_KEY_ID;
        tutorialKeyQuantity = 0;
      }
      Dictionary<int, int> tutorialItems = new Dictionary<int, int>();
      tutorialItems.Add(tutorialKeyID, tutorialKeyQuantity);
      summonItems = new List<SummonItemsCache.GroupedSummonItem>();
      summonItems.Add(new SummonItemsCache.GroupedSummonItem(tutorialItems, 0, 1));
    }
    for (int index = 0; index < summonItems.Count; index++)
    {
      GameObject listItemObject = UnityEngine.Object.Instantiate<GameObject>(this.expandListItemPrefab);
      expandListItem_SummonKey keyItem = listItemObject.GetComponent<expandListItem_SummonKey>();
      keyItem.Setup(summonItems[index].items, resp => this.KeyItemSelected(resp));
      // Star keys are shown only when the user has at least one; all other keys are always added.
      if (keyItem.IsStarKey() && keyItem.GetItemQuantity() >= 1)
        this.m_KeyList.AddItem(keyItem.GetComponent<RectTransform>());
      else if (!keyItem.IsStarKey())
        this.m_KeyList.AddItem(keyItem.GetComponent<RectTransform>());
      if (summonItems[index].items.ContainsKey(currentKeyID))
        this.m_CurrentKeyItem = keyItem;
    }
  }

  public override void CloseMenu()
  {
    // While the portal is animating, close skips the sequence instead of closing.
    if (this.mInstance.IsSummoning())
    {
      this.mInstance.SkipSequence(false);
      return;
    }
    base.CloseMenu();
  }

  private void SendMessageToServer(GSItem key)
  {
    Debug.Log("SendMessageToServer Item key = " + key.localizedDisplayName);
    if (this.WaitingForServerResponse())
      Debug.LogError("menu_HeroSummoner.StartSummoning() Last hero summon failed");
    // Marks a request as outstanding; the callback resets the timer to -1, and Update counts it
    // down meanwhile.
    this.mServerResponseTimer = 1000f;
    string summonKeyID = GSSummonKey.ByItemID(key.ID).id;
    ServerManager.Instance.SendMSG_villageSummon(summonKeyID, 1, respObj =>
    {
      Debug.Log("ServerManager.Instance.SendMSG_villageSummon => " + GSSummonKey.ByItemID(key.ID).id + " qty: 1 ");
      Character characterToIntroduce = null;
      string lootItem = string.Empty;
      TrackingEvent trackingEvent = new TrackingEvent("gacha");
      int quantity = 1;
      trackingEvent.Payload["key_type"] = key.name;
      this.mServerResponseTimer = -1f;
      // Runs before the results are handled, so a daily key queues its ready notification even if
      // no reward arrives.
      this.DailyKeyUsed(key);
      if (respObj.allProgressionEventProgress != null)
      {
        // A tracker is created for each progression event found; the field holds the last one
        // created, hidden until ShowResults.
        foreach (string eventItem in respObj.allProgressionEventProgress.Keys)
        {
          ProgressionEvent schedulableByItem = GSSchedule.GetSchedulableByItem<ProgressionEvent>(eventItem);
          if (schedulableByItem != null)
          {
            this.m_EventProgressionTracker = UnityEngine.Object.Instantiate<submenu_SummonerProgressionTracker>(this.m_EventProgressionTrackerPrefab);
            this.m_EventProgressionTracker.transform.SetParent(this.m_EventProgressionTrackerLocator, false);
            this.m_EventProgressionTracker.transform.localPosition = Vector3.zero;
            this.m_EventProgressionTracker.Initialize(schedulableByItem);
            this.m_EventProgressionTracker.HideImmediate();
          }
        }
      }
      // Units take priority over items; only the first added item is handled, and its quantity
      // becomes the tracked amount.
      if (respObj.unitsAdded != null && respObj.unitsAdded.Count > 0)
      {
        Debug.Log("Response unitsAdded!");
        this.DoUnitAdded(respObj, out characterToIntroduce, trackingEvent, out lootItem, summonKeyID);
      }
      else if (respObj.itemsAdded != null && respObj.itemsAdded.Length > 0)
      {
        Debug.Log("Response itemsAdded!");
        itemsAddedObj itemsAdded = respObj.itemsAdded[0];
        quantity = itemsAdded.quantity;
        GSItem item = ItemDB.GetItem(itemsAdded.itemID);
        this.DoSummon(trackingEvent, out lootItem, out characterToIntroduce, quantity, item, summonKeyID);
      }
      else
      {
        Debug.LogError(Core.Str.Build("menu_HeroSummoner.SendMessageToServer() Server did not add items or units", respObj.rawJson));
        // With no reward, the animation is skipped and the screen is returned to idle.
        this.mInstance.SkipSequence(true);
        this.ResultMenuClosed();
      }
      trackingEvent.Payload["loot_item"] = lootItem;
      Singleton<AnalyticsManager>.Instance.AddEvent(trackingEvent);
      AlertManager.SetDirtyEventNotifications();
      VillageManager.Instance.UpdateReadout();
      // The key list is rebuilt after every response, so quantities match the updated inventory.
      this.UpdateKeys();
    });
  }

  private void DoUnitAdded(ServerObj_Response respObj, out Character summonedCharacter, TrackingEvent trackingEvent, out string lootItem, string summonKeyID)
  {
    GSCharacter character = GSCharacter.ByClassID(respObj.unitsAdded.Values.First<unitDataObj>().classID);
    trackingEvent.Payload["loot_hero_unlock"] = character.id;
    lootItem = "hero";
    int classID = respObj.unitsAdded.Values.First<unitDataObj>().classID;
    // The new hero is looked up in the user's units by the class ID of the first added unit, so
    // the unit must already be in the local user data.
    summonedCharacter = BlitzHelper.currentUser.units.Values.FirstOrDefault<Character>(x => x.classID == classID);
    if (summonedCharacter != null)
    {
      // A real, unfaked summon completes the tutorial drag.
      if (this.isDoingTutorialDrag && !this.isTutorialSummonFaked)
        this.isDoingTutorialDrag = false;
      this.SummonHero(summonedCharacter, 0, summonKeyID);
    }
    else
    {
      Debug.LogError("summonedCharacter is null!");
    }
  }

  private void DoSummon(TrackingEvent trackingEvent, out string lootItem, out Character summonedCharacter, int quantity, GSItem item, string summonKeyID)
  {
    if (item == null)
    {
      Debug.LogError("DoSummon item is null!");
      lootItem = string.Empty;
      summonedCharacter = null;
      return;
    }
    // Only the category logged as UnitPiece produces a result; any other item leaves lootItem
    // empty and no character.
    if (item.category == 11)
    {
      Debug.Log("item category = UnitPiece");
      trackingEvent.Payload["loot_hero_piece"] = item.name;
      trackingEvent.Payload["loot_hero_piece_quantity"] = quantity;
      lootItem = "hero piece";
      // The owned character whose id matches the token's character receives the pieces.
      summonedCharacter = BlitzHelper.currentUser.units.Values.FirstOrDefault<Character>(x => x.id == GSCharacter.ByTokenID(item.ID).id);
      if (summonedCharacter != null)
        this.SummonHero(summonedCharacter, quantity, summonKeyID);
      else
        Debug.LogError((object) "summonedCharacter is null!");
    }
    else
    {
      lootItem = string.Empty;
      summonedCharacter = null;
    }
  }

  private void DailyKeyUsed(GSItem key)
  {
    if (key.ID == ResetTimerManager.DAILY_SUMMON_KEY_ID)
    {
      // Seconds until the next UTC-aligned timed key period; if that period starts at 1000500 and
      // now is 1000000, the notification is queued for 500 s.
      int secondsUntilReady = (int) (DBTimeHelper.NextUTCAlignedPeriodByProperty(DBTimeHelper.TIMED_KEY_PERIOD_PROPERTY) - DBTimeHelper.GetCurrentDBTimestamp());
      Singleton<NotificationManager>.Instance.QueueNotification("TimedKeyReadyGeneric", secondsUntilReady);
    }
  }

  private bool WaitingForServerResponse()
  {
    return this.mServerResponseTimer > 0f;
  }

  public void UpdateStarPoints()
  {
    Debug.Log("UpdateStarPoints()");
    // Clamped to at least 0.03 so an empty bar still shows a sliver; 0 points gives 0.03 and 2000
    // points gives 1.
    this.m_StarKeyFillBar.fillAmount = Mathf.Clamp(this.GetStarPointsPercent(), 0.03f, 1f);
  }

  public float GetStarPointsPercent()
  {
    Debug.Log("GetStarPointsPercent()");
    float points = CurrencyManager.getCurrency(4);
    Debug.Log("points = " + points + " s_starPointsNeeded = " + s_starPointsNeeded);
    Debug.Log("points / s_starPointsNeeded = " + (points / s_starPointsNeeded).ToString());
    // Currency 4 divided by s_starPointsNeeded; the value is unclamped and can exceed 1.
    return points / s_starPointsNeeded;
  }

  public void KeysUpdated()
  {
    this.ForceCheckKeys();
  }

  public void ShowResults(bool skip, bool heroPieces)
  {
    this.m_SummonResultMenu.Show();
    if (this.m_EventProgressionTracker != null)
    {
      // Skipping shows the tracker immediately; otherwise hero pieces use the long delay and full
      // heroes the short one.
      submenu_SummonerProgressionTracker.DelayDuration delay = skip
        ? submenu_SummonerProgressionTracker.DelayDuration.Immediate
        : (heroPieces ? submenu_SummonerProgressionTracker.DelayDuration.Long : submenu_SummonerProgressionTracker.DelayDuration.Short);
      this.m_EventProgressionTracker.Show(true, delay);
    }
  }
}
