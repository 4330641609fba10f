/*
 * Fills a gacha box panel with its pack icon, cost, and a horizontally scrolling list of possible
 * rewards. Init flattens each gacha-list entry of the box, trying it as a pack, then a craft, then
 * a single item. It then merges like items, sorts them by category, and clones one reward entry
 * per unique item under m_Container. Entries are built only while m_Entries is empty, so calling
 * Init again on the same object keeps the first list and only refreshes the icons, cost, tooltip
 * and gradients. Scrolled re-checks the edge gradients as the view moves.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using DB;

public partial class listItem_TieredGachaRewardBundle : MonoBehaviour 
{
    #region public api
    public void Init(GSGachaBox boxData)
    {
        GSGachaBox plunder = boxData;

        m_PackIcon.SetSprite(boxData.Image);
        m_ResourceIcon.SetSprite(boxData.GetIcon());
        m_ResourceCost.text = boxData.Cost.ToString();

        List<CraftingDB.QuantityChanceItem> allItems = new List<CraftingDB.QuantityChanceItem>();

        if (m_Entries.Count <= 0)
        {
            List<GSGachaList> items = GSGachaList.ByGachaBoxID(plunder.id);

            for (int i = 0; i < items.Count; i++)
            {
                // Craft and item flattening are tried only when the earlier attempt returned
                // nothing.
                var entryItems = CraftingDB.FlattenPackQC(items[i].ItemID);

                if (entryItems.Count <= 0)
                    entryItems = CraftingDB.FlattenCraftQC(items[i].ItemID);

                if (entryItems.Count <= 0)
                    entryItems = CraftingDB.FlattenItemQC(items[i].ItemID);

                for (int j = 0; j < entryItems.Count; j++)
                    allItems.Add(entryItems[j]);
            }
            
            // Duplicates across entries are merged into one record per item, so an item that
            // appears in two entries becomes a single row.
            m_UniqueItems = CraftingDB.GroupLikeItems(allItems, false);
            List<CraftingDB.QuantityChanceItem> inventory = new List<CraftingDB.QuantityChanceItem>(m_UniqueItems.Values);

            inventory = CraftingDB.SortItemsByCategory(inventory);

            foreach (CraftingDB.QuantityChanceItem quantityItem in inventory)
            {
                GameObject item = GameObject.Instantiate(m_ItemEntry) as GameObject;
                item.transform.SetParent(m_Container.transform);
                item.transform.localScale = Vector3.one;
                item.transform.localPosition = Vector3.zero;

                listItem_GauntletRewardInfo rewardInfo = item.GetComponent<listItem_GauntletRewardInfo>();
                rewardInfo.Initialize(quantityItem.item, quantityItem.minQuantity, quantityItem.maxQuantity, 1, true);
                m_Entries.Add(rewardInfo);
            }
        }

        if (m_TT != null)
        {
            plunder.SetTooltip(m_TT);
        }

        // The template is hidden only after cloning, so clones made on the first call copy
        // whatever active state it had then.
        m_ItemEntry.SetActive(false);

        // The right gradient shows until the view is scrolled at least 0.99 of the way right, and
        // the left one shows once it is past 0.01. For example, at x = 0 only the right gradient
        // shows, and at 0.5 both show.
        m_RightGradient.SetActive(m_Rect.normalizedPosition.x <= 0.99f);
        m_LeftGradient.SetActive(m_Rect.normalizedPosition.x >= 0.01f);
    }

    public void Scrolled()
    {
        m_RightGradient.SetActive(m_Rect.normalizedPosition.x <= 0.99f);
        m_LeftGradient.SetActive(m_Rect.normalizedPosition.x >= 0.01f);
    }
    #endregion
}
