using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Description:  Our event link from xml defs to link an invasionBattle with a prefab.
/// </summary>
public partial class InvasionMapEventLink : EventLinkBase<InvasionEvent>
{
    public InvasionMapEventLink()
    {
        m_InitialPhase = Core.Str.EMPTY;
        // The first locator refresh happens after a quarter second rather than on the first frame.
        m_UpdateTimer = 0.25f; // Make it spin for a frame or so before the first accurate reading
    }

    void Awake()
    {
        m_ZoneLocators = new Dictionary<int, RectTransform>(DB.BattleDB.GetAllBattleZones().Count);
        m_ZoneIcons = new Dictionary<int, SpriteSwapper>(DB.BattleDB.GetAllBattleZones().Count);
        foreach (DB.BattleDB.BattleZone zone in DB.BattleDB.GetAllBattleZones().Values)
        {
            // Zones without a child named "Zone" plus the ID get no locator or icon and are
            // skipped by every later lookup.
            RectTransform locator = Core.Util.FindInTransformChildren(transform, "Zone" + zone.ID) as RectTransform;
            if (locator == null)
            {
                continue;
            }

            m_ZoneLocators.Add(zone.ID, locator);
            SpriteSwapper icon = locator.GetComponentInChildren<SpriteSwapper>();
            if (icon != null)
            {
                m_ZoneIcons.Add(zone.ID, icon);
            }
        }
        // Requires m_ZoneIcons to be filled, so it must run after the loop.
        HideAll();
        m_WaveTooltip = Instantiate(m_WaveTooltipPrefab);
        m_WaveTooltip.transform.SetParent(transform, false);
    }

    private void HideAll()
    {
        m_ZoneMarker.gameObject.SetActive(false);
        m_CurrentPhaseText.gameObject.SetActive(false);
        m_PhaseCompletePanelObject.SetActive(false);
        foreach (SpriteSwapper icon in m_ZoneIcons.Values)
        { icon.gameObject.SetActive(false); }
    }

    /// <summary>
    /// Only the first linked bounty event in its main phase with a resource sprite gives zone
    /// icons; if none exists, every icon stays hidden.
    /// </summary>
    protected override void OnSetup()
    {
        m_ZoneMarkerImage.SetSprite(m_Event.zoneMarkerImage);

        ProgressionEvent bountyProgressionEvent = null;
        List<GSEventPointRules> bountyProgressionRules = null;
        List<ISchedulable> linkedEvents = GSSchedule.ByLinkID(m_Event.schedule.linkingId);
        foreach (ISchedulable sched in linkedEvents)
        {
            ProgressionEvent progressionEvent = sched as ProgressionEvent;
            if (progressionEvent != null
                && progressionEvent.progressionType == GSProgressionEvent.ProgressionType.bounty
                && progressionEvent.schedule.state == ScheduleState.MainPhase
                && !Core.Str.IsEmpty(progressionEvent.GetResourceSprite()))
            {
                bountyProgressionEvent = progressionEvent;
                bountyProgressionRules = GSEventPointRules.ByEventID(bountyProgressionEvent.id);
                break;
            }
        }
        foreach (int zone in m_ZoneIcons.Keys)
        {
            SpriteSwapper zoneIcon = m_ZoneIcons[zone];
            // Icons are always hidden here; matching ones only get a sprite and are shown later by
            // the zoop in UpdateLocator.
            zoneIcon.gameObject.SetActive(false);

            if (bountyProgressionRules != null && GSEventPointRules.ZoneMatchesRule(zone, bountyProgressionRules))
            {
                zoneIcon.SetSprite(bountyProgressionEvent.GetResourceSprite());
                TooltipButton imageTooltip = zoneIcon.GetComponent<TooltipButton>();
                if (imageTooltip != null)
                {
                    imageTooltip.SetTooltip(bountyProgressionEvent.resourceTooltipID);
                }
            }
        }

        GSInvasionEventPhase phase = GSInvasionEventPhase.GetCurrentPhase(m_Event);
        if (phase != null)
        {
            // Recording the phase at setup stops the marker from zooping again for the same phase
            // while it is already visible.
            m_InitialPhase = phase.id;
        }
    }

    protected override void OnUpdate()
    {
        if (m_Event.schedule.state != ScheduleState.MainPhase)
        {
            // Outside the main phase everything is hidden every frame and the update timer is not
            // advanced.
            HideAll();
            return;
        }

        m_UpdateTimer -= Time.deltaTime;
        if (m_UpdateTimer < 0f)
        {
            m_UpdateTimer = 1f;
            UpdateLocator();
        }
    }

