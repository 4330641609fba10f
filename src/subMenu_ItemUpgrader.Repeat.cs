using UnityEngine;
using UnityEngine.UI;
using DB;
using BlitzObjects;

public partial class subMenu_ItemUpgrader : MonoBehaviour
{
	public void Setup(int uID, int iSlot)
	{
		unitID = uID;
		itemSlot = iSlot;
	}

	// close this submenu via the x button
	public void CloseMe()
	{
		VillageManager.TryGetMenu<menu_HeroCollections>().SubmenuClosed();
		gameObject.SetActive(false);
	}

	// call the server to upgrade
	public void Button_UpgradeItem()
	{
		// The request is sent only for a positive unit and slot, so an unset upgrader does
		// nothing.
		if(unitID>0 && itemSlot>0)
		{
			ServerManager.Instance.SendMSG_upgradeItemSlot(unitID,itemSlot);
		}	
	}
}
