using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using ServerObjects;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class menu_EventProgression : EventMenu<ProgressionEvent>
{
    public menu_EventProgression()
    {
        m_PostRewardOpenDelay = 0.5f;
    }

    void Awake()
    {
        if(m_MainRewardTooltipButton != null)
            m_MainRewardTooltipButton.onClick.AddListener(OnMainRewardClicked);

        for(int i = 0; i < m_CloseButtons.Length; i++)
        {
            if(m_CloseButtons[i] != null)
                m_CloseButtons[i].onClick.AddListener(OnCloseButtonClicked);
        }
    }

    public void ShowRewardTooltip(string goalID, RectTransform target)
    {
        GSProgressionEventGoal eventGoal = m_Event.GetGoalDataByID(goalID);
        if(eventGoal == null)
            return;

        GSProgressionEvent progressionEvent = GSProgressionEvent.ByID(eventGoal.progressionEventID);
        if(progressionEvent != null)
        {
            string currencyName = string.Empty;
            switch (progressionEvent.progressionType)
            {
                case GSProgressionEvent.ProgressionType.item:
                    GSItem rewardItem = ItemDB.GetItem(progressionEvent.progressionId);
                    if(rewardItem != null)
                    {
                        currencyName = rewardItem.localizedDisplayName;
                    }
                    break;
                case GSProgressionEvent.ProgressionType.xp:
                    currencyName = "XP";
                    break;
                case GSProgressionEvent.ProgressionType.summon:
                case GSProgressionEvent.ProgressionType.bounty:
                case GSProgressionEvent.ProgressionType.pvp_kills:
                    currencyName = LocUtil.Localize(progressionEvent.resourceName);
                    break;
                default:
                    Debug.LogWarningFormat("Unsupported progression type during tooltip setup: {0}", progressionEvent.progressionType);
                    break;
            }

            GSTooltip tooltip = GSTooltip.ByID(eventGoal.rewardTooltipID);
            //no tooltip, append required amount and currency manually, else use ID and pass current values to tokenize
            string tooltipText = (tooltip == null) ? Core.Str.Build(eventGoal.requiredCount.ToString(), " ", currencyName) : LocUtil.Localize(tooltip.headerText, eventGoal.requiredCount, currencyName);
            GSItem eventItem = GSItem.ByID(eventGoal.rewardItemID.ToString());
            // A goal whose reward item isn't found opens no tooltip at all.
            if(eventItem != null)
            {
                List<CraftingDB.QuantityChanceItem> DBQCItems = CraftingDB.FlattenItemQC(eventGoal.rewardItemID);
                // Like items are merged into one entry each before sorting, so each item appears
                // once.
                List<CraftingDB.QuantityChanceItem> finalItems = new List<CraftingDB.QuantityChanceItem>(CraftingDB.GroupLikeItems(DBQCItems, true).Values);
                //sort by category for display alongside any xp reward
                finalItems = CraftingDB.SortItemsByCategory(finalItems);
                RewardTooltip.Get().OpenTooltip(finalItems, tooltipText, (Vector2)GetTooltipPosition(goalID));
            }
        }
    }

    public void OnLeaderboardClicked()
    {
        if(m_Event.schedule.state == ScheduleState.MainPhase || m_Event.schedule.state == ScheduleState.PostPhase)
        {
            VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard, (menu) => 
            {
                // Users without a guild see the personal board, and users in a guild see the guild
                // board.
                menu.Setup(m_Event, (BlitzHelper.currentUser.guild == null) ? "personal" : "guild", 0);
            });
        }
    }

    protected override void OnUpdate()
    {
        //update for count-up progress visual on happening
        if(m_DailyActionsTimer.HasValue) //null when inactive
        {
            //currently jumps between synced state and 0, can change step interval here as desired
            m_DailyActionsTimer = Mathf.Clamp01(m_DailyActionsTimer.Value + Time.deltaTime);

            // Each time the accumulator hits 1 it resets to 0 and the remaining time is recomputed
            // from the server-time timestamp.
            if(m_DailyActionsTimer >= 1)
            {
                m_DailyActionsTimer = 0;

                //update text in case of live visual
                long secsToReset = m_DailyActionResetTimestamp - DBTimeHelper.GetCurrentDBTimestamp();
                // Zero still shows as a time, and only a negative value counts as expired.
                if(secsToReset >= 0)
                {
                    string formattedTime = TimeStringConverter.SecToString((int)secsToReset, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
                    m_DailyActionsTimerText.text = LocUtil.Localize(m_Event.dailyActionsTimerText, formattedTime);
                }
                else //timed out, trigger state switch
                {
                    // Setting the timer to null stops further ticks, so only one progress request
                    // is sent. SetupDailyActions sets the timer back to 1 if the reset still falls
                    // inside the event.
                    m_DailyActionsTimer = null;           
                    GetProgress();
                }
            }
        }
    }

    /// <summary>
    /// Fetches progress first because SetupActionButtonFX and SetupDailyActions read
    /// m_EventProgress.
    /// </summary>
    protected override void OnSetUp()
    {
        m_EventProgress = m_Event.GetProgress();

        //start with all reward menus off. coroutine will switch as needed
        m_Tooltip.gameObject.SetActive(false);
        m_TooltipInputBlocker.SetActive(false);

        SetupInfo();
        SetupActionButtonFX();
        SetupMainReward();
        SetupEventTypeInfo();
        SetupDailyActions();
        SetupOtherEvents();

        //update progress visual before starting collections below so this can be done live when goal collected
        m_PersonalProgressTracker.Setup(m_Event);
        m_SharedProgressTracker.Setup(m_Event);

        List<GSProgressionEventGoal> goalsToCollect = m_Event.GetGoalsNeedingCollection();
        if(goalsToCollect.Count > 0)
        {
            StartCoroutine(CollectRewardsSequence(goalsToCollect));
        }

        // Called right after the coroutine starts. The coroutine itself opens the leaderboard
        // reward menu again at its end if a ranking is still uncollected.
        CheckForLeaderboardRewards();
    }

    /// <summary>
    /// Shows the daily actions only when progress has a positive daily maximum and the new phase is
    /// the main phase.
    /// </summary>
    protected override void OnPhaseChanged(ScheduleState state)
    {
        m_DailyActionsContainer.SetActive(m_EventProgress != null && m_EventProgress.DailyActions != null 
            && m_EventProgress.DailyActions.MaxDailyActions > 0 && state == ScheduleState.MainPhase);
        SetupActionButtonFX();
    }

    /// <summary>
    /// With no actions left, this shows a tooltip and returns before CloseMenu, so the menu stays
    /// open.
    /// </summary>
    protected override void OnActionButtonClicked()
    {
        //player has finished all daily actions
        if(!m_EventProgress.DailyActions.HasActionsRemaining)
        {
            Tooltip.Get().OpenTooltip(m_Event.dailyActionsExceededTooltipID);
            return;
        }

        CloseMenu();

        //handle invasion specific setups, use first phase that isn't missing note text
        InvasionEvent linkedInvasionEvent = GetLinkedEvent<InvasionEvent>(GSSchedule.EventType.InvasionEvent);
        if(linkedInvasionEvent != null)
        {
            GSInvasionEventPhase testPhase = GSInvasionEventPhase.GetCurrentPhase(linkedInvasionEvent);
            // An invasion phase is used only when its note_id is empty and the phase isn't
            // complete yet. Otherwise the progression type decides where to go.
            if(testPhase != null && Core.Str.IsEmpty(testPhase.note_id) && !linkedInvasionEvent.IsCurrentPhaseComplete(testPhase))
            {
                BattleDB.BattleDBItem linkedBattleData = BattleDB.GetBattleByName(testPhase.battle_name);
                if(linkedBattleData != null)
                {
                    //auto-select battle with battle_name through prefs
                    BlitzPlayerPrefs.SetInt(menu_Map.LAST_SELECTED_DIFFICULTY_PREFKEY, 0);
                    BlitzPlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, linkedBattleData.zoneID - 1); //zone id 1-index
                    BlitzPlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, 0);
                    VillageManager.Instance.ButtonMap();
                    return;
                }
            }
        }

        switch (m_Event.progressionType)
        {
            case GSProgressionEvent.ProgressionType.xp:
            case GSProgressionEvent.ProgressionType.item:
                VillageManager.Instance.ButtonMap();
                break;
            case GSProgressionEvent.ProgressionType.bounty:
                OnBountyActionButtonClicked();
                break;
            case GSProgressionEvent.ProgressionType.summon:
                VillageManager.Instance.ButtonSummoner();
                break;
            case GSProgressionEvent.ProgressionType.pvp_kills:
                // Asks for a PvP opponent first, and the versus menu opens only on a successful
                // response.
                BrawlManager.Instance.UpdateOpponent((ServerObj_Response resp) =>
                {
                    if(resp != null && resp.success)
                    {
                        VillageManager.Instance.OpenMenu<menu_PvpVersusMenu>(VillageManager.MenuType.Menu_PvpVersusMenu, 
                            delegate(menu_PvpVersusMenu menu) {
                                menu.Setup(resp, null, true);
                                //link for reopen on action
                                menu.SetOnCloseCallback(OnPvpMenuClosed); 
                            });
                    }
                    else
                    {
                        BrawlManager.Instance.HandleNullBrawlResponse(null);
                    }
                });
                break;
            default:
                Debug.LogWarningFormat("Invalid ProgressionType for event: {0}", m_Event.progressionType);
                break;
        }
    }

    /// <summary>
    /// Sends the player to the map, preselecting a battle that matches the event point rules where
    /// one exists. The last map selection is kept if it already matches.
    /// </summary>
    void OnBountyActionButtonClicked()
    {
        //only bounties should do rules-based map-clicking
        List<GSEventPointRules> goalRules = GSEventPointRules.ByEventID(m_Event.id);
        if(goalRules == null)
        {
            VillageManager.Instance.ButtonMap();
            return;
        }

        //choose last selected map if it matches rules
        int lastZoneSelected = BlitzPlayerPrefs.GetInt(menu_Map.LAST_SELECTED_DIFFICULTY_PREFKEY, 0); //0,1,2 expected
        // The stored location is zero-based, while GetBattlesInZone takes a one-based zone ID, so
        // 1 is added here. For example, a stored 2 becomes zone 3.
        int lastLocationSelected = BlitzPlayerPrefs.GetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, 0) + 1; //returns 0 index
        int lastMissionSelected = BlitzPlayerPrefs.GetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, 0);
        List<BattleDB.BattleDBItem> battles = BattleDB.GetBattlesInZone(lastLocationSelected, lastZoneSelected);
        // The count check keeps a stored mission index past the end of the list from being read.
        if(battles.Count > lastMissionSelected && GSEventPointRules.BattleMatchesRules(battles[lastMissionSelected].ID, goalRules))
        {
            VillageManager.Instance.ButtonMap();
            return;
        }

        //else loop all battles in each zone to match
        Dictionary<int, BattleDB.BattleZone> zones = BattleDB.GetAllBattleZones();
        // Walks zones 1, 2, 3 and so on, stopping at the first missing ID. Any zones after a gap
        // are never searched.
        for(int i = 1; zones.ContainsKey(i); i++)
        {
            BattleDB.BattleZone zone = zones[i];
            // Only difficulty 0 is searched, which matches the difficulty stored below.
            List<BattleDB.BattleDBItem> bZoneBattles = BattleDB.GetBattlesInZone(zone.ID, 0);
            for(int m = 0; m < bZoneBattles.Count; m++)
            {
                BattleDB.BattleDBItem battle = bZoneBattles[m];
                if(GSEventPointRules.BattleMatchesRules(battle.ID, goalRules))
                {
                    //found eligible battle, set stored selections to open
                    //use default "first battle" = easy for rules matching (zero index)
                    BlitzPlayerPrefs.SetInt(menu_Map.LAST_SELECTED_DIFFICULTY_PREFKEY, 0);
                    BlitzPlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, battle.zoneID - 1); //zone id 1-index
                    // The stored mission is the battle's position in the difficulty-0 zone list,
                    // not its ID.
                    BlitzPlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, m); //index in sorted lookup, but on battle index
                    VillageManager.Instance.ButtonMap();
                    return;
                }
            }
        }

        //no eligible battles, show any map
        VillageManager.Instance.ButtonMap();
    }

    void SetupInfo()
    {
        m_TitleBannerImage.color = m_Event.TitleBannerColor;
        m_ActionButtonText.text = LocUtil.Localize(m_Event.actionButtonText);
        m_BelowTitleText.text = LocUtil.Localize(m_Event.belowTitleText);

        // With no tooltip ID, the button is made non-interactive and its bloop effect is turned
        // off, so it doesn't look clickable.
        if(string.IsNullOrEmpty(m_Event.belowTitleTooltipID))
        {
            m_BelowTitleTooltipButton.m_Interactable = false;
            UIButtonBloop bloop = m_BelowTitleTooltipButton.GetComponent<UIButtonBloop>();
            if(bloop != null)
                bloop.enabled = false;
        }
        else
        {
            //set the tooltip and enable the button bloop
            m_BelowTitleTooltipButton.m_Interactable = true;
            m_BelowTitleTooltipButton.SetTooltip(m_Event.belowTitleTooltipID);
            UIButtonBloop bloop = m_BelowTitleTooltipButton.GetComponent<UIButtonBloop>();
            if(bloop != null)
                bloop.enabled = true;
        }
    }

    /// <summary>
    /// The effect shows only while actions remain, the phase is main and the user meets the level
    /// requirement. A missing progress or daily-actions object counts as no actions left.
    /// </summary>
    void SetupActionButtonFX()
    {
        if(m_ActionButtonFX != null)
        {
            bool hasActionsLeft = m_EventProgress != null && m_EventProgress.DailyActions != null && m_EventProgress.DailyActions.HasActionsRemaining;
            //double check events currently running
            m_ActionButtonFX.SetActive(m_Event.actionButtonHasFX && hasActionsLeft && m_Event.schedule.state == ScheduleState.MainPhase 
                && m_Event.schedule.UserMeetsLevelRequirements());
        }
    }

    void SetupMainReward()
    {
        List<GSProgressionEventGoal> personalGoals = m_Event.GetSortedPersonalGoals();
        // Checks the goals list as well, because the last-index read below would throw on an empty
        // list.
        if(personalGoals != null && personalGoals.Count > 0) //built by unity indexes, so double check for goals
        {
            //personal goals includes possible shared but those will be removed by the filter, so pick correctly from end
            GSProgressionEventGoal mainGoal = personalGoals[personalGoals.Count - 1];
            GSItem item = ItemDB.GetItem(mainGoal.rewardItemID);
            if(item != null)
            {
                switch ((ItemCategory)item.category)
                {
                    case ItemCategory.Pack:
                        // A pack shows its first unit. If the pack has no unit, null is passed on
                        // and no hero is set.
                        GSItem heroItem = GetHeroItemFromItemPack(item);
                        SetupMainRewardAsHero(heroItem);
                        break;
                    case ItemCategory.Unit:
                        SetupMainRewardAsHero(item);
                        break;
                    // Passed through, but SetupMainRewardAsHero only acts on Unit items, so
                    // nothing is shown for these.
                    case ItemCategory.MultipurposeItem:
                        SetupMainRewardAsHero(item);
                        break;
                    //type not expected here
                    case ItemCategory.NONE:
                    case ItemCategory.Consumable:
                    case ItemCategory.SummonKey:
                    case ItemCategory.UnitKey:
                    case ItemCategory.InvisibleConsumable:
                    case ItemCategory.Craft:
                    case ItemCategory.UnitExpItem:
                    case ItemCategory.GiveCurrency:
                    case ItemCategory.UnitPiece:
                    case ItemCategory.SpiritPet:
                    case ItemCategory.awakeGem:
                    case ItemCategory.petEgg:
                    case ItemCategory.giveItem:
                    case ItemCategory.PvPPoint:
                    case ItemCategory.PvPChest:
                    case ItemCategory.staminaItem:
                    case ItemCategory.Xp:
                    case ItemCategory.GiveHardCurrency:
                    case ItemCategory.GiveSoftCurrency:
                    case ItemCategory.Dice:
                    case ItemCategory.KeyDust:
                    case ItemCategory.GuildGift:
                    case ItemCategory.Event_Tracked_Item:
                    default:
                        Debug.LogErrorFormat("Non supported item category for reward: {0}", (ItemCategory)item.category);
                        break;

                }
            }
            else
            {
                Debug.LogErrorFormat("Reward item is null with id: {0}", mainGoal.rewardItemID);
            }
        }
    }

    /// <summary>
    /// Sets m_MainRewardCharacter only for Unit items with attributes. Otherwise it keeps its
    /// previous value, which is null on a fresh menu.
    /// </summary>
    void SetupMainRewardAsHero(GSItem item)
    {
        if(item != null && item.category == (int)ItemCategory.Unit)
        {
            List<GSItemAttributes> heroAttribs = ItemDB.GetItemAttributes(item.ID);
            if(heroAttribs != null && heroAttribs.Count > 0)
            {
                //index 0 is class id
                m_MainRewardCharacter = GSCharacter.ByClassID(heroAttribs[0].val1);
                //setup static character for no animations but clicking to view tooltip
                if(m_MainRewardCharacterPortrait != null)
                    m_MainRewardCharacterPortrait.InitializeStaticCharacter(m_MainRewardCharacter);
            }
        }
    }

    /// <summary>
    /// Returns the first Unit in the pack's flattened contents, or null for a non-pack or a pack
    /// with no unit.
    /// </summary>
    GSItem GetHeroItemFromItemPack(GSItem pack)
    {
        if(pack.category == (int)ItemCategory.Pack)
        {
            //get first hero in the pack
            List<GSItem> flattenedItems = CraftingDB.FlattenItem(pack.ID);
            for(int i = 0; i < flattenedItems.Count; i++)
            {
                if(flattenedItems[i].category == (int)ItemCategory.Unit)
                {
                    return flattenedItems[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Item, bounty and PvP events take their icon, tooltip and title from the tracked item. Summon
    /// events set only tooltips, and xp keeps the preset values.
    /// </summary>
    void SetupEventTypeInfo()
    {
        switch (m_Event.progressionType)
        {
            case GSProgressionEvent.ProgressionType.item:
            case GSProgressionEvent.ProgressionType.bounty:
            case GSProgressionEvent.ProgressionType.pvp_kills:
                GSItem objective = ItemDB.GetItem(m_Event.progressionId);
                if(objective != null)
                {
                    //setup progress resource sprite - may have one item setup twice if arrays share entries
                    for(int i = 0; i < m_CurrencySprites.Length; i++)
                    {
                        SetCurrencySprite(m_CurrencySprites[i], objective.img);
                    }

                    //setup resource tooltip
                    for(int i = 0; i < m_TrackedItemTT.Length; i++)
                    {
                        m_TrackedItemTT[i].GenerateFromItem(objective);
                    }

                    //display tracking name
                    m_TrackerTitle.text = objective.localizedDisplayName;
                }
                break;
            case GSProgressionEvent.ProgressionType.summon:
                //summons fall to event conststants set up sprite - setup tooltips, not using item id conversion because not using images
                for(int i = 0; i < m_TrackedItemTT.Length; i++)
                {
                    m_TrackedItemTT[i].SetTooltip(m_Event.resourceTooltipID);
                }
                break;
            case GSProgressionEvent.ProgressionType.xp:
                //these fallback to initialized event values
                break;
            default:
                Debug.LogWarningFormat("Unsupported event type during SetupTypeInfo(): {0}", m_Event.progressionType);
                break;
        }
    }

    //helper for creation of sprite and ui mask for square sprites
    void SetCurrencySprite(SpriteSwapper image, string sprite)
    {
        if(image != null)
        {
            image.SetSprite(sprite, false);

            //there's some stupid goodness here where a large call out merch image would need a custom mask, and tiny ones are squished by masks on icon object
            //so: only use aspect ratio fitter on valid images used above "floating"
            if(m_Event.resourceSpritesFitInParent)
            {
                AspectRatioFitter fitter = image.GetComponent<AspectRatioFitter>();
                if(fitter == null)
                {
                    fitter = image.gameObject.AddComponent<AspectRatioFitter>();
                }
                // 1 is a square ratio, so the sprite fits the smaller side of its parent.
                fitter.aspectRatio = 1; //resource images are all squared by this point
                fitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            }
        }
    }

    /// <summary>
    /// The counter shows only in the main phase with a positive daily maximum. With a maximum of 0,
    /// no text, timestamp or countdown is set up.
    /// </summary>
    void SetupDailyActions()
    {
        m_DailyActionsContainer.SetActive(m_LastState == ScheduleState.MainPhase && m_Event.maxDailyActions > 0);

        if(m_Event.maxDailyActions > 0)
        {
            m_DailyActionsTooltip.SetTooltip(m_Event.dailyActionsTooltipID);

            ProgressionEventDailyActions daData = m_Event.GetProgress().DailyActions;
            int remaining = daData.RemainingActions;
            m_DailyActionsRemainingText.text = LocUtil.Localize(m_Event.dailyActionsRemainingText, remaining, daData.MaxDailyActions);

            //setup countdown for reset
            m_DailyActionResetTimestamp = daData.ResetTimestamp;

            //grey out action button if needed
            if(m_LastState == ScheduleState.MainPhase)
            {
                UIDesaturater desat = m_ActionButton.image.GetComponent<UIDesaturater>();
                if(desat != null)
                {
                    desat.SetGreyscaled(!m_EventProgress.DailyActions.HasActionsRemaining 
                        || !m_Event.schedule.UserMeetsLevelRequirements());
                }
            }

            // Starting at 1 makes the next update refresh the countdown text right away instead of
            // after a second.
            m_DailyActionsTimer = 1; //timer to use below, can reset to 0 for visual

            // Called directly so the countdown text is filled in during setup instead of waiting
            // for the next frame.
            Update(); //while in button mode to start visual countdown
        }
    }

    void SetupOtherEvents()
    {
        SetupDiceEvent(DiceEvent.currentEvent);
    }

    /// <summary>
    /// Hides the dice tracker when there is no dice event. If the tracker reference is null, the
    /// dice event data is set up with nothing hidden.
    /// </summary>
    void SetupDiceEvent(DiceEvent eventData)
    {
        //dice event trackers have no duration, so this not need to be toggled on phase change
        if(eventData != null)
        {
            string eventName = LocUtil.Localize(m_Event.resourceName); //localized name for tracker
            m_DiceEventTracker.Setup(eventData, eventName);
        }
        else if(m_DiceEventTracker != null)
        {
            m_DiceEventTracker.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Asks the server for fresh progress after the daily reset time passes. A null result leaves
    /// the old progress in place.
    /// </summary>
    void GetProgress()
    {
        //check again for progress, nulls if no more actions today so menu will need to be reopened
        ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(m_Event.id, 
            (ProgressionEventProgress progress) =>
            {
                if(progress != null)
                {
                    m_EventProgress = progress;

                    //check for do-over setups on timeout, do not call if state changed before timeout (setup should happen on change in that case)
                    if(m_EventProgress.DailyActions.ResetTimestamp <= DBTimeHelper.ConvertToTimestamp(m_Event.schedule.end))
                    {
                        SetupDailyActions();
                        SetupActionButtonFX();
                    }
                }
            });
    }

    void OnMainRewardClicked()
    {
        //can be null as not applicable for hero-less rewards
        if(m_MainRewardCharacter != null)
        {
            //important that hero is of local IDs/values so as not to cause an error with generating char ID on uptick
            Character reward = Character.FromCharacter(m_MainRewardCharacter, 0, 0, -1, null, null, -1f, BattleInitChar.BossType.NotBoss, 0);
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
            {
                menu.Setup(reward, false);
            });
        }
    }

    void OnCloseButtonClicked()
    {
        CloseMenu();
    }

    void OnPvpMenuClosed()
    {
        //reopen self for add-next-goal-sequence
        VillageManager.Instance.OpenMenu<menu_EventProgression>(VillageManager.MenuType.Menu_EventProgression, 
            delegate(menu_EventProgression menu) {
                menu.Setup(m_Event); //use same event to be safe, tho could also use current event
            });
    }

    /// <summary>
    /// Collects each finished goal in turn: tooltip, server request, reward screen, then a short
    /// pause. The input blocker stays on for the whole run, and the collecting flag is only cleared
    /// after any leaderboard reward menu has been opened.
    /// </summary>
    IEnumerator CollectRewardsSequence(List<GSProgressionEventGoal> goalsToCollect)
    {
        m_CollectingRewards = true;
        m_TooltipInputBlocker.SetActive(true); //block while collections happening
        // Personal goals come before shared ones, and within one type lower requiredCount comes
        // first. For example, personal 10, personal 50, then shared 100.
        goalsToCollect.Sort(CompareGoals); //sort to show personal rewards first

        for(int i = 0; i < goalsToCollect.Count; i++)
        {
            string goalID = goalsToCollect[i].id;
            yield return StartCoroutine(CollectRewardTooltipSequence(goalID));

            //request reward
            ServerManager.Instance.SendMSG_eventCollectProgressionReward(m_Event.id, goalID, (ServerObj_Response response) =>
                {
                    m_PendingRewardResponse = response;
                });

            //have reward, show reward menu and wait for it to close - also updates progress visual behind self
            yield return new WaitWhile(() => m_PendingRewardResponse == null);
            yield return StartCoroutine(CollectRewardMenuSequence(goalID));
            // Cleared only after the reward screen closes, so the next goal's wait can't pass on
            // the previous response.
            m_PendingRewardResponse = null;

            //slight delay for larger cards unraveling
            if(i < goalsToCollect.Count - 1)
                yield return new WaitForSeconds(m_PostRewardOpenDelay);
        }

        //clear after in case alerts outlive menu we need to add to inbox
        AlertManager.Get().ClearNotifications(AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.ProgressionEvent, true);

        m_TooltipInputBlocker.SetActive(false); //remove block

        //if there's a collectable guild or personal pvp result/ranking instead, slide that in
        if((m_PersonalRanking != null && !m_PersonalRanking.Collected) || (m_GuildRanking != null && !m_GuildRanking.Collected))
        {
            OpenLeaderboardRewardMenu();
        }

        m_CollectingRewards = false;
    }

    /// <summary>
    /// Shows the goal's tooltip and then waits for any primary click or tap before the caller goes
    /// on to request the reward, so each goal needs one press from the player.
    /// </summary>
    IEnumerator CollectRewardTooltipSequence(string goalID)
    {
        //setup new singleton applet and show it on target
        RectTransform targetTransform = GetRectTransformForGoal(goalID);

        //setup from data related to goal
        GSProgressionEventGoal goalData = m_Event.GetGoalDataByID(goalID);
        if(goalData != null)
        {
            bool goalCollected = m_Event.GetProgress().IsGoalCollected(goalData.id);
            long progress = (goalData.goalType == "personal") ? m_Event.personalProgress : m_Event.sharedProgress;
            m_Tooltip.Setup(goalData, progress, goalCollected, targetTransform);
        }

        // Checked every frame, so a click that opened the menu can't satisfy it, but the next
        // click anywhere does, even one that lands on the input blocker.
        yield return new WaitUntil(() => {return Input.GetMouseButtonDown(0); });
    }

    /// <summary>
    /// Opens the reward screen for the pending response and returns once its close callback fires.
    /// </summary>
    IEnumerator CollectRewardMenuSequence(string goalID)
    {
        bool menuClosed = false;

        //update progress and goal state for reward ui - do this before awarding reward in case it closes everything back to village
        m_EventProgress.MarkGoalAsCollected(goalID);

        //show reward using last response
        VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, delegate (RewardSequenceScreen menu)
            {
                // The reward screen's close callback is the only thing that ends the wait below.
                menu.Setup(m_PendingRewardResponse, RewardSequenceScreen.Skintype.Events, () => menuClosed = true, null, false);

                //update count visuals and tooltip behind reward
                m_PersonalProgressTracker.UpdateDisplay();
                m_SharedProgressTracker.UpdateDisplay();

                //auto hide tooltip for new animation without respawn delay
                m_Tooltip.gameObject.SetActive(false);
            });

        yield return new WaitUntil(() => {return menuClosed; });
    }

    Vector3 GetTooltipPosition(string goalID)
    {
        RectTransform buttonTransform = GetRectTransformForGoal(goalID);
        // Dividing by the root canvas scale factor turns screen pixels into canvas units for the
        // tooltip.
        Canvas rootCanvas = GetComponentInParent<Canvas>().rootCanvas;
        Vector3 position = RectTransformUtility.WorldToScreenPoint(rootCanvas.GetWorldCamera(), buttonTransform.position) / rootCanvas.scaleFactor;
        return position;
    }

    /// <summary>
    /// Any goal type other than "personal" uses the single shared tooltip button. An unknown goal
    /// ID throws here.
    /// </summary>
    RectTransform GetRectTransformForGoal(string goalID)
    {
        GSProgressionEventGoal goalData = m_Event.GetGoalDataByID(goalID);
        if(goalData.goalType == "personal")
        {
            return m_PersonalProgressTracker.GetTooltipButtonTransform(goalID);
        }
        else
        {
            return m_SharedProgressTracker.GetTooltipButtonTransform();
        }
    }

    /// <summary>
    /// Orders goals by type first and then by requiredCount. Two goals of different types where
    /// neither is "personal" compare equal.
    /// </summary>
    int CompareGoals(GSProgressionEventGoal x, GSProgressionEventGoal y)
    {
        if(x.goalType == y.goalType)
        {
            return x.requiredCount.CompareTo(y.requiredCount); //shared goals remain in order
        }
        else if(x.goalType == "personal")
        {
            //x is personal, y is shared
            return -1;
        }
        else if(y.goalType == "personal")
        {
            //x is shared, y is personal
            return 1;
        }
        return 0;
    }

    public override void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
            return;
        }
    }

    public override void OnEnterVillage()
    {
        // Skipped during the tutorial, when there is no current event, or when the badge is
        // hidden.
        if(IntroTutorialManager.isTutorial || ProgressionEvent.currentEvent == null || !ProgressionEvent.currentEvent.BadgeVisible())
            return; //not relevant to menufy

        //put in queue by day stamp or goals to collect (or both - happens during outage)
        if(!ProgressionEvent.currentEvent.SeenToday() || ProgressionEvent.currentEvent.HasGoalsNeedingCollection())
        {
            VillageManager.MenuQueue.AddFunction(VillageManager.MenuType.Menu_EventProgression, () => {OpenMenu(ProgressionEvent.currentEvent);}, -1);
        }
    }

    //called outside event queue checks above
    public static void OpenMenu(ProgressionEvent progressionEvent)
    {
        // Input is blocked until the menu opens or the request fails, and both paths release it.
        Singleton<LoadingManager>.Instance.EnableInputBlocker();
        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null, -1f);

        //get progress data
        string linkedId = progressionEvent.schedule.linkingId;
        ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(linkedId, 
            (ProgressionEventProgress data) =>
            {
                if(data != null)
                {
                    VillageManager.Instance.OpenMenu<menu_EventProgression>(VillageManager.MenuType.Menu_EventProgression, 
                        delegate(menu_EventProgression menu) {
                            menu.Setup(progressionEvent);
                            Singleton<LoadingManager>.Instance.DisableInputBlocker();
                            Singleton<LoadingManager>.Instance.HideSmallLoad(null);
                        });
                }
                else
                {
                    Debug.LogWarning("Could not get progress for event: " + progressionEvent.id, null);
                    Singleton<LoadingManager>.Instance.DisableInputBlocker();
                    Singleton<LoadingManager>.Instance.HideSmallLoad(null);
                }
            });
    }
}
