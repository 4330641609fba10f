using UnityEngine;
using UnityEngine.UI;

// One skill of the hero profile: the hero and skill, whether the hero's awakening unlocks it, its
// image (desaturated while locked) and lock.
public partial class listItem_HeroInfoSkill
{
	private Character m_Character;
	private Skill m_Skill;
	private bool m_SkillUnlocked;
	private Button m_Button;

	public SpriteSwapper m_SkillImage;
	public Material m_DesaturateMaterial;
	public GameObject m_LockedContainer;
}
