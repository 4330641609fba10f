// While on its bearer, each direct attack on it is answered with the skill the effect names.
public class CounterEffect : Effect
{
	private Skill m_CounterSkill;

	public Skill counterSkill
	{
		get
		{
			if (m_CounterSkill == null && !Core.Str.IsEmpty(effectID) && applyTo != null)
			{
				m_CounterSkill = Skill.FromStaticSkill(GSStaticData<GSSkill>.ByID(effectID), applyTo.character, -1);
				if (m_CounterSkill != null)
				{
					m_CounterSkill.isCounter = true;
				}
			}
			return m_CounterSkill ?? (applyTo != null ? applyTo.character.attackSkill : null);
		}
	}
}
