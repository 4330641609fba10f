// The sound event played when the object starts.
public partial class PlaySFX
{
	public string audioEvent;
}
