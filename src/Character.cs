using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using I2.Loc;
using ServerObjects;
using UnityEngine;

// A hero instance: its static hero data (GSCharacter) with the player's unit on it (experience,
// rank, keys, upgrades), the stats that follow from those, its skills, and in battle its hp and
// effects.
[Serializable]
public class Character : GSCharacter
{
	// Unit id of a hero made for show or for a battle that the player does not own.
	public const int TEMP_UNIT_ID = -1000;

	// Growth of power per level, per rank above the first, per awakening and per rarity step.
	private const float LEVEL_POWER_GROWTH = 0.1f;
	private const float RANK_POWER_GROWTH = 0.25f;
	private const float AWAKEN_POWER_GROWTH = 0.05f;
	private const float RARITY_POWER_GROWTH = 0.2f;

	// A hero as the server keeps it in a shared team: enough to make it again.
	public class StrippedDownCharacter
	{
		public int classID;
		public int exp;
		public int rank;
		public Dictionary<int, int> unitKeys;

		public StrippedDownCharacter()
		{
		}

		public StrippedDownCharacter(Character character)
		{
			classID = character.classID;
			exp = character.exp;
			rank = character.rank;
			unitKeys = character.unitKeys;
		}

		public Character MakeCharacter()
		{
			return FromCharacter(GSCharacter.ByClassID(classID), exp, rank, -1, null, unitKeys);
		}
	}

	private GSCharacter m_StaticCharacter;

	public int unitID = -1;
	public int exp;
	public int rank;
	public Dictionary<int, int> unitKeys;
	public UnitUpgrade upgrades;

	public BattleCharacter battleCharacter;
	public BattleInitChar.BossType bossType = BattleInitChar.BossType.NotBoss;
	public float multiplier = 1f;
	public float powerOverride = -1f;
	public int entersOnWave;
	public string battleEnemyID;
	public string aiOverride;
	public bool useSkillsInSequence = true;
	public bool tutorialCantCrit;
	public int m_Owner = -1;
	public Pet overridePet;
	public string localizedAffinity;

	private float m_Hp;
	private float m_DefenseFactor = 1f;
	private int m_FakeAwakenedLevel = -1;
	private Pet m_CachedPet;
	private bool m_PetCached;
	private List<Skill> m_Skills;
	private Dictionary<string, List<GSSkill>> m_VisibleRawSkills;
	private readonly List<Effect> m_Effects = new List<Effect>();

	private bool m_InPreview;
	private float m_DamagePreview;
	private float m_HealPreview;
	private float m_PreviewShield;
	private bool m_RevivePreview;

	public static Character FromCharacter(GSCharacter staticCharacter, int exp = 0, int rank = 0, int unitID = -1, UnitUpgrade upgrades = null, Dictionary<int, int> unitKeys = null, float powerOverride = -1f, BattleInitChar.BossType bossType = BattleInitChar.BossType.NotBoss, int entersOnWave = 0)
	{
		if (staticCharacter == null)
		{
			return null;
		}

		Character character = new Character();
		StaticDataCopy.CopyFields(staticCharacter, character);
		character.m_StaticCharacter = staticCharacter;
		character.exp = exp;
		character.rank = rank;
		character.unitID = unitID;
		character.upgrades = upgrades;
		character.unitKeys = unitKeys != null ? new Dictionary<int, int>(unitKeys) : new Dictionary<int, int>();
		character.powerOverride = powerOverride;
		character.bossType = bossType;
		character.entersOnWave = entersOnWave;
		character.localizedAffinity = LocUtil.Localize(staticCharacter.affinity);
		character.m_Hp = character.maxHP;
		return character;
	}

	// A hero that a prefab holds (the tutorial's) carries its static data itself.
	public Character CreateCleanDuplicate()
	{
		Character copy = FromCharacter(m_StaticCharacter ?? this, exp, rank, unitID, upgrades, unitKeys, powerOverride, bossType, entersOnWave);
		copy.multiplier = multiplier;
		copy.battleEnemyID = battleEnemyID;
		copy.aiOverride = aiOverride;
		copy.useSkillsInSequence = useSkillsInSequence;
		copy.overridePet = overridePet;
		copy.m_Owner = m_Owner;
		copy.m_FakeAwakenedLevel = m_FakeAwakenedLevel;
		copy.m_DefenseFactor = m_DefenseFactor;
		copy.m_Hp = copy.maxHP;
		return copy;
	}

