using System.Collections.Generic;
using System.Linq;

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

		// isBoss holds the enemy's BattleInitChar.BossType (a raid's titan: RAID).
		Character character = Character.FromCharacter(staticCharacter, enemy.exp, enemy.rank + rankBonus, Character.TEMP_UNIT_ID, null, null, -1f, (BattleInitChar.BossType)enemy.isBoss);
		character.battleEnemyID = enemyID;
		return character;
	}

	// The battle's enemies as characters, by wave in wave order; each its own unit id (TEMP_UNIT_ID,
	// TEMP_UNIT_ID - 1 ...), as the battle keys its characters and their models by unit id.
	public static Dictionary<int, List<Character>> GetBattleEnemies(int battleID)
	{
		Dictionary<int, List<Character>> waves = new Dictionary<int, List<Character>>();
		int unitID = Character.TEMP_UNIT_ID;
		foreach (GSBattleEnemy enemy in ByBattleID(battleID).OrderBy(e => e.wave))
		{
			Character character = CreateCharacter(enemy.id, 0);
			if (character == null)
			{
				continue;
			}
			character.unitID = unitID--;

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
