/*
 * Shows a promote or demote rank list for one guild member and reports the picked rank through a
 * callback. Initialize labels the rows from the highest GuildRank down and marks the target's
 * current rank in yellow. It greys out and disables the rows the viewer may not choose.
 * OnSelectRank turns a row number back into a rank, stores it for GetSelectedRank and invokes the
 * stored callback.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class GuildRankSelector : MonoBehaviour
{
	public GuildRank GetSelectedRank()
	{
		return selectedRank;
	}

	public void Initialize(bool promote, GuildMember member, UnityAction changeRank)
	{
		target = member;
		if (promote)
		{
			titleText.text = ScriptLocalization.TXT_UI_GuildMembers_Promote.ToUpper();
		}
		else
		{
			titleText.text = ScriptLocalization.TXT_UI_GuildMembers_Demote.ToUpper();
		}
		nameText.text = GameUtil.DecodeNonAsciiString(member.Username);
		GuildMember guildMemberByID = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
		// When the viewer is missing from the guild, the title and name are updated but the rows,
		// callback and visibility are left as they were.
		if (guildMemberByID == null)
		{
			return;
		}
		GuildRank ownRank = guildMemberByID.MemberRank;
		GuildRank targetRank = member.MemberRank;
		GuildRank[] ranks = Enum.GetValues(typeof(GuildRank)) as GuildRank[];
		for (int i = 0; i < rankText.Length; i++)
		{
			int rankIndex = ranks.Length - (i + 1);
			string rankStringForRank = menu_Guild.GetRankStringForRank(ranks[rankIndex]);
			rankText[i].text = string.Format(ScriptLocalization.TXT_Info_RankLocalized, i + 1, rankStringForRank);
			// The rows are reused between openings, so each row is reset to white and enabled
			// before the rules apply.
			rankText[i].color = Color.white;
			rankText[i].GetComponent<Button>().interactable = true;
			if (ranks[rankIndex] == targetRank)
			{
				rankText[i].color = new Color(1f, 0.922f, 0.439f, 1f);
			}
			// A promotion disables ranks at or above the viewer's own and ranks below the target.
			// The target's current row stays selectable unless the viewer's rank blocks it.
			if (promote)
			{
				if (ranks[rankIndex] >= ownRank)
				{
					rankText[i].color = Color.grey;
					rankText[i].GetComponent<Button>().interactable = false;
				}
				if (ranks[rankIndex] < targetRank)
				{
					rankText[i].color = Color.grey;
					rankText[i].GetComponent<Button>().interactable = false;
				}
			}
			// A demotion disables only the ranks above the target's current one.
			if (!promote && ranks[rankIndex] > targetRank)
			{
				rankText[i].color = Color.grey;
				rankText[i].GetComponent<Button>().interactable = false;
			}
		}
		changeRankCallback = changeRank;
		gameObject.SetActive(true);
	}

	public void OnSelectRank(int rank)
	{
		GuildRank[] ranks = Enum.GetValues(typeof(GuildRank)) as GuildRank[];
		// The row number is 1-based and counts from the top: row 1 maps to ranks[Length - 1], the
		// highest rank. A rank of 0 or more than the enum count is out of range.
		selectedRank = ranks[ranks.Length - rank];
		changeRankCallback();
	}
}
