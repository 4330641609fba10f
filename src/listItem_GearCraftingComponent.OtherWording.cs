/*
 * Fills a row of up to ten component slots, each an icon and a quantity, from an upgrade package.
 * Initialize lists either the package's fragments or its essences, and InitializeForgeDust shows a
 * single forge-dust slot. Each resolved item is appended to m_CraftingItems so OnClick can show a
 * tooltip for the tapped index. Used slots fill from index 0 upward, and the rest are hidden.
 */
using UnityEngine;

public partial class listItem_GearCraftingComponent : MonoBehaviour
{
	public void Initialize(GearUpgradePackage package, bool isFragments)
	{
		// The element starts hidden and is shown again only once an item resolves. A package that
		// is empty, or whose entries all fail to resolve, leaves the whole element hidden.
		base.gameObject.SetActive(false);
		this.m_CraftingItems.Clear();
		this.m_FirstRow.SetActive(false);
		this.m_SecondRow.SetActive(false);
		int count = 0;
		if (isFragments && package.fragments != null)
		{
			foreach (GearUpgradePackage.UpgradeComponent fragmentComponent in package.fragments)
			{
				// Entries with zero or negative quantity are skipped without using a slot, and
				// anything past the tenth slot is dropped.
				if (count < listItem_GearCraftingComponent.s_MAX_COMPONENTS && fragmentComponent.quantity > 0)
				{
					// Looks up by name id first, then falls back to treating the same string as an
					// item ID.
					GSItem fragmentItem = GSItem.ByNameId(fragmentComponent.itemID);
					if (fragmentItem == null) {
						fragmentItem = GSStaticData<GSItem>.ByID(fragmentComponent.itemID);
					}
					if (fragmentItem != null)
					{
						this.m_Icons[count].SetSprite(fragmentItem.img, false);
						// m_CraftingItems gets an entry only for resolved items, so after a
						// missing item OnClick's index no longer matches the icon position.
						this.m_CraftingItems.Add(fragmentItem);
						base.gameObject.SetActive(true);
					}
					// The quantity and slot are shown even if the item didn't resolve, in which
					// case the slot keeps its previous icon.
					this.m_Quantities[count].text = fragmentComponent.quantity.ToString();
					this.m_Components[count].gameObject.SetActive(true);
					count++;
				}
			}
		}
		else if (!isFragments && package.essences != null)
		{
			foreach (GearUpgradePackage.UpgradeComponent essenceComponent in package.essences)
			{
				if (count < listItem_GearCraftingComponent.s_MAX_COMPONENTS && essenceComponent.quantity > 0)
				{
					GSItem essenceItem = GSItem.ByNameId(essenceComponent.itemID);
					if (essenceItem == null) {
						essenceItem = GSStaticData<GSItem>.ByID(essenceComponent.itemID);
					}
					if (essenceItem != null)
					{
						this.m_Icons[count].SetSprite(essenceItem.img, false);
						this.m_CraftingItems.Add(essenceItem);
						base.gameObject.SetActive(true);
					}
					this.m_Quantities[count].text = essenceComponent.quantity.ToString();
					this.m_Components[count].gameObject.SetActive(true);
					count++;
				}
			}
		}
		if (count > 0)
		{
			this.m_FirstRow.SetActive(true);
		}
		// Five or fewer used slots turn on only the first row; six or more also turn on the
		// second.
		if (count > 5)
		{
			this.m_SecondRow.SetActive(true);
		}
		// Hides every slot from count up to the last, so slots filled by an earlier call don't
		// stay visible.
		while (count < listItem_GearCraftingComponent.s_MAX_COMPONENTS)
		{
			this.m_Components[count].gameObject.SetActive(false);
			count++;
		}
	}

	public void InitializeForgeDust(GearUpgradePackage package)
	{
		string id = GSProperties.ByIdAsString("forge dust itemID");
		GSItem forgeDustItem = GSStaticData<GSItem>.ByID(id);
		this.m_CraftingItems.Clear();
		if (forgeDustItem != null)
		{
			this.m_Icons[0].SetSprite(forgeDustItem.img, false);
			this.m_CraftingItems.Add(forgeDustItem);
		}
		// Slot 0 and the element are shown even if the forge dust item isn't found, and
		// m_CraftingItems then stays empty.
		this.m_Quantities[0].text = package.forgeDustQuantity.ToString();
		this.m_Components[0].gameObject.SetActive(true);
		base.gameObject.SetActive(true);
		this.m_FirstRow.SetActive(true);
		this.m_SecondRow.SetActive(false);
		for (int i = 1; i < listItem_GearCraftingComponent.s_MAX_COMPONENTS; i++)
		{
			this.m_Components[i].gameObject.SetActive(false);
		}
	}

	public void OnClick(int index)
	{
		// index must be below m_CraftingItems.Count, since the List indexer throws otherwise.
		if (this.m_CraftingItems[index] != null)
		{
			GSTooltip tooltip = new GSTooltip
			{
				localizedHeaderText = this.m_CraftingItems[index].localizedDisplayName,
				localizedInfoText = this.m_CraftingItems[index].localizedDisplayDescription,
				image = this.m_CraftingItems[index].img
			};
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
			Tooltip.Get().OpenTooltip(tooltip);
		}
	}

	/// <summary>
	/// Number of slots the m_Icons, m_Quantities and m_Components arrays are indexed over; each
	/// array must hold at least this many.
	/// </summary>
	private static int s_MAX_COMPONENTS = 10;
}
