/*
 * Shows a skill's upper-cased name, its description and its image.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class SummonerSkillBox : MonoBehaviour
{
	public void Setup(Skill aSkill)
	{
		m_TxtSkillName.text = aSkill.localizedDisplayName.ToUpper();
		m_TxtSkillDesc.text = aSkill.localizedDescription;
		m_SkillImage.SetSprite(aSkill.img, true);
	}
}
