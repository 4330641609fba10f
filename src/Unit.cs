using System.Collections.Generic;
using ServerObjects;

// A hero the player owns, as the server keeps it: its class, experience, rank, keys and upgrades.
public class Unit
{
	// Each rank opens ten more levels: rank 2 caps at level 20.
	public const int LEVELS_PER_RANK = 10;

	public int unitID;
	public int classID;
	public int exp;
	public int rank;
	public string name;
	public Dictionary<int, int> unitKeys;
	public UnitUpgrade upgrades;

	protected int m_Level;

	public Unit()
	{
	}

	public Unit(int unitID, int classID, int level, int exp, int rank, string name, Dictionary<int, int> unitKeys, UnitUpgrade upgrades)
	{
		this.unitID = unitID;
		this.classID = classID;
		this.m_Level = level;
		this.exp = exp;
		this.rank = rank;
		this.name = name;
		this.unitKeys = unitKeys;
		this.upgrades = upgrades;
	}

	public virtual int level
	{
		get { return m_Level; }
	}

	public static int GetMaxLevel(int rank)
	{
		return rank * LEVELS_PER_RANK;
	}
}
