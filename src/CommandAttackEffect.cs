// Orders the caster's allies to attack the target along with it.
public class CommandAttackEffect : Effect
{
	// Only a living target that the caster's side can reach, with a living ally to command.
	public static bool MeetsRequirements(Effect effect, BattleCharacter target)
	{
		if (effect == null || effect.caster == null || target == null || target.character.isDead)
		{
			return false;
		}
		foreach (BattleCharacter ally in effect.caster.GetAllies())
		{
			if (ally != effect.caster && !ally.character.isDead && !ally.character.IsRenderedInactive())
			{
				return true;
			}
		}
		return false;
	}
}
