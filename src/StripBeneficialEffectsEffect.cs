/// <summary>
/// Strips only effects that pass the base strip test and are beneficial.
/// </summary>
public class StripBeneficialEffectsEffect : StripEffectsEffect
{
    protected override bool ShouldModifyEffect( Effect effect )
    {
        return base.ShouldModifyEffect( effect ) && effect.isBeneficial;
    }
}
