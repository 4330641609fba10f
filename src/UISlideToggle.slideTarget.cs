// The two ends of the slide toggle.
public partial class UISlideToggle
{
	public enum slideTarget
	{
		to1,
		to2
	}
}
