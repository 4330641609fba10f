/*
 * Fires follow-up effects when its holder uses a skill. OnSkillUse gets the BattleCharacter
 * components from the two game objects and scans all of the caster's effects for this class or its
 * subclasses. Each effect whose CanProc accepts the target builds the effect named by effectID and
 * applies the sequence steps whose chance roll succeeds. OnSkillPreview runs the same scan but
 * previews every step without rolling. CanProc is the hook that subclasses narrow by team.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProcOnSkillUseEffect : Effect
{
	public ProcOnSkillUseEffect() : base()
	{

	}
	
	public static void OnSkillUse(GameObject casterGameObject, GameObject targetGameObject)
	{
		// If either object lacks a BattleCharacter component, the call ends without procs.
		BattleCharacter target = targetGameObject.GetComponent<BattleCharacter>();
		BattleCharacter caster = casterGameObject.GetComponent<BattleCharacter>();
		if (target == null || caster == null)
		{
			return;
		}

		// Scans every effect rather than filtering by type, and the as-cast picks up this class
		// and its subclasses alike.
		List<Effect> procs = caster.character.GetAllEffects();
		for (int i = 0; i < procs.Count; i++)
		{
			ProcOnSkillUseEffect procEffect = procs[i] as ProcOnSkillUseEffect;
			if (procEffect != null)
			{
				if (procEffect.CanProc(target))
				{
					procEffect.ApplyProcEffectSequence(target);
				}
			}
		}
	}

	public static void OnSkillPreview(BattleCharacter caster, List<BattleCharacter> possibleTargets, BattleCharacter target)
	{
		if (target == null || caster == null)
		{
			return;
		}

		List<Effect> procs = caster.character.GetAllEffects();
		for (int i = 0; i < procs.Count; i++)
		{
			ProcOnSkillUseEffect procEffect = procs[i] as ProcOnSkillUseEffect;
			if (procEffect != null)
			{
				if (procEffect.CanProc(target))
				{
					procEffect.ApplyEffectPreview(possibleTargets, target);
				}
			}
		}
	}

	public void ApplyProcEffectSequence(BattleCharacter target)
	{
		// A null or unknown effectID logs an error and skips this proc.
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

		// In the built effect, the holder is the caster and the skill's target is the target.
		Effect procEffect = Effect.FromStaticEffect(procEffectStatic, sourceSkill, applyTo, target);
		for (int i = 0; i < procEffect.sequence.Count; ++i)
		{
			if (procEffect.sequence[i].RollForChance(procEffect.sequence[i].chance, -1))
			{
				// No hit number is passed on here, unlike in the damage-dealt proc.
				procEffect.sequence[i].Apply();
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
		for (int i = 0; i < procEffect.sequence.Count; ++i)
		{
			// Previews ignore chance, so every step is shown.
			procEffect.sequence[i].PreviewEffect(possibleTargets);
		}
	}

	/// <summary>
	/// Accepts any target by default. The offensive and defensive subclasses restrict it by team.
	/// </summary>
	protected virtual bool CanProc(BattleCharacter skillTarget)
	{
		return true;
	}
}
