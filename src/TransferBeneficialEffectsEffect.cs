/// <summary>
/// Transfers only effects that pass the base transfer test and are beneficial.
/// </summary>
public class TransferBeneficialEffectsEffect : TransferEffectsEffect
{
    protected override bool ShouldModifyEffect( Effect effect )
    {
        return base.ShouldModifyEffect( effect ) && effect.isBeneficial;
    }
}
