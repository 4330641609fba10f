// The checkpoint record that Start resumes the intro tutorial from, read from the user's keys.
public partial class IntroTutorialManager
{
	private TutorialCheckpointData checkpointData
	{
		get { return TutorialCheckpointData.FromUserKeys(); }
	}
}
