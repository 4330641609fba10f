/// <summary>
/// Picks effects to strip: only effects of resistanceType when it is set, and never permanent
/// passives or aura applications.
/// </summary>
public class StripEffectsEffect : RemoveEffectsEffect
{
    protected override bool ShouldModifyEffect( Effect effect )
    {
        if( resistanceType != EffectType.None && effect.type != resistanceType )
        {
            return false;
        }
        
        return !effect.isPermanentPassive && !effect.isAuraApplication;
    }
}
