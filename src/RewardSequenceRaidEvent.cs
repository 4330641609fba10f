/*
 * Runs the raid-event result screen. It starts the banner Spine animation, whose named events
 * trigger the trumpets and confetti, the stats panel and the reward list in turn. PlaySequence
 * records the damage dealt and works back from it to the pre-battle raid progress. Once the stats
 * panel has zoomed in, Update animates the phase progress bar from that starting value up to the
 * current total, switching to the next phase goal when one is passed. Rank and damage texts, a
 * one-time rage points tooltip, and the okay and share buttons complete the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine;
using I2.Loc;

public partial class RewardSequenceRaidEvent : MonoBehaviour
{

    // ------------------------------------------------------------------------

    // animation.
    private static readonly string TRUMPETS_SPINE_EVENT_NAME = "Trumpets_Trigger";
    private static readonly string STATS_EVENT_NAME = "Middle_Stats_Trigger";
    private static readonly string REWARDS_EVENT_NAME = "1_Slot_Trigger";
    private static readonly string UNSUBTITLED_LANGUAGE = "English (United States)";
    private static readonly float PROGRESS_ANIMATION_DURATION = 2.5f;

    // share.
    private static readonly string SHARED_TOOLTIP_ID = "raid event run shared";

    /// <summary>
    /// Stored as 0 or 1 in player prefs; an unset key reads as not seen.
    /// </summary>
    private bool HasSeenRagePointsTooltip
    {
        get { return BlitzPlayerPrefs.GetInt(RAGE_POINTS_TOOLTIP_KEY, 0) == 1; }
        set { BlitzPlayerPrefs.SetInt(RAGE_POINTS_TOOLTIP_KEY, value ? 1 : 0); }
    }

    public void PlaySequence(ServerObjects.ServerObj_Response response)
    {
        gameObject.SetActive(true);

        // The boss icon is replaced only when the battle has a boss with a non-empty icon path.
        if (BattleInitData.boss != null && !Core.Str.IsEmpty(BattleInitData.boss.bossIcon))
        {
            m_BossIcon.SetSprite(BattleInitData.boss.bossIcon, false);
        }

        // Reward animation.
        m_RewardsAnimation.Initialize(response, 0);

        // Animations..
        m_BannerAnimationSequence.SpineEvent += OnSpineEvent;
        // The banner drives the rest of the screen through OnSpineEvent and starts before the raid
        // checks below. If those checks fail, the banner still plays but the stats are never
        // filled.
        m_BannerAnimationSequence.Play();
        
        // Raid Stats.
        if (BattleInitData.raidEvent == null)
        {
            Debug.LogError("RewardSequenceRaidEvent.Initialize: Current raid event is null.");
            return;
        }

        RaidEventData eventData = Singleton<RaidEventManager>.Instance.GetCachedEventData(BattleInitData.raidEvent.id);
        if (eventData == null)
        {
            Debug.LogError("RewardSequenceRaidEvent.Initialize: Raid event data is null.");
            return;
        }

        m_DamageDealt = BattleManager.Instance().GetBossDamageDealt();
        m_FinalProgress = BattleInitData.raidEvent.GetCurrentProgress();
        // The pre-battle progress is rebuilt by subtracting this battle's damage from the current
        // total: a total of 12000 after 3000 damage starts the bar at 9000.
        m_InitialProgress = m_FinalProgress - m_DamageDealt;
        m_CurrentProgress = m_InitialProgress;

        m_YourRank = eventData.PersonalRank;
        m_GuildRank = eventData.GuildRank;

        // Phase goals must be set before UpdatePhaseProgress, which does nothing while either goal
        // is null.
        UpdatePhase();
        UpdatePhaseProgress();

        LocUtil.AssignText(m_DamageText, GameUtil.FormatNumber(m_DamageDealt));
        LocUtil.AssignText(m_YourRankText, GameUtil.FormatNumber(m_YourRank));
        LocUtil.AssignText(m_GuildRankText, GameUtil.FormatNumber(m_GuildRank));

        // Rage Points.
        ShowRagePointsTooltip();
    }

    public void ButtonOkay()
    {
        // Leaves the raid result screen for the village.
        Singleton<PostBattleClearManager>.Instance.EnterVillage();
    }

    public void ButtonShare()
    {
        // The button is greyed out and disabled at once, so each result screen can share only
        // once.
        UIDesaturater.SetDesaturated(m_SharedButton.gameObject, true);
        m_SharedButton.interactable = false;

        // Guild mates.
        string teammateName = Singleton<RaidEventManager>.Instance.GetCachedEventData(BattleInitData.eventID).NextAvailableTeamUserName;

        // Hero data.
        var characterStrippedDown = BattleManager.Instance().characterManager.BaseHeros().ToArray();

        // The teammate name comes from the cached data for BattleInitData.eventID. The response
        // callback is empty, so the outcome of the share is ignored.
        ServerManager.Instance.SendMsg_TeamShareRaid(m_DamageDealt, teammateName, characterStrippedDown, (ServerObjects.ServerObj_Response resp) => { });
    }


    public void ButtonsEvent()
    {
        // Awake hid both buttons; this zooms them in.
        ZoopAnimation.StartZoop(m_OkayButton.gameObject, true);
        ZoopAnimation.StartZoop(m_SharedButton.gameObject, true);
    }

    private void TrumpetsEvent()
    {
        m_TrumpetsAnimationSequence.Play();

        if (m_LeftConfettiEmitter != null)
        {
            m_LeftConfettiEmitter.gameObject.SetActive(true);
            m_LeftConfettiEmitter.Clear();
            // Clear plus Simulate to time zero with restart resets the emitter and its children,
            // so the confetti starts fresh even if it played before.
            m_LeftConfettiEmitter.Simulate(0f, true, true);
            m_LeftConfettiEmitter.Play();
        }

        if (m_RightConfettiEmitter != null)
        {
            m_RightConfettiEmitter.gameObject.SetActive(true);
            m_RightConfettiEmitter.Clear();
            m_RightConfettiEmitter.Simulate(0f, true, true);
            m_RightConfettiEmitter.Play();
        }
    }

    private void StatsEvent()
    {
        // The progress bar starts counting only after the stats panel has finished zooming in.
        ZoopAnimation.StartZoop(m_StatsAnimation.gameObject, true, delegate
        {
            ProgressEvent();
        });
    }

    private void RewardsEvent()
    {
        ZoopAnimation.StartZoop(m_RewardsAnimation.gameObject, true);
        // The reward items animate in a coroutine owned by this component, so deactivating this
        // object stops them.
        m_RewardsAnimationCoroutine = StartCoroutine(m_RewardsAnimation.RewardListItemAnimate());
    }

    private void ProgressEvent()
    {
        // Update reads this flag, and nothing here clears it. Once the timer passes the duration,
        // the bar stays at the final value.
        m_ProgressAnimationPlaying = true;
        m_ProgressAnimationTimer = 0f;
    }

    // Single event handler for the banner spine animation since AnimationSequences don't account for spine events.
    private void OnSpineEvent(Spine.AnimationState state, int trackIndex, Spine.Event spineEvent)
    {
        // Events with any other name are ignored.
        if (Core.Str.Equals(spineEvent.Data.name, TRUMPETS_SPINE_EVENT_NAME))
        {
            TrumpetsEvent();
        }
        else if (Core.Str.Equals(spineEvent.Data.name, STATS_EVENT_NAME))
        {
            StatsEvent();
        }
        else if (Core.Str.Equals(spineEvent.Data.name, REWARDS_EVENT_NAME))
        {
            RewardsEvent();
        }
    }

    private void UpdatePhase()
    {
        // Finds the phase that contains the current progress and the phase after it. If either
        // phase, or either goal, is missing, the error is logged and the previous goals stay in
        // place.
        GSRaidEventPhase currPhase = GSRaidEventPhase.GetPhaseFromProgress(BattleInitData.eventID, m_CurrentProgress);
        GSRaidEventPhase nextPhase = GSRaidEventPhase.GetNextPhaseFromProgress(BattleInitData.eventID, m_CurrentProgress);

        if (currPhase == null)
        {
            Debug.LogError("RewardSequenceRaidEvent.Initialize: Current raid event phase is null.");
            return;
        }

        if (nextPhase == null)
        {
            Debug.LogError("RewardSequenceRaidEvent.Initialize: Next raid event phase is null.");
            return;
        }

        m_CurrentRaidEventPhaseGoal = currPhase.ProgressionEventGoal;
        m_NextRaidEventPhaseGoal = nextPhase.ProgressionEventGoal;

        // sanity checks.
        if (m_CurrentRaidEventPhaseGoal == null)
        {
            Debug.LogError("RewardSequenceRaidEvent.Initialize: Current raid event phase goal is null.");
            return;
        }

        if (m_NextRaidEventPhaseGoal == null)
        {
            Debug.LogError("RewardSequenceRaidEvent.Initialize: Next raid event phase goal is null.");
            return;
        }
    }

    private void UpdatePhaseProgress()
    {
        if (m_CurrentRaidEventPhaseGoal == null || m_NextRaidEventPhaseGoal == null)
        {
            return;
        }

        // Normalize the progress to the current overall phase.  Also ensures a phase mismatch
        // doesn't overflow the fill amount.
        long overallProgress = m_CurrentProgress;
        // When the two goals differ, both progress and target are measured from the current
        // phase's goal: goals of 10000 and 25000 with progress 16000 give a fill of 6000 / 15000 =
        // 0.4. When they share an id, raw progress is divided by the goal.
        long overallProgress_Goal = m_NextRaidEventPhaseGoal.requiredCount;
        if (!Core.Str.Equals(m_CurrentRaidEventPhaseGoal.id, m_NextRaidEventPhaseGoal.id))
        {
            overallProgress -= m_CurrentRaidEventPhaseGoal.requiredCount;
            overallProgress_Goal -= m_CurrentRaidEventPhaseGoal.requiredCount;
        }

        // Set the progress bar fill amount.
        float fillAmount = Mathf.Clamp01(overallProgress / (float)overallProgress_Goal);
        m_ProgressBar.fillAmount = fillAmount;

        // Set the progress text to reflect raw current value.
        LocUtil.AssignText(m_ProgressText, Core.Str.Build(GameUtil.FormatNumber(m_CurrentProgress), " / ", GameUtil.FormatNumber(m_NextRaidEventPhaseGoal.requiredCount)));
    }

    private void AnimatePhaseProgress()
    {
        m_ProgressAnimationTimer += Time.deltaTime;

        // Normalized time over PROGRESS_ANIMATION_DURATION is shaped by the curve and then used to
        // lerp from initial to final progress. If the curve returns 0.5, progress from 9000 to
        // 12000 shows 10500.
        float percent = Mathf.Clamp01(m_ProgressAnimationTimer / PROGRESS_ANIMATION_DURATION);
        percent = m_ProgressAnimationCurve.Evaluate(percent);

        // EPSILON is added before flooring, so a float result a hair below a whole number doesn't
        // drop by one.
        m_CurrentProgress = Mathf.FloorToInt(Mathf.Lerp(m_InitialProgress, m_FinalProgress, percent) + Core.Util.EPSILON);

        // There was a phase transition, update it.
        if (m_CurrentRaidEventPhaseGoal != null && m_CurrentProgress > m_CurrentRaidEventPhaseGoal.requiredCount)
        {
            // Crossing the current goal re-selects the phases, so the bar refills against the new
            // goal.
            UpdatePhase();
        }

        UpdatePhaseProgress();
    }

    private void Awake()
    {
        // The buttons are disabled by default since they're the last thing to animate and need to not appear until then.
        m_OkayButton.gameObject.SetActive(false);
        m_SharedButton.gameObject.SetActive(false);

        // The animation containers start disabled so they don't suddenly appear on the screen.
        m_StatsAnimation.gameObject.SetActive(false);
        m_RewardsAnimation.gameObject.SetActive(false);

        // The subtitle shows unless the current language is the unsubtitled one.
        m_SubtitleText.gameObject.SetActive(!Core.Str.Equals(LocalizationManager.CurrentLanguage, UNSUBTITLED_LANGUAGE));
    }

    private void Update ()
    {
        if (m_ProgressAnimationPlaying)
        {
            // Runs each frame only after ProgressEvent has started the animation.
            AnimatePhaseProgress();
        }
    }

    /// <summary>
    /// The shows the tooltip explaining raid rage and its rewards.  It is only shown once for
    /// a new player at the start of their first raid.
    /// </summary>
    [ContextMenu("Rage Points Tooltip")]
    void ShowRagePointsTooltip()
    {
        if (HasSeenRagePointsTooltip)
        {
            m_RagePointsTooltipContainer.gameObject.SetActive(false);
            return;
        }

        // If the reward list has no rage points item, the tooltip is hidden and the flag stays
        // unset, so it can still appear on a later result screen that grants that item.
        Transform rewardItemTrans = m_RewardsAnimation.GetRewardTransform(RAGE_POINTS_ITEM_ID);
        if (rewardItemTrans == null)
        {
            m_RagePointsTooltipContainer.gameObject.SetActive(false);
            return;
        }

        // Move it to the reward item location.  Since this happenes once a player's lifetime and it matters only for
        // brand new players, we can do this on every call and save ourselves some extra bookkeeping.
        m_RagePointsTooltipContainer.SetParent(rewardItemTrans, false);
        // Parenting without keeping world position and zeroing the anchored position pins the
        // tooltip onto the reward item.
        m_RagePointsTooltipContainer.anchoredPosition = Vector2.zero;

        // It will be seen now, anyway.
        HasSeenRagePointsTooltip = true;

        // The seen flag is already saved before the tooltip zooms in, so it won't reappear even if
        // this screen closes early.
        ZoopAnimation.StartZoop(m_RagePointsTooltipContainer.gameObject, true);

        // Populate the texts from the gs file.
        GSTooltip tooltip = GSStaticData<GSTooltip>.ByID("Event_RaidRagePoints");
        m_RagePointsTooltipHeaderText.text = tooltip.localizedHeaderText;
        m_RagePointsTooltipInfoText.text = tooltip.localizedInfoText;
    }
}
