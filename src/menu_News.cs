/*
 * Shows a news item. Setup marks it seen, fills the title and the three text areas, and shows a
 * background image when one is given. OnEnterVillage queues the latest news on entering the
 * village unless it has been seen or the intro tutorial is running.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public partial class menu_News : GameMenu, IGameMenu
{
    public void Setup(News news)
    {
        window.SetActive(true);
        this.news = news;
        // Marked seen as soon as it is set up, and OnEnterVillage queues news only while it is not
        // seen.
        news.MarkSeen();

        // Title
        if(news.title != null)
        {
            // Each field is set only when its value is non-null, so a missing one keeps whatever
            // the label held before.
            LocUtil.LocalizeAndAssignText(title, I2.Loc.Localize.TermModification.ToUpper, news.title);
        }

        // Left text
        if(news.desc != null)
        {
            LocUtil.LocalizeAndAssignText(leftText, news.desc);
        }

        // Right text
        if(news.rightText != null)
        {
            LocUtil.LocalizeAndAssignText(rightText, news.rightText);
        }

        // Bottom text
        if(news.bottomText != null)
        {
            LocUtil.LocalizeAndAssignText(bottomText, news.bottomText);
        }

        // Background
        if(news.mainBackgroundImage != null)
        {
            background.SetSizeRestrictedSprite(news.mainBackgroundImage);
            background.gameObject.SetActive(true);
        }
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, true, true, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
    }

    public override void OnEnterVillage()
    {
        if (!IntroTutorialManager.isTutorial && News.latestNews != null && !News.latestNews.seen)
        { 
            VillageManager.MenuQueue.Add<menu_News>(VillageManager.MenuType.Menu_EventNews, (aMenu) => {aMenu.Setup(News.latestNews);});
        }
    }
}
