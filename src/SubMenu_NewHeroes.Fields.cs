using UnityEngine;
using UnityEngine.UI;

// The new heroes window of the hero grid: its scroll rect and the list the hero items are placed
// in, the grid it reports locked heroes to, and the tooltip shown with it.
public partial class SubMenu_NewHeroes
{
	public ScrollRect m_ScrollRect;
	public RectTransform m_ScrollBox;
	public GameObject m_ItemPrefab;
	public menu_HeroGrid m_HeroGrid;
	public GameObject m_NewHeroTooltip;
}
