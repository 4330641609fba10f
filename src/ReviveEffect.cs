/*
 * Brings a dead holder back with a heal, then applies the sequence of the effect named by
 * effectID, if one is set. A holder that is not dead is ignored, and a ReviveBlock effect makes
 * the attempt fail. baseHeal is amount when statAffected is hp, and zero otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReviveEffect : Effect
{
	public ReviveEffect() : base()
	{
	}

	protected override float baseHeal
	{
		get
		{
			if (this.statAffected == StatType.hp)
			{
				return this.amount;
			}
			return 0.0f;
		}
	}

	public override void Apply(int hitNumber)
	{
		// Reviving a living character does nothing, and no failure is reported.
		if (!applyTo.character.isDead)
		{
			return;
		}

		// ReviveBlock reports a failed effect instead of reviving.
		if(applyTo.character.HasEffect(EffectType.ReviveBlock))
		{
			EffectFailed(hitNumber);
			return;
		}

		applyTo.SetValueUpdateRequired();

		float heal = healPreview;
		applyTo.ShowReviveTextTargetingThis(hitNumber);
		applyTo.Revive(heal, hitNumber);
		// Follow-up effects run only after Revive has been called on the holder.
		ApplyEffects();
	}

	public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets)
	{
		if (applyTo.character.isDead)
		{
			// The heal is previewed only for a dead holder.
			applyTo.character.ApplyHealPreview(healPreview, true);

			if (!Core.Str.IsEmpty(effectID))
			{
				GSEffect stat = GSStaticData<GSEffect>.ByID(effectID);
				if (stat == null)
				{
					Debug.LogError("ReviveEffect.ApplyEffectPreview: Invalid application effect id \"" + effectID + "\" on revive with effect id \"" + this.id + "\".");
					// An unknown effectID still returns the base preview, and the heal preview
					// recorded above is kept.
					return base.ApplyEffectPreview(possibleTargets);
				}
				Effect effect = Effect.FromStaticEffect(stat, sourceSkill, caster, applyTo);
				for (int i = 0; i < effect.sequence.Count; ++i)
				{
					effect.sequence[i].PreviewEffect(possibleTargets);
				}
			}
		}

		return base.ApplyEffectPreview(possibleTargets);
	}

	private void ApplyEffects()
	{
		if (Core.Str.IsEmpty(effectID))
		{
			return;
		}

		GSEffect stat = GSStaticData<GSEffect>.ByID(effectID);
		if (stat == null)
		{
			Debug.LogError("ReviveEffect.ApplyEffects: Invalid application effect id \"" + effectID + "\" on revive with effect id \"" + this.id + "\".");
			return;
		}

		// Built with this effect's caster as caster and the revived character as target.
		Effect effect = Effect.FromStaticEffect(stat, sourceSkill, caster, applyTo);
		for (int i = 0; i < effect.sequence.Count; ++i)
		{
			effect.sequence[i].Apply();
		}
	}
}
