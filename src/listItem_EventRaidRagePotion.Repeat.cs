/*
 * Shows one raid rage potion and spends or restocks it. Setup reads the item's val0 as the boost
 * amount, fills the icon and texts, and takes the owned count from the current user's items, where
 * a missing entry gives 0. ButtonPressed opens resupply when none are owned, otherwise it uses one
 * unless the event's boost is already at its maximum level.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using DB;

public partial class listItem_EventRaidRagePotion : MonoBehaviour 
{
	public void Setup(string eventID, int itemID, System.Action<int> usePotionAction)
	{
		m_EventID = eventID;
		m_UsePotionAction = usePotionAction;
		GSItem potion = ItemDB.GetItem(itemID);

		m_BoostAmount = potion.val0;

		m_Icon.SetSprite(potion.img);
		m_TxtName.text = potion.localizedDisplayName;
		m_TxtDesc.text = potion.localizedDisplayDescription;

		m_ItemID = itemID;

		int qty;
		BlitzHelper.currentUser.items.TryGetValue(itemID, out qty);
		SetQuantity(qty);
	}

	public void ButtonPressed()
	{
		// With none owned, the resupply menu opens for one unit and refreshes the boost menu when
		// done.
		if (m_Quantity == 0)
		{
			GSItem item = DB.ItemDB.GetItem(m_ItemID);
			int dif = 1;

			GameMenu parentMenu = GetComponentInParent<GameMenu>();
			submenu_BoostItems boostMenu = GetComponentInParent<submenu_BoostItems>();
		
			VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, (menu) => 
				{
					menu.Setup(item, menu_Shop.StoreCategory.currencies, dif, unlockingPotion: true, gameMenu: parentMenu, fromRaidEvents: true, done: boostMenu.Refresh);
				});
		}
		else
		{
			// At the maximum boost level a tooltip is shown and nothing is spent.
			if (Singleton<RaidEventManager>.Instance.GetCachedBoost(m_EventID).GetCurrentLevel() >= GSRaidEventBoostTier.GetMaxLevelForEvent(m_EventID))
			{
				Tooltip.Get().OpenTooltip("RaidEvent_MaxRageReached");
			}
			else
			{
				m_UsePotionAction(m_ItemID);
				SetQuantity(m_Quantity - 1);
			}
		}
	}

	void SetQuantity(int quantity)
	{
		// Negative counts clamp to 0, which shows "x0" in grey.
		m_Quantity = Mathf.Max(quantity, 0);
		m_TxtQuantity.text = "x" + m_Quantity.ToString();

		if (m_Quantity == 0)
		{
			m_TxtQuantity.color = Color.grey;
		}
		else
		{
			m_TxtQuantity.color = ColorConstants.potionQtyBlue;
		}
	}
	
	void Update () 
	{
	}
}