	public string localizedDisplayRarity { get { return localizedRarityName; } }

	private string m_CurrentAffinity;

	// The affinity the hero fights with: its own unless an effect has overridden it.
	public string currentAffinity
	{
		get { return Core.Str.IsEmpty(m_CurrentAffinity) ? affinity : m_CurrentAffinity; }
		set { m_CurrentAffinity = value; }
	}

	public bool isBoss { get { return bossType != BattleInitChar.BossType.NotBoss; } }
	public bool isGuildTitan { get { return bossType == BattleInitChar.BossType.GUILD; } }

	// ---- level, rank, awakening ----

	// The experience shown; a menu raises it ahead of the server's answer.
	public int displayExp { get { return exp; } set { exp = value; } }

	public int GetExperience()
	{
		return exp;
	}

	public void SetExperience(int experience)
	{
		exp = experience;
	}

	public int maxLevel { get { return Unit.GetMaxLevel(rank); } }

	// The level the experience reaches, held at the rank's cap; a rank of 0 sets no cap.
	public int level
	{
		get
		{
			int reached = GSLevelExperience.levelFromExperience(rarity, exp);
			return maxLevel > 0 ? Mathf.Min(reached, maxLevel) : reached;
		}
	}

	public bool isMaxRank { get { return GSCharacterRankUp.GetRankUpCosts(this) == null; } }

	// A rank up is open while there is a next rank and the player holds the hero tokens it takes.
	public bool canRankUp
	{
		get
		{
			GSCharacterRankUp costs = GSCharacterRankUp.GetRankUpCosts(this);
			int held;
			return costs != null && BlitzHelper.currentUser != null && BlitzHelper.currentUser.items != null
				&& BlitzHelper.currentUser.items.TryGetValue(tokenItemID, out held) && held >= costs.tokenQuantity;
		}
	}

	public int awakenedLevel
	{
		get
		{
			if (m_FakeAwakenedLevel >= 0)
			{
				return m_FakeAwakenedLevel;
			}
			if (unitKeys != null && unitKeys.Count > 0)
			{
				return AwakenDB.GetAwakendLevel(unitKeys);
			}
			return upgrades != null ? upgrades.awakenedLevel : 0;
		}
	}

	public void SetFakeAwakenedLevel(int awakenedLevel)
	{
		m_FakeAwakenedLevel = awakenedLevel;
		m_Skills = null;
	}

	public int maxAwakeningLevel
	{
		get
		{
			int max = 0;
			foreach (List<GSSkill> variants in visibleRawSkills.Values)
			{
				foreach (GSSkill variant in variants)
				{
					max = Mathf.Max(max, variant.awakenLevel);
				}
			}
			return max;
		}
	}

	public void AddUnitKey(int keyID, int quantity)
	{
		if (unitKeys == null)
		{
			unitKeys = new Dictionary<int, int>();
		}
		int held;
		unitKeys.TryGetValue(keyID, out held);
		unitKeys[keyID] = held + quantity;
		m_Skills = null;
	}

	// The level of the hero's gear in a slot, 0 with none, as the server keeps it by slot name.
	public int GetGearLevel(GearSlot slot)
	{
		int gearLevel = 0;
		if (upgrades == null || upgrades.upgrades == null || upgrades.upgrades.gear == null || !upgrades.upgrades.gear.TryGetValue(slot.ToString(), out gearLevel))
		{
			return 0;
		}
		return gearLevel;
	}

	public int TalentLevel { get { return upgrades != null ? upgrades.talentLevel : 0; } }
	public int TalentPoints { get { return upgrades != null ? upgrades.talentPoints : 0; } }
	public Dictionary<string, int> Talents { get { return upgrades != null && upgrades.upgrades != null ? upgrades.upgrades.talents : null; } }

	// ---- power ----

