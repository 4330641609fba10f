using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

// A hero's skill in use: its static row (GSSkill) with the owner, its slot, the cooldown,
// silence and lockout that run in battle, and the effects it last spawned.
public class Skill : GSSkill
{
	public GSSkill staticSkill;
	public Character owner;
	public int skillIndex;
	public bool isCounter;

	public ObscuredInt currentCooldown;
	public ObscuredInt silenceDurationRemaining;
	public ObscuredInt lockDurationRemaining;

	public List<Effect> spawnedEffects = new List<Effect>();
	public List<Effect> spawnedCasterEffects = new List<Effect>();

	// Negative while ready; counts down toward zero as the owner's turns pass and is set back
	// when the skill goes on cooldown.
	private int m_TurnCounter = -1;
	private List<GSEffect> m_CasterStaticEffects;
	private List<GSEffect> m_TargetStaticEffects;
	private List<Skill> m_Sequence;

	public static Skill FromStaticSkill(GSSkill staticSkill, Character owner, int skillIndex = -1)
	{
		if (staticSkill == null)
		{
			return null;
		}
		Skill skill = new Skill();
		StaticDataCopy.CopyFields(staticSkill, skill);
		skill.staticSkill = staticSkill;
		skill.owner = owner;
		skill.skillIndex = skillIndex;
		return skill;
	}

	// The static effects with every effect that each chains into after it.
	public List<GSEffect> staticEffectsWithSequences
	{
		get
		{
			List<GSEffect> all = new List<GSEffect>();
			foreach (GSEffect staticEffect in staticEffects)
			{
				for (GSEffect e = staticEffect; e != null && !all.Contains(e); e = Effect.GetSequenceStaticEffect(e))
				{
					all.Add(e);
				}
			}
			return all;
		}
	}

	// Every static effect the skill can bring about: its effects, what they chain into, and the
	// effects they name to apply (procs, counters, revive effects ...).
	public List<GSEffect> FindAllPossibleStaticEffects()
	{
		List<GSEffect> all = new List<GSEffect>();
		Queue<GSEffect> open = new Queue<GSEffect>(staticEffectsWithSequences);
		while (open.Count > 0)
		{
			GSEffect e = open.Dequeue();
			if (e == null || all.Contains(e))
			{
				continue;
			}
			all.Add(e);
			GSEffect sequenced = Effect.GetSequenceStaticEffect(e);
			if (sequenced != null)
			{
				open.Enqueue(sequenced);
			}
			if (!Core.Str.IsEmpty(e.effectID) && GSStaticData<GSEffect>.IDExists(e.effectID))
			{
				open.Enqueue(GSStaticData<GSEffect>.ByID(e.effectID));
			}
		}
		return all;
	}

	// This skill, then each skill it is set to play after it.
	public List<Skill> sequence
	{
		get
		{
			if (m_Sequence == null)
			{
				m_Sequence = new List<Skill>();
				for (Skill s = this; s != null && m_Sequence.Count <= GSStaticData<GSSkill>.data.Count; )
				{
					m_Sequence.Add(s);
					GSSkill next = Core.Str.IsEmpty(s.staticSkill.sequenceSkillID) ? null : GSStaticData<GSSkill>.ByID(s.staticSkill.sequenceSkillID);
					s = next != null ? FromStaticSkill(next, owner, skillIndex) : null;
				}
			}
			return m_Sequence;
		}
	}

	public bool doesDirectDamage
	{
		get { return staticEffects.Any(e => e.type == EffectType.Damage && e.statAffected == StatType.hp); }
	}

	// Damage by any route: a hit, or an effect that hurts over time or later.
	public bool doesIndirectDamage
	{
		get { return staticEffectsWithSequences.Any(e => Effect.IsDamageType(e.type)); }
	}

	public void CacheStaticEffects()
	{
		m_CasterStaticEffects = staticEffects.Where(e => e.statAffectedTarget == EffectTargetType.Caster).ToList();
		m_TargetStaticEffects = staticEffects.Where(e => e.statAffectedTarget != EffectTargetType.Caster).ToList();
	}

	private List<Effect> Spawn(List<GSEffect> source, BattleCharacter caster, BattleCharacter target, BattleCharacter applyTo)
	{
		List<Effect> effects = new List<Effect>(source.Count);
		foreach (GSEffect staticEffect in source)
		{
			Effect effect = Effect.FromStaticEffect(staticEffect, this, caster, target);
			if (effect != null)
			{
				effect.applyTo = applyTo;
				effects.Add(effect);
			}
		}
		return effects;
	}

	// Effects that land on the skill's target.
	public List<Effect> SpawnEffects(BattleCharacter caster, BattleCharacter target)
	{
		if (m_TargetStaticEffects == null)
		{
			CacheStaticEffects();
		}
		spawnedEffects = Spawn(m_TargetStaticEffects, caster, target, target);
		return spawnedEffects;
	}

	// Effects that land on the caster, aimed at the target.
	public List<Effect> SpawnCasterEffects(BattleCharacter caster, BattleCharacter target)
	{
		if (m_CasterStaticEffects == null)
		{
			CacheStaticEffects();
		}
		spawnedCasterEffects = Spawn(m_CasterStaticEffects, caster, target, caster);
		return spawnedCasterEffects;
	}

	// Shows on every possible target what this skill would do to it.
	public void PreviewSkill(List<BattleCharacter> possibleTargets, BattleCharacter target)
	{
		BattleCharacter caster = owner != null ? owner.battleCharacter : null;
		if (caster == null || target == null)
		{
			return;
		}
		foreach (Effect effect in SpawnCasterEffects(caster, target))
		{
			effect.PreviewEffect(possibleTargets);
		}
		foreach (BattleCharacter hitTarget in SkillManager.GetSkillHitTargets(this, caster, target))
		{
			foreach (Effect effect in SpawnEffects(caster, hitTarget))
			{
				effect.PreviewEffect(possibleTargets);
			}
		}
	}

	// What the skill's tooltip shows in battle: its name, what it does and its icon.
	public GSTooltip GenerateTooltip()
	{
		return new GSTooltip
		{
			localizedHeaderText = localizedDisplayName.ToUpper(),
			localizedInfoText = localizedDescription,
			image = img
		};
	}

	public bool IsOnCooldown()
	{
		return currentCooldown > 0;
	}

	public bool IsSilenced()
	{
		return silenceDurationRemaining > 0;
	}

	public bool IsLocked()
	{
		return lockDurationRemaining > 0;
	}

	public bool IsUseable()
	{
		return !IsOnCooldown() && !IsSilenced() && !IsLocked();
	}

	// A taunt forces single-target attacks on enemies onto the taunter.
	public bool IsAffectedByTaunt()
	{
		return targetType == SkillTargetType.Enemies && numTargets == 1;
	}

	public int GetTurnCounter()
	{
		return m_TurnCounter;
	}

	public void ResetTurnCounter()
	{
		m_TurnCounter = -(cooldown + 2);
	}

	public void IncrementTurnCounter()
	{
		m_TurnCounter++;
	}

	public void DecrementTurnCounter()
	{
		m_TurnCounter = System.Math.Min(m_TurnCounter + 1, -1);
	}
}
