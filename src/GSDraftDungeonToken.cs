// A hero token that a draft dungeon floor of a reward type can give, by token rarity.
[System.Serializable]
public class GSDraftDungeonToken : GSStaticData<GSDraftDungeonToken>
{
	public enum Rarity
	{
		Common = 0,
		Uncommon,
		Rare,
		Epic,
		Legendary,
	}

	public string rewardType;
	public Rarity rarity;
	public string characterID;
}
