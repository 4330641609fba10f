// The stats that an effect reads from or changes, and the sources of an effect's amount.
public enum StatType
{
	none,
	hp,
	maxHp,
	attackPower,
	skillPower,
	defense,
	crit,
	critDamage,
	speed,
	willPower,
	raceBonus,
	raceDefense,
	affinityBonus,
	affinityDefense,
	flatValue,
	fractionValue,
	result
}
