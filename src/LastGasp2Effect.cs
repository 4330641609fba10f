using System.Collections.Generic;

// Stays on its bearer; when the bearer dies, the effect it names lands on every character that
// the subclass counts as a valid target.
public abstract class LastGasp2Effect : Effect
{
	protected abstract bool IsValidTarget(BattleCharacter battleCharacter);

	public override bool OnDeath()
	{
		GSEffect staticEffect = Core.Str.IsEmpty(effectID) ? sequenceStaticEffect : GSStaticData<GSEffect>.ByID(effectID);
		BattleManager battleManager = BattleManager.Instance();
		if (staticEffect == null || battleManager == null)
		{
			return false;
		}

		List<BattleCharacter> everyone = new List<BattleCharacter>(battleManager.GetHeroTeam());
		everyone.AddRange(battleManager.GetEnemyTeam());
		bool applied = false;
		foreach (BattleCharacter battleCharacter in everyone)
		{
			if (battleCharacter == null || !IsValidTarget(battleCharacter))
			{
				continue;
			}
			Effect gasp = FromStaticEffect(staticEffect, sourceSkill, applyTo, battleCharacter, 1);
			if (gasp == null)
			{
				continue;
			}
			foreach (Effect effect in gasp.sequence)
			{
				if (effect.RollForChance(effect.chance))
				{
					effect.Apply();
					applied = true;
				}
			}
		}
		return applied;
	}
}
