// The class IDs of the heroes that the intro tutorial names (the left-out copies of its steps,
// IntroTutorialManager.OtherDoTutorialStep.cs and IntroTutorialManager.cs, write the same IDs as numbers).
public enum EntityInfoID
{
	Byrok = 86,
	Templar = 89,
	Kenzen = 155,
	Runicus = 183,
}
