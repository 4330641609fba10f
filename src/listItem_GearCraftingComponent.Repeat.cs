/*
 * Shows up to s_MAX_COMPONENTS crafting components of a gear upgrade package as icon and quantity
 * slots over two rows. The components are either the package's fragments, its essences or its
 * forge dust. Initialize fills slots in order, skipping zero quantities, and hides unused slots,
 * while InitializeForgeDust fills only the first slot. Resolved items are collected in
 * m_CraftingItems, which OnClick reads to open a tooltip.
 */
using UnityEngine;

public partial class listItem_GearCraftingComponent : MonoBehaviour
{
    public void Initialize(GearUpgradePackage package, bool isFragments)
    {
        // The row starts hidden and is activated only once a component's item resolves, so it
        // stays hidden if every lookup fails even though its slots were filled.
        gameObject.SetActive(false);
        m_CraftingItems.Clear();
        m_FirstRow.SetActive(false);
        m_SecondRow.SetActive(false);

        int index = 0;
        if (isFragments && package.fragments != null)
        {
            foreach (GearUpgradePackage.UpgradeComponent component in package.fragments)
            {
                if (index >= s_MAX_COMPONENTS)
                {
                    break;
                }

                // Zero or negative quantities are skipped without using a slot.
                if (component.quantity > 0)
                {
                    GSItem item = GSItem.ByNameId(component.itemID);
                    if (item == null)
                    {
                        // component.itemID is tried as a name id first, then as an item ID.
                        item = GSItem.ByID(component.itemID);
                    }

                    if (item != null)
                    {
                        m_Icons[index].SetSprite(item.img, false);
                        // Unresolved items are not added to m_CraftingItems, so its positions can
                        // drift from the slot indices that OnClick uses.
                        m_CraftingItems.Add(item);
                        gameObject.SetActive(true);
                    }
                    m_Quantities[index].text = component.quantity.ToString();
                    m_Components[index].gameObject.SetActive(true);
                    index++;
                }
            }
        }
        else if (!isFragments && package.essences != null)
        {
            foreach (GearUpgradePackage.UpgradeComponent component in package.essences)
            {
                if (index >= s_MAX_COMPONENTS)
                {
                    break;
                }

                if (component.quantity > 0)
                {
                    GSItem item = GSItem.ByNameId(component.itemID);
                    if (item == null)
                    {
                        item = GSItem.ByID(component.itemID);
                    }

                    if (item != null)
                    {
                        m_Icons[index].SetSprite(item.img, false);
                        m_CraftingItems.Add(item);
                        gameObject.SetActive(true);
                    }
                    m_Quantities[index].text = component.quantity.ToString();
                    m_Components[index].gameObject.SetActive(true);
                    index++;
                }
            }
        }

        if (index > 0)
        {
            m_FirstRow.SetActive(true);
        }

        // The second row turns on once six or more slots are used.
        if (index > 5)
        {
            m_SecondRow.SetActive(true);
        }

        // Slots after the last filled one are hidden, so entries from an earlier call do not stay
        // visible.
        for ( ; index < s_MAX_COMPONENTS; index++)
        {
            m_Components[index].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Forge dust uses slot 0 only, and unlike Initialize it activates the row even when the item
    /// cannot be found.
    /// </summary>
    public void InitializeForgeDust(GearUpgradePackage package)
    {
        string forgeDustItemId    = GSProperties.ByIdAsString("forge dust itemID");
        GSItem item               = GSItem.ByID(forgeDustItemId);
        m_CraftingItems.Clear();
        if (item != null)
        {
            m_Icons[0].SetSprite(item.img, false);
            m_CraftingItems.Add(item);
        }
        m_Quantities[0].text = package.forgeDustQuantity.ToString();
        m_Components[0].gameObject.SetActive(true);
        gameObject.SetActive(true);
        m_FirstRow.SetActive(true);
        m_SecondRow.SetActive(false);

        for (int index = 1; index < s_MAX_COMPONENTS; index++) 
        {
            m_Components[index].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// index must be below m_CraftingItems.Count.
    /// </summary>
    public void OnClick(int index)
    {
        if (m_CraftingItems[index] != null)
        {
            GSTooltip tooltip = new GSTooltip();
            tooltip.localizedHeaderText     = m_CraftingItems[index].localizedDisplayName;
            tooltip.localizedInfoText       = m_CraftingItems[index].localizedDisplayDescription;
            tooltip.image                   = m_CraftingItems[index].img;

            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
            Tooltip.Get().OpenTooltip(tooltip);
        }
    }

    private static readonly int s_MAX_COMPONENTS = 10;
}