	public static float Power(int level, int rarity, int awakenedLevel, int maxAwakeningLevel, int rank, float multiplier, out string description)
	{
		float levelFactor = 1f + Mathf.Max(0, level - 1) * LEVEL_POWER_GROWTH;
		float rankFactor = 1f + Mathf.Max(0, rank - 1) * RANK_POWER_GROWTH;
		int awakened = Mathf.Clamp(awakenedLevel, 0, Mathf.Max(0, maxAwakeningLevel));
		float awakenFactor = 1f + awakened * AWAKEN_POWER_GROWTH;
		float rarityFactor = 1f + Mathf.Max(0, rarity) * RARITY_POWER_GROWTH;
		float power = levelFactor * rankFactor * awakenFactor * rarityFactor * multiplier;
		description = Core.Str.Build("level ", levelFactor.ToString(), " x rank ", rankFactor.ToString(), " x awakening ", awakenFactor.ToString(),
			" x rarity ", rarityFactor.ToString(), " x multiplier ", multiplier.ToString(), " = ", power.ToString());
		return power;
	}

	public float power
	{
		get
		{
			string description;
			return Power(level, rarity, awakenedLevel, maxAwakeningLevel, rank, multiplier, out description);
		}
	}

	// Shown power: an override when one is set, otherwise the hero's base hp and attack scaled by
	// the power factor, plus what gear and talents add to them.
	public float DisplayPower(float power)
	{
		if (powerOverride >= 0f)
		{
			return powerOverride;
		}
		float gear = SumGearAdjustments(StatType.attackPower) + SumGearAdjustments(StatType.maxHp);
		float talent = SumTalentAdjustments(StatType.attackPower) + SumTalentAdjustments(StatType.maxHp);
		return power * (baseMaxHP + baseAttackPower) + gear + talent;
	}

	public float displayPower { get { return DisplayPower(power); } }

	// ---- stats ----

	// Max hp from level and rank alone, before awakening, gear and talents.
	public float maxHPLevelOnly
	{
		get
		{
			string description;
			return baseMaxHP * Power(level, rarity, 0, maxAwakeningLevel, rank, multiplier, out description) * m_DefenseFactor;
		}
	}
	public float maxHP { get { return GetStatValue(StatType.maxHp); } }
	public float attackPower { get { return GetStatValue(StatType.attackPower); } }
	public float attackDamageBasic { get { return attackPower; } }
	public float skillPower { get { return GetStatValue(StatType.skillPower); } }
	public float Defense { get { return GetStatValue(StatType.defense); } }
	public float defensePower { get { return maxHP * (1f + Defense); } }
	public float Crit { get { return GetStatValue(StatType.crit); } }
	public float CritDamage { get { return GetStatValue(StatType.critDamage); } }
	public float Speed { get { return GetStatValue(StatType.speed); } }
	public float speed { get { return Speed; } }
	public float willPower { get { return GetStatValue(StatType.willPower); } }

	public float hp
	{
		get { return m_Hp; }
		set { m_Hp = value; }
	}

	public float percentHP { get { return maxHP > 0f ? Mathf.Clamp01(m_Hp / maxHP) : 0f; } }

	public bool isDead { get { return m_Hp <= 0f; } }

	public float shield
	{
		get
		{
			float total = 0f;
			foreach (Effect effect in m_Effects)
			{
				if (effect.type == EffectType.Shield || effect.type == EffectType.WyldShield)
				{
					total += effect.setAmount;
				}
			}
			return total;
		}
	}

	// Stat before battle effects: static base scaled by power, plus gear and talents and the pet.
	private float GetBaseStatValue(StatType statType)
	{
		float value;
		switch (statType)
		{
			case StatType.hp:
				return m_Hp;
			case StatType.maxHp:
				value = baseMaxHP * power * m_DefenseFactor;
				break;
			case StatType.attackPower:
				value = baseAttackPower * power;
				break;
			case StatType.skillPower:
				value = baseSkillPower * power;
				break;
			case StatType.defense:
				value = baseDefense;
				break;
			case StatType.crit:
				value = baseCrit;
				break;
			case StatType.critDamage:
				value = baseCritDamage;
				break;
			case StatType.speed:
				value = baseSpeed;
				break;
			case StatType.willPower:
				value = baseWillPower;
				break;
			default:
				return 0f;
		}

		value += SumGearAdjustments(statType) + SumTalentAdjustments(statType);
		if (activePet != null)
		{
			foreach (Pet.Stat petStat in activePet.stats)
			{
				if (Pet.Stat.GetStatTypeForPetStatType(petStat.type) == statType)
				{
					value += petStat.amount;
				}
			}
		}
		return value;
	}

