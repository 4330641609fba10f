/*
 * Runs the side-quest screen, which switches between three panels (progress, quest list and team
 * select) and records the visible one in currentState. Setup wires the buttons and builds three
 * SideQuestFrame slots whose callbacks lead back into this class. Each panel switch can reload
 * data from SideQuestManager or ServerManager, and the callbacks redraw the frames or list items
 * when the data arrives. Starting a quest follows one path: pick a slot, open the quest list,
 * choose a quest to reach team select, then StartQuest sends the accept and reloads progress.
 * Static helpers check hero requirements and free slots, and the PrintTime coroutine counts down
 * the list-refresh timer.
 */
using I2.Loc;
using ServerObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DB;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static UnityEngine.UI.CanvasScaler;

public partial class menu_SideQuests : GameMenu, IGameMenu
{
    /// <summary>
    /// Creates both lists up front so that Setup and LoadSideQuests can add to them and clear them
    /// without null checks.
    /// </summary>
    public menu_SideQuests()
    {
        this.questFrames = new List<SideQuestFrame>();
        this.questListItems = new List<SideQuestListItem>();
    }

    /// <summary>
    /// The initialized flag makes repeat calls return early, so listeners are not added twice and
    /// no extra frames are spawned.
    /// </summary>
    public void Setup()
    {
        if (this.initialized)
        {
            return;
        }
        // The quest list stays invisible until LoadSideQuestsToPickFrom fills it and sets alpha to
        // 1.
        questListCanvasGroup.alpha = 0;
        this.initialized = true;
        m_ConfirmPopup.SetActive(false);
        this.progressButton.onClick.AddListener(delegate
        {
            ClickedProgressButton();
        });
        this.questListButton.onClick.AddListener(delegate
        {
            ClickedQuestListButton();
        });
        this.refreshQuestButton.onClick.AddListener(delegate
        {
            // The refresh request is sent only if the player answers yes in the confirmation
            // popup.
            PopupManager.Instance().NewYesNoPopup(ScriptLocalization.TXT_UI_SideQuests_RefreshQuests.ToUpper(), ScriptLocalization.TXT_SCRIPTS_SideQuests_RefreshQuestsAreYouSure, delegate(bool result) {
                if (result)
                {
                    RefreshSideQuestsToPickFrom();
                }
            });
        });
        teamSelect = this.teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();
        // Frames are added in order, so index i in questFrames equals slotNumber i.
        // LoadUserSideQuests and GetOpenQuestSlot both rely on this order.
        for (int i = 0; i < 3; i++)
        {
            GameObject questFrameGO = UnityEngine.Object.Instantiate<GameObject>(this.questFramePrefab);
            questFrameGO.transform.SetParent(this.QuestFrameSpawn, false);
            questFrameGO.transform.localPosition = UnityEngine.Vector3.zero;
            SideQuestFrame questFrame = questFrameGO.GetComponent<SideQuestFrame>();
            questFrame.pickQuestButtonCb = new System.Action<int>(ClickedPickQuestButton);
            questFrame.openChestButtonCb = new System.Action<UserSideQuest, string>(ClickedOpenChestButton);
            questFrame.failButtonCb = new System.Action<UserSideQuest>(ClickedFailButton);
            questFrame.speedUpButtonCb = new System.Action<int>(ClickedSpeedUpButton);
            questFrame.progressCb = new System.Action<bool, bool>(ClickedProgressButton);
            // Each frame stays hidden until LoadUserSideQuests initializes it and sets alpha to 1.
            questFrame.canvasGroup.alpha = 0;
            this.questFrames.Add(questFrame);
            questFrame.slotNumber = i;
        }

        // A state other than progress is set on purpose, so the state check in the following
        // ClickedProgressButton call passes and the progress panel loads.
        this.currentState = ScreenState.teamSelect;
        refreshGO.gameObject.SetActive(false);
        ClickedProgressButton();
    }

