// Whether the intro battle that LoadIntroBattle set up has been fought to its end, or skipped.
public partial class IntroTutorialManager
{
	/// <summary>
	/// True once the battle running is the tutorial's first battle and BattleManager reports it
	/// over, or the player pressed the skip button. Before the battle is loaded, or while another
	/// battle runs, it is false.
	/// </summary>
	private bool CompletedBattleInTutorial()
	{
		if (!isIntroBattle || TutorialData.Instance == null || !TutorialData.Instance.steps.ContainsKey(TutorialData.Instance.firstBattleStep))
		{
			return false;
		}
		if (BattleInitData.GetBattleID() != TutorialData.Instance.steps[TutorialData.Instance.firstBattleStep].battleID)
		{
			return false;
		}
		return BattleManager.IsBattleOver() || skipClicked;
	}

	/// <summary>
	/// The overlay's skip button (wired in the prefab): the intro battle is left early, as
	/// "skipClicked also leaves the battle early" says where the tutorial steps wait on it.
	/// </summary>
	public void ButtonSkip()
	{
		skipClicked = true;
	}
}
