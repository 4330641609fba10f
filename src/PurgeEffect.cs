/*
 * Removes only effects that pass the base removal filter and are also beneficial.
 */
using UnityEngine;

public class PurgeEffect : RemoveEffectsEffect
{
	public PurgeEffect() : base()
	{
	}

	protected override bool ShouldModifyEffect(Effect effect)
	{
		return base.ShouldModifyEffect(effect) && effect.isBeneficial;
	}
}