	// Stat with the battle's buffs and debuffs on it: fractions scale the base, stored amounts add.
	public float GetStatValue(StatType statType)
	{
		float baseValue = GetBaseStatValue(statType);
		if (statType == StatType.hp)
		{
			return baseValue;
		}

		float fractionSum = 0f;
		float flatSum = 0f;
		foreach (Effect effect in m_Effects)
		{
			if (!effect.isBuffOrDebuff || effect.statAffected != statType || !Core.Str.IsEmpty(effect.property))
			{
				continue;
			}
			float sign = effect.type == EffectType.Debuff ? -1f : 1f;
			if (effect.storesAmount)
			{
				flatSum += sign * effect.setAmount;
			}
			else
			{
				fractionSum += sign * effect.fraction;
			}
		}
		return Mathf.Max(0f, baseValue * (1f + fractionSum) + flatSum);
	}

	public static bool IsStatValueZero(float value)
	{
		return Mathf.Abs(value) < Core.Util.EPSILON;
	}

	public static string GetStatLocalizedName(StatType statType)
	{
		return LocUtil.LocalizeEnum(statType);
	}

	public string GetGearSlotLocalizedName(GearSlot slot)
	{
		return LocUtil.LocalizeEnum(slot);
	}

	public float SumGearAdjustments(StatType statType)
	{
		float total = 0f;
		for (int i = 1; i < GSGearUpgrade.GEAR_SLOTS.Length; i++)
		{
			GSGearUpgrade gearUpgrade = GSGearUpgrade.GetCurrentGearUpgrade(this, GSGearUpgrade.GEAR_SLOTS[i], false);
			if (gearUpgrade != null)
			{
				total += gearUpgrade.GetStatAdjustment(statType);
			}
		}
		return total;
	}

	// What the unlocked talents add to a stat: each talent's value for it times the talent's level.
	public float SumTalentAdjustments(StatType statType)
	{
		TalentTree talentTree = GSTalentPreset.GetTalentTree(affinity);
		if (talentTree == null)
		{
			return 0f;
		}
		float total = 0f;
		for (int row = 0; row < talentTree.GetRowCount(); row++)
		{
			int columnCount = talentTree.GetUnlockedColumnCount(row, this);
			for (int column = 0; column < columnCount; column++)
			{
				GSTalent talent = talentTree.GetTalent(row, column, this);
				if (talent == null)
				{
					continue;
				}
				int talentLevel;
				if (Talents == null || !Talents.TryGetValue(talent.id, out talentLevel))
				{
					talentLevel = 1;
				}
				total += GetTalentStat(talent, statType) * talentLevel;
			}
		}
		return total;
	}

	private static float GetTalentStat(GSTalent talent, StatType statType)
	{
		switch (statType)
		{
			case StatType.maxHp: return talent.m_MaxHP;
			case StatType.attackPower: return talent.m_AttackPower;
			case StatType.skillPower: return talent.m_SkillPower;
			case StatType.speed: return talent.m_Speed;
			case StatType.defense: return talent.m_Defense;
			case StatType.crit: return talent.m_Crit;
			case StatType.critDamage: return talent.m_CritDamage;
			default: return 0f;
		}
	}

	// A difficulty's hp share: the hero's max hp is scaled by it.
	public void AdjustDefense(float hpFraction)
	{
		m_DefenseFactor = hpFraction;
	}

	public void UpdateHPForMaxHPChange()
	{
		m_Hp = Mathf.Clamp(m_Hp, isDead ? 0f : 1f, maxHP);
	}

	// Expected damage of a plain attack: attack scaled by the chance and size of a crit.
	public float SimulateAttackDamage()
	{
		float critChance = tutorialCantCrit ? 0f : Mathf.Clamp01(Crit);
		return attackDamageBasic * (1f + critChance * Mathf.Max(0f, CritDamage - 1f));
	}

	// ---- race and affinity ----

	private float SumPropertyEffects(StatType statType, string property)
	{
		float total = 0f;
		foreach (Effect effect in m_Effects)
		{
			if (effect.isBuffOrDebuff && effect.statAffected == statType && Core.Str.Equals(effect.property, property))
			{
				float value = effect.storesAmount ? effect.setAmount : effect.fraction;
				total += effect.type == EffectType.Debuff ? -value : value;
			}
		}
		return total;
	}

	public float RaceBonusAgainstRace(string otherRace)
	{
		return SumPropertyEffects(StatType.raceBonus, otherRace);
	}

