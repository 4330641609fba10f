using UnityEngine;
using UnityEngine.UI;

public interface ScrollBox2ListItem
{
		
}

public interface ScrollBox2ListItem<TItemData> : ScrollBox2ListItem
{
	void Setup(TItemData data);
}

public partial class listItem_Mail : MonoBehaviour, ScrollBox2ListItem<MailScrollBoxData>
{
	public void Setup (MailScrollBoxData data)
	{
		// Clear first, since list items are reused: a null data leaves the reward list empty and
		// the rest of the view unchanged.
		m_RewardScrollBox.Clear();
		m_MailData = data;
		if (m_MailData == null) return;
		m_MailItem = m_MailData.MailItem;
		AddAttachedItems();
		m_RewardPanel.SetActive(m_RewardScrollBox.GetCount() > 0);

		m_ButtonClose.gameObject.SetActive(true);
		m_TxtHead.text = m_MailItem.localizedHead;
		m_TxtBody.text = m_MailItem.localizedBody;
		// The read button is shown only for unread mail; it is set both ways since items are reused.
		m_ButtonRead.gameObject.SetActive(m_MailItem.readTS <= 0);
		m_DateText.gameObject.SetActive(false);
	}

	public RectTransform GetRectTransform()
    {
        return m_Background.GetComponent<RectTransform>();
    }

	public void ButtonReadPresed()
	{
		if (!m_MailItem.isMailEx)
		{
			// Plain mail is only marked read on the server; the reply is still shown as rewards
			// and the currency display refreshed.
			ServerManager.Instance.SendMSG_setMailRead(m_MailItem.userMailID, m_MailItem.mailID, delegate(ServerObjects.ServerObj_Response resp) {
				menu_ShowRewards.ShowRewards(resp, null);
				CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "shopItem");
			});
		}
		else
		{
			ServerManager.Instance.SendMSG_getMailRewards(m_MailItem.mailID, delegate(ServerObjects.ServerObj_Response resp) {
				// Reward popup only when the server reports success and something was actually
				// added; an empty or failed reply shows nothing.
				if (resp != null && resp.success && (resp.curAdded != null || resp.itemsAdded != null || resp.unitsAdded != null)) {
					menu_ShowRewards.ShowRewards(resp, null);
				}
			});
		}
		// Runs right after sending the request, without waiting for the server reply, so the list
		// shows the mail as read even if the request fails.
		VillageManager.Instance.GetMenu<menu_Mail>().MarkMailRead(m_MailItem.userMailID);
	}

	private void AddAttachedItems()
	{
		if (m_MailItem.items != null)
		{
			for (int i = 0; i < m_MailItem.items.Count; i++)
			{
				GSItem item = DB.ItemDB.GetItem(m_MailItem.items[i].itemID);
				// Category 11 items show as hero shards, category 3 as whole heroes, anything else
				// as a generic item.
				if (item.category == 11)
				{
					listItem_HeroPiece pieceItem = listItem_HeroPiece.Instantiate(GSCharacter.ByTokenID(item.ID), m_MailItem.items[i].quantity, true, false);
					m_RewardScrollBox.AddItem(pieceItem.transform as RectTransform);
				}
				else if (item.category == 3)
				{
					listItem_HorizontalReward hero = listItem_HorizontalReward.InstantiateAsHero(GSCharacter.ByID(item.name_id), m_MailItem.items[i].quantity, null);
					m_RewardScrollBox.AddItem(hero.transform as RectTransform);
				}
				else
				{
					listItem_GenericItem instance = listItem_GenericItem.InstantiateAsItem(item.ID, m_MailItem.items[i].quantity, true, false, 0);
					m_RewardScrollBox.AddItem(instance.transform as RectTransform);
				}
			}
			// Scale is applied only when the mail has an item list.
			m_RewardScrollBox.SetContentBoxScale(new Vector3(.8f, .8f, 1));
		}

		if (m_MailItem.currencies != null)
		{
			for (int ii = 0; ii < (int) LocalUser.CurrencyEnum.COUNT; ii++)
			{
				if (m_MailItem.currencies.ContainsKey(ii) && m_MailItem.currencies[ii] > 0)
				{
					// BlitzPoint currency is never listed even when attached.
					if (ii == (int)LocalUser.CurrencyEnum.BlitzPoint)
						continue;

					string currencyPath = DB.ItemDB.CurrencySpritePath((LocalUser.CurrencyEnum)ii, false);
					listItem_HorizontalReward reward = listItem_HorizontalReward.InstantiateAsGeneric(currencyPath, m_MailItem.currencies[ii], null, -1);
					m_RewardScrollBox.AddItem(reward.transform as RectTransform);
				}
			}
		}

		if (m_MailItem.trophies > 0)
		{
			listItem_HorizontalReward reward = listItem_HorizontalReward.InstantiateAsGeneric("Ico_Trophy02", m_MailItem.trophies, null, -1);
			m_RewardScrollBox.AddItem(reward.transform as RectTransform);
		}

		if (m_MailItem.exp > 0)
		{
			listItem_HorizontalReward reward = listItem_HorizontalReward.InstantiateAsGeneric("xp_v3", m_MailItem.exp, null, -1);
			m_RewardScrollBox.AddItem(reward.transform as RectTransform);
		}
	}
}
