// The caster orders the ally it targets to attack at once.
public class CommandAttackEffect : Effect
{
	// The ordered ally must be on the caster's side, alive, able to act and not charging.
	public static bool MeetsRequirements(Effect effect, BattleCharacter target)
	{
		if (effect == null || effect.caster == null || target == null || target.character == null)
		{
			return false;
		}
		return target.isHeroTeam == effect.caster.isHeroTeam
			&& !target.character.isDead
			&& !target.character.IsRenderedInactive()
			&& !target.character.HasEffect(EffectType.ChargeUp);
	}
}
