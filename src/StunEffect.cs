/// <summary>
/// Stun effect. Will prevent all skills from being used while effect is active
/// </summary>
public class StunEffect : Effect
{
    // Keep rendering
    public override bool rendersInactive { get { return true; } }
}
