/*
 * Drives the daily dungeon screen: a button for each dungeon, a scrolling list of floor rows for
 * the selected dungeon, the cost and unlock rewards of the chosen floor, countdown texts, a hero
 * picker for starting a battle, and a flow for collecting finished rewards. OnEnterVillage builds
 * the dungeon buttons and the hero picker and raises alerts; Setup then picks which dungeon to
 * show and calls SelectedDungeon, which rebuilds the floor rows and selects the current floor.
 * Update counts m_Timer down and calls UpdateTimers about once a second, and UpdateTimers reruns
 * Setup when the current dungeon's day ID changes. PlayerPrefs hold the last seen day ID and
 * whether the info button was opened.
 */
using System.Collections.Generic;
using Core.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class menu_DailyDungeon : GameMenu, IGameMenu
{
    /// <summary>
    /// Sets the PlayerPrefs key under which CheckIfDungeonChanged and DungeonChanged store the last
    /// seen dungeon day ID.
    /// </summary>
    static menu_DailyDungeon()
    {
        CURRENT_DAILY_DUNGEON_PREFKEY = "CurrentDailyDungeon";
    }

    public menu_DailyDungeon()
    {
        this.m_Buttons = new List<listItem_DailyDungeonButton>();
        this.m_Floors = new List<listItem_DailyDungeonFloor>();
        this.m_FloorRewards = new List<listItem_PvpMainHorizontalReward>();
        // Starting below zero makes the first Update call UpdateTimers at once.
        this.m_Timer = -1f;
    }

    /// <summary>
    /// Returning false asks for the menu to be kept when closed, so the buttons built in
    /// OnEnterVillage and the reused floor rows outlive one opening.
    /// </summary>
    public override bool DestroyOnClose()
    {
        return false;
    }

    public void ChangeTopConfig()
    {
        // Does nothing when no VillageManager instance exists.
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(true, false, false, false, false, false, false, false, false, true,
                ReadoutEvent.ReadoutCategory.dailyDungeon, false, false, false);
        }
    }

    private void SetInfoSeen()
    {
        // Stored as 1; GetInfoSeen treats any other value, including a missing key, as not seen.
        PlayerPrefs.SetInt("DailyDungeonInfoSeen", 1);
    }

    private bool GetInfoSeen()
    {
        return PlayerPrefs.GetInt("DailyDungeonInfoSeen", 0) == 1;
    }

    private bool RewardsAvailable()
    {
        // True while Setup has cached a dungeon whose rewards can be collected.
        return this.m_DungeonWithCollectableRewards != null;
    }

    public override void OnEnterVillage()
    {
        // Each dungeon in sorted order gets a clone of the source button, placed as a sibling of
        // it, so the clones share the template's layout group.
        List<GSDailyDungeon> sortedList = GSDailyDungeon.GetSortedList();
        using (List<GSDailyDungeon>.Enumerator enumerator = sortedList.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                GSDailyDungeon dungeon = enumerator.Current;
                listItem_DailyDungeonButton dungeonButton = Object.Instantiate<listItem_DailyDungeonButton>(
                    this.m_SourceDungeonButton);
                dungeonButton.transform.SetParent(this.m_SourceDungeonButton.transform.parent, false);
                dungeonButton.Inititalize(dungeon, new System.Action<GSDailyDungeon>(this.SelectedDungeon));
                this.m_Buttons.Add(dungeonButton);
            }
        }

        // The templates are hidden so that only the clones and the floor rows made from them are
        // shown.
        this.m_SourceDungeonButton.gameObject.SetActive(false);
        this.m_SourceDungeonFloor.gameObject.SetActive(false);
        // The hero picker is made once and kept hidden until ButtonBattle opens it.
        this.m_HeroPicker = Object.Instantiate<subMenu_HeroPicker>(this.m_HeroPickerPrefab);
        this.m_HeroPicker.transform.SetParent(base.transform, false);
        this.m_HeroPicker.gameObject.SetActive(false);
        this.m_InfoButton.onClick.AddListener(this.OnInfoButtonClick);
        Tweening.ScaleTween infoButtonTween = this.m_InfoButton.GetComponent<Tweening.ScaleTween>();
        if (infoButtonTween != null)
        {
            // The info button keeps its scale tween running until the player has opened the info
            // once.
            infoButtonTween.enabled = !this.GetInfoSeen();
        }

        if (DailyDungeonManager.Instance.GetDungeonWithCollectableRewards() != null)
        {
            AlertManager.Notify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.ActionAvailable,
                AlertManager.AlertCategory.DailyDungeon);
        }

        string dungeonDayID =
            this.GetDungeonDayID(DailyDungeonManager.Instance.GetCurrentDungeon(false));
        // CheckIfDungeonChanged runs before the empty check, so the stored ID is updated even when
        // there is no current dungeon; the New alert is raised only for a changed, non-empty ID.
        if (this.CheckIfDungeonChanged(dungeonDayID) && !Core.Str.IsEmpty(dungeonDayID))
        {
            AlertManager.Notify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.New,
                AlertManager.AlertCategory.DailyDungeon);
        }
    }

    private string GetDungeonDayID(GSDailyDungeon dungeon)
    {
        // A null dungeon maps to an empty ID, so "no current dungeon" compares as its own value.
        if (dungeon == null)
        {
            return Core.Str.EMPTY;
        }

        DailyDungeonProgress progress =
            DailyDungeonManager.Instance.GetProgress(dungeon.id);
        return progress.dayID;
    }

    private bool CheckIfDungeonChanged(string currentDungeonTimestampID)
    {
        // For example, stored "A" and current "B": progress is refreshed, "B" is stored and true
        // is returned; a second call with "B" returns false.
        if (!Core.Str.Equals(currentDungeonTimestampID,
            PlayerPrefs.GetString(menu_DailyDungeon.CURRENT_DAILY_DUNGEON_PREFKEY, Core.Str.EMPTY)))
        {
            DailyDungeonManager.Instance.UpdateProgress();
            PlayerPrefs.SetString(menu_DailyDungeon.CURRENT_DAILY_DUNGEON_PREFKEY, currentDungeonTimestampID);
            return true;
        }

        return false;
    }

    public void Setup()
    {
        // This first lookup decides only whether the inactive popup shows; the field is fetched
        // again with true further down.
        this.m_CurrentDungeon = DailyDungeonManager.Instance.GetCurrentDungeon(false);
        string dungeonDayID = this.GetDungeonDayID(this.m_CurrentDungeon);
        this.CheckIfDungeonChanged(dungeonDayID);
        // While a collect request is pending, the cached rewards dungeon is kept so the reply
        // handler still sees it.
        if (!this.m_CollectingRewards)
        {
            this.m_DungeonWithCollectableRewards =
                DailyDungeonManager.Instance.GetDungeonWithCollectableRewards();
        }

        // The popup shows at most once per enable, and only when there are no rewards to collect,
        // no collect request pending and no current dungeon.
        this.m_InactivePopup.SetActive(!this.m_SeenInactivePopup && !this.m_CollectingRewards &&
                                       !this.RewardsAvailable() &&
                                       this.m_CurrentDungeon == null);
        this.m_SeenInactivePopup = (this.m_SeenInactivePopup || this.m_InactivePopup.activeSelf);
        this.m_CurrentDungeon = DailyDungeonManager.Instance.GetCurrentDungeon(true);
        // The shown dungeon is chosen in this order: one with rewards, then the current one, then
        // the next one, then the first in sorted order.
        if (this.RewardsAvailable())
        {
            this.SelectedDungeon(this.m_DungeonWithCollectableRewards);
            this.SetupRewards();
        }
        else if (this.m_CurrentDungeon != null)
        {
            this.SelectedDungeon(this.m_CurrentDungeon);
        }
        else
        {
            GSDailyDungeon nextDungeon = DailyDungeonManager.Instance.GetNextDungeon();
            if (nextDungeon == null)
            {
                // Requires the sorted list to hold at least one dungeon.
                this.SelectedDungeon(GSDailyDungeon.GetSortedList()[0]);
            }
            else
            {
                this.SelectedDungeon(nextDungeon);
            }
        }

        // Also restarts the one-second countdown used by Update.
        this.UpdateTimers();
        // Opening the screen clears the New alert raised in OnEnterVillage.
        AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.New,
            AlertManager.AlertCategory.DailyDungeon);
    }

    /// <summary>
    /// Same check and store as CheckIfDungeonChanged, but without refreshing progress.
    /// </summary>
    private bool DungeonChanged(string currentDungeonID)
    {
        if (!Core.Str.Equals(currentDungeonID,
            PlayerPrefs.GetString(menu_DailyDungeon.CURRENT_DAILY_DUNGEON_PREFKEY, Core.Str.EMPTY)))
        {
            PlayerPrefs.SetString(menu_DailyDungeon.CURRENT_DAILY_DUNGEON_PREFKEY, currentDungeonID);
            return true;
        }

        return false;
    }

    private void SetupRewards()
    {
        this.m_CollectRewardsButton.interactable = true;
        this.m_CollectRewardsButton.gameObject.SetActive(true);
        // Needs SelectedDungeon to have run first, so that m_CurrentFloorIndex points to an
        // existing floor row for the icon to follow.
        this.m_CollectRewardsIcon.SetTarget(this.m_Floors[this.m_CurrentFloorIndex].transform as RectTransform);
        this.m_CollectRewardsIcon.MatchPositionEvent();
    }

    private void SelectedDungeon(GSDailyDungeon dungeon)
    {
        // Forces UpdateTimers on the next frame so the inactive text matches the new selection.
        this.m_Timer = -1f;
        this.m_SelectedDungeon = dungeon;
        this.m_SelectedDungeonIsCurrent = (this.m_CurrentDungeon != null &&
                                          Core.Str.Equals(this.m_CurrentDungeon.id, this.m_SelectedDungeon.id));

        foreach (listItem_DailyDungeonButton dungeonButton in this.m_Buttons)
        {
            dungeonButton.SetSelected(this.m_SelectedDungeon);
        }

        foreach (GameObject affinityImage in this.AffinityImages)
        {
            // An affinity image is shown when its GameObject name starts with the dungeon's
            // affinity string.
            affinityImage.SetActive(Core.Str.StartsWith(affinityImage.name, this.m_SelectedDungeon.affinity));
        }

        this.m_ActiveDungeonImage.SetActive(this.m_SelectedDungeonIsCurrent);
        this.m_FloorsScrollRect.StopMovement();
        // Resets the floor list to its top before rows are rebuilt.
        this.m_FloorsScrollRect.content.anchoredPosition = Vector2.zero;
        List<GSDailyDungeonFloor> floors = this.m_SelectedDungeon.GetFloors();
        DailyDungeonProgress progress = DailyDungeonManager.Instance.GetProgress(this.m_SelectedDungeon.id);
        bool rewardsForSelected = this.RewardsAvailable() &&
                                  Core.Str.Equals(this.m_DungeonWithCollectableRewards.id, this.m_SelectedDungeon.id);
        // With rewards pending for this dungeon, the row shown is the one before
        // progress.floorIndex, on its last battle. For example, floorIndex 3, and a floor 2 with 5
        // battles, gives floor 2 and battle 4.
        if (rewardsForSelected)
        {
            this.m_CurrentFloorIndex = progress.floorIndex - 1;
        }
        else
        {
            this.m_CurrentFloorIndex = progress.floorIndex;
        }

        // Clamps to the last floor so a finished dungeon cannot index past the list.
        this.m_CurrentFloorIndex = Mathf.Min(this.m_CurrentFloorIndex, floors.Count - 1);
        this.m_CurrentBattleIndex = (!rewardsForSelected
            ? progress.battleIndex
            : floors[this.m_CurrentFloorIndex].GetBattleCount() - 1);
        // Shows at most five floors past the current one. For example, current 2 of 10 floors
        // gives min(8, 10) = 8 rows; current 7 gives all 10.
        int shownFloorCount = Mathf.Min(this.m_CurrentFloorIndex + 1 + 5, floors.Count);
        // Runs over the larger of the shown count and the existing rows, so surplus rows are
        // hidden. Rows are made on demand and reused on later selections.
        for (int i = 0; i < shownFloorCount || i < this.m_Floors.Count; i++)
        {
            GSDailyDungeonFloor floor = (i < shownFloorCount) ? floors[i] : null;
            if (i >= shownFloorCount)
            {
                this.m_Floors[i].gameObject.SetActive(false);
            }
            else
            {
                listItem_DailyDungeonFloor floorItem = null;
                if (i >= this.m_Floors.Count)
                {
                    floorItem = Object.Instantiate<listItem_DailyDungeonFloor>(this.m_SourceDungeonFloor);
                    floorItem.transform.SetParent(this.m_SourceDungeonFloor.transform.parent, false);
                    floorItem.Initialize(new System.Action<GSDailyDungeonFloor, GSDailyDungeonBattle>(this.OnFloorSelected));
                    this.m_Floors.Add(floorItem);
                }
                else
                {
                    floorItem = this.m_Floors[i];
                }

                floorItem.gameObject.SetActive(true);
                floorItem.ShowFloor(i, floor, this.m_CurrentFloorIndex, this.m_CurrentBattleIndex,
                    this.m_SelectedDungeonIsCurrent, this.RewardsAvailable());
                // Rows up to and including the current floor are unlocked.
                floorItem.SetUnlocked(i <= this.m_CurrentFloorIndex, this.m_SelectedDungeonIsCurrent);
            }
        }

        // Asks the current floor's row to act as if its select button were clicked.
        this.m_Floors[this.m_CurrentFloorIndex].OnClickSelectButton();
        this.m_GoButton.gameObject.SetActive(this.m_SelectedDungeonIsCurrent);
        this.m_InactiveButton.gameObject.SetActive(!this.m_SelectedDungeonIsCurrent);
        this.m_FloorInfoButton.SetTooltip(this.m_SelectedDungeon.tooltipID);
        this.m_InactiveText.transform.parent.gameObject.SetActive(!this.m_SelectedDungeonIsCurrent);
        UIDesaturater.SetDesaturated(this.m_FloorImage.gameObject, !this.m_SelectedDungeonIsCurrent);
    }

    /// <summary>
    /// Forces a layout pass first, so row positions are up to date after rows were shown or hidden.
    /// </summary>
    private void ScrollToSelectedFloor()
    {
        this.m_FloorsScrollRect.StopMovement();
        UILayout.ForceLayoutUpdate(this.m_FloorsScrollRect.content.gameObject);
        Rect viewportRect = this.m_FloorsScrollRect.viewport.rect;
        RectTransform rowTransform = this.m_Floors[this.m_SelectedFloor.floorIndex].transform as RectTransform;
        // Adds the content offset to the row's position to get the row centre in viewport space.
        // Five units of padding are kept above and below.
        float rowCentreY = rowTransform.anchoredPosition.y + this.m_FloorsScrollRect.content.anchoredPosition.y;
        float halfRowHeight = rowTransform.rect.height / 2f;
        float rowTop = rowCentreY + halfRowHeight + 5f;
        float rowBottom = rowCentreY - halfRowHeight - 5f;
        float scrollDelta = 0f;
        // The content moves only by the overshoot. For example, viewport yMin -400 and yMax 0 with
        // a row centre -420 and half height 40 give top -375 and bottom -465, so content moves up
        // by -400 - (-465) = 65.
        if (rowTop > viewportRect.yMax)
        {
            scrollDelta = viewportRect.yMax - rowTop;
        }
        else if (rowBottom < viewportRect.yMin)
        {
            scrollDelta = viewportRect.yMin - rowBottom;
        }

        this.m_FloorsScrollRect.content.anchoredPosition = new Vector2(this.m_FloorsScrollRect.content.anchoredPosition.x,
            this.m_FloorsScrollRect.content.anchoredPosition.y + scrollDelta);
    }

    private void OnFloorSelected(GSDailyDungeonFloor floor, GSDailyDungeonBattle battle)
    {
        // Only the row whose index matches the chosen floor is marked selected.
        for (int i = 0; i < this.m_Floors.Count; i++)
        {
            this.m_Floors[i].SetSelected(i == floor.floorIndex, this.m_SelectedDungeonIsCurrent);
        }

        this.m_SelectedFloor = floor;
        this.m_SelectedBattle = battle;
        this.ScrollToSelectedFloor();
        // Title is the upper-cased dungeon name followed by the 1-based floor number.
        this.m_FloorNameText.text = Core.Str.Build(
            LocUtil.Localize(this.m_SelectedDungeon.dungeonName, I2.Loc.Localize.TermModification.ToUpper), " ",
            LocUtil.Localize("TXT_SCRIPTS_DraftDungeon_FloorNumber", this.m_SelectedFloor.floorIndex + 1));
        DB.CraftingDB.CraftCosts craftCosts =
            GSItemMultipurpose.Cost(this.m_SelectedFloor.battleCostItemMpNameID);
        DB.StoreDB.DisplayCost(craftCosts, this.m_CostImage, this.m_CostText);
        bool canAfford = DB.StoreDB.CanAfford(craftCosts, false);
        // Go needs both enough cost items and the current dungeon; the out-of-tickets button
        // reacts only when the cost can't be paid.
        this.m_GoButton.interactable = (canAfford && this.m_SelectedDungeonIsCurrent);
        this.m_OutOfTicketsButton.m_Interactable = !canAfford;
        // Unlock rewards are shown for the current floor and later ones; earlier floors hide the
        // whole reward panel.
        if (floor.floorIndex >= this.m_CurrentFloorIndex)
        {
            this.m_FloorRewardsParent.parent.gameObject.SetActive(true);
            List<DB.CraftingDB.QuantityChanceItem> rewardItems =
                DB.CraftingDB.FlattenMultipurposeQC(this.m_SelectedFloor.unlockRewardItemMpNameID);
            for (int i = 0; i < rewardItems.Count; i++)
            {
                // Reward rows are reused by index and new ones are made from the prefab with their
                // background hidden; rows past the reward count are hidden below.
                if (i < this.m_FloorRewards.Count)
                {
                    this.m_FloorRewards[i]
                        .SetupWithQCItem(rewardItems[i].item, rewardItems[i].minQuantity, rewardItems[i].maxQuantity);
                    this.m_FloorRewards[i].gameObject.SetActive(true);
                }
                else
                {
                    GameObject rewardObject = Object.Instantiate(this.m_PvpRewardListItemPrefab);
                    listItem_PvpMainHorizontalReward rewardItem =
                        rewardObject.GetComponent<listItem_PvpMainHorizontalReward>();
                    rewardItem.m_Background.SetActive(false);
                    rewardItem.SetupWithQCItem(rewardItems[i].item, rewardItems[i].minQuantity, rewardItems[i].maxQuantity);
                    rewardItem.transform.SetParent(this.m_FloorRewardsParent, false);
                    this.m_FloorRewards.Add(rewardItem);
                }
            }

            for (int j = rewardItems.Count; j < this.m_FloorRewards.Count; j++)
            {
                this.m_FloorRewards[j].gameObject.SetActive(false);
            }
        }
        else
        {
            this.m_FloorRewardsParent.parent.gameObject.SetActive(false);
        }
    }

    public void ButtonBattle()
    {
        if (this.m_SelectedFloor == null)
        {
            return;
        }

        DB.CraftingDB.CraftCosts craftCosts =
            GSItemMultipurpose.Cost(this.m_SelectedFloor.battleCostItemMpNameID);
        // The cost is checked again here, not only through the Go button's interactable state.
        if (!DB.StoreDB.CanAfford(craftCosts, false))
        {
            return;
        }

        // The main layer is hidden while the picker is open; OnHeroPickerBack restores it.
        this.m_HeroPicker.gameObject.SetActive(true);
        this.m_MainLayer.gameObject.SetActive(false);
        this.m_HeroPicker.SetUpDailyDungeonBattle(this.m_SelectedBattle.battleID, new System.Action(this.OnHeroPickerBattle),
            new System.Action(this.OnHeroPickerBack), this.m_SelectedFloor.affinityRestriction);
    }

    private void OnHeroPickerBack()
    {
        this.m_MainLayer.gameObject.SetActive(true);
        // The day may have changed while the picker was open, so the timers and dungeon are
        // checked again.
        this.UpdateTimers();
    }

    private void OnHeroPickerBattle()
    {
        LoadingManager.Instance.ShowBigLoad(null, -1f, null, GameState.None, GameMode.None);
        List<Character> heroes = new List<Character>();
        foreach (int unitID in this.m_HeroPicker.GetSelectedUnits())
        {
            // Entries of -1 are empty picker slots; the rest index into the current user's units.
            if (unitID != -1)
            {
                heroes.Add(BlitzHelper.currentUser.units[unitID]);
            }
        }

        // The battle is recorded with the dungeon manager before the battle itself is started.
        DailyDungeonManager.Instance.StartBattle(this.m_SelectedDungeon.id, this.m_SelectedFloor.floorIndex,
            this.m_SelectedBattle.battleIndex);
        BattleStart.StartDailyDungeonBattle(heroes, this.m_SelectedBattle.battleID);
    }

    public void ButtonCollectRewards()
    {
        if (!this.RewardsAvailable())
        {
            return;
        }

        // The flag keeps Setup from replacing the cached rewards dungeon while the request is
        // pending, and the disabled button stops a second request.
        this.m_CollectingRewards = true;
        this.m_CollectRewardsButton.interactable = false;
        ServerManager.Instance.SendMSG_DailyDungeonCollectRewards(this.m_DungeonWithCollectableRewards.id,
            new System.Action<ServerObjects.ServerObj_Response>(this.OnRewardsCollected));
    }

    private void OnRewardsCollected(ServerObjects.ServerObj_Response response)
    {
        // Marks the rewards collected, then opens the reward sequence with Setup as its callback,
        // so the menu rebuilds once the sequence ends. The collect flag is cleared after the menu
        // is opened.
        DailyDungeonManager.Instance.CollectedDungeonRewards(this.m_DungeonWithCollectableRewards.id);
        RewardSequenceScreen rewardSequenceScreen =
            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence,
                delegate (RewardSequenceScreen menu)
                {
                    this.m_CollectRewardsButton.gameObject.SetActive(false);
                    menu.Setup(response, RewardSequenceScreen.Skintype.Events, new System.Action(this.Setup), null, false);
                });
        AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.ActionAvailable,
            AlertManager.AlertCategory.DailyDungeon);
        this.m_CollectingRewards = false;
    }

    private void UpdateTimers()
    {
        // Restarts the one-second countdown that Update runs down.
        this.m_Timer = 1f;
        // A changed day ID means the current dungeon moved on: the hero picker is closed and Setup
        // rebuilds everything. Setup stores the newly fetched dungeon and calls this method again,
        // where the IDs then match.
        if (!Core.Str.Equals(this.GetDungeonDayID(this.m_CurrentDungeon),
            this.GetDungeonDayID(DailyDungeonManager.Instance.GetCurrentDungeon(true))))
        {
            if (this.m_HeroPicker != null && this.m_HeroPicker.gameObject.activeSelf)
            {
                this.m_HeroPicker.gameObject.SetActive(false);
                this.m_MainLayer.gameObject.SetActive(true);
            }

            this.Setup();
            return;
        }

        if (this.m_CurrentDungeon == null)
        {
            DailyDungeonProgress nextProgress = DailyDungeonManager.Instance.GetNextProgress();
            // Seconds until the next dungeon starts, or zero when none is scheduled; cast to int
            // for formatting.
            long secondsToStart = (nextProgress == null) ? 0L : (nextProgress.startTime - DBTimeHelper.GetCurrentDBTimestamp());
            this.m_TimerLabel.text = I2.Loc.ScriptLocalization.TXT_UI_DailyDungeon_DungeonStartsIn;
            this.m_TimerText.text =
                TimeStringConverter.SecToString((int) secondsToStart,
                    TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
        }
        else
        {
            DailyDungeonProgress progress =
                DailyDungeonManager.Instance.GetProgress(this.m_CurrentDungeon.id);
            long secondsToEnd =
                (progress == null) ? 0L : (progress.SafeEndTime - DBTimeHelper.GetCurrentDBTimestamp());
            this.m_TimerLabel.text = I2.Loc.ScriptLocalization.TXT_UI_DailyDungeon_DungeonEndsIn;
            this.m_TimerText.text =
                TimeStringConverter.SecToString((int) secondsToEnd,
                    TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
        }

        // The inactive text always counts down to the selected dungeon's start, even when that
        // text is hidden because the selected dungeon is current.
        DailyDungeonProgress selectedProgress = DailyDungeonManager.Instance.GetProgress(this.m_SelectedDungeon.id);
        long secondsToSelectedStart = selectedProgress.startTime - DBTimeHelper.GetCurrentDBTimestamp();
        this.m_InactiveText.text = LocUtil.Localize("TXT_UI_DailyDungeon_InactiveTime",
            TimeStringConverter.SecToString((int) secondsToSelectedStart,
                TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros));
    }

    protected override void Update()
    {
        base.Update();
        // Unscaled time keeps the countdown running whatever the game's time scale is.
        this.m_Timer -= Time.unscaledDeltaTime;
        if (this.m_Timer < 0f)
        {
            this.UpdateTimers();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Lets the inactive popup show again the next time the menu is enabled.
        this.m_SeenInactivePopup = false;
    }

    private void OnInfoButtonClick()
    {
        // Stores the seen flag and stops the tween, matching the check made in OnEnterVillage.
        SetInfoSeen();
        Tweening.ScaleTween infoButtonTween = this.m_InfoButton.GetComponent<Tweening.ScaleTween>();
        if (infoButtonTween != null)
        {
            infoButtonTween.enabled = false;
        }
    }
}
