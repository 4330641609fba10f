/*
 * Finds the passive bonus row for a titan and level, then builds a battle Skill from its skill ID.
 */
using System.Collections.Generic;

// The passive skill a guild's titan gives the guild's heroes at each titan level.
[System.Serializable]
public class GSGuildTitanPassiveBonus : GSStaticData<GSGuildTitanPassiveBonus>
{
	public int titanID;
	public int level;
	public string skillID;

	public static GSGuildTitanPassiveBonus ByTitanIDLevel(int titanID, int level)
	{
		if (data == null)
		{
			return null;
		}

		foreach (GSGuildTitanPassiveBonus bonus in data.Values)
		{
			// The first row matching both the titan and the level wins.
			if (bonus.titanID == titanID && bonus.level == level)
			{
				return bonus;
			}
		}

		return null;
	}

	public static Skill GetGuildTitanPassiveSkill(BattleCharacter battleCharacter, int titanID, int level)
	{
		GSGuildTitanPassiveBonus bonus = ByTitanIDLevel(titanID, level);
		if (bonus == null)
		{
			return null;
		}

		// Only the first static skill with this ID is used. The result is null if either the bonus
		// row or the skill is missing.
		List<GSSkill> skills = GSSkill.BySkillID(bonus.skillID);
		return skills.Count > 0 ? Skill.FromStaticSkill(skills[0], battleCharacter.character, -1) : null;
	}
}
