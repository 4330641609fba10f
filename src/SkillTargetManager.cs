/*
 * GetAllPossibleTargets narrows the field in stages: guard exits, then the caster's allies and
 * enemies in the current wave, then a choice by target type, then a filter on death and team, then
 * a taunt check. Each character that remains is wrapped in a SkillTarget.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Works out whom a character may aim a skill at in the current wave: itself, its allies (with or
/// without itself), its enemies or anyone. The dead count only for a skill that revives, and a
/// taunting enemy draws every single-target attack on enemies.
/// </summary>
public static class SkillTargetManager
{
	public class SkillTarget
	{
		private readonly BattleCharacter m_Character;

		public SkillTarget(BattleCharacter character)
		{
			m_Character = character;
		}

		public BattleCharacter GetCharacter()
		{
			return m_Character;
		}

		/// <summary>
		/// A null input gives an empty list, never null, and the output keeps the input's order.
		/// </summary>
		public static List<BattleCharacter> ToCharacterList(List<SkillTarget> targets)
		{
			List<BattleCharacter> characters = new List<BattleCharacter>();
			if (targets == null)
			{
				return characters;
			}
			foreach (SkillTarget target in targets)
			{
				characters.Add(target.GetCharacter());
			}
			return characters;
		}
	}

	public static List<SkillTarget> GetAllPossibleTargets(BattleCharacter caster, Skill skill)
	{
		List<SkillTarget> targets = new List<SkillTarget>();
		BattleManager battleManager = BattleManager.Instance();
		if (caster == null || skill == null)
		{
			return targets;
		}

		// Caster skills, or a battle with no manager, can only offer the caster. Caster, Allies
		// and Any get the caster, while AlliesExclusive and Enemies get an empty list.
		if (skill.targetType == SkillTargetType.Caster || battleManager == null || battleManager.characterManager == null)
		{
			if (skill.targetType == SkillTargetType.Caster || skill.targetType == SkillTargetType.Allies || skill.targetType == SkillTargetType.Any)
			{
				targets.Add(new SkillTarget(caster));
			}
			return targets;
		}

		int wave = battleManager.currentWave;
		// ToList copies the values, so the filtering below never changes the character manager's
		// collections.
		List<BattleCharacter> allies = battleManager.characterManager.getAllies(caster, wave).Values.ToList();
		List<BattleCharacter> enemies = battleManager.characterManager.getEnemies(caster, wave).Values.ToList();

		List<BattleCharacter> candidates = new List<BattleCharacter>();
		switch (skill.targetType)
		{
			case SkillTargetType.Allies:
				candidates.AddRange(allies);
				break;
			case SkillTargetType.AlliesExclusive:
				candidates.AddRange(allies.Where(a => a != caster));
				break;
			case SkillTargetType.Enemies:
				candidates.AddRange(enemies);
				break;
			case SkillTargetType.Any:
				candidates.AddRange(allies);
				candidates.AddRange(enemies);
				break;
		}

		bool revives = skill.staticEffectsWithSequences.Any(e => e.type == EffectType.Revive);
		// Null entries are removed. Dead characters stay only for a reviving skill and only on the
		// caster's team, e.g. a reviving Any skill keeps a dead ally but drops a dead enemy.
		candidates = candidates.Where(c => c != null && c.character != null && (!c.character.isDead || (revives && c.isHeroTeam == caster.isHeroTeam))).ToList();

		if (skill.IsAffectedByTaunt())
		{
			// Taunters must be alive. When any exist, every other candidate, allies included, is
			// dropped; when there are none, the list stays as it was.
			List<BattleCharacter> taunters = candidates.Where(c => !c.character.isDead && c.character.HasEffect(EffectType.Taunt)).ToList();
			if (taunters.Count > 0)
			{
				candidates = taunters;
			}
		}

		foreach (BattleCharacter candidate in candidates)
		{
			targets.Add(new SkillTarget(candidate));
		}
		return targets;
	}
}
