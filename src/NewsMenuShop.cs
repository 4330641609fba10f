/*
 * Shop-sale news panel. On initialize it shows a countdown to the sale's end and fills up to three
 * item slots in order with each item's image. An item with its own img uses that image; otherwise
 * the image is derived from its category (unit, unit piece or currency). The event schedule ID is
 * kept so the shop button can trigger that schedule's badge action and close the mail menu.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public class NewsMenuShop : NewsMenuContent
{
    // Serialized variables
    [SerializeField] private Text m_TimerTitle = null;
    [SerializeField] private Text m_TimeText = null;
    [SerializeField] private Button m_ShopButton = null;
    /// <summary>
    /// Slots 0 to 2 pair with shopPackItemID0 to shopPackItemID2.
    /// </summary>
    [SerializeField] private List<SpriteSwapper> m_Contents = null;

    // Unserialized variables
    private string m_ScheduleID = null;
    
    protected override void OnInitialize(News content)
    {
        if (content == null)
        {
            return;
        }
        
        m_TimerTitle.text = LocUtil.Localize("TXT_UI_Shop_Sale_Ending_Countdown");
        // Remaining seconds are endTime minus the current DB timestamp. For example, 90061 seconds
        // left is one day, one hour, one minute and one second, formatted with letters.
        m_TimeText.text = TimeStringConverter.SecToString((int)(content.endTime - DBTimeHelper.GetCurrentDBTimestamp()), TimeStringConverter.timeFormat.dayHourMinSec_Letters);

        // A null ID leaves that slot as it was. An ID with no matching item hides the slot in
        // PopulateShopContent.
        if (content.shopPackItemID0 != null)
        {
            PopulateShopContent(m_Contents[0], content.shopPackItemID0);
        }

        if (content.shopPackItemID1 != null)
        {
            PopulateShopContent(m_Contents[1], content.shopPackItemID1);
        }

        if (content.shopPackItemID2 != null)
        {
            PopulateShopContent(m_Contents[2], content.shopPackItemID2);
        }

        // Stored for OnShopButtonClicked. Until an item is initialized it stays null, and the
        // button then does nothing.
        m_ScheduleID = content.EventScheduleID;
        
        gameObject.SetActive(true);
    }

    private void PopulateShopContent(SpriteSwapper spriteSwapper, string itemID)
    {
        GSItem item = GSItem.ByNameId(itemID);

        if (item == null)
        {
            Debug.Log($"Failed to find GSItem for id: {itemID}");
            spriteSwapper.gameObject.SetActive(false);
            return;
        }

        // The item's own image takes priority over any category-derived one.
        if (item.img != null)
        {
            spriteSwapper.SetSprite(item.img, false);
        }
        else
        {
            switch (item.category)
            {
                // For a unit, val1 of the item's first attribute is used as the character class
                // ID.
                case (int)ItemCategory.Unit:
                    GSCharacter character = GSCharacter.ByClassID(
                        DB.ItemDB.GetItemAttributes(item.ID).FirstOrDefault().val1
                    );
            
                    if (character != null)
                    {
                        spriteSwapper.SetSprite(character.image, false);
                    }

                    break;
                // For a piece, the image is that of the class the item ranks up.
                case (int)ItemCategory.UnitPiece:
                    GSCharacter rankupCharacter = GSCharacter.ByClassID(
                        DB.ClassDB.GetRankupItemClass(item.ID)
                    );
            
                    if (rankupCharacter != null)
                    {
                        spriteSwapper.SetSprite(rankupCharacter.image, false);
                    }
                    break;
                case (int)ItemCategory.Currency:
                    spriteSwapper.SetSprite(DB.ItemDB.CurrencySpritePath(item.ID), false);
                    break;
                // Other categories leave the slot's current sprite unchanged.
                default:
                    break;
            }
        }
    }

    public void OnShopButtonClicked()
    {
        if (string.IsNullOrEmpty(m_ScheduleID))
        {
            return;
        }
        
        //go to the shop
        var schedule = GSSchedule.ByScheduleItemID(m_ScheduleID);

        if (schedule != null)
        {
            // Triggers the schedule's badge action and then closes the mail menu; if no schedule
            // is found, neither happens.
            GSSchedule.GetSchedulable(schedule).BadgeClicked();

            //Close the mail menu
            VillageManager.TryGetMenu<menu_Mail>().CloseMenu();
        }
    }

}
