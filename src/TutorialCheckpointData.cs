using System;

/// <summary>
/// The intro tutorial's checkpoint record: the user key that the tutorial requires to resume at a
/// checkpoint. It is read from the user's keys: the key of the highest intro checkpoint the user
/// holds, or 0 when none is held (the tutorial then starts from the beginning).
/// </summary>
[Serializable]
public class TutorialCheckpointData
{
	public int requireCheckpointKey;

	public static TutorialCheckpointData FromUserKeys()
	{
		TutorialCheckpointData data = new TutorialCheckpointData();
		int progress = IntroTutorialManager.GetIntroTutorialProgress();
		if (progress > 0 && IntroTutorialManager.checkpointKeys.ContainsKey(progress))
		{
			data.requireCheckpointKey = IntroTutorialManager.checkpointKeys[progress];
		}
		return data;
	}
}
