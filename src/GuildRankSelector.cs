/*
 * Shows a panel listing guild ranks, largest enum value first, and greys out and disables the rows
 * a promotion or demotion may not pick. Initialize fills the rows and stores the callback. A rank
 * button then calls OnSelectRank, which records the rank for GetSelectedRank and invokes that
 * callback, so the callback has to read the rank back.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GuildRankSelector : MonoBehaviour
{
	public Text titleText;
	public Text nameText;
	public Text[] rankText;

	GuildMember target;

	UnityAction changeRankCallback = null;
	GuildRank selectedRank;

	public GuildRank GetSelectedRank()
	{
		return selectedRank;
	}

	public void Initialize(bool promote, GuildMember member, UnityAction changeRank)
	{
		target = member;
		if (promote)
		{
			titleText.text = I2.Loc.ScriptLocalization.TXT_UI_GuildMembers_Promote.ToUpper();
		}
		else
		{
			titleText.text = I2.Loc.ScriptLocalization.TXT_UI_GuildMembers_Demote.ToUpper();
		}
		nameText.text = GameUtil.DecodeNonAsciiString(member.Username);

		// If the current user is not found in their own guild, this returns before the callback is
		// stored or the panel is shown, so any earlier callback stays in place.
		var currentUser = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
		if(currentUser == null)
		{
			return;
		}

		var ownerGuildMembership = currentUser.MemberRank;
		var targetGuildMembership = member.MemberRank;

		var ranks = System.Enum.GetValues(typeof(GuildRank)) as GuildRank[];

		for (int i = 0; i < rankText.Length; i++)
		{
			// Rows run in reverse enum order. With five ranks, row 0 shows ranks[4] and row 4
			// shows ranks[0], labelled 1 to 5.
			var index = ranks.Length - (i + 1);
			var rankString = menu_Guild.GetRankStringForRank(ranks[index]);
			rankText[i].text = string.Format(I2.Loc.ScriptLocalization.TXT_Info_RankLocalized, i + 1, rankString);

			rankText[i].color = Color.white;
			rankText[i].GetComponent<Button>().interactable = true;
			if (ranks[index] == targetGuildMembership)
			{
				rankText[i].color = new Color(1f, .922f, .439f);
			}

			if (promote)
			{
				// When promoting, a row is disabled if its rank is at or above the current user's
				// rank, or below the target's current rank. The target's own rank stays selectable
				// and is tinted.
				if ((int)ranks[index] >= (int)ownerGuildMembership)
				{
					rankText[i].color = Color.grey;
					rankText[i].GetComponent<Button>().interactable = false;
				}

				if ((int)ranks[index] < (int)targetGuildMembership)
				{
					rankText[i].color = Color.grey;
					rankText[i].GetComponent<Button>().interactable = false;
				}
			}

			if(!promote)
			{
				// When demoting, only ranks above the target's current rank are disabled.
				if((int)ranks[index] > (int)targetGuildMembership)
				{
					rankText[i].color = Color.grey;
					rankText[i].GetComponent<Button>().interactable = false;
				}
			}
		}
		changeRankCallback = changeRank;

		gameObject.SetActive(true);
	}

	public void OnSelectRank(int rank)
	{
		var ranks = System.Enum.GetValues(typeof(GuildRank)) as GuildRank[];

		// rank is the 1-based row number from the top, so rank 1 maps to ranks[Length-1], which is
		// row 0 in Initialize.
		var rankSelected = ranks[ranks.Length - rank];
		selectedRank = rankSelected;
		changeRankCallback.Invoke();
	}
}
