/*
 * Resolves the enemies an invasion sends at a difficulty into battle enemy data.
 */
using System.Collections.Generic;

// The enemies an invasion sends at one difficulty.
[System.Serializable]
public class GSInvasionEventWave : GSStaticData<GSInvasionEventWave>
{
	public string event_id;
	public int difficulty;
	public List<string> enemyIDs = new List<string>();

	public static List<GSBattleEnemy> GetEnemies(string eventID, int difficulty)
	{
		List<GSBattleEnemy> enemies = new List<GSBattleEnemy>();
		if (data == null)
		{
			return enemies;
		}

		foreach (GSInvasionEventWave wave in data.Values)
		{
			// Every matching wave is appended in data order, so several rows for the same
			// difficulty combine.
			if (wave.event_id == eventID && wave.difficulty == difficulty)
			{
				foreach (string enemyID in wave.enemyIDs)
				{
					// Unknown enemy IDs are skipped silently, and a repeated ID adds the enemy
					// again.
					if (GSBattleEnemy.IDExists(enemyID))
					{
						enemies.Add(GSBattleEnemy.ByID(enemyID));
					}
				}
			}
		}

		return enemies;
	}
}
