// The character the player's skill is aimed at.
public partial class SkillManager
{
    public BattleCharacter m_TargetedCharacter;
}
