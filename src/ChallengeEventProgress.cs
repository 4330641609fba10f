using System.Collections.Generic;

// The battles of a challenge event the player has won, and the rewards he has collected.
public class ChallengeEventProgress
{
	public string eventID;
	public List<string> completedBattles = new List<string>();
	public List<string> collectedBattles = new List<string>();

	public bool IsCompleted(string battleID)
	{
		return completedBattles.Contains(battleID);
	}

	public bool IsCollected(string battleID)
	{
		return collectedBattles.Contains(battleID);
	}

	// A battle won whose reward is not collected yet.
	public bool HasCollectable()
	{
		return completedBattles.Exists(battleID => !collectedBattles.Contains(battleID));
	}
}
