using System.Collections.Generic;

// Applies the effects one use of a skill spawned on one character: as the action's hits land, or
// all at once for passives and skills played without an action.
public class EffectProcessor
{
	private readonly List<Effect> m_Effects = new List<Effect>();
	private readonly bool m_IsPassive;
	private int m_HitNumber = -1;
	private bool m_Processed;
	private bool m_Evaded;

	public EffectProcessor(List<Effect> effects, bool isPassive)
	{
		m_IsPassive = isPassive;
		AddEffects(effects);
	}

	public void AddEffects(List<Effect> effects)
	{
		if (effects == null)
		{
			return;
		}
		foreach (Effect effect in effects)
		{
			if (effect != null)
			{
				m_Effects.Add(effect);
				effect.OnQueue();
			}
		}
	}

	// One processor for each target, each holding the skill's effects on that target.
	public static List<EffectProcessor> UseSkillOnAllTargets(Skill skill, BattleCharacter caster, List<BattleCharacter> targets)
	{
		List<EffectProcessor> processors = new List<EffectProcessor>(targets.Count);
		foreach (BattleCharacter target in targets)
		{
			processors.Add(new EffectProcessor(skill.SpawnEffects(caster, target), skill.isPassive));
		}
		return processors;
	}

	// Called on each hit of the action; the effects land with the last hit on this target.
	public void processActionQueue(BattleCharacter caster, BattleCharacter target, bool finalActionHit, bool finalSequenceHit)
	{
		m_HitNumber++;
		if (finalActionHit)
		{
			processEverything(caster, target, m_IsPassive);
		}
	}

	public void processEverything(BattleCharacter caster, BattleCharacter target, bool immediate)
	{
		if (m_Processed)
		{
			return;
		}
		m_Processed = true;
		int hitNumber = immediate ? -1 : m_HitNumber;

		bool anyLanded = false;
		foreach (Effect queued in m_Effects)
		{
			if (!queued.RollForChance(queued.chance, hitNumber))
			{
				continue;
			}
			anyLanded = true;
			foreach (Effect effect in queued.sequence)
			{
				if (effect.caster == null)
				{
					effect.caster = caster;
				}
				if (effect.target == null)
				{
					effect.target = target;
				}
				if (effect.applyTo == null)
				{
					effect.applyTo = effect.statAffectedTarget == EffectTargetType.Caster ? caster : target;
				}
				effect.Apply(hitNumber);
				if (caster != null)
				{
					caster.StartCoroutine(effect.ApplySpecial(hitNumber));
				}
			}
		}
		// Every effect failed its roll: the target got away from the whole skill.
		m_Evaded = m_Effects.Count > 0 && !anyLanded;
	}

	public bool WasEvaded()
	{
		return m_Evaded;
	}
}
