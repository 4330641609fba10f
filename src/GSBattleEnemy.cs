using System.Collections.Generic;

// An enemy of a battle: the hero class it is, its experience and rank, and its wave.
[System.Serializable]
public class GSBattleEnemy : GSStaticData<GSBattleEnemy>
{
	public int battleID;
	public int wave;
	// The enemy's hero (a GSCharacter id) and its class.
	public string enemyID;
	public int classID;
	public float power;
	public int exp;
	public int rank;
	public int isBoss;
	public float statMultiplier = 1f;

	public static List<GSBattleEnemy> ByBattleID(int battleID)
	{
		List<GSBattleEnemy> enemies = new List<GSBattleEnemy>();
		if (data != null)
		{
			foreach (GSBattleEnemy enemy in data.Values)
			{
				if (enemy.battleID == battleID)
				{
					enemies.Add(enemy);
				}
			}
		}

		return enemies;
	}

	// The enemy as a fighting character; rankBonus raises its rank.
	public static Character CreateCharacter(string enemyID, int rankBonus)
	{
		if (!IDExists(enemyID))
		{
			return null;
		}

		GSBattleEnemy enemy = ByID(enemyID);
		GSCharacter staticCharacter = GSCharacter.IDExists(enemy.enemyID) ? GSCharacter.ByID(enemy.enemyID) : GSCharacter.ByClassID(enemy.classID);
		if (staticCharacter == null)
		{
			return null;
		}

		return Character.FromCharacter(staticCharacter, enemy.exp, enemy.rank + rankBonus, Character.TEMP_UNIT_ID, null, null);
	}

	// The battle's enemies as characters, by wave.
	public static Dictionary<int, List<Character>> GetBattleEnemies(int battleID)
	{
		Dictionary<int, List<Character>> waves = new Dictionary<int, List<Character>>();
		foreach (GSBattleEnemy enemy in ByBattleID(battleID))
		{
			Character character = CreateCharacter(enemy.id, 0);
			if (character == null)
			{
				continue;
			}

			List<Character> wave = null;
			if (!waves.TryGetValue(enemy.wave, out wave))
			{
				wave = new List<Character>();
				waves[enemy.wave] = wave;
			}

			wave.Add(character);
		}

		return waves;
	}
}
