/// <summary>
/// Wound effect. Will prevent the target from being healed via damage, barrier effects
/// </summary>
public class WoundEffect : Effect
{
    /// <summary>
    /// A true value here marks the fighter as unable to receive healing while the wound lasts.
    /// </summary>
    public override bool preventsHealing { get { return true; } }
}
