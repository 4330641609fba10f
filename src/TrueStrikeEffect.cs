/// <summary>
/// Decides whether a caster's true strike applies to a target. HasTrueStrike returns false when
/// either side is null. Otherwise it returns true as soon as any TrueStrikeEffect on the caster
/// accepts the target. CanTrueStrike first compares a non-empty property with the target's race or
/// current affinity. If there is no property, it requires the target to hold an effect of
/// resistanceType. With neither set, it accepts every target.
/// </summary>
public class TrueStrikeEffect : Effect
{
    public static bool HasTrueStrike( BattleCharacter caster, BattleCharacter target )
    {
        if( target == null || caster == null )
        {
            return false;
        }
        
        var allCasterEffects = caster.character.GetAllEffects();
        foreach( Effect casterEffect in allCasterEffects )
        {
            TrueStrikeEffect effect = casterEffect as TrueStrikeEffect;
            if( effect != null && effect.CanTrueStrike( target ) )
            {
                return true;
            }
        }

        return false;
    }
    
    public bool CanTrueStrike( BattleCharacter target )
    {
        if( !Core.Str.IsEmpty( property ) )
        {
            return Core.Str.Equals( target.character.race, property ) || Core.Str.Equals( target.character.currentAffinity, property );
        }
        else if( resistanceType != EffectType.None )
        {
            return target.character.HasEffect( resistanceType );
        }
    
        // This true strike applies to all
        return true;
    }
}
