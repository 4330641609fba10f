// The bar's events: a level reached while filling, and the fill finished.
public partial class RewardXPBar
{
	public delegate void levelUpEvent(int newLevel);

	public delegate void expAnimationCompleteEvent(int startingTotalExp, int endingTotalExp);
}
