/*
 * Builds a menu listing a guild's raid teams for one titan phase, ranked by total power, and lets
 * the player switch phases through tabs. Setup stores the event data, picks a starting phase, then
 * fills the header, the team list and the tabs, in that order, because both the list and the tab
 * highlight read the chosen phase. Clicking a different tab changes that shared phase, destroys
 * the listed objects and rebuilds them.
 */
#region

using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

public partial class menu_EventRaidGuildTeams : GameMenu, IGameMenu
{
    #region Setup

    private menu_EventRaidGuildTeams()
    {
        m_Tabs = new List<RaidEventGuildTeamsTab>();
    }

    public void Setup(RaidEventData raidEventData)
    {
        m_EventData = raidEventData;
        // Damage-driven events have no titan phases to pick from, so the list is built for Invalid
        // and the tab row is hidden later; other events start on Dormant.
        if (m_EventData.Event.PhaseDriver == GSRaidEventPhase.PhaseDriver.Damage) {
            m_Phase = GSRaidEventPhase.TitanPhase.Invalid;
        }
        else {
            m_Phase = GSRaidEventPhase.TitanPhase.Dormant;
        }
        SetupStatic();
        SetupTeams();
        SetupTabs();
    }
    
    public void ChangeTopConfig()
    {
        VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
    }

    private void SetupStatic()
    {
        m_HeaderText.text = LocUtil.Localize("TXT_UI_EventRaid_GuildTeamsTitle");

        GSRaidEvent raidEvent = GSStaticData<GSRaidEvent>.ByID(m_EventData.EventID);

        m_DescriptionText.text = LocUtil.Localize("TXT_UI_EventRaid_GuildTeamsDescription", raidEvent.TeamsPerGuild);

        int guildFlag = GetGuildFlag();
        if (guildFlag != -1) {
            m_GuildBadgeImage.gameObject.SetActive(true);
            m_GuildBadgeImage.SetSprite(VillageManager.Instance.GetGuildFlag(guildFlag), false);
        }
        else {
            m_GuildBadgeImage.gameObject.SetActive(false);
        }
    }

    private void SetupTeams()
    {
        GSRaidEvent raidEvent = GSStaticData<GSRaidEvent>.ByID(m_EventData.EventID);
        List<RaidEventScrollBoxTeamData> data = new List<RaidEventScrollBoxTeamData>();

        foreach(KeyValuePair<int, List<RaidEventUnitData>> kvp in m_EventData.GetGuildTeamsByPhase(m_Phase)) {
            data.Add(new RaidEventScrollBoxTeamData(m_EventData, m_Phase, kvp.Value));
        }

        // Comparing y to x sorts by descending power, so index 0 is the strongest team; List.Sort
        // is not stable, so teams with equal power may come out in either order.
        data.Sort((x, y) => y.TotalPower.CompareTo(x.TotalPower));

        bool spawnedSpacer = false;
        for(int i = 0; i < data.Count; i++) {
            // Only the first TeamsPerGuild teams in the sorted order get the qualifying flag.
            data[i].SetPlacement(i, i < raidEvent.TeamsPerGuild);

            CreateTeamObject(data[i]);

            // One spacer goes right after the last qualifying team, and only when more teams
            // follow. With TeamsPerGuild 3 and five teams it lands after index 2; with exactly
            // three teams none is made.
            if (!spawnedSpacer && i >= raidEvent.TeamsPerGuild - 1 && i < data.Count - 1) {
                CreateSpacer();
                spawnedSpacer = true;
            }
        }
    }

    private void SetupTabs()
    {
        if (m_EventData.Event.PhaseDriver == GSRaidEventPhase.PhaseDriver.Damage) {
            m_TabContainer.SetActive(false);
        }
        else {
            m_TabContainer.SetActive(true);
            // The template is enabled while cloning so each copy starts active, then hidden again
            // at the end so only the copies show.
            m_TabExample.SetActive(true);

            Array values = Enum.GetValues(typeof(GSRaidEventPhase.TitanPhase));

            for (int i = 0; i < values.Length; i++) {
                GSRaidEventPhase.TitanPhase phase = (GSRaidEventPhase.TitanPhase)values.GetValue(i);

                // Invalid gets no tab, so there is one tab per real phase.
                if (phase == GSRaidEventPhase.TitanPhase.Invalid) {
                    continue;
                }

                GameObject gameObj = Instantiate(m_TabExample, m_TabContainer.transform, false);
                RaidEventGuildTeamsTab tab = gameObj.GetComponent<RaidEventGuildTeamsTab>();

                tab.Setup(m_EventData, phase, OnTabClicked);

                tab.SetActive(phase == m_Phase);

                m_Tabs.Add(tab);
            }

            m_TabExample.SetActive(false);
        }
    }
    #endregion Setup

    #region Helpers
    private void DestroyTeamObjects()
    {
        // Destroy only takes effect later in the frame, so the children are also detached to empty
        // the content at once, before SetupTeams adds new ones.
        foreach (Transform child in m_ScrollRect.content) {
            Destroy(child.gameObject);
        }

        m_ScrollRect.content.DetachChildren();
    }
    #endregion Helpers

    #region Event Handlers

    private void OnTabClicked(GSRaidEventPhase.TitanPhase phase)
    {
        // Clicking the current tab again does nothing, so the list is not rebuilt needlessly.
        if (m_Phase == phase) {
            return;
        }

        m_Phase = phase;
        for (int i = 0; i < m_Tabs.Count; i++) {
            m_Tabs[i].SetActive(m_Tabs[i].Phase == m_Phase);
        }

        DestroyTeamObjects();
        SetupTeams();
    }
    #endregion Event Handlers

    #region Create Objects

    private void CreateTeamObject(RaidEventScrollBoxTeamData data)
    {
        GameObject gameObj = Instantiate(m_TeamPrefab, m_ScrollRect.content, false);
        listItem_RaidEventTeam teamScript = gameObj.GetComponent<listItem_RaidEventTeam>();
        teamScript.Setup(data);
    }

    private void CreateSpacer()
    {
        GameObject gameObj = Instantiate(m_SpacerPrefab, m_ScrollRect.content, false);
        listItem_RaidEventTeamSpacer teamSpacerScript = gameObj.GetComponent<listItem_RaidEventTeamSpacer>();
        teamSpacerScript.Setup(m_EventData);
    }
    #endregion Create Objects

    #region Getters

    private int GetGuildFlag()
    {
        // Without a guild, or without guild info, the flag index falls back to 0.
        if (BlitzHelper.currentUser.guild == null)
            return 0;
        
        return BlitzHelper.currentUser.guild.guildInfo == null ? 0 : BlitzHelper.currentUser.guild.guildInfo.flag;
    }
    #endregion Getters
}
