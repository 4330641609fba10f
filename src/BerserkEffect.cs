/// <summary>
/// Adds no members, so it behaves exactly as the base Effect.
/// </summary>
public class BerserkEffect : Effect
{
}
