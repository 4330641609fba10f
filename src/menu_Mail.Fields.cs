public partial class menu_Mail
{
	// The news list filter. ButtonFilter steps through it in this order and wraps from Social
	// (the last) back to All; listItem_NewsItem files each news item under one of the others.
	public enum NewsFilterType { All, Events, Heroes, News, Shop, Social }
}

// The mail menu's scene references and state: the news, mail and daily reward tabs, the news pages
// and the mail list.
public partial class menu_Mail
{
	public UnityEngine.GameObject m_MainMenuObject;
	public UnityEngine.GameObject m_MenuHeader;
	public UnityEngine.UI.Text m_MenuTitle;
	public UnityEngine.Transform m_ActiveTabParent;
	public UnityEngine.Transform m_InactiveTabParent;
	public UnityEngine.GameObject m_NewsTab;
	public UnityEngine.GameObject m_MailTab;
	public UnityEngine.UI.Button m_DailyRewardsTabButtonWeek;
	public UnityEngine.UI.Button m_DailyRewardsTabButtonMonth;

	public UnityEngine.GameObject m_NewsPanel;
	public listItem_NewsItem m_NewsItemPrefab;
	public UnityEngine.Transform m_SidebarTransform;
	public UnityEngine.UI.Text m_FilterButtonText;
	public NewsMenuEvent m_EventPage;
	public NewsMenuFeature m_FeaturePage;
	public NewsMenuHero m_HeroPage;
	public NewsMenuShop m_ShopPage;
	public NewsMenuSocial m_SocialMedia;
	public NewsMoreInfo m_MoreInfo;

	public UnityEngine.GameObject m_MailPanel;
	public ScrollBox2 m_MailScrollBox2;
	public UnityEngine.GameObject m_MailPrefab;
	public UnityEngine.UI.Text m_TxtMailCount;
	public UnityEngine.UI.Text m_NoMailText;

	public UnityEngine.GameObject m_RewardsWeekLayout;
	public UnityEngine.GameObject m_RewardsMonthLayout;
	public menu_DailyRewards m_DailyRewardsWeek;
	public menu_DailyRewards m_DailyRewardsMonth;

	private NewsFilterType m_FilterType;
	private bool doingSetup;
	private bool openedBecauseDailyReward;
}
