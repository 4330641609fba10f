/*
 * Fills the hero info panel's stat texts from a Character and, on close, tells an open hero
 * collection menu that the submenu closed.
 */
using DB;
using UnityEngine;

public partial class subMenu_HeroInfo : GameMenu
{
	public subMenu_HeroInfo()
	{
	}

	public void Setup(Character c)
	{
		// Crit, crit damage and defense are fractions shown as whole percentages, e.g. 0.256
		// becomes 26.
		int critPercent = Mathf.RoundToInt(c.Crit * 100f);
		int critDamagePercent = Mathf.RoundToInt(c.CritDamage * 100f);
		// Mathf.RoundToInt sends a .5 value to the nearest even integer.
		m_txtHp.text = string.Empty + Mathf.RoundToInt(c.maxHP);
		m_txtDef.text = string.Empty + Mathf.RoundToInt(c.Defense * 100f);
		m_txtCrit.text = string.Empty + critPercent;
		// Pen and special always show 0, whatever the character.
		m_txtPen.text = string.Empty + 0;
		// Speed is shown as is, with no scaling or rounding.
		m_txtSpd.text = string.Empty + c.Speed;
		m_txtCritDmg.text = string.Empty + critDamagePercent;
		m_txtSpecial.text = string.Empty + 0;
	}

	public override void OnMenuClose()
	{
		// The menu is fetched twice: once to test for null and once to call it.
		if (VillageManager.TryGetMenu<menu_HeroCollections>() != null)
		{
			VillageManager.TryGetMenu<menu_HeroCollections>().SubmenuClosed();
		}
	}
}
