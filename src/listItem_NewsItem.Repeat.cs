/*
 * Shows one news entry in the mail menu and keeps one selection for all entries through a static
 * field. Initialize fills the text, sorts the news type into a filter category and shows the date.
 * It then selects the item if nothing is selected yet, which also opens the news page.
 */
using UnityEngine;

public partial class listItem_NewsItem : MonoBehaviour
{
	/// <summary>
	/// Shared across every instance. Deselect never clears it, so it keeps pointing at the last
	/// selected item.
	/// </summary>
	private static listItem_NewsItem s_SelectedItem;

	public string GetID()
	{
		return m_ID;
	}

	public menu_Mail.NewsFilterType GetNewsType()
	{
		return m_NewsType;
	}

	public void Initialize(ServerObjects.News news)
	{
		m_ID = news.id;
		m_Title.text = news.title;
		m_SubTitle.text = news.subtitle;

		if (!string.IsNullOrEmpty(news.newsSubtitleColor))
		{
			m_SubTitle.color = ColorConstants.FromHex(news.newsSubtitleColor);
		}

		// Any type string not listed here, null included, falls back to the general News filter.
		if (news.newsType == "event")
		{ 
			m_NewsType = menu_Mail.NewsFilterType.Events;
		}
		else if (news.newsType == "hero")
		{
			m_NewsType = menu_Mail.NewsFilterType.Heroes;
		}
		else if (news.newsType == "shop")
		{
			m_NewsType = menu_Mail.NewsFilterType.Shop;
		}
		else if (news.newsType == "social")
		{
			m_NewsType = menu_Mail.NewsFilterType.Social;
		}
		else
		{
			m_NewsType = menu_Mail.NewsFilterType.News;
		}

		// A zero or negative enable time hides the date label.
		if (news.newsEnableTime > 0)
		{
			System.DateTime date = DBTimeHelper.ConvertToDateTime(news.newsEnableTime);
			m_Date.text = date.ToString("MM/dd");
			m_Date.gameObject.SetActive(true);
		}
		else
		{
			m_Date.gameObject.SetActive(false);
		}

		// The first item initialized while nothing is selected becomes the selection and opens the
		// news page. Later items start deselected.
		if (s_SelectedItem == null)
		{
			OnSelected();
		}
		else
		{
			Deselect();
		}

		// The unread badge is only ever hidden here, never shown.
		if (news.isRead)
			m_UnreadBadge.gameObject.SetActive(false);

		gameObject.SetActive(true);
	}

	public void OnSelected()
	{
		if (s_SelectedItem != null)
		{
			s_SelectedItem.Deselect();
		}

		m_Border.gameObject.SetActive(true);
		m_IsSelected = true;
		s_SelectedItem = this;

		m_UnreadBadge.gameObject.SetActive(false);

		// Selecting an item also marks it read visually and asks the mail menu to show the news
		// page.
		VillageManager.TryGetMenu<menu_Mail>().ShowNewsPage();
	}

	public void Deselect()
	{
		m_Border.gameObject.SetActive(false);
		m_IsSelected = false;
	}
}
