/*
 * Sets up the PvP versus screen from opponent data and an optional tournament. A non-null
 * tournament changes the drag hint text and the top-bar layout. On close, the screen reopens the
 * PvP menu unless it was set to close to the village, then runs any registered close callback
 * before the base close.
 */
using System;
using UnityEngine;

public partial class menu_PvpVersusMenu : GameMenu, IGameMenu
{
	public void Setup(ServerObjects.ServerObj_Response opponentData, TournamentEvent tournament, bool closeToVillage)
	{
		m_TeamSelect.Initialize(opponentData, tournament);
		m_IsTournament = tournament != null;
		if (m_IsTournament)
		{
			LocUtil.LocalizeAndAssignText(m_DragText, "TXT_UI_Versus_DragNDrop_Tournament");
		}
		Singleton<LoadingManager>.Instance.HideSmallLoad();
		m_CloseToVillage = closeToVillage;
		ChangeTopConfig();
	}

	public override void CloseMenu()
	{
		if (!m_CloseToVillage)
		{
			VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Pvp);
		}
		// isClosing is already true when the close callback runs.
		isClosing = true;
		if (m_OnCloseCallback != null)
		{
			m_OnCloseCallback();
		}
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
		if (VillageManager.Instance != null)
		{
			if (!m_IsTournament)
			{
				VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
			}
			else
			{
				// Tournament mode hides the third top-bar element, shows the tenth, and uses the
				// tournament team-select readout category.
				VillageManager.Instance.SetTopVisible(true, false, false, false, false, false, false, false, false, true, ReadoutEvent.ReadoutCategory.tournamentTeamSelect);
			}
		}
	}

	public void ShowEventTooltip(string tooltipID)
	{
		// An empty ID opens nothing. Otherwise the tooltip is placed at the screen position of the
		// team select's info button.
		if (tooltipID != string.Empty)
		{
			RectTransform rectTransform = m_TeamSelect.m_InfoButton.transform as RectTransform;
			if (rectTransform != null)
			{
				Rect rect = Core.Util.ScreenRectForRectTransform(rectTransform);
				Tooltip.Get().OpenTooltip(tooltipID, rect.position);
			}
		}
	}
}
