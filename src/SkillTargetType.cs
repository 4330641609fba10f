// Whom a skill may be aimed at; also the order in which passives are applied.
public enum SkillTargetType
{
	Caster,
	Allies,
	AlliesExclusive,
	Enemies,
	Any
}
