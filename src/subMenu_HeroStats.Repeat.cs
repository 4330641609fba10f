/*
 * Pushes a character's stats, each paired with its active pet, into seven stat widgets, sets the
 * quote and runs the stats tutorial story if it is not done. Closing tells an open hero
 * collections menu that a submenu closed.
 */
using DB;
using UnityEngine;

public partial class subMenu_HeroStats : GameMenu, IGameMenu
{
	public subMenu_HeroStats()
	{
	}

	public void Setup(Character c)
	{
		m_HpStat.Setup(c, c.activePet, c.maxHP);
		m_DefenseStat.Setup(c, c.activePet, c.Defense);
		m_CritChanceStat.Setup(c, c.activePet, c.Crit);
		m_CritDamageStat.Setup(c, c.activePet, c.CritDamage);
		m_AttackStat.Setup(c, c.activePet, c.attackDamageBasic);
		m_SpeedStat.Setup(c, c.activePet, c.Speed);
		m_SkillStat.Setup(c, c.activePet, c.skillPower);
		m_txtQuote.text = c.localizedQuote;
		StoryDB.DoTutorialStoryIfNotDone("Hero Stats", null);
	}

	public override void OnMenuClose()
	{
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
