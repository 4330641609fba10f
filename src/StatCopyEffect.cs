/*
 * Makes one character's stat equal another character's stat times fraction, by working out the
 * difference and applying it. For hp, Apply heals or damages by that difference, and the preview
 * does the same on preview values. Other stats go through the StatChangeEffect path, with
 * setAmount filled with the difference at initialization. storesAmount is always true, so the
 * tooltip shows that stored amount.
 */
using UnityEngine;

public class StatCopyEffect : StatChangeEffect
{
    public override bool storesAmount { get { return true; } }
    
    public override void Apply( int hitNumber = -1 )
    {
        if( statAffected == StatType.hp )
        {
            if( target == null )
            {
                Debug.LogError( Core.Str.Build( "StatCopyEffect.Apply: Cannot apply effect with id \"", id, "\" because its target is null." ) );
                return;
            }
            
            if( caster == null )
            {
                Debug.LogError( Core.Str.Build( "StatCopyEffect.Apply: Cannot apply effect with id \"", id, "\" because its caster is null." ) );
                return;
            }
            
            applyTo.SetValueUpdateRequired();
            
            float statDifference = CalculateStatDifference();
            
            // A zero difference still goes through the heal path.
            if( statDifference >= 0 )
            {
                ApplyHeal( applyTo, statDifference, false, hitNumber );
            }
            else
            {
                // The damage source and the receiver are both applyTo, and the difference is made
                // positive first.
                applyTo.ApplyDamage( applyTo, Mathf.Abs( statDifference ), false, "Copy hp", hitNumber );
            }
        }
        else
        {
            base.Apply( hitNumber );
        }
    }
    
    public override float ApplyEffectPreview( System.Collections.Generic.List<BattleCharacter> possibleTargets )
    {
        if( statAffected == StatType.hp )
        {
            float statDifference = CalculateStatDifference();
            
            if( statDifference >= 0 )
            {
                applyTo.character.ApplyHealPreview( statDifference );
            }
            else
            {
                applyTo.character.ApplyDamagePreview( Mathf.Abs( statDifference ) );
            }
        }
        
        return base.ApplyEffectPreview( possibleTargets );
    }
    
    public override void InitializeBuffOrDebuff()
    {
        // For non-hp stats, the difference is fixed at the values present when this runs.
        setAmount = CalculateStatDifference();
    }
    
    private float CalculateStatDifference()
    {
        // A missing target or caster logs and yields 0, so preview and initialization see no
        // change.
        if( target == null )
        {
            Debug.LogError( Core.Str.Build( "StatCopy.InitializeBuffOrDebuff: Cannot calculate utility value for effect with id \"", id, "\" because its target is null." ) );
            return 0;
        }
        
        if( caster == null )
        {
            Debug.LogError( Core.Str.Build( "StatCopy.InitializeBuffOrDebuff: Cannot calculate utility value for effect with id \"", id, "\" because its caster is null." ) );
            return 0;
        }
        
        // The source side is the caster unless statSourceTarget is Target; the affected side is
        // the target unless statAffectedTarget is Caster.
        Character statSourceCharacter = ( statSourceTarget == EffectTargetType.Target ? target : caster ).character;
        Character statAffectedCharacter = ( statAffectedTarget == EffectTargetType.Caster ? caster : target ).character;
        
        float statSourceValue = statSourceCharacter.GetStatValue( statSource ) * fraction;
        float statAffectedValue = statAffectedCharacter.GetStatValue( statAffected );
        
        // Example: source hp 800, fraction 0.5 and affected hp 300 give +100, which becomes a heal
        // of 100.
        return statSourceValue - statAffectedValue;
    }
}
