/*
 * Keeps a client-side copy of the player's tower progress and drives tower battles through server
 * messages. UpdateProgress and EndBattle each send a request whose reply replaces the stored
 * TowerProgress via ParseResponseTowerProgress. StartBattle must come before EndBattle, because it
 * records the floor index that EndBattle reports and then resets to -1. Strike count and timers
 * are derived from the stored cooldown timestamp and a decay period read from server properties. A
 * VIP tier change triggers a refresh, and an open tower menu is set up again when a refresh
 * arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using ServerObjects;

public class TowerManager : Singleton<TowerManager>
{
	public const int THREE_STRIKES_YOURE_OUT = 3;
	
	private const string TOWER_STRIKE_PERIOD_PROPERTY = "tower strike decay period";
	private const string TOWER_STRIKE_RESET_COST_PROPERTY = "tower strike crowns to skip cooldown";
	private const string TOWER_SKIP_FLOOR_COUNT_PROPERTY = "tower skip floor count";

	private TowerProgress m_TowerProgress;
	private Action<ServerObj_Response> m_BattleOverCallback;
	private bool m_Updating;

	public int MonthID							{ get { return m_TowerProgress.monthID; } }
	public int CurrentFloorIndex				{ get { return m_TowerProgress.floorIndex; } }
	public int SkipFloorIndex					{ get { return m_TowerProgress.skipToFloorIndex; } }
	public int SkipFloorCount					{ get { return GSProperties.ByIdAsInt(TOWER_SKIP_FLOOR_COUNT_PROPERTY); } }
	/// <summary>
	/// True only when the skip target is ahead of the current floor and is still a valid floor
	/// index.
	/// </summary>
	public bool CanSkipFloors					{ get { return (SkipFloorIndex > CurrentFloorIndex && SkipFloorIndex < GSTowerFloor.GetTowerFloorCount()); } }
	public int TimeUntilTowerReset				{ get { return (int)(m_TowerProgress.endTS - DBTimeHelper.GetCurrentDBTimestamp()); } }
	public long LastTowerResetTimeStamp			{ get { return m_TowerProgress.firstDayTs; } }
	public int StrikeDecayPeriod                { get { return GSProperties.ByIdAsInt(TOWER_STRIKE_PERIOD_PROPERTY); } }
	public int TimeUntilZeroStrikes				{ get { return (int)(m_TowerProgress.strikeCooldownTS - DBTimeHelper.GetCurrentDBTimestamp()); } }
	/// <summary>
	/// Remainder of the cooldown within the current decay period; e.g. 250 left with a period of
	/// 100 gives 50 until the next strike drops off.
	/// </summary>
	public int TimeUntilStrikesReduced			{ get { return TimeUntilZeroStrikes % StrikeDecayPeriod; }    }
	public int ResetStrikesCrownCost			{ get { return GSProperties.ByIdAsInt(TOWER_STRIKE_RESET_COST_PROPERTY); } }
	/// <summary>
	/// Each started decay period counts as one strike, so 250 left with a period of 100 gives
	/// ceil(2.5) = 3.
	/// </summary>
	public int StrikeCount						{ get { return Mathf.CeilToInt((float)TimeUntilZeroStrikes / StrikeDecayPeriod); } } 

	private int m_InProgressFloorIndex = -1;
	public int InProgressFloorIndex				{ get { return m_InProgressFloorIndex; } }

	private int m_PreviousInProgressFloorIndex;
	public int PreviousInProgressFloorIndex		{ get { return m_PreviousInProgressFloorIndex; } }

	/// <summary>
	/// Also locked once the reset time has passed, even if the server flag is false.
	/// </summary>
	public bool Locked							{ get { return m_TowerProgress.locked || TimeUntilTowerReset < 0; } }

	public bool IsUpdating						{ get { return m_Updating; } }

	public TowerManager() : base()
	{
		m_TowerProgress = new TowerProgress();		
	}

	public void UpdateProgress()
	{
		// The flag stays set until OnProgressUpdated runs, so calls made while a request is
		// pending are ignored.
		if (m_Updating)
			return;

		m_Updating = true;
		ServerManager.Instance.SendMSG_TowerGetProgress(OnProgressUpdated);
	}

	private void OnProgressUpdated(ServerObj_Response response)
	{
		ParseResponseTowerProgress(response);

		m_Updating = false;

		if (null != VillageManager.Instance && VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Tower))
		{
			VillageManager.Instance.GetMenu<menu_Tower>().Setup();
		}
	}

	public bool CanAffordResetStrikes(bool canOpenOutOfResourcesMenu)
	{
		return BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, ResetStrikesCrownCost, canOpenOutOfResourcesMenu);
	}

	public void ResetStrikes()
	{
		ServerManager.Instance.SendMSG_TowerResetStrikes(MonthID, OnStrikesReset);
		m_TowerProgress.strikeCooldownTS = -1;	// Optimistically update client-side timer for fast response.
	}

	private void OnStrikesReset(ServerObj_Response response)
	{
	}

	public void StartBattle(int floorIndex, List<Character> equippedUnits)
	{
		if (m_TowerProgress == null)
			return;

		m_InProgressFloorIndex = floorIndex;

		// Units the user owns are sent by id. Any other unit is treated as borrowed from a friend
		// and keyed by the lender's user id, so Add throws if two borrowed units resolve to the
		// same lender.
		List<int> userExclusiveUnits = new List<int>(equippedUnits.Count);
		Dictionary<int, int> borrowedUnits = new Dictionary<int, int>();

		for (var i = 0; i < equippedUnits.Count; i++)
		{
			if (BlitzHelper.currentUser.units.ContainsKey(equippedUnits[i].unitID))
			{
				userExclusiveUnits.Add(equippedUnits[i].unitID);
			}
			else
			{
				var userID = Singleton<UnitBorrowingManager>.Instance.GetUserIdFromSharedUnitID(BorrowedUnitData.UserType.Friend, equippedUnits[i].unitID);
				borrowedUnits.Add(userID, equippedUnits[i].unitID);
			}
		}

		ServerManager.Instance.SendMSG_TowerBattleStart(MonthID, m_InProgressFloorIndex, userExclusiveUnits, borrowedUnits, TowerBattleSkipAnalytics);
	}

	private void TowerBattleSkipAnalytics(ServerObj_Response resp)
	{
		// Analytics are reported only for a successful start of the floor that equals the skip
		// target.
		if(resp.success && SkipFloorIndex == m_InProgressFloorIndex)
		{
			AnalyticsManager.Instance.OnTowerFloorSkipped(CurrentFloorIndex, SkipFloorIndex);
		}
	}

	public void EndBattle(bool win, Action<ServerObj_Response> processedCallback = null)
	{
		if (win)
		{
			// On a win the floor advances locally at once; the server reply later overwrites the
			// whole progress.
			m_TowerProgress.floorIndex = m_InProgressFloorIndex + 1;
			if (m_TowerProgress.floorIndex < GSTowerFloor.GetTowerFloorCount())
			{
				// Remembers the newly reached floor's id for IsFloorNew, but only when that floor
				// exists.
				PlayerPrefs.SetString("TowerNewFloor", GSTowerFloor.GetTowerFloor(m_TowerProgress.floorIndex).id);
			}
		}
		
		m_BattleOverCallback = processedCallback;
		ServerManager.Instance.SendMSG_TowerBattleOver(m_InProgressFloorIndex, win, OnBattleOver);
		// Keeps the finished floor available to callers after the in-progress index is cleared.
		m_PreviousInProgressFloorIndex = m_InProgressFloorIndex;
		m_InProgressFloorIndex = -1;
	}

	public bool IsFloorNew(string floorID)
	{
		string newFloor = PlayerPrefs.GetString("TowerNewFloor", Core.Str.EMPTY);
		// One-shot check: a match clears the stored id, so the same floor reports as new only
		// once.
		if(Core.Str.Equals(newFloor, floorID))
		{
			PlayerPrefs.SetString("TowerNewFloor", Core.Str.EMPTY);
			return true;
		}

		return false;
	}

	private void OnBattleOver(ServerObj_Response response)
	{
		ParseResponseTowerProgress(response);
		
		if (m_BattleOverCallback != null)
		{
			m_BattleOverCallback(response);
			// Cleared after the call so a callback runs for only one battle.
			m_BattleOverCallback = null;
		}
	}

	private void ParseResponseTowerProgress(ServerObj_Response response)
	{
		m_TowerProgress = response.towerInfo;
		// A missing reply is replaced by an empty TowerProgress so the property getters never
		// dereference null.
		if (m_TowerProgress == null)
		{
			Debug.LogError("TowerManager.ParseResponseTowerProgress: No tower progress recieved.");
			m_TowerProgress = new TowerProgress();
		}
	}

	private void Awake()
	{
		// Paired with the unsubscription in OnDestroy, which checks for the same instance.
		if (Singleton<VipManager>.Instance != null)
		{
			Singleton<VipManager>.Instance.OnTierChanged += OnVipTierChanged;
		}
	}

	protected override void OnDestroy()
	{
		if (Singleton<VipManager>.Instance != null)
		{
			Singleton<VipManager>.Instance.OnTierChanged -= OnVipTierChanged;
		}

		base.OnDestroy();
	}

	private void OnVipTierChanged(GSVipTier newTier)
	{
		Debug.Log("Tower Manager is updating the skippable floor since VIP changed");
		UpdateProgress(); // Update the tower progress to refresh the floors you can skip
	}
}