	public float RaceDefenseAgainstRace(string otherRace)
	{
		return SumPropertyEffects(StatType.raceDefense, otherRace);
	}

	public float AffinityBonusAgainstAffinity(string otherAffinity)
	{
		return SumPropertyEffects(StatType.affinityBonus, otherAffinity);
	}

	public float AffinityDefenseAgainstAffinity(string otherAffinity)
	{
		return SumPropertyEffects(StatType.affinityDefense, otherAffinity);
	}

	// Damage factor of this character against the other from affinity: this one's bonus against
	// the other's affinity, less the other's defense against this one's. 1 is neutral.
	public float GetAffinityDamageModifier(Character other)
	{
		if (other == null)
		{
			return 1f;
		}
		float bonus = AffinityBonusAgainstAffinity(other.currentAffinity);
		float defense = other.AffinityDefenseAgainstAffinity(currentAffinity);
		return Mathf.Max(0f, (1f + bonus) * (1f - defense));
	}

	// ---- pets ----

	public Pet activePet
	{
		get
		{
			if (overridePet != null)
			{
				return overridePet;
			}
			if (!m_PetCached)
			{
				m_CachedPet = null;
				if (unitID >= 0 && BlitzHelper.currentUser != null && BlitzHelper.currentUser.pets != null)
				{
					m_CachedPet = BlitzHelper.currentUser.pets.Values.FirstOrDefault(pet => pet.unitID == unitID);
				}
				m_PetCached = true;
			}
			return m_CachedPet;
		}
	}

	public void OverridePet(Pet pet)
	{
		overridePet = pet;
	}

	public void ClearCachedPet()
	{
		m_PetCached = false;
		m_CachedPet = null;
	}

