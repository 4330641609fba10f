/*
 * Shows one news entry in the mail menu, and the static s_SelectedItem keeps one selected entry
 * across all instances. Initialize fills in the texts and maps the news type string to a filter.
 * It shows the date only when an enable time is set. It selects the entry if nothing is selected
 * yet, and selecting asks menu_Mail to show the news page.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class listItem_NewsItem : MonoBehaviour
{
    [SerializeField]
    private Text m_Title;

    [SerializeField]
    private Text m_SubTitle;

    [SerializeField]
    private Text m_Date;

    [SerializeField]
    private Image m_Border;

    [SerializeField]
    private Image m_UnreadBadge;

    private bool m_IsSelected;

    private string m_ID;

    private menu_Mail.NewsFilterType m_NewsType;

    /// <summary>
    /// Shared by every news row. The first row initialized while this is null becomes selected, and
    /// later rows start deselected. Deselect does not clear it.
    /// </summary>
    public static listItem_NewsItem s_SelectedItem = null;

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
        // The subtitle color changes only when a hex string is given; otherwise the prefab's color
        // stays.
        if (!string.IsNullOrEmpty(news.newsSubtitleColor))
        {
            m_SubTitle.color = ColorConstants.FromHex(news.newsSubtitleColor);
        }
        
        // Unknown or missing type strings fall back to the News filter, so "promo" maps to News.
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
        
        // A zero or negative enable time hides the date; otherwise the date is shown as month/day,
        // e.g. 03/07.
        if (news.newsEnableTime > 0L)
        {
            DateTime dateTime = DBTimeHelper.ConvertToDateTime(news.newsEnableTime);
            m_Date.text = dateTime.ToString("MM/dd");
            m_Date.gameObject.SetActive(true);
        }
        else
        {
            m_Date.gameObject.SetActive(false);
        }

        if (s_SelectedItem == null)
        {
            OnSelected();
        }
        else
        {
            Deselect();
        }

        // The badge is only hidden here for read news; unread rows keep whatever badge state they
        // already have.
        if (news.isRead)
        {
            m_UnreadBadge.gameObject.SetActive(false);
        }

        gameObject.SetActive(true);
    }

    public void OnSelected()
    {
        // Deselect the previous row first so only one border shows. If this row was already
        // selected, it is deselected and then selected again.
        if (s_SelectedItem != null)
        {
            s_SelectedItem.Deselect();
        }

        m_Border.gameObject.SetActive(true);
        m_IsSelected = true;
        s_SelectedItem = this;
        // Selecting a row always hides its unread badge.
        m_UnreadBadge.gameObject.SetActive(false);
        // need to show news info page
        VillageManager.TryGetMenu<menu_Mail>().ShowNewsPage();
    }

    public void Deselect()
    {
        m_Border.gameObject.SetActive(false);
        m_IsSelected = false;
    }
}
