// Brings the caster's whole team into the attack.
public class FullTeamComboEffect : Effect
{
	// A living, active teammate of the caster joins, if it has the race or affinity the effect
	// names (any, when it names none).
	public static bool MeetsRequirements(Effect effect, BattleCharacter character)
	{
		if (effect == null || effect.caster == null || character == null || character == effect.caster)
		{
			return false;
		}
		if (character.isHeroTeam != effect.caster.isHeroTeam || character.character.isDead || character.character.IsRenderedInactive())
		{
			return false;
		}
		return Core.Str.IsEmpty(effect.property)
			|| Core.Str.Equals(effect.property, character.character.race)
			|| Core.Str.Equals(effect.property, character.character.currentAffinity);
	}
}
