using Core;
using ServerObjects;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Overlay shown for a selected Guild Member, offering profile, promote, demote and kick actions depending on rank.
/// Gets set up as a part of guild member code, including showing and hiding
/// </summary>
public class GuildMemberModify : MonoBehaviour
{
	/// <summary>
	/// Placement runs in both SetPosition and Update, so the box follows targetPosition while the
	/// camera or layout moves.
	/// </summary>
	public ZoopAnimation zoop;
	public RectTransform m_RectTransform;
	public RectTransform m_Arrow;
	public GameObject box;
	public GameObject arrow;

	public GameObject profileButton;
	public GameObject promoteButton;
	public GameObject demoteButton;
	public GameObject kickButton;

	public Text m_Playername;

	public GameObject modifyGO;

	private GuildMember selectedMember;
	private Vector3 targetPosition;

	public GuildRankSelector rankSelector;
	UnityEngine.Events.UnityAction promoteCallback = null;
	UnityEngine.Events.UnityAction demoteCallback = null;

	/// <summary>
	/// Stores the world point the overlay follows, then places the box and its arrow next to that
	/// point's screen position.
	/// </summary>
	public void SetPosition(Vector3 positionToUse)
	{
		if (m_RectTransform == null)
		{
			m_RectTransform = GetComponent<RectTransform>();
		}

		targetPosition = positionToUse;
		var canvas = Core.Util.GetComponentInHighestParent<Canvas>(transform);

		var pos = canvas.worldCamera.WorldToScreenPoint(positionToUse);
		var boxPos = canvas.worldCamera.WorldToScreenPoint(positionToUse);

		// Lowest screen y for the box centre: half the box height less the arrow height. This
		// keeps the lower half of the box on screen when the member sits near the bottom edge.
		var y = m_RectTransform.rect.height * .5f - m_Arrow.rect.height;

		// Only pos is clamped. boxPos keeps the true y, so the arrow still points at the member
		// while the box is pushed up.
		if (pos.y < y)
		{
			pos.y = y;
		}

		Vector2 localPos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, pos, canvas.worldCamera, out localPos);

