// What a battle modifier does: a passive is a pseudo skill applied to the sides it targets.
public enum ModifierType
{
	Passive
}
