/*
 * Fires follow-up effects when its holder damages an opponent. OnDamageDealt and OnDamagePreview
 * collect the attacker's ProcOnDamageDealt effects. For each one, they build the effect named by
 * effectID from static data, with the holder as caster and the damaged character as target. The
 * real path hands the damage amount on as previousAmount and rolls each sequence step's chance
 * before applying it. The preview path previews every step without rolling.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProcOnDamageDealtEffect : Effect
{
	public ProcOnDamageDealtEffect() : base()
	{

	}

	public static void OnDamageDealt(BattleCharacter caster, BattleCharacter target, float previousAmount, int hitNumber = -1)
	{
		// only allow offensive procs
		if (caster.isHeroTeam == target.isHeroTeam)
		{
			return;
		}

		List<Effect> procs = caster.character.GetEffectsOfType(EffectType.ProcOnDamageDealt);
		foreach(Effect effect in procs)
		{
			// The as-cast skips any entry of that type that is not this class.
			ProcOnDamageDealtEffect procEffect = effect as ProcOnDamageDealtEffect;
			if (procEffect != null)
			{
				procEffect.ApplyProcEffectSequence(target, previousAmount, hitNumber);
			}
		}
	}

	public static void OnDamagePreview(BattleCharacter caster, List<BattleCharacter> possibleTargets, BattleCharacter target)
	{
		// only allow offensive procs
		if (caster.isHeroTeam == target.isHeroTeam)
		{
			return;
		}

		List<Effect> procs = caster.character.GetEffectsOfType(EffectType.ProcOnDamageDealt);
		foreach(Effect effect in procs)
		{
			ProcOnDamageDealtEffect procEffect = effect as ProcOnDamageDealtEffect;
			if (procEffect != null)
			{
				procEffect.ApplyEffectPreview(possibleTargets, target);
			}
		}
	}

	public void ApplyProcEffectSequence(BattleCharacter target, float previousAmount, int hitNumber = -1)
	{
		// A null or unknown effectID logs an error and the proc does nothing.
		if (effectID == null)
		{
			Debug.LogError(Core.Str.Build(GetType().Name, ".ApplyProcEffectSequence: Null application effect id on aura effect with id \"", id, "\"."));
			return;
		}

		GSEffect procEffectStatic = GSStaticData<GSEffect>.ByID(effectID);
		if (procEffectStatic == null)
		{
			Debug.LogError(Core.Str.Build(GetType().Name, ".ApplyProcEffectSequence: Invalid application effect id \"", effectID, "\" on aura with effect id \"", id, "\"."));
			return;
		}

		Effect procEffect = Effect.FromStaticEffect(procEffectStatic, sourceSkill, applyTo, target);
		// Carries the triggering damage amount onto the built effect.
		procEffect.previousAmount = previousAmount;
		for (int i = 0; i < procEffect.sequence.Count; ++i)
		{
			// Each step rolls on its own, so some steps in a sequence may fire while others do
			// not.
			if (procEffect.sequence[i].RollForChance(procEffect.sequence[i].chance, -1))
			{
				procEffect.sequence[i].Apply(hitNumber);
			}
		}
	}
	
	public void ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter target)
	{
		if (effectID == null)
		{
			Debug.LogError(Core.Str.Build(GetType().Name, ".ApplyEffectPreview: Null application effect id on aura effect with id \"", id, "\"."));
			return;
		}

		GSEffect procEffectStatic = GSStaticData<GSEffect>.ByID(effectID);
		if (procEffectStatic == null)
		{
			Debug.LogError(Core.Str.Build(GetType().Name, ".ApplyEffectPreview: Invalid application effect id \"", effectID, "\" on aura with effect id \"", id, "\"."));
			return;
		}

		Effect procEffect = Effect.FromStaticEffect(procEffectStatic, sourceSkill, applyTo, target);
		// No damage amount is passed to the preview, so this proc's own previousAmount is copied
		// instead.
		procEffect.previousAmount = previousAmount;
		for (int i = 0; i < procEffect.sequence.Count; ++i)
		{
			// Previews ignore chance, so every step is shown.
			procEffect.sequence[i].PreviewEffect(possibleTargets);
		}
	}
}
