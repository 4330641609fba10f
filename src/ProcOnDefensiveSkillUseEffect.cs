/*
 * Restricts skill-use procs to skills aimed at a character on the holder's own team.
 */
using UnityEngine;

public class ProcOnDefensiveSkillUseEffect : ProcOnSkillUseEffect
{
	public ProcOnDefensiveSkillUseEffect() : base()
	{

	}

	protected override bool CanProc(BattleCharacter skillTarget)
	{
		return applyTo.isHeroTeam == skillTarget.isHeroTeam;
	}
}
