using System.Collections.Generic;
using UnityEngine;

public class TransferEffectsEffect : ModifyEffectsEffect
{
    /// <summary>
    /// The effects are taken from the target when the source is Target, and from the caster
    /// otherwise.
    /// </summary>
    protected override List<BattleCharacter> GetCharacterSet()
    {
        if( statSourceTarget == EffectTargetType.Target )
        {
            return new List<BattleCharacter>{ target };
        }
        
        return new List<BattleCharacter>{ caster };
    }

    protected override bool ShouldModifyEffect( Effect effect )
    {
        if( resistanceType != EffectType.None && effect.type != resistanceType )
        {
            return false;
        }
        
        return effect.isTransferable;
    }
    
    protected override void ModifyEffect( Effect effect, int hitNumber )
    {
        // Copy the effect to the caster
        Effect copyEffect = CopyEffectsEffect.CreateEffectCopy( applyTo, sourceSkill, effect );
        if( copyEffect == null )
        {
            // Invalid effect, don't transfer it
            return;
        }
        
        // The copy is applied before the original is removed, so the effect is never absent from
        // both fighters.
        copyEffect.Apply( hitNumber );
        
        // Then remove the effect from the original target
        effect.applyTo.character.RemoveEffect( effect );
        
        if( !DoText )
            return;
        
        // Easy way out - use the localized effect's name
        // Also totally ignore any animations for the time being - not sure how to combine the removal/application VFX
        if( effectType == null || effectType.prefab2d == null )
        {
            // When neither fighter involved holds the effect, the text plays at once instead of
            // queueing on the hit.
            if( target != effect.applyTo && caster != effect.applyTo )
            {
                hitNumber = -1;
            }
            
            effect.PlayRemovedText( effectType != null ? effectType.localizedDisplayName : string.Empty, hitNumber );
        }
    }
    
    protected override void ModifyEffectPreview( List<BattleCharacter> possibleTargets, Effect effect )
    {
        Effect copyEffect = CopyEffectsEffect.CreateEffectCopy( applyTo, sourceSkill, effect );
        if( copyEffect == null )
        {
            // Invalid effect, don't transfer it
            return;
        }
        
        // Copy the effect to the caster
        copyEffect.PreviewEffect( possibleTargets );
        
        // Then remove the effect from the original target
        if( effect.type == EffectType.Shield )
        {
            effect.applyTo.character.RemovePreviewShield( effect.setAmount );
        }
        
        effect.applyTo.character.RemoveEffect( effect );
    }
}
