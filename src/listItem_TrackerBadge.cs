/*
 * Builds HUD tracker badges from a prefab for three sources: scheduled events, active quests and
 * brawls. Each static factory instantiates the prefab, sets the badge type, and shows or hides the
 * name text, bar text, progress bar, banner and event effects for that source. The badge type set
 * there decides what ButtonPressed opens. For event badges, Update refreshes the bar text from the
 * schedule each frame and replays the matching Spine effect once per loop time.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Spine.Unity;

public partial class listItem_TrackerBadge : MonoBehaviour {
    /// <summary>
    /// Event badges keep the schedulable in m_Data, which ButtonPressed uses for the click and
    /// Update uses to refresh the icon text.
    /// </summary>
    public static listItem_TrackerBadge InstantiateAsSchedulable(GameObject prefab, ISchedulable e) {
        GameObject badgeGo = GameObject.Instantiate(prefab);
        listItem_TrackerBadge li = badgeGo.GetComponent<listItem_TrackerBadge>();

        li.m_BadgeType = BadgeType.trackEvent;
        li.m_Data = e;

        li.m_Img.SetSprite(e.schedule.hudIcon);
        li.m_BarText.text = e.schedule.iconText;
        li.m_BarText.gameObject.SetActive(true);
        li.m_TxtName.gameObject.SetActive(false);
        li.m_ProgressBg.SetActive(false);

        AlertManager.AlertCategory category;
        // An alert category is linked only when the event type's enum name also exists in
        // AlertCategory, otherwise the badge gets no notification link; the ID is the Animator
        // string hash of the schedule item id.
        if (Enum.IsDefined(typeof(AlertManager.AlertCategory), e.schedule.event_type.ToString())){
            category = (AlertManager.AlertCategory) Enum.Parse(typeof(AlertManager.AlertCategory), e.schedule.event_type.ToString());
            NotificationHandler.SetAssociatedCategory(li.gameObject, new[]{category});
            NotificationHandler.SetAssociatedID(li.gameObject, Animator.StringToHash(e.schedule.scheduleItemID));
        }

        // The banner appears only when the schedule has a badge localization key; its color is
        // parsed from the schedule's hex string.
        bool showBadge = !string.IsNullOrEmpty(e.schedule.badgeLoc);
        li.m_Banner.gameObject.SetActive(showBadge);
        if (showBadge)
		{
			li.m_Banner.color = ColorConstants.FromHex(e.schedule.badgeColor);
			li.m_BannerText.text = LocUtil.Localize(e.schedule.badgeLoc);
		}

        // Only effect entries whose event type matches are enabled; if several match, the last one
        // sets the skeleton, state name and loop time.
        for(int i = 0; i < li.m_EventFX.Count; i++) {
            bool active = li.m_EventFX[i].EventType == e.schedule.event_type;
            li.m_EventFX[i].GameObject.SetActive(active);

            if(active) {
                li.m_EventSkeletonGraphic = li.m_EventFX[i].GameObject.GetComponentInChildren<SkeletonGraphic>();
                li.m_FxTimer = 0.0f;
                li.m_FxLoopTime = li.m_EventFX[i].LoopTime;
                li.m_FxStateName = li.m_EventFX[i].StateName;
            }
        }

        return li;
    }

    /// <summary>
    /// Quest badges leave m_Data unassigned, so Update never changes their bar text; the progress
    /// fill comes straight from the quest's progress value.
    /// </summary>
    public static listItem_TrackerBadge InstantiateAsQuestTracker(GameObject prefab, ActiveQuest aq) {
        GameObject badgeGo = GameObject.Instantiate(prefab);
        listItem_TrackerBadge li = badgeGo.GetComponent<listItem_TrackerBadge>();

        li.m_BadgeType = BadgeType.trackQuest;

        li.m_TxtName.text = DB.QuestDB.GetDataForActiveQuest(aq).localizedSmallName;
        li.m_TxtName.gameObject.SetActive(false);
        li.m_BarText.gameObject.SetActive(false);
        li.m_ProgressBg.SetActive(true);
        li.m_ProgressBar.fillAmount = aq.progress;
        li.m_Img.SetSprite(DB.QuestDB.GetDataForActiveQuest(aq).icon);
        li.m_Banner.gameObject.SetActive(false);

        for(int i = 0; i < li.m_EventFX.Count; i++) {
            li.m_EventFX[i].GameObject.SetActive(false);
        }

        return li;
    }

    /// <summary>
    /// Brawl badges use a sprite id read from GSProperties and a fixed "BRAWL" banner text, with
    /// every event effect turned off.
    /// </summary>
    public static listItem_TrackerBadge InstantiateAsBrawlTracker(GameObject prefab, Brawl brawl) {
        GameObject badgeGo = GameObject.Instantiate(prefab);
        listItem_TrackerBadge li = badgeGo.GetComponent<listItem_TrackerBadge>();

        li.m_BadgeType = BadgeType.trackBrawl;

        li.m_TxtName.gameObject.SetActive(false);
        li.m_BarText.gameObject.SetActive(false);
        li.m_ProgressBg.SetActive(false);
        li.m_Banner.gameObject.SetActive(true);

        li.m_Img.SetSprite(GSProperties.ByIdAsString("big brawl hud badge"));
        li.m_BannerText.text = "BRAWL";

        for(int i = 0; i < li.m_EventFX.Count; i++) {
            li.m_EventFX[i].GameObject.SetActive(false);
        }

        return li;
    }

    /// <summary>
    /// The button sound plays before dispatch, so an unknown badge type still plays it, then only
    /// logs an error.
    /// </summary>
    public void ButtonPressed() {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        switch(m_BadgeType) {
            case BadgeType.trackQuest:
                VillageManager.Instance.OpenMenu<menu_DailyGoalsAndAchievements>(
                    VillageManager.MenuType.Menu_DailyQuests,
                    (menu_DailyGoalsAndAchievements menu) => {
                        menu.Setup();
                    }
                );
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

    /// <summary>
    /// Event badges leave the click handling to the schedulable itself.
    /// </summary>
    private void EventButtonPressed() {
        m_Data.BadgeClicked();
    }

    private void OpenBrawlMenu() {
        VillageManager.Instance.OpenMenu<menu_Pvp>(
            VillageManager.MenuType.Menu_Pvp,
            (menu_Pvp menu) => {
                menu.Setup();
                menu.ShowSeasonRewards();
            }
        );
    }

    /// <summary>
    /// The text is assigned only when it differs from the last value written, so an unchanged
    /// string isn't set again every frame.
    /// </summary>
    private void Update() {
        if(m_Data != null) {
            string barText = m_Data.schedule.iconText;
            if (barText != m_LastBarText) {
                m_BarText.text = barText;
                m_LastBarText = barText;
            }
        }

        // The clamp stops a long frame from carrying time past the loop. With a loop of 3 s, a
        // timer at 2.9 plus a 0.5 s frame clamps to 3, replays the state once on track 0 without
        // looping, and restarts at 0.
        if(m_EventSkeletonGraphic != null) {
            m_FxTimer += Time.deltaTime;
            m_FxTimer = Mathf.Clamp(m_FxTimer, 0.0f, m_FxLoopTime);

            if(m_FxTimer >= m_FxLoopTime) {
                m_FxTimer = 0.0f;
                m_EventSkeletonGraphic.AnimationState.SetAnimation(0, m_FxStateName, false);
            }
        }
    }

    [Serializable]
	private partial class EventFX {
        /// <summary>
        /// A new entry starts with an empty state name and a 3 second loop time.
        /// </summary>
        public EventFX() {
            m_StateName = string.Empty;
            m_LoopTime = 3.0f;
        }

        public GSSchedule.EventType EventType { get { return m_EventType; } }
        public GameObject GameObject { get { return m_GameObject; } }
        public string StateName { get { return m_StateName; } }
        public float LoopTime { get { return m_LoopTime; } }
    }
}
