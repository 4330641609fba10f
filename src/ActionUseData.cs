// One use of a skill in battle: who uses it, on whom, and whether it releases a charge.
public class ActionUseData
{
	public BattleCharacter battleCharacter;
	public BattleCharacter primaryTarget;
	public Skill skill;
	public bool chargedSkill;

	public ActionUseData(BattleCharacter battleCharacter, BattleCharacter primaryTarget, Skill skill, bool chargedSkill = false)
	{
		this.battleCharacter = battleCharacter;
		this.primaryTarget = primaryTarget;
		this.skill = skill;
		this.chargedSkill = chargedSkill;
	}
}
