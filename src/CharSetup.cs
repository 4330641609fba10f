using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Builds BattleCharacters from Character data and places them on the rails.
/// </summary>
public class CharSetup
{
	private static readonly float MINIBOSS_SCALE = 1.2f;

	private int idCounter = -10;

	public CharSetup()
	{
	}

	/// <summary>
	/// Instantiates and prepares a BattleCharacter, then returns it
	/// </summary>
	/// <param name="hero">Character to create the BattleCharacter from</param>
	/// <param name="isPlayerCharacter">Specify if this character belongs on the player team</param>
	/// <param name="onError">if this fails, it will call onError never if it's null</param>
	/// <returns>The new BattleCharacter; null if it fails</returns>
	private BattleCharacter createBattleCharacter(Character hero, bool isPlayerCharacter, Action<string> onError = null)
	{
		if (hero == null)
		{
			if (onError != null) { onError("hero missing, index"); }
			Debug.LogError("hero missing");
			return null;
		}

		GameObject charPrefab = DMBundleUtil.LoadAsset<GameObject>(hero.resourceName);

		if (charPrefab == null)
		{
			if (onError != null) { onError("hero character prefab missing for " + hero.id); }
			Debug.LogError("hero character prefab missing for " + hero.resourceName);
			if (charPrefab == null)
			{
				return null;
			}
		}
		GameObject charContainer = UnityEngine.Object.Instantiate(charPrefab);

		BattleCharacter battleCharacter = charContainer.AddComponent<BattleCharacter>();
		// Drop shadows are shown only at quality level 0.
		battleCharacter.battleChar.SetDropShadowActive(QualitySettings.GetQualityLevel() == 0);

		if (!isPlayerCharacter)
			battleCharacter.battleChar.flip();
		
		// The battle works on a duplicate, so changes made during the fight never touch the source
		// Character.
		battleCharacter.character = hero.CreateCleanDuplicate();
		battleCharacter.cpuController = new CPUController(battleCharacter);

		return battleCharacter;
	}


	/// <summary>
	/// Sets up a hero, then places on on the rails - this one is separated from the others because we need to do other things to heroes
	/// </summary>
	/// <param name="hero">Character to setup</param>
	/// <param name="m">Rail holder</param>
	/// <param name="teamIndex">Index in the battle team</param>
	/// <returns>The BattleCharacter</returns>
	public BattleCharacter setupPlayerCharacter(Character hero, RailManager m, int teamIndex, bool delayedEntry = false)
	{
		BattleCharacter battleCharacter = createBattleCharacter(hero, true);
		if (battleCharacter == null) { return null; }

		battleCharacter.teamIndex = teamIndex;

		if (delayedEntry)
			m.AddDelayedEntryPlayerCharacter(battleCharacter.transform, teamIndex);
		else
			m.AddPlayerCharacter(battleCharacter.transform, teamIndex);

		battleCharacter.init(true);

		return battleCharacter;
	}

	/// <summary>
	/// Sets up an enemy character and adds the object to the rail
	/// </summary>
	/// <param name="hero">Character to setup</param>
	/// <param name="m">Rail holder</param>
	/// <param name="teamIndex">Index in the team</param>
	/// <param name="waveIndex">Wave the enemy belongs to</param>
	/// <param name="isBoss">Whether the enemy is added as a boss</param>
	/// <returns>The BattleCharacter</returns>
	public BattleCharacter setupEnemyCharacter(Character hero, RailManager m, int teamIndex, int waveIndex, bool isBoss)
	{
		BattleCharacter battleCharacter = createBattleCharacter(hero, false);
		if (battleCharacter == null) { return null; }

		battleCharacter.teamIndex = teamIndex;

		if (isBoss)
			m.AddOpponentBoss(waveIndex, battleCharacter.transform, teamIndex);
		else
			m.AddOpponentCharacter(waveIndex, battleCharacter.transform, teamIndex);

		battleCharacter.init(false);

		return battleCharacter;
	}

