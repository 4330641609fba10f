using UnityEngine;

// The skills tab of the hero collection: the hero, its skill list items, and the skill info popup.
public partial class subMenu_HeroSkills
{
	private Character m_Character;

	public listItem_Skill[] m_SkillListItems = new listItem_Skill[0];
	public SkillInfoPopup m_SkillInfoPopup;
}
