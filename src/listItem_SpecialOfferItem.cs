/*
 * Builds special-offer reward list items and picks a layout from the item's category.
 * InstantiateAsItem dispatches to the generic, hero or hero-piece factory. Each factory clones the
 * bundled prefab through the private Instantiate and fills it with the base-class setup methods.
 * SetupStoreItemDisplay then shows or hides a banner whose colour and text come from the display
 * record matching the store item and this entry's m_Item. The banner appears only when the store
 * item, m_Item, that record and the banner container all exist.
 */
using UnityEngine;
using System.Linq;
using I2.Loc;
using UnityEngine.UI;
using System.Collections.Generic;


public class listItem_SpecialOfferItem : listItem_HorizontalReward
{
    [SerializeField] private GameObject m_BannerContainer;
    [SerializeField] private Image m_BannerImage;
    [SerializeField] private Text m_BannerText;

	public static listItem_SpecialOfferItem InstantiateAsItem( GSItem item , int quantity = 1 , int max = -1, GSStoreItems storeItem = null )
	{
		switch( item.category )
		{
		case (int)ItemCategory.Unit:
            // The first attribute's val1 is used as the class ID. max and storeItem are not passed
            // on, so hero entries always have their banner hidden.
            return InstantiateAsHero( GSCharacter.ByClassID(DB.ItemDB.GetItemAttributes(item.ID).FirstOrDefault().val1) , quantity , item );
		case (int)ItemCategory.Currency:
			// Currency ignores the quantity argument and takes both its sprite and its amount from
			// the item DB.
			return InstantiateAsGeneric( DB.ItemDB.CurrencySpritePath( item.ID ) , DB.ItemDB.CurrencyAmount( item.ID ) , item, max, storeItem );
		case (int)ItemCategory.Consumable:
            // select strikes
			return InstantiateAsGeneric( item.img ?? string.Empty, quantity , item, max, storeItem );
        case (int)ItemCategory.UnitPiece:
            // select hero
            return InstantiateAsHeroPiece( GSCharacter.ByClassID(DB.ClassDB.GetRankupItemClass(item.ID)), quantity);
        case (int)ItemCategory.GuildGift:
            // Glyph Craft
            var entry = InstantiateAsGeneric(item.img ?? string.Empty, quantity, item, max, storeItem);
            GSGuildGifts gift = GSGuildGifts.ByNameId(item.name_id);
            entry.m_Tooltip.SetChanceTooltip( "TXT_UI_Generic_Reward_Possible", gift.reward_item_id );
            return entry;
		}
        // Any other category falls back to a generic entry, with an empty sprite name when
        // item.img is null.
        return InstantiateAsGeneric(item.img ?? string.Empty, quantity , item, max, storeItem);
	}

    public static listItem_SpecialOfferItem InstantiateAsGeneric(string spriteName , int quantity , GSItem item, int max = -1, GSStoreItems storeItem = null )
    {
        listItem_SpecialOfferItem entry = Instantiate();
        // m_Item must be assigned before SetupStoreItemDisplay runs, because the banner lookup
        // reads m_Item.ID.
        entry.m_Item = item;
        entry.SetupAsGeneric( spriteName , quantity , -1 );
		// This overwrites the label set by SetupAsGeneric. With quantity 5 and max 10 it reads "x5
		// - x10"; with max -1 or max ≤ 5 it reads "x5".
		entry.quantityText.text = "x" + quantity + ( max > 0 && max > quantity ? " - x" + max : string.Empty );
		if( quantity <= 0 ) entry.quantityText.text = string.Empty;
        entry.SetupStoreItemDisplay(storeItem);
        return entry;
    }

	public static listItem_SpecialOfferItem InstantiateAsEnergy(GSItem item )
	{
		int quantity = 1;
        // Quantity defaults to 1 and takes the first attribute's val1 when one exists. No store
        // item is passed, so no banner is shown.
        GSItemAttributes itemAtt = DB.ItemDB.GetItemAttributes(item.ID).FirstOrDefault();
        if (itemAtt != null)
        {
            quantity = itemAtt.val1;
        }
		return InstantiateAsGeneric("UI_Eco_Energy", quantity, item );
	}

    public static listItem_SpecialOfferItem InstantiateAsHeroPiece(GSCharacter staticCharacter, int quantity)
    {
        listItem_SpecialOfferItem entry = Instantiate();
        entry.SetupStoreItemDisplay(null);
        entry.SetupAsHeroPiece(staticCharacter, quantity);
        return entry;
    }

	public static listItem_SpecialOfferItem InstantiateAsHero(GSCharacter staticCharacter, int quantity, GSItem aItem = null )
	{
        //if the user has the character just give them a piece
        if ( BlitzHelper.currentUser.GetUnitByClassID( staticCharacter.classID) != null)
        {
            // An already-owned class is shown as a hero piece instead. amount stays 0 unless a
            // summon key is found.
            string itemType = null;
            int amount = 0;
            if( aItem != null )
            {
                List< GSItemAttributes > list = DB.ItemDB.GetItemAttributes( aItem.ID );
                // Every attribute is scanned, and the last non-empty stringValA wins as the summon
                // key ID.
                for( int j = 0; j < list.Count; ++j )
                {
                    if( !string.IsNullOrEmpty( list[j].stringValA ) ) itemType = list[j].stringValA;
                }
            }

            // The piece count is the heroPiecesMin of the summon group behind that key.
            if( !string.IsNullOrEmpty( itemType ) ) amount = GSSummonGroup.BySummonGroupID( GSSummonKey.ByID( itemType ).summonGroupID ).heroPiecesMin;
            return InstantiateAsHeroPiece( staticCharacter, amount );
        }

		listItem_SpecialOfferItem entry = Instantiate();
		entry.SetupAsHero(staticCharacter, quantity);
		// An unowned hero shows e.g. "x1", and the label is cleared when quantity is 0 or less.
		entry.quantityText.text = "x" + quantity;
		if (quantity <= 0)
			entry.quantityText.text = string.Empty;
        entry.itemBG.SetActive(false);
        entry.SetupStoreItemDisplay(null);
		return entry;

    }

    private static listItem_SpecialOfferItem Instantiate()
    {
        // The prefab is loaded by name on every call. The call with a GameObject argument resolves
        // to Unity's Object.Instantiate, not this parameterless overload.
        GameObject clone = Instantiate(DMBundleUtil.LoadAsset<GameObject>("listitem_SpecialOfferItem"));
        return clone.GetComponent<listItem_SpecialOfferItem>();
    }

    private void SetupStoreItemDisplay(GSStoreItems storeItem)
    {
        if (storeItem == null || m_Item == null)
        {
            if (m_BannerContainer != null) m_BannerContainer.SetActive(false);
            return;
        }

        GSStoreItemDisplay storeItemDisplay = GSStoreItemDisplay.ByStoreItemAndItemID(storeItem.ID, m_Item.ID);
        if (storeItemDisplay == null)
        {
            if (m_BannerContainer != null) m_BannerContainer.SetActive(false);
            return;
        }
        
        // When a record exists but no container is wired, nothing else is touched. The image and
        // text are optional and are skipped when unset.
        if (m_BannerContainer == null) return;

        m_BannerContainer.SetActive(true);

        if (m_BannerImage != null)
        {
            m_BannerImage.color = storeItemDisplay.BannerColor;
        }

        if (m_BannerText != null)
        {
            m_BannerText.text = storeItemDisplay.LocalizedBannerText;
        }
    }

}
