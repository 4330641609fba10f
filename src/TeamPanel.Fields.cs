// The panel's size state and the hero and affinity images it shows now, so the same ones are not loaded again.
public partial class TeamPanel
{
	public enum AnimationState
	{
		Small
	}

	private AnimationState animationState;
	private string currentHeroImagePath;
	private string currentAffinityPath;
}
