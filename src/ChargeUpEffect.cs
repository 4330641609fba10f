// While on its bearer, the bearer is charging: on its next turn it releases the skill the effect
// names (or the skill that charged it) at the stored target.
public class ChargeUpEffect : Effect
{
	private Skill m_ChargeUpSkill;

	public Skill chargeUpSkill
	{
		get
		{
			if (m_ChargeUpSkill == null)
			{
				GSSkill staticSkill = Core.Str.IsEmpty(effectID) ? null : GSStaticData<GSSkill>.ByID(effectID);
				m_ChargeUpSkill = staticSkill != null && applyTo != null ? Skill.FromStaticSkill(staticSkill, applyTo.character, -1) : sourceSkill;
			}
			return m_ChargeUpSkill;
		}
	}
}
