/*
 * Hands each of a character's stats, together with the character and its active pet, to a
 * dedicated stat row. It then shows the character's localized quote and calls the "Hero Stats"
 * tutorial story check. Closing notifies the hero collection menu.
 */
using UnityEngine;
using DB;
using UnityEngine.UI;

public partial class subMenu_HeroStats : GameMenu, IGameMenu
{
	[SerializeField]
	public Text m_txtQuote;
	[Header("Stats")]
	[SerializeField]
	private listItem_HeroInfoStat m_HpStat;
	[SerializeField]
	private listItem_HeroInfoStat m_AttackStat;
	[SerializeField]
	private listItem_HeroInfoStat m_DefenseStat;
	[SerializeField]
	private listItem_HeroInfoStat m_CritChanceStat;
	[SerializeField]
	private listItem_HeroInfoStat m_CritDamageStat;
	[SerializeField]
	private listItem_HeroInfoStat m_SpeedStat;
	[SerializeField]
	private listItem_HeroInfoStat m_SkillStat;

	public void Setup(Character c)
	{
		// Each row gets the raw stat value, with no rounding or scaling, plus the character and
		// its active pet.
		m_HpStat.Setup(c, c.activePet, c.maxHP);
		
		m_DefenseStat.Setup(c, c.activePet, c.Defense);
		
		m_CritChanceStat.Setup(c, c.activePet, c.Crit);
		
		m_CritDamageStat.Setup(c, c.activePet , c.CritDamage);
		
		m_AttackStat.Setup(c, c.activePet, c.attackDamageBasic);

		m_SpeedStat.Setup(c, c.activePet, c.Speed);
		m_SkillStat.Setup(c, c.activePet, c.skillPower);       
		m_txtQuote.text = c.localizedQuote; 

		DB.StoryDB.DoTutorialStoryIfNotDone("Hero Stats", null);
	}

	public override void OnMenuClose()
	{
		// The lookup is checked first, so the close still completes when no collection menu is
		// returned.
		if (VillageManager.TryGetMenu<menu_HeroCollections>() != null)
		{
			VillageManager.TryGetMenu<menu_HeroCollections>().SubmenuClosed();
		}
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
		}
	}
}
