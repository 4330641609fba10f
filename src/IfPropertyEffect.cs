/*
 * Passes when property names either the character's race or its current affinity.
 */
using System;

public class IfPropertyEffect : ConditionalEffect
{
	public IfPropertyEffect() : base()
	{
	}

	public override bool ThresholdMet()
	{
		return Core.Str.Equals(this.applyTo.character.race, this.property) || Core.Str.Equals(this.applyTo.character.currentAffinity, this.property);
	}
}