    /// <summary>
    /// Opens team select for the chosen quest and sets StartQuest as the fight callback. It returns
    /// at once if every unlocked slot already holds a quest.
    /// </summary>
    void ClickedGOButton(UserSideQuest selectedUserSideQuest)
    {
        if(AreQuestSlotsFull())
        {
            return;
        }
        LoadingManager.Instance.EnableInputBlocker();
        LoadingManager.Instance.DisableInputBlocker();

        Debug.Log("Now to assign heros on team Select!");
        this.progressGO.SetActive(false);
        this.questListGO.SetActive(false);
        this.teamSelectGO.SetActive(true);
        if (teamSelect != null)
        {
            this.currentState = ScreenState.teamSelect;
            teamSelect.Initialize(selectedUserSideQuest);
            teamSelect.fightButtonCb = new System.Action<UserSideQuest>(StartQuest);
        }
    }

    /// <summary>
    /// Records the frame's slot, then opens the quest list for that slot so a quest picked there
    /// goes into this frame.
    /// </summary>
    void ClickedPickQuestButton(int slot)
    {
        Debug.Log("Pick Quest Button " + slot);
        currentSlot = slot;
        ClickedQuestListButton(slot: slot);
    }

    /// <summary>
    /// Asks the server to finish the quest with this ID early. On success it updates alerts, sends
    /// analytics for the quest with the matching ID (null if none matches) and forces a progress
    /// reload. A failed or null response only clears the loader and the blocker.
    /// </summary>
    void ClickedSpeedUpButton(int ID)
    {
        Debug.Log("Speedup Button " + ID);
        LoadingManager.Instance.ShowSmallLoad(0.8f);
        LoadingManager.Instance.EnableInputBlocker();

        // The small loader and input blocker are cleared once the response arrives.
        ServerManager.Instance.SendMSG_hurrySideQuest(ID, delegate (ServerObj_Response resp)
        {
            LoadingManager.Instance.HideSmallLoad();
            LoadingManager.Instance.DisableInputBlocker();
            if (resp != null)
            {
                if (resp.success)
                {
                    Debug.Log("We had enough crowns and made it!");
                    AlertManager.UpdateSideQuestNotifications(resp.sideQuests);
                    if (resp.sideQuests != null)
                    {
                        AnalyticsManager.Instance.DoSideQuestEnd(resp.sideQuests.FirstOrDefault(x => x.ID == ID));
                    }
                    ClickedProgressButton(true, true);
                }
                else
                {
                    Debug.Log("Speed up request failed!");
                }
            }
        });
    }
    void ClickedOpenChestButton(UserSideQuest userSideQuest, string difficulty)
    {
        // The blocker turned on here is turned off when the collect response arrives.
        LoadingManager.Instance.EnableInputBlocker();
        // Maps the difficulty string to a reward skin: "Medium" and "Hard" get their own skins.
        // Any other value, including "Easy" or null, falls to the default Corbie skin.
        RewardSequenceScreen.Skintype skinToUse = RewardSequenceScreen.Skintype.Corbie;
        switch (difficulty)
        {
            case "Medium":
                skinToUse = RewardSequenceScreen.Skintype.Medium;
                break;
            case "Hard":
                skinToUse = RewardSequenceScreen.Skintype.Hard;
                break;
            default:
                skinToUse = RewardSequenceScreen.Skintype.Corbie;
                break;
        }
        Debug.Log("Open Chest Button for " + userSideQuest.slot + " ID = "+ userSideQuest.ID);
        ServerManager.Instance.SendMSG_collectSideQuest(userSideQuest.ID, delegate (ServerObj_Response resp)
        {
            LoadingManager.Instance.DisableInputBlocker();
            if (resp != null)
            {
                if (resp.success)
                {
                    Debug.Log("We successfully collected a quest");
                    AlertManager.Get().ClearNotification(userSideQuest.ID, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.SideQuest, true);
                    DB.SideQuestDB.SideQuest sideQuest = DB.SideQuestDB.GetSideQuestById(userSideQuest.sideQuestID);
                    // The reward sequence opens only if it is not already open, and its end
                    // callback forces a progress reload. OnSideQuestComplete runs whether or not
                    // the menu was opened.
                    if (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence))
                    {
                        VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (RewardSequenceScreen menu) => menu.Setup(resp, skinToUse, () =>
                        {
                            Debug.Log("End of reward sequence refreshing progress");
                            ClickedProgressButton(true, true);
                        }, sideQuest,false));
                    }

                    QuestManager.Instance.OnSideQuestComplete(userSideQuest);
                }
                else
                {
                    Debug.Log("Unsuccessfyl in collecting a quest");
                }
            }
        });
    }

    /// <summary>
    /// Sends the same collect message as the chest path, but with no input blocker. On success it
    /// opens the quest list for the freed slot so a new quest can be chosen. This has no effect if
    /// the list panel is already showing.
    /// </summary>
    void ClickedFailButton(UserSideQuest userSideQuest)
    {
        Debug.Log("Open Chest Button for " + userSideQuest.slot + " ID = " + userSideQuest.ID);
        ServerManager.Instance.SendMSG_collectSideQuest(userSideQuest.ID, delegate (ServerObj_Response resp)
        {
            if (resp != null)
            {
                if (resp.success)
                {
                    Debug.Log("We successfully collected a quest");
                    AlertManager.UpdateSideQuestNotifications(resp.sideQuests);
                    ClickedQuestListButton(slot: userSideQuest.slot);
                }
                else
                {
                    Debug.Log("Unsuccessfyl in collecting a quest");
                }
            }
        });
    }
    /// <summary>
    /// Does nothing while the progress panel is already active unless forceReload is true. For this
    /// reason, callers that follow a server change pass (true, true) to redraw the frames.
    /// </summary>
    void ClickedProgressButton(bool refresh = true, bool forceReload = false)
    {
        if (forceReload || this.currentState != ScreenState.progress)
        {
            this.currentState = ScreenState.progress;
            this.progressGO.SetActive(true);
            this.questListGO.SetActive(false);
            selectedProgressImage.enabled = true;
            selectedQuestListImage.enabled = false;

            if (refresh)
            {
                LoadUserSideQuests();
            }
        }
    }

    /// <summary>
    /// Has no force option, so it does nothing if the list panel is already active.
    /// </summary>
    void ClickedQuestListButton(bool refresh = true, int slot = -1)
    {
        if (this.currentState != ScreenState.questList)
        {

            this.currentState = ScreenState.questList;
            this.progressGO.SetActive(false);
            this.questListGO.SetActive(true);
            selectedProgressImage.enabled = false;
            selectedQuestListImage.enabled = true;

            // A slot of -1 means "use the first open slot". GetOpenQuestSlot can itself return -1
            // when every slot is taken or locked, and StartQuest then refuses to start.
            currentSlot = (slot > -1) ? slot : GetOpenQuestSlot();

            if (refresh)
            {
                LoadUserSideQuests();
                LoadSideQuestsToPickFrom();
            }
        }
    }
    /// <summary>
    /// Returns the lowest-numbered frame that has no quest and is unlocked at the user's level, or
    /// -1 if none qualifies. The feature key is 1-based, so slot 0 checks "side quest slot 1" and
    /// slot 2 checks "side quest slot 3".
    /// </summary>
    public int GetOpenQuestSlot()
    {
        foreach (SideQuestFrame questFrame in this.questFrames)
        {
            if(questFrame.currentUserSideQuest == null && BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quest slot " + (questFrame.slotNumber + 1)))
            {
                return questFrame.slotNumber;
            }
        }
        return -1;
    }

    void LoadUserSideQuests()
    {
        // The small loader appears only until the first response arrives, because firstTimeLoad is
        // set to true after that. Later loads use only the input blocker.
        if (!firstTimeLoad)
        {
            LoadingManager.Instance.ShowSmallLoad(0.6f);
        }
        LoadingManager.Instance.EnableInputBlocker();
        bool[] availableQuestSlots = new bool[3];

        SideQuestManager.Instance.GetSideQuests(delegate (List<UserSideQuest> userSideQuests)
        {
            LoadingManager.Instance.DisableInputBlocker();
            if (userSideQuests != null)
            {

                for (int i = 0; i < 3; i++)
                {

                    // Each frame shows the quest whose slot matches its index, or is cleared when
                    // there is none. For example, quests in slots 0 and 2 leave frame 1 empty.
                    // Quests with a slot outside 0–2 are not shown.
                    UserSideQuest sideQuest = userSideQuests.Find(x => (x.slot == i));
                    if (sideQuest == null)
                    {
                        questFrames[i].Initialize(null, this);
                    }
                    else
                    {
                        questFrames[i].Initialize(sideQuest, this);
                    }
                    questFrames[i].canvasGroup.alpha = 1;
                }


            }
            else
            {

                // A null quest list shows all three frames as empty.
                for (int i = 0; i < 3; i++)
                {
                    questFrames[i].Initialize(null, this);
                    questFrames[i].canvasGroup.alpha = 1;
                }
            }

            if (!firstTimeLoad)
            {
                LoadingManager.Instance.HideSmallLoad();
                firstTimeLoad = true;
            }
            // Tutorial conditions are checked after the frames hold current data.
            IntroTutorialManager.ConditionalTutorialsCheck();
        }, true);

    }

    void LoadSideQuestsToPickFrom()
    {
        LoadingManager.Instance.EnableInputBlocker();
        // Fetches the quests offered for picking, rebuilds the list and then reveals it.
        SideQuestManager.Instance.GetSideQuestsToPickFrom(delegate (List<UserSideQuest> userSideQuests)
        {
            LoadSideQuests(userSideQuests);
            questListCanvasGroup.alpha = 1;
            LoadingManager.Instance.DisableInputBlocker();
        }, true, false);
    }

    /// <summary>
    /// Asks the server to reroll the offered quests. The response's list replaces the list items,
    /// the refresh timer is reset from sideQuestLastRefresh and the countdown starts again. A null
    /// response only clears the blocker.
    /// </summary>
    public void RefreshSideQuestsToPickFrom()
    {
        Debug.Log("RefreshSideQuestsToPickFrom********** ");
        LoadingManager.Instance.EnableInputBlocker();
        ServerManager.Instance.SendMSG_refreshQuestsToPickFrom(delegate (ServerObj_Response resp)
        {
            // resp is checked for null before use.
            if (resp == null)
            {
                LoadingManager.Instance.DisableInputBlocker();
                return;
            }
            LoadSideQuests(resp.sideQuests);
            SideQuestManager.Instance.RefreshTimer(resp.sideQuestLastRefresh);
            StartCoroutine(PrintTime());
            LoadingManager.Instance.DisableInputBlocker();
        });
    }

    public void LoadSideQuests(List<UserSideQuest> userSideQuests)
    {
        // Starts the countdown whenever a refresh time is stored, even if the list passed in is
        // null.
        if(SideQuestManager.Instance.refreshSecondsRemaining > 0)
        {
            StartCoroutine(PrintTime());
        }
        // A null list leaves the existing items in place. A non-null list destroys every old item
        // and builds one per non-null quest, so an empty list leaves the panel empty.
        if (userSideQuests != null)
        {
            foreach (SideQuestListItem questListItem in this.questListItems)
            {
                if(questListItem != null)
                {
                    Destroy(questListItem.gameObject);
                }
            }
            this.questListItems.Clear();
            // The refresh button is hidden if any offered quest's DB entry has type 4. Otherwise
            // it is shown, which includes the case of an empty list.
            bool ignoreRefresh = false;
            foreach (UserSideQuest sideQuest in userSideQuests)
            {
                if (sideQuest != null)
                {
                    DB.SideQuestDB.SideQuest sideQuestDB = DB.SideQuestDB.GetSideQuestById(sideQuest.sideQuestID);
                    if(sideQuestDB != null && sideQuestDB.type == 4)
                    {
                        ignoreRefresh = true;
                    }
                    GameObject go = UnityEngine.Object.Instantiate<GameObject>(this.QuestListItemPrefab);
                    go.transform.localScale = UnityEngine.Vector3.one;
                    // SetParent with worldPositionStays false keeps the prefab's local layout
                    // under the spawn parent.
                    go.transform.SetParent(this.QuestListItemSpawn, false);
                    SideQuestListItem listItem = go.GetComponent<SideQuestListItem>();
                    if (listItem != null)
                    {
                        listItem.Initialize(sideQuest);
                        // Choosing a list item leads into ClickedGOButton and team select.
                        listItem.buttonClickCb = new System.Action<UserSideQuest>(ClickedGOButton);
                        this.questListItems.Add(listItem);
                       
                    }
                }
                else
                {
                    Debug.LogError("A Quest in UserSideQuests does not exist!");
                }
            }

            this.refreshGO.gameObject.SetActive(!ignoreRefresh);
        }else{
            Debug.Log("userSideQuests is NULL! so no reloading");
        }

    }

    /// <summary>
    /// Refuses to start when currentSlot is -1. Otherwise it sends the quest ID, the selected unit
    /// IDs, their summed power and the slot.
    /// </summary>
    public void StartQuest(UserSideQuest userSideQuest)
    {
        if (currentSlot == -1)
        {
            Debug.Log("Cannot selected a quest when all slots are full!");
            return;
        }
        List<int> unitIDs = teamSelect.GetHeroIDsForQuest();
        if (unitIDs != null)
        {
            List<int> ids = teamSelect.GetHeroIDsForQuest();
            // Power is the sum of each selected unit's displayPower. For example, units with 120
            // and 80 give 200.
            float powerLevel = ids.Sum(x => BlitzHelper.currentUser.units[x].displayPower);
            ServerManager.Instance.SendMSG_acceptSideQuest(userSideQuest.ID, unitIDs.ToArray(), powerLevel, currentSlot, delegate (ServerObj_Response resp)
            {
                // Analytics records the start for every response, even a failed or null one.
                AnalyticsManager.Instance.DoSideQuestStart(userSideQuest, unitIDs);
                if (resp != null && resp.success)
                {
                    teamSelect.ClearUnitIDs();
                    ClickedProgressButton(true, true);
                }
                else
                {
                    Debug.Log("Something went wrong :(");
                }
                // Team select is hidden whether or not the accept succeeded.
                this.teamSelectGO.SetActive(false);

            });
        }
        else
        {
            Debug.LogError("Trying to send in IDS with 0!");
        }
    }
    
    /// <summary>
    /// Back does nothing during the tutorial. From progress it closes the menu, and from the list
    /// it returns to progress. From team select it clears the chosen units and returns to the list
    /// without reloading.
    /// </summary>
    public void ClickBackButton()
    {
        if (IntroTutorialManager.isTutorial) return;
        switch (currentState)
        {
            case ScreenState.progress:
                this.CloseMenu();
                break;
            case ScreenState.questList:
                ClickedProgressButton();
                break;
            case ScreenState.teamSelect:
                teamSelect.ClearUnitIDs();
                teamSelectGO.SetActive(false);
                ClickedQuestListButton(refresh: false);
                break;
        }
    }

    /// <summary>
    /// Checks the units chosen in team select, position by position, against the quest's
    /// requirements. teamSelect is used from a static method here, so it is shared by all
    /// instances.
    /// </summary>
    public static bool HasRequiredCharactersForTeamSelect(UserSideQuest userSideQuest)
    {
        DB.SideQuestDB.SideQuest quest = DB.SideQuestDB.GetSideQuestById(userSideQuest.sideQuestID);
        if(quest == null)
        {
            return false;
        }
        int count = 0;
        for (int i = 0; i < teamSelect.m_SelectedUnits.Length; i++)
        {
            if (teamSelect.m_SelectedUnits[i] == -1)
            {
                count++;
            }
        }

        // An entry of -1 marks an empty team position. If every entry is -1, nothing has been
        // chosen and the check fails.
        if (count == teamSelect.m_SelectedUnits.Length)
            return false;

        if (quest.reqs == null || quest.reqs.Count == 0)
        {
            return true;
        }

        // Requirement i is checked against selected unit i, for at most heroCount positions. For
        // example, with reqs [affinity "Fire", classID 3], unit 0 needs affinity "Fire" and unit 1
        // needs classID 3. A requirement of any other type always passes.
        for (int i = 0; i < quest.reqs.Count && i < quest.heroCount; i++)
        {
            Character chara = null;
            BlitzHelper.currentUser.units.TryGetValue(teamSelect.m_SelectedUnits[i], out chara);
            if (chara == null)
            {
                return false;
            }
            if (quest.reqs[i].type == "affinity")
            {
                if (chara.affinity != quest.reqs[i].valueAsString)
                {
                    return false;
                }
            }
            else if (quest.reqs[i].type == "classID")
            {
                if (chara.classID != quest.reqs[i].valueAsInt)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Checks whether each requirement can be met by some hero in availableHeroes. The same hero
    /// may meet several requirements, so one Fire hero of class 3 passes both checks in the example
    /// above.
    /// </summary>
    public static bool HasRequiredCharactersForSideQuest(UserSideQuest userSideQuest, List<Character> availableHeroes)
    {
        DB.SideQuestDB.SideQuest quest = DB.SideQuestDB.GetSideQuestById(userSideQuest.sideQuestID);
        if (quest == null)
        {
            return false;
        }
        if (quest.reqs == null || quest.reqs.Count == 0)
        {
            return true;
        }

        for (int i = 0; i < quest.reqs.Count; i++)
        {
            Character chara = null;
            if (quest.reqs[i].type == "affinity")
            {
                chara = availableHeroes.FirstOrDefault(x => x.affinity == quest.reqs[i].valueAsString);
                if (chara == null)
                {
                    return false;
                }
                if (chara.affinity != quest.reqs[i].valueAsString)
                {
                    return false;
                }
            }
            else if (quest.reqs[i].type == "classID")
            {
                chara = availableHeroes.FirstOrDefault(x => x.classID == quest.reqs[i].valueAsInt);
                if (chara == null)
                {
                    return false;
                }
                if (chara.classID != quest.reqs[i].valueAsInt)
                {
                    return false;
                }
            }
        }
        return true;
    }
    
    /// <summary>
    /// Counts unlocked slots: one base slot, plus one for each level unlock of slots 2 and 3. Slots
    /// are full when the cached quest count is at least that number. A null cache counts as not
    /// full.
    /// </summary>
    public static bool AreQuestSlotsFull()
    {
        List <UserSideQuest> UserSideQuests = SideQuestManager.Instance.GetCachedUserSideQuests();
        if(UserSideQuests == null)
        {
            return false;
        }
        int slotCount = 1;
        if (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quest slot 2"))
        {
            slotCount++;
        }
        if (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quest slot 3"))
        {
            slotCount++;
        }
        return (UserSideQuests.Count >= slotCount);
    }

    /// <summary>
    /// Every slot maps to "Easy".
    /// </summary>
    public static Dictionary<int, string> slotDifficulty = new Dictionary<int, string>() { { 0, "Easy" }, { 1, "Easy" }, { 2, "Easy" } };

    /// <summary>
    /// Opens the reward tooltip with the quest's reward items, flattened, with hero-category items
    /// removed. A null quest does nothing.
    /// </summary>
    public static void RewardChestClicked(DB.SideQuestDB.SideQuest quest)
    {
        if (quest != null)
        {
            List<CraftingDB.QuantityChanceItem> flatItems = CraftingDB.FlattenItemQC(quest.rewardItemID);
            List<CraftingDB.QuantityChanceItem> flatNonCharacterItems = flatItems.Where(x => x.item.category != CraftingDB.ItemCategory.Hero).ToList();
            if (flatNonCharacterItems != null)
            {
                RewardTooltip.Get().currentSideQuest = quest;
                RewardTooltip.Get().OpenTooltip(flatNonCharacterItems, null, "TXT_SCRIPTS_Generic_Reward");
            }
        }
    }
    /// <summary>
    /// Shared across instances. Holds the slot that a new quest will be accepted into, and -1 means
    /// no slot is free.
    /// </summary>
    public static int currentSlot = 0;
    /// <summary>
    /// Greys out and disables the refresh button while the timer runs. SideQuestManager's
    /// refreshSecondsRemaining is used as a target timestamp, and the current DB timestamp is
    /// subtracted from it each frame.
    /// </summary>
    IEnumerator PrintTime()
    {
        questRefreshText.gameObject.SetActive(false);
        refreshTimeGO.SetActive(true);
        Image buttonImage = refreshQuestButton.GetComponent<Image>();
        Color previous = buttonImage.color;
        buttonImage.color = ColorConstants.buttonGrey;
        refreshQuestButton.enabled = false;
        
        refreshSecondsRemaining = SideQuestManager.Instance.refreshSecondsRemaining - DBTimeHelper.GetCurrentDBTimestamp();
        float previousSeconds = 0;
        while (refreshSecondsRemaining > 0)
        {
            refreshSecondsRemaining = SideQuestManager.Instance.refreshSecondsRemaining - DBTimeHelper.GetCurrentDBTimestamp();
            // The text is rewritten only when the rounded-up second changes, which is about once
            // per second. For example, a target of 1000 at time 940.3 leaves 59.7 seconds: the
            // ceiling is 60, and the text is built from the truncated value 59.
            int totalSeconds = Mathf.CeilToInt(refreshSecondsRemaining);
            if (previousSeconds != totalSeconds)
            {
                previousSeconds = totalSeconds;
                refreshTimeText.text = TimeStringConverter.SecToString((int)refreshSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            }
            yield return null;
        }
        
        // When time runs out, the refresh label, the button and its original colour are restored.
        questRefreshText.gameObject.SetActive(true);
        refreshTimeGO.SetActive(false);
        refreshQuestButton.enabled = true;
        buttonImage.color = previous;
    }

    /// <summary>
    /// Stores the action and shows the cost in the popup. ConfirmSkip later runs the stored action,
    /// so this must be called first.
    /// </summary>
    public void SkipConfirmation(UnityAction action, float cost)
    {
        m_ConfirmCallback = action;
        m_ConfirmPopup.SetActive(true);
        m_CostText.text = cost.ToString();
        m_ConirmDesc.LocalizeAndAssignText("Text_Skip_Confirm_Desc", cost.ToString());
    }

    public void ConfirmSkip()
    {
        m_ConfirmCallback();
        m_ConfirmPopup.SetActive(false);
    }

    public void CancelSkip()
    {
        // Hides the popup but leaves the stored callback in place.
        m_ConfirmPopup.SetActive(false);
    }

	/// <summary>
	/// Sets the village top bar's visibility, but only when a VillageManager instance exists.
	/// </summary>
	public void ChangeTopConfig()
    {
		if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
        }
    }  
}