    private void UpdateLocator()
    {
        // Clear the locator
        m_ZoneText.text = Core.Str.EMPTY;
        string timer = TimeStringConverter.SecToString(GSInvasionEventPhase.TimeLeft(m_Event));
        m_TimerText.text = timer;
        m_HuntTargetText.text = LocUtil.Localize(m_Event.invasionTargetLoc);
        m_PhaseCompleteTimerText.text = timer;
        m_PhaseCompleteText.text = LocUtil.Localize(m_Event.phaseCompleteTimerLoc, LocUtil.Localize(m_Event.invasionTargetLoc));
        // Shown by default; hidden again further down when the current phase is still running.
        m_PhaseCompletePanelObject.SetActive(!Core.Str.IsEmpty(m_Event.phaseCompleteTimerLoc));
        m_CurrentPhaseText.gameObject.SetActive(false);
        foreach (SpriteSwapper zoneIcon in m_ZoneIcons.Values)
        {
            // Only icons that were given a sprite in OnSetup are animated in.
            if (zoneIcon.myImg != null && zoneIcon.myImg.sprite != null)
            {
                ZoopAnimation.StartZoop(zoneIcon.gameObject);
            }
        }

        // --------------------------------------------------------------
        // Update the hunt phase locator on the map
        // --------------------------------------------------------------
        GSInvasionEventPhase phase = GSInvasionEventPhase.GetCurrentPhase(m_Event);
        if (phase == null)
        {
            // Nothing should be active outside of the main event
            return;
        }

        // Get the current battle for the current phase
        DB.BattleDB.BattleDBItem invasionBattle = DB.BattleDB.GetBattleByName(phase.battle_name);
        if (invasionBattle == null)
        {
            // Nothing should be active outside of the main event
            return;
        }

        int zoneID = invasionBattle.zoneID;

        // The zone name is set even when the phase is complete, so the wave tooltip can still use
        // it.
        if (DB.BattleDB.s_BattleZones.ContainsKey(zoneID))
        {
            m_ZoneText.text = DB.BattleDB.s_BattleZones[zoneID].localizedName.ToUpper();
        }

        if (m_Event.IsCurrentPhaseComplete(phase))
        {
            // Current phase is complete, nothing to update on the map
            return;
        }

        m_CurrentPhaseText.text = LocUtil.Localize(m_Event.phaseTimerLoc, LocUtil.Localize(m_Event.invasionTargetLoc));
        m_CurrentPhaseText.gameObject.SetActive(!Core.Str.IsEmpty(m_Event.phaseTimerLoc));
        m_PhaseCompletePanelObject.SetActive(false);
        // While a phase is running, the bounty icons are hidden again after being zooped in above.
        foreach (SpriteSwapper zoneIcon in m_ZoneIcons.Values)
        { zoneIcon.gameObject.SetActive(false); }

        RectTransform locator;
        if (!m_ZoneLocators.TryGetValue(zoneID, out locator))
        {
            // no locator found. Should never really happen, but
            // should we get bad data, we'll just exit
            return;
        }


        // Zoops when the marker is hidden or the phase changed since the last zoop.
        if (!m_ZoneMarker.gameObject.activeInHierarchy || !Core.Str.Equals(m_InitialPhase, phase.id))
        {
            // this makes it zoop everytime a new phase starts while the panel is active. if its just opened it won't
            m_InitialPhase = phase.id;
            // Move the marker to the active battle
            m_ZoneMarker.transform.position = locator.transform.position;
            // The text panel stays hidden until the marker zoop finishes and calls ZoopButton.
            m_TextPanel.gameObject.SetActive(false);

            // check whether the zone is unlocked
            bool zoneIsLocked = true;
            // A zone counts as unlocked when at least one of its battles is unlocked; an empty
            // zone counts as locked.
            List<DB.BattleDB.BattleDBItem> battlesInZone = DB.BattleDB.GetBattlesInZone(invasionBattle.zoneID);
            foreach (DB.BattleDB.BattleDBItem battle in battlesInZone)
            {
                bool battleIsUnlocked = DB.BattleDB.BattleIsUnlocked(battle.ID);
                if (battleIsUnlocked)
                {
                    zoneIsLocked = false;
                    break;
                }
            }

            // set the image and label text for the locked/unlocked state of the zone
            m_ZoneLockedImage.gameObject.SetActive(zoneIsLocked);
            m_ZoneMarkerImage.gameObject.SetActive(!zoneIsLocked);

            ZoopAnimation.ForceZoop(m_ZoneMarker.gameObject, true, ZoopButton);
        }
    }

    private void ZoopButton()
    {
        // kick off anim after zoop (to prevent fighting code)
        ZoopAnimation.StartZoop(m_TextPanel.gameObject);
    }

    public void ButtonInvasionWaveTooltip()
    {
        // Uses the locked image shown for the last phase to pick which tooltip opens.
        if (m_ZoneLockedImage.gameObject.activeSelf)
        {
            Tooltip.Get().OpenTooltip("InvasionEvent_ZoneLocked");
        }
        else
        {
            m_WaveTooltip.SetUp(m_Event, m_ZoneText.text);
        }
    }
}
