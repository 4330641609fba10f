/// <summary>
/// Its only behavior is reporting preventsDamage as true for its holder.
/// </summary>
public class InvulnerableEffect : Effect
{
	public InvulnerableEffect() : base()
	{
	}

	public override bool preventsDamage
	{
		get { return true; }
	}

}
