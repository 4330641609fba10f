/*
 * Drives the daily goals submenu on top of its base class. Update counts down to the next daily
 * refresh and requests a new quest list when the time runs out. SetupQuestsTimer sets that
 * deadline after setup and after every refresh. OnKeyQuestRefresh shows or hides the separate key
 * goal. A stored flag keeps the rules button pulsing until it is first clicked.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;
using Tweening;

///-----------------------------------------------------------------------------

public partial class submenu_DailyGoals : submenu_DailyGoalsBase
{
    ///-----------------------------------------------------------------------------

    private bool RulesButtonSeen
    {
        get
        {
            // True only when the stored value is exactly 1; a missing key reads as 0, meaning not
            // yet seen.
            return BlitzPlayerPrefs.GetInt("DAILYGOALS_RULES_SEEN", 0) == 1;
        }

        set
        {
            BlitzPlayerPrefs.SetInt("DAILYGOALS_RULES_SEEN", value == true ? 1 : 0);
        }
    }

    ///-----------------------------------------------------------------------------

    void Update()
    {
        // While the intro tutorial runs, the timer text is not updated and no automatic refresh
        // happens.
        if (IntroTutorialManager.isTutorial)
        {
            return;
        }

        // Update quest timer text
        if (m_NextUpdateTimestamp != null)
        {
            // Becomes zero or negative once the deadline has passed; the cast below truncates
            // fractions.
            float secondsUntilUpdate = DBTimeHelper.SecondsUntilTimestamp(m_NextUpdateTimestamp.Value);
            UpdateTimerText((int)secondsUntilUpdate);

            // Update active quests if timer reaches zero
            if (secondsUntilUpdate <= 0)
            {
                // Cleared before refreshing so later frames do not request another refresh.
                // OnQuestsRefreshed calls SetupQuestsTimer, which sets a new deadline only if the
                // key is owned.
                m_NextUpdateTimestamp = null;
                RefreshQuests();
            }
        }
    }

    ///-----------------------------------------------------------------------------

    protected override void OnKeyQuestRefresh()
    {
        // Show key goal if there is one
        if (m_KeyQuest != null)
        {
            m_KeyGoal.gameObject.SetActive(true);

            // The key goal uses the same Go and Collect handlers as the scroll box entries.
            DailyQuestData keyQuestData = new DailyQuestData(m_KeyQuest, OnGoButtonClicked, OnCollectButtonClicked);
            m_KeyGoal.Setup(keyQuestData);

            if (m_ScrollRectEdges != null)
            {
                // The top scroll gradient switches to match whether a key goal sits above the
                // list.
                m_ScrollRectEdges.SwapTopGradient(m_KeyGoalGradient);
            }
        }
        else
        {
            m_KeyGoal.gameObject.SetActive(false);

            if (m_ScrollRectEdges != null)
            {
                m_ScrollRectEdges.SwapTopGradient(m_NormalScrollGradient);
            }
        }
    }

    protected override void OnSetup()
    {
        SetupQuestsTimer();

        // Sanity check to make sure the player is supposed to have at least 1 goal during the tutorial
        bool isValidTutorialState = !menu_DailyGoalsAndAchievements.s_CollectingTutorialGoal || m_ActiveQuests.Count != 0;
        if (!isValidTutorialState)
        {
            Core.Str.AddLine("Currently active quests: ");
            foreach (ActiveQuest quest in BlitzHelper.currentUser.activeQuests)
            {
                Core.Str.AddLine(quest.questID.ToString());
            }
            Singleton<AnalyticsManager>.Instance.DoError("submenu_DailyGoals.OnSetup: Trying to collect the tutorial goal but this player has no active goals.", Core.Str.Finish());
            menu_DailyGoalsAndAchievements.s_CollectingTutorialGoal = false;
        }

        CheckRulesButtonSeen();
    }

    protected override void OnRewardsCollected()
    {
        m_EmptyListObject.SetActive(m_ActiveQuests.Count == 0);
        // Any completed collection ends the tutorial-goal state.
        menu_DailyGoalsAndAchievements.s_CollectingTutorialGoal = false;

    }

    protected override void OnQuestsRefreshed()
    {
        SetupQuestsTimer();
    }

    protected override IEnumerable<ActiveQuest> GetVisibleQuests()
    {
        return QuestManager.Instance.GetVisibleQuests();
    }

    ///-----------------------------------------------------------------------------

    private void SetupQuestsTimer()
    {
        // Display no quests text if there are none
        m_EmptyListObject.SetActive(m_ActiveQuests.Count == 0);

        // Hide timestamp container if key not seen
        int newQuestTimerKey = GSProperties.ByIdAsInt("stop showing goal tips key");
        bool keySeen = BlitzHelper.currentUser.HasKey(newQuestTimerKey);

        // Without the key, the countdown is hidden and m_NextUpdateTimestamp is left as it was.
        m_NewQuestTimerContainer.SetActive(keySeen);

        if (keySeen)
        {
            // The property is in hours and is converted to seconds; for example, 2 becomes 7200.
            m_NextUpdateTimestamp = (int)DBTimeHelper.NextUTCMidnightTimestamp(GSProperties.ByIdAsInt("UTC offset daily goals") * 3600);
        }
    }

    private int GetClampedUpdateTimestamp(int questExpireTimestamp)
    {
        // Clamp update timer to the maximum refresh duration
        int maxUpdateTimestamp = GSProperties.ByIdAsInt("max goal refresh duration");
        int maxPossibleTimestamp = (int)DBTimeHelper.GetCurrentDBTimestamp() + maxUpdateTimestamp;
        // Returns the earlier of the quest expiry and now plus the maximum. For example, with now
        // at 1000 and a maximum of 3600, an expiry of 5000 yields 4600.
        return Mathf.Min(questExpireTimestamp, maxPossibleTimestamp);
    }

    private void UpdateTimerText(int timeRemaining)
    {
        string timeString = TimeStringConverter.SecToString(timeRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        m_NewQuestTimerText.text = LocUtil.Localize("TXT_UI_NewDailyGoals", timeString);
    }

    ///-----------------------------------------------------------------------------

    public void OnRulesButtonClicked()
    {
        if (!RulesButtonSeen)
        {
            ScaleTween buttonTween = m_RulesButtonTween;
            if (buttonTween != null)
            {
                // Stops the pulse started by CheckRulesButtonSeen.
                buttonTween.Stop();
            }

            // Persisting the flag keeps the pulse from replaying on later setups.
            RulesButtonSeen = true;
        }
    }

    private void CheckRulesButtonSeen()
    {
        if (!RulesButtonSeen)
        {
            // Make rules button pop
            ScaleTween buttonTween = m_RulesButtonTween;
            if (buttonTween != null)
            {
                // Plays only while the rules have not been opened.
                buttonTween.PlayForward();
            }
        }
    }
}
