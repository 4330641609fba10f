/// <summary>
/// Transfers only effects that pass the base transfer test and are detrimental.
/// </summary>
public class TransferDetrimentalEffectsEffect : TransferEffectsEffect
{
    protected override bool ShouldModifyEffect( Effect effect )
    {
        return base.ShouldModifyEffect( effect ) && effect.isDetrimental;
    }
}
