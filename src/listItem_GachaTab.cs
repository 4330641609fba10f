/*
 * Draws one gacha box tab, bright and labelled when selected and grey without a label otherwise.
 * Pressing an unselected tab opens the gacha box menu for that box's store item. The static
 * s_SwitchingTabs flag is shared by every tab, so taps on any tab are ignored until the menu
 * callback or the next Initialize clears it.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_GachaTab : MonoBehaviour 
{
	public void Initialize(GSGachaBox gachaBox, bool currentlySelected)
	{
		if (gachaBox == null)
		{
			return;
		}

		s_SwitchingTabs = false;
		gameObject.SetActive(true);

		m_GachaBox = gachaBox;
		m_CurrentlySelected = currentlySelected;
		m_OverrideSortingCanvas.overrideSorting = m_CurrentlySelected;
		m_Tint.SetTint(m_CurrentlySelected ? Color.white : Color.gray);
		m_TabIcon.SetSprite(m_GachaBox.tabIcon, false);
		m_TabText.gameObject.SetActive(m_CurrentlySelected);
		LocUtil.LocalizeAndAssignText(m_TabText, m_GachaBox.tabName);
	}

	public void ButtonTab()
	{
		if (m_CurrentlySelected || s_SwitchingTabs || m_GachaBox == null)
		{
			return;
		}

		GSStoreItems storeObject = DB.StoreDB.GetStoreItemFaster(m_GachaBox.storeItemID);
		if (storeObject == null)
		{
			return;
		}

		s_SwitchingTabs = true;
		// The flag is cleared only inside the open callback, so it stays set until the new menu is
		// ready for Setup.
		VillageManager.Instance.OpenMenu<menu_GachaBox>(VillageManager.MenuType.Menu_EventGachaBox, (menu) =>
		{
			s_SwitchingTabs = false;
			menu.Setup(storeObject);
		});
	}

	void OnEnable()
	{
		// Reapplies the sorting override whenever the tab is enabled, so it always matches the
		// stored selection state.
		m_OverrideSortingCanvas.overrideSorting = m_CurrentlySelected;
	}
}
