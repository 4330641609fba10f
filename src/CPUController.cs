using System.Collections.Generic;

/// <summary>
/// Chooses the skill and target of a character that the player does not control (the enemy side,
/// or the heroes in auto battle). A special skill is used as soon as it can be; the basic attack
/// (slot 0) otherwise. Attacks go to the target the caster's affinity hits hardest, then to the
/// one with the least health left; support skills go to the ally with the smallest share of health.
/// </summary>
public class CPUController
{
	private readonly BattleCharacter m_BattleCharacter;

	public CPUController(BattleCharacter battleCharacter)
	{
		m_BattleCharacter = battleCharacter;
	}

	public void startCPUTurn()
	{
		BattleManager battleManager = BattleManager.Instance();
		if (battleManager == null || m_BattleCharacter == null || m_BattleCharacter.activeSkills.Count == 0)
		{
			return;
		}

		for (int i = m_BattleCharacter.activeSkills.Count - 1; i >= 0; i--)
		{
			Skill skill = m_BattleCharacter.activeSkills[i];
			// Slot 0 is the basic attack and is always tried last, whatever its state.
			if (i > 0 && !skill.IsUseable())
			{
				continue;
			}

			List<BattleCharacter> targets = SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets(m_BattleCharacter, skill));
			if (targets.Count == 0)
			{
				continue;
			}

			m_BattleCharacter.selectedSkill = skill;
			battleManager.UseSkill(m_BattleCharacter, ChooseTarget(skill, targets), skill);
			return;
		}
	}

	private BattleCharacter ChooseTarget(Skill skill, List<BattleCharacter> targets)
	{
		BattleCharacter best = targets[0];
		for (int i = 1; i < targets.Count; i++)
		{
			if (IsBetterTarget(skill, targets[i], best))
			{
				best = targets[i];
			}
		}
		return best;
	}

	private bool IsBetterTarget(Skill skill, BattleCharacter candidate, BattleCharacter best)
	{
		bool attack = candidate.isHeroTeam != m_BattleCharacter.isHeroTeam;
		if (attack)
		{
			float candidateModifier = m_BattleCharacter.character.GetAffinityDamageModifier(candidate.character);
			float bestModifier = m_BattleCharacter.character.GetAffinityDamageModifier(best.character);
			if (!Core.Util.Approximately(candidateModifier, bestModifier))
			{
				return candidateModifier > bestModifier;
			}
			return candidate.character.hp < best.character.hp;
		}
		return candidate.character.percentHP < best.character.percentHP;
	}
}
