using UnityEngine;

// The hero vault: the slot radio buttons, and the scroll boxes of the protected and the other units
// with their list items.
public partial class menu_HeroVault
{
	private listItem_Unit[] m_Units;
	private listItem_Unit[] m_ProtectedUnits;

	public Core.UI.ButtonRadioBehaviour m_UnitSlots;
	public ScrollBox m_SafeScrollBox;
	public ScrollBox m_UnSafeScrollBox;
}
