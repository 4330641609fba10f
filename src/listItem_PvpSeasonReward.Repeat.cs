/*
 * Builds a season reward row from a GSBigTournamentWeekReward: banner color, localized rank text
 * filled with rankMin, an optional FX object, then a display for the reward item. Packs and
 * multipurpose items are flattened into quantity-chance entries, and only the first entry is
 * shown. Each SetupAs method enables one of three visuals (portrait, item image or pet image) and
 * hides the other two. Heroes and hero pieces keep the row button clickable so it opens the hero
 * info menu for m_Character. Pets and plain items get a tooltip and a disabled button.
 */
using System;
using System.Linq;
using DB;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_PvpSeasonReward : MonoBehaviour
{
    public void Setup(GSBigTournamentWeekReward reward)
    {
        m_RewardData = reward;

        //Set button listener
        m_Button.onClick.AddListener(OnButtonClicked);
        // The click listener is added on each Setup call, and earlier listeners are kept.
        m_RankBannerImage.color = m_RewardData.GetBannerColor();
        m_RankBannerText.text = LocUtil.Localize(m_RewardData.rankText, m_RewardData.rankMin);
        m_FX.SetActive(m_RewardData.UseFX);

        // itemToCheck is read without a null check, so the reward's itemID must resolve in ItemDB.
        var itemToCheck = ItemDB.GetItem(m_RewardData.itemID);
        switch ((ItemCategory)itemToCheck.category)
        {
            case ItemCategory.Pack:
                var itemsToCheckPack = DB.CraftingDB.FlattenItemQC(itemToCheck.ID);
                // A pack that flattens to 3 entries logs a warning and shows only entry 0. A pack
                // that flattens to zero entries leaves the visuals unchanged.
                if (itemsToCheckPack.Count > 1)
                {
                    Debug.LogWarningFormat("Received {0} items in item pack {1}, only 1 is supported", itemsToCheckPack.Count, itemToCheck.ID);
                }
                if (itemsToCheckPack.Count > 0)
                {
                    SetupWithQuantityChanceItem(itemsToCheckPack[0]);
                }
                break;
            case ItemCategory.MultipurposeItem:
                var itemToCheckMulti = DB.CraftingDB.FlattenMultipurposeQC(itemToCheck.id);
                if (itemToCheckMulti.Count > 1)
                {
                    Debug.LogWarningFormat("Received {0} items in item pack {1}, only 1 is supported", itemToCheckMulti.Count, itemToCheck.id);
                }
                if (itemToCheckMulti.Count > 0)
                {
                    SetupWithQuantityChanceItem(itemToCheckMulti[0]);
                }
                break;
            case ItemCategory.SpiritPet:
                SetupAsPet(itemToCheck);
                break;
            case ItemCategory.Unit:
                SetupAsHero(itemToCheck);
                break;
            default:
                // A plain item passes 1 as both bounds, so it shows "x1".
                SetupAsItem(itemToCheck, 1, 1);
                break;

        }

    }

    /// <summary>
    /// Only hero pieces and generic items use the entry's min and max quantities. Pets and heroes
    /// always show "x1".
    /// </summary>
    private void SetupWithQuantityChanceItem(DB.CraftingDB.QuantityChanceItem quantityChanceItem)
    {
        switch ((ItemCategory)quantityChanceItem.item.category)
        {
            case ItemCategory.SpiritPet:
                SetupAsPet(quantityChanceItem.item);
                break;
            case ItemCategory.UnitPiece:
                SetupAsHeroPiece(quantityChanceItem.item, quantityChanceItem.minQuantity, quantityChanceItem.maxQuantity);
                break;
            case ItemCategory.Unit:
                SetupAsHero(quantityChanceItem.item);
                break;
            default:
                SetupAsItem(quantityChanceItem.item, quantityChanceItem.minQuantity, quantityChanceItem.maxQuantity);
                break;
        }
    }

    private void SetupAsHero(GSItem item)
    {
        m_Item = item;

        m_PetImage.gameObject.SetActive(false);
        m_ItemImage.gameObject.SetActive(false);
        m_CharacterPortrait.gameObject.SetActive(true);

        var itemAttributes = ItemDB.GetItemAttributes(m_Item.ID);
        // The class ID comes from val1 of the first item attribute. The result is kept in
        // m_Character for OnButtonClicked.
        m_Character = GSCharacter.ByClassID(itemAttributes.FirstOrDefault().val1);
        m_CharacterPortrait.InitializeStaticCharacter(m_Character);

        m_QuantityText.text = "x1";

        // The tooltip is made non-interactive and the button enabled, so a tap opens the hero menu
        // instead of a tooltip.
        m_Tooltip.m_Interactable = false;
        m_Button.interactable = true;
    }

    private void SetupAsHeroPiece(GSItem item, int minQuantity, int maxQuantity)
    {
        m_Item = item;

        m_CharacterPortrait.gameObject.SetActive(false);
        m_PetImage.gameObject.SetActive(false);
        m_ItemImage.gameObject.SetActive(true);

        m_ItemImage.SetSprite(m_Item.img, false);

        var itemAttributes = ItemDB.GetItemAttributes(m_Item.ID);
        // A hero piece also resolves a character from its attributes, so clicking it can open the
        // hero menu in piece mode.
        m_Character = GSCharacter.ByClassID(itemAttributes.FirstOrDefault().val1);

        // Equal bounds such as (4, 4) show "x4". Differing bounds such as (2, 6) show "2-6".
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

    private void SetupAsPet(GSItem item)
    {
        m_Item = item;

        m_CharacterPortrait.gameObject.SetActive(false);
        m_ItemImage.gameObject.SetActive(false);
        m_PetImage.gameObject.SetActive(true);

        var pet = GSPet.ByItemID(m_Item.ID);
        m_PetImage.SetSprite(pet.image, false);

        m_QuantityText.text = "x1";
        // The tooltip pairs the pet's name and image with the item's description. The button is
        // then disabled, so only the tooltip responds.
        m_Tooltip.SetCustomTooltipWithImage(pet.localizedName, m_Item.localizedDisplayDescription, pet.image);
        m_Button.interactable = false;
    }

    private void SetupAsItem(GSItem item, int minQuantity, int maxQuantity)
    {
        m_Item = item;

        m_CharacterPortrait.gameObject.SetActive(false);
        m_PetImage.gameObject.SetActive(false);
        m_ItemImage.gameObject.SetActive(true);

        m_ItemImage.SetSprite(m_Item.img, false);

        if (minQuantity == maxQuantity)
        {
            m_QuantityText.text = string.Format("x{0}", minQuantity);
        }
        else
        {
            m_QuantityText.text = string.Format("{0}-{1}", minQuantity, maxQuantity);
        }

        // Key-tooltip categories are built from the item ID. Other categories get a plain image
        // tooltip.
        if (TooltipButton.RequiresCustomKeyTooltip(item.category))
        {
            m_Tooltip.SetCustomTooltipForKey(item.ID , item.localizedDisplayName, item.localizedDisplayDescription, item.img, null);
        }
        else
        {
            m_Tooltip.SetCustomTooltipWithImage(m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img);
        }

        m_Button.interactable = false;
    }

    /// <summary>
    /// Acts on m_Item from the latest setup call. Pets and plain items disable the button, so in
    /// practice only heroes and hero pieces reach this.
    /// </summary>
    private void OnButtonClicked()
    {
        // SetupAsHero is called for Unit items, so Unit opens the hero menu here.
        if (m_Item.category == (int)ItemCategory.Unit)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, menu => 
            {
                menu.SetupFromStatic(m_Character, false);
            });
        }
        else if (m_Item.category == (int)ItemCategory.UnitPiece)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, menu =>
            {
                // true opens the menu in hero piece mode. Whole Unit rewards pass false.
                menu.SetupFromStatic(m_Character, true);
            });
        }
    }
}
