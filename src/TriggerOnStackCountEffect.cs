/*
 * After each application, counts the effects of this type on the affected character. When the
 * count equals stacksRequired, it calls Trigger and then removes every one of those stacks.
 * Subclasses override StackAdded and Trigger, which do nothing here.
 */
using System.Collections.Generic;
using UnityEngine;

public class TriggerOnStackCountEffect : Effect
{
    protected override void ApplyBuffOrDebuff( int hitNumber )
    {
        base.ApplyBuffOrDebuff( hitNumber );
        
        List<Effect> allPrecisionTargetEffects = applyTo.character.GetEffectsOfType( type );
        StackAdded( allPrecisionTargetEffects.Count );
        
        // Consume the buff and call the Trigger
        if( allPrecisionTargetEffects.Count == stacksRequired )
        {
            Trigger( hitNumber );
            
            foreach( Effect effect in allPrecisionTargetEffects )
            {
                applyTo.character.RemoveEffect( effect );
            }
        }
    }
    
    protected virtual void StackAdded( int stackCount ) {}
    
    protected virtual void Trigger( int hitNumber ) {}
}
