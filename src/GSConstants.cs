// Fixed numbers of the game data.
public static class GSConstants
{
	public static class Rarity
	{
		public const int Epic = GSCharacter.Rarity.Epic;
	}
}
