/*
 * Zeroes the cooldowns and resets the turn counters of the holder's active skills. It plays its
 * text once if at least one skill was reset.
 */
using UnityEngine;

public class ResetCooldownsEffect : Effect
{
	public ResetCooldownsEffect(): base()
	{
	}

	public override void Apply(int hitNumber = -1)
	{
		applyTo.SetValueUpdateRequired();

		bool didReset = false;
		for (int i = 0; i < applyTo.activeSkills.Count; i++)
		{
			bool skipReset = false;
			// Skills whose possible effects include a ResetCooldowns effect are left untouched.
			System.Collections.Generic.List<GSEffect> effects = applyTo.activeSkills[i].FindAllPossibleStaticEffects();
			for (int j = 0; j < effects.Count; j++)
			{
				if (effects[j].type == EffectType.ResetCooldowns)
				{
					skipReset = true;
					break;
				}
			}

			if (skipReset)
			{
				continue;
			}

			didReset = true;
			applyTo.activeSkills[i].currentCooldown = 0;
			applyTo.activeSkills[i].ResetTurnCounter();
		}

		if (didReset)
		{
			this.PlayTextWhenApplied(null);
		}
	}
}
