/*
 * Passes when the chosen character's HP is at or below fraction of its max HP.
 */
using System;

public class IfHealthEffect : ConditionalEffect
{
	public IfHealthEffect() : base()
	{
	}

	public override bool ThresholdMet()
	{
		// Both sides are rounded first. With maxHP 1000 and fraction 0.25, hp 250.4 rounds to 250
		// and passes. Any other stat source always passes.
		if (this.statSourceTarget == EffectTargetType.Caster)
		{
			return (int)Math.Round(this.caster.character.hp) <= (int)Math.Round(this.caster.character.maxHP * this.fraction);
		}
		else if (this.statSourceTarget == EffectTargetType.Target)
		{
			return (int)Math.Round(this.target.character.hp) <= (int)Math.Round(this.target.character.maxHP * this.fraction);
		}

		return true;
	}
}
