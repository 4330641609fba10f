using System.Collections.Generic;

// What the tooltips read off a skill's static row.
public static class GSSkillExtensions
{
	// Every static effect the skill can bring about, for a row that is not a skill in use too.
	public static List<GSEffect> FindAllPossibleStaticEffects(this GSSkill skill)
	{
		Skill inUse = skill as Skill ?? Skill.FromStaticSkill(skill, null);
		return inUse.FindAllPossibleStaticEffects();
	}
}
