/*
 * Removes only effects that pass the base removal filter and are also detrimental.
 */
using UnityEngine;

public class CleanseEffect : RemoveEffectsEffect
{
	public CleanseEffect() : base()
	{
	}

	protected override bool ShouldModifyEffect(Effect effect)
	{
		return base.ShouldModifyEffect(effect) && effect.isDetrimental;
	}
}
