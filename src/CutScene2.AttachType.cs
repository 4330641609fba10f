// What a cut scene's piece is attached to.
public partial class CutScene2
{
	public enum AttachType
	{
		Attacker,
		Character,
		Target
	}
}
