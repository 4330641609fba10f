/*
 * Shows one PvP season reward as a list entry. Setup paints the rank banner, then sorts the reward
 * item by category into one of four display modes: hero portrait, hero piece, spirit pet or
 * generic item. Packs and multipurpose items are flattened first, and only their first entry is
 * displayed. Each mode records the shown item in m_Item, and hero and hero piece modes also set
 * m_Character; the click handler reads both later to open the hero info menu. Heroes and hero
 * pieces use the button, while pets and items disable it and rely on a tooltip.
 */
using Core;
using DB;
using I2.Loc;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_PvpSeasonReward : MonoBehaviour
{
    [SerializeField] private SimpleCharacterPortrait m_CharacterPortrait;
    [SerializeField] private SpriteSwapper m_PetImage;
    [SerializeField] private SpriteSwapper m_ItemImage;
    [SerializeField] private Text m_QuantityText;
    [SerializeField] private Image m_RankBannerImage;
    [SerializeField] private Text m_RankBannerText;
    [SerializeField] private GameObject m_FX;
    [SerializeField] private Button m_Button;
    [SerializeField] private TooltipButton m_Tooltip;

    /// <summary>
    /// Reward row passed to Setup; it supplies the banner color, rank label, FX flag and reward
    /// item ID.
    /// </summary>
    private GSBigTournamentWeekReward m_RewardData;
    /// <summary>
    /// Item actually displayed, which for packs is the first flattened entry rather than the pack
    /// itself; OnButtonClicked branches on its category.
    /// </summary>
    private GSItem m_Item;
    /// <summary>
    /// Character resolved for hero and hero piece rewards; the pet and item modes leave it
    /// unchanged.
    /// </summary>
    private GSCharacter m_Character;

    public void Setup(GSBigTournamentWeekReward reward)
    {
        m_RewardData = reward;
        m_Button.onClick.AddListener(OnButtonClicked);
        
        m_RankBannerImage.color = m_RewardData.GetBannerColor();
        // The rank label is a localization key formatted with rankMin as its argument.
        m_RankBannerText.text = LocUtil.Localize(m_RewardData.rankText, m_RewardData.rankMin);
        m_FX.SetActive(m_RewardData.UseFX);
        
        var itemData = ItemDB.GetItem(m_RewardData.itemID);
        // Category picks the display mode; any category not listed falls to the generic item view
        // with a fixed quantity of 1.
        switch ((ItemCategory) itemData.category)
        {
            case ItemCategory.Pack:
                // Only the first flattened entry is shown; if the list is empty, no display mode
                // runs and the visuals keep their previous state.
                var quantityChanceItems = CraftingDB.FlattenItemQC(itemData.ID);
                if (quantityChanceItems.Count > 1)
                    Debug.LogWarningFormat("Received {0} items in item pack {1}, only 1 is supported", quantityChanceItems.Count, itemData.ID);
                if (quantityChanceItems.Count > 0)
                    SetupWithQuantityChanceItem(quantityChanceItems[0]);
                break;
            case ItemCategory.MultipurposeItem:
                var quantityChanceMultipurposeItems = CraftingDB.FlattenMultipurposeQC(itemData.id);
                if (quantityChanceMultipurposeItems.Count > 1)
                    Debug.LogWarningFormat("Received {0} items in item pack {1}, only 1 is supported", quantityChanceMultipurposeItems.Count, itemData.id);
                if (quantityChanceMultipurposeItems.Count > 0)
                    SetupWithQuantityChanceItem(quantityChanceMultipurposeItems[0]);
                break;
            case ItemCategory.SpiritPet:
                SetupAsPet(itemData);
                break;
            case ItemCategory.Unit:
                SetupAsHero(itemData);
                break;
            default:
                SetupAsItem(itemData, 1, 1);
                break;
        }
    }

    /// <summary>
    /// Dispatches a flattened pack entry; unlike Setup it also recognizes hero pieces and passes on
    /// the entry's min and max quantity range.
    /// </summary>
    private void SetupWithQuantityChanceItem(CraftingDB.QuantityChanceItem quantityChanceItem)
    {
        switch ((ItemCategory) quantityChanceItem.item.category)
        {
            case ItemCategory.Unit: SetupAsHero(quantityChanceItem.item); break;
            case ItemCategory.SpiritPet: SetupAsPet(quantityChanceItem.item); break;
            case ItemCategory.UnitPiece: SetupAsHeroPiece(quantityChanceItem.item, quantityChanceItem.minQuantity,
                quantityChanceItem.maxQuantity); break;
            default: SetupAsItem(quantityChanceItem.item, quantityChanceItem.minQuantity,
                quantityChanceItem.maxQuantity); break;
        }
    }

    /// <summary>
    /// Shows only the portrait. The tooltip is switched off and the button enabled, so a tap opens
    /// the hero menu instead.
    /// </summary>
    private void SetupAsHero(GSItem item)
    {
        m_Item = item;
        
        m_PetImage.gameObject.SetActive(false);
        m_ItemImage.gameObject.SetActive(false);
        m_CharacterPortrait.gameObject.SetActive(true);

        // The class ID comes from val1 of the item's first attribute.
        m_Character = GSCharacter.ByClassID(DB.ItemDB.GetItemAttributes(m_Item.ID).FirstOrDefault().val1);
        m_CharacterPortrait.InitializeStaticCharacter(m_Character);
        m_QuantityText.text = "x1";

        m_Tooltip.m_Interactable = false;
        m_Button.interactable = true;
    }
    
    private void SetupAsHeroPiece(GSItem item, int minQuantity, int maxQuantity)
    {
        m_Item = item;
        
        m_CharacterPortrait.gameObject.SetActive(false);
        m_PetImage.gameObject.SetActive(false);
        m_ItemImage.gameObject.SetActive(true);
        m_ItemImage.SetSprite(m_Item.img);

        m_Character = GSCharacter.ByClassID(DB.ItemDB.GetItemAttributes(m_Item.ID).FirstOrDefault().val1);
        // Equal bounds show a single count, e.g. 5 and 5 give "x5"; otherwise a range is shown,
        // e.g. 2 and 4 give "2-4".
        if (minQuantity == maxQuantity)
        {
            m_QuantityText.text = string.Format("x{0}", minQuantity);
        }
        else
        {
            m_QuantityText.text = string.Format("{0}-{1}", minQuantity, maxQuantity);
        }

        m_Tooltip.m_Interactable = false;
        m_Button.interactable = true;
    }

    /// <summary>
    /// Pets are looked up by item ID for their image and name; they get a tooltip and keep the
    /// button disabled.
    /// </summary>
    private void SetupAsPet(GSItem item)
    {
        m_Item = item;
        
        m_CharacterPortrait.gameObject.SetActive(false);
        m_ItemImage.gameObject.SetActive(false);
        m_PetImage.gameObject.SetActive(true);

        var pet = GSPet.ByItemID(m_Item.ID);
        m_PetImage.SetSprite(pet.image);
        m_QuantityText.text = "x1";

        m_Tooltip.SetCustomTooltipWithImage(pet.localizedName, m_Item.localizedDisplayDescription, pet.image);
        m_Button.interactable = false;
    }

    private void SetupAsItem(GSItem item, int minQuantity, int maxQuantity)
    {
        m_Item = item;
        
        m_CharacterPortrait.gameObject.SetActive(false);
        m_PetImage.gameObject.SetActive(false);
        m_ItemImage.gameObject.SetActive(true);
        m_ItemImage.SetSprite(m_Item.img);

        if (minQuantity == maxQuantity)
        {
            m_QuantityText.text = string.Format("x{0}", minQuantity);
        }
        else
        {
            m_QuantityText.text = string.Format("{0}-{1}", minQuantity, maxQuantity);
        }

        // Some categories need the key-specific tooltip, which also receives the item ID.
        if (TooltipButton.RequiresCustomKeyTooltip(item.category))
        {
            m_Tooltip.SetCustomTooltipForKey(item.ID, item.localizedDisplayName, item.localizedDisplayDescription, item.img);
        }
        else
        {
            m_Tooltip.SetCustomTooltipWithImage(m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img);
        }
        
        m_Button.interactable = false;
    }

    /// <summary>
    /// Hero and hero piece rewards both open the hero info menu for m_Character; the second
    /// SetupFromStatic argument is false for a full hero and true for a piece. Any other category
    /// does nothing.
    /// </summary>
    private void OnButtonClicked()
    {
        if (m_Item.category == (int) ItemCategory.Unit)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
                {
                    menu.SetupFromStatic(m_Character, false);
                }
            );
        }
        else if(m_Item.category == (int) ItemCategory.UnitPiece)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
                {
                    menu.SetupFromStatic(m_Character, true);
                }
            );
        }
    }
}
