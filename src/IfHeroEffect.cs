/*
 * Passes when the affected character's id equals the text in property.
 */
using System;

public class IfHeroEffect : ConditionalEffect
{
	public IfHeroEffect() : base()
	{
	}

	public override bool ThresholdMet()
	{
		return Core.Str.Equals(this.applyTo.character.id, this.property);
	}
}
