/*
 * Fills its maps through CharSetup and answers who is on the field, on which side and who is
 * alive. Finished waves are first marked by removeEnemies and only hidden later by
 * CleanUpPreviousWaves; their characters stay in the maps throughout. CleanUp empties every map
 * and, when asked, also destroys the game objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The characters of a battle: the heroes by unit id and each wave's enemies by unit id, set up
// through CharSetup and placed on the map's rails.
public class CharManager
{
	public CharSetup cs;
	public Dictionary<int, BattleCharacter> heroes = new Dictionary<int, BattleCharacter>();
	public Dictionary<int, Dictionary<int, BattleCharacter>> enemies = new Dictionary<int, Dictionary<int, BattleCharacter>>();

	private readonly List<int> m_WavesToRemove = new List<int>();

	public void setupHeroes(List<Character> heroData, RailManager map, Action<string> onError)
	{
		// CharSetup returns the dictionary to keep, and that dictionary replaces heroes.
		heroes = cs.setupHeroes(heroData, heroes, map, onError);
	}

	public bool doesEnemyGroupExist(int group)
	{
		// group is a zero-based index into BattleInitData.enemies. With three groups, 0 to 2 exist
		// and 3 does not.
		return BattleInitData.enemies != null && group >= 0 && group < BattleInitData.enemies.Count();
	}

	public void setupEnemies(RailManager map, int group, Action<string> onError)
	{
		Dictionary<int, BattleCharacter> waveEnemies;
		// An existing wave dictionary is reused and only a missing one is created, so CharSetup
		// always adds into the map stored for that wave.
		if (!enemies.TryGetValue(group, out waveEnemies))
		{
			waveEnemies = new Dictionary<int, BattleCharacter>();
			enemies.Add(group, waveEnemies);
		}
		cs.setupEnemies(map, group, waveEnemies, onError);
	}

	public BattleCharacter setupPlayerCharacter(Character character, RailManager map, int teamIndex)
	{
		BattleCharacter battleCharacter = cs.setupPlayerCharacter(character, map, teamIndex);
		if (battleCharacter != null)
		{
			heroes[battleCharacter.character.unitID] = battleCharacter;
		}
		return battleCharacter;
	}

	public BattleCharacter setupEnemyCharacter(Character character, RailManager map, int teamIndex, int wave, bool isBoss)
	{
		BattleCharacter battleCharacter = cs.setupEnemyCharacter(character, map, teamIndex, wave, isBoss);
		if (battleCharacter != null)
		{
			if (!enemies.ContainsKey(wave))
			{
				enemies.Add(wave, new Dictionary<int, BattleCharacter>());
			}
			enemies[wave][battleCharacter.character.unitID] = battleCharacter;
		}
		return battleCharacter;
	}

	// Heroes that join at this wave come in after the ones already standing.
	public bool addDelayedHeroes(int wave, RailManager map, int teamIndexStart)
	{
		bool added = false;
		int teamIndex = teamIndexStart;
		foreach (Character hero in BattleInitData.heroes)
		{
			// entersOnWave is one-based and wave is zero-based, so a hero with entersOnWave 3
			// joins when wave is 2. Values of 0 or less are never added here. Heroes already in
			// the map are skipped, so repeating the call adds nobody twice.
			if (hero == null || hero.entersOnWave <= 0 || hero.entersOnWave - 1 != wave || heroes.ContainsKey(hero.unitID))
			{
				continue;
			}
			// teamIndex advances for each hero that passes the filter, even when setup then
			// returns null.
			BattleCharacter battleCharacter = cs.setupPlayerCharacter(hero, map, teamIndex++, true);
			if (battleCharacter != null)
			{
				heroes[hero.unitID] = battleCharacter;
				added = true;
			}
		}
		return added;
	}

	public void removeHero(Character character)
	{
		// Keys are collected into a list before removal, because removing while enumerating a
		// dictionary throws. The character is matched by reference in heroes and in every wave.
		foreach (int unitID in heroes.Where(pair => pair.Value.character == character).Select(pair => pair.Key).ToList())
		{
			heroes.Remove(unitID);
		}
		foreach (Dictionary<int, BattleCharacter> waveEnemies in enemies.Values)
		{
			foreach (int unitID in waveEnemies.Where(pair => pair.Value.character == character).Select(pair => pair.Key).ToList())
			{
				waveEnemies.Remove(unitID);
			}
		}
	}

	// Everyone on the field at this wave: the heroes, then the wave's enemies.
	public List<BattleCharacter> getChars(int wave)
	{
		List<BattleCharacter> chars = new List<BattleCharacter>(heroes.Values);
		Dictionary<int, BattleCharacter> waveEnemies;
		if (enemies.TryGetValue(wave, out waveEnemies))
		{
			chars.AddRange(waveEnemies.Values);
		}
		return chars;
	}

	// One side of the field at the current wave: the heroes, or the wave's enemies.
	public List<BattleCharacter> getChars(BattleCharacter.EntitySide side)
	{
		if (side == BattleCharacter.EntitySide.PLAYER)
		{
			return new List<BattleCharacter>(heroes.Values);
		}
		BattleManager battleManager = BattleManager.Instance();
		// With no BattleManager, the enemy side falls back to wave 0.
		return new List<BattleCharacter>(GetWave(battleManager != null ? battleManager.currentWave : 0).Values);
	}

	public List<BattleCharacter> getAvailableChars(int wave)
	{
		return getChars(wave).Where(c => c != null && !c.character.isDead).ToList();
	}

	public Dictionary<int, BattleCharacter> getAllies(BattleCharacter battleCharacter, int wave)
	{
		return battleCharacter.isHeroTeam ? heroes : GetWave(wave);
	}

	public Dictionary<int, BattleCharacter> getEnemies(BattleCharacter battleCharacter, int wave)
	{
		return battleCharacter.isHeroTeam ? GetWave(wave) : heroes;
	}

	private Dictionary<int, BattleCharacter> GetWave(int wave)
	{
		Dictionary<int, BattleCharacter> waveEnemies;
		// A missing wave yields a new empty dictionary, not a stored one, so anything added to it
		// is not kept.
		return enemies.TryGetValue(wave, out waveEnemies) ? waveEnemies : new Dictionary<int, BattleCharacter>();
	}

	public bool isEnemyGroupDead(int wave)
	{
		// All over an empty set is true, so a wave that was never set up counts as dead.
		return GetWave(wave).Values.All(c => c.character.isDead);
	}

	public bool areAllHeroesDead()
	{
		return heroes.Values.All(c => c.character.isDead);
	}

	public float moveHeroesToNextGroup(RailManager map, int wave)
	{
		return map.StartPlayerMovement();
	}

	// A finished wave's enemies leave once the next wave is under way.
	public void removeEnemies(int wave)
	{
		if (enemies.ContainsKey(wave) && !m_WavesToRemove.Contains(wave))
		{
			m_WavesToRemove.Add(wave);
		}
	}

	public void CleanUpPreviousWaves(int currentWave)
	{
		for (int i = m_WavesToRemove.Count - 1; i >= 0; i--)
		{
			int wave = m_WavesToRemove[i];
			// Only waves earlier than currentWave are hidden; the rest stay listed for a later
			// call. The loop runs backwards so RemoveAt does not shift entries it has not reached
			// yet.
			if (wave >= currentWave)
			{
				continue;
			}
			foreach (BattleCharacter battleCharacter in GetWave(wave).Values)
			{
				if (battleCharacter != null)
				{
					// The object is deactivated, not destroyed or removed from enemies, so
					// getChars(wave) still returns these characters.
					battleCharacter.gameObject.SetActive(false);
				}
			}
			m_WavesToRemove.RemoveAt(i);
		}
	}

	// Marks which characters the active one can aim its selected skill at.
	public void SetTargettingColors(BattleCharacter activeCharacter, int wave)
	{
		List<BattleCharacter> possibleTargets = activeCharacter != null && activeCharacter.selectedSkill != null
			? SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets(activeCharacter, activeCharacter.selectedSkill))
			: new List<BattleCharacter>();
		foreach (BattleCharacter battleCharacter in getChars(wave))
		{
			// Every character at the wave is set, so one that can no longer be targeted is
			// cleared.
			battleCharacter.isValidTarget = possibleTargets.Contains(battleCharacter);
		}
	}

	public void UpdateValidTargets()
	{
		BattleManager battleManager = BattleManager.Instance();
		// Unlike SetTargettingColors, this uses BattleManager's targets and current wave. A null
		// list clears every flag.
		List<BattleCharacter> possibleTargets = battleManager.possibleTargets ?? new List<BattleCharacter>();
		foreach (BattleCharacter battleCharacter in getChars(battleManager.currentWave))
		{
			battleCharacter.isValidTarget = possibleTargets.Contains(battleCharacter);
		}
	}

	// The heroes as the server keeps a shared team.
	public List<Character.StrippedDownCharacter> BaseHeros()
	{
		return heroes.Values.Select(h => new Character.StrippedDownCharacter(h.character)).ToList();
	}

	public void CleanUp(bool fullCleanUp)
	{
		if (fullCleanUp)
		{
			// Destroys every hero and every wave's enemies, including hidden ones. The maps are
			// cleared either way.
			foreach (BattleCharacter battleCharacter in heroes.Values.Concat(enemies.Values.SelectMany(w => w.Values)))
			{
				if (battleCharacter != null)
				{
					UnityEngine.Object.Destroy(battleCharacter.gameObject);
				}
			}
		}
		heroes.Clear();
		enemies.Clear();
		m_WavesToRemove.Clear();
	}
}
