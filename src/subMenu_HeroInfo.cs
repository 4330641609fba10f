/*
 * Writes a character's stats into text fields and tells the hero collection menu when this submenu
 * closes.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class subMenu_HeroInfo : GameMenu
{
	
	[SerializeField]
	public Text m_txtHp;
	[SerializeField]
	public Text m_txtDef;
	[SerializeField]
	public Text m_txtCrit;
	[SerializeField]
	public Text m_txtPen;
	[SerializeField]
	public Text m_txtAtt;
	[SerializeField]
	public Text m_txtSpd; 
	[SerializeField]
	public Text m_txtCritDmg;
	[SerializeField]
	public Text m_txtSpecial;
	[SerializeField]
	public Text m_txtStory;

	public void Setup(Character c)
	{
		// Fractional stats are shown as whole percentages. For example, a Crit of 0.256 becomes
		// 26.
		int critPercent = Mathf.RoundToInt(c.Crit * 100);
		int critDamage = Mathf.RoundToInt(c.CritDamage * 100);
		m_txtHp.text = string.Empty + Mathf.RoundToInt(c.maxHP); 
		m_txtDef.text = string.Empty + Mathf.RoundToInt((c.Defense * 100)).ToString();
		m_txtCrit.text = string.Empty + (critPercent);
		m_txtPen.text = string.Empty + 0;
		m_txtSpd.text = string.Empty + c.Speed;
		m_txtCritDmg.text = string.Empty + critDamage;
		m_txtSpecial.text = string.Empty + 0;
	}

	public override void OnMenuClose()
	{
		// The null check stops the close from failing when no collection menu is returned.
		if (VillageManager.TryGetMenu<menu_HeroCollections>() != null)
		{
			VillageManager.TryGetMenu<menu_HeroCollections>().SubmenuClosed();
		}
	}

}
