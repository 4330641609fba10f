using UnityEngine;
using System.Linq;

/// <summary>
/// The Amnesia type effect... Prevents the target from casting any skills
/// (with the exception of certain skills that do not have a special animation and that are tagged as dmg calculating skils)
/// </summary>
public class AmnesiaEffect : Effect
{
	public override bool LocksSkill(Skill skill)
	{
		// Allow skills tagged as dmg calculation skills that do not have a special effect
		if ( skill.staticEffects.Any( x => x.type == EffectType.Damage && x.statSourceTarget == EffectTargetType.Caster && x.statSource == StatType.attackPower ) ) {
			return false;
		}

		// allow their basic attack!
		if ( skill.skillID == applyTo.character.skillID1 ) {
			return false;
		}

		return true;
	}
}
