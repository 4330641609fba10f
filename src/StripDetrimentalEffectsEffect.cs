/// <summary>
/// Strips only effects that pass the base strip test and are detrimental.
/// </summary>
public class StripDetrimentalEffectsEffect : StripEffectsEffect
{
    protected override bool ShouldModifyEffect( Effect effect )
    {
        return base.ShouldModifyEffect( effect ) && effect.isDetrimental;
    }
}
