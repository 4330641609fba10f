/*
 * Builds battle effects from static rows and runs them. FromStaticEffect picks the subclass,
 * copies the row, resolves who the effect lands on and computes amount; then Apply either stacks a
 * lasting effect on the character or lands damage or heal at once. Damage passes through
 * CalculateDamage, rage and shields before reaching the character, and every effect already on the
 * damaged character is then told through OnDamageEffectApplied. Effects chain: each link is built
 * lazily from sequenceStaticEffect and receives the previous link's amount, and the preview
 * methods walk the same chain without touching hp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

// One effect of a skill as it plays in battle: made from its static row (GSEffect) for a caster,
// a target and the character it lands on. Damage and heal land at once; an effect with a
// duration stays on the character and is stepped by the battle until it runs out. The subclass
// for an effect type is named after it (StunEffect for EffectType.Stun).
public class Effect
{
	// A skill that hits several targets spreads its power over them.
	private const float AOE_POWER_MULTIPLIER = 0.75f;

	/// <summary>
	/// IsDamageType reads this set, so any type not listed here, such as Heal or Shield, is not a
	/// damage type.
	/// </summary>
	private static readonly HashSet<EffectType> s_DamageTypes = new HashSet<EffectType>
	{
		EffectType.Damage, EffectType.Poison, EffectType.Bleed, EffectType.Burning
	};

	public GSEffect staticEffect;
	public string id;
	public string typeID;
	public EffectType type;
	public GSEffectType effectType;
	public StatType statAffected;
	public StatType statSource;
	public EffectTargetType statAffectedTarget;
	public EffectTargetType statSourceTarget;
	public EffectType resistanceType;
	public string property;
	public string effectID;
	public int duration;
	/// <summary>
	/// Counts down from duration; ApplyBuffOrDebuff resets it to duration each time the effect is
	/// applied.
	/// </summary>
	public int durationRemaining;
	public float chance;
	public int stacksRequired;
	public bool isPermanent;
	public bool isVisible;
	public bool isAuraApplication;
	public GSEffect sequenceStaticEffect;

	public float amount;
	/// <summary>
	/// The value the effect holds while on a character; for a shield it is the pool
	/// AbsorbWithShields draws down, and the shield is removed when it reaches zero.
	/// </summary>
	public float setAmount;
	/// <summary>
	/// The amount of the link before this one in the chain, set by sequenceEffect; a statSource of
	/// result multiplies it by fraction.
	/// </summary>
	public float previousAmount;
	/// <summary>
	/// A text record of the last damage or heal, rebuilt by ApplyDamage and ApplyHeal and handed on
	/// to the character.
	/// </summary>
	public string breakdown = string.Empty;

	public Skill sourceSkill;
	public BattleCharacter caster;
	public BattleCharacter target;
	public BattleCharacter applyTo;

	protected Effect _sequenceEffect;
	private float m_Fraction;
	/// <summary>
	/// 1 for a single target; any value above 1 selects the area multiplier.
	/// </summary>
	private int m_HitCount = 1;
	/// <summary>
	/// -1 means no visual instance is running for this effect.
	/// </summary>
	private int m_VisualEffectHandle = -1;
	private float m_DamagePreview;
	private float m_HealPreview;

	public static bool IsDamageType(EffectType effectType)
	{
		return s_DamageTypes.Contains(effectType);
	}

	private static EffectType ParseEffectType(string name)
	{
		EffectType parsed;
		// Empty, unknown or differently cased names all give EffectType.None, since this TryParse
		// overload is case-sensitive.
		return !Core.Str.IsEmpty(name) && Enum.TryParse(name, out parsed) ? parsed : EffectType.None;
	}

	public static GSEffect GetSequenceStaticEffect(GSEffect staticEffect)
	{
		return Core.Str.IsEmpty(staticEffect.sequenceEffectID) ? null : GSStaticData<GSEffect>.ByID(staticEffect.sequenceEffectID);
	}

	// Makes the effect of the row's type; hitCount is how many targets the skill's hit shares.
	public static Effect FromStaticEffect(GSEffect staticEffect, Skill sourceSkill, BattleCharacter caster, BattleCharacter target, int hitCount = -1)
	{
		if (staticEffect == null)
		{
			return null;
		}

		// The subclass is found by name, so it must derive from Effect, not be abstract and have a
		// public parameterless constructor for Activator; Type.GetType with a bare name searches
		// only the calling assembly and the core library.
		Type effectClass = Type.GetType(staticEffect.type.ToString() + "Effect");
		Effect effect;
		if (effectClass != null && typeof(Effect).IsAssignableFrom(effectClass) && !effectClass.IsAbstract)
		{
			effect = (Effect)Activator.CreateInstance(effectClass);
		}
		else if (staticEffect.type == EffectType.Bleed || staticEffect.type == EffectType.Burning)
		{
			effect = new DamageOverTimeEffect();
		}
		else
		{
			effect = new Effect();
		}

		effect.staticEffect = staticEffect;
		effect.id = staticEffect.id;
		effect.typeID = staticEffect.typeID;
		effect.type = staticEffect.type;
		effect.statAffected = staticEffect.statAffected;
		effect.statSource = staticEffect.statSource;
		effect.statAffectedTarget = staticEffect.statAffectedTarget;
		effect.statSourceTarget = staticEffect.statSourceTarget;
		effect.resistanceType = ParseEffectType(staticEffect.resistanceType);
		effect.property = staticEffect.property;
		effect.effectID = staticEffect.effectID;
		effect.duration = staticEffect.duration;
		effect.durationRemaining = staticEffect.duration;
		effect.chance = staticEffect.chance;
		effect.stacksRequired = staticEffect.stacksRequired;
		effect.isPermanent = staticEffect.isPermanent;
		effect.isVisible = staticEffect.isVisible;
		effect.m_Fraction = staticEffect.fraction;
		effect.sequenceStaticEffect = GetSequenceStaticEffect(staticEffect);
		effect.sourceSkill = sourceSkill;
		effect.caster = caster;
		effect.target = target;
		// applyTo has to be set before the virtual LookupEffectType and CalculateAmount run,
		// because overrides may read it.
		effect.applyTo = effect.statAffectedTarget == EffectTargetType.Caster ? caster : target;
		// Without an explicit count, a skill whose numTargets is not 1 gets 2, which only has to
		// exceed 1: a three-target skill dealing 100 then lands 75 per target through
		// effectPowerAOEMultiplier.
		effect.m_HitCount = hitCount > 0 ? hitCount : (sourceSkill != null && sourceSkill.numTargets != 1 ? 2 : 1);
		effect.effectType = effect.LookupEffectType();
		effect.amount = effect.CalculateAmount();
		return effect;
	}

	// The amount the effect works with: the source stat times the fraction, or the fraction
	// itself when the source is a flat value.
	protected virtual float CalculateAmount()
	{
		switch (statSource)
		{
			case StatType.none:
			case StatType.flatValue:
				return fraction;
			case StatType.fractionValue:
				return fraction;
			case StatType.result:
				// A fraction of 0.5 on a previous amount of 80 gives 40.
				return previousAmount * fraction;
		}
		// Any other stat is read from the caster, or from the target when statSourceTarget says
		// so, and a missing character gives 0; attack power 200 with fraction 1.2 gives 240.
		BattleCharacter source = statSourceTarget == EffectTargetType.Target ? target : caster;
		if (source == null || source.character == null)
		{
			return 0f;
		}
		return source.character.GetStatValue(statSource) * fraction;
	}

	protected virtual GSEffectType LookupEffectType()
	{
		// The row's own typeID wins; otherwise the first type registered for this EffectType, or
		// null when there is none.
		if (!Core.Str.IsEmpty(typeID) && GSStaticData<GSEffectType>.IDExists(typeID))
		{
			return GSStaticData<GSEffectType>.ByID(typeID);
		}
		foreach (GSEffectType t in GSEffectType.AllByType(type))
		{
			return t;
		}
		return null;
	}

	// ---- what the effect is ----

	public virtual float fraction
	{
		get { return m_Fraction; }
		set { m_Fraction = value; }
	}

	public virtual bool storesAmount { get { return false; } }
	public virtual bool countsAsActionControllerHit { get { return !hasNoDirectEffect && isVisible; } }
	public virtual bool rendersInactive { get { return false; } }
	public virtual bool preventsDamage { get { return false; } }
	public virtual bool preventsHealing { get { return false; } }
	public virtual bool hasNoDirectEffect { get { return false; } }
	protected virtual bool hasAnimatorVisualEffect { get { return false; } }
	protected virtual int animatorVisualEffectCleanUpTrigger { get { return 0; } }
	protected virtual float animatorVisualEffectCleanUpDuration { get { return 0f; } }
	protected virtual float durationFactor { get { return 1f; } }

	protected virtual float effectPowerAOEMultiplier
	{
		get { return m_HitCount > 1 ? AOE_POWER_MULTIPLIER : 1f; }
	}

	protected virtual float baseDamage
	{
		get { return type == EffectType.Damage && statAffected == StatType.hp ? amount : 0f; }
	}

	protected virtual float baseHeal
	{
		get { return type == EffectType.Heal && statAffected == StatType.hp ? amount : 0f; }
	}

	public bool isBuffOrDebuff { get { return type == EffectType.Buff || type == EffectType.Debuff; } }
	public bool isLasting { get { return isPermanent || duration > 0; } }
	/// <summary>
	/// Without a GSEffectType only Buff counts as beneficial, so every other type is treated as
	/// detrimental.
	/// </summary>
	public bool isBeneficial { get { return effectType != null ? effectType.isBeneficial : type == EffectType.Buff; } }
	public bool isDetrimental { get { return !isBeneficial; } }
	/// <summary>
	/// Permanent or hidden effects can't be cleansed, and through this neither transferred nor
	/// stolen.
	/// </summary>
	public bool isCleansable { get { return !isPermanent && isVisible; } }
	public bool isTransferable { get { return isCleansable && !isAuraApplication; } }
	public bool isStealable { get { return isBeneficial && isCleansable; } }
	public bool isPermanentPassive { get { return isPermanent && sourceSkill != null && sourceSkill.isPassive; } }

	public bool isPetEffect
	{
		get
		{
			// The caster is checked first; the applied-to character stands in only when there is
			// no caster, and skills are matched by id rather than by reference.
			BattleCharacter owner = caster ?? applyTo;
			Pet pet = owner != null && owner.character != null ? owner.character.activePet : null;
			return pet != null && pet.passiveSkill != null && sourceSkill != null && sourceSkill.id == pet.passiveSkill.id;
		}
	}

	public bool isTitanEffect
	{
		// By id, as for the pet: BattleCharacter.ApplyTitanEffects makes the titan's skill anew on each passive pass.
		get { return caster != null && sourceSkill != null && caster.titanPassiveBonusSkill != null && sourceSkill.id == caster.titanPassiveBonusSkill.id; }
	}

	protected bool DoText { get { return isVisible; } }

	public virtual bool SanityCheck()
	{
		return true;
	}

	// ---- the chain ----

	public virtual Effect sequenceEffect
	{
		get
		{
			// Built once and cached; previousAmount is set on the new link after it is made.
			if (_sequenceEffect == null && sequenceStaticEffect != null)
			{
				_sequenceEffect = FromStaticEffect(sequenceStaticEffect, sourceSkill, caster, target, m_HitCount);
				if (_sequenceEffect != null)
				{
					_sequenceEffect.previousAmount = amount;
				}
			}
			return _sequenceEffect;
		}
	}

	// This effect, then each effect it chains into.
	public List<Effect> sequence
	{
		get
		{
			List<Effect> chain = new List<Effect>();
			// The Contains check stops a chain that leads back to an earlier link, so the list
			// ends instead of looping.
			for (Effect e = this; e != null && !chain.Contains(e); e = e.sequenceEffect)
			{
				chain.Add(e);
			}
			return chain;
		}
	}

	public bool RollForChance(float rollChance, int hitNumber = -1)
	{
		// A chance of zero or less is read as "always".
		return rollChance <= 0f || rollChance >= 1f || UnityEngine.Random.value < rollChance;
	}

	// ---- applying ----

	public virtual void OnQueue()
	{
	}

	public virtual void Apply(int hitNumber = -1)
	{
		// Nothing lands on the dead; only a revive, which has its own Apply, brings them back.
		if (applyTo == null || applyTo.character == null || applyTo.character.isDead)
		{
			return;
		}
		// Marked before either path, so both the lasting and the immediate case refresh the
		// character's values.
		applyTo.SetValueUpdateRequired();

		// Lasting effects are stacked on the character and land no immediate damage or heal here.
		if (isLasting)
		{
			ApplyBuffOrDebuff(hitNumber);
			return;
		}

		float damage = baseDamage;
		if (damage > 0f)
		{
			// Crit is rolled for each application, and only EffectType.Damage counts as attack
			// damage, so only that type goes through rage.
			ApplyDamage(applyTo, damage * effectPowerAOEMultiplier * durationFactor, true, RollCrit(), type == EffectType.Damage, false, hitNumber);
		}

		float heal = baseHeal;
		if (heal > 0f)
		{
			ApplyHeal(applyTo, heal * effectPowerAOEMultiplier * durationFactor, true, hitNumber);
		}
	}

	// What the effect plays out over time after it has been applied; the processor runs it.
	public virtual IEnumerator ApplySpecial(int hitNumber = -1)
	{
		yield break;
	}

	public virtual void InitializeBuffOrDebuff()
	{
		setAmount = amount;
	}

	// Puts the effect on the character for its duration and shows it.
	protected virtual void ApplyBuffOrDebuff(int hitNumber)
	{
		// setAmount is reset to amount before stacking, so a reapplied shield starts full again.
		InitializeBuffOrDebuff();
		durationRemaining = duration;
		applyTo.character.StackEffect(this);
		StartVisualEffect();
		if (DoText)
		{
			PlayTextWhenApplied(effectType != null ? effectType.localizedDisplayName : null, hitNumber);
		}
	}

	private bool RollCrit()
	{
		if (caster == null || caster.character == null || caster.character.tutorialCantCrit)
		{
			return false;
		}
		// A Crit of 0.25 crits about a quarter of the time; the tutorial flag turns crits off
		// entirely.
		return UnityEngine.Random.value < caster.character.Crit;
	}

	// Damage as it lands on the target: crit, race and affinity, the target's defense, rage,
	// then the shield takes what it can and the rest comes off hp.
	public float CalculateDamage(BattleCharacter damaged, float rawAmount, bool isCrit)
	{
		// Example: raw 100, crit damage 1.5 gives 150; race bonus 0.2 against defense 0.1 gives
		// 165; affinity 1; defense 0.4 leaves 99.
		float damage = rawAmount;
		if (isCrit && caster != null)
		{
			// Max with 1 keeps a crit from ever lowering damage.
			damage *= Mathf.Max(1f, caster.character.CritDamage);
		}
		// Damage to oneself skips race and affinity.
		if (caster != null && damaged != null && caster != damaged)
		{
			damage *= 1f + caster.RaceBonusAgainst(damaged) - damaged.RaceDefenseAgainst(caster);
			damage *= caster.character.GetAffinityDamageModifier(damaged.character);
		}
		if (damaged != null)
		{
			// Defense is clamped to 0..1, so a defense of 1 or more zeroes the hit.
			damage *= 1f - Mathf.Clamp01(damaged.character.Defense);
		}
		return Mathf.Max(0f, damage);
	}

	public void ApplyDamage(BattleCharacter damaged, float rawAmount, bool triggerHit, bool isCrit, bool isAttackDamage, bool isRage, int hitNumber = -1)
	{
		if (damaged == null || damaged.character == null || damaged.character.isDead)
		{
			return;
		}
		// One effect that prevents damage blocks the whole hit, before rage or shields are
		// touched.
		if (damaged.character.GetAllEffects().Exists(e => e.preventsDamage))
		{
			damaged.ShowInvulnerableTextTargetingThis(hitNumber);
			return;
		}

		// Rage damage arrives already computed and skips crit, race, affinity and defense.
		float damage = isRage ? rawAmount : CalculateDamage(damaged, rawAmount, isCrit);
		// The breakdown records damage before rage and shields change it.
		breakdown = Core.Str.Build(id, ": raw ", rawAmount.ToString(), ", crit ", isCrit.ToString(), ", dealt ", damage.ToString(), "\n");
		if (isAttackDamage && !isRage && caster != null)
		{
			damage = RageEffect.ApplyRageDamage(caster, damaged, damage, triggerHit, isCrit, isAttackDamage, hitNumber);
		}

		// Shields absorb first; the character, and the effects notified after, see only the
		// remainder.
		damage = AbsorbWithShields(damaged.character, damage);
		damaged.ApplyDamage(caster, damage, triggerHit, breakdown, hitNumber);

		foreach (Effect effect in damaged.character.GetAllEffects())
		{
			effect.OnDamageEffectApplied(caster, damage, isAttackDamage, hitNumber);
		}
	}

	private static float AbsorbWithShields(Character damaged, float damage)
	{
		// Shields are drained in the order returned: with shields of 30 and 50 and damage 60, the
		// first is emptied and removed, the second keeps 20, and 0 damage is left.
		foreach (Effect shield in damaged.GetEffectsOfType(EffectType.Shield))
		{
			float absorbed = Mathf.Min(shield.setAmount, damage);
			shield.setAmount -= absorbed;
			damage -= absorbed;
			if (shield.setAmount <= 0f)
			{
				damaged.RemoveEffect(shield);
			}
			if (damage <= 0f)
			{
				break;
			}
		}
		return damage;
	}

	public void ApplyHeal(BattleCharacter healed, float healAmount, bool triggerBuff, int hitNumber)
	{
		if (healed == null || healed.character == null || healed.character.isDead)
		{
			return;
		}
		// Healing prevention blocks silently, without the text that blocked damage shows.
		if (healed.character.GetAllEffects().Exists(e => e.preventsHealing))
		{
			return;
		}
		breakdown = Core.Str.Build(id, ": heal ", healAmount.ToString(), "\n");
		healed.ApplyHeal(healAmount, triggerBuff, breakdown, hitNumber);
	}

	public void EffectFailed(int hitNumber = -1)
	{
		if (applyTo != null && DoText)
		{
			PlayTextWhenApplied(Core.Str.Build(effectType != null ? effectType.localizedDisplayName : id, " ", ScriptLocalization.TXT_SCRIPTS_BattleUI_Immune), hitNumber);
		}
	}

	// ---- on the character, turn by turn ----

	public virtual void OnTurnStart(BattleCharacter activeCharacter)
	{
	}

	public virtual float WaitForEndOfTurnAction(BattleCharacter activeCharacter)
	{
		return 0f;
	}

	public virtual float WaitForAttackedAction(BattleCharacter attacker, Skill skill, bool firstStack)
	{
		return 0f;
	}

	public virtual bool OnDamageEffectApplied(BattleCharacter attacker, float damageAmount, bool isAttackDamage, int hitNumber)
	{
		return false;
	}

	public virtual bool OnDeath()
	{
		return false;
	}

	public virtual bool LocksSkill(Skill skill)
	{
		return false;
	}

	public virtual void GameCleanUp()
	{
	}

	// Called by the character when it takes the effect off.
	public void OnRemoved()
	{
		// Resetting to -1 makes a second call do nothing.
		if (m_VisualEffectHandle >= 0 && applyTo != null && applyTo.visualEffectsHandler != null)
		{
			applyTo.visualEffectsHandler.EndVisualEffectInstance(m_VisualEffectHandle);
		}
		m_VisualEffectHandle = -1;
	}

	// ---- looks ----

	private void StartVisualEffect()
	{
		// applyTo is not checked for null here; this runs from ApplyBuffOrDebuff after Apply has
		// checked it.
		if (effectType == null || Core.Str.IsEmpty(effectType.prefab) || applyTo.visualEffectsHandler == null)
		{
			return;
		}
		m_VisualEffectHandle = hasAnimatorVisualEffect
			? applyTo.visualEffectsHandler.AddAnimatorVisualEffectInstance(effectType.prefab, effectType.prefabPosition, animatorVisualEffectCleanUpTrigger, animatorVisualEffectCleanUpDuration)
			: applyTo.visualEffectsHandler.AddVisualEffectInstance(effectType.prefab, effectType.prefabPosition);
	}

	public IEnumerator PlayInAnimation(bool loop = false)
	{
		if (effectType == null || Core.Str.IsEmpty(effectType.prefab) || applyTo == null || applyTo.visualEffectsHandler == null)
		{
			yield break;
		}
		// An instance already running is reused rather than doubled.
		if (m_VisualEffectHandle < 0)
		{
			m_VisualEffectHandle = applyTo.visualEffectsHandler.AddVisualEffectInstance(effectType.prefab, effectType.prefabPosition);
		}
		// Yields one frame after starting the instance.
		yield return null;
	}

	public void StopInAnimation()
	{
		// The visual ends only once the effect is off the character; while it is still stacked the
		// visual stays.
		if (!applyTo.character.GetAllEffects().Contains(this))
		{
			OnRemoved();
		}
	}

	protected virtual void PlayTextWhenApplied(string text, int hitNumber = -1)
	{
		if (applyTo == null || applyTo.battleChar == null || Core.Str.IsEmpty(text))
		{
			return;
		}
		// A negative hit number shows the text at once; otherwise it is queued, with the type's
		// icon, under that hit's queue.
		if (hitNumber < 0)
		{
			BattleTextManager.StartWorldText(applyTo.battleChar.GetFixedMidPoint(), "status", text, applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
		}
		else
		{
			BattleTextManager.QueueWorldText(applyTo.battleChar.GetFixedMidPoint(), "status", text, effectType != null ? effectType.iconImage : null, applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
		}
	}

	public void PlayRemovedText(string removedBy, int hitNumber = -1)
	{
		PlayTextWhenApplied(Core.Str.Build(removedBy, " ", effectType != null ? effectType.localizedDisplayName : id), hitNumber);
	}

	public virtual string tooltipTitle
	{
		get { return effectType != null ? effectType.localizedDisplayName : id; }
	}

	public virtual string tooltipDescription
	{
		get { return effectType != null ? effectType.localizedDescription : string.Empty; }
	}

	public string tooltipDurationText
	{
		// Permanent effects show no rounds-left text.
		get { return isPermanent ? string.Empty : LocUtil.Localize("TXT_SCRIPTS_BattleUI_RoundsLeft", durationRemaining); }
	}

	// ---- preview ----

	public float damagePreviewWithoutSequence { get { return m_DamagePreview; } }
	public float healPreview { get { return baseHeal * effectPowerAOEMultiplier * durationFactor; } }

	// Marks on the characters what applying this effect would do; returns its amount.
	public virtual float ApplyEffectPreview(List<BattleCharacter> possibleTargets)
	{
		// Lasting effects preview nothing and return 0.
		if (applyTo == null || isLasting)
		{
			return 0f;
		}
		m_DamagePreview = 0f;
		float damage = baseDamage;
		if (damage > 0f)
		{
			// Previewed without a crit; the rage preview applies only to EffectType.Damage.
			m_DamagePreview = CalculateDamage(applyTo, damage * effectPowerAOEMultiplier * durationFactor, false);
			if (caster != null && type == EffectType.Damage)
			{
				m_DamagePreview = RageEffect.PreviewRageDamage(caster, applyTo, m_DamagePreview);
			}
			applyTo.character.ApplyDamagePreview(m_DamagePreview);
			// Damage returns early, so the heal preview is not computed for a damaging effect.
			return m_DamagePreview;
		}
		m_HealPreview = healPreview;
		if (m_HealPreview > 0f && !applyTo.character.GetAllEffects().Exists(e => e.preventsHealing))
		{
			applyTo.character.ApplyHealPreview(m_HealPreview);
			return m_HealPreview;
		}
		// With neither damage nor an allowed heal, the plain amount is returned and nothing is
		// marked.
		return amount;
	}

	// Previews this effect and the ones it chains into.
	public void PreviewEffect(List<BattleCharacter> possibleTargets)
	{
		// Reading sequence builds any links not made yet, so previewing also creates the chained
		// effects.
		foreach (Effect effect in sequence)
		{
			effect.ApplyEffectPreview(possibleTargets);
		}
	}
}
