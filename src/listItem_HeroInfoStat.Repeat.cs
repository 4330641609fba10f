/*
 * Shows one hero stat as a base number plus a yellow bonus, with the bonus collected from gear,
 * talents, the pet's matching stat and permanent passive buffs. Setup stores the character, pet
 * and base value and then renders the text at once. SetStatValueWithAdjustment takes the base
 * value as already holding the gear, talent and pet amounts and subtracts them before display.
 * m_PetStatType, m_DisplayMultiplier, m_DisplaySuffix and m_TooltipID are read here but not
 * assigned in Setup. A click opens the tooltip named by m_TooltipID, switching to a stat tooltip
 * when pet or gear footers apply.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public partial class listItem_HeroInfoStat : MonoBehaviour
{
    #region Unity Lifecycle

    private void Awake()
    {
        // RequireComponent on the class makes sure the Button exists.
        m_Button = GetComponent<Button>();
        m_Button.onClick.AddListener( OnButtonClicked );
    }

    #endregion // Unity Lifecycle

    /// <summary>
    /// Either character or pet may be null. A null character drops its gear, talent and passive
    /// parts, and a null pet drops its stat.
    /// </summary>
    public void Setup( Character character, Pet pet, float baseValue )
    {
        m_Character = character;
        m_Pet = pet;
        m_BaseValue = baseValue;
        SetStatText();
    }

    #region Private Functions

    private void SetStatText()
    {
        float adjustmentValue = GetStatAdjustment();
        SetStatValueWithAdjustment( adjustmentValue );
    }

    private float GetStatAdjustment()
    {
        // The pet stat type is mapped to a StatType so the character's gear and talent sums can be
        // queried for the same stat.
        float adjustmentValue = 0;
        if( m_Character != null )
        {
            StatType pet_statType = Pet.Stat.GetStatTypeForPetStatType( m_PetStatType );
            adjustmentValue += m_Character.SumGearAdjustments( pet_statType );
            adjustmentValue += m_Character.SumTalentAdjustments( pet_statType );
        }
        if( m_Pet != null )
        {
            // Find returns the first stat whose type matches, or null, so a pet without this stat
            // adds nothing.
            Pet.Stat petStat = m_Pet.stats.Find( (Pet.Stat match) => { 
                return match.type == m_PetStatType; 
            });
            if( petStat != null )
            {
                adjustmentValue += petStat.amount;
            }
        }
        return adjustmentValue;
    }

    private void SetStatValueWithAdjustment( float adjustmentValue )
    {
        StatType pet_statType = Pet.Stat.GetStatTypeForPetStatType( m_PetStatType );
        // The passive amounts are computed from m_BaseValue and are only added to the displayed
        // bonus. Unlike the direct adjustments, they are not subtracted from the shown base.
        float skillPassiveAdjustmentValue = m_Character == null ? 0.0f : (
            CalculateGearPassiveStatAdjustments( m_Character, pet_statType, m_BaseValue )
          + CalculateTalentPassiveStatAdjustments( m_Character, pet_statType, m_BaseValue )
          + CalculatePetPassiveStatAdjustments( m_Character, pet_statType, m_BaseValue )
          + CalculateCharacterPassiveStatAdjustments( m_Character, pet_statType, m_BaseValue ) );
        float totalAdjustanceValue = adjustmentValue + skillPassiveAdjustmentValue;
        // A total at or below EPSILON, including a negative one, falls through to the plain
        // single-number display.
        if( totalAdjustanceValue > Core.Util.EPSILON )
        {
            // The direct adjustments are taken back out of the stored base. For example, base 120
            // with 15 from gear gives 105 before scaling.
            float baseValueWithoutAdjustment = m_BaseValue - adjustmentValue;
            baseValueWithoutAdjustment *= m_DisplayMultiplier;
            adjustmentValue            *= m_DisplayMultiplier;
            totalAdjustanceValue       *= m_DisplayMultiplier;
            
            // Round outputs to nearest integer to display in UI. Adjust values to keep total value from
            // rounding up to much or down too much.
            {
                // The rounding fix-up works on the fractional parts. Base 10.6 and bonus 2.6 give
                // fractions 0.6 + 0.6 = 1.2, which rounds to 1. Base rounds up, so base becomes
                // 11.2 and bonus 2.0, shown as 11 +2 = 13 instead of 11 +3. With base 10.3 and
                // bonus 2.7, base rounds down, so it becomes 10 and the bonus 3. Mathf.RoundToInt
                // rounds 0.5 to even, so a fraction sum of exactly 0.5 leaves the values
                // unchanged.
                float floatingPointAdjustance       = baseValueWithoutAdjustment - Mathf.FloorToInt( baseValueWithoutAdjustment );
                float floatingPointTotalAdjustance  = totalAdjustanceValue - Mathf.FloorToInt( totalAdjustanceValue );
                if( Mathf.RoundToInt( floatingPointAdjustance + floatingPointTotalAdjustance ) == 1 )
                {
                    if( Mathf.RoundToInt( baseValueWithoutAdjustment ) > Mathf.FloorToInt( baseValueWithoutAdjustment ) )
                    {
                        baseValueWithoutAdjustment += floatingPointTotalAdjustance;
                        totalAdjustanceValue -= floatingPointTotalAdjustance;
                    }
                    else
                    {
                        baseValueWithoutAdjustment -= floatingPointAdjustance;
                        totalAdjustanceValue += floatingPointAdjustance;
                    }
                }
            }
            
            string baseValueFormatted = GameUtil.FormatNumber( Mathf.RoundToInt( baseValueWithoutAdjustment ) );
            string adjustmentValueFormatted = GameUtil.FormatNumber( Mathf.RoundToInt( totalAdjustanceValue ) );
            string colorHexCode = ColorUtility.ToHtmlStringRGBA( ColorConstants.skillNameYellow );
            // The suffix is added to both numbers. With an empty suffix, base 105 and bonus 15
            // read "105 <color=#hex> +15</color>".
            string format = "{0}{1} <color=#{2}> +{3}{4}</color>";
            m_StatText.text = string.Format( format, baseValueFormatted, m_DisplaySuffix, colorHexCode, adjustmentValueFormatted, m_DisplaySuffix );
        }
        else
        {
            string formattedStat = GameUtil.FormatNumber( Mathf.RoundToInt( m_BaseValue * m_DisplayMultiplier ) );
            m_StatText.text = formattedStat + m_DisplaySuffix;
        }
    }
    
    /// <summary>
    /// This method reads m_Pet without a check, so it needs a pet. Health goes to the HP variant,
    /// and other stats show base minus the pet amount, with the pet amount as the bonus.
    /// </summary>
    private void SetStatValueWithPet()
    {
        if( m_PetStatType == PetStatType.Health )
        {
            SetHpValueWithPet();
            return;
        }

        Pet.Stat petStat = m_Pet.stats.Find( (Pet.Stat match) => { return match.type == m_PetStatType; });
        if( petStat != null )
        {
            string colorHexCode = ColorUtility.ToHtmlStringRGBA( ColorConstants.skillNameYellow );
            string format = "{0}{1} <color=#{2}> +{3}{4}</color>";
            string baseStatFormatted = GameUtil.FormatNumber( Mathf.RoundToInt( ( m_BaseValue - petStat.amount ) * m_DisplayMultiplier ) );
            string petAdjustmentFormatted = GameUtil.FormatNumber( Mathf.RoundToInt( petStat.amount * m_DisplayMultiplier ) );
            m_StatText.text = string.Format( format, baseStatFormatted, m_DisplaySuffix, colorHexCode, petAdjustmentFormatted, m_DisplaySuffix );
        }
        else
        {
            SetStatValueWithoutPet();
        }
    }

    private void SetStatValueWithoutPet()
    {
        string formattedStat = GameUtil.FormatNumber( Mathf.RoundToInt( m_BaseValue * m_DisplayMultiplier ) );
        m_StatText.text = formattedStat + m_DisplaySuffix;
    }

    /// <summary>
    /// Unlike the other stat paths, HP shows the stored base unchanged (not minus the pet amount),
    /// without the multiplier or suffix, and the pet amount as the bonus.
    /// </summary>
    private void SetHpValueWithPet()
    {
        Pet.Stat petStat = m_Pet.stats.Find( (Pet.Stat match) => { return match.type == m_PetStatType; });
        if( petStat != null )
        {
            string format = "{0} <color=#{1}> +{2}</color>";
            string colorHexCode = ColorUtility.ToHtmlStringRGBA( ColorConstants.skillNameYellow );
            int baseStatFormatted = Mathf.RoundToInt( m_BaseValue );
            int petAdjustmentFormatted = Mathf.RoundToInt( petStat.amount );
            m_StatText.text = string.Format( format, baseStatFormatted, colorHexCode, petAdjustmentFormatted );
        }
        else
        {
            SetStatValueWithoutPet();
        }
    }

    /// <summary>
    /// The stat tooltip opens when either footer has text. Otherwise the plain tooltip is used.
    /// </summary>
    private void OnButtonClicked()
    {
        GSTooltip tooltip = GSTooltip.ByID( m_TooltipID );
        tooltip.localizedHeaderText = tooltip.localizedHeaderText.ToUpper();
        string petFooterText = GetTooltipFooterText();
        string gearFooterText = GetTooltipGearFooterText();
        if( Core.Str.IsEmpty( petFooterText ) && Core.Str.IsEmpty( gearFooterText ) )
        {
            Tooltip.Get().OpenTooltip( tooltip );
        }
        else
        {
            StatTooltip.Get().OpenTooltip( tooltip, petFooterText, gearFooterText );
        }
    }

    private string GetTooltipFooterText()
    {
        string footerText = string.Empty;
        if( m_Pet != null )
        {
            Pet.Stat petStat = m_Pet.stats.Find( (Pet.Stat match) => { return match.type == m_PetStatType; });
            if( petStat != null )
            {
                // With pet amount 5, multiplier 1 and an empty suffix, this gives "+5 <pet name>
                // <localized pet label>".
                string footerTextFormat = "+{0}{1} {2} {3}";
                string adjustmentValueFormatted = GameUtil.FormatNumber( Mathf.RoundToInt( petStat.amount * m_DisplayMultiplier ) );
                string petName = m_Pet.localizedName;
                string formattedText = I2.Loc.ScriptLocalization.TXT_SCRIPTS_HeroCollection_Pet;
                footerText = string.Format( footerTextFormat, adjustmentValueFormatted, m_DisplaySuffix, petName, formattedText );
            }
        }

        return footerText;
    }

    private string GetTooltipGearFooterText()
    {
        string footerText = string.Empty;
        // A stat type of None gives no gear footer. m_Character is read without a check, so any
        // other type expects a character to be set.
        if( m_PetStatType != PetStatType.None )
        {
            StatType pet_statType = Pet.Stat.GetStatTypeForPetStatType( m_PetStatType );
            string footerTextFormat = "+{0}{1} {2}";
            float adjustmentValue = m_Character.SumGearAdjustments( pet_statType );
            string formattedText = LocUtil.Localize( "TXT_UI_Gear_Gear" );
            if( adjustmentValue > Core.Util.EPSILON )
            {
                // The gear sum is formatted as the raw float, without the display multiplier or
                // rounding applied to the other numbers.
                footerText = string.Format( footerTextFormat, adjustmentValue, m_DisplaySuffix, formattedText );
            }
            else
            {
                footerText = string.Empty;
            }
        }
        return footerText;
    }

    /// <summary>
    /// Sums the bonus from one skill's effects that are permanent buffs to statType and that target
    /// the caster, or target allies or anyone with numTargets 0. Flat sources and sources of the
    /// same stat add directly and also raise the running base. fractionValue sources are totalled
    /// and applied once, to the final running base. For example, from base 100, flat 10, then
    /// same-stat 0.1, then fractionValue 0.2 gives 10 + 11 + 0.2 × 121 = 45.2. The same effects
    /// with the same-stat one first give 10 + 10 + 0.2 × 120 = 44, so effect order matters.
    /// baseValue is a value parameter, so every caller starts again from m_BaseValue.
    /// </summary>
    private float CalculatePassiveEffectStatAdjustments( GSSkill staticSkill, StatType statType, float baseValue )
    {
        float flatSum = 0.0f, 
              fractionPartA = 0.0f, fractionPartB = 0.0f,
              result;

        foreach( GSEffect effect in staticSkill.staticEffects )
        {
            bool targetPass = false,
                 isPermStatBuff = 
                     effect.type == EffectType.Buff &&
                     effect.statAffected == statType && 
                     effect.isPermanent == true,
                 isPassiveTarget = 
                     staticSkill.targetType == SkillTargetType.Caster || 
                     effect.statAffectedTarget == EffectTargetType.Caster,
                 isDefaultActiveTarget = 
                     ( staticSkill.targetType == SkillTargetType.Allies    || 
                       staticSkill.targetType == SkillTargetType.Any )      && 
                     staticSkill.numTargets == 0,
                 isFlatValueSource =
                     effect.statSource == StatType.flatValue,
                 isFractionValueSource =
                     effect.statSource == StatType.fractionValue;

            if( !isPermStatBuff )
                continue;

            targetPass = isPassiveTarget || isDefaultActiveTarget ;

            if( !targetPass )
                continue;

            if( isFlatValueSource )
            {
                float statValue = effect.statSourceFraction;

                flatSum   += statValue;
                baseValue += statValue;
            }
            else if( isFractionValueSource )
            {
                fractionPartB += effect.statSourceFraction;
            }
            else if( effect.statSource == statType )
            {
                float statValue = effect.statSourceFraction * baseValue;

                flatSum   += statValue;
                baseValue += statValue;
            }
        }

            fractionPartA = baseValue * fractionPartB;

        // Effects with any other stat source add nothing.
        result = flatSum + fractionPartA;

        return result;
    }

    private float CalculateGearPassiveStatAdjustments( Character character, StatType statType, float baseValue )
    {
        float gearAdjustment = 0;

        // The loop starts at index 1, so the slot at index 0 of GEAR_SLOTS is never checked.
        for( int i = 1; i < GSGearUpgrade.GEAR_SLOTS.Length; i++ )
        {
            GSGearUpgrade gearUpgrade = GSGearUpgrade.GetCurrentGearUpgrade( character, GSGearUpgrade.GEAR_SLOTS[ i ] );
            // The ID is checked before ByID is called, and the result is still null-checked.
            if( gearUpgrade != null && GSSkill.IDExists( gearUpgrade.m_PassiveID ) == true )
            {
                GSSkill passiveSkill = GSSkill.ByID( gearUpgrade.m_PassiveID );
                if( passiveSkill != null )
                    gearAdjustment += CalculatePassiveEffectStatAdjustments( passiveSkill, statType, baseValue );
            }
        }

        return gearAdjustment;
    }

    private float CalculateTalentPassiveStatAdjustments( Character character, StatType statType, float baseValue )
    {
        // An affinity with no talent tree contributes zero.
        TalentTree tree = GSTalentPreset.GetTalentTree( character.affinity );
        if( tree == null )
            return 0.0f;

        float talentAdjustment = 0;

        for( int row = 0; row < tree.GetRowCount(); row++ )
        {
            // Only talents in the unlocked columns of each row count, taken left to right from
            // column 0.
            int unlockedColumnCount = tree.GetUnlockedColumnCount( row, character );
            for( int col = 0; col < unlockedColumnCount; col++ )
            {
                GSTalent talent = tree.GetTalent( row, col, character );
                if( talent != null && GSSkill.IDExists( talent.m_PassiveID ) == true )
                {
                    GSSkill passiveSkill = GSSkill.ByID( talent.m_PassiveID );
                    if( passiveSkill != null )
                        talentAdjustment += CalculatePassiveEffectStatAdjustments( passiveSkill, statType, baseValue );
                }
            }
        }

        return talentAdjustment;
    }

    private float CalculatePetPassiveStatAdjustments( Character character, StatType statType, float baseValue )
    {
        float petAdjustment = 0;
        // Only the active pet's passive skill is used, and only when both are present.
        if( character.activePet != null && character.activePet.passiveSkill != null )
        {
            petAdjustment += CalculatePassiveEffectStatAdjustments( character.activePet.passiveSkill, statType, baseValue );
        }

        return petAdjustment;
    }

    private float CalculateCharacterPassiveStatAdjustments( Character character, StatType statType, float baseValue )
    {
        float characterAdjustment = 0;

        foreach( Skill skill in character.skills )
        {
            // Active skills are skipped. Whether their effects count is still decided by
            // CalculatePassiveEffectStatAdjustments.
            if( !skill.isPassive )
                continue;

            characterAdjustment += CalculatePassiveEffectStatAdjustments( skill, statType, baseValue );
        }

        return characterAdjustment;
    }

    #endregion // Private Functions
}
