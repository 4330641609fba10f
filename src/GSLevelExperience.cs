/*
 * Each row gives, per rarity, the experience needed to go from its level to the next. The helpers
 * walk the rows in ascending level order.
 */
using System.Collections.Generic;

// The experience a hero needs from each level to the next, by rarity.
[System.Serializable]
public class GSLevelExperience : GSStaticData<GSLevelExperience>
{
	public int level;
	public Dictionary<int, int> toNextByRarity = new Dictionary<int, int>();

	private static List<GSLevelExperience> SortedLevels()
	{
		// A sorted copy is built on every call, so each helper pays for a full sort.
		List<GSLevelExperience> levels = data != null ? new List<GSLevelExperience>(data.Values) : new List<GSLevelExperience>();
		levels.Sort((x, y) => x.level.CompareTo(y.level));
		return levels;
	}

	public static int toNext(int level, int rarity)
	{
		foreach (GSLevelExperience row in SortedLevels())
		{
			if (row.level == level)
			{
				int exp = 0;
				// A missing level or rarity gives 0.
				row.toNextByRarity.TryGetValue(rarity, out exp);
				return exp;
			}
		}

		return 0;
	}

	// The experience from level 1 to the level.
	public static int total(int level, int rarity)
	{
		int sum = 0;
		foreach (GSLevelExperience row in SortedLevels())
		{
			// Sums the rows below the level: with 100 to leave level 1 and 200 to leave level 2,
			// total(3) is 300.
			if (row.level >= level)
			{
				break;
			}

			int exp = 0;
			row.toNextByRarity.TryGetValue(rarity, out exp);
			sum += exp;
		}

		return sum;
	}

	// The level that the experience reaches.
	public static int levelFromExperience(int rarity, int experience)
	{
		int level = 1;
		int sum = 0;
		foreach (GSLevelExperience row in SortedLevels())
		{
			int exp = 0;
			row.toNextByRarity.TryGetValue(rarity, out exp);
			// Stops at a missing or zero step, or at one that would overshoot. With steps of 100
			// and 200, 250 experience gives level 2.
			if (exp <= 0 || sum + exp > experience)
			{
				break;
			}

			sum += exp;
			level = row.level + 1;
		}

		return level;
	}
}