		transform.position = canvas.transform.TransformPoint(localPos);

		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, boxPos, canvas.worldCamera, out localPos);
		// The arrow sits to the right of the box: half the box width plus the arrow width, less 5
		// units of overlap. For example, a 400-wide box and a 30-wide arrow put it 225 units right
		// of the member's x.
		m_Arrow.transform.position = canvas.transform.TransformPoint(new Vector2(localPos.x + m_RectTransform.rect.width * .5f + m_Arrow.rect.width - 5f, localPos.y));
	}

	/// <summary>
	/// Repeats the SetPosition placement every frame for targetPosition, so SetPosition must have
	/// run first.
	/// </summary>
	void Update()
	{
		var canvas = Core.Util.GetComponentInHighestParent<Canvas>(transform);

		var pos = canvas.worldCamera.WorldToScreenPoint(targetPosition);
		var boxPos = canvas.worldCamera.WorldToScreenPoint(targetPosition);

		var y = m_RectTransform.rect.height * .5f - m_Arrow.rect.height;
		// Unlike SetPosition, the clamp is scaled by the canvas scale factor plus 0.5. With
		// scaleFactor 1 and a limit of 80, the box centre stays at or above y = 120.
		y = y * (canvas.scaleFactor + .5f);

		if (pos.y < y)
		{
			pos.y = y;
		}

		Vector2 localPos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, pos, canvas.worldCamera, out localPos);

		transform.position = canvas.transform.TransformPoint(localPos);

		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, boxPos, canvas.worldCamera, out localPos);
		m_Arrow.transform.position = canvas.transform.TransformPoint(new Vector2(localPos.x + m_RectTransform.rect.width * .5f + m_Arrow.rect.width - 5f, localPos.y));
	}

	public static GameObject lastSelected = null;
	/// <summary>
	/// Called anytime a guild member is selected off of the listed guild members. Sets values of the overlay box
	/// to reflect information from the guild member
	/// </summary>
	public void InitializeGuildMember(GuildMember targetMember, UnityEngine.Events.UnityAction profilePressed = null, UnityEngine.Events.UnityAction demotePressed = null, UnityAction kickPressed = null, UnityAction promotePressed = null)
	{
		// Kept for the promote and demote handlers, which do nothing while this is null.
		selectedMember = targetMember;

		if (profileButton != null && profilePressed != null)
		{
			// Old profile listeners are removed first, so a new selection never also runs the
			// previous member's handler.
			var profileBtn = profileButton.GetComponentInChildren<Button>(true).onClick;
			profileBtn.RemoveAllListeners();
			profileButton.GetComponentInChildren<Button>(true).onClick.AddListener(profilePressed);
		}


		if (demoteButton != null && demotePressed != null)
		{
			// Promote and demote are only stored here. They reach the rank selector through
			// OnPromoteFirstClick and OnDemoteFirstClick rather than being bound to the buttons.
			demoteCallback = demotePressed;
		}

		if (kickButton != null && kickPressed != null)
		{
			kickButton.GetComponentInChildren<Button>(true).onClick.AddListener(kickPressed);
		}

		if (promoteButton != null && promotePressed != null)
		{
			promoteCallback = promotePressed;
		}

		// A target outside the current user's guild, or a user with no guild, gets only the
		// profile action.
		if(BlitzHelper.currentUser.guild == null || BlitzHelper.currentUser.guild.GetGuildMemberByID(targetMember.PlayerID) == null)
		{
			profileButton.SetActive(true);
			demoteButton.SetActive(false);
			kickButton.SetActive(false);
			promoteButton.SetActive(false);
			return;
		}

		var currentUser = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);

		if(currentUser == null)
		{
			return;
		}

		var ownerGuildMembership = currentUser.MemberRank;
		var targetGuildMembership = targetMember.MemberRank;

		// Ranks compare by their integer value, and a larger value means a higher rank. Only
		// Officer and above get management actions.
		if ((int)ownerGuildMembership >= (int)GuildRank.Officer)
		{
			// Officers and all higher ranks have the ability to promote others
			// Don't show the demote button if the targeted member is of equal or greater rank than you.
			if ((int)ownerGuildMembership > (int)targetGuildMembership && targetGuildMembership != GuildRank.Goblin)
			{
				demoteButton.SetActive(true);
			}
			else
			{
				// For a GuildLeader target, the demote button is reused as the leadership-transfer
				// action. It shows only once the transfer is available.
				if (targetGuildMembership == GuildRank.GuildLeader && Singleton<GuildManager>.Instance.IsLeadershipTransferAvailable())
				{
					//Verify that the player is allowed to transfer ownership when inactivity period is ended
					demoteButton.SetActive(true);
				}
				else
				{
					demoteButton.SetActive(false);
				}
			}


			// You can kick someone if you're higher rank
			if ((int)ownerGuildMembership > (int)targetGuildMembership)
			{
				kickButton.SetActive(true);
			}
			else
			{
				kickButton.SetActive(false);
			}

			// This is a spooky-long if statement that checks if Guild Leaders can demote/promote ViceLeaders/Officers/Grunts
			// and if Vice Leaders/Officers can demote/promote Officers/Grunts
			if ((ownerGuildMembership == GuildRank.GuildLeader && ((int)targetGuildMembership <= (int)GuildRank.ViceLeader)
				|| (ownerGuildMembership == GuildRank.ViceLeader && ((int)targetGuildMembership <= (int)GuildRank.Officer))
				|| (ownerGuildMembership == GuildRank.Officer && ((int)targetGuildMembership < (int)GuildRank.Officer))))
			{
				promoteButton.SetActive(true);
			}
			else
			{
				promoteButton.SetActive(false);
			}
		}
		else
		{
			demoteButton.SetActive(false);
			kickButton.SetActive(false);
			promoteButton.SetActive(false);
		}

		// Any rank picker left open from an earlier selection is hidden.
		rankSelector.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows a profile-only overlay for a player who is not a guild member. selectedMember is
	/// cleared so promote and demote do nothing.
	/// </summary>
	public void InitializeNonMember(UnityAction profilePressed = null)
	{
		selectedMember = null;

		if (profileButton != null && profilePressed != null)
		{
			var profileBtn = profileButton.GetComponentInChildren<Button>().onClick;
			profileBtn.RemoveAllListeners();
			profileButton.GetComponentInChildren<Button>().onClick.AddListener(profilePressed);
		}

		profileButton.SetActive(true);
		demoteButton.SetActive(false);
		kickButton.SetActive(false);
		promoteButton.SetActive(false);

		rankSelector.gameObject.SetActive(false);
	}

	/// <summary>
	/// Same profile-only setup, used for a draft leaderboard entry. targetPlayer is not read.
	/// </summary>
	public void InitializeDraftLeaderboard(ServerObjects.DungeonPlayer targetPlayer, UnityAction profilePressed = null)
	{
		selectedMember = null;

		if (profileButton != null && profilePressed != null)
		{
			var profileBtn = profileButton.GetComponentInChildren<Button>().onClick;
			profileBtn.RemoveAllListeners();
			profileButton.GetComponentInChildren<Button>().onClick.AddListener(profilePressed);
		}

		profileButton.SetActive(true);
		demoteButton.SetActive(false);
		kickButton.SetActive(false);
		promoteButton.SetActive(false);

		rankSelector.gameObject.SetActive(false);
	}

	/// <summary>
	/// Returns the rank the player currently has selected in the rank selection window
	/// </summary>
	public GuildRank GetSelectedRank()
	{
		return rankSelector.GetSelectedRank();
	}

	public void OnPromoteFirstClick()
	{
		if (rankSelector != null && selectedMember != null)
		{
			rankSelector.Initialize(true, selectedMember, promoteCallback);
		}
	}

	public void OnDemoteFirstClick()
	{
		if (rankSelector != null && selectedMember != null)
		{

			// Demoting a leader while a transfer is available hands over leadership directly
			// instead of opening the rank picker.
			if (selectedMember.MemberRank == GuildRank.GuildLeader && Singleton<GuildManager>.Instance.IsLeadershipTransferAvailable())
			{
				TransferLeadership();
			}
			else
			{
				rankSelector.Initialize(false, selectedMember, demoteCallback);
			}
		}
	}

	public void CloseRankSelector()
	{
		if (rankSelector.gameObject.activeSelf)
		{
			rankSelector.gameObject.SetActive(false);
		}
	}

	private void TransferLeadership()
	{
		Singleton<GuildManager>.Instance.TransferLeadership(delegate (ServerObjects.ServerObj_Response resp)
		{
			// Local ranks change only when the server reports success and an actual transfer.
			if (resp != null && resp.success && resp.transfered)
			{
				if (resp.updatedUsers != null)
				{
					foreach (var update in resp.updatedUsers)
					{
						BlitzHelper.currentUser.guild.UpdateMemberRank(update.userID, update.rank);
					}
				}
				// Disables any further transfer once one has gone through.
				Singleton<GuildManager>.Instance.SetLeadershipTransfer(false);

				if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildMembers))
				{
					VillageManager.Instance.GetMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers).RefreshMembers();
				}
				//Close this window now that we've handed over leadership
				gameObject.SetActive(false);
			}
		});
	}
}
