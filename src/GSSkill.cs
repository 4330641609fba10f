/*
 * Static skill rows, each one level of a skill: rows share a skillID and differ by awakenLevel.
 * BySkillID gathers a skill's rows in that order. staticEffects resolves effectIDs to loaded
 * GSEffect rows on every read, dropping ids that are not loaded.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSSkill : GSStaticData<GSSkill>
{
	// The order in which passives are applied: the caster's own first, then allies', then enemies'.
	public static readonly SkillTargetType[] PASSIVE_ORDER =
	{
		SkillTargetType.Caster,
		SkillTargetType.AlliesExclusive,
		SkillTargetType.Allies,
		SkillTargetType.Enemies,
		SkillTargetType.Any,
	};

	public string skillID;
	public int awakenLevel;
	public SkillTargetType targetType;
	public int numTargets;
	public int cooldown;
	public string displayName;
	public string description;
	public string upgradeDescription;
	public string img;
	public bool isPassive;
	// The skill that plays right after this one.
	public string sequenceSkillID;
	public string controller;
	/// <summary>
	/// Starts empty, so a row whose JSON omits effectIDs still has a list to iterate.
	/// </summary>
	public List<string> effectIDs = new List<string>();

	[JsonIgnore]
	public string localizedDisplayName
	{
		get { return LocUtil.Localize(displayName); }
	}

	[JsonIgnore]
	public string localizedDescription
	{
		get { return LocUtil.Localize(description); }
	}

	[JsonIgnore]
	public string localizedUpgradeDescription
	{
		get { return LocUtil.Localize(upgradeDescription); }
	}

	[JsonIgnore]
	public List<GSEffect> staticEffects
	{
		get
		{
			List<GSEffect> effects = new List<GSEffect>();
			foreach (string effectID in effectIDs)
			{
				if (GSEffect.IDExists(effectID))
				{
					effects.Add(GSEffect.ByID(effectID));
				}
			}

			return effects;
		}
	}

	public static List<GSSkill> BySkillID(string skillID)
	{
		List<GSSkill> skills = new List<GSSkill>();
		if (data != null)
		{
			foreach (GSSkill skill in data.Values)
			{
				if (skill.skillID == skillID)
				{
					skills.Add(skill);
				}
			}
		}

		// Lowest awakenLevel first; rows with equal levels keep no fixed order, since List.Sort is
		// not stable.
		skills.Sort((x, y) => x.awakenLevel.CompareTo(y.awakenLevel));
		return skills;
	}
}
