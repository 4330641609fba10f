/// <summary>
/// Buff effect. Shouldn't apply other status effects.  Use status and statusChance for those
/// </summary>
public class BuffEffect : StatChangeEffect
{
}
