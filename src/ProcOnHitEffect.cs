/*
 * Reacts when its holder is hit by a non-passive skill that does direct damage. It builds the
 * effect named by effectID, with this effect's caster as caster and the attacker as target. It
 * rolls each step of that effect's sequence and applies the steps that succeed. The return value
 * is the delay the caller should wait.
 */
using UnityEngine;

public class ProcOnHitEffect : Effect
{
	public ProcOnHitEffect() : base()
	{
	}

	public GSEffect procEffectStatic
	{
		// Looked up again on every read. An empty id gives null without a lookup.
		get { return Core.Str.IsEmpty(this.effectID) ? null : GSStaticData<GSEffect>.ByID(this.effectID); }
	}

	protected override GSEffectType LookupEffectType()
	{
		// Picks the effect-type row whose procEffect matches this effectID. With no match, it
		// warns and falls back to the base lookup.
		foreach (GSEffectType effectType in GSEffectType.AllByType(type))
		{
			if (effectType.procEffect == this.effectID)
			{
				return effectType;
			}
		}

		Debug.LogWarning("Could not find the ProcOnHit entry in the EffectType table with procEffect \"" + this.effectID + "\".  Please add a row there for this.");
		return base.LookupEffectType();
	}

	public override bool SanityCheck()
	{
		if (Core.Str.IsEmpty(this.effectID))
		{
			Debug.LogWarning("ProcOnHitEffect \"{0}\" has no effect ID to proc");
			return false;
		}

		return true;
	}

	public override float WaitForAttackedAction(BattleCharacter attacker, Skill skill, bool firstStack)
	{
		if (!skill.doesDirectDamage || skill.isPassive)
		{
			return 0.0f;
		}
		Effect procEffect = Effect.FromStaticEffect(this.procEffectStatic, this.sourceSkill, this.caster, attacker);
		// If no effect can be built, there is nothing to apply and no wait.
		if (procEffect == null)
		{
			return 0.0f;
		}
		bool isShowEffectAnim = false;
		foreach (Effect effect in procEffect.sequence)
		{
			if (effect.RollForChance(effect.chance, -1))
			{
				// Only steps with a direct effect show the skill activation banner.
				if (!effect.hasNoDirectEffect)
				{
					BattleUIManager.Instance().ShowSkillActivation(this.sourceSkill);
					isShowEffectAnim = true;
				}

				effect.Apply();
			}
		}
		// Returns 0.5 when a banner was shown and 0 otherwise.
		return isShowEffectAnim ? 0.5f : 0.0f;
	}
}