	/// <summary>
	/// Sets up all heroes for the party and adds their scripts to the rail correctly.
	/// </summary>
	/// <param name="heroData">Hero array</param>
	/// <param name="heroes">OUT; Where the heroes are contained</param>
	/// <param name="m">Rail holder</param>
	/// <param name="onError">if this fails, it will call onError never if it's null</param>
	/// <returns>The heroes dictionary</returns>
	public Dictionary<int, BattleCharacter> setupHeroes(List<Character> heroData, Dictionary<int, BattleCharacter> heroes, RailManager m, Action<string> onError)
	{
		List<BattleCharacter> heroBattleChars = new List<BattleCharacter>(BattleInitData.heroes.Count);
		for (int i = 0; i < BattleInitData.heroes.Count; i++)
		{
			if (BattleInitData.heroes[i] == null)
			{
				Debug.LogError("CharSetup.setupHeroes: Trying to enter battle with a null element in heroes.");
				continue;
			}
			// Heroes that enter on a later wave are not created here.
			if (BattleInitData.heroes[i].entersOnWave != 0) 
			{
				continue;
			}

			BattleCharacter battleCharacter = createBattleCharacter(BattleInitData.heroes[i], true, onError);
			if (battleCharacter == null) { continue; }
			heroBattleChars.Add(battleCharacter);

			// With a repeated unitID, the later character replaces the earlier one in the
			// dictionary, but both stay in heroBattleChars and both are placed on the rails.
			if(heroes.ContainsKey(battleCharacter.character.unitID))
			{
				Debug.LogError("CharSetup.setupHeroes: Trying to setup duplicate heroes with unit id " + battleCharacter.character.unitID + ".");
				heroes[battleCharacter.character.unitID] = battleCharacter;
			}
			else
			{
				heroes.Add(battleCharacter.character.unitID, battleCharacter);
			}
		}

		// This runs over every dictionary entry, including ones already in the passed-in
		// dictionary.
		foreach(BattleCharacter heroBattleChar in heroes.Values)
		{
			if (heroBattleChar.character.entersOnWave != 0)
			{
				continue;
			}

			heroBattleChar.init(true);
		}

		// Add Heroes to the rail manager in the correct order, using the supplied heroBattleChars list.
		AddCharactersInOrder(heroBattleChars, m, true);

		return heroes;
	}


	/// <summary>
	/// Sets up all enemies for the group.
	/// </summary>
	/// <param name="m">Rail holder</param>
	/// <param name="group">Index in the team (Currently refers to group in enemy group list splits)</param>
	/// <param name="enemies">OUT; Where the enemies are contained</param>
	/// <param name="onError">if this fails, it will call onError never if it's null</param>
	public void setupEnemies(RailManager m, int group, Dictionary<int, BattleCharacter> enemies, Action<string> onError)
	{
		// True means the group may be sorted by size. Finding a boss clears it, so the boss stays
		// first.
		bool hasBoss = true;
		List<BattleCharacter> enemyBattleChars = new List<BattleCharacter>(BattleInitData.enemies[group].Length);
		for (int i = 0; i < BattleInitData.enemies[group].Length; i++)
		{
			BattleCharacter battleCharacter = createBattleCharacter(BattleInitData.enemies[group][i], false, onError);
			if (battleCharacter == null) { continue; }
			// Dictionary.Add throws if an enemy has a unitID that is already present.
			enemies.Add(battleCharacter.character.unitID, battleCharacter);

			if (battleCharacter.character.bossType == BattleInitChar.BossType.NotBoss)
			{					
				enemyBattleChars.Add(battleCharacter);
			}
			else
			{
				// Putting the boss at the front gives it teamIndex 0 when placed on the rails.
				enemyBattleChars.Insert(0, battleCharacter);
				BattleInitData.boss = battleCharacter.character;

				hasBoss = false;
			}

			// Enemies stay inactive after setup.
			battleCharacter.gameObject.SetActive(false);
		}
		foreach(BattleCharacter enemyBattleChar in enemies.Values)
		{
			enemyBattleChar.init(false);
		}

		// Add enemies to the rail manager in the correct order, using the supplied enemyBattleChars list, sorting them by their size only if there is no boss and the battle is not scripted.
		AddCharactersInOrder(enemyBattleChars, m, hasBoss, group);
	}


