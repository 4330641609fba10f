/*
 * Sends a share of received attack damage back to the attacker. Other damage is not reflected.
 */
using UnityEngine;

public class ReflectEffect : Effect
{
	public ReflectEffect() : base()
	{
	}

	public float GetReflectedAmount(float damageAmount)
	{
		float multiplier = this.fraction;
		float finalAmount = damageAmount * multiplier;
		// Reflected damage is at least 1. With fraction 0.3, 100 damage reflects 30 and 2 damage
		// reflects 1.
		return Mathf.Max(1.0f, finalAmount);
	}

	public override bool OnDamageEffectApplied(BattleCharacter attacker, float damageAmount, bool isAttackDamage, int hitNumber)
	{
		if(!isAttackDamage)
			return false;

		float reflectedAmount = GetReflectedAmount(damageAmount);
		ApplyDamage(attacker, reflectedAmount, false, false, false, false);
		// Returns false whether or not anything was reflected.
		return false;
	}
}
