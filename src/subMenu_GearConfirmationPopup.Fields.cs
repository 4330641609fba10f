using UnityEngine;
using UnityEngine.UI;

// The gear craft confirmation: the upgrade package, its crafting components and coin cost, the
// craft button, and the callback run after a successful craft.
public partial class subMenu_GearConfirmationPopup
{
	private GearUpgradePackage m_Package;
	private OnCraftComplete m_OnCraftComplete;

	public listItem_GearCraftingComponent m_FragmentComponents;
	public listItem_GearCraftingComponent m_EssenceComponents;
	public listItem_GearCraftingComponent m_ForgeDustComponents;
	public Text m_CraftingCost;
	public Button m_CraftButton;
}
