/*
 * Removes qualifying effects from the characters it reaches. An effect qualifies when it is
 * cleansable and, if resistanceType is set, of that type. Cleanse and purge narrow this further.
 * The chained sequence effect is built lazily. When that effect is an IfEffectRemoved condition,
 * the removal count is computed first, so the condition can tell whether anything will be removed.
 */
using UnityEngine;
using System.Collections.Generic;

public class RemoveEffectsEffect : ModifyEffectsEffect
{
	public RemoveEffectsEffect(): base()
	{
	}

	public override Effect sequenceEffect
	{
		get
		{
			// Built once and cached, so later reads reuse the same instance.
			if (this._sequenceEffect == null && this.sequenceStaticEffect != null)
			{
				this._sequenceEffect = Effect.FromStaticEffect(sequenceStaticEffect, sourceSkill, caster, target);
				if (_sequenceEffect != null && _sequenceEffect.type == EffectType.IfEffectRemoved)
				{
					IfEffectRemovedEffect effectRemovedEffect = this._sequenceEffect as IfEffectRemovedEffect;
					if (effectRemovedEffect == null)
					{
						Debug.LogError("RemoveEffectsEffect.sequenceEffect: IfEffectRemoved effect with id " + base.sequenceEffect.id + " cannot be cast to IfEffectRemovedEffect type.");
					}
					else
					{
						// The count is taken when the chained effect is first built, from the
						// effects present at that moment.
						effectRemovedEffect.m_EffectRemoved = CalculateModificationCount() > 0;
					}
				}
			}

			return this._sequenceEffect;
		}
	}

	protected override bool ShouldModifyEffect(Effect effect)
	{
		if (resistanceType != EffectType.None && effect.type != resistanceType)
		{
			return false;
		}

		return effect.isCleansable;
	}

	protected override void ModifyEffect(Effect effect, int hitNumber)
	{
		effect.applyTo.character.RemoveEffect(effect);
		// Removal text plays only when DoText is on and this effect type has no 2D prefab.
		if (DoText && (this.effectType == null || this.effectType.prefab2d == null))
		{
			// Effects removed from anyone other than the target or caster get hit number -1.
			if (this.target != effect.applyTo && this.caster != effect.applyTo)
			{
				hitNumber = -1;
			}
			effect.PlayRemovedText(this.effectType != null ? this.effectType.localizedDisplayName : string.Empty, hitNumber);
		}
	}

	protected override void ModifyEffectPreview(List<BattleCharacter> possibleTargets, Effect effect)
	{
		if (effect.type == EffectType.Shield)
		{
			// A removed shield also has its amount taken out of the preview shield total.
			effect.applyTo.character.RemovePreviewShield(effect.setAmount);
		}

		effect.applyTo.character.RemoveEffect(effect);
	}
}
