/*
 * Shows a popup that previews what a character gets back when its talents are refunded, and sends
 * the refund request. Initialize must run first. It stores the character and the parent menu,
 * hides every reward slot, fills slots from the cost entry for the character's talent level,
 * affinity and rarity, then animates the popup in. The reset button asks the server for the
 * refund. On success the parent menu refreshes and the popup closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class subMenu_TalentResetAdvanced : MonoBehaviour
{
    [SerializeField] private GameObject m_TalentPointContainer;
    [SerializeField] private Text m_TalentPointCount;

    /// <summary>
    /// These three lists are parallel: index i of containers, icons and counts together form one
    /// reward slot.
    /// </summary>
    [SerializeField] private List<GameObject> m_ItemContainers = new List<GameObject>();
    [SerializeField] private List<SpriteSwapper> m_ItemIcons = new List<SpriteSwapper>();
    [SerializeField] private List<Text> m_ItemCounts = new List<Text>();
    
    private subMenu_Talents m_Parent;
    private Character m_Character;
    
    public void Initialize(Character character, subMenu_Talents parent)
    {
        m_Character = character;
        m_Parent = parent;
        
        m_TalentPointContainer.SetActive(false);
        foreach(GameObject con in m_ItemContainers)
        {
            con.SetActive(false);
        }
        
        SetResetReturns();
        
        ZoopAnimation.StartZoop(gameObject, true);
    }

    private void SetResetReturns()
    {
        // Keyed by GSItem so that repeated entries for the same item add up into a single slot.
        Dictionary<GSItem, int> items = new Dictionary<GSItem, int>();
        int coins = 0;
        
        GSTalentUpgradeCost cost = GSTalentUpgradeCost.GetCost(m_Character.TalentLevel,
            m_Character.affinity, m_Character.rarity);

        if (cost != null)
        {
            List<GSItemMultipurpose> items_mp = GSItemMultipurpose.ByNameID(cost.m_ReturnItemMpNameID);
            foreach (GSItemMultipurpose item_mp in items_mp)
            {
                // Only id-less entries whose currency is coins go to the coin total. Any other
                // id-less entry falls through to the GSItem lookup.
                if (item_mp.item_nameid == null)
                {
                    if (item_mp.currency_type == LocalUser.CurrencyEnum.coins)
                    {
                        coins += item_mp.max.Value;
                        continue;
                    }
                }
                
                GSItem item = GSItem.ByNameId(item_mp.item_nameid);
                if (item != null)
                {
                    if (items.ContainsKey(item))
                    {
                        items[item] += item_mp.max.Value;
                    }
                    else
                    {
                        items.Add(item, item_mp.max.Value);
                    }
                }
            }
        }

        int count = 0;
        foreach (var key in items.Keys)
        {
            m_ItemIcons[count].SetSprite(key.img);
            m_ItemCounts[count].text = items[key].ToString();
            m_ItemContainers[count].SetActive(true);
            count++;

            // Stops once every container is used, so any further items are not shown.
            if (count >= m_ItemContainers.Count)
            {
                break;
            }
        }

        // Coins take the slot after the last item, and only if a slot is left. For example, with
        // two items in slots 0 and 1, the coins go in slot 2.
        if (coins > 0 && count < m_ItemIcons.Count)
        {
            m_ItemIcons[count].SetSprite("Ico_Coin");
            m_ItemCounts[count].text = coins.ToString();
            m_ItemContainers[count].SetActive(true);
        }
    }

    public void OnResetClicked()
    {
        ServerManager.Instance.SendMSG_RefundTalents(m_Character.unitID,
            (resp) =>
            {
                // On a null or failed response the popup stays open and nothing is refreshed.
                if(resp != null && resp.success)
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
}
