/// <summary>
/// A StatChangeEffect subtype with no members; all behavior comes from StatChangeEffect.
/// </summary>
public class DebuffEffect : StatChangeEffect
{
}
