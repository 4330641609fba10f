/*
 * Shows a sale with a countdown and up to three item slots, each drawn by PopulateShopContent from
 * an item id. The timer is computed once, at initialization. The stored schedule id drives
 * OnShopButtonClicked, which triggers that schedule's badge action and closes the mail menu.
 */
using System.Linq;
using DB;
using UnityEngine;

public partial class NewsMenuShop : NewsMenuContent
{
	protected override void OnInitialize(ServerObjects.News content)
	{
		if (content != null)
		{
			m_TimerTitle.text = LocUtil.Localize("TXT_UI_Shop_Sale_Ending_Countdown");
			m_TimeText.text = TimeStringConverter.SecToString((int)content.endTime - (int)DBTimeHelper.GetCurrentDBTimestamp(), TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			// A null id leaves its slot as it was.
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
			m_ScheduleID = content.EventScheduleID;
			base.gameObject.SetActive(true);
		}
	}

	private void PopulateShopContent(SpriteSwapper spriteSwapper, string itemID)
	{
		// Unknown items hide their slot, and items with their own image use it. Otherwise the
		// category picks the art source.
		GSItem gSItem = GSItem.ByNameId(itemID);
		if (gSItem == null)
		{
			Debug.Log(string.Format("Failed to find GSItem for id: {0}", itemID), null);
			spriteSwapper.gameObject.SetActive(false);
			return;
		}
		if (gSItem.img != null)
		{
			spriteSwapper.SetSprite(gSItem.img, false);
			return;
		}
		switch (gSItem.category)
		{
		case 11:
		{
			GSCharacter gSCharacter;
			// Category 11 uses the image of the character whose class ClassDB.GetRankupItemClass
			// returns for the item.
			if ((gSCharacter = GSCharacter.ByClassID(ClassDB.GetRankupItemClass(gSItem.ID))) != null)
			{
				spriteSwapper.SetSprite(gSCharacter.image, false);
			}
			break;
		}
		case 10:
			spriteSwapper.SetSprite(ItemDB.CurrencySpritePath(gSItem.ID, false), false);
			break;
		case 3:
		{
			GSCharacter gSCharacter;
			// Category 3 uses the character whose class id is val1 of the item's first attribute.
			if ((gSCharacter = GSCharacter.ByClassID(ItemDB.GetItemAttributes(gSItem.ID).FirstOrDefault().val1)) != null)
			{
				spriteSwapper.SetSprite(gSCharacter.image, false);
			}
			break;
		}
		// These categories, like any category not listed, leave the slot's sprite unchanged.
		case 4:
		case 9:
		case 12:
		case 13:
		case 14:
		case 15:
		case 16:
		case 17:
		case 18:
		case 24:
			break;
		}
	}

	public void OnShopButtonClicked()
	{
		if (!string.IsNullOrEmpty(m_ScheduleID))
		{
			GSSchedule gSSchedule = GSSchedule.ByScheduleItemID(m_ScheduleID);
			if (gSSchedule != null)
			{
				GSSchedule.GetSchedulable(gSSchedule).BadgeClicked();
				VillageManager.TryGetMenu<menu_Mail>().CloseMenu();
			}
		}
	}
}
