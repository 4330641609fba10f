// What a hero of a rarity has unlocked of his talents at a hero level: the talent columns and the
// talent points.
[System.Serializable]
public class GSTalentUnlock : GSStaticData<GSTalentUnlock>
{
	public int rarity;
	public int heroLevel;
	public int unlockedColumns;
	public int talentPoints;

	public static int GetUnlockedColumnCount(int rarity, int level)
	{
		int columns = 0;
		if (data != null)
		{
			foreach (GSTalentUnlock unlock in data.Values)
			{
				if (unlock.rarity == rarity && unlock.heroLevel <= level && unlock.unlockedColumns > columns)
				{
					columns = unlock.unlockedColumns;
				}
			}
		}

		return columns;
	}

	public static int GetUnlockedTalentPointCount(int rarity, int level)
	{
		int points = 0;
		if (data != null)
		{
			foreach (GSTalentUnlock unlock in data.Values)
			{
				if (unlock.rarity == rarity && unlock.heroLevel <= level && unlock.talentPoints > points)
				{
					points = unlock.talentPoints;
				}
			}
		}

		return points;
	}

	// The hero level at which the first talent point comes; 0 when the rarity has none.
	public static int GetHeroLevelForTalentUnlock(int rarity)
	{
		int level = int.MaxValue;
		if (data != null)
		{
			foreach (GSTalentUnlock unlock in data.Values)
			{
				if (unlock.rarity == rarity && unlock.talentPoints > 0 && unlock.heroLevel < level)
				{
					level = unlock.heroLevel;
				}
			}
		}

		return level == int.MaxValue ? 0 : level;
	}
}
