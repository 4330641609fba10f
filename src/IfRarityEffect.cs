/*
 * Passes when the character's rarity name equals the property text.
 */
using System;

public class IfRarityEffect : ConditionalEffect
{
	public IfRarityEffect() : base()
	{
	}

	public override bool ThresholdMet()
	{
		return Core.Str.Equals(this.applyTo.character.rarityName, this.property);
	}
}
