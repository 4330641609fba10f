/*
 * Wraps a character model for the duration of a battle. init sets hp, clears effects and builds
 * the non-passive skill list. ApplyPassives, called once per SkillTargetType pass, layers passives
 * from gear, talents, pet, guild titan, battle modifiers, the raid boost and the character's own
 * passive skills. The turn hooks run effect callbacks and keep skill silence, lockout, cooldown
 * and turn counters in step. Damage, heal, revive and death handling change hp and hand kills to
 * BattleManager, then fall through to reincarnation. Awake must find the BattleChar and
 * DeathEffects2 children before any of this, since most paths use battleChar or deathHandler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Core;
using UnityEngine;
using I2.Loc;
using System.Linq;
using ServerObjects;

public partial class BattleCharacter : MonoBehaviour
{

	public static event bossCreated onBossCreated;

	public delegate void bossCreated(BattleChar bossCharacter);

	/// <summary>
	/// Raised from ApplyDamage with the boss's hp after the hit, clamped at zero or one; it is
	/// raised only for characters flagged as boss.
	/// </summary>
	public static event bossHPUpdated onBossHPUpdate;

	public delegate void bossHPUpdated(float updatedHP);

	static BattleCharacter()
	{
		WOUNDED_AMOUNT = 0.3f;
	}

	/// <summary>
	/// Returns a negative value when this character should act before the other, and 0 when other
	/// is null. GoFirst wins first: if only this one has it, false.CompareTo(true) gives -1, so
	/// this one goes first. Higher Speed goes next; speeds that ApproximatelyLowPrecision treats as
	/// equal fall through. Then higher rarity. On a team tie-break, a hero against an enemy gives
	/// -(false.CompareTo(true)) = 1, so enemies act before heroes. Higher displayPower is the final
	/// key.
	/// </summary>
	public int CompareTo(BattleCharacter other)
	{
		if (other == null)
		{
			return 0;
		}

		// Go first has priority in turn order
		bool hasGoFirst = character.HasEffect(EffectType.GoFirst);
		bool otherHasGoFirst = other.character.HasEffect(EffectType.GoFirst);
		if (hasGoFirst != otherHasGoFirst)
		{
			return otherHasGoFirst.CompareTo(hasGoFirst);
		}

		// Faster units go first
		if (!Core.Util.ApproximatelyLowPrecision(other.character.Speed, character.Speed))
		{
			return other.character.Speed.CompareTo(character.Speed);
		}

		// Rarity breaks tie before team.
		if (other.character.rarity != character.rarity)
		{
			return other.character.rarity.CompareTo(character.rarity);
		}

		if (other.isHeroTeam != isHeroTeam)
		{
			return (-other.isHeroTeam.CompareTo(isHeroTeam));
		}

		return other.character.displayPower.CompareTo(character.displayPower);
	}

	/// <summary>
	/// Links the model back to this component and resets its battle state. The team flag set here
	/// is read later by the passive, damage and ally helpers.
	/// </summary>
	public void init(bool isHeroTeam)
	{
		this.isHeroTeam = isHeroTeam;
		visualEffectsHandler = new VisualEffectsHandler(this);

		character.battleCharacter = this;

		if (character.isBoss && IntroManager.Get() != null)
		{
			IntroManager.Get().SetupBoss(this);
		}

		// hp is set to maxHP both before and after initSkills. The draft-dungeon branch below then
		// overwrites it with a saved fraction, e.g. hpPct 0.4 of maxHP 1000 gives 400.
		character.hp = character.maxHP;

		character.DumpAllEffects();

		name = "char " + character.id;

		initSkills();

		character.hp = character.maxHP;

		if (isHeroTeam && BattleInitData.isDraftDungeon)
		{
			DungeonUnit dungeonUnit = Singleton<DraftDungeonManager>.Instance.GetCharacter(character.unitID);
			if (dungeonUnit != null)
			{
				character.hp = dungeonUnit.hpPct * character.maxHP;
			}
		}

		SanityCheckInit();
	}

	/// <summary>
	/// Builds a hash key from the unit id and the hit number, so every battle text for the same
	/// unit and hit shares one queue. Any negative hitNumber maps to a single shared "no hit" key.
	/// </summary>
	public int GetBattleTextQueueID(int hitNumber = -1)
	{
		if (hitNumber < 0)
		{
			return Animator.StringToHash(Str.Build(character.unitID.ToString(), " no hit"));
		}
		return Animator.StringToHash(Str.Build(character.unitID.ToString(), " hit ", hitNumber.ToString()));
	}

	/// <summary>
	/// Walks backwards so RemoveAt does not shift an unvisited entry into the current index. Null
	/// entries are dropped along with non-permanent ones.
	/// </summary>
	private void RemoveAllNonPermanentEffects(List<Effect> effects)
	{
		for (int i = effects.Count - 1; i >= 0; i--)
		{
			if (effects[i] == null || !effects[i].isPermanent)
			{
				effects.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Does nothing unless the skill's targetType matches the pass being applied, so callers
	/// control ordering by calling once per target type. When onlyPermanent is true (the revive
	/// path for gear and pet), only permanent effects survive.
	/// </summary>
	public void ApplyPassive(SkillTargetType allowedSkillTargetType, Skill skill, bool onlyPermanent = false)
	{
		// handle passive targeting order
		if (allowedSkillTargetType != skill.targetType)
		{
			return;
		}

		// Caster-targeted passives spawn both effect lists onto this character, and caster effects
		// are processed before the regular ones.
		if (skill.targetType == SkillTargetType.Caster)
		{
			List<Effect> casterEffects = skill.SpawnCasterEffects(this, this);
			List<Effect> effects = skill.SpawnEffects(this, this);

			if (onlyPermanent)
			{
				RemoveAllNonPermanentEffects(casterEffects);
				RemoveAllNonPermanentEffects(effects);
			}

			EffectProcessor casterEffectProcessor = new EffectProcessor(casterEffects, true);
			EffectProcessor effectProcessor = new EffectProcessor(effects, true);

			casterEffectProcessor.processEverything(this, this, true);
			effectProcessor.processEverything(this, this, true);

			if (DebugLogSettings.BattleCharacterGeneralLogs)
			{
				foreach (Effect casterEffect in skill.spawnedCasterEffects)
				{
					Str.AddLine("      applying passive effect: \"", casterEffect.id, "\"");
				}

				foreach (Effect effect in skill.spawnedEffects)
				{
					Str.AddLine("      applying passive effect: \"", effect.id, "\"");
				}
			}
		}
		else
		{
			// Other target types pick one random valid target and expand it through
			// GetSkillHitTargets. Every hit target's effects are spawned before any are processed.
			// The caster effects then run against the chosen target, followed by each hit target
			// in list order.
			List<SkillTargetManager.SkillTarget> possibleTargets = SkillTargetManager.GetAllPossibleTargets(this, skill);
			if (possibleTargets.Count == 0)
			{
				return;
			}

			List<Effect> casterEffects = skill.SpawnCasterEffects(this, this);
			if (onlyPermanent)
			{
				RemoveAllNonPermanentEffects(casterEffects);
			}

			EffectProcessor casterEffectProcessor = new EffectProcessor(casterEffects, true);
			BattleCharacter target = possibleTargets[UnityEngine.Random.Range(0, possibleTargets.Count)].GetCharacter();

			List<BattleCharacter> targetX = SkillManager.GetSkillHitTargets(skill, this, target);
			List<EffectProcessor> effectProcessors = new List<EffectProcessor>(targetX.Count);

			for (int i = 0; i < targetX.Count; i++)
			{
				List<Effect> effects = skill.SpawnEffects(this, targetX[i]);
				if (onlyPermanent)
				{
					RemoveAllNonPermanentEffects(effects);
				}

				EffectProcessor effectProcessor = new EffectProcessor(effects, true);
				effectProcessors.Add(effectProcessor);
			}

			casterEffectProcessor.processEverything(this, target, true);

			for (int i = 0; i < targetX.Count; i++)
			{
				effectProcessors[i].processEverything(this, targetX[i], true);
			}
		}
	}

	/// <summary>
	/// Starts at slot index 1, so GEAR_SLOTS[0] never contributes a passive. Slots with no upgrade,
	/// an unknown passive id or a null skill are skipped without logging.
	/// </summary>
	private void ApplyGearEffects(SkillTargetType allowedSkillTargetType, bool revive)
	{
		for (int i = 1; i < GSGearUpgrade.GEAR_SLOTS.Length; i++)
		{
			GSGearUpgrade gearUpgrade = GSGearUpgrade.GetCurrentGearUpgrade(character, GSGearUpgrade.GEAR_SLOTS[i], false);
			if (gearUpgrade == null)
				continue;

			if (!GSStaticData<GSSkill>.IDExists(gearUpgrade.m_PassiveID))
				continue;

			GSSkill skillData = GSStaticData<GSSkill>.ByID(gearUpgrade.m_PassiveID);
			Skill passiveSkill = Skill.FromStaticSkill(skillData, character, -1);
			if (passiveSkill == null)
				continue;

			ApplyPassive(allowedSkillTargetType, passiveSkill, revive);
		}
	}

	/// <summary>
	/// Visits only the unlocked columns of each row. An unknown non-empty passive id is logged as
	/// an error, while an empty id is skipped quietly. Talent passives are applied in full even on
	/// revive, since no onlyPermanent flag is passed.
	/// </summary>
	private void ApplyTalentEffects(SkillTargetType allowedSkillTargetType)
	{
		TalentTree talentTree = GSTalentPreset.GetTalentTree(character.affinity);
		if (talentTree != null)
		{
			for (int row = 0; row < talentTree.GetRowCount(); row++)
			{
				int columnCount = talentTree.GetUnlockedColumnCount(row, character);
				for (int column = 0; column < columnCount; column++)
				{
					GSTalent talent = talentTree.GetTalent(row, column, character);
					if (talent == null)
						continue;

					if (GSStaticData<GSSkill>.IDExists(talent.m_PassiveID))
					{
						GSSkill talentPassive = GSStaticData<GSSkill>.ByID(talent.m_PassiveID);
						Skill passiveSkill = Skill.FromStaticSkill(talentPassive, character, -1);
						if (passiveSkill != null)
						{
							ApplyPassive(allowedSkillTargetType, passiveSkill);
						}
					}
					else if (!Str.IsEmpty(talent.m_PassiveID))
					{
						Debug.LogError(Str.Build("BattleCharacter.ApplyTalentEffects: No passive exists with the id \"", talent.m_PassiveID, "\"."));
					}
				}
			}
		}
	}

	private void ApplyPetEffects(SkillTargetType allowedSkillTargetType, bool revive)
	{
		if (character.activePet != null && character.activePet.passiveSkill != null)
		{
			ApplyPassive(allowedSkillTargetType, character.activePet.passiveSkill, revive);
		}
	}

	/// <summary>
	/// Heroes take the bonus from the player's guild titan and enemies from the opponent's. The
	/// resulting skill is kept in titanPassiveBonusSkill.
	/// </summary>
	private void ApplyTitanEffects(SkillTargetType allowedSkillTargetType)
	{
		if (isHeroTeam && BattleInitData.playerGuildTitanInfo != null)
		{
			titanPassiveBonusSkill = GSGuildTitanPassiveBonus.GetGuildTitanPassiveSkill(this, BattleInitData.playerGuildTitanInfo.guildTitanID, BattleInitData.playerGuildTitanInfo.currentTitanLvl);
			if (titanPassiveBonusSkill != null)
			{
				ApplyPassive(allowedSkillTargetType, titanPassiveBonusSkill);
			}
		}
		else if (!isHeroTeam && BattleInitData.opponentGuildTitanInfo != null)
		{
			titanPassiveBonusSkill = GSGuildTitanPassiveBonus.GetGuildTitanPassiveSkill(this, BattleInitData.opponentGuildTitanInfo.titanID, BattleInitData.opponentGuildTitanInfo.level);
			if (titanPassiveBonusSkill != null)
			{
				ApplyPassive(allowedSkillTargetType, titanPassiveBonusSkill);
			}
		}
	}

	/// <summary>
	/// A modifier aimed at Enemies is skipped for heroes, and one aimed at Allies is skipped for
	/// the enemy side. Any other target type applies to both sides. The skill id is looked up
	/// without an IDExists check.
	/// </summary>
	private void ApplyBattleModifiers(SkillTargetType allowedSkillTargetType)
	{
		for (int i = 0; i < BattleInitData.passiveModifiers.Count; i++)
		{
			SkillTargetType targetType = BattleInitData.passiveModifiers[i].m_TargetType;
			if ((isHeroTeam && targetType == SkillTargetType.Enemies) || (!isHeroTeam && targetType == SkillTargetType.Allies))
			{
				continue;
			}

			GSSkill skillData = GSStaticData<GSSkill>.ByID(BattleInitData.passiveModifiers[i].m_SkillID);
			Skill passiveSkill = Skill.FromStaticSkill(skillData, character, -1);
			if (passiveSkill == null)
			{
				continue;
			}

			ApplyPassive(allowedSkillTargetType, passiveSkill);
		}
	}

	/// <summary>
	/// Applies only to the hero team, and only when a rage boost tier with a static skill is set.
	/// The created skill is kept in raidEventBoostSkill.
	/// </summary>
	private void ApplyRaidEventBoost(SkillTargetType allowedSkillTargetType)
	{
		if (!isHeroTeam || BattleInitData.rageBoostTier == null || BattleInitData.rageBoostTier.BoostStaticSkill == null)
		{
			return;
		}

		raidEventBoostSkill = Skill.FromStaticSkill(BattleInitData.rageBoostTier.BoostStaticSkill, character, -1);

		if (raidEventBoostSkill != null)
		{
			ApplyPassive(allowedSkillTargetType, raidEventBoostSkill);
		}
	}

	/// <summary>
	/// Applies one targeting pass for every passive source in a fixed order: gear, talents, pet,
	/// titan, modifiers, raid boost, then own skills. When applyAnimatedPassives is false, own
	/// passives that have a controller are skipped and left for PlayPassives. revive only limits
	/// gear and pet passives to permanent effects.
	/// </summary>
	public void ApplyPassives(SkillTargetType passiveOrder, bool applyAnimatedPassives, bool revive = false)
	{
		if (DebugLogSettings.BattleCharacterGeneralLogs)
		{
			Str.AddLine("DEBUG.BattleCharacter.GeneralLogs: Character: \"", character.id, "\"");
			Str.AddLine("   maxHP before passives: ", character.maxHP.ToString());
		}

		ApplyGearEffects(passiveOrder, revive);
		ApplyTalentEffects(passiveOrder);
		ApplyPetEffects(passiveOrder, revive);
		ApplyTitanEffects(passiveOrder);
		ApplyBattleModifiers(passiveOrder);
		ApplyRaidEventBoost(passiveOrder);

		foreach (Skill passive in character.skills)
		{
			if (passive.isPassive && (applyAnimatedPassives || passive.controller == null))
			{
				ApplyPassive(passiveOrder, passive);
			}
		}

		if (DebugLogSettings.BattleCharacterGeneralLogs)
		{
			Str.AddLine("   maxHP after passives: ", character.maxHP.ToString());
			foreach (Effect effect in character.GetAllEffects(true))
			{
				Str.AddLine("      applied passive effect: \"", effect.id, "\" for duration ", effect.duration.ToString());
			}
			// The debug lines are gathered through Str.AddLine and flushed as one log entry here.
			Debug.Log(Str.Finish());
		}
	}

	/// <summary>
	/// Coroutine that plays each animated passive (passive with a controller) through
	/// BattleManager.StartAction, waiting for each to finish before starting the next. Passives
	/// with no valid target are logged and skipped.
	/// </summary>
	public IEnumerator PlayPassives()
	{
		foreach (Skill skill in character.skills)
		{
			if (!skill.isPassive || skill.controller == null)
			{
				continue;
			}

			List<SkillTargetManager.SkillTarget> possibleTargets = SkillTargetManager.GetAllPossibleTargets(this, skill);
			if (possibleTargets.Count == 0)
			{
				Debug.LogWarning(Str.Build("Passive skill, with id \"", skill.id, "\" on character with id \"", character.id, "\", has no valid targets so it will not be played."));
				continue;
			}

			float hpBeforeSkill = character.maxHP;
			BattleCharacter target = possibleTargets[UnityEngine.Random.Range(0, possibleTargets.Count)].GetCharacter();
			yield return BattleManager.Instance().StartAction(new ActionUseData(this, target, skill));
			// after skill plays scale the character's hp in case max hp changed mid battle
			// passives that activate on turn start and change stats will no longer cause the stats to be incorrect during the animation
			float percentChange = (character.maxHP / hpBeforeSkill);
			// Rescales current hp by the change in maxHP made by the skill, with a floor of 1. For
			// example, maxHP going from 1000 to 1200 with hp 500 gives 500 × 1.2 = 600.
			character.hp = Mathf.Max((Mathf.RoundToInt(character.hp * percentChange)), 1);
		}
	}

	/// <summary>
	/// Works with LateUpdate as a two-step countdown. The flag set here stays true through the next
	/// LateUpdate and clears on the one after, so code in the following frame's Update still sees
	/// it. Calling this again resets the countdown.
	/// </summary>
	public void SetValueUpdateRequired()
	{
		m_ValueUpdateRequired = true;
		m_ValueUpdateFrame = false;
	}

	public bool IsValueUpdateRequired()
	{
		return m_ValueUpdateRequired;
	}

	/// <summary>
	/// Called for each character at the start of every turn; activeCharacter is matched by unitID.
	/// Skill index 0 is the first non-passive skill chosen in initSkills; it is never silenced,
	/// locked or put on cooldown.
	/// </summary>
	public void newTurnStarting(BattleCharacter activeCharacter)
	{
		bool isMyTurn = (activeCharacter.character.unitID == character.unitID);

		if (activeSkills.Count > 0)
		{
			// clear out silence and cooldowns, since they are only needed on this character's turns
			// this prevents a lot of issues with skill cooldowns on EverythingMeter tweak (because cooldowns were being decremented more than intended)
			activeSkills[0].silenceDurationRemaining = 0;
			activeSkills[0].lockDurationRemaining = 0;
			activeSkills[0].currentCooldown = 0;
			for (int i = 1; i < activeSkills.Count; i++)
			{
				// set skill silence to the highest silence on the character
				activeSkills[i].silenceDurationRemaining = 0;
				// Silence is rebuilt from the live Silence effects as the largest
				// durationRemaining + 1. An effect with 2 turns left sets 3.
				List<Effect> silences = character.GetEffectsOfType(EffectType.Silence);
				for (int p = 0; p < silences.Count; p++)
				{
					activeSkills[i].silenceDurationRemaining = (ObscuredInt)Mathf.Max((int)activeSkills[i].silenceDurationRemaining, silences[p].durationRemaining + 1);
				}

				activeSkills[i].lockDurationRemaining = 0;
				// Only lockouts whose LocksSkill accepts this skill count, using the same largest
				// durationRemaining + 1 rule.
				List<Effect> lockouts = character.GetEffectsOfType(EffectType.SkillLockout);
				for (int p = 0; p < lockouts.Count; p++)
				{
					if (lockouts[p].LocksSkill(activeSkills[i]))
					{
						activeSkills[i].lockDurationRemaining = (ObscuredInt)Mathf.Max((int)activeSkills[i].lockDurationRemaining, lockouts[p].durationRemaining + 1);
					}
				}
			}

			// Cooldowns tick down only on this character's own turn, and skip index 0.
			if (isMyTurn)
			{
				for (int i = 1; i < activeSkills.Count; i++)
				{
					activeSkills[i].currentCooldown -= 1;
				}
			}
		}

		// Runs OnTurnStart on every effect, grouped by EffectType in enum order. If the character
		// dies, the rest of that group is skipped, and later groups break on their first effect.
		var effectTypes = Enum.GetValues(typeof(EffectType)).Cast<EffectType>();
		foreach (EffectType effectType in effectTypes)
		{
			List<Effect> effectsOfSameType = character.GetEffectsOfType(effectType);
			if (effectsOfSameType.Count <= 0)
			{
				continue;
			}

			foreach (Effect e in effectsOfSameType)
			{
				if (character.isDead)
				{
					break;
				}

				e.OnTurnStart(activeCharacter);
			}
		}
	}

	/// <summary>
	/// Lowers every effect's remaining duration by one, stopping at zero. Each change flags a value
	/// update for the UI step in LateUpdate.
	/// </summary>
	public void ReduceStatusEffectDurations()
	{
		var allEffects = character.GetAllEffects(false);
		foreach (Effect effect in allEffects)
		{
			effect.durationRemaining = Math.Max(effect.durationRemaining - 1, 0);
			SetValueUpdateRequired();
		}
	}

	/// <summary>
	/// Coroutine that gives each effect its end-of-turn action, grouped by type in enum order and
	/// stopping once dead. It waits only when the effect asks for more than the tiny epsilon.
	/// Expired effects are removed only after all of these actions finish.
	/// </summary>
	public IEnumerator currentTurnEnding(BattleCharacter activeCharacter)
	{
		bool isMyTurn = (activeCharacter.character.unitID == character.unitID);

		var effectTypes = Enum.GetValues(typeof(EffectType)).Cast<EffectType>();
		foreach (EffectType effectType in effectTypes)
		{
			List<Effect> effectsOfSameType = character.GetEffectsOfType(effectType);
			if (effectsOfSameType.Count <= 0)
			{
				continue;
			}

			foreach (Effect e in effectsOfSameType)
			{
				if (character.isDead)
				{
					break;
				}

				float waitTime = e.WaitForEndOfTurnAction(activeCharacter);
				if (waitTime > Util.SUPER_LOW_PRECISION_EPSILON)
				{
					yield return new WaitForSeconds(waitTime);
				}
			}
		}

		character.RemoveEndingEffects();

		// On this character's own turn, each skill's turn counter past index 0 moves one step away
		// from zero: counters at zero or above go up, negative ones go down.
		if (isMyTurn)
		{
			for (int i = 1; i < activeSkills.Count; i++)
			{
				if (activeSkills[i].GetTurnCounter() >= 0)
				{
					activeSkills[i].IncrementTurnCounter();
				}
				else
				{
					activeSkills[i].DecrementTurnCounter();
				}
			}
		}
	}

	/// <summary>
	/// False when nothing has been used yet, when the character is inactive or charging up, or when
	/// the last skill has no valid target now.
	/// </summary>
	public bool CanReuseLastSkill()
	{
		if (lastUsedSkill == null || character.IsRenderedInactive() || character.HasEffect(EffectType.ChargeUp))
			return false;

		List<SkillTargetManager.SkillTarget> possibleTargets = SkillTargetManager.GetAllPossibleTargets(this, lastUsedSkill.skill);
		return possibleTargets != null && possibleTargets.Count > 0;
	}

	public bool CanAttackOnCommand()
	{
		if (character.IsRenderedInactive() || character.HasEffect(EffectType.ChargeUp))
			return false;

		// An attack skill that itself carries a CommandAttack effect can never be triggered by
		// command.
		foreach (GSEffect effect in character.attackSkill.staticEffectsWithSequences)
		{
			if (effect.type == EffectType.CommandAttack)
				return false;
		}

		List<SkillTargetManager.SkillTarget> possibleTargets = SkillTargetManager.GetAllPossibleTargets(this, character.attackSkill);
		return possibleTargets != null && possibleTargets.Count > 0;
	}

	/// <summary>
	/// Returns 1 when the character reincarnated or any effect's OnDeath hook returned true,
	/// otherwise 0. OnDeath hooks run before RemoveAllEffectsOnDeath. TryReincarnate runs after it,
	/// so it sees only the effects that call leaves.
	/// </summary>
	public float Killed()
	{
		if (!character.isDead)
		{
			Debug.LogWarning(Str.Build("BattleCharacter.Killed: The characted \"", character.id, "\" has been killed but is not dead."));
		}

		SanityCheckDeath();
		bool didOnDeath = OnDeath();
		character.RemoveAllEffectsOnDeath();

		bool reincarnated = TryReincarnate();
		// Plays the death animation here when the death was not shown by a killing hit and no
		// reincarnation happened. The killing-hit flag is then cleared for the next death.
		if (!reincarnated && character.isDead && !battleChar.recievedKillingHit)
		{
			Debug.Log(Str.Build(character.id, ".BattleCharacter.Killed: Delayed death completed."));
			battleChar.SetAnimatorDead(true);
			battleChar.TriggerAnimatorHit();
		}

		battleChar.recievedKillingHit = false;
		return (reincarnated || didOnDeath) ? 1f : 0.0f;
	}

	/// <summary>
	/// Coroutine run when this character is hit. For non-counter effects, each type waits once for
	/// the longest wait its stack requests, and only the first effect of each type is told it is
	/// the first stack.
	/// </summary>
	public IEnumerator Attacked(BattleCharacter attacker, Skill skill)
	{
		var effectTypes = Enum.GetValues(typeof(EffectType)).Cast<EffectType>();
		foreach (EffectType effectType in effectTypes)
		{
			List<Effect> effectsOfSameType = character.GetEffectsOfType(effectType);
			if (effectsOfSameType.Count <= 0)
			{
				continue;
			}

			bool firstStack = true;
			float waitTime = 0.0f;
			foreach (Effect e in effectsOfSameType)
			{
				if (effectType != EffectType.Counter)
				{
					waitTime = Mathf.Max(waitTime, e.WaitForAttackedAction(attacker, skill, firstStack));
					firstStack = false;
				}
				else
				{
					// Counters fire only while alive and active, and only against a direct-damage
					// skill that is neither a counter nor a passive, so a counter can never
					// trigger another counter. Each counter is recorded as lastUsedSkill and
					// awaited before continuing.
					if (!character.isDead && !character.IsRenderedInactive() && !skill.isCounter && !skill.isPassive && skill.doesDirectDamage)
					{
						CounterEffect counterEffect = e as CounterEffect;
						if (counterEffect != null)
						{
							BattleManager battleManager = BattleManager.Instance();
							lastUsedSkill = new ActionUseData(this, attacker, counterEffect.counterSkill);
							yield return battleManager.skillManager.startSkill(this, attacker, counterEffect.counterSkill, battleManager, true);
						}
					}
				}
			}

			if (waitTime > Util.SUPER_LOW_PRECISION_EPSILON)
			{
				yield return new WaitForSeconds(waitTime);
			}
		}
	}

	/// <summary>
	/// Returns a fresh list of this character's team, including itself: the hero dictionary if it
	/// is found there, otherwise the enemy team dictionary that holds it. Returns an empty list
	/// with no BattleManager, and null after logging if it is on no team.
	/// </summary>
	public List<BattleCharacter> GetAllies()
	{
		if (BattleManager.Instance() == null)
		{
			return new List<BattleCharacter>();
		}

		List<BattleCharacter> heroCharacters = BattleManager.Instance().characterManager.heroes.Values.ToList();
		foreach (BattleCharacter heroCharacter in heroCharacters)
		{
			if (this == heroCharacter)
			{
				return heroCharacters;
			}
		}

		foreach (Dictionary<int, BattleCharacter> enemyTeam in BattleManager.Instance().characterManager.enemies.Values)
		{
			List<BattleCharacter> enemyCharacters = enemyTeam.Values.ToList();
			foreach (BattleCharacter enemyCharacter in enemyCharacters)
			{
				if (this == enemyCharacter)
				{
					return enemyCharacters;
				}
			}
		}

		Debug.LogError("Could not find the allies for Character " + name + " and unitID " + character.unitID);
		return null;
	}

	/// <summary>
	/// Counts living allies sharing this race, minus one for this character. With three such units
	/// alive, including itself, the result is 2.
	/// </summary>
	public int GetSameRaceCount()
	{
		return GetAllies().Where(x => !x.character.isDead && x.character.race == character.race).Count() - 1;
	}

	/// <summary>
	/// Gives 0 for a null or same-team character, so the bonus and defense lambdas below only run
	/// against opponents.
	/// </summary>
	private float ifOtherTeam(BattleCharacter battleCharacter, Func<float> f)
	{
		if (battleCharacter == null || battleCharacter.isHeroTeam == isHeroTeam)
		{
			return 0.0f;
		}

		return f();
	}

	public float RaceBonusAgainst(BattleCharacter battleCharacter)
	{
		return ifOtherTeam(battleCharacter, () => character.RaceBonusAgainstRace(battleCharacter.character.race));
	}

	public float RaceDefenseAgainst(BattleCharacter battleCharacter)
	{
		return ifOtherTeam(battleCharacter, () => character.RaceDefenseAgainstRace(battleCharacter.character.race));
	}

	public float AffinityBonusAgainst(BattleCharacter battleCharacter)
	{
		return ifOtherTeam(battleCharacter, () => character.AffinityBonusAgainstAffinity(battleCharacter.character.currentAffinity));
	}

	public float AffinityDefenseAgainst(BattleCharacter battleCharacter)
	{
		return ifOtherTeam(battleCharacter, () => character.AffinityDefenseAgainstAffinity(battleCharacter.character.currentAffinity));
	}

	/// <summary>
	/// Builds activeSkills from the non-passive skills in character.skills order. Each gets cached
	/// static effects and a zero cooldown. The first becomes both selectedSkill and the index 0
	/// skill that the turn logic treats specially.
	/// </summary>
	private void initSkills()
	{
		activeSkills = new List<Skill>();
		foreach (Skill s in character.skills)
		{
			if (s.isPassive)
			{
				continue;
			}

			Skill newSkill = s;
			newSkill.CacheStaticEffects();
			newSkill.currentCooldown = 0;

			activeSkills.Add(newSkill);
		}

		if (activeSkills.Count > 0)
		{
			selectedSkill = activeSkills[0];
		}
	}

	/// <summary>
	/// Unlike the three texts below, this one carries an icon and goes through QueueWorldText
	/// instead of StartWorldText.
	/// </summary>
	public void ShowReflectedTextTargetingThis(string iconImage, int hitNumber = -1)
	{
		BattleTextManager.QueueWorldText(battleChar.GetFixedMidPoint(), "status", ScriptLocalization.TXT_SCRIPTS_BattleUI_Reflected, iconImage, GetBattleTextQueueID(hitNumber), hitNumber);
	}

	public void ShowInvulnerableTextTargetingThis(int hitNumber = -1)
	{
		BattleTextManager.StartWorldText(battleChar.GetFixedMidPoint(), "status", ScriptLocalization.TXT_SCRIPTS_BattleUI_Invulnerable, GetBattleTextQueueID(hitNumber), hitNumber);
	}

	public void ShowMissTextTargetingThis(int hitNumber = -1)
	{
		BattleTextManager.StartWorldText(battleChar.GetFixedMidPoint(), "evasion", ScriptLocalization.TXT_SCRIPTS_BattleUI_Miss, GetBattleTextQueueID(hitNumber), hitNumber);
	}

	public void ShowReviveTextTargetingThis(int hitNumber = -1)
	{
		BattleTextManager.StartWorldText(battleChar.GetFixedMidPoint(), "heal", ScriptLocalization.TXT_SCRIPTS_BattleUI_Revive, GetBattleTextQueueID(hitNumber), hitNumber);
	}

	/// <summary>
	/// Rounds before subtracting, e.g. 12.6 becomes 13. Guild titans keep their hp, but events and
	/// quests still receive the amount. Hero-team units in a tutorial that is neither the intro
	/// battle nor pvp cannot drop below 1 hp.
	/// </summary>
	public void ApplyDamage(BattleCharacter caster, float amount, bool triggerHit, string breakdown, int hitNumber = -1)
	{
		bool prevDead = character.isDead;
		bool prevAtMinimumHP = Mathf.Approximately(character.hp, 1f);

		amount = Mathf.Round(amount); //damage rounding should be done solely before the damage is applied
		breakdown += "rounded: " + amount + "\n";

		if (!character.isGuildTitan)
		{
			character.hp -= amount;
		}

		bool isTutorial = isHeroTeam && IntroTutorialManager.isTutorial && !IntroTutorialManager.isIntroBattle && !(BattleInitData.pvpID > 0);
		character.hp = Mathf.Max(character.hp, isTutorial ? 1 : 0);
		Debug.Log("Damage breakdown: \n" + breakdown + "\n final health of target character " + character.hp);
		if (menu_BattleOptions.s_FullDamageBreakdownOn)
		{
			PopupManager.Instance().NewOkayPopup("Full Damage Breakdown", breakdown);
		}

		// A kill is registered only on the alive-to-dead transition, so further hits on a dead
		// unit add nothing to charactersKilledThisTurn.
		if (!prevDead && character.isDead)
		{
			BattleManager.Instance().charactersKilledThisTurn.Add(this);
			BattleManager.Instance().OnCharacterKilled(this);
		}

		// A tutorial hero already at 1 hp shows a miss text, since its hp cannot fall further.
		if (isTutorial && prevAtMinimumHP)
		{
			ShowMissTextTargetingThis();
		}

		if (character.isBoss && onBossHPUpdate != null)
		{
			onBossHPUpdate(character.hp);
		}

		ThresholdEffect.CheckThresholds(character, hitNumber);
		BattleManager.OnDamageApplied(caster, this, (int)amount);
		QuestManager.Instance.OnDamageApplied(caster, this, (int)amount);

		if (triggerHit)
		{
			if (character.isDead)
			{
				battleChar.SetAnimatorDead(true);
			}

			battleChar.TriggerAnimatorHit();
		}
	}

	/// <summary>
	/// Ignored for dead characters. The rounded amount is added and then clamped to maxHP; hp 950
	/// of 1000 healed by 80.4 adds 80 and clamps to 1000.
	/// </summary>
	public void ApplyHeal(float amount, bool triggerBuff, string breakdown, int hitNumber)
	{
		if (character.isDead)
		{
			return;
		}

		amount = Mathf.Round(amount);
		breakdown += "rounded: " + amount + "\n";

		character.hp += amount;
		character.hp = Mathf.Clamp(character.hp, 0f, character.maxHP);
		breakdown += "(character hp clamped to maxHP)\n";

		Debug.Log("Heal amount breakdown:\n" + breakdown);
		if (menu_BattleOptions.s_FullDamageBreakdownOn)
		{
			PopupManager.Instance().NewOkayPopup("Full Heal Breakdown", breakdown);
		}

		ThresholdEffect.CheckThresholds(character, hitNumber);

		if (triggerBuff)
		{
			battleChar.TriggerAnimatorBuff();
		}
	}

	/// <summary>
	/// Only acts on a dead character. It reactivates the animator object that LateUpdate turns off,
	/// adds the rounded amount clamped to maxHP, and undoes the death visuals. Passives are then
	/// reapplied for every pass in GSSkill.PASSIVE_ORDER with revive set, so gear and pet give only
	/// permanent effects.
	/// </summary>
	public void Revive(float amount, int hitNumber = -1)
	{
		if (!character.isDead)
		{
			Debug.Log(gameObject.name + "." + GetType().Name + ".Revive: Trying to revive a character that is not dead.");
			return;
		}

		revived = true;
		battleChar.GetAnimator().gameObject.SetActive(true);

		character.hp += Mathf.Round(amount);
		character.hp = Mathf.Clamp(character.hp, 0f, character.maxHP);
		deathHandler.UndoDeath();

		foreach (SkillTargetType skillTargetType in GSSkill.PASSIVE_ORDER)
		{
			ApplyPassives(skillTargetType, true, true);
		}

		ThresholdEffect.CheckThresholds(character, hitNumber);
	}

	/// <summary>
	/// Runs OnDeath on every effect, even after one returns true, and returns true if any of them
	/// did.
	/// </summary>
	public bool OnDeath()
	{
		Effect[] effects = character.GetAllEffects(false).ToArray();
		bool result = false;

		for (int i = 0; i < effects.Length; i++)
		{
			result = effects[i].OnDeath() ? true : result;
		}

		return result;
	}

	/// <summary>
	/// Insertion sort by chanceToResist, highest first. Because the test is strict, equal chances
	/// keep their original order; 0.3, 0.5, 0.3 becomes 0.5, the first 0.3, then the second 0.3.
	/// </summary>
	private List<DeathlessEffect> GetSortedDeathlessEffects()
	{
		List<Effect> deathlessEffects = character.GetEffectsOfType(EffectType.Deathless);
		List<DeathlessEffect> sortedDeathlessEffects = new List<DeathlessEffect>(deathlessEffects.Count);
		for (int i = 0; i < deathlessEffects.Count; i++)
		{
			DeathlessEffect deathlessEffect = (DeathlessEffect)deathlessEffects[i];

			// Insert sorted.
			bool insertedDeathlessEffect = false;
			for (int j = 0; j < sortedDeathlessEffects.Count; j++)
			{
				if (deathlessEffect.chanceToResist > sortedDeathlessEffects[j].chanceToResist)
				{
					insertedDeathlessEffect = true;

					// Insert value i into the sorted position.
					sortedDeathlessEffects.Insert(j, deathlessEffect);
					break;
				}
			}

			// If we were unable to insert then this value must have the lowest
			// chance and we happen to need to place it on the end of the list.
			if (!insertedDeathlessEffect)
			{
				sortedDeathlessEffects.Add(deathlessEffect);
			}
		}

		return sortedDeathlessEffects;
	}

	/// <summary>
	/// Tries revival sources in priority order and returns true when the character comes back.
	/// </summary>
	public bool TryReincarnate()
	{
		if (!character.isDead)
		{
			Debug.LogWarning("BattleCharacter.TryReincarnate: Trying to reincarnate a character which is not dead.");
		}

		// Cheat-death effects get priority over deathless effects.
		List<Effect> cheatDeathEffects = character.GetEffectsOfType(EffectType.CantDie);
		// Only the first CantDie effect is used. A ReviveBlock makes it fail, and no deathless
		// effect is tried after that.
		if (cheatDeathEffects.Count > 0)
		{
			CantDieEffect effect = (CantDieEffect)cheatDeathEffects[0];
			if (character.HasEffect(EffectType.ReviveBlock))
			{
				effect.EffectFailed();
				return false;
			}

			effect.Reincarnate();
			return true;
		}

		// The deathless effects are in an order of highest to
		// lowest chance to resist. They get removed before
		// being reincarnated so that they cannot be
		// used as Reincarnation Blocks.
		List<DeathlessEffect> deathlessEffects = GetSortedDeathlessEffects();
		// Each deathless effect is removed before its roll, so a spent one cannot be tried again.
		// A ReviveBlock fails the current effect and clears all remaining Deathless effects.
		for (int i = 0; i < deathlessEffects.Count; i++)
		{
			if (character.HasEffect(EffectType.ReviveBlock))
			{
				deathlessEffects[i].EffectFailed();
				character.RemoveEffect(EffectType.Deathless);
				return false;
			}

			character.RemoveEffect(deathlessEffects[i]);
			if (deathlessEffects[i].RollForChance(deathlessEffects[i].chanceToResist))
			{
				deathlessEffects[i].Reincarnate();
				return true;
			}
			else
			{
				deathlessEffects[i].EffectFailed();
			}
		}

		return false;
	}

	/// <summary>
	/// Triggers a sanity check when this unit's display power differs from the stored user unit.
	/// Units the user does not own yet are not checked.
	/// </summary>
	private void SanityCheckInit()
	{
		if (BlitzHelper.currentUser != null
		&& BlitzHelper.currentUser.units.ContainsKey(character.unitID) // if the unit is new, the power will 0, regardless of stats on power
		&& !Util.Approximately(character.displayPower, BlitzHelper.currentUser.units[character.unitID].displayPower))
		{
			SanityChecks.SanityCheckD();
		}
	}

	/// <summary>
	/// Enemy deaths are checked against the damage recorded by QuestManager, and percentHP is
	/// checked against hp / maxHP clamped to 0 to 1.
	/// </summary>
	private void SanityCheckDeath()
	{
		if (!isHeroTeam && QuestManager.Instance.GetDamageRecieved(this) < character.maxHP)
		{
			SanityChecks.SanityCheckE();
		}

		if (!Util.Approximately(character.percentHP, Mathf.Clamp01(character.hp / character.maxHP)))
		{
			SanityChecks.SanityCheckA();
		}
	}

	/// <summary>
	/// DeathEffects2 is searched including inactive children, while BattleChar is found only on
	/// active ones. The found BattleChar is linked back to this component.
	/// </summary>
	void Awake()
	{
		deathHandler = GetComponentInChildren<DeathEffects2>(true);
		if (deathHandler == null)
		{
			Debug.LogError(string.Format("BattleCharacter.Awake: Cannot find DeathEffects2 component on character {0}.", name), gameObject);
		}

		battleChar = GetComponentInChildren<BattleChar>();
		if (battleChar == null)
		{
			Debug.LogError(string.Format("BattleCharacter.Awake: Cannot find BattleChar component on character {0}.", name), gameObject);
		}
		else
		{
			battleChar.battleCharacter = this;
		}
	}

	void Update()
	{
		if (visualEffectsHandler != null)
		{
			visualEffectsHandler.Update();
		}
	}

	/// <summary>
	/// Finishes the two-frame countdown started by SetValueUpdateRequired. It also hides the
	/// animator object once the death handler reports dead and not dying, or at once when there is
	/// no character.
	/// </summary>
	void LateUpdate()
	{
		if (m_ValueUpdateRequired)
		{
			if (m_ValueUpdateFrame)
			{
				m_ValueUpdateRequired = false;
				m_ValueUpdateFrame = false;
			}
			else
			{
				m_ValueUpdateFrame = true;
			}
		}

		// disable character obj after being dead for a couple of frames
		if (character == null || character.isDead)
		{
			if (character == null || (deathHandler != null && (character.isDead && deathHandler.IsDead()) && !deathHandler.IsDying()))
			{
				battleChar.GetAnimator().gameObject.SetActive(false);
			}
		}
	}

	public override string ToString()
	{
		return character.id;
	}
}
