/*
 * Positions a guild member action popup beside a world point and decides which of its profile,
 * demote, kick and promote buttons the viewer may see. An Initialize method stores the selected
 * member and wires the profile and kick buttons at once. The promote and demote callbacks are only
 * held, and are handed to the rank selector when OnPromoteFirstClick or OnDemoteFirstClick opens
 * it. SetPosition stores the target point that Update re-projects every frame. Demoting a guild
 * leader while a leadership transfer is available sends a transfer request instead; success
 * updates local ranks, refreshes an open members menu and hides the popup.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using UnityEngine.Events;
using ServerObjects;

public partial class GuildMemberModify : MonoBehaviour
{
	/// <summary>
	/// Projects the world point to screen space through the canvas camera and raises the popup's y
	/// to at least half its height minus the arrow height. It then maps both points back into world
	/// space through canvas local space. Example: popup height 200 and arrow height 40 give a
	/// minimum y of 60 screen pixels.
	/// </summary>
	public void SetPosition(Vector3 positionToUse)
	{
		if (m_RectTransform == null)
		{
			// Update reads m_RectTransform every frame, and this fills it in when nothing has
			// assigned it yet.
			m_RectTransform = GetComponent<RectTransform>();
		}
		// Kept so that Update can keep following the point when the camera moves.
		targetPosition = positionToUse;
		Canvas canvas = Core.Util.GetComponentInHighestParent<Canvas>(transform);
		Vector3 position = canvas.worldCamera.WorldToScreenPoint(positionToUse);
		// The arrow uses the unclamped projection, so it stays level with the target while the
		// popup body is held up.
		Vector3 arrowPosition = canvas.worldCamera.WorldToScreenPoint(positionToUse);
		float halfHeight = m_RectTransform.rect.height * 0.5f;
		Rect rect = m_Arrow.rect;
		float minY = halfHeight - rect.height;
		if (position.y < minY)
		{
			position.y = minY;
		}
		Vector2 localPoint;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, position, canvas.worldCamera, out localPoint);
		transform.position = canvas.transform.TransformPoint(localPoint);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, arrowPosition, canvas.worldCamera, out localPoint);
		// The arrow sits to the right of the popup centre. With a popup width of 300 and an arrow
		// width of 30, it lands at local x + 150 + 30 - 5, which is 175 units right of the target.
		m_Arrow.transform.position = canvas.transform.TransformPoint(new Vector2(localPoint.x + m_RectTransform.rect.width * 0.5f + m_Arrow.rect.width - 5f, localPoint.y));
	}

	private void Update()
	{
		Canvas canvas = Core.Util.GetComponentInHighestParent<Canvas>(transform);
		Vector3 position = canvas.worldCamera.WorldToScreenPoint(targetPosition);
		Vector3 arrowPosition = canvas.worldCamera.WorldToScreenPoint(targetPosition);
		float halfHeight = m_RectTransform.rect.height * 0.5f;
		Rect rect = m_Arrow.rect;
		// Unlike SetPosition, the floor here is scaled by the canvas scale factor plus 0.5.
		// Example: half height 100, arrow height 40 and scale factor 1 give (100 - 40) * 1.5 = 90
		// pixels.
		float minY = (halfHeight - rect.height) * (canvas.scaleFactor + 0.5f);
		if (position.y < minY)
		{
			position.y = minY;
		}
		Vector2 localPoint;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, position, canvas.worldCamera, out localPoint);
		transform.position = canvas.transform.TransformPoint(localPoint);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, arrowPosition, canvas.worldCamera, out localPoint);
		m_Arrow.transform.position = canvas.transform.TransformPoint(new Vector2(localPoint.x + m_RectTransform.rect.width * 0.5f + m_Arrow.rect.width - 5f, localPoint.y));
	}

	/// <summary>
	/// Listeners are removed before the profile and kick actions are added, so reusing the popup
	/// never stacks handlers. Promote and demote only store their callbacks for the rank selector.
	/// </summary>
	public void InitializeGuildMember(GuildMember targetMember, UnityAction profilePressed = null, UnityAction demotePressed = null, UnityAction kickPressed = null, UnityAction promotePressed = null)
	{
		selectedMember = targetMember;
		if (profileButton != null && profilePressed != null)
		{
			Button button = profileButton.GetComponentInChildren<Button>();
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(profilePressed);
		}
		if (demoteButton != null && demotePressed != null)
		{
			demoteCallback = demotePressed;
		}
		if (kickButton != null && kickPressed != null)
		{
			Button button = kickButton.GetComponentInChildren<Button>();
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(kickPressed);
		}
		if (promoteButton != null && promotePressed != null)
		{
			promoteCallback = promotePressed;
		}
		// A viewer without a guild, or a target outside the viewer's guild, gets the profile
		// button alone.
		if (BlitzHelper.currentUser.guild == null || BlitzHelper.currentUser.guild.GetGuildMemberByID(targetMember.PlayerID) == null)
		{
			profileButton.SetActive(true);
			demoteButton.SetActive(false);
			kickButton.SetActive(false);
			promoteButton.SetActive(false);
		}
		else
		{
			GuildMember viewer = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
			if (viewer == null)
			{
				// If the viewer is not in their own guild's member list, the buttons keep whatever
				// state they had before.
				return;
			}
			GuildRank viewerRank = viewer.MemberRank;
			GuildRank targetRank = targetMember.MemberRank;
			// The comparisons treat a larger GuildRank value as a higher rank. Below Officer, the
			// viewer gets no management buttons.
			if (viewerRank >= GuildRank.Officer)
			{
				// Demote shows when the viewer outranks the target, except for a Goblin target. It
				// also shows for a guild leader target while a leadership transfer is available.
				if (viewerRank > targetRank && targetRank != GuildRank.Goblin)
				{
					demoteButton.SetActive(true);
				}
				else if (targetRank == GuildRank.GuildLeader && GuildManager.Instance.IsLeadershipTransferAvailable())
				{
					demoteButton.SetActive(true);
				}
				else
				{
					demoteButton.SetActive(false);
				}
				if (viewerRank > targetRank)
				{
					kickButton.SetActive(true);
				}
				else
				{
					kickButton.SetActive(false);
				}
				// A guild leader may promote targets up to Officer, a vice leader up to Veteran,
				// and an officer only targets below Veteran.
				if ((viewerRank == GuildRank.GuildLeader && targetRank <= GuildRank.Officer) || (viewerRank == GuildRank.ViceLeader && targetRank <= GuildRank.Veteran) || (viewerRank == GuildRank.Officer && targetRank < GuildRank.Veteran))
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
			// Hides any rank selector left open for the previously shown member.
			rankSelector.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// With selectedMember null, the promote and demote first clicks do nothing.
	/// </summary>
	public void InitializeNonMember(UnityAction profilePressed = null)
	{
		selectedMember = null;
		if (profileButton != null && profilePressed != null)
		{
			Button button = profileButton.GetComponentInChildren<Button>();
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(profilePressed);
		}
		profileButton.SetActive(true);
		demoteButton.SetActive(false);
		kickButton.SetActive(false);
		promoteButton.SetActive(false);
		rankSelector.gameObject.SetActive(false);
	}

	/// <summary>
	/// Uses the same profile-only layout as a non-member.
	/// </summary>
	public void InitializeDraftLeaderboard(DungeonPlayer targetPlayer, UnityAction profilePressed = null)
	{
		selectedMember = null;
		if (profileButton != null && profilePressed != null)
		{
			Button button = profileButton.GetComponentInChildren<Button>();
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(profilePressed);
		}
		profileButton.SetActive(true);
		demoteButton.SetActive(false);
		kickButton.SetActive(false);
		promoteButton.SetActive(false);
		rankSelector.gameObject.SetActive(false);
	}

	public GuildRank GetSelectedRank()
	{
		return rankSelector.GetSelectedRank();
	}

	/// <summary>
	/// The selector calls promoteCallback once a rank is picked, and the callback can then read it
	/// through GetSelectedRank.
	/// </summary>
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
			// This must match the condition in InitializeGuildMember that showed the demote button
			// for a guild leader target.
			if (selectedMember.MemberRank == GuildRank.GuildLeader && GuildManager.Instance.IsLeadershipTransferAvailable())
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
		GuildManager.Instance.TransferLeadership(delegate(ServerObj_Response resp)
		{
			// A failed or untransferred response leaves the ranks and the popup unchanged.
			if (resp == null || !resp.success || !resp.transfered)
			{
				return;
			}
			if (resp.updatedUsers != null)
			{
				foreach (UserRankUpdate updatedUser in resp.updatedUsers)
				{
					BlitzHelper.currentUser.guild.UpdateMemberRank(updatedUser.userID, updatedUser.rank);
				}
			}
			// Clearing the flag means a later demote on a guild leader opens the rank selector
			// again.
			GuildManager.Instance.SetLeadershipTransfer(false);
			if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildMembers))
			{
				menu_GuildMembers mayBeOpenedMenu = VillageManager.Instance.GetMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers);
				mayBeOpenedMenu.RefreshMembers();
			}
			// Hides the popup, since its buttons were computed from the ranks held before the
			// transfer.
			base.gameObject.SetActive(false);
		});
	}
}
