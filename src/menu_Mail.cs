/*
 * Runs a tabbed screen with four tabs: news, mail, week rewards and month rewards. Setup switches
 * to each reward tab before setting up its rewards widget, then lands on news, fills the mail
 * scroll box and the news sidebar, and may force the week tab when week rewards are waiting.
 * SetState is the one tab switch: it first auto-collects week rewards, then reorders and tints the
 * tab buttons, swaps panels, and sets the hero reward window and the top bar. While
 * shownWeekRewardSequence is false, SetState only auto-collects and keeps the current tab. The
 * doingSetup flag stops auto-collection while tabs are changed by setup code rather than by the
 * user.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using ServerObjects;
using I2.Loc;

public partial class menu_Mail : GameMenu, IGameMenu
{
    /// <summary>
    /// ShowMail puts mail with readTS &lt;= 0 under newMail and mail with readTS &gt; 0 under
    /// oldMail.
    /// </summary>
    public enum MailCategory { newMail, oldMail };

    /// <summary>
    /// Both sizes go to every MailScrollBoxData that ShowMail builds, and both default to zero.
    /// </summary>
    public Vector2 m_MailSizeWithItems = Vector2.zero;
    public Vector2 m_MailSizeWithoutItems = Vector2.zero;

    /// <summary>
    /// Filled by AddNewsItem. FilterNews shows or hides entries, and entry 0 is selected when the
    /// screen opened for a daily reward.
    /// </summary>
    private List<listItem_NewsItem> m_NewsItems = new List<listItem_NewsItem>();
	private static Dictionary<string, Sprite> m_Sprites = new Dictionary<string, Sprite>();

    protected enum TabState { News, Mail, WeekRewards, MonthRewards };


    /// <summary>
    /// Changes only inside SetState, and only while shownWeekRewardSequence is true.
    /// AutoCollectWeekRewards reads it before the change, so it still names the tab being left.
    /// </summary>
    private TabState m_State;

    /// <summary>
    /// Gate for SetState: while false, the current tab stays locked. Setup sets it false after
    /// forcing the week tab, and RefreshDailyRewards recomputes it as "no week rewards to collect".
    /// </summary>
    private bool shownWeekRewardSequence = true;

    /// <summary>
    /// doingSetup stays true for the whole run, so the AutoCollectWeekRewards call at the start of
    /// each SetState does nothing while setup moves from week to month to news.
    /// </summary>
    public void Setup(ServerObj_Response rewardsResponse = null)
    {
		doingSetup = true;

		//The week rewards will set off the month rewards and finally, the news rewards.
		SetState(TabState.WeekRewards);
		m_DailyRewardsWeek.Setup(rewardsResponse, true);

		SetState(TabState.MonthRewards);
		m_DailyRewardsMonth.Setup(rewardsResponse, false);

		SetState(TabState.News);
		m_FilterButtonText.text = LocUtil.Localize("TXT_UI_Generic_All");

		if (m_NewsItemPrefab != null) m_NewsItemPrefab.gameObject.SetActive(false);
        // ShowMail(newMail) itself switches to the Mail tab when at least one unread mail exists,
        // so news is the tab only when nothing is unread.
        if (MailManager.GetMail() != null)
        {
            ShowMail(MailCategory.newMail);
        }

		// The gate is still true here, so the forced switch takes effect. Setting it false
		// afterwards keeps the week tab until rewards are handled. openedBecauseDailyReward makes
		// a later switch to News select the first news item.
		if (DailyRewardsManager.WeekRewardsToCollect())
		{
            SetState(TabState.WeekRewards);
			shownWeekRewardSequence = false;
			openedBecauseDailyReward = true;
		}

		// News items are built after the tab choice, so a forced week tab has no items yet and
		// openedBecauseDailyReward stays set for later.
		if (NewsManager.GetNews() != null)
		{
			ShowNewsItems();
		}

        if (m_MoreInfo != null) m_MoreInfo.gameObject.SetActive(false);

        Debug.Log("is there new mail? " + MailManager.IsNewMailFound());

        LoadingManager.Instance.HideSmallLoad();

        //Post login story stuff (If any)
        DB.StoryDB.DoTutorialStoryIfNotDone("Mail");

		m_DailyRewardsMonth.RefreshScrollToCurrentReward();
		doingSetup = false;
	}


	/// <summary>
	/// The gate is recomputed before anything else so the SetState calls below see the new reward
	/// status.
	/// </summary>
	public void RefreshDailyRewards(ServerObj_Response rewardsResponse = null)
	{
		shownWeekRewardSequence = !DailyRewardsManager.WeekRewardsToCollect();
		m_DailyRewardsWeek.Setup(rewardsResponse, true);
		m_DailyRewardsMonth.Setup(rewardsResponse, false);

		// With no week rewards pending, this moves to the month tab unless it is already showing.
		// With week rewards pending, the gate is false and the else branch applies.
		if (m_State != TabState.MonthRewards && shownWeekRewardSequence)
		{
			SetState(TabState.MonthRewards);
		}
		else if (DailyRewardsManager.WeekRewardsToCollect())
		{
			// The gate is opened only for this one SetState call and closed again, so the week tab
			// is forced and then locked. doingSetup stops that call from auto-collecting on the
			// tab being left.
			doingSetup = true;
            shownWeekRewardSequence = true;
			SetState(TabState.WeekRewards);
            shownWeekRewardSequence = false;

			doingSetup = false;
		}

		NewsManager.Instance.LoadSprites();

		DailyRewardsManager.NotifyActionAvailable();

        LoadingManager.Instance.HideSmallLoad();

		m_DailyRewardsMonth.WaitAndRefreshScrollToCurrentReward();
	}

    /// <summary>
    /// Marks the first mail with this ID as read at the current DB timestamp. The matching scroll
    /// entries are then removed even when no mail in the list matched.
    /// </summary>
    public void MarkMailRead(int userMailID)
    {
        if(MailManager.GetMail() == null)
            return;

        List<Mail> mList = MailManager.GetMail();
        for (int i = 0; i < mList.Count; i++)
        {
            if (mList[i].userMailID == userMailID)
            {
                MailManager.MarkMailRead(mList[i].userMailID, DBTimeHelper.GetCurrentDBTimestamp());
                break;
            }
        }

        m_MailScrollBox2.Remove(match =>
        {
            // Scroll entries that are not mail data, or that hold no mail, never match and stay.
            MailScrollBoxData mScrollData = match as MailScrollBoxData;

            if (mScrollData == null || mScrollData.MailItem == null)
                return false;

            return mScrollData.MailItem.userMailID == userMailID;
        });
    }



    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }

    /// <summary>
    /// Hides all five pages, then sets up the one whose newsType matches exactly, with case
    /// counting. Any other type leaves every page hidden.
    /// </summary>
    public void ShowNewsPage()
    {
        m_EventPage.gameObject.SetActive(false);
		m_FeaturePage.gameObject.SetActive(false);
        m_HeroPage.gameObject.SetActive(false);
        m_ShopPage.gameObject.SetActive(false);
		m_SocialMedia.gameObject.SetActive(false);

        if (listItem_NewsItem.s_SelectedItem != null)
        {
            News news = NewsManager.GetNewsByID(listItem_NewsItem.s_SelectedItem.GetID());
            if (news != null)
            {
                if (string.Equals(news.newsType, "event"))
                {
                    m_EventPage.Initialize(news);
                }
                else if (string.Equals(news.newsType, "hero"))
                {
                    m_HeroPage.Initialize(news);
                }
                else if (string.Equals(news.newsType, "news"))
                {
                    m_FeaturePage.Initialize(news);
                }
                else if (string.Equals(news.newsType, "shop"))
                {
                    m_ShopPage.Initialize(news);
                }
				else if(string.Equals(news.newsType, "social"))
				{
					m_SocialMedia.Initialize(news);
				}
            }
        }
    }

    // Show the MoreInfo window for the currently selected news item
    public void ShowMoreInfo()
    {
        if (m_MoreInfo != null)
        {
            // The MoreInfo window takes the main menu's place. RevealMainMenu or OnExitClicked
            // brings the main menu back.
            News news = NewsManager.GetNewsByID(listItem_NewsItem.s_SelectedItem.GetID());
            if (news != null)
            {
                m_MoreInfo.Initialize(news);

                // Hide main menu
                m_MainMenuObject.SetActive(false);
            }
        }
    }

    // Bring main menu to front
    public void RevealMainMenu()
    {
        m_MainMenuObject.SetActive(true);
    }

    public override void OnMenuClose()
    {
		// Turns every top-bar element back on, since SetState hides one of them on every tab.
		VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true);

		ToggleHeroReward(false);
    }

    public override void OnEnterVillage()
    {
        base.OnEnterVillage();
		DailyRewardsManager.NotifyActionAvailable();
    }

    #region Button Methods

	public void Button_News()
	{
		AudioManager.Instance.PlayButtonSound (AudioManager.ButtonType.GENERIC);
		SetState(TabState.News);
	}

	public void Button_Mail()
	{
		AudioManager.Instance.PlayButtonSound (AudioManager.ButtonType.GENERIC);
		SetState(TabState.Mail);
	}

	public void Button_MonthTab()
	{
		AudioManager.Instance.PlayButtonSound (AudioManager.ButtonType.GENERIC);
		SetState(TabState.MonthRewards);
	}

	public void Button_WeekTab()
	{
		AudioManager.Instance.PlayButtonSound (AudioManager.ButtonType.GENERIC);
		SetState(TabState.WeekRewards);
	}

    public void ButtonShowNewMail()
    {
        ShowMail(MailCategory.newMail);
    }

    public void ButtonShowOldMail()
    {
        ShowMail(MailCategory.oldMail);
    }

    /// <summary>
    /// Moves m_FilterType to the next NewsFilterType value, wrapping from Social back to All. The
    /// button label and the visible news items then follow the new value.
    /// </summary>
    public void ButtonFilter()
    {
        if (m_FilterType == NewsFilterType.Social) m_FilterType = NewsFilterType.All;
        else m_FilterType = ++m_FilterType;

        switch (m_FilterType)
        {
            case NewsFilterType.All:
                m_FilterButtonText.text = LocUtil.Localize("TXT_UI_Generic_All");
                break;
            case NewsFilterType.Events:
                m_FilterButtonText.text = LocUtil.Localize("TXT_UI_Events_Event_Title_Caps");
                break;
            case NewsFilterType.Heroes:
				m_FilterButtonText.text = LocUtil.Localize("TXT_UI_Generic_Heroes_Caps");
                break;
            case NewsFilterType.News:
				m_FilterButtonText.text = LocUtil.Localize("TXT_UI_Generic_Features_Caps");
                break;
            case NewsFilterType.Shop:
                m_FilterButtonText.text = LocUtil.Localize("TXT_UI_Shop_Title_Caps");
                break;
			case NewsFilterType.Social:
				m_FilterButtonText.text = LocUtil.Localize("TXT_UI_Generic_Social_Caps");
				break;
        }

        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
        FilterNews();
    }

    public void OnExitClicked()
    {
		//We collect the weekly reward automatically if the user exits the screen
		AutoCollectWeekRewards();
		ToggleHeroReward(false);
        // A hidden main menu means MoreInfo is open, so exit first goes back to the main menu and
        // only a second exit closes the screen.
        if(m_MainMenuObject.activeSelf)
           CloseMenu();
        else
        {
            m_MoreInfo.gameObject.SetActive(false);
            RevealMainMenu();
        }
    }

    #endregion Button Methods

    #region Private Methods

    private void ShowMail(MailCategory mCat)
    {
        // The box is cleared before the null check, so missing mail leaves an empty list rather
        // than the old one.
        m_MailScrollBox2.Clear();
        if (MailManager.GetMail() == null)
            return;

        int mailCountNew = 0;
        int mailCountOld = 0;
        
        List<Mail> mList = MailManager.GetMail();
        List<MailScrollBoxData> mMailScrollData = new List<MailScrollBoxData>();

        // Each mail lands in at most one category, and only the requested category is counted and
        // added. For example, asking for old mail with three read and two unread adds three
        // entries and leaves mailCountNew at 0.
        for (int i = 0; i < mList.Count; i++)
        {
            if(mCat == MailCategory.oldMail && mList[i].readTS > 0)
            {
                mailCountOld++;
                mMailScrollData.Add(new MailScrollBoxData(mList[i], m_MailSizeWithItems, m_MailSizeWithoutItems));
                continue;
            }
            else if (mCat == MailCategory.newMail && mList[i].readTS <= 0)
            {
                mailCountNew++;
                mMailScrollData.Add(new MailScrollBoxData(mList[i], m_MailSizeWithItems, m_MailSizeWithoutItems));
                continue;
            }
        }

        m_MailScrollBox2.AddItems(mMailScrollData, m_MailPrefab);

        // The no-mail text follows the unread count in both categories.
        if (mailCountNew > 0)
            m_NoMailText.gameObject.SetActive(false);
        else
            m_NoMailText.gameObject.SetActive(true);

        if (mCat == MailCategory.newMail)
        {
             // For example, four unread mails give the localized new-mail label followed by " 4".
             m_TxtMailCount.text = ScriptLocalization.TXT_SCRIPTS_Mail_NewMail + " " + mailCountNew;
        }
        else if (mCat == MailCategory.oldMail)
        {
            m_TxtMailCount.text = ScriptLocalization.TXT_SCRIPTS_Mail_OldMail + " " + mailCountOld;
        }

		//Because news is now last sibling, it is catching mail touches. Shift to mail state if we pulled any mail
		if(mailCountNew > 0)
		{
		    SetState(TabState.Mail);
		}
    }

    private void ShowNewsItems()
    {
        // Only the tracking list is cleared. Items are then added in the order NewsManager returns
        // them.
        m_NewsItems.Clear();

        List<News> newsList = NewsManager.GetNews();
		if(newsList != null)
		{
	        foreach (News news in newsList)
	        {
	            AddNewsItem(news);
	        }
		}
    }

    private void AddNewsItem(News newsItem)
    {

        listItem_NewsItem newNewsItem  = Instantiate(m_NewsItemPrefab);

        if (newNewsItem != null)
        {
            newNewsItem.Initialize(newsItem);
            // Passing false keeps the item's local layout under the sidebar instead of holding its
            // world position.
            newNewsItem.gameObject.transform.SetParent(m_SidebarTransform, false);
            m_NewsItems.Add(newNewsItem);
        }
    }

	private void AutoCollectWeekRewards()
	{
		// Runs from SetState before m_State changes, so collection happens when the user leaves or
		// re-selects the week tab, never during setup.
		if(!doingSetup && m_State == TabState.WeekRewards && m_DailyRewardsWeek != null)
		{
			m_DailyRewardsWeek.CheckIfAutoCollect();
		}
	}

    private void SetState(TabState state)
    {
		// Auto-collection runs even when the gate below blocks the tab change.
		AutoCollectWeekRewards();

		//If we are not a forced week popup, don't let the tab show
		if(shownWeekRewardSequence)
		{
		    m_State = state;

			// SwapTabs reads the new m_State, so it must come after the assignment.
			SwapTabs();

		    switch (m_State)
		    {
		        case TabState.Mail:
		            m_MailPanel.SetActive(true);
		            m_NewsPanel.SetActive(false);
					m_RewardsMonthLayout.SetActive(false);
					m_RewardsWeekLayout.SetActive(false);
					m_MailTab.transform.SetParent(m_ActiveTabParent);
					m_NewsTab.transform.SetParent(m_InactiveTabParent);
					m_DailyRewardsTabButtonMonth.transform.SetParent(m_InactiveTabParent);
					m_DailyRewardsTabButtonWeek.transform.SetParent(m_InactiveTabParent);
					ToggleHeroReward(false);
					m_MenuHeader.SetActive(false);
					VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true);
		            break;
		        case TabState.News:
		            m_MailPanel.SetActive(false);
		            m_NewsPanel.SetActive(true);
                    m_RewardsMonthLayout.SetActive(false);
                    m_RewardsWeekLayout.SetActive(false);
					m_NewsTab.transform.SetParent(m_ActiveTabParent);
					m_MailTab.transform.SetParent(m_InactiveTabParent);
					m_DailyRewardsTabButtonMonth.transform.SetParent(m_InactiveTabParent);
					m_DailyRewardsTabButtonWeek.transform.SetParent(m_InactiveTabParent);
					ToggleHeroReward(false);
					m_MenuHeader.SetActive(false);

					// The flag is cleared only once an item exists to select, so a switch to News
					// before items are built keeps it for later.
					if(openedBecauseDailyReward && m_NewsItems.Count > 0)
					{
						//When showing news rewards it should default to the first news item.
						m_NewsItems[0].OnSelected();
						ShowNewsPage();
						openedBecauseDailyReward = false;
					}
					VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true);
                    break;
				case TabState.MonthRewards:
					m_MenuTitle.text = LocUtil.Localize("TXT_UI_DailyRewards_30Day_Title", I2.Loc.Localize.TermModification.ToUpper);

					m_MailTab.transform.SetParent(m_InactiveTabParent);
					m_NewsTab.transform.SetParent(m_InactiveTabParent);
					m_DailyRewardsTabButtonMonth.transform.SetParent(m_ActiveTabParent);
					m_DailyRewardsTabButtonWeek.transform.SetParent(m_InactiveTabParent);

					m_NewsPanel.SetActive(false);
					m_MailPanel.SetActive(false);
					m_RewardsMonthLayout.SetActive(true);
					m_RewardsWeekLayout.SetActive(false);
					
					ToggleHeroReward(true);
					m_MenuHeader.SetActive(true);
					VillageManager.Instance.SetTopVisible(true, false, true, true, true, true, true);
					break;
				case TabState.WeekRewards:
					m_MenuTitle.text = LocUtil.Localize("TXT_UI_DailyRewards_7Day_Title", I2.Loc.Localize.TermModification.ToUpper);

					m_MailTab.transform.SetParent(m_InactiveTabParent);
					m_NewsTab.transform.SetParent(m_InactiveTabParent);
					m_DailyRewardsTabButtonMonth.transform.SetParent(m_InactiveTabParent);
					m_DailyRewardsTabButtonWeek.transform.SetParent(m_ActiveTabParent);

					m_NewsPanel.SetActive(false);
					m_MailPanel.SetActive(false);
					m_RewardsMonthLayout.SetActive(false);
					m_RewardsWeekLayout.SetActive(true);
					
					ToggleHeroReward(false);
					
					m_MenuHeader.SetActive(true);
					VillageManager.Instance.SetTopVisible(true, false, true, true, true, true, true);
					break;
		    }

            // Any tab change closes the MoreInfo window.
            if (m_MoreInfo != null) m_MoreInfo.gameObject.SetActive(false);

		}
    }

	/// <summary>
	/// Does nothing when there is no VillageManager or no hero window. The cached hero is loaded
	/// only when the window is shown, and only if one is cached.
	/// </summary>
	private void ToggleHeroReward(bool active)
	{
		if(VillageManager.Instance != null && 
		   VillageManager.Instance.m_DailyRewardsHeroWindow != null)
		{
			VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(active);

			if(active && DailyRewardsManager.s_CachedHeroReward != null)
			{
				VillageManager.Instance.m_DailyRewardsHeroWindow.LoadHero(DailyRewardsManager.s_CachedHeroReward);
			}
		}
	}

	/// <summary>
	/// The button for m_State becomes the last sibling and is tinted white. Every other button
	/// becomes a first sibling and is tinted grey. For example, in Mail state the mail button ends
	/// up white and last, while news, month and week are grey.
	/// </summary>
	private void SwapTabs()
	{
		Dictionary<TabState, GameObject> m_Tabs = new Dictionary<TabState, GameObject> () {
			{ TabState.News, m_NewsTab },
			{ TabState.Mail, m_MailTab },
			{ TabState.MonthRewards, m_DailyRewardsTabButtonMonth.gameObject },
			{ TabState.WeekRewards, m_DailyRewardsTabButtonWeek.gameObject}
		};

		foreach(var kvPair in m_Tabs)
		{
			if(m_State == kvPair.Key)
			{
				kvPair.Value.transform.SetAsLastSibling();
                Image img = kvPair.Value.GetComponentInChildren<Image>();
                if (img != null)
                    img.color = Color.white;
			}
			else
			{
				kvPair.Value.transform.SetAsFirstSibling();
                Image img = kvPair.Value.GetComponentInChildren<Image>();
                if (img != null)
                    img.color = Color.grey;
			}
		}
	}

    private void FilterNews()
    {
        foreach (listItem_NewsItem newsItem in m_NewsItems)
        {
            // All shows every item. Any other filter shows only items whose news type equals it.
            if (m_FilterType == NewsFilterType.All || m_FilterType == newsItem.GetNewsType())
            {
                newsItem.gameObject.SetActive(true);
            }
            else
            {
                newsItem.gameObject.SetActive(false);
            }
        }

        // When no news item is selected, nothing changes; if the selected item is now hidden, the
        // first visible item gets the selection. If none is visible, the selection stays on the
        // hidden item.
        if (listItem_NewsItem.s_SelectedItem != null && !listItem_NewsItem.s_SelectedItem.gameObject.activeSelf)
        {
            foreach (listItem_NewsItem newsItem in m_NewsItems)
            {
                if (newsItem.gameObject.activeSelf)
                {
                    newsItem.OnSelected();
                    break;
                }
            }
        }
    }

    #endregion Private Methods
}
