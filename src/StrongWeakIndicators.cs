/// <summary>
/// The affinity strong/weak damage indicators of a team panel (DMStrongWeakIndicators).
/// </summary>
public class StrongWeakIndicators : DMStrongWeakIndicators
{
}
