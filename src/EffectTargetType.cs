// Which side of a skill an effect reads its stat from or lands on.
public enum EffectTargetType
{
	Target,
	Caster,
	PreviousEffect
}