	public Pet[] GetAllEquippedPets()
	{
		if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.pets == null)
		{
			return new Pet[0];
		}
		return BlitzHelper.currentUser.pets.Values.Where(pet => pet.unitID > 0 && pet.unitID == unitID).ToArray();
	}

	// ---- skills ----

	// Every awakening variant of each of the hero's skills, keyed by skill id, lowest first.
	public Dictionary<string, List<GSSkill>> visibleRawSkills
	{
		get
		{
			if (m_VisibleRawSkills == null)
			{
				m_VisibleRawSkills = new Dictionary<string, List<GSSkill>>();
				foreach (string skillID in new string[] { skillID1, skillID2, skillID3, skillID4, skillID5, skillID6 })
				{
					if (Core.Str.IsEmpty(skillID) || m_VisibleRawSkills.ContainsKey(skillID))
					{
						continue;
					}
					List<GSSkill> variants = GSStaticData<GSSkill>.data.Values.Where(s => s.skillID == skillID).OrderBy(s => s.awakenLevel).ToList();
					if (variants.Count > 0)
					{
						m_VisibleRawSkills.Add(skillID, variants);
					}
				}
			}
			return m_VisibleRawSkills;
		}
	}

	// The variant of a skill for the current awakening: the highest one not above it.
	private GSSkill GetAwakenedVariant(List<GSSkill> variants)
	{
		GSSkill best = null;
		foreach (GSSkill variant in variants)
		{
			if (variant.awakenLevel <= awakenedLevel && (best == null || variant.awakenLevel >= best.awakenLevel))
			{
				best = variant;
			}
		}
		return best ?? variants[0];
	}

	public List<Skill> skills
	{
		get
		{
			if (m_Skills == null)
			{
				m_Skills = new List<Skill>();
				int index = 0;
				foreach (List<GSSkill> variants in visibleRawSkills.Values)
				{
					Skill skill = Skill.FromStaticSkill(GetAwakenedVariant(variants), this, index++);
					if (skill != null)
					{
						m_Skills.Add(skill);
					}
				}
			}
			return m_Skills;
		}
	}

	public List<Skill> visibleSkills
	{
		get { return skills.Where(s => !Core.Str.IsEmpty(s.img)).ToList(); }
	}

	public Skill attackSkill
	{
		get { return skills.FirstOrDefault(s => !s.isPassive); }
	}

	public Skill friendshipSkill
	{
		get
		{
			GSSkill staticSkill = Core.Str.IsEmpty(friendshipSkillID) ? null : GSStaticData<GSSkill>.ByID(friendshipSkillID);
			return staticSkill != null ? Skill.FromStaticSkill(staticSkill, this, -1) : null;
		}
	}

	// The skill the next awakening unlocks or improves, or null at the last awakening.
	public Skill nextAwakeningSkill
	{
		get
		{
			int next = awakenedLevel + 1;
			foreach (List<GSSkill> variants in visibleRawSkills.Values)
			{
				GSSkill variant = variants.FirstOrDefault(s => s.awakenLevel == next);
				if (variant != null)
				{
					return Skill.FromStaticSkill(variant, this, -1);
				}
			}
			return null;
		}
	}

	// ---- effects ----

	public List<Effect> GetAllEffects(bool includePermanent = true)
	{
		return includePermanent ? new List<Effect>(m_Effects) : m_Effects.Where(e => !e.isPermanent).ToList();
	}

	public List<Effect> GetEffectsOfType(EffectType effectType)
	{
		return m_Effects.Where(e => e.type == effectType).ToList();
	}

	public bool HasEffect(EffectType effectType)
	{
		return m_Effects.Exists(e => e.type == effectType);
	}

	public void StackEffect(Effect effect)
	{
		if (effect != null && !m_Effects.Contains(effect))
		{
			m_Effects.Add(effect);
		}
	}

	public void RemoveEffect(Effect effect)
	{
		if (m_Effects.Remove(effect))
		{
			effect.OnRemoved();
			effect.GameCleanUp();
		}
	}

	public void RemoveEffect(EffectType effectType)
	{
		RemoveEffectsWhere(e => e.type == effectType);
	}

	public void RemoveEffectsWhere(Predicate<Effect> match)
	{
		foreach (Effect effect in m_Effects.FindAll(match))
		{
			RemoveEffect(effect);
		}
	}

	// Effects whose turns have run out leave at the end of the turn; permanent ones stay.
	public void RemoveEndingEffects()
	{
		RemoveEffectsWhere(e => !e.isPermanent && e.durationRemaining <= 0);
	}

	// Death clears every effect but the permanent passives, which a revive applies again anyway.
	public void RemoveAllEffectsOnDeath()
	{
		RemoveEffectsWhere(e => !e.isPermanentPassive);
	}

	public void DumpAllEffects()
	{
		m_Effects.Clear();
	}

	public bool IsRenderedInactive()
	{
		return isDead || m_Effects.Exists(e => e.rendersInactive);
	}

	// ---- preview ----

	public void StartNewPreview()
	{
		m_InPreview = true;
		m_DamagePreview = 0f;
		m_HealPreview = 0f;
		m_PreviewShield = 0f;
		m_RevivePreview = false;
	}

	public void EndPreview()
	{
		m_InPreview = false;
		m_DamagePreview = 0f;
		m_HealPreview = 0f;
		m_PreviewShield = 0f;
		m_RevivePreview = false;
	}

	public bool InPreview()
	{
		return m_InPreview;
	}

	// Damage first eats into the previewed shield; only the rest reaches hp.
	public void ApplyDamagePreview(float amount)
	{
		m_DamagePreview += amount;
	}

	public void ApplyHealPreview(float amount, bool isRevive = false)
	{
		m_HealPreview += amount;
		m_RevivePreview |= isRevive;
	}

	public void AddPreviewShield(float amount)
	{
		m_PreviewShield += amount;
	}

	public void RemovePreviewShield(float amount)
	{
		m_PreviewShield -= amount;
	}

	public float GetPreviewShieldAmount()
	{
		return shield + m_PreviewShield;
	}

	public float GetShieldPreview()
	{
		return Mathf.Max(0f, GetPreviewShieldAmount() - m_DamagePreview);
	}

	// Damage past the shield, less the heal, bounded by the hp there is to lose or gain.
	public float GetDamagePreview()
	{
		float throughShield = Mathf.Max(0f, m_DamagePreview - GetPreviewShieldAmount());
		return Mathf.Clamp(throughShield - m_HealPreview, m_Hp - maxHP, m_Hp);
	}

	public bool IsDeadPreview()
	{
		if (isDead)
		{
			return !m_RevivePreview || IsRevivedBlockedPreview();
		}
		return m_Hp - GetDamagePreview() <= 0f;
	}

	public bool IsRevivedBlockedPreview()
	{
		return isDead && m_RevivePreview && HasEffect(EffectType.ReviveBlock);
	}
}
