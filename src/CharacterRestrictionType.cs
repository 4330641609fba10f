// What a team restriction limits heroes by.
public enum CharacterRestrictionType
{
	Character,
	Affinity,
	Race,
	Rarity
}
