// The gear slots of a hero; None is the empty slot.
public enum GearSlot
{
	None,
	Weapon,
	Armour,
	Hands,
	Relic
}