	public void LogStats()
	{
		string statPrintOut = "STATS PRINTOUT";
		string fullPrintOut = "FULL PRINTOUT";

		statPrintOut += "\n\nHeroes";
		fullPrintOut += "\n\nHeroes";
		int index = 1;
		foreach(Character hero in BattleInitData.heroes)
		{
			statPrintOut += "\nHero " + index;
			statPrintOut += GetStatLog(hero);

			fullPrintOut += "\nHero " + index;
			fullPrintOut += GetFullLog(hero);

			index++;
		}

		statPrintOut += "\n\nEnemies";
		fullPrintOut += "\n\nEnemies";
		index = 1;
		foreach(Character[] wave in BattleInitData.enemies)
		{
			int enemyIndex = 1;
			foreach(Character enemy in wave)
			{
				statPrintOut += "\nEnemy " + index + " " + enemyIndex;
				statPrintOut += GetStatLog(enemy);

				fullPrintOut += "\nEnemy " + index + " " + enemyIndex;
				fullPrintOut += GetFullLog(enemy);

				enemyIndex++;
			}
			index++;
		}

		Debug.Log(statPrintOut);
		Debug.Log(fullPrintOut);
	}

	private string GetStatLog(Character character)
	{
		return string.Format("\n   Name: {0}\n   Attack Power: {1}\n   Crit: {2}\n   Crit Damage: {3}\n   Damage: {4}\n   Defense: {5}\n   Defense Power: {6}\n   Level: {7}\n   Max HP: {8}\n   Skill Power: {9}\n   Speed: {10}", new object[]{
			character.id, character.attackPower, character.Crit, character.CritDamage, character.attackDamageBasic, character.Defense, character.defensePower, character.level, character.maxHP, character.willPower, character.Speed});
	}

	private string GetFullLog(Character character)
	{
		string text = string.Empty;
		// Field values are read from character, so it must be a GSCharacter instance or GetValue
		// throws.
		System.Reflection.FieldInfo[] fields = typeof(GSCharacter).GetFields();
		foreach(System.Reflection.FieldInfo field in fields)
		{
			text += string.Format("\n   {0}: {1}", field.Name, field.GetValue(character));
		}
		return text;
	}

	//////// Private Functions 
	
	private void AddCharactersInOrder(List<BattleCharacter> battleCharacters, RailManager m, bool sortWave, int groupNumber = -1)
	{
		// if we are not scripted, sort charaters by their size rating
		if (!BattleScripter.s_ScriptedBattle && sortWave)
		{
			// Sorts ascending by collider radius, so smaller characters get lower team indices.
			// List.Sort is not stable, so equal radii may swap.
			battleCharacters.Sort(CompareSizeRating);
		}


		for (int i = 0; i < battleCharacters.Count; i++)
		{
			// This replaces any teamIndex set earlier with the position in this list.
			battleCharacters[i].teamIndex = i; // initialized them with team indices
			if (battleCharacters[i].isHeroTeam)
			{
				if (battleCharacters[i].character.entersOnWave > 0)
				{
					m.AddDelayedEntryPlayerCharacter(battleCharacters[i].transform, i);
				}
				else
				{
					m.AddPlayerCharacter(battleCharacters[i].transform, i);
				}
			}
			else if (battleCharacters[i].character.bossType == BattleInitChar.BossType.NotBoss)
			{
				m.AddOpponentCharacter(groupNumber, battleCharacters[i].transform, i);
			}
			else
			{
				m.AddOpponentBoss(groupNumber, battleCharacters[i].transform, i);
			}
		
		}
	}

	//Used to determine the order in which enemies go
	private int CompareSizeRating(BattleCharacter character, BattleCharacter otherCharacter)
	{
		//Determines the difference between the two objects size ratings
		return CalculateSizeRating(character).CompareTo(CalculateSizeRating(otherCharacter));
	}


	/// <summary>
	/// Used to determine the "size" of each character in relation
	/// to one another, from the radius of its capsule collider.
	/// NOTE - used for sorting.
	/// </summary>
	private float CalculateSizeRating(BattleCharacter character)
	{
		// Throws NullReferenceException if the character has no CapsuleCollider in its hierarchy.
		CapsuleCollider col = character.GetComponentInChildren<CapsuleCollider>(true);
		return col.radius;
	}

	//////// Shared Functions 
	
	private Transform getStartingTransform(int group, int spot, GameObject startingPos, string spotPrefix){
		// For example, group 2, spot 3 and prefix "s" look up the child path "g2/s3".
		return startingPos.transform.Find("g" + group.ToString() + "/" + spotPrefix + spot.ToString());
	}

	private GameObject instantiateFromResources(int classID){
		GSCharacter c = GSCharacter.ByClassID(classID);
		
		GameObject t = Resources.Load<GameObject>("classes/" + c.resourceName);
		GameObject instance = UnityEngine.Object.Instantiate(t);
		BattleChar b = instance.GetComponentInChildren<BattleChar>();


		return instance;
	}
}
