/*
 * Changes a character stat by either a stored flat amount or a fraction, and builds the tooltip
 * text for it. InitializeBuffOrDebuff makes the choice: a fractionValue source keeps fraction,
 * optionally scaled by the previous effect's amount. Every other source fills setAmount and sets
 * flatValue, which storesAmount reports. The tooltip title and description read that choice. HP is
 * refreshed for max-HP changes after applying, before previewing and at cleanup.
 */
using System.Collections.Generic;
using System.Linq;

public class StatChangeEffect : Effect
{
    public override bool storesAmount { get { return flatValue; } }
    
    public override string tooltipTitle
    {
        get
        {
            string title = base.tooltipTitle;
            
            // Race and affinity stats fill the {1} placeholder with the property. When more than
            // one visible effect is on the character, it is replaced by the plural word races or
            // affinities.
            if( propertyStatAffected.Contains( statAffected ) )
            {
                string buffProperty = property;
                List<Effect> effects = applyTo.character.GetAllEffects();
                if( effects.Where( x => x.isVisible && propertyStatAffected.Contains( statAffected ) ).Count() > 1 )
                {
                    if( statAffected == StatType.raceBonus || statAffected == StatType.raceDefense )
                    {
                        buffProperty = "races";
                    }
                    else
                    {
                        buffProperty = "affinities";
                    }
                }
                title = title.Replace( "{1}", buffProperty );
            }
            
            return title;
        }
    }
    
    public override string tooltipDescription
    {
        get
        {
            string percentOrFlat = Core.Str.EMPTY;
            float number = 0;
            
            // A flat value shows setAmount, times 100 for percent stats, so 0.15 crit becomes 15.
            // A fraction shows fraction times 100, with a % sign only for maxHp.
            if( storesAmount )
            {
                number = setAmount;
                if( percentStats.Contains( statAffected ) )
                {
                    number *= 100;
                }
            }
            else
            {
                if( statAffected == StatType.maxHp )
                {
                    percentOrFlat = "%";
                }
                
                number = fraction * 100;
            }
            
            string description;
            // Property stats pass the property as a second format argument.
            if( propertyStatAffected.Contains( statAffected ) )
            {
                description = string.Format( base.tooltipDescription, Core.Str.Build( GameUtil.FormatNumber( number ), percentOrFlat ), property );
            }
            else
            {
                description = string.Format( base.tooltipDescription, Core.Str.Build( GameUtil.FormatNumber( number ), percentOrFlat ) );
            }
            
            return description;
        }
    }
    
    protected override GSEffectType LookupEffectType()
    {
        // Check to see if the effect is using the type name (Buff or Debuff)
        if( !Core.Str.Equals( typeID, type.ToString() ) )
        {
            return base.LookupEffectType();
        }
        
        // Iterate through all types of this kind (buff or debuff) and see if there is a match for the statAffected
        foreach( GSEffectType t in GSEffectType.AllByType( type ) )
        {
            if( t.statAffected == statAffected )
            {
                return t;
            }
        }
        
        // If nothing was found, log error and do old behavior
        UnityEngine.Debug.LogWarning( "Could not find the " + ( type == EffectType.Buff ? "Buff" : "Debuff" )
            + " entry in the EffectType table with statAffected \"" + statAffected.ToString() + "\".  Please add a row there for this." );
        return base.LookupEffectType();
    }
    
    protected override void ApplyBuffOrDebuff( int hitNumber )
    {
        base.ApplyBuffOrDebuff( hitNumber );
        
        // Refreshes HP after the stat change, in case max HP was altered.
        applyTo.character.UpdateHPForMaxHPChange();
    }
    
    /// <summary>
    /// Stats whose tooltips carry a race or affinity property.
    /// </summary>
    private static List<StatType> propertyStatAffected = new List<StatType>{ StatType.raceBonus, StatType.raceDefense, StatType.affinityBonus, StatType.affinityDefense };
    /// <summary>
    /// Stats held as fractions and shown as percentages in the tooltip.
    /// </summary>
    private static List<StatType> percentStats = new List<StatType>{ StatType.affinityBonus, StatType.affinityDefense, StatType.crit, StatType.critDamage, StatType.defense, StatType.raceBonus, StatType.raceDefense };
    /// <summary>
    /// Set true by InitializeBuffOrDebuff for every source other than fractionValue, and read
    /// through storesAmount.
    /// </summary>
    private bool flatValue;
    
    public override float ApplyEffectPreview( List<BattleCharacter> possibleTargets )
    {
        applyTo.character.UpdateHPForMaxHPChange();
        
        return base.ApplyEffectPreview( possibleTargets );
    }
    
    public override void GameCleanUp()
    {
        // Cleanup only refreshes HP and does not call the base GameCleanUp.
        applyTo.character.UpdateHPForMaxHPChange();
    }

    public override void InitializeBuffOrDebuff()
    {
        if( statSource == StatType.fractionValue )
        {
            if( statSourceTarget == EffectTargetType.PreviousEffect )
            {
                // Example: fraction 0.2 and previousAmount 50 give a fraction of 10.
                fraction *= previousAmount;
            }
        }
        else if( statSource == StatType.flatValue )
        {
            // A flatValue source reuses fraction as the flat amount.
            setAmount = fraction;
            flatValue = true;
        }
        else if( statSource == StatType.result )
        {
            // Adds to any existing setAmount; setAmount 10, previousAmount 40 and fraction 0.5
            // give 30.
            setAmount += previousAmount * fraction;
            flatValue = true;
        }
        else
        {
            // Any other source takes amount directly as the flat value.
            setAmount = amount;
            flatValue = true;
        }
    }
}
