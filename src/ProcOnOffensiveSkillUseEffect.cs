/*
 * Restricts skill-use procs to skills aimed at a character on the opposing team.
 */
using UnityEngine;

public class ProcOnOffensiveSkillUseEffect : ProcOnSkillUseEffect
{
	public ProcOnOffensiveSkillUseEffect() : base()
	{

	}

	protected override bool CanProc(BattleCharacter skillTarget)
	{
		return applyTo.isHeroTeam != skillTarget.isHeroTeam;
	}
}
