/// <summary>
/// A StunEffect subtype that adds nothing of its own.
/// </summary>
public class ApathyEffect : StunEffect
{
}
