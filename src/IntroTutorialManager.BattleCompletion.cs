// Whether the intro battle that LoadIntroBattle set up has been fought to its end.
public partial class IntroTutorialManager
{
	/// <summary>
	/// True once the battle running is the tutorial's first battle and BattleManager reports it
	/// over. Before the battle is loaded, or while another battle runs, it is false.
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
		return BattleManager.IsBattleOver();
	}
}
