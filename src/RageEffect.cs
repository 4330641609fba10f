/*
 * Adds extra damage to a hit for each Rage effect the attacker holds. ApplyRageDamage deals each
 * extra portion through its rage effect and returns the total damage. PreviewRageDamage does the
 * same arithmetic but only records preview damage on the target.
 */
using UnityEngine;
using System.Collections.Generic;

public class RageEffect : Effect
{
	public RageEffect() : base()
	{
	}

	public static float ApplyRageDamage(BattleCharacter caster, BattleCharacter target, float damage, bool triggerHit, bool isCrit, bool isAttackDamage, int hitNumber = -1)
	{
		float finalDamage = damage;
		List<Effect> rageEffects = caster.character.GetEffectsOfType(EffectType.Rage);
		foreach(Effect effect in rageEffects)
		{
			RageEffect rageEffect = effect as RageEffect;
			if (rageEffect != null)
			{
				// Each rage effect scales the original damage, so stacks add rather than compound.
				// For example, 100 damage with fractions 1.5 and 1.2 gives 50 plus 20 extra, for
				// 170 in total.
				float extraDamage = damage * (rageEffect.fraction - 1.0f);
				finalDamage += extraDamage;
				// The extra portion is dealt as a separate hit through the rage effect's own
				// ApplyDamage.
				rageEffect.ApplyDamage(target, extraDamage, triggerHit, isCrit, isAttackDamage, true, hitNumber);
			}
		}

		return finalDamage;
	}

	public static float PreviewRageDamage(BattleCharacter caster, BattleCharacter target, float damage)
	{
		float finalDamage = damage;
		List<Effect> rageEffects = caster.character.GetEffectsOfType(EffectType.Rage);
		foreach(Effect effect in rageEffects)
		{
			RageEffect rageEffect = effect as RageEffect;
			if (rageEffect != null)
			{
				float extraDamage = damage * (rageEffect.fraction - 1.0f);
				finalDamage += extraDamage;
				target.character.ApplyDamagePreview(extraDamage);
			}
		}

		return finalDamage;
	}
}
