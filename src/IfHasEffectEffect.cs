/*
 * Passes when the character it applies to carries an effect of resistanceType.
 */
using UnityEngine;

public class IfHasEffectEffect : ConditionalEffect
{
	public IfHasEffectEffect() : base()
	{
	}

	public override bool ThresholdMet()
	{
		return this.applyTo.character.HasEffect(this.resistanceType);
	}
}
