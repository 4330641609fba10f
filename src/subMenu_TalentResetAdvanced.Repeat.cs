/*
 * Shows a talent-reset dialog that lists what a character gets back and sends the refund request.
 * Initialize stores the character and parent view, hides every slot, fills slots through
 * SetResetReturns, then animates the panel in. A reset click asks the server to refund talents; on
 * success the parent view refreshes and the panel animates out.
 */
using System;
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public partial class subMenu_TalentResetAdvanced : MonoBehaviour
{
    // Callbacks
    public void Initialize(Character character, subMenu_Talents parent)
    {
        // Populate local knowledge
        // {
            m_Character = character;
            // Kept so a successful refund can refresh the talents view behind this panel.
            m_Parent = parent;
        // }

        // Reset screen
        // {
            m_TalentPointContainer.SetActive(false);
            // Slots are hidden first because SetResetReturns only activates the slots it fills.
            foreach (var container in m_ItemContainers)
            {
                container.SetActive(false);
            }
        // }
        
        // Populate screen
        // {
            SetResetReturns();
        // }

        ZoopAnimation.StartZoop(gameObject, true);
    }
    private void SetResetReturns()
    {
        // Totals per item, so repeated entries for one item share a single slot.
        var items = new Dictionary<GSItem, int>();
        var coins = 0;

        // Fetch the multipurpose item that determines the return value of the reset
        // {
            var talentLevelCost = GSTalentUpgradeCost.GetCost(
                talentLevel:m_Character.TalentLevel,
                affinity:m_Character.affinity,
                rarity:(int)m_Character.rarity);
            // With no cost entry nothing is added, and every slot stays hidden.
            if (talentLevelCost != null)
            {
	            var discounts = GSItemMultipurpose.ByNameID(talentLevelCost.m_ReturnItemMpNameID);
                // An entry with no item and coin currency adds to the coin total; any other entry
                // is looked up as an item.
                foreach (var discount in discounts)
                    if (discount.item_nameid == null && discount.currency_type == LocalUser.CurrencyEnum.coins)
                        coins += (int)discount.max;
                    else
                    {
	                    var item = GSItem.ByNameId(discount.item_nameid);
	                    if (item != null)
	                    {
		                    // For example, two entries for the same item with max 3 and 2 show a
		                    // count of 5.
		                    if (items.ContainsKey(item))
			                    items[item] += (int)discount.max;
		                    else
			                    items.Add(item, (int)discount.max);
	                    }
                    }
            }
        // }

        // Set UI parent views
        // {
            var idx = 0;
            foreach (var key in items.Keys)
            {
	            m_ItemIcons[idx].SetSprite(key.img);
                m_ItemCounts[idx].text = items[key].ToString();
                m_ItemContainers[idx].SetActive(true);
                idx ++;
                // Once all slots are used, further items are left out.
                if (idx >= m_ItemContainers.Count) break;
            }

            // Coins take the next free slot after the items, and are not shown if none is left.
            if (coins > 0 && idx < m_ItemIcons.Count)
            {
                m_ItemIcons[idx].SetSprite("Ico_Coin");
                m_ItemCounts[idx].text = coins.ToString();
                m_ItemContainers[idx].SetActive(true);
            }
        // }
    }

    // Callbacks
    public void OnResetClicked()
    {
        ServerManager.Instance.SendMSG_RefundTalents(
            m_Character.unitID, resp =>
        {
            // On a null or failed response the panel stays open.
            if (resp != null && resp.success)
            {
                m_Parent.Refresh();
                OnExitClicked();
            }
        });
    }
    public void OnExitClicked()
    {
        ZoopAnimation.StartZoop(gameObject, false);
    }

    /// <summary>
    /// Applies the same success handling as the inline callback in OnResetClicked.
    /// </summary>
    private void OnRefundTalentsResponse(ServerObj_Response resp)
    {
        if (resp != null && resp.success)
        {
            m_Parent.Refresh();
            OnExitClicked();
        }
    }
}
