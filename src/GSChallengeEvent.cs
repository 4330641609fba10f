/*
 * Static challenge event row; GetBattles collects the battle rows whose challengeEventID matches
 * this id.
 */
using System.Collections.Generic;

// A ladder of battles, one after the other, each with its reward.
[System.Serializable]
public class GSChallengeEvent : GSEvent<GSChallengeEvent>
{
	public bool usesLeaderboard;
	public string useOnlyProperty;
	public string allBattlesCompleteMessage;

	public List<GSChallengeEventBattle> GetBattles()
	{
		List<GSChallengeEventBattle> battles = new List<GSChallengeEventBattle>();
		if (GSStaticData<GSChallengeEventBattle>.data != null)
		{
			foreach (GSChallengeEventBattle battle in GSStaticData<GSChallengeEventBattle>.data.Values)
			{
				if (battle.challengeEventID == id)
				{
					battles.Add(battle);
				}
			}
		}

		// Sorted by battleIndex; no matching rows or no data give an empty list.
		battles.Sort((x, y) => x.battleIndex.CompareTo(y.battleIndex));
		return battles;
	}
}
