using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Submenu used for displaying and managing daily and forever goals
/// </summary>
public partial class submenu_DailyGoals : submenu_DailyGoalsBase
{
	public bool TutorialGoalIsCollected { get { return m_TutorialGoalIsCollected; } }
    
    /// <summary>
    /// Updates the underlying BlitzPlayerPrefs var that specifies
    /// whether or not the user has seen the rules button.
    /// </summary>
    private bool RulesButtonSeen
    {
        get { return BlitzPlayerPrefs.GetInt("DAILYGOALS_RULES_SEEN", 0) == 1; }
        set { BlitzPlayerPrefs.SetInt("DAILYGOALS_RULES_SEEN", value ? 1 : 0); }
    }

    /// <summary>
    /// Unitys update function. Counts towards and attempts a quest refresh when
    /// the quest refresh timer has elapsed.
    /// </summary>
	private void Update()
	{
        // No countdown runs during the intro tutorial, so quests are never auto-refreshed there.
        if (IntroTutorialManager.isTutorial)
        {
            return;
        }

	    if (m_NextUpdateTimestamp != null)
	    {
	        // The nullable timestamp doubles as the on/off switch for the countdown; null means no
	        // refresh is pending.
	        float secondsLeft = DBTimeHelper.SecondsUntilTimestamp((int)m_NextUpdateTimestamp);
            
	        UpdateTimerText((int)secondsLeft);

	        //countdown has run out - refresh quests.
	        if (secondsLeft <= 0f)
            {
                // Clearing the timestamp before refreshing makes the refresh fire once, not every
                // frame, until SetupQuestsTimer sets a new one.
                m_NextUpdateTimestamp = null;
                RefreshQuests();
	        }
	    }
	}

    /// <summary>
    /// Sets the key quest GUI elements to mirror the key quest values.
    /// </summary>
    protected override void OnKeyQuestRefresh()
    {
        // A present key quest is shown in its own slot above the list, and the top scroll gradient
        // is swapped to match.
        if (m_KeyQuest != null)
        {
            m_KeyGoal.gameObject.SetActive(true);
            DailyQuestData questData = new DailyQuestData(m_KeyQuest,
                                                          OnGoButtonClicked,
                                                          OnCollectButtonClicked);

            m_KeyGoal.Setup(questData);
            if (m_ScrollRectEdges != null)
            {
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

    /// <summary>
    /// Called when [setup]. Initializes quest timers and such.
    /// </summary>
	protected override void OnSetup()
	{
	    SetupQuestsTimer();
        //In the tutorial we cannot wait for the quest regenerate. We need to progress.
        if (IntroTutorialManager.isTutorial && m_ActiveQuests.Count == 0)
        {
            // An empty list in the tutorial counts as collected, so the tutorial can move on
            // without waiting for new quests.
            m_TutorialGoalIsCollected = true;
        }
        CheckRulesButtonSeen();
	}

    /// <summary>
    /// Called when [rewards collected]. Updates the list after the players has
    /// collected rewards from an quest.
    /// </summary>
    /// <param name="activeQuest">The active quest.</param>
    /// <param name="targetTransform">Target transform for particles</param>
    protected override void OnRewardsCollected(ActiveQuest activeQuest, RectTransform targetTransform)
	{
        // The empty-list marker is updated here because the collected quest was already removed
        // from m_ActiveQuests.
        m_EmptyListObject.SetActive(m_ActiveQuests.Count == 0);
        m_TutorialGoalIsCollected = true;
    }

    /// <summary>
    /// Called when [quests refreshed]. Updates the timers. The rest is handled in the base.
    /// </summary>
    protected override void OnQuestsRefreshed()
    {
		SetupQuestsTimer();
	}

    /// <summary>
    /// Gets the visible quests from the QuestManager.
    /// </summary>
    protected override IEnumerable<ActiveQuest> GetVisibleQuests()
    {
        return QuestManager.Instance.GetVisibleQuests();
    }

    /// <summary>
    /// Sets up the quests timer.
    /// </summary>
    private void SetupQuestsTimer()
    {
        //trigger empty list notification.
        m_EmptyListObject.SetActive(m_ActiveQuests.Count == 0);

        //Check if the player has already collected a daily goal
        int stopShowingGoalTipKey = GSProperties.ByIdAsInt("stop showing goal tips key");
        // The timer is shown only once the user holds this key; otherwise no refresh timestamp is
        // set and Update does nothing.
        bool activateGoalTimer = BlitzHelper.currentUser.HasKey(stopShowingGoalTipKey);
        m_NewQuestTimerContainer.SetActive(activateGoalTimer);
        if (activateGoalTimer)
        {
            //always display the refresh timer at the end of day which is informed by the backend (database).	   
            //server is multiplied by 3600 since the database is declared in hours while the unit is second.
            m_NextUpdateTimestamp = (int)DBTimeHelper.NextUTCMidnightTimestamp(GSProperties.ByIdAsInt("UTC offset daily goals")*3600);
        }
	}

    /// <summary>
    /// Calculates the update timestamp for the quests.
    /// </summary>
    /// <param name="questExpireTimestamp">The quest expire timestamp.</param>
    private int GetClampedUpdateTimestamp(int questExpireTimestamp)
    {
        // The wait is capped at the current time plus this duration, for example an expiry 10000 s
        // away with a cap of 3600 gives now + 3600.
        int cachedMaxSyncTimer = GSProperties.ByIdAsInt("max goal refresh duration");

        //time until we sync if something with timestamps is wrong.
        int maxUpdateTimestamp = (int)DBTimeHelper.GetCurrentDBTimestamp() + cachedMaxSyncTimer;

        //return the timestamp that is earliest.
        return Mathf.Min(questExpireTimestamp, maxUpdateTimestamp);
    }

    /// <summary>
    /// Updates the timer text.
    /// </summary>
    /// <param name="timeRemaining">The time remaining.</param>
    private void UpdateTimerText(int timeRemaining)
    {
        string timeString = TimeStringConverter.SecToString(timeRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        m_NewQuestTimerText.text = LocUtil.Localize("TXT_UI_NewDailyGoals", new object[] { timeString });
    }

    /// <summary>
    /// Called when [rules button clicked].
    /// </summary>
    public void OnRulesButtonClicked()
    {
        // The tween is stopped and the flag saved only on the first click; later clicks do
        // nothing.
        if (!RulesButtonSeen)
        {
            if (m_RulesButtonTween != null)
            {
                m_RulesButtonTween.Stop();
            }

            RulesButtonSeen = true; 
        }
    }

    /// <summary>
    /// Checks if the user has seen the rules button.
    /// If they have not seen it and the required tween is available,
    /// it will start playing.
    /// </summary>
    private void CheckRulesButtonSeen()
    {
        // The hint tween plays only until the user has clicked the rules button once.
        if (!RulesButtonSeen && m_RulesButtonTween != null)
        {
            m_RulesButtonTween.PlayForward();
        }
    }
}
