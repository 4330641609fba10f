// Copies of effects for another character to hold.
public static class CopyEffectsEffect
{
	// A copy of the effect, from its own row, that lands on the receiver with what it held.
	public static Effect CreateEffectCopy(BattleCharacter receiver, Skill sourceSkill, Effect effect)
	{
		if (receiver == null || effect == null || effect.staticEffect == null)
		{
			return null;
		}
		Effect copy = Effect.FromStaticEffect(effect.staticEffect, sourceSkill, effect.caster, receiver, 1);
		if (copy == null)
		{
			return null;
		}
		copy.applyTo = receiver;
		copy.amount = effect.amount;
		copy.setAmount = effect.setAmount;
		copy.previousAmount = effect.previousAmount;
		copy.property = effect.property;
		copy.duration = effect.durationRemaining;
		return copy;
	}
}
