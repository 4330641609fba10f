// The light's starting intensity and the time the flicker has run.
public partial class flickering
{
	private float intensity;
	private float t;
}
