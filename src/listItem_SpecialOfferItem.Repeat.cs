/*
 * Builds special-offer reward list items from item data and picks a display by the item's
 * category. InstantiateAsItem sends each category to InstantiateAsGeneric, InstantiateAsHeroPiece,
 * InstantiateAsEnergy or InstantiateAsHero. Each of these makes a fresh copy of the bundled prefab
 * through the private Instantiate and then sets it up. InstantiateAsGeneric stores the item before
 * calling SetupStoreItemDisplay, which needs both the item and the store entry to show a banner.
 * InstantiateAsHero switches to a hero-piece display when the current user already owns that
 * character.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using DB;

public partial class listItem_SpecialOfferItem : listItem_HorizontalReward
{

    /// <summary>
    /// Categories not listed here fall to the default branch, which gives the same generic display
    /// as the first group of cases. max is shown only when it is positive and above quantity, and
    /// storeItem only affects generic displays.
    /// </summary>
    public static listItem_SpecialOfferItem InstantiateAsItem(GSItem item, int quantity = 1, int max = -1, GSStoreItems storeItem = null)
    {
        switch (item.category)
        {

            case ItemDB.CATEGORY_SPELLBOOK:
            case ItemDB.CATEGORY_SPELLBOOK_PIECE:
            case ItemDB.CATEGORY_ITEM_PACK:
            case PurchaseableDialogPage.CATEGORY_CRAFTABLE:
            case SpecialOfferDB.CATEGORY_ASSET_BATTLE_PASS:
            case ItemDB.CATEGORY_MASTERY_STAR:
            case PurchaseableDialogPage.CATEGORY_GUARANTEED:
            // A null image path becomes an empty sprite name rather than null.
            return InstantiateAsGeneric(item.img == null ? string.Empty : item.img, quantity, item, max, storeItem);
            case ItemDB.CATEGORY_CURRENCY:
                // Currency ignores the quantity passed in and uses the amount looked up from the
                // item ID.
                return InstantiateAsGeneric(ItemDB.CurrencySpritePath(item.ID), ItemDB.CurrencyAmount(item.ID), item, max, storeItem);
            case ItemDB.CATEGORY_PIECE:
                // The character is found through the class that the rank-up piece belongs to.
                // Piece displays get no store entry, so they never show a banner.
                return InstantiateAsHeroPiece(GSCharacter.ByClassID(DB.ClassDB.GetRankupItemClass(item.ID)), quantity);
            case ItemDB.CATEGORY_BATTERY:
                return InstantiateAsEnergy(item);
            case PurchaseableDialogPage.CATEGORY_TOWER_BATTERY:
                return InstantiateAsGeneric(item.img == null ? string.Empty : item.img, quantity, item, max, storeItem);
            case ItemDB.SPECIAL_OFFER:
            {
                // The item is built as a generic display, and then its tooltip lists the possible
                // rewards of the guild gift that matches the item's name_id.
                listItem_SpecialOfferItem entity = InstantiateAsGeneric(item.img == null ? string.Empty : item.img, quantity, item, max, storeItem);
                GSGuildGifts gift = GSGuildGifts.ByNameId(item.name_id);
                entity.m_Tooltip.SetChanceTooltip("TXT_UI_Generic_Reward_Possible", gift.reward_item_id);
                return entity;
            }
            case ItemDB.CATEGORY_REVIVE:
                // The character's class ID is read from val1 of the item's first attribute record.
                return InstantiateAsHero(GSCharacter.ByClassID(DB.ItemDB.GetItemAttributes(item.ID).FirstOrDefault().val1), quantity, item);
            default:
                return InstantiateAsGeneric(item.img == null ? string.Empty : item.img, quantity, item, max, storeItem);
        }
    }

    public static listItem_SpecialOfferItem InstantiateAsGeneric(string spriteName, int quantity, GSItem item, int max = -1, GSStoreItems storeItem = null)
    {
        listItem_SpecialOfferItem entity = Instantiate();
        entity.m_Item = item;
        entity.SetupAsGeneric(spriteName, quantity);
        // For example, quantity 2 with max 5 gives "x2 - x5". Quantity 2 with max 2, or with the
        // default max of -1, gives just "x2".
        entity.quantityText.text = "x" + quantity + (max > 0 && max > quantity ? " - x" + max : string.Empty);
        // A zero or negative quantity clears the text and overrides the line above.
        if (quantity <= 0) { entity.quantityText.text = string.Empty; }
        entity.SetupStoreItemDisplay(storeItem);
        return entity;
    }

    public static listItem_SpecialOfferItem InstantiateAsEnergy(GSItem item)
    {
        // Falls back to 1 energy when the item has no attribute records.
        int amount = 1;
        GSItemAttributes itemAttribute = DB.ItemDB.GetItemAttributes(item.ID).FirstOrDefault();
        if (itemAttribute != null)
        {
            amount = itemAttribute.val1;
        }

        return InstantiateAsGeneric("UI_Eco_Energy", amount, item);
    }

    public static listItem_SpecialOfferItem InstantiateAsHeroPiece(GSCharacter staticCharacter, int quantity)
    {
        listItem_SpecialOfferItem entity = Instantiate();
        // Passing null hides the banner, and m_Item is never set on this path.
        entity.SetupStoreItemDisplay(null);
        entity.SetupAsHeroPiece(staticCharacter, quantity);
        return entity;
    }

    public static listItem_SpecialOfferItem InstantiateAsHero(GSCharacter staticCharacter, int quantity, GSItem aItem = null)
    {
        // If the user already owns this hero, the offer is shown as hero pieces instead of the
        // hero.
        if (BlitzHelper.currentUser.GetUnitByClassID(staticCharacter.classID) != null)
        {
            string summonKeyID = null;
            int pieceCount = 0;

            if (aItem != null)
            {
                List<GSItemAttributes> attributeList = DB.ItemDB.GetItemAttributes(aItem.ID);
                // When several attributes carry a non-empty stringValA, the last one wins as the
                // summon key.
                foreach (GSItemAttributes gsItemAttribute in attributeList)
                {
                    if (!string.IsNullOrEmpty(gsItemAttribute.stringValA))
                    {
                        summonKeyID = gsItemAttribute.stringValA;
                    }
                }
            }

            if (!string.IsNullOrEmpty(summonKeyID))
            {
                GSSummonKey summonKey = GSSummonKey.ByID(summonKeyID);
                GSSummonGroup summonGroup = GSSummonGroup.BySummonGroupID(summonKey.summonGroupID);
                // The piece count is the summon group's minimum. With no summon key it stays 0,
                // and the quantity passed in is not used.
                pieceCount = summonGroup.heroPiecesMin;
            }

            return InstantiateAsHeroPiece(staticCharacter, pieceCount);
        }
        else
        {
            listItem_SpecialOfferItem entity = Instantiate();
            entity.SetupAsHero(staticCharacter, quantity);
            entity.quantityText.text = "x" + quantity;
            if (quantity <= 0) { entity.quantityText.text = string.Empty; }
            // The item background is hidden only for the whole-hero display.
            entity.itemBG.SetActive(false);
            entity.SetupStoreItemDisplay(null);
            return entity;
        }
    }

    private static listItem_SpecialOfferItem Instantiate()
    {
        // Every call loads the prefab asset and creates a new instance. The caller must parent the
        // returned object and destroy it later.
        GameObject go = GameObject.Instantiate(DMBundleUtil.LoadAsset<GameObject>("listitem_SpecialOfferItem"));
        return go.GetComponent<listItem_SpecialOfferItem>();
    }

    private void SetupStoreItemDisplay(GSStoreItems storeItem)
    {
        // The banner is hidden whenever the store entry or the item is missing. The null checks on
        // the banner fields let a prefab leave them out.
        if (storeItem == null || m_Item == null)
        {
            if (m_BannerContainer != null)
            {
                m_BannerContainer.SetActive(false);
            }

            return;
        }

        GSStoreItemDisplay display = GSStoreItemDisplay.ByStoreItemAndItemID(storeItem.ID, m_Item.ID);
        if (display == null)
        {
            if (m_BannerContainer != null)
            {
                m_BannerContainer.SetActive(false);
            }

            return;
        }

        // A display record exists here, but nothing can be shown without a banner container.
        if (m_BannerContainer == null) { return; }

        m_BannerContainer.SetActive(true);

        if (m_BannerImage != null)
        {
            m_BannerImage.color = display.BannerColor;
        }

        if (m_BannerText != null)
        {
            m_BannerText.text = display.LocalizedBannerText;
        }
    }
}
