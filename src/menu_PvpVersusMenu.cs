/*
 * Runs the PvP versus screen. Setup passes opponent data and an optional tournament to the
 * team-select submenu, and a null tournament means a normal match. That flag chooses the drag hint
 * text and the village top-bar layout. Closing reopens the Pvp menu unless closeToVillage was set,
 * then sets isClosing and runs any registered callback before the base close.
 */
using System;
using UnityEngine;

public class menu_PvpVersusMenu : GameMenu, IGameMenu
{
	public SubMenu_PvpTeamSelect m_TeamSelect;

	public bool isClosing;

	private bool m_CloseToVillage;

	private bool m_IsTournament;

	[SerializeField] private UnityEngine.UI.Text m_DragText;

	private Action m_OnCloseCallback;

	public void Setup(ServerObjects.ServerObj_Response opponentData, TournamentEvent tournament, bool closeToVillage)
	{
		m_TeamSelect.Initialize(opponentData, tournament);
		m_IsTournament = (tournament != null);
		if (m_IsTournament)
			LocUtil.LocalizeAndAssignText(m_DragText, "TXT_UI_Versus_DragNDrop_Tournament");
		LoadingManager.Instance.HideSmallLoad(null);
		m_CloseToVillage = closeToVillage;
		// This must run after m_IsTournament is set, because ChangeTopConfig reads it.
		ChangeTopConfig();
	}

	public override void CloseMenu()
	{
		if (!m_CloseToVillage)
			VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Pvp);

		isClosing = true;
		if (m_OnCloseCallback != null)
			m_OnCloseCallback();

		base.CloseMenu();
	}

	public void SetOnCloseCallback(Action onCloseCallback)
	{
		m_OnCloseCallback = onCloseCallback;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	public void ChangeTopConfig()
	{
		// Without a VillageManager, the top bar is left unchanged.
		if (VillageManager.Instance != null)
		{
			if (!m_IsTournament)
			{
				VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
				return;
			}
			else
			{
				VillageManager.Instance.SetTopVisible(true, false, false, false, false, false, false, false, false, true, ReadoutEvent.ReadoutCategory.tournamentTeamSelect, false, false, false);
				return;
			}
		}
	}

	public void ShowEventTooltip(string tooltipID)
	{
		// An empty ID opens nothing; otherwise the tooltip is anchored at the info button's screen
		// position.
		if (tooltipID != string.Empty)
		{
			RectTransform buttonRT = m_TeamSelect.m_InfoButton.transform as RectTransform;
			if (buttonRT != null)
			{
				Rect buttonRect = Core.Util.ScreenRectForRectTransform(buttonRT, null);
				Tooltip.Get().OpenTooltip(tooltipID, buttonRect.position);
			}
		}
	}
}
