/// <summary>
/// Damage over time whose area-of-effect power multiplier is fixed at 1, so its power is not
/// scaled.
/// </summary>
public class PoisonEffect: DamageOverTimeEffect
{
	public PoisonEffect() : base()
	{
	}

	protected override float effectPowerAOEMultiplier
	{
		get { return 1.0f; }
	}
}
