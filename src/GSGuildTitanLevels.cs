// The experience a guild titan needs for each level.
[System.Serializable]
public class GSGuildTitanLevels : GSStaticData<GSGuildTitanLevels>
{
	public int level;
	public int exp_required;
	public int points_per_chest;

	public static GSGuildTitanLevels ByLevel(int level)
	{
		if (data == null)
		{
			return null;
		}

		foreach (GSGuildTitanLevels row in data.Values)
		{
			if (row.level == level)
			{
				return row;
			}
		}

		return null;
	}
}
