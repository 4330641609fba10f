using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The hero news panel's scene references and state: the hero shown with his names, rarity, affinity
// and skills, the event schedule the news points to, and its button.
public partial class NewsMenuHero
{
	[SerializeField] private Text m_HeroNameTop;
	[SerializeField] private Text m_HeroNameBottom;
	[SerializeField] private SpriteSwapper m_HeroAffinity;
	[SerializeField] private Image m_RarityBanner;
	[SerializeField] private Text m_RarityText;
	[SerializeField] private List<listItem_HeroInfoSkill> m_SkillIcons;
	[SerializeField] private GameObject m_ButtonObject;

	private GSCharacter m_Hero;
	private string m_ScheduleID;
}
