/*
 * Shows the crafting components of a gear upgrade package as up to ten icon slots with quantities,
 * laid out in two rows. Initialize fills the slots from the package's fragments or essences, while
 * InitializeForgeDust shows a single forge dust slot. Both record the resolved item definitions in
 * m_CraftingItems, which OnClick reads to open a tooltip.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class listItem_GearCraftingComponent : MonoBehaviour
{
    /// <summary>
    /// Upper limit on shown slots; the serialized arrays are expected to hold this many entries.
    /// </summary>
    [System.NonSerialized]
    private static readonly int s_MAX_COMPONENTS = 10;

    [SerializeField]
    private GameObject m_FirstRow;
    [SerializeField]
    private GameObject m_SecondRow;

    [SerializeField]
    private GameObject[] m_Components = new GameObject[s_MAX_COMPONENTS];
    [SerializeField]
    private SpriteSwapper[] m_Icons = new SpriteSwapper[s_MAX_COMPONENTS];
    [SerializeField]
    private Text[] m_Quantities = new Text[s_MAX_COMPONENTS];

    // Tooltip
    private List<GSItem> m_CraftingItems = new List<GSItem>();

    // Init
    public void Initialize(GearUpgradePackage package, bool isFragments)
    {
        // The row starts hidden and is shown only once a component's item definition resolves, so
        // a package with no resolvable items stays hidden.
        this.gameObject.SetActive(false);
        m_CraftingItems.Clear();

        m_FirstRow.SetActive(false);
        m_SecondRow.SetActive(false);

        // Counts filled slots; components with quantity 0 or past the tenth slot are skipped.
        int idx = 0;
        if (isFragments && package.fragments != null)
        {
            foreach (GearUpgradePackage.UpgradeComponent uc in package.fragments)
            {
                if (idx < s_MAX_COMPONENTS && uc.quantity > 0)
                {
                    // Looks up by name id first, then falls back to the item ID.
                    GSItem itemDef = GSItem.ByNameId(uc.itemID);
                    if (itemDef == null) itemDef = GSStaticData<GSItem>.ByID(uc.itemID);

                    if (itemDef != null)
                    {
                        m_Icons[idx].SetSprite(itemDef.img, false);
                        m_CraftingItems.Add(itemDef);

                        this.gameObject.SetActive(true);
                    }

                    // The quantity and slot are shown even when no item definition was found.
                    m_Quantities[idx].text = uc.quantity.ToString();

                    m_Components[idx].gameObject.SetActive(true);
                    idx++;
                }
            }
        }
        else if (!isFragments && package.essences != null)
        {
            foreach (GearUpgradePackage.UpgradeComponent uc in package.essences)
            {
                if (idx < s_MAX_COMPONENTS && uc.quantity > 0)
                {
                    GSItem itemDef = GSItem.ByNameId(uc.itemID);
                    if (itemDef == null) itemDef = GSStaticData<GSItem>.ByID(uc.itemID);

                    if (itemDef != null)
                    {
                        m_Icons[idx].SetSprite(itemDef.img, false);
                        m_CraftingItems.Add(itemDef);

                        this.gameObject.SetActive(true);
                    }

                    m_Quantities[idx].text = uc.quantity.ToString();

                    m_Components[idx].gameObject.SetActive(true);
                    idx++;
                }
            }
        }

        if (idx > 0)
        {
            m_FirstRow.SetActive(true);
        }

        // More than five filled slots also shows the second row, e.g. seven components show both
        // rows.
        if (idx > 5)
        {
            m_SecondRow.SetActive(true);
        }

        // Hides every slot left over from a previous fill, from idx up to the last.
        for (; idx < s_MAX_COMPONENTS; ++idx)
        {
            m_Components[idx].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Always shows the row with one slot holding the package's forge dust quantity, whether or not
    /// the item resolves.
    /// </summary>
    public void InitializeForgeDust(GearUpgradePackage package)
    {
        string forgeDustId = GSProperties.ByIdAsString("forge dust itemID");
        GSItem itemDef = GSStaticData<GSItem>.ByID(forgeDustId);
        m_CraftingItems.Clear();

        if (itemDef != null)
        {
            m_Icons[0].SetSprite(itemDef.img, false);
            m_CraftingItems.Add(itemDef);
        }

        m_Quantities[0].text = package.forgeDustQuantity.ToString();

        m_Components[0].gameObject.SetActive(true);
        this.gameObject.SetActive(true);

        m_FirstRow.SetActive(true);
        m_SecondRow.SetActive(false);

        for (int idx = 1; idx < s_MAX_COMPONENTS; ++idx)
        {
            m_Components[idx].gameObject.SetActive(false);
        }
    }

    public void OnClick(int index)
    {
        // Plays the select sound, then opens a tooltip that also carries the item's image.
        if (m_CraftingItems[index] != null)
        {
            GSTooltip tooltip = new GSTooltip()
            {
                localizedHeaderText = m_CraftingItems[index].localizedDisplayName,
                localizedInfoText = m_CraftingItems[index].localizedDisplayDescription,
                image               = m_CraftingItems[index].img

            };

            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
            Tooltip.Get().OpenTooltip(tooltip);
        }
    }
}
