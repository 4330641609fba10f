/*
 * Drives one rage-potion row in a raid event's boost list. Setup fills the row from the item
 * database and the player's owned count. ButtonPressed sends the player to resupply when none are
 * owned; otherwise it spends one through the caller's callback, unless the event's boost is
 * already at its top tier.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public partial class listItem_EventRaidRagePotion : MonoBehaviour
{
	public void Setup( string eventID, int itemID, Action<int> usePotionAction )
	{
		m_EventID = eventID;
		m_UsePotionAction = usePotionAction;

		GSItem item = DB.ItemDB.GetItem(itemID);

		m_BoostAmount = item.val0;    


		m_Icon.SetSprite(item.img);
		m_TxtName.text = item.localizedDisplayName;
		m_TxtDesc.text = item.localizedDisplayDescription;
		m_ItemID = itemID;

        // TryGetValue leaves value at 0 when the player owns none of this item, so the row starts
        // greyed.
        int value = 0;
        BlitzHelper.currentUser.items.TryGetValue(itemID, out value);
        SetQuantity(value);
	}

	public void ButtonPressed()
	{
		// With none owned, the press opens the resupply menu for one unit and hands it
		// boostMenu.Refresh so the list redraws after buying.
		if( m_Quantity == 0 )
		{			
			GSItem item = DB.ItemDB.GetItem(m_ItemID);
            int dif = 1;
            GameMenu parentMenu = this.GetComponentInParent<GameMenu>();
            submenu_BoostItems boostMenu = this.GetComponentInParent<submenu_BoostItems>();
            VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Resupply, delegate (Menu_Resupply menu)
            {
                menu.Setup(item, menu_Shop.StoreCategory.currencies, dif, true, parentMenu, true, boostMenu.Refresh);
            });
		}
		else
		{
			if (Singleton<RaidEventManager>.Instance.GetCachedBoost(m_EventID).GetCurrentLevel() >= GSRaidEventBoostTier.GetMaxLevelForEvent(m_EventID) )
			{
				Tooltip.Get().OpenTooltip("RaidEvent_MaxRageReached");
			}
			else
			{
				m_UsePotionAction(m_ItemID);
				// The displayed count is lowered right after the callback, without re-reading the
				// inventory.
				SetQuantity(m_Quantity - 1);
			}
		}
	}

    void SetQuantity(int quantity)
    {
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

    void Update()
    {
        
    }
}
