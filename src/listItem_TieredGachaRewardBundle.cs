/*
 * Fills a gacha box card with its icon, currency icon and cost. It also builds one reward row per
 * distinct possible item across all gacha list entries of the box. Rows are created only while
 * m_Entries is empty, so later Init calls refresh the header and tooltip but keep the rows built
 * for the first box. Init and Scrolled both show the edge gradients from the scroll position.
 */
using System.Collections.Generic;
using I2.Loc;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class listItem_TieredGachaRewardBundle : MonoBehaviour
{
	[SerializeField] private SpriteSwapper m_PackIcon;
	[SerializeField] private SpriteSwapper m_ResourceIcon;
	[SerializeField] private Text          m_ResourceCost;

	[SerializeField] private GameObject          m_Container;
	[SerializeField] private GameObject          m_ItemEntry;
	[SerializeField] private GameObject          m_LeftGradient;
	[SerializeField] private GameObject          m_RightGradient;
	[SerializeField] private ScrollRect   m_Rect;

	[SerializeField] private TooltipButton m_TT;

	Dictionary<string, DB.CraftingDB.QuantityChanceItem> m_UniqueItems = new Dictionary<string, DB.CraftingDB.QuantityChanceItem>();
	List<listItem_GauntletRewardInfo> m_Entries = new List<listItem_GauntletRewardInfo>();

	public void Init( GSGachaBox boxData )
	{
		var box = boxData;
		m_PackIcon.SetSprite( boxData.Image );
		m_ResourceIcon.SetSprite( boxData.GetIcon() );
		m_ResourceCost.text = boxData.Cost.ToString();

		List<DB.CraftingDB.QuantityChanceItem> allPossibleItems = new List<DB.CraftingDB.QuantityChanceItem>();

		if (m_Entries.Count <= 0)
		{
			List<GSGachaList> gachaList = GSGachaList.ByGachaBoxID(box.id);
			for (int i = 0; i < gachaList.Count; i++)
			{
				// Each list item is flattened as a pack first, then as a craft recipe, then as a
				// plain item, and the first result with any entries is used.
				var flattenedQC = DB.CraftingDB.FlattenPackQC(gachaList[i].ItemID);
				if (flattenedQC.Count <= 0)
				{
					flattenedQC = DB.CraftingDB.FlattenCraftQC(gachaList[i].ItemID);
				}
				if (flattenedQC.Count <= 0)
				{
					flattenedQC = DB.CraftingDB.FlattenItemQC(gachaList[i].ItemID);
				}
				for (int j = 0; j < flattenedQC.Count; j++)
				{
					allPossibleItems.Add(flattenedQC[j]);
				}
			}
			// Like items are merged into a string-keyed dictionary, and the rows follow the
			// category sort of its values.
			m_UniqueItems = DB.CraftingDB.GroupLikeItems(allPossibleItems);
			List<DB.CraftingDB.QuantityChanceItem> sortedItemByCategory = new List<DB.CraftingDB.QuantityChanceItem>(m_UniqueItems.Values);
			sortedItemByCategory = DB.CraftingDB.SortItemsByCategory(sortedItemByCategory);
			foreach (var item in sortedItemByCategory)
			{
				var clone = GameObject.Instantiate(m_ItemEntry);
				clone.transform.SetParent(m_Container.transform);
				// Scale and position are reset after SetParent because it keeps the world
				// transform by default.
				clone.transform.localScale = Vector3.one;
				clone.transform.localPosition = Vector3.zero;
				var entry = clone.GetComponent<listItem_GauntletRewardInfo>();
				entry.Initialize(item.item, item.minQuantity, item.maxQuantity, 1, true);
				m_Entries.Add(entry);
			}
		}
        
		if (m_TT != null)
		{
			box.SetTooltip(m_TT);
		}
		// The template is hidden only after cloning, so the clones are made from an active object.
		m_ItemEntry.SetActive(false);
		// The right gradient shows until x passes 0.99 and the left one from x 0.01 up. At x 0
		// only the right shows; at 0.5 both show.
		m_RightGradient.SetActive(m_Rect.normalizedPosition.x <= 0.99f);
		m_LeftGradient.SetActive(m_Rect.normalizedPosition.x >= 0.01f);
	}

	public void Scrolled()
	{
		m_RightGradient.SetActive(m_Rect.normalizedPosition.x <= 0.99f);
		m_LeftGradient.SetActive(m_Rect.normalizedPosition.x >= 0.01f);
	}

}
