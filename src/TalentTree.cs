using System.Collections.Generic;
using ServerObjects;

// An affinity's talent tree: rows of talent nodes. A hero's level in a talent is kept in his
// upgrades, by talent group.
public class TalentTree
{
	private readonly List<List<GSTalentPreset>> m_Rows = new List<List<GSTalentPreset>>();

	public TalentTree(List<GSTalentPreset> nodes)
	{
		nodes.Sort((x, y) => x.m_Row != y.m_Row ? x.m_Row.CompareTo(y.m_Row) : x.m_Column.CompareTo(y.m_Column));
		foreach (GSTalentPreset node in nodes)
		{
			while (m_Rows.Count <= node.m_Row)
			{
				m_Rows.Add(new List<GSTalentPreset>());
			}

			m_Rows[node.m_Row].Add(node);
		}
	}

	public int GetRowCount()
	{
		return m_Rows.Count;
	}

	public int GetMaxColumnCount(int rarity)
	{
		return GSTalentUnlock.GetUnlockedColumnCount(rarity, int.MaxValue);
	}

	public GSTalentPreset GetTalentNode(int row, int column)
	{
		return row >= 0 && row < m_Rows.Count && column >= 0 && column < m_Rows[row].Count ? m_Rows[row][column] : null;
	}

	public int GetUnlockedColumnCount(int row, Character character)
	{
		if (row < 0 || row >= m_Rows.Count)
		{
			return 0;
		}

		return System.Math.Min(m_Rows[row].Count, GSTalentUnlock.GetUnlockedColumnCount(character.rarity, character.level));
	}

	public int GetRequiredUnlockLevel(int row, int column)
	{
		GSTalentPreset node = GetTalentNode(row, column);
		return node != null ? node.m_RequiredUnlockLevel : 0;
	}

	public List<GSTalent> GetTalentLevels(int row, int column, Character character)
	{
		GSTalentPreset node = GetTalentNode(row, column);
		return node != null ? GSTalent.ByGroupID(node.m_TalentGroupID) : new List<GSTalent>();
	}

	public int GetTalentLevel(int row, int column, Character character)
	{
		GSTalentPreset node = GetTalentNode(row, column);
		UnitUpgrade upgrades = character.upgrades;
		int level = 0;
		if (node != null && upgrades != null && upgrades.upgrades != null && upgrades.upgrades.talents != null)
		{
			upgrades.upgrades.talents.TryGetValue(node.m_TalentGroupID, out level);
		}

		return level;
	}

	public int GetTalentMaxLevel(int row, int column, Character character)
	{
		List<GSTalent> levels = GetTalentLevels(row, column, character);
		return levels.Count > 0 ? levels[levels.Count - 1].m_Level : 0;
	}

	// The talent at the hero's level of it; null while he has no level in it.
	public GSTalent GetTalent(int row, int column, Character character)
	{
		int level = GetTalentLevel(row, column, character);
		return GetTalentLevels(row, column, character).Find(talent => talent.m_Level == level && level > 0);
	}

	// What the talent's first level would give, shown while the hero has none.
	public GSTalent GetZeroLevelTalent(int row, int column, Character character)
	{
		List<GSTalent> levels = GetTalentLevels(row, column, character);
		return levels.Count > 0 ? levels[0] : null;
	}
}
