/*
 * Fills a guild raid-event team list. Setup sets the header and description text, and shows the
 * guild badge only when the current user has guild info. It then wraps each guild team in a
 * display record, sorts the records by total power from highest to lowest, and instantiates one
 * list item per team into the scroll content. One spacer goes after the last qualifying rank, but
 * only when more teams follow it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_EventRaidGuildTeams : GameMenu, IGameMenu
{

	public void Setup(RaidEventData raidEventData)
	{
		m_EventData = raidEventData;
		m_HeaderText.text = LocUtil.Localize("TXT_UI_EventRaid_GuildTeamsTitle");
		GSRaidEvent GSRaidEvt = GSStaticData<GSRaidEvent>.ByID(m_EventData.EventID);
		m_DescriptionText.text = LocUtil.Localize("TXT_UI_EventRaid_GuildTeamsDescription", GSRaidEvt.TeamsPerGuild);

		int flag = GetGuildFlag();
		if (flag != -1)
		{
			m_GuildBadgeImage.gameObject.SetActive(true);
			m_GuildBadgeImage.SetSprite(VillageManager.Instance.GetGuildFlag(flag), false);
		}
		else
			m_GuildBadgeImage.gameObject.SetActive(false);

		List<RaidEventScrollBoxTeamData> TeamsToSortList = new List<RaidEventScrollBoxTeamData>();
		foreach (KeyValuePair<int,RaidEventUnitData[]> teamData in m_EventData.GetAllGuildTeams())
		{
			TeamsToSortList.Add(new RaidEventScrollBoxTeamData(teamData.Value));
		}

		// sort descending order by total power
		TeamsToSortList.Sort((x, y) => y.TotalPower.CompareTo(x.TotalPower));

		bool bCheckpointPlaced = false;

		for (int i = 0; i < TeamsToSortList.Count; ++i)
		{
			// Passes the zero-based rank and whether that rank is below TeamsPerGuild, so with
			// TeamsPerGuild 3 the ranks 0 to 2 qualify.
			TeamsToSortList[i].SetPlacement(i, i < GSRaidEvt.TeamsPerGuild);
			CreateTeamObject(TeamsToSortList[i]);

			//Try to place the spacer in the list after if we are greater than or equal to the qualify checkpoint so we can show scrolling.
			if (!bCheckpointPlaced)
			{
				// With TeamsPerGuild 3 and five teams, the spacer lands after index 2. With
				// exactly three teams, index 2 is the last team, so no spacer is added.
				if (i >= GSRaidEvt.TeamsPerGuild - 1 && i < TeamsToSortList.Count - 1)
				{
					CreateSpacer();
					bCheckpointPlaced = true;
				}
			}
		}
	}

	public void ChangeTopConfig()
	{
		VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
	}

	private void CreateTeamObject(RaidEventScrollBoxTeamData data)
	{
		// Passing false for worldPositionStays lets each item take its position from the scroll
		// content's layout.
		GameObject newObject = Instantiate(m_TeamPrefab, m_ScrollRect.content, false) as GameObject;
		listItem_RaidEventTeam teamObj = newObject.GetComponent<listItem_RaidEventTeam>();
		teamObj.Setup(data);
	}

	private void CreateSpacer()
	{
		GameObject newObject = Instantiate(m_SpacerPrefab, m_ScrollRect.content, false) as GameObject;
		listItem_RaidEventTeamSpacer spacerObj = newObject.GetComponent<listItem_RaidEventTeamSpacer>();
		spacerObj.Setup(m_EventData);
	}

	private int GetGuildFlag()
	{
		// Returns -1 when the user has no guild or no guild info, and Setup hides the badge for
		// that value.
		return BlitzHelper.currentUser.guild == null || BlitzHelper.currentUser.guild.guildInfo == null ? -1 : BlitzHelper.currentUser.guild.guildInfo.flag;
	}
}
