/*
 * Shows the draft dungeon ranking list, either from last week's stored ranks or from a fresh
 * ranking request. A fresh request only sets a waiting flag, and the list is built when the
 * manager's dungeon-changed callback next fires while that flag is set. Rows go into the scroller,
 * and one shared context menu is created lazily and reused. Tapping a row opens that menu at the
 * tap position. A click released anywhere else dismisses it. Update also toggles the top and
 * bottom fade gradients from the scroll position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class subMenu_DraftDungeonLeaderBoard : GameMenu, IGameMenu
{
	private GameObject gmm_guildMemberModifyGO;
	private RectTransform gmm_guildMemberRect;
	private Text gmm_modifyNameText;

	public subMenu_DraftDungeonLeaderBoard()
	  : base()
	{
		m_Panels = new List<ListItem_DDLeaderboardPanel>();
	}

	public void SetUp(bool lastWeek)
	{
		// The badge always reflects the current tier, even when last week's ranks are shown.
		m_LeagueIcon.SetSprite(DB.PvpDB.GetLeagueAccountBadge(Singleton<DraftDungeonManager>.Instance.GetPvPTier()));
		scroller.Clear();
		if (lastWeek)
		{
			// Last week's ranks are already held by the manager, so the list is built at once with
			// no server round trip.
			SetUpInteneral(Singleton<DraftDungeonManager>.Instance.GetLastWeeksRanks());
		}
		else
		{
			// The results arrive asynchronously and are picked up in OnDungeonChanged, which
			// builds the list only because this flag is set.
			Singleton<DraftDungeonManager>.Instance.UpdateRankings();
			m_WaitingOnRankings = true;
		}
	}

	private void OnEnable()
	{
		Singleton<DraftDungeonManager>.Instance.AddDungeonChangedAction(OnDungeonChanged);
	}

	private void OnDisable()
	{
		Singleton<DraftDungeonManager>.Instance.RemoveDungeonChangedAction(OnDungeonChanged);
	}

	private void OnDungeonChanged()
	{
		// Dungeon changes that are not an answer to a pending ranking request are ignored.
		// Clearing the flag first makes each request build the list at most once.
		if (!m_WaitingOnRankings)
			return;
		m_WaitingOnRankings = false;
		SetUpInteneral(Singleton<DraftDungeonManager>.Instance.GetRanks());
	}

	private void SetUpInteneral(List<DraftDungeonManager.RankList> ranks)
	{
		// Existing children of the scroller are moved back to the origin before new items are
		// added.
		foreach (RectTransform rectTransform in scroller.transform)
			rectTransform.anchoredPosition = Vector2.zero;
		List<DraftDungeonPlayerRanking> items = new List<DraftDungeonPlayerRanking>();
		foreach (DraftDungeonManager.RankList rank in ranks)
		{
			foreach (ServerObjects.DungeonPlayer player in rank.m_Players)
			{
				// Players in a rank group with a score of zero are skipped. The current user is
				// the exception and is always listed, so they can find their own row even with no
				// score.
				if (rank.m_Score != 0 || player.userID == BlitzHelper.currentUser.ID)
				{
					DraftDungeonPlayerRanking dungeonPlayerRanking = new DraftDungeonPlayerRanking();
					dungeonPlayerRanking.rank = rank;
					dungeonPlayerRanking.user = player;
					dungeonPlayerRanking.DDBRef = this;
					dungeonPlayerRanking.clickCallback = new System.Action<Vector3, bool>(OnPlayerClicked);
					items.Add(dungeonPlayerRanking);
				}
			}
		}
		scroller.AddItems(items, ddlp_Original);
		SetUpContextMenu();
		scrollRect = scroller.GetComponent<ScrollRect>();
		scrolltransform = scroller.GetComponent<RectTransform>();
	}

	private void SetUpContextMenu()
	{
		// The context menu is instantiated only once, so later calls to SetUpInteneral reuse it.
		if (!(guildMemberModify == null))
			return;
		guildMemberModify = Object.Instantiate(guildMemberModifyPrefab);
		guildMemberModify.transform.SetParent(m_ContextMenuParent, false);
		// The menu is briefly activated so its child references can be read, then hidden until a
		// row is tapped.
		guildMemberModify.gameObject.SetActive(true);
		gmm_guildMemberModifyGO = guildMemberModify.modifyGO;
		gmm_guildMemberRect = guildMemberModify.m_RectTransform;
		gmm_modifyNameText = guildMemberModify.m_Playername;
		guildMemberModify.gameObject.SetActive(false);
	}

	public void OnPlayerClicked(Vector3 position, bool enable)
	{
		if (enable)
		{
			// This flag stops Update's release-anywhere check from closing the menu that was just
			// opened. That works only if this callback runs before Update in the same frame.
			m_tappedthisframe = true;
			guildMemberModify.gameObject.SetActive(false);
			ZoopAnimation.StartZoop(guildMemberModify.gameObject, true);
			guildMemberModify.InitializeDraftLeaderboard(currentSelected.m_Player, OnProfileClicked);
			guildMemberModify.SetPosition(position);
			if (!(gmm_modifyNameText != null))
				return;
			// The player's name is decoded with DecodeNonAsciiString before it is shown.
			gmm_modifyNameText.text = GameUtil.DecodeNonAsciiString(currentSelected.m_Player.username);
		}
		else
		{
			ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
		}
	}

	public void OnProfileClicked()
	{
		VillageManager.Instance.OpenPlayerProfile(currentSelected.m_Player.userID);
	}

	public void ButtonBack()
	{
		CloseMenu();
	}

	public void Update()
	{
		if (Input.GetMouseButtonUp(0) && !m_tappedthisframe)
		{
			currentSelected = null;
			if (guildMemberModify != null)
				ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
		}
		// The flag is cleared every frame, so a tap protects the menu for one release only.
		m_tappedthisframe = false;
		if (!(scrollRect != null))
			return;
		// If the viewport is taller than the content, nothing can scroll and both gradients stay
		// hidden. Otherwise the bottom gradient shows until the list reaches the bottom
		// (normalized y near 0), and the top gradient shows until it reaches the top (near 1).
		if (scrolltransform.rect.height > scroller.contentBoxSize.y)
		{
			m_GradientBot.gameObject.SetActive(false);
			m_GradientTop.gameObject.SetActive(false);
		}
		else
		{
			m_GradientBot.gameObject.SetActive(scrollRect.normalizedPosition.y > Core.Util.SUPER_LOW_PRECISION_EPSILON);
			m_GradientTop.gameObject.SetActive(scrollRect.normalizedPosition.y < 1f - Core.Util.SUPER_LOW_PRECISION_EPSILON);
		}
	}

	public void ChangeTopConfig()
	{
		if (!(VillageManager.Instance != null))
			return;
	}
}
