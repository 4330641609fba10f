/*
 * Holds the key tables that save tutorial progress on the user, the static flags other systems
 * read during tutorials, and the helpers the tutorial steps call. Each conditional-tutorial
 * predicate first checks whether the user already holds that tutorial's completion key, then tests
 * game state and feature requirements. AddTutorialKey writes the key both to the server and to the
 * local key map, so later predicate calls see it at once. The UI helpers place the overlay arrow,
 * glow and text box, and switch UITutorialType states: the start state disables every type,
 * SetActiveForStep re-enables single types, and the end state re-enables all of them and fires
 * OnTutorialEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garriren;
using DB;
using GameTimer;
using Tab;
using MobileNativePopups;

public partial class IntroTutorialManager : MonoBehaviour {
	//CAUTION!!!
	//Modifying checkpoints in any way will result in data loss for the user if they're saved midway through
	//If you add or remove a checkpoint, TUTORIAL_END_1 MUST be modified to the latest conditional checkpoint number - 1
	public static readonly Dictionary<int, int> checkpointKeys = new Dictionary<int, int>{
		{1, 151}, 
		{2, 152},
		{3, 153}, 
		{4, 154}, 
		{5, 155}, 
		{6, 156},
		{7, 157}, 
		{8, 158}, 
		{9, 159}, 
		{10, 160}, 
		{11, 161}, 
		{12, 162}, 
		{13, 163}, 
		{14, 164}, 
		{15, 165},
	};

	/// <summary>
	/// Checkpoint numbers are keys of checkpointKeys; checkpoint 2 maps to user key 152, and 6 maps
	/// to 156.
	/// </summary>
	public static readonly int PRE_SKEIN_BATTLE_ONE_CHECKPOINT = 2; //attack Skein
	public static readonly int PRE_SKEIN_BATTLE_TWO_CHECKPOINT = 6; //attack Skein

	/// <summary>
	/// Conditional tutorial types shown inside a battle rather than in the village; the LOOT_TOKEN
	/// and SPEED predicates below both require GameState.Battle.
	/// </summary>
	static readonly HashSet<ConditionalTutType> IN_BATTLE_TUTORIAL_TYPES = new HashSet<ConditionalTutType> { ConditionalTutType.LOOT_TOKEN, ConditionalTutType.SPEED, ConditionalTutType.AUTOPLAY };

	//CAUTION!!!
	//Modifying or removing a conditional tutorial key could result in data loss for the user
	//Do not remove any of them. Only add to this list. If you run out of numbers below 200, you may use 0-99 and skip 100-199 which are used for serverside events
	static readonly Dictionary<ConditionalTutType, int> conditonalTutDoneKeys = new Dictionary<ConditionalTutType, int>{
		{ConditionalTutType.RANKUP, 167},
		{ConditionalTutType.FIRST_DEFEAT, 168},
		{ConditionalTutType.FIRST_PET, 169},
		{ConditionalTutType.ARENA_START_FIRST_BATTLE, 170},
		{ConditionalTutType.ARENA_POST_START, 173},
		{ConditionalTutType.ARENA_END, 171},
		{ConditionalTutType.SKILL_GEM, 172},
		{ConditionalTutType.PRE_CAER_PROPERTY, 174},
		{ConditionalTutType.HARDMODE, 175},
		{ConditionalTutType.SLOT4UNLOCK, 176},
		{ConditionalTutType.SUMMONER_REVIEW, 177},
		{ConditionalTutType.ARENA_START_FIRST_WIN, 17},
		{ConditionalTutType.SIDEQUEST_PART1START, 191},
		{ConditionalTutType.SIDEQUEST_PART1SPEEDUP, 192},
		{ConditionalTutType.SIDEQUEST_PART1COLLECT, 193},
		{ConditionalTutType.SIDEQUEST_PART1END, 194},
		{ConditionalTutType.SIDEQUEST_PART2START, 195},
		{ConditionalTutType.SIDEQUEST_PART2END, 196},
		{ConditionalTutType.SIDEQUEST_FIRSTLOSS, 197},
		{ConditionalTutType.DRAFTDUNGEON_PART1START, 198},
		{ConditionalTutType.LOOT_TOKEN, 199},
		{ConditionalTutType.QUICK_LOOT, 200},
		{ConditionalTutType.SPEED, 202},
		{ConditionalTutType.AUTOPLAY, -1},
		{ConditionalTutType.TOWER, 203},
		{ConditionalTutType.FRIENDS, 204},
		{ConditionalTutType.TALENTS_LOW_LEVEL, 206},//force player into low level talents screen if they do not qualify for higher level screen. If I don't do this the talent overlay will show on top of the  Summoner screen
		{ConditionalTutType.TALENTS, 205},
		{ConditionalTutType.GEAR, 207},

	};

	static public int KEY_TUTORIAL_END_1 = 999;
	public static readonly int TUTORIAL_CENTAUR_KEY_ID = 213;
	public static readonly int TUTORIAL_SAP_STUMBLER_KEY_ID = 201;

	/// <summary>
	/// Property names passed to GSProperties.ByIdAsInt, whose integer value is the id of the battle
	/// tied to that tutorial.
	/// </summary>
	public static readonly string HARD_MODE_TUTORIAL_BATTLE_PROPERTY = "hard mode tutorial battle id";
	public static readonly string QUICK_LOOT_TUTORIAL_BATTLE_PROPERTY = "quick loot tutorial battle id";
	public static readonly string SPEED_TUTORIAL_BATTLE_PROPERTY = "speed tutorial battle id";
	public static readonly string AUTOPLAY_TUTORIAL_BATTLE_PROPERTY = "auto play tutorial battle id";

	public static IntroTutorialManager Instance = null;
	public static bool devSkip = false;//skip combat with large dmg
	public static int checkpointsCleared = 0;
	public static bool isTutorial = false;
	public static bool isConditionalTutorial = false;
	public static bool freeMapControl = false;
	public static bool isIntroBattle = false;
	public static bool isIntroBattleReady = false;
	public static bool missionSelected = false;

	public static List<int> availableClasses = new List<int> {73, 125};

	public static List<StoryDB.BattleStory> queuedBattleStories = new List<StoryDB.BattleStory>();
	public static bool isShowingLevelUp = false;
	public static bool blockCharacterSelection = false;
	public static bool blockSkillSelection = false;
	public static int lockSelectionClassID = -10;
	public static bool tutorialStepPetUpgraded = false;
	public static bool pendingConditionalCheck = false;
	public static bool hideAutoSkillDescription = false;
	public static bool tutorialTrueStrike = false;
	public static bool easyHeroPanelDrag = false;

	/// <summary>
	/// Talents tutorial starts only once, in the village, with the hero collections menu open, and
	/// only if the selected unit's rarity and level unlock at least one talent column.
	/// </summary>
	private bool TalentsStartConditionsMet(){
		if(UserHasConditionalCompletionKey(ConditionalTutType.TALENTS)){
			return false;
		}

		if(GameStateManager.GetGameState() != GameState.Village){
			return false;
		}

		// TryGetMenu returns null when the menu is not available, which ends the check before
		// m_SelectedUnit is read.
		menu_HeroCollections menu = VillageManager.TryGetMenu<menu_HeroCollections>();
		if(menu == null){
			return false;
		}
		int talentsUnlockedCount = GSTalentUnlock.GetUnlockedColumnCount((int)menu.m_SelectedUnit.rarity, menu.m_SelectedUnit.level);
		return talentsUnlockedCount > 0;
	}

	private bool FriendsStartConditionsMet(){
		if(UserHasConditionalCompletionKey(ConditionalTutType.FRIENDS)){
			return false;
		}
		if(GameStateManager.GetGameState() != GameState.Village) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Tower tutorial needs the village and a user level at least the tower unlock level; with an
	/// unlock level of 10, a level 10 user qualifies and a level 9 user does not.
	/// </summary>
	bool TowerStartConditionsMet()
	{
		if (UserHasConditionalCompletionKey(ConditionalTutType.TOWER))
		{
			return false;
		}
		if (GameStateManager.GetGameState() != GameState.Village)
		{
			return false;
		}

		int towerLevel = GSLevelUnlock.ByFeature("tower");
		bool ret = (BlitzHelper.currentUser.GetLevel() >= towerLevel);
		return ret;
	}

	/// <summary>
	/// Loot token tutorial fires after a won battle that is over, had been beaten before, and while
	/// at least one quick loot stamina is left.
	/// </summary>
	private bool LootTokenConditionsMet(){
		if(UserHasConditionalCompletionKey(ConditionalTutType.LOOT_TOKEN)){
			return false;
		}

		if(GameStateManager.GetGameState() != GameState.Battle || !BattleManager.IsBattleOver() || !BattleManager.DidPlayerWin()) {
			return false;
		}

		if(!BattleInitData.battleHasBeenBeatenBefore || Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina() < 1){
			return false;
		}

		return true;
	}

	private bool QuickLootConditionsMet(){
		if(UserHasConditionalCompletionKey(ConditionalTutType.QUICK_LOOT)){
			return false;
		}
		if(GameStateManager.GetGameState() != GameState.Village) {
			return false;
		}
		// Instance is checked before IsMenuOpen, so outside a loaded village this returns false
		// rather than dereferencing null.
		if(VillageManager.Instance == null || !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map)){
			return false;
		}

		menu_Map menu = VillageManager.Instance.GetMenu<menu_Map>(VillageManager.MenuType.Menu_Map);

		// The tutorial waits while the hero picker or the quick loot popup is showing.
		if(menu.heroPicker.gameObject.activeSelf || menu.m_QuickLoot.gameObject.activeSelf){//can't be in a subpopup
			return false;
		}

		// The variable holds a battle id, not a flag; the tutorial becomes eligible once that
		// battle is beaten.
		int isBattleBeaten = GSProperties.ByIdAsInt(IntroTutorialManager.QUICK_LOOT_TUTORIAL_BATTLE_PROPERTY);
		return BattleDB.BattleIsBeaten(isBattleBeaten);
	}

	/// <summary>
	/// Speed tutorial runs only during the configured battle while it is still in progress.
	/// </summary>
	private bool SpeedConditionsMet(){
		if(UserHasConditionalCompletionKey(ConditionalTutType.SPEED)){
			return false;
		}

		var isBattleBeaten = GSProperties.ByIdAsInt(IntroTutorialManager.SPEED_TUTORIAL_BATTLE_PROPERTY);
		// Here the key is recorded without the tutorial being shown, so a player who beat the
		// battle is never offered it later.
		if(BattleDB.BattleIsBeaten(isBattleBeaten)){//if they've already beaten the battle, don't force the key down w/o showing the tutorial
			AddTutorialKey(ConditionalTutType.SPEED);
			return false;
		}
		if(GameStateManager.GetGameState() != GameState.Battle || BattleManager.IsBattleOver()) {
			return false;
		}
		return BattleInitData.GetBattleID() == isBattleBeaten;
	}

	private bool AutoPlayConditionsMet() {
		return false; // no AUTOPLAY tut for now
	}

	/// <summary>
	/// True only when the type has an entry in the table, the user owns that key, and its value is
	/// above zero; a stored value of 0 counts as not done.
	/// </summary>
	private static bool UserHasConditionalCompletionKey(ConditionalTutType tutType){
		if(conditonalTutDoneKeys.ContainsKey(tutType) && BlitzHelper.currentUser.keys.ContainsKey(conditonalTutDoneKeys[tutType]) && BlitzHelper.currentUser.keys[ conditonalTutDoneKeys[tutType]] > 0){
			return true;
		}
		return false;
	}

	/// <summary>
	/// Types missing from the table are ignored, and a key the user already holds is not sent
	/// again.
	/// </summary>
	public static void AddTutorialKey(ConditionalTutType tutType){
		if(!conditonalTutDoneKeys.ContainsKey(tutType)){
			return;
		}

		//only add if they don't already have it
		if(UserHasConditionalCompletionKey(tutType)){
			return;
		}

		// The server copy is marked non-permanent; the local write below makes
		// UserHasConditionalCompletionKey return true immediately, before any server reply.
		ServerManager.Instance.SendMSG_addKey(conditonalTutDoneKeys[tutType], isPermanent: false);
		BlitzHelper.currentUser.keys[conditonalTutDoneKeys[tutType]] = 1; //add the event for local grace period
	}

	/// <summary>
	/// PointAt hides this text box, so PointText has to run after PointAt for both to be visible.
	/// </summary>
	private void PointText(string text, Vector2 textBoxPosition) {
		overlay.arrowGeneralTextBox.gameObject.SetActive(true);

		overlay.arrowGeneralTextBox.anchoredPosition = textBoxPosition;
		overlay.arrowGeneralText.text = text;
	}

	private void PointAt(RectTransform rectTransform, Vector2 offset, Vector3 scale) {
		overlay.arrowGeneral.gameObject.SetActive(true);
		overlay.arrowGeneralTextBox.gameObject.SetActive(false);

		// Anchors at the bottom-left corner and a bottom-centre pivot make anchoredPosition a
		// canvas-unit offset from that corner, with the arrow's bottom edge centred on it.
		overlay.arrowGeneral.anchorMin = Vector3.zero;
		overlay.arrowGeneral.anchorMax = Vector3.zero;
		overlay.arrowGeneral.pivot = new Vector2(0.5f, 0f);

		// Screen-pixel centre divided by the canvas scale gives canvas units; a centre of (540,
		// 960) at scale 2 becomes (270, 480) before the offset is added.
		overlay.arrowGeneral.anchoredPosition = Core.Util.ScreenRectForRectTransform(rectTransform).center / Core.Util.GetCanvasScale(overlay.arrowGeneral) + offset;

		overlay.arrowGeneral.localScale = scale;
	}

	private void CreateGlowAndArrowHighlight(bool showGlow, GameObject targetGo, TipArrowData arrowData=null) {
		// Earlier indicators are cleared first, so at most one glow and one arrow from this helper
		// exist at a time.
		ClearTutorialIndicators();

		if(targetGo != null){
			RectTransform parentRect = targetGo.GetComponent<RectTransform>();
			// A glow is made only for targets with a RectTransform; an arrow is made only when
			// arrowData is supplied.
			if (showGlow && parentRect != null) {
				glowTest = UITutorialIndicator.CreateGlowIndicator(targetGo.transform);
			}
		}

		if (arrowData != null && targetGo != null) {
			indicatorTest = UITutorialIndicator.CreateArrowIndicator(targetGo.transform as RectTransform, Vector2.zero, arrowData.arrowText);
		}
	}

	/// <summary>
	/// Enables one UI type for the current step and records it once in stepUIStatesToDisable, so
	/// the step can turn it off again later.
	/// </summary>
	private void UIStateHelper_SetActiveForStep(UITutorialType uiType)
	{
		Singleton<UITutorialStateManager>.Instance.SetEnabled(uiType, true);
		if (!stepUIStatesToDisable.Contains(uiType))
		{
			stepUIStatesToDisable.Add(uiType);
		}
	}

	/// <summary>
	/// Hides the whole village top header and disables every UITutorialType value.
	/// </summary>
	private void UIStateHelper_SetAllTutorialStartState() {
		if(VillageManager.Instance != null){
			VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
		}

		var allEnumTypes = Enum.GetValues(typeof(UITutorialType));
		foreach (UITutorialType item in allEnumTypes) {
			Singleton<UITutorialStateManager>.Instance.SetEnabled(item,false);
		}
	}

	/// <summary>
	/// Development helper that shows the start state for four seconds and then the end state.
	/// </summary>
	public void DEVUIStateHelper_SetAllTutorialEndState()
	{
		StartCoroutine(destest());
	}

	IEnumerator destest(){
		// isTutorial stays true for the four-second wait, so the locked-down UI reads as a
		// tutorial.
		isTutorial = true;
		UIStateHelper_SetAllTutorialStartState();

		yield return new WaitForSeconds(4f);

		UIStateHelper_SetAllTutorialEndState();
		isTutorial = false;

		yield return null;
	}

	/// <summary>
	/// Re-enables every UITutorialType, then restores the village header, store button and badge
	/// tracking before notifying OnTutorialEnd subscribers.
	/// </summary>
	private void UIStateHelper_SetAllTutorialEndState() {
		var allEnumTypes = Enum.GetValues(typeof(UITutorialType));
		foreach (UITutorialType item in allEnumTypes) {
			Singleton<UITutorialStateManager>.Instance.SetEnabled(item,true);
		}

		//restore the top header (only if not in pvp)
		if(VillageManager.Instance != null){
			// With the PvP menu open the header is left hidden.
			bool inPvp = VillageManager.TryGetMenu<menu_Pvp>() != null;

			if(!inPvp){
				VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, true, false, true, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
			}

			//restore trackers
			VillageManager.Instance.m_ButtonStore.interactable = true;
			VillageManager.Instance.m_TrackingBadgeList.SetReadyToTrack();
		}

		if(OnTutorialEnd != null)
			OnTutorialEnd();
	}

	/// <summary>
	/// Marks every hero of the current battle as unable to crit; it needs a running battle with a
	/// BattleManager instance.
	/// </summary>
	private void CombatHelper_DisableHeroCrits(){
		foreach(var hero in BattleManager.Instance().characterManager.heroes.Values){
			hero.tutorialCantCrit = true;
		}
	}

	private void CombatHelper_SetForcedHeroFriendshipChance(float val){
		// Static value on SpecialMoveStarter, so it stays in effect until something sets it again.
		SpecialMoveStarter.tutorialFriendComboForceVal = val;
	}

	private bool CombatHelper_IsBattleScene(){
		return GameStateManager.GetGameState() == GameState.Battle;
	}

	/// <summary>
	/// Scans the equipped pet slots of every owned unit and returns true at the first non-null pet;
	/// a null array or all-empty slots count as no pet.
	/// </summary>
	bool UserHasPet()
	{
		foreach(Character a in BlitzHelper.currentUser.units.Values) 
		{
			var pets = a.GetAllEquippedPets();
			if (pets != null)  
			{
				for (int ii = 0; ii < pets.Length; ++ii)
				{
					if (pets[ii] != null)
					{ 
						return true;
					}
				}
			}
		}
		return false;
	}
}
