using UnityEngine;
using UnityEngine.UI;

// One tab of the gacha box screen: the box it opens, whether it is the selected one, and its icon,
// text, tint and sorting canvas. Only one tab switch runs at a time.
public partial class listItem_GachaTab
{
	private static bool s_SwitchingTabs;

	private GSGachaBox m_GachaBox;
	private bool m_CurrentlySelected;

	public Canvas m_OverrideSortingCanvas;
	public UITintable m_Tint;
	public SpriteSwapper m_TabIcon;
	public Text m_TabText;
}
