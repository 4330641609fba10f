/*
 * Builds a battle-testing menu and launches a test battle from it. Setup fills five player and
 * five enemy hero selectors, an area list, a battle list and a full-AI toggle, restoring each
 * choice from PlayerPrefs and saving it again whenever it changes. FightPressed runs a coroutine
 * that copies the menu state into the static BattleInitData and then enters battle. Setup must run
 * first, because it builds the team lists that the other methods read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Core;

using I2.Loc;

using DB;


using UnityEngine.SceneManagement;
using static DB.BattleDB;
using UnityEngine.UI;

public partial class menu_BattleTester : MonoBehaviour {

	public void Setup() {
		playerTeamSelect = new List<listItem_BattleTesterHeroSelect>() { playerTeam1, playerTeam2, playerTeam3, playerTeam4, playerTeam5 };
		enemyTeamSelect = new List<listItem_BattleTesterHeroSelect>() { enemyTeam1, enemyTeam2, enemyTeam3, enemyTeam4, enemyTeam5 };

		bool sortedAlphabetically = false;
		if (PlayerPrefs.HasKey("BattleTesterCharacterSortedAlphabetically"))
			sortedAlphabetically = PlayerPrefs.GetInt("BattleTesterCharacterSortedAlphabetically") == 1;

		FillCharacterSelect(sortedAlphabetically);

		areaDropdown.ClearOptions();
		areaDropdown.AddOptions(GSStaticData<GSMap>.data.Values.Select(x => new Dropdown.OptionData(x.m_Name)).ToList());
		if (PlayerPrefs.HasKey("BattleTesterAreaIndex"))
			areaDropdown.value = PlayerPrefs.GetInt("BattleTesterAreaIndex");
		areaDropdown.onValueChanged.AddListener((val) => PlayerPrefs.SetInt("BattleTesterAreaIndex", val));

		battleDropdown.ClearOptions();
		// "Custom" takes index 0, so every stored battle is shifted up by one. StartFight
		// subtracts one again to find the battle.
		battleDropdown.AddOptions(new List<String>() { "Custom" });
		battleDropdown.AddOptions(BattleDB.GetAllBattles().Values.Select(x => new Dropdown.OptionData(x.ID + " - " + x.localizedDisplayName)).ToList());
		if (PlayerPrefs.HasKey("BattleTesterBattleIndex"))
			battleDropdown.value = PlayerPrefs.GetInt("BattleTesterBattleIndex");
		// Enemy slots can be edited only for Custom (value 0), because a preset battle brings its
		// own enemies.
		battleDropdown.onValueChanged.AddListener((val) => {
			PlayerPrefs.SetInt("BattleTesterBattleIndex", val);
			foreach (listItem_BattleTesterHeroSelect heroSelect in enemyTeamSelect)
				heroSelect.dropdown.interactable = val == 0;
		});
		// The saved value was restored before the listener above was attached, so the same rule is
		// applied here once by hand.
		foreach (listItem_BattleTesterHeroSelect heroSelect in enemyTeamSelect)
			heroSelect.dropdown.interactable = battleDropdown.value == 0;

		fullAIToggle.isOn = false;
		if (PlayerPrefs.HasKey("BattleTesterFullAI"))
			fullAIToggle.isOn = PlayerPrefs.GetInt("BattleTesterFullAI") == 1;
		fullAIToggle.onValueChanged.AddListener((on) => PlayerPrefs.SetInt("BattleTesterFullAI", on ? 1 : 0));

		gameObject.SetActive(true);
	}

	private void FillCharacterSelect(bool sortedAlphabetically = false) {
		List<listItem_BattleTesterHeroSelect> characterSelects = new List<listItem_BattleTesterHeroSelect>(playerTeamSelect);
		characterSelects.AddRange(enemyTeamSelect);

		// The capacity counts one extra slot for the "None" entry. That entry carries a null
		// character, and null slots are dropped when teams are built.
		List<listItem_BattleTesterHeroSelect.Entry> entries = new List<listItem_BattleTesterHeroSelect.Entry>(GSStaticData<GSCharacter>.data.Count + 1);
		entries.Add(new listItem_BattleTesterHeroSelect.Entry(new Dropdown.OptionData("None"), null));
		// Characters with an empty or null resourceName are left out of every selector.
		List<GSCharacter> gsCharacters = GSStaticData<GSCharacter>.data.Values.Where(x => !string.IsNullOrEmpty(x.resourceName)).ToList();
		if (sortedAlphabetically)
			gsCharacters = gsCharacters.OrderBy(c => c.localizedDisplayName + " " + c.localizedName).ToList();
		foreach (GSCharacter c in gsCharacters)
			entries.Add(new listItem_BattleTesterHeroSelect.Entry(new Dropdown.OptionData(c.localizedDisplayName + " " + c.localizedName + " (" + c.id + ")"), c));
		// Player selectors get indices 0 to 4 and enemy selectors get 5 to 9. All ten share the
		// same entries list.
		for (int i = 0; i < characterSelects.Count; i++) {
			listItem_BattleTesterHeroSelect characterSelect = characterSelects[i];
			characterSelect.Setup(i, entries, (c, listItem) => heroInfo.Setup(c, listItem));
		}
	}

	private void OnHeroSelected(Character c) {

	}

	public void FightPressed() {
		StartCoroutine(StartFight());
	}

	private IEnumerator StartFight() {
		LoadingManager.Instance.ShowBigLoad();
		// Waits until the loading fade finishes before reading the menu.
		while (LoadingManager.Instance.isFading)
			yield return null;
		BattleDBItem battle = null;
		// If BattleInitData.map is null after this call, the coroutine stops before entering
		// battle.
		BattleInitData.SetMap(areaDropdown.captionText.text);
		if (battleDropdown.value == 0) {
			List<Character[]> enemies = new List<Character[]>();
			// Custom mode makes a single enemy group from the non-empty enemy slots.
			enemies.Add(enemyTeamSelect.Select(x => x.character).Where(x => x != null).ToArray());
			BattleInitData.enemies = enemies;
		}
		else {
			// Subtracting one undoes the "Custom" offset. For example, value 3 selects list index
			// 2, the third battle from GetAllBattles.
			battle = BattleDB.GetAllBattles().Values.ToList()[battleDropdown.value - 1];
			// Each value from GSBattleEnemy becomes one array of enemies.
			BattleInitData.enemies = GSBattleEnemy.GetBattleEnemies(battle.ID).Values.Select(x => x.ToArray()).ToList();
		}
		
		if (BattleInitData.map == null) yield break;

		BattleInitData.gameMode = GameMode.RaidEvent;
		// Custom fights use battle ID -10.
		BattleInitData.SetBattleID(battle == null ? -10 : battle.ID);
		BattleInitData.levelName = battle == null ? ScriptLocalization.TXT_UI_Village_Arena.ToUpper() : battle.localizedDisplayName;
		// Uses the arena label when the fight is Custom or the battle's zone is not in
		// s_BattleZones.
		BattleInitData.areaName = battle == null || !BattleDB.s_BattleZones.ContainsKey(battle.zoneID) ? ScriptLocalization.TXT_UI_Village_Arena.ToUpper() : BattleDB.s_BattleZones[battle.zoneID].localizedName;
		BattleInitData.heroes = playerTeamSelect.Select(x => x.character).Where(x => x != null).ToList();
		BattleInitData.isBattleTest = true;
		BattleInitData.fullAIOverride = fullAIToggle.isOn;
		PreBattleClearManager.Instance.EnterBattle();
		// Polls each frame until the state is Battle and a BattleManager exists, and only then
		// resets the base time scale.
		while (GameStateManager.GetGameState() != GameState.Battle || BattleManager.Instance() == null)
			yield return null;
		TimeScaleManager.SetBaseTimeScale(1);
	}

	public void DevStartButton() {
		SceneManager.LoadScene("real_start_scene");
	}

	public void SortAlphabetically() {
		FillCharacterSelect(true);
		// Stores 1 so Setup restores alphabetical order later. SortInDataOrder stores 0.
		PlayerPrefs.SetInt("BattleTesterCharacterSortedAlphabetically", 1);
	}

	public void SortInDataOrder() {
		FillCharacterSelect(false);
		PlayerPrefs.SetInt("BattleTesterCharacterSortedAlphabetically", 0);
	}
}
