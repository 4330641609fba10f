// Item category rows that the intro tutorial counts in the player's items (the left-out copies of
// its "dragKey" step, IntroTutorialManager.OtherDoTutorialStep.cs and IntroTutorialManager.cs, write the same number).
public enum ItemRow
{
	BUNDLE_HERO_FALCON = 4,
}
