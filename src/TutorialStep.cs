/// <summary>
/// A tutorial step of the tutorial data's step table (its fields are those of TutorialStepData).
/// </summary>
public class TutorialStep : TutorialStepData
{
}
