/*
 * Passes when the rounded previousAmount reaches the rounded fraction, so 2.6 against 3 passes.
 * Both stat-source branches run the same test, and any other source always passes.
 */
using UnityEngine;
using System;

public class IfPreviousAmountEffect : ConditionalEffect
{
	public IfPreviousAmountEffect() : base()
	{
	}

	public override bool ThresholdMet()
	{
		if (this.statSourceTarget == EffectTargetType.Caster)
		{
			return (int)Math.Round(this.previousAmount) >= (int)Math.Round(this.fraction);
		}
		else if (this.statSourceTarget == EffectTargetType.Target)
		{
			return (int)Math.Round(this.previousAmount) >= (int)Math.Round(this.fraction);
		}

		return true;
	}
}
