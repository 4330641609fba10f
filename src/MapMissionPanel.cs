/*
 * Displays one mission entry on the map. SetUp fills the panel from the mission record and
 * BattleDB, routes button clicks to the menu callback and a click sound, and sets the lock state,
 * the beaten colour and the difficulty colour. Each frame, Update recomputes the daily hero-piece
 * countdown, toggles the found-reward and chance-reward labels, and times the unlock particle
 * sequence. That sequence starts when the stored recent-win key equals this battle's needKey,
 * unless the map is already playing an island unlock. PlayUnlockAnimation and
 * CleanUpUnlockAnimation bracket the sequence, and unlocking refreshes the event decal.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using DB;
using I2.Loc;

public partial class MapMissionPanel : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key compared with a battle's needKey by UnlockSequenceReady; PlayUnlockAnimation
    /// writes -1 to it so the same panel does not match again.
    /// </summary>
    public static string RECENT_BATTLE_WIN_KEY = "BattleWinKey";

    /// <summary>
    /// Each call adds two more listeners to m_SelectButton without removing earlier ones, so a
    /// click runs every callback added so far.
    /// </summary>
    public virtual void SetUp(MapMissionPicker missionPicker, menu_Map.MapLocation.Mission mission, int index, Action<int> missionSelectAction)
    {
        m_MissionPicker = missionPicker;
        m_MissionIndex = index;
        m_BattleID = mission.m_BattleID;

        m_MissionName.text = mission.m_MissionName;

        m_SelectedImage.gameObject.SetActive(false);

        m_EventDecal.gameObject.SetActive(false);

        // Chest
        int seconds = BattleDB.GetBattlePieceResetTime(mission.m_BattleID);
        // -1 means no countdown is running. A positive reset timestamp becomes seconds remaining;
        // for example 3600 keeps the hero piece grey and shows the found-rewards labels instead of
        // the chance text.
        m_DailyPieceResetTime = -1;
        if (seconds > 0)
        {
            m_DailyPieceResetTime = DBTimeHelper.SecondsUntilTimestamp(seconds);
            if (m_DailyPieceResetTime > 0)
            {
                m_HeroPieceImage.myImg.color = Color.grey;
            }
        }
        // All three toggles check m_FoundRewardsImage, so if it is unassigned the two text objects
        // are left in their prefab state.
        if(m_FoundRewardsImage != null)
            m_FoundRewardsImage.SetActive(m_DailyPieceResetTime > 0);

        if (m_FoundRewardsImage != null)
            m_FoundRewardsText.SetActive(m_DailyPieceResetTime > 0);

        if (m_FoundRewardsImage != null)
            m_ChanceRewardsText.SetActive(m_DailyPieceResetTime <= 0);

        m_DescriptionText.text = mission.m_MissionDescription;

        // The hero piece id resolves to a rank-up class and then to a character; if either step
        // yields nothing, the prefab's sprite is kept.
        int knightPieceId = BattleDB.GetBattleHeroPieceID(mission.m_BattleID);
        int classID;
        GSCharacter character;
        string image;
        if (knightPieceId > 0)
        {
            classID = ClassDB.GetRankupItemClass(knightPieceId);
            character = GSCharacter.ByClassID(classID);
            if (character != null)
            {
                image = character.image;
                m_HeroPieceImage.SetSprite(image, false);
            }
        }


        // Call our own function to call the menu's SelectMission function when clicked.
        UnityAction call = delegate ()
        {
            // m_MissionIndex is read when the click happens, not when the listener is created.
            missionSelectAction.Invoke(m_MissionIndex);
        };
        m_SelectButton.onClick.AddListener(call);

        // Play button click SFX.
        UnityAction buttonSFXEvent = delegate ()
        {
            AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_MISSION);
        };
        m_SelectButton.onClick.AddListener(buttonSFXEvent);
        // Runs after m_BattleID is set, because unlocking calls SetUpEventDecal, which matches
        // event rules against this battle.
        UpdateUnlockedState();

        // show if battle has been won already.
        if (BattleDB.BattleIsBeaten(mission.m_BattleID))
        {
            // Beaten missions get a black unselected marker, and unbeaten missions get a white
            // one.
            m_UnSelectedImage.color = Color.black;
        }
        else
        {
            m_UnSelectedImage.color = Color.white;
        }

        // Make mission marker be the colour of the selected difficulty
        if (menu_Map.s_SelectedDifficulty == (int)BattleDB.BattleDifficulty.Doom)
        {
            m_Selected.color = ColorConstants.difficultyDoom;
        }
        else if (menu_Map.s_SelectedDifficulty == (int)BattleDB.BattleDifficulty.Hard)
        {
            m_Selected.color = ColorConstants.difficultyHard;
        }
        else
        {
            m_Selected.color = ColorConstants.difficultyEasy;
        }

        // Runs last, so its "next" labels override the reward labels set earlier in SetUp.
        CheckIfNextToComplete();
    }

    /// <summary>
    /// Only shows the decal and never hides it; SetUp hides it first. The bounty loop stops at the
    /// first matching main-phase event. Invasions are applied afterwards with no break, so a
    /// matching invasion replaces a bounty decal, and the last matching invasion wins.
    /// </summary>
    private void SetUpEventDecal()
    {
        var picks = GSSchedule.GetSchedulablesForCurrentDate<ProgressionEvent>();
        foreach (var evt in picks)
        {
            if (evt.schedule.state != ScheduleState.MainPhase)
                continue;

            // Bounty Event decal.
            if (evt != null && evt.progressionType == GSProgressionEvent.ProgressionType.bounty)
            {
                var rules = GSEventPointRules.ByEventID(evt.id);
                if (GSEventPointRules.BattleMatchesRules(m_BattleID, rules))
                {
                    m_EventDecal.SetSprite(evt.GetResourceSprite(), false);
                    m_EventDecal.gameObject.SetActive(true);

                    if (!Core.Str.IsEmpty(evt.resourceTooltipID))
                    {
                        TooltipButton tt = m_EventDecal.GetComponent<TooltipButton>();
                        if (tt != null)
                        {
                            tt.SetTooltip(evt.resourceTooltipID);
                        }
                    }

                    break;
                }
            }
        }

        var invasions = GSSchedule.GetSchedulablesForCurrentDate<InvasionEvent>();
        foreach (var evt in invasions)
        {
            if (evt.schedule.state != ScheduleState.MainPhase)
                continue;

            // Invasion Event decal.
            var battleData = BattleDB.GetBattleByID(m_BattleID);
            if (evt != null && battleData != null)
            {
                var currentPhase = GSInvasionEventPhase.GetCurrentPhase(evt);
                // Skips invasions that have no current phase or whose current phase is complete.
                if (currentPhase == null || evt.IsCurrentPhaseComplete(currentPhase))
                    continue;

                var targetBattleData = BattleDB.GetBattleByName(currentPhase.battle_name);
                // The decal appears only on battles in the same zone as the phase's target battle.
                if (targetBattleData == null || targetBattleData.zoneID != battleData.zoneID)
                    continue;

                string decalSpriteName = null;
                string decalTooltipLocID = null;
                // Unbeaten battles show the not-beaten badge. Beaten battles already searched this
                // phase show the not-found badge, and other beaten battles show the search badge.
                if (!BattleDB.BattleIsBeaten(m_BattleID))
                {
                    decalSpriteName = evt.missionNotBeatenImage;
                    decalTooltipLocID = "TXT_TT_MissionBadge_HuntNotBeaten";
                }
                else if (InvasionEvent.HasBattleBeenSearched(evt, currentPhase, battleData.name))
                {
                    decalSpriteName = evt.missionNotFoundImage;
                    decalTooltipLocID = "TXT_TT_MissionBadge_HuntNotFound";
                }
                else
                {
                    decalSpriteName = evt.missionSearchImage;
                    decalTooltipLocID = "TXT_TT_MissionBadge_Hunt";
                }


                m_EventDecal.SetSprite(decalSpriteName, false);
                m_EventDecal.gameObject.SetActive(true);

                TooltipButton goEventTT = m_EventDecal.GetComponent<TooltipButton>();
                if (goEventTT != null)
                {
                    // The state text is localized with the localized invasion target name as its
                    // argument.
                    goEventTT.SetCustomTooltip(LocUtil.Localize(evt.title),
                                               LocUtil.Localize(decalTooltipLocID,
                                                                LocUtil.Localize(evt.invasionTargetLoc)));
                }
            }
        }
    }


    public void UpdateUnlockedState()
    {
        // A battle waiting for its unlock sequence stays locked until CleanUpUnlockAnimation
        // unlocks it.
        SetUnlocked(BattleDB.BattleIsUnlocked(m_BattleID) && !UnlockSequenceReady());
    }

    public int GetIndex()
    {
        return m_MissionIndex;
    }

    public void CheckIfNextToComplete()
    {
        if (NewBattleChest != null)
        {
            // This is the next mission when the player holds the key that unlocks it but not the
            // key for winning it.
            if (BlitzHelper.currentUser.HasKey(BattleDB.s_Battles[m_BattleID].needKey) && !BlitzHelper.currentUser.HasKey(BattleDB.s_Battles[m_BattleID].winKey))
            {
                isNextLoot = true;
                NewBattleChest.SetActive(true);
                m_FoundRewardsImage.SetActive(false);
                m_FoundRewardsText.SetActive(false);
                m_ChanceRewardsText.GetComponent<Text>().text = ScriptLocalization.TXT_SCRIPTS_Map_Next.ToUpper();
                // Hides the hero-piece group two levels above the image, and the chance label is
                // reused to read "NEXT".
                m_HeroPieceImage.transform.parent.parent.gameObject.SetActive(false);
            }
            else
            {
                NewBattleChest.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Does nothing during the tutorial. Beaten battles open a list of possible rewards; unbeaten
    /// ones open the XP tooltip. Either way, the mission is then selected in the picker.
    /// </summary>
    public void ShowPossibleRewards()
    {
        if (IntroTutorialManager.isTutorial)
        {
            return;
        }

        if (BattleDB.BattleIsBeaten(m_BattleID))
        {
            // This branch runs only for beaten battles, so the second argument is always false
            // here.
            List<CraftingDB.QuantityChanceItem> items = BattleDB.FlattenBattleRewardsIntoQCI(m_BattleID, !BattleDB.BattleIsBeaten(m_BattleID));
            var battle = BattleDB.GetAllBattles()[m_BattleID];

            // Add in any extra rewards from events
            var rewEvents = GSSchedule.GetSchedulablesForCurrentDate<RewardEvent>(); ;

            foreach (var evt in rewEvents)
            {
                if (evt.battles != null)
                {
                    for (int i = 0; i < evt.battles.Count; i++)
                    {
                        var b = evt.battles[i];
                        // Zero acts as a wildcard for battle, zone and difficulty. For example, an
                        // entry with battleID 0, zoneID 3 and difficulty 0 applies to every battle
                        // in zone 3 at any difficulty.
                        if (b.battleID == 0 || b.battleID == m_BattleID)
                        {
                            if (b.zoneID == 0 || b.zoneID == battle.zoneID)
                            {
                                if (b.difficulty == 0 || b.difficulty == menu_Map.s_SelectedDifficulty)
                                {
                                    // An entry with craftingID 0 adds no items.
                                    if (b.craftingID != 0)
                                        items.AddRange(CraftingDB.FlattenCraftQC(b.craftingID));
                                }
                            }
                        }
                    }
                }
            }

            if (items != null)
            {
                    RewardTooltip.Get().OpenTooltip(items, null, "TXT_UI_QuickLoot_PossibleRewards");
            }
        }
        else
        {
            Tooltip.Get().OpenTooltip("XPIcon_MapPanel");
        }

        m_MissionPicker.SelectMission(GetIndex());
    }

    public void PlayUnlockAnimation()
    {
        // This will trigger the map to call PlayIslandUnlockSequence when it navigates here.
        PlayerPrefs.SetInt(RECENT_BATTLE_WIN_KEY, -1);

        // This calls the SetNextMission function in the menu, which will navigate here and
        // trigger PlayIslandUnlockSequence.
        m_SelectButton.onClick.Invoke();

        // Start PFX sequence and sound. Disable scrollrect on parent for the duration.
        m_PlayingUnlockAnimation = true;
        // Sorting override lets the effect draw above neighbouring panels while it plays.
        m_UnlockFXCanvas.overrideSorting = true;
        // Stops the map from scrolling away while the effect plays.
        GetComponentInParent<ScrollRect>().enabled = false;
        m_UnlockFX.gameObject.SetActive(true);
        // Update compares m_Timer against this lifetime to decide when to clean up.
        m_UnlockDuration = GameUtil.CalculateEffectLifetime(m_UnlockFX, -1.0f);
        AudioManager.Instance.PlaySoundAndForget("ui_area_unlock", false);
    }

    /// <summary>
    /// Reverses every change PlayUnlockAnimation makes; SetUnlocked(true) then enables the button
    /// and sets up the event decal.
    /// </summary>
    public void CleanUpUnlockAnimation()
    {
        // Clean up sequence.
        m_PlayingUnlockAnimation = false;
        m_UnlockFXCanvas.overrideSorting = false;
        GetComponentInParent<ScrollRect>().enabled = true;
        m_UnlockFX.gameObject.SetActive(false);
        SetUnlocked(true);
    }

    public bool IsUnlocked()
    {
        return m_Unlocked;
    }

    /// <summary>
    /// The ContainsKey check avoids a missing-key exception for battles absent from s_Battles.
    /// </summary>
    bool UnlockSequenceReady()
    {
        // check if this specific battle should start the unlock sequence on this map.
        return BattleDB.s_Battles.ContainsKey(m_BattleID)
            && PlayerPrefs.GetInt(RECENT_BATTLE_WIN_KEY, -1) == BattleDB.s_Battles[m_BattleID].needKey;
    }

    void SetUnlocked(bool unlocked)
    {
        m_Unlocked = unlocked;
        // Unlocked panels show the description and event decal; locked panels disable the button
        // and show the lock image.
        if(unlocked)
        {
            m_SelectButton.interactable = true;
            m_LockImage.gameObject.SetActive(false);
            m_DescriptionText.gameObject.SetActive(true);

            SetUpEventDecal();
        }
        else
        {
            m_SelectButton.interactable = false;
            m_LockImage.gameObject.SetActive(true);
            m_DescriptionText.gameObject.SetActive(false);
        }
    }


    void OnEnable()
    {
        // Subscribing only while enabled means hidden panels do not react to reward sequences.
        RewardSequenceScreen.OnRewardSquenceCompleted += ItemsUpdated;
    }

    void OnDisable()
    {
        RewardSequenceScreen.OnRewardSquenceCompleted -= ItemsUpdated;
    }

    /// <summary>
    /// After a reward sequence, starts the countdown if none is running, so Update can switch to
    /// the found-rewards labels.
    /// </summary>
    void ItemsUpdated()
    {
        if (m_DailyPieceResetTime <= 0)
        {
            int seconds = BattleDB.GetBattlePieceResetTime(m_BattleID);
            if (seconds > 0)
            {
                m_DailyPieceResetTime = DBTimeHelper.SecondsUntilTimestamp(seconds);
            }
        }
    }

    // time utility handled here:
    void Update()
    {
        // While loading, fading or the picker is animating, all per-frame work is paused,
        // including the unlock timer.
        if (LoadingManager.Instance.IsLoading() || LoadingManager.Instance.isFading || m_MissionPicker.IsAnimating())
        {
            return;
        }

        if (m_DailyPieceResetTime > 0)
        {
            // Given that messing with the system clock can easily be done on android and haskell
            // also relies on this time (DailyPieceControl.cs:SecondsUntilRestock) we need to be 
            // able to recheck this.
            m_DailyPieceResetTime = DBTimeHelper.SecondsUntilTimestamp(BattleDB.GetBattlePieceResetTime(m_BattleID));
            // Once the countdown reaches zero, the hero piece goes back to full colour.
            if (m_DailyPieceResetTime <= 0)
            {
                m_HeroPieceImage.myImg.color = Color.white;
            }
        }

        if (m_FoundRewardsImage != null)
            m_FoundRewardsImage.SetActive(m_DailyPieceResetTime > 0);

        if (m_FoundRewardsImage != null)
            m_FoundRewardsText.SetActive(m_DailyPieceResetTime > 0);

        if (m_FoundRewardsImage != null)
            m_ChanceRewardsText.SetActive(m_DailyPieceResetTime <= 0);

        // Only one sequence/pfx can play at a time. This variable is shared with PlayUnlockAnimation().
        if (!menu_Map.s_PlayingIslandUnlockSequence)
        {
            // Check if this battle should start the unlock sequence on this map.
            if (UnlockSequenceReady())
            {
                // Called every frame the key still matches; PlayUnlockAnimation clears the key, so
                // it starts only once.
                PlayUnlockAnimation();
            }
        }

        // Is the PFX sequence in progress?
        if (m_PlayingUnlockAnimation)
        {
            // Scaled frame time accumulates until it passes the effect lifetime, and then cleanup
            // runs.
            m_Timer += Time.deltaTime;
            if (m_Timer > m_UnlockDuration)
            {
                CleanUpUnlockAnimation();
            }
        }
    }
}
