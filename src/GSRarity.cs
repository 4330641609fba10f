// Hero rarity numbers: Legendary is the top of the usual rarities, SpecialLegendary above it.
public static class GSRarity
{
	public const int Legendary = GSCharacter.Rarity.Legendary;
	public const int SpecialLegendary = GSCharacter.Rarity.Legendary + 1;
}
