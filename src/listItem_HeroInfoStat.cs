/*
 * Shows one hero stat in a clickable row as a base number plus a coloured bonus, and opens a
 * tooltip that lists where the bonus comes from. Setup stores the character, pet and base value
 * and formats the text at once. The bonus combines gear, talent and pet stat amounts with
 * permanent buff effects from the passive skills of gear, talents, the active pet and the
 * character. A click, wired in Awake, reads the same stored fields to build the pet, gear and
 * talent tooltip lines.
 */
using System;
using System.Linq;
using Core;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public partial class listItem_HeroInfoStat : MonoBehaviour
{
	private void Awake()
	{
		m_Button = GetComponent<Button>();
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	/// <summary>
	/// Callers must call this before the row is shown, because the displayed text is only set here
	/// and character and pet are only read afterwards. The pet may be null, and a null character
	/// adds no gear, talent or passive bonus to the shown value.
	/// </summary>
	public void Setup(Character character, Pet pet, float baseValue)
	{
		m_Character = character;
		m_Pet = pet;
		m_BaseValue = baseValue;
		
		SetStatText();
	}
	
	private void SetStatText()
	{
		var adjustment = GetStatAdjustment();
		SetStatValueWithAdjustment(adjustment);
	}

	/// <summary>
	/// Builds the non-passive bonus: the gear and talent sums for the mapped StatType when a
	/// character is set, plus the pet's amount for this pet stat if it has one. With neither a
	/// character nor a pet the result is 0.
	/// </summary>
	private float GetStatAdjustment()
	{
		var innerValue = 0f;
		if(m_Character != null)
		{
			var statType = Pet.Stat.GetStatTypeForPetStatType(m_PetStatType);
			innerValue += m_Character.SumGearAdjustments(statType);
			innerValue += m_Character.SumTalentAdjustments(statType);
		}
		if(m_Pet != null)
		{
			// Find returns the first entry of this type, so only one pet stat is counted.
			var petStat = m_Pet.stats.Find(match =>
			{
				return match.type == m_PetStatType;
			});
			if(petStat != null)
			{
				innerValue += petStat.amount;
			}
		}
		return innerValue;
	}
	
	private void SetStatValueWithAdjustment(float adjustmentValue)
	{
		var statType = Pet.Stat.GetStatTypeForPetStatType(m_PetStatType);
		// Each passive source starts from the same m_BaseValue, so percentages do not compound
		// across sources. All four are 0 without a character.
		var gearPassiveAdjustment = m_Character == null ? 0f : CalculateGearPassiveStatAdjustments(m_Character, statType, m_BaseValue);
		var talentPassiveAdjustment = m_Character == null ? 0f : CalculateTalentPassiveStatAdjustments(m_Character, statType, m_BaseValue);
		var petPassiveAdjustment = m_Character == null ? 0f : CalculatePetPassiveStatAdjustments(m_Character, statType, m_BaseValue);
		var characterPassiveAdjustment = m_Character == null ? 0f : CalculateCharacterPassiveStatAdjustments(m_Character, statType, m_BaseValue);
		var passiveAdjustment = gearPassiveAdjustment + talentPassiveAdjustment + petPassiveAdjustment + characterPassiveAdjustment;

		var totalAdjustment = adjustmentValue + passiveAdjustment;
		if(totalAdjustment > Util.EPSILON)
		{
			// Only the non-passive part is subtracted, so the first number excludes gear, talent
			// and pet stat amounts, while the coloured number also holds the passives.
			var innerValueWithoutSpecialties = m_BaseValue - adjustmentValue;
			innerValueWithoutSpecialties *= m_DisplayMultiplier;
			adjustmentValue *= m_DisplayMultiplier;
			totalAdjustment *= m_DisplayMultiplier;
			
			var innerValueFraction = innerValueWithoutSpecialties - Mathf.FloorToInt(innerValueWithoutSpecialties);
			var adjustmentFraction = totalAdjustment - Mathf.FloorToInt(totalAdjustment);
			
			// When both fractional parts together round to a whole unit, one side takes the
			// other's fraction so the two shown numbers add up to their rounded sum. Example: 10.6
			// and 2.6 give 0.6 + 0.6 = 1.2. Because 10.6 rounds up, they become 11.2 and 2.0 and
			// are shown as 11 and +2 (13), rather than 11 and +3.
			if(Mathf.RoundToInt(innerValueFraction + adjustmentFraction) == 1) //Round proper
			{
				if(Mathf.RoundToInt(innerValueWithoutSpecialties) > Mathf.FloorToInt(innerValueWithoutSpecialties)) // Take greater side
				{
					innerValueWithoutSpecialties += adjustmentFraction;
					totalAdjustment -= adjustmentFraction;
				}
				else
				{
					// Example: 10.4 and 2.7. Because 10.4 rounds down, its 0.4 moves to the bonus,
					// giving 10 and 3.1, shown as 10 and +3.
					innerValueWithoutSpecialties -= innerValueFraction;
					totalAdjustment += innerValueFraction;
				}					
			}
			
			String innerValueWithoutSpecialtiesString = GameUtil.FormatNumber(Mathf.RoundToInt(innerValueWithoutSpecialties));
			String totalAdjustmentString = GameUtil.FormatNumber(Mathf.RoundToInt(totalAdjustment));
			String colorHex = ColorUtility.ToHtmlStringRGBA(ColorConstants.skillNameYellow);
			String textString = "{0}{1} <color=#{2}> +{3}{4}</color>";
			
			m_StatText.text = string.Format(textString, innerValueWithoutSpecialtiesString, m_DisplaySuffix, colorHex, totalAdjustmentString, m_DisplaySuffix);
		}
		else
		{
			// With no bonus above Util.EPSILON, only the scaled base is shown, without a coloured
			// part.
			var adjustmentString = GameUtil.FormatNumber(Mathf.RoundToInt(m_BaseValue * m_DisplayMultiplier));
			m_StatText.text = adjustmentString + m_DisplaySuffix;
		}
	}
	
	/// <summary>
	/// Splits the base into the pet's share and the rest. m_Pet is read without a null check, so a
	/// pet must be set. A pet that lacks this stat falls back to the plain value.
	/// </summary>
	private void SetStatValueWithPet()
	{
		if(m_PetStatType == PetStatType.Health)
		{
			SetHpValueWithPet();
		}
		else
		{
			var petStat = m_Pet.stats.Find(match =>
			{
				return match.type == m_PetStatType;
			});
			if (petStat != null)
			{
				String textString = "{0}{1} <color=#{2}> +{3}{4}</color>";
				// Example: base 120 and pet amount 20 with multiplier 1 give 100 and a coloured
				// +20.
				String innerValueString = GameUtil.FormatNumber(Mathf.RoundToInt((float)(m_BaseValue - petStat.amount) * m_DisplayMultiplier));
				String totalAdjustmentString = GameUtil.FormatNumber(Mathf.RoundToInt(petStat.amount * m_DisplayMultiplier));
				String colorHex = ColorUtility.ToHtmlStringRGBA(ColorConstants.skillNameYellow);
				m_StatText.text = string.Format(textString, innerValueString, m_DisplaySuffix, colorHex, totalAdjustmentString, m_DisplaySuffix);
			}
			else
			{
				SetStatValueWithoutPet();
			}
		}
	}
	
	private void SetStatValueWithoutPet()
	{
		var adjustmentString = GameUtil.FormatNumber(Mathf.RoundToInt(m_BaseValue * m_DisplayMultiplier));
		m_StatText.text = adjustmentString + m_DisplaySuffix;
	}
	
	/// <summary>
	/// Health ignores m_DisplayMultiplier and m_DisplaySuffix and shows the full base, not the base
	/// minus the pet amount, before the coloured pet bonus.
	/// </summary>
	private void SetHpValueWithPet()
	{
		var petStat = m_Pet.stats.Find(match =>
		{
			return match.type == m_PetStatType;
		});
		if (petStat != null)
		{
			String textString = "{0} <color=#{1}> +{2}</color>";
			String colorHex = ColorUtility.ToHtmlStringRGBA(ColorConstants.skillNameYellow);
			int innerValue = Mathf.RoundToInt(m_BaseValue);
			int totalAdjustmentString = Mathf.RoundToInt(petStat.amount);
			m_StatText.text = String.Format(textString, innerValue, colorHex, totalAdjustmentString);
		}
		else
		{
			SetStatValueWithoutPet();
		}
	}
	
	private void OnButtonClicked()
	{
		var tooltip = GSStaticData<GSTooltip>.ByID(m_TooltipID);
		tooltip.localizedHeaderText = tooltip.localizedHeaderText.ToUpper();
		
		var petAdjustment = GetTooltipFooterText();
		var gearAdjustment = GetTooltipGearFooterText();
		var talentAdjustment = GetTooltipTalentFooterText();
		
		// Any non-empty footer switches to StatTooltip, which receives all three lines. The plain
		// tooltip is used only when all three are empty.
		if(Str.IsEmpty(petAdjustment) && Str.IsEmpty(gearAdjustment) && Str.IsEmpty(talentAdjustment))
		{
			Tooltip.Get().OpenTooltip(tooltip);
		}
		else
		{
			StatTooltip.Get().OpenTooltip(tooltip, petAdjustment, gearAdjustment, talentAdjustment);
		}
	}
	
	/// <summary>
	/// Returns an empty string when there is no pet or no matching pet stat. Otherwise it returns
	/// the scaled pet amount, the suffix, the pet name and the localized pet label.
	/// </summary>
	private string GetTooltipFooterText()
	{
		var footerText = string.Empty;
		if(m_Pet != null)
		{
			var petStat = m_Pet.stats.Find(match =>
			{
				return match.type == m_PetStatType;
			});
			if (petStat != null)
			{
				var petStatFormatString = "+{0}{1} {2} {3}";
				var petAdjustment = GameUtil.FormatNumber(Mathf.RoundToInt(petStat.amount * m_DisplayMultiplier));
				var petName = m_Pet.localizedName;
				var petBonus = I2.Loc.ScriptLocalization.TXT_SCRIPTS_HeroCollection_Pet;
			
				footerText = string.Format(petStatFormatString, petAdjustment, m_DisplaySuffix, petName, petBonus);
			}
		}
		return footerText;
	}

	private string GetTooltipGearFooterText()
	{
		var footerText = string.Empty;
		// Health never gets a gear line. For other stats m_Character is read without a null check,
		// so a click needs a character to be set.
		if(m_PetStatType != PetStatType.Health)
		{
			var statType = Pet.Stat.GetStatTypeForPetStatType(m_PetStatType);
			
			var tooltipFormatString = "+{0}{1} {2}";
			var tooltipAdjustment = m_Character.SumGearAdjustments(statType);
			// Values strictly between 0 and 1 are scaled to percent, so 0.15 becomes 15. The float
			// is then formatted as it is, not through GameUtil.FormatNumber.
			if(tooltipAdjustment > 0 && tooltipAdjustment < 1)
			{
				tooltipAdjustment *= 100;
			}
			var tooltipColor = LocUtil.Localize("TXT_UI_Gear_Gear");
			
			if(tooltipAdjustment > Util.EPSILON)
			{
				footerText = String.Format(tooltipFormatString, tooltipAdjustment, m_DisplaySuffix, tooltipColor);
			}
			else
			{
				footerText = String.Empty;
			}			
		}
		return footerText;
	}

	private string GetTooltipTalentFooterText()
	{
		var footerText = string.Empty;
		// Follows the same rules as the gear line, using the talent sums and the talents title.
		if(m_PetStatType != PetStatType.Health)
		{
			var statType = Pet.Stat.GetStatTypeForPetStatType(m_PetStatType);
			
			var tooltipFormatString = "+{0}{1} {2}";
			var tooltipAdjustment = m_Character.SumTalentAdjustments(statType);
			if(tooltipAdjustment > 0 && tooltipAdjustment < 1)
			{
				tooltipAdjustment *= 100;
			}
			var tooltipColor = LocUtil.Localize("TXT_UI_Talents_Title");
			
			if(tooltipAdjustment > Util.EPSILON)
			{
				footerText = String.Format(tooltipFormatString, tooltipAdjustment, m_DisplaySuffix, tooltipColor);
			}
			else
			{
				footerText = String.Empty;
			}			
		}
		return footerText;
	}
	
	/// <summary>
	/// Returns one skill's contribution to statType from its permanent buffs. Flat and same-stat
	/// effects raise the running baseValue in list order, and fractionValue effects are summed and
	/// applied once to the raised base. Example: base 100 with flat 10, same-stat 0.1 and fraction
	/// 0.2 gives base 110, then +11 to reach 121, a flat total of 21, and a result of 21 + 24.2 =
	/// 45.2. Listing the same-stat effect first gives 44.
	/// </summary>
	private float CalculatePassiveEffectStatAdjustments(GSSkill staticSkill, StatType statType, float baseValue)
	{
		var flatAdjustment = 0f;
		var fractionAdjustment = 0f;
		
		foreach(var effect in staticSkill.staticEffects)
		{
			if(effect.type != EffectType.Buff || effect.statAffected != statType || !effect.isPermanent)
			{
				continue;
			}
			
			// An effect counts only if it reaches the caster, or if the skill targets allies or
			// any with numTargets 0.
			var affectedToCaster = staticSkill.targetType == SkillTargetType.Caster || effect.statAffectedTarget == EffectTargetType.Caster;
			var affectedToAllCastTarget = (staticSkill.targetType == SkillTargetType.Allies || staticSkill.targetType == SkillTargetType.Any) && staticSkill.numTargets == 0;
			if(!affectedToCaster && !affectedToAllCastTarget) // Need skill to affect all characters  
			{
				continue;
			}
			
			if(effect.statSource == StatType.flatValue)
			{
				flatAdjustment += effect.fraction;
				baseValue += effect.fraction;
			}
			else if(effect.statSource == StatType.fractionValue)
			{
				fractionAdjustment += effect.fraction;
			}
			else if(effect.statSource == statType)
			{
				var addAmount = effect.fraction * baseValue;
				flatAdjustment += addAmount;
				baseValue += addAmount;
			}
		}
		
		return flatAdjustment + (baseValue * fractionAdjustment);
	}
	
	private float CalculateGearPassiveStatAdjustments(Character character, StatType statType, float baseValue)
	{
		var innerValue = 0f;
		// The loop starts at index 1, so the first GEAR_SLOTS entry is never summed. Slots without
		// an upgrade or with an unknown passive ID add nothing.
		for(int i = 1; i < GSGearUpgrade.GEAR_SLOTS.Length; ++i)
		{
			var gearUpgrade = GSGearUpgrade.GetCurrentGearUpgrade(character, GSGearUpgrade.GEAR_SLOTS[i]);
			
			if(gearUpgrade == null || !GSStaticData<GSSkill>.IDExists(gearUpgrade.m_PassiveID))
			{
				continue;
			}
			
			var staticSkill = GSStaticData<GSSkill>.ByID(gearUpgrade.m_PassiveID);
			if(staticSkill == null)
			{
				continue;
			}
			
			innerValue += CalculatePassiveEffectStatAdjustments(staticSkill, statType, baseValue);
		}
		return innerValue;
	}
	
	private float CalculateTalentPassiveStatAdjustments(Character character, StatType statType, float baseValue)
	{
		// A missing tree for the affinity yields 0. Below, only the unlocked columns of each row
		// are visited.
		var tree = GSTalentPreset.GetTalentTree(character.affinity);
		if(tree == null)
		{
			return 0f;
		}
		var innerValue = 0f;
		for(int r = 0; r < tree.GetRowCount(); ++r)
		{
			var columnCount = tree.GetUnlockedColumnCount(r, character);
			for(int c = 0; c < columnCount; ++c)
			{
				var talent = tree.GetTalent(r, c, character);
				if(talent == null || !GSStaticData<GSSkill>.IDExists(talent.m_PassiveID))
				{
					continue;
				}
				
				var staticSkill = GSStaticData<GSSkill>.ByID(talent.m_PassiveID);
				if(staticSkill == null)
				{
					continue;
				}
				
				innerValue += CalculatePassiveEffectStatAdjustments(staticSkill, statType, baseValue);
			}
		}
		
		return innerValue;
	}
	
	private float CalculatePetPassiveStatAdjustments(Character character, StatType statType, float baseValue)
	{
		var innerValue = 0f;
		if(character.activePet != null && character.activePet.passiveSkill != null)
		{
			innerValue += CalculatePassiveEffectStatAdjustments(character.activePet.passiveSkill, statType, baseValue);
		}
		return innerValue;
	}
	
	private float CalculateCharacterPassiveStatAdjustments(Character character, StatType statType, float baseValue)
	{	
		var innerValue = 0f;		
		foreach (var skill in character.skills)
		{
			if(!skill.isPassive)
			{
				continue;
			}
			
			innerValue += CalculatePassiveEffectStatAdjustments(skill, statType, baseValue);
		}
		return innerValue;
	}
}
