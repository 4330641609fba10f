/*
 * Sets the holder's current affinity when its buff is applied and resets it to null on game
 * clean-up.
 */
using UnityEngine;

public class OverrideAffinityEffect : Effect
{
	public OverrideAffinityEffect() : base()
	{
	}

	protected override void ApplyBuffOrDebuff(int hitNumber)
	{
		base.ApplyBuffOrDebuff(hitNumber);
		SetAffinity();
	}

	private void SetAffinity()
	{
		// With no property, the affinity is copied from the target when statSourceTarget is
		// Target, and from the caster otherwise.
		if (Core.Str.IsEmpty(this.property))
		{
			this.applyTo.character.currentAffinity = (this.statSourceTarget == EffectTargetType.Target) ? this.target.character.currentAffinity : this.caster.character.currentAffinity;
		}
		else
		{
			this.applyTo.character.currentAffinity = this.property;
		}
	}

	public override void GameCleanUp()
	{
		this.applyTo.character.currentAffinity = null;
	}
}
