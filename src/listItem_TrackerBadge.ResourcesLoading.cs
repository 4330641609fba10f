using System;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public partial class listItem_TrackerBadge : MonoBehaviour 
{

    [Serializable]
    partial class EventFX
    {
        public EventFX()
        {
            m_StateName = string.Empty;
            m_LoopTime = 3f;
        }

        public GSSchedule.EventType EventType  { get { return m_EventType; } }
        public GameObject           GameObject { get { return m_GameObject; } }
        public string               StateName  { get { return m_StateName; } }
        public float                LoopTime   { get { return m_LoopTime; } }
    }


    public static listItem_TrackerBadge InstantiateAsSchedulable(ISchedulable e)
    {
        listItem_TrackerBadge itb = GameObject.Instantiate<listItem_TrackerBadge>(Resources.Load<listItem_TrackerBadge>("UI/ListItems/listItem_TrackerBadge"));
        itb.m_BadgeType = BadgeType.trackEvent;

        itb.m_Data = e;
        itb.m_Img.SetSprite(e.schedule.hudIcon);

        itb.m_BarText.text = e.schedule.iconText;
        itb.m_BarText.gameObject.SetActive(true);
        itb.m_TxtName.gameObject.SetActive(false);
        itb.m_ProgressBg.SetActive(false);

#if UNITY_IOS || UNITY_ANDROID
        if( Enum.IsDefined(typeof(AlertManager.AlertCategory), e.schedule.event_type.ToString()) )
        {
            AlertManager.AlertCategory cat = (AlertManager.AlertCategory)Enum.Parse(typeof(AlertManager.AlertCategory), e.schedule.event_type.ToString());
            NotificationHandler.SetAssociatedCategory(itb.gameObject, cat);
            NotificationHandler.SetAssociatedID(itb.gameObject, Animator.StringToHash(e.schedule.scheduleItemID));
        }
#endif

        bool hasBanner = !string.IsNullOrEmpty(e.schedule.badgeLoc);
        itb.m_Banner.gameObject.SetActive(hasBanner);
        if (hasBanner)
        {
            itb.m_Banner.color = ColorConstants.FromHex(e.schedule.badgeColor);
            itb.m_BannerText.text = LocUtil.Localize(e.schedule.badgeLoc);
        }
        
        for (int i = 0; i < itb.m_EventFX.Count; ++i)
        {
            bool fx_matches_schedule = itb.m_EventFX[i].EventType == e.schedule.event_type;
            itb.m_EventFX[i].GameObject.SetActive(fx_matches_schedule);
            if (fx_matches_schedule)
            {
                itb.m_EventSkeletonGraphic = itb.m_EventFX[i].GameObject.GetComponentInChildren<SkeletonGraphic>();
                itb.m_FxTimer = 0f;
                itb.m_FxLoopTime = itb.m_EventFX[i].LoopTime;
                itb.m_FxStateName = itb.m_EventFX[i].StateName;
            }
        }
        
        return itb;
    }

    public static listItem_TrackerBadge InstantiateAsQuestTracker(ActiveQuest aq)
    {
        listItem_TrackerBadge itb = GameObject.Instantiate<listItem_TrackerBadge>(Resources.Load<listItem_TrackerBadge>("UI/ListItems/listItem_TrackerBadge"));
        itb.m_BadgeType = BadgeType.trackQuest;

        itb.m_TxtName.text = DB.QuestDB.GetDataForActiveQuest(aq).localizedSmallName;
        itb.m_TxtName.gameObject.SetActive(false);
        itb.m_BarText.gameObject.SetActive(false);
        itb.m_ProgressBg.SetActive(true);
        itb.m_ProgressBar.fillAmount = aq.progress;
        itb.m_Img.SetSprite(DB.QuestDB.GetDataForActiveQuest(aq).icon);

        itb.m_Banner.gameObject.SetActive(false);
        for (int i = 0; i < itb.m_EventFX.Count; ++i)
            itb.m_EventFX[i].GameObject.SetActive(false);

        return itb;
    }

    public static listItem_TrackerBadge InstantiateAsBrawlTracker(Brawl brawl)
    {
        listItem_TrackerBadge itb = GameObject.Instantiate<listItem_TrackerBadge>(Resources.Load<listItem_TrackerBadge>("UI/ListItems/listItem_TrackerBadge"));
        itb.m_BadgeType = BadgeType.trackBrawl;

        itb.m_TxtName.gameObject.SetActive(false);
        itb.m_BarText.gameObject.SetActive(false);
        itb.m_ProgressBg.SetActive(false);

        itb.m_Banner.gameObject.SetActive(true);
        itb.m_Img.SetSprite(GSProperties.ByIdAsString("big brawl hud badge"));
        itb.m_BannerText.text = "BRAWL";

        for (int i = 0; i < itb.m_EventFX.Count; ++i)
            itb.m_EventFX[i].GameObject.SetActive(false);

        return itb;
    }

    public void ButtonPressed()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        switch (m_BadgeType)
        {
            case BadgeType.trackQuest:
                VillageManager.Instance.OpenMenu<menu_DailyGoalsAndAchievements>(VillageManager.MenuType.Menu_DailyQuests, (menu) =>
                {
                    menu.Setup();
                });
                break;

            case BadgeType.trackEvent:
                EventButtonPressed();
                break;

            case BadgeType.trackBrawl:
                OpenBrawlMenu();
                break;

            default:
                Debug.LogError("Unsupported badge type tapped: " + m_BadgeType.ToString());
                break;
        }
    }

    void EventButtonPressed()
    {
        m_Data.BadgeClicked();
    }

    void OpenBrawlMenu()
    {
        VillageManager.Instance.OpenMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, (menu) =>
        {
            menu.Setup();
            menu.ShowSeasonRewards();
        });
    }

    void Update()
    {
        if (m_Data != null)
        {
            ISchedulable sceduleItem = m_Data;
            string newString = sceduleItem.schedule.iconText;
            if (newString != m_LastBarText)
            {
                m_BarText.text = newString;
                m_LastBarText = newString;
            }
        }
        if( m_EventSkeletonGraphic != null )
        {
            m_FxTimer = Mathf.Clamp(m_FxTimer + Time.deltaTime, 0f, m_FxLoopTime);
            if( m_FxTimer >= m_FxLoopTime )
            {
                m_FxTimer = 0f;
                m_EventSkeletonGraphic.AnimationState.SetAnimation(0, m_FxStateName, false);
            }
        }
    }
}
