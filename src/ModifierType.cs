// What a battle modifier does: a passive is a pseudo skill applied to the sides it targets as the
// battle starts; weather is a pseudo skill played again at the start of each round it lasts.
public enum ModifierType
{
	Passive,
	Weather
}
