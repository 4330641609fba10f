/*
 * Fills a gacha box reward strip with the box image, the currency icon and the cost. On the first
 * call it expands every pack in the box into its possible items, merges duplicates, sorts them by
 * category and clones one reward entry per unique item into the container. Init and Scrolled both
 * show the left and right edge gradients from the scroll rect's horizontal position, so a fade
 * appears only on a side that still has content.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DB;

public partial class listItem_TieredGachaRewardBundle : MonoBehaviour
{
    public void Init(GSGachaBox boxData)
    {
        GSGachaBox GachaBox = boxData;

        m_PackIcon.SetSprite(boxData.Image);
        m_ResourceIcon.SetSprite(boxData.GetIcon());
        m_ResourceCost.text = boxData.Cost.ToString();

        int i;
        List<DB.CraftingDB.QuantityChanceItem> fullItemList = new List<DB.CraftingDB.QuantityChanceItem>();
        // Rows are built only while m_Entries is empty, so a later Init keeps the rows from the
        // first box.
        if (m_Entries.Count <= 0)
        {
            List<GSGachaList> packList = GSGachaList.ByGachaBoxID(GachaBox.id);
            for (i = 0; i < packList.Count; i++)
            {
                // Each pack item is tried as a pack, then as a craft, then as a plain item, and
                // the first non-empty expansion is used.
                List<DB.CraftingDB.QuantityChanceItem> qcList = DB.CraftingDB.FlattenPackQC(packList[i].ItemID);

                if (qcList.Count <= 0)
                    qcList = DB.CraftingDB.FlattenCraftQC(packList[i].ItemID);

                if (qcList.Count <= 0)
                    qcList = DB.CraftingDB.FlattenItemQC(packList[i].ItemID);

                for (int j = 0; j < qcList.Count; j++)
                    fullItemList.Add(qcList[j]);
            }

            m_UniqueItems = DB.CraftingDB.GroupLikeItems(fullItemList, false);
            List<DB.CraftingDB.QuantityChanceItem> uniqueItemList = new List<DB.CraftingDB.QuantityChanceItem>(m_UniqueItems.Values);
            uniqueItemList = DB.CraftingDB.SortItemsByCategory(uniqueItemList);

            foreach (var qcItem in uniqueItemList)
            {
                GameObject itemEntry = GameObject.Instantiate(m_ItemEntry);
                itemEntry.transform.SetParent(m_Container.transform);
                itemEntry.transform.localScale = Vector3.one;
                itemEntry.transform.localPosition = Vector3.zero;

                listItem_GauntletRewardInfo rewewrdEntry = itemEntry.GetComponent<listItem_GauntletRewardInfo>();
                rewewrdEntry.Initialize(qcItem.item, qcItem.minQuantity, qcItem.maxQuantity, 1, true);

                m_Entries.Add(rewewrdEntry);
            }
        }

        if (m_TT != null)
            GachaBox.SetTooltip(m_TT);

        // The template is hidden once the clones exist, so only the clones show.
        m_ItemEntry.SetActive(false);
        // For example, at x = 1 the strip is scrolled fully right and only the left gradient
        // shows; at x = 0 only the right one shows.
        m_RightGradient.SetActive(m_Rect.normalizedPosition.x <= 0.99f);
        m_LeftGradient.SetActive(m_Rect.normalizedPosition.x >= 0.01f);
    }

    public void Scrolled()
    {
        m_RightGradient.SetActive(m_Rect.normalizedPosition.x <= 0.99f);
        m_LeftGradient.SetActive(m_Rect.normalizedPosition.x >= 0.01f);
    }
}
