/*
 * Holds the shared static state of the intro tutorial and the helper logic of
 * IntroTutorialManager. It has tables that map checkpoints and conditional tutorial types to user
 * key ids, predicates that decide whether each conditional tutorial may start, and helpers for the
 * pointer overlay, UI enable states and battle tweaks. Completion is tracked in the current user's
 * keys dictionary. UserHasConditionalCompletionKey reads that dictionary, and AddTutorialKey sends
 * the key to the server and sets the local count to 1, so later checks see it at once. Every start
 * predicate returns false once the user holds its completion key.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public partial class IntroTutorialManager : MonoBehaviour
{
    #region Static State
    /// <summary>
    /// Maps checkpoint numbers 1 through 15 to key ids, each id being the checkpoint number plus
    /// 150, so checkpoint 4 maps to key 154.
    /// </summary>
    public static Dictionary<int, int> checkpointKeys = new Dictionary<int, int>()
    {
        { 1, 151 }, { 2, 152 }, { 3, 153 }, { 4, 154 }, { 5, 155 },
        { 6, 156 }, { 7, 157 }, { 8, 158 }, { 9, 159 }, { 10, 160 },
        { 11, 161 }, { 12, 162 }, { 13, 163 }, { 14, 164 }, { 15, 165 }
    };

    /// <summary>
    /// Groups the conditional types treated as in-battle; of their predicates here,
    /// LootTokenConditionsMet and SpeedConditionsMet require GameState.Battle, and
    /// AutoPlayConditionsMet returns false.
    /// </summary>
    public static HashSet<ConditionalTutType> IN_BATTLE_TUTORIAL_TYPES = new HashSet<ConditionalTutType>()
    {
        ConditionalTutType.LOOT_TOKEN,
        ConditionalTutType.SPEED,
        ConditionalTutType.AUTOPLAY
    };

    /// <summary>
    /// Key id stored on the user once each conditional tutorial is done;
    /// UserHasConditionalCompletionKey and AddTutorialKey both do nothing useful for a type missing
    /// from this table, and AUTOPLAY maps to -1.
    /// </summary>
    public static Dictionary<ConditionalTutType, int> conditonalTutDoneKeys = new Dictionary<ConditionalTutType, int>()
    {
        { ConditionalTutType.RANKUP, 167 },
        { ConditionalTutType.FIRST_DEFEAT, 168 },
        { ConditionalTutType.FIRST_PET, 169 },
        { ConditionalTutType.ARENA_START_FIRST_BATTLE, 170 },
        { ConditionalTutType.ARENA_POST_START, 173 },
        { ConditionalTutType.ARENA_END, 171 },
        { ConditionalTutType.SKILL_GEM, 172 },
        { ConditionalTutType.PRE_CAER_PROPERTY, 174 },
        { ConditionalTutType.HARDMODE, 175 },
        { ConditionalTutType.SLOT4UNLOCK, 176 },
        { ConditionalTutType.SUMMONER_REVIEW, 177 },
        { ConditionalTutType.ARENA_START_FIRST_WIN, 17 },
        { ConditionalTutType.SIDEQUEST_PART1START, 191 },
        { ConditionalTutType.SIDEQUEST_PART1SPEEDUP, 192 },
        { ConditionalTutType.SIDEQUEST_PART1COLLECT, 193 },
        { ConditionalTutType.SIDEQUEST_PART1END, 194 },
        { ConditionalTutType.SIDEQUEST_PART2START, 195 },
        { ConditionalTutType.SIDEQUEST_PART2END, 196 },
        { ConditionalTutType.SIDEQUEST_FIRSTLOSS, 197 },
        { ConditionalTutType.DRAFTDUNGEON_PART1START, 198 },
        { ConditionalTutType.LOOT_TOKEN, 199 },
        { ConditionalTutType.QUICK_LOOT, 200 },
        { ConditionalTutType.SPEED, 202 },
        { ConditionalTutType.AUTOPLAY, -1 },
        { ConditionalTutType.TOWER, 203 },
        { ConditionalTutType.FRIENDS, 204 },
        { ConditionalTutType.TALENTS_LOW_LEVEL, 206 },
        { ConditionalTutType.TALENTS, 205 },
        { ConditionalTutType.GEAR, 207 }
    };

    /// <summary>
    /// Checkpoint numbers, looked up in checkpointKeys they give keys 152 and 156.
    /// </summary>
    public static int PRE_SKEIN_BATTLE_ONE_CHECKPOINT = 2;
    public static int PRE_SKEIN_BATTLE_TWO_CHECKPOINT = 6;
    public static int TUTORIAL_CENTAUR_KEY_ID = 213;
    public static int TUTORIAL_SAP_STUMBLER_KEY_ID = 201;
    /// <summary>
    /// Names of server properties; QuickLootConditionsMet and SpeedConditionsMet pass their names
    /// to GSProperties.ByIdAsInt to obtain the tutorial battle id.
    /// </summary>
    public static string HARD_MODE_TUTORIAL_BATTLE_PROPERTY = "hard mode tutorial battle id";
    public static string QUICK_LOOT_TUTORIAL_BATTLE_PROPERTY = "quick loot tutorial battle id";
    public static string SPEED_TUTORIAL_BATTLE_PROPERTY = "speed tutorial battle id";
    public static string AUTOPLAY_TUTORIAL_BATTLE_PROPERTY = "auto play tutorial battle id";
    public static int KEY_TUTORIAL_END_1 = 999;

    /// <summary>
    /// Static reference to the manager; it starts as null.
    /// </summary>
    public static IntroTutorialManager Instance = null;
    public static bool devSkip = false;
    public static int checkpointsCleared = 0;
    public static bool isTutorial = false;
    public static bool isConditionalTutorial = false;
    public static bool freeMapControl = false;
    public static bool isIntroBattle = false;
    public static bool isIntroBattleReady = false;
    public static bool missionSelected = false;
    public static List<int> availableClasses = new List<int>() { 73, 125 };
    public static List<DB.StoryDB.BattleStory> queuedBattleStories = new List<DB.StoryDB.BattleStory>();
    public static bool isShowingLevelUp = false;
    public static bool blockCharacterSelection = false;
    public static bool blockSkillSelection = false;
    public static int lockSelectionClassID = -10;
    public static bool tutorialStepPetUpgraded = false;
    public static bool pendingConditionalCheck = false;
    public static bool hideAutoSkillDescription = false;
    public static bool tutorialTrueStrike = false;
    public static bool easyHeroPanelDrag = false;
    #endregion Static State

    #region Conditional Tutorials
    // Has the tutorial for the conditional met its start conditions?
    private bool SideQuestPart2EndConditionsMet()
    {
        // Level gate: the user's level must reach the unlock level that GSLevelUnlock gives for
        // the "side quests" feature.
        bool skipTutSetupOfferCheck = BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests");
        if (!skipTutSetupOfferCheck) return false;
        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART2END))
            return false;

        bool hasStartedPart2 = UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART2START);
        if (!hasStartedPart2)
            return false;

        bool isInVillage = GameStateManager.GetGameState() == GameState.Village;
        if (!isInVillage)
            return false;

        // GetMenu can return null, in which case the tutorial does not start.
        menu_SideQuests sideQuestsMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
        if (sideQuestsMenu == null)
            return false;

        // Only the first quest frame is inspected, and its quest must exist and have complete
        // equal to 1.
        if (sideQuestsMenu.questFrames[0].currentUserSideQuest == null || sideQuestsMenu.questFrames[0].currentUserSideQuest.complete != 1)
            return false;

        return true;
    }

    // Has the tutorial for the conditional met its start conditions?
    private bool SideQuestFirstLossConditionsMet()
    {
        // Same side quest level gate as the part 2 end check, applied before any key or menu
        // lookup.
        bool skipTutSetupOfferCheck = BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests");
        if (!skipTutSetupOfferCheck) return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_FIRSTLOSS))
            return false;

        bool isInVillage = GameStateManager.GetGameState() == GameState.Village;
        if (!isInVillage)
            return false;

        bool isScreenOpen = VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_SideQuests);
        if (!isScreenOpen)
            return false;

        menu_SideQuests sideQuestsMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
        // Returns true at the first frame whose quest is complete but not won; with frames [no
        // quest, complete and won, complete and won == 0] the loop returns true at index 2.
        int questCount = sideQuestsMenu.questFrames.Count;
        for (int i = 0; i < questCount; i++)
            if (sideQuestsMenu.questFrames[i].currentUserSideQuest != null)
                if (sideQuestsMenu.questFrames[i].currentUserSideQuest.complete == 1)
                    if (sideQuestsMenu.questFrames[i].currentUserSideQuest.won == 0)
                        return true;
        return false;
    }

    // Has the tutorial for the conditional met its start conditions?
    private bool DraftDungeonPart1StartConditionsMet()
    {
        // Requires the village state, an existing and unlocked DraftDungeonManager, and the "draft
        // dungeon" unlock level, checked in that order.
        if (UserHasConditionalCompletionKey(ConditionalTutType.DRAFTDUNGEON_PART1START))
            return false;

        bool isInVillage = GameStateManager.GetGameState() == GameState.Village;
        if (!isInVillage)
            return false;

        if (DraftDungeonManager.Instance == null || DraftDungeonManager.Instance.IsLocked())
            return false;

        bool hasRank4FEQ = BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("draft dungeon");
        return hasRank4FEQ;
    }

    // Has the tutorial for the conditional met its start conditions?
    private bool TalentsLowLevelStartConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.TALENTS_LOW_LEVEL))
            return false;

        bool isInVillage = GameStateManager.GetGameState() == GameState.Village;
        if (!isInVillage)
            return false;

        // Uses the currently selected unit of the hero collections menu; TryGetMenu returning null
        // means the menu is not available and the check fails.
        menu_HeroCollections menuHeroCollections = VillageManager.TryGetMenu<menu_HeroCollections>();
        if (menuHeroCollections == null)
            return false;

        // Zero unlocked talent columns for the unit's rarity and level starts the low level
        // talents tutorial, while TalentsStartConditionsMet needs more than zero, so for a given
        // unit at most one of the two can pass.
        int unlockedColumnCount = GSTalentUnlock.GetUnlockedColumnCount(menuHeroCollections.m_SelectedUnit.rarity, menuHeroCollections.m_SelectedUnit.level);
        return unlockedColumnCount <= 0;
    }

    // Has the tutorial for the conditional met its start conditions?
    private bool TalentsStartConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.TALENTS))
            return false;

        bool isInVillage = GameStateManager.GetGameState() == GameState.Village;
        if (!isInVillage)
            return false;

        menu_HeroCollections menuHeroCollections = VillageManager.TryGetMenu<menu_HeroCollections>();
        if (menuHeroCollections == null)
            return false;

        int unlockedColumnCount = GSTalentUnlock.GetUnlockedColumnCount(menuHeroCollections.m_SelectedUnit.rarity, menuHeroCollections.m_SelectedUnit.level);
        return unlockedColumnCount > 0;
    }

    /// <summary>
    /// Only needs the village state and no friends completion key.
    /// </summary>
    private bool FriendsStartConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.FRIENDS))
            return false;

        bool isInVillage = GameStateManager.GetGameState() == GameState.Village;
        if (!isInVillage)
            return false;

        return true;
    }

    /// <summary>
    /// Village state plus the "tower" unlock level.
    /// </summary>
    private bool TowerStartConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.TOWER))
            return false;

        bool isInVillage = GameStateManager.GetGameState() == GameState.Village;
        if (!isInVillage)
            return false;

        bool meetsCharacterRank = BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("tower");
        return meetsCharacterRank;
    }

    // Has the tutorial for the conditional met its start conditions?
    private bool LootTokenConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.LOOT_TOKEN))
            return false;

        // Needs a finished battle that the player won; any other state or result fails.
        if (GameStateManager.GetGameState() != GameState.Battle || !BattleManager.IsBattleOver() || !BattleManager.DidPlayerWin())
            return false;

        // The battle must have been beaten before this run, and quick loot stamina must be at
        // least 1.
        if (!BattleInitData.battleHasBeenBeatenBefore || QuickLootStaminaManager.Instance.GetQuickLootStamina() < 1f)
            return false;

        return true;
    }

    private static bool UserHasConditionalCompletionKey(ConditionalTutType tutType)
    {
        // Three short-circuited checks: the type is in the table, the user's keys contain its id,
        // and the stored count is above zero; a key present with count 0 counts as not done.
        if (conditonalTutDoneKeys.ContainsKey(tutType) && BlitzHelper.currentUser.keys.ContainsKey(conditonalTutDoneKeys[tutType]) && BlitzHelper.currentUser.keys[conditonalTutDoneKeys[tutType]] > 0)
            return true; //they have this key, we're done

        return false;
    }

    public static void AddTutorialKey(ConditionalTutType tutType)
    {
        // Unmapped types are ignored, and a key the user already holds is not sent again.
        if (!conditonalTutDoneKeys.ContainsKey(tutType))
            return;

        if (UserHasConditionalCompletionKey(tutType))
            return;

        // The boolean argument is passed as false here; the local write that follows makes later
        // checks true without another lookup.
        ServerManager.Instance.SendMSG_addKey(conditonalTutDoneKeys[tutType], false);
        // Set rather than added, since a key stored with count 0 is already present.
        BlitzHelper.currentUser.keys[conditonalTutDoneKeys[tutType]] = 1;
    }

    // Has the tutorial for the conditional met its start conditions?
    private bool QuickLootConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.QUICK_LOOT))
            return false;

        // Needs the village state, an existing VillageManager and an open map menu.
        if (GameStateManager.GetGameState() != GameState.Village || VillageManager.Instance == null || !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map))
            return false;

        menu_Map menuMap = VillageManager.Instance.GetMenu<menu_Map>(VillageManager.MenuType.Menu_Map);
        // Waits while the hero picker or the quick loot panel is showing, so the tutorial does not
        // open over them.
        if (menuMap.heroPicker.gameObject.activeSelf || menuMap.m_QuickLoot.gameObject.activeSelf)
            return false;

        // Starts only after the battle named by the quick loot property has been beaten.
        int battleID = GSProperties.ByIdAsInt(QUICK_LOOT_TUTORIAL_BATTLE_PROPERTY);
        return DB.BattleDB.BattleIsBeaten(battleID);
    }

    // Has the tutorial for the conditional met its start conditions?
    private bool SpeedConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SPEED))
            return false;

        int battleID = GSProperties.ByIdAsInt(SPEED_TUTORIAL_BATTLE_PROPERTY);
        // Once the speed tutorial battle is beaten the tutorial is marked done through
        // AddTutorialKey, so it is never offered after that.
        if (DB.BattleDB.BattleIsBeaten(battleID))
        {
            AddTutorialKey(ConditionalTutType.SPEED);
            return false;
        }

        // Otherwise it starts only during an unfinished battle whose id equals the tutorial battle
        // id.
        if (GameStateManager.GetGameState() != GameState.Battle || BattleManager.IsBattleOver())
            return false;

        return BattleInitData.GetBattleID() == battleID;
    }

    private bool AutoPlayConditionsMet()
    {
        return false;
    }
    #endregion Conditional Tutorials

    #region Overlay
    /// <summary>
    /// Shows the general text box at an anchored position; PointAt hides this box, so call
    /// PointText after PointAt when both are wanted.
    /// </summary>
    private void PointText(string text, Vector2 textBoxPosition)
    {
        overlay.arrowGeneralTextBox.gameObject.SetActive(true);
        overlay.arrowGeneralTextBox.anchoredPosition = textBoxPosition;
        overlay.arrowGeneralText.text = text;
    }

    private void PointAt(RectTransform rectTransform, Vector2 offset, Vector3 scale)
    {
        overlay.arrowGeneral.gameObject.SetActive(true);
        overlay.arrowGeneralTextBox.gameObject.SetActive(false);
        overlay.arrowGeneral.anchorMin = Vector3.zero;
        overlay.arrowGeneral.anchorMax = Vector3.zero;
        overlay.arrowGeneral.pivot = new Vector2(0.5f, 0);
        // The target's screen-space centre divided by the canvas scale gives canvas units; with
        // zero anchors this is measured from the parent's bottom-left, and the bottom-centre pivot
        // puts the arrow's base there plus the offset. A centre of (800, 400) at scale 2 with
        // offset (0, 20) gives (400, 220).
        overlay.arrowGeneral.anchoredPosition = Core.Util.ScreenRectForRectTransform(rectTransform).center / Core.Util.GetCanvasScale(overlay.arrowGeneral) + offset;
        overlay.arrowGeneral.localScale = (scale);
    }

    /// <summary>
    /// Hold the glow and arrow indicators most recently created by CreateGlowAndArrowHighlight.
    /// </summary>
    GameObject glowTest = null;
    GameObject indicatorTest = null;
    private void CreateGlowAndArrowHighlight(bool showGlow, GameObject targetGo, TipArrowData arrowData = null)
    {
        // Existing indicators are cleared first; with a null target nothing new is created.
        ClearTutorialIndicators();

        if (targetGo != null)
        {
            var targetRect = targetGo.GetComponent<RectTransform>();
            // The glow is made only when requested and the target has a RectTransform.
            if (showGlow && targetRect != null)
                glowTest = UITutorialIndicator.CreateGlowIndicator(targetGo.transform, Vector2.zero, Vector2.zero);
        }

        // The cast gives null when the target's transform is not a RectTransform.
        if (arrowData != null && targetGo != null)
            indicatorTest = UITutorialIndicator.CreateArrowIndicator(targetGo.transform as RectTransform, Vector2.zero, arrowData.arrowText);
    }
    #endregion Overlay

    #region UIStateHelper
    private void UIStateHelper_SetActiveForStep(UITutorialType uiType)
    {
        // Enables the UI type and records it in stepUIStatesToDisable; the Contains check keeps
        // each type listed once.
        UITutorialStateManager.Instance.SetEnabled(uiType, true, trySetActive: true);
        if (!stepUIStatesToDisable.Contains(uiType))
            stepUIStatesToDisable.Add(uiType);
    }

    private void UIStateHelper_SetAllTutorialStartState()
    {
        // Hides the village top bar, then disables every UITutorialType value.
        if (VillageManager.Instance != null)
            VillageManager.Instance.SetTopVisible(false);

        foreach (UITutorialType uiType in Enum.GetValues(typeof(UITutorialType)))
            UITutorialStateManager.Instance.SetEnabled(uiType, false, trySetActive: true);
    }

    public void DEVUIStateHelper_SetAllTutorialEndState()
    {
        StartCoroutine(destest());
    }

    /// <summary>
    /// isTutorial stays true for the four-second wait and is reset only after the end state has
    /// been applied.
    /// </summary>
    IEnumerator destest() { // we need to wait or the action is queued for after the scene reload
        isTutorial = true; // so these move fast while we are testing
        UIStateHelper_SetAllTutorialStartState();
        yield return new WaitForSeconds(4);
        UIStateHelper_SetAllTutorialEndState();
        isTutorial = false;

        yield return null;
    }

    private void UIStateHelper_SetAllTutorialEndState()
    {
        // Enables every UITutorialType value, the reverse of the start state.
        foreach (UITutorialType uiType in Enum.GetValues(typeof(UITutorialType)))
            UITutorialStateManager.Instance.SetEnabled(uiType, true, trySetActive: true);

        if (VillageManager.Instance != null)
        {
            // The top bar is shown again only when no PvP menu is open; the store button and badge
            // tracking are restored regardless.
            if (VillageManager.TryGetMenu<menu_Pvp>() == null)
                VillageManager.Instance.SetTopVisible(true);
            VillageManager.Instance.m_ButtonStore.GetComponent<Button>().interactable = true;
            VillageManager.Instance.m_TrackingBadgeList.SetReadyToTrack();
        }

        // Optional callback run last, after all UI has been restored.
        if (actionOnTutEnd != null)
            actionOnTutEnd();
    }
    #endregion UIStateHelper

    #region CombatHelper
    private void CombatHelper_DisableHeroCrits()
    {
        // Sets tutorialCantCrit on every hero in the current battle's character manager.
        foreach (BattleCharacter battleCharacter in BattleManager.Instance().characterManager.heroes.Values)
        {
            battleCharacter.tutorialCantCrit = true;
        }
    }

    private void CombatHelper_SetForcedHeroFriendshipChance(float val)
    {
        // Writes a static on SpecialMoveStarter, so the value remains in effect until it is set
        // again.
        SpecialMoveStarter.tutorialFriendComboForceVal = val;
    }

    private bool CombatHelper_IsBattleScene()
    {
        return GameStateManager.GetGameState() == GameState.Battle;
    }
    #endregion CombatHelper

    /// <summary>
    /// Returns true at the first non-null equipped pet on any of the user's units; null pet arrays
    /// and empty slots are skipped.
    /// </summary>
    private bool UserHasPet()
    {
        foreach (Character character in BlitzHelper.currentUser.units.Values)
        {
            Pet[] allEquippedPets = character.GetAllEquippedPets();
            if (allEquippedPets != null)
            {
                for (int i = 0; i < allEquippedPets.Length; i++)
                {
                    if (allEquippedPets[i] != null)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
