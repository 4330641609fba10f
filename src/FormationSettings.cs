using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The data required to load all hero side and opponent side formations
/// </summary>
[Serializable]
public class FormationSettings : ScriptableObject
{
	/// <summary>
	/// Data structure used to load a boss formation for specific map
	/// ( also contains an opponent formation, but it currently is not set and is set to an empty formation )
	/// </summary>
	[Serializable]
	public class BossFormation
	{
		public string m_Name = string.Empty;											// A name for the TPIs that will be loaded for the specified map ID ( for convenience only )
		public int m_MapID = -1;														// Map ID for which this data will be loaded
		public Formation m_OpponentFormation = new Formation();							// ops formation for this map ID
	}

	/// <summary>
	/// All formations that can be used by default ( without specifing a boss formation )
	/// </summary>	
	public enum PresetFormations
	{
		Player_Main		= 0,   														
		Player_Boss		= 4,
		Opponent_Main	= 1,
		Opponent_Boss	= 2,

		Player_Main01 = 5,								// 1 Unit Formation Settings
		Player_Main02 = 6,								// 2 Unit Formation Settings
		Player_Main04 = 7,								// 4 Unit Formattion Settings
		Player_Main05 = 8,								// 5 Unit Formattion Settings

		Player_Boss01 = 9,								// 1 Unit Formation Settings
		Player_Boss02 = 10,								// 2 Unit Formation Settings
		Player_Boss04 = 11,								// 4 Unit Formattion Settings
		Player_Boss05 = 12,								// 5 Unit Formattion Settings

		Opponent_Main01 = 13,								// 1 Unit Formation Settings
		Opponent_Main02 = 14,								// 2 Unit Formation Settings
		Opponent_Main04 = 15,								// 4 Unit Formattion Settings
		Opponent_Main05 = 16,								// 5 Unit Formattion Settings

		Opponent_Boss01 = 17,								// 1 Unit Formation Settings
		Opponent_Boss02 = 18,								// 2 Unit Formation Settings
		Opponent_Boss04 = 19,								// 4 Unit Formattion Settings
		Opponent_Boss05 = 20,								// 5 Unit Formattion Settings
	}

	public AnimationCurve m_CharacterMotionCurve =  new AnimationCurve(new[]			// Animation curve for the transition of characters from one position to the other in the formation
		{ new Keyframe(0, 0), new Keyframe(1, 1) });

	public Formation[] m_Formations = new Formation[0];									// List of all formations loaded
	public BossFormation[] m_BossFormations = new BossFormation[0];						// List of all boss formations loaded

	// Determine formation pick based on unitcount
	private static readonly PresetFormations[] PLAYER_MAIN_FORMATIONS = { PresetFormations.Player_Main01, PresetFormations.Player_Main02, PresetFormations.Player_Main, PresetFormations.Player_Main04, PresetFormations.Player_Main05 };
	private static readonly PresetFormations[] PLAYER_BOSS_FORMATIONS = { PresetFormations.Player_Boss01, PresetFormations.Player_Boss02, PresetFormations.Player_Boss, PresetFormations.Player_Boss04, PresetFormations.Player_Boss05 };
	private static readonly PresetFormations[] OPPONENT_MAIN_FORMATIONS = { PresetFormations.Opponent_Main01, PresetFormations.Opponent_Main02, PresetFormations.Opponent_Main, PresetFormations.Opponent_Main04, PresetFormations.Opponent_Main05 };
	private static readonly PresetFormations[] OPPONENT_BOSS_FORMATIONS = { PresetFormations.Opponent_Boss01, PresetFormations.Opponent_Boss02, PresetFormations.Opponent_Boss, PresetFormations.Opponent_Boss04, PresetFormations.Opponent_Boss05 };
	public Formation GetFormation(bool player, bool boss, int unitCount, int mapID)
	{
		// Zero or negative unit counts yield null instead of a formation.
		if (unitCount <= 0)
		{
			return null;
		}

		if (boss)
		{
			if (player)
			{
				// Counts above five are logged and clamped to five units rather than rejected.
				if (unitCount > PLAYER_BOSS_FORMATIONS.Length)
				{
					Debug.LogError("FormationSettings.GetFormation: Player unit count " + unitCount + " on map with id \"" + mapID + "\" is not supported. Max supported units by a player boss formation is " + PLAYER_BOSS_FORMATIONS.Length + ".");
					unitCount = PLAYER_BOSS_FORMATIONS.Length;
				}

				// The enum value is used as an index into m_Formations, so that array must hold at
				// least 21 entries in enum order.
				return m_Formations[(int)PLAYER_BOSS_FORMATIONS[unitCount - 1]];
			}
			else 
			{
				// Only the opponent side in boss battles checks for a map-specific formation
				// before the presets.
				Formation bossFormation = GetBossFormation(player, mapID);
				if (bossFormation != null)
				{
					return bossFormation;
				}

				if (unitCount > OPPONENT_BOSS_FORMATIONS.Length)
				{
					Debug.LogError("FormationSettings.GetFormation: Player unit count " + unitCount + " on map with id \"" + mapID + "\" is not supported. Max supported units by a opponent boss formation is " + PLAYER_BOSS_FORMATIONS.Length + ".");
					unitCount = PLAYER_BOSS_FORMATIONS.Length;
				}

				return m_Formations[(int)OPPONENT_BOSS_FORMATIONS[unitCount - 1]];
			}
		}
		else
		{
			if (player)
			{
				if (unitCount > PLAYER_MAIN_FORMATIONS.Length)
				{
					Debug.LogError("FormationSettings.GetFormation: Player unit count " + unitCount + " on map with id \"" + mapID + "\" is not supported. Max supported units by a player main formation is " + PLAYER_BOSS_FORMATIONS.Length + ".");
					unitCount = PLAYER_BOSS_FORMATIONS.Length;
				}

				return m_Formations[(int)PLAYER_MAIN_FORMATIONS[unitCount - 1]];
			}
			else 
			{
				if (unitCount > OPPONENT_MAIN_FORMATIONS.Length)
				{
					Debug.LogError("FormationSettings.GetFormation: Player unit count " + unitCount + " on map with id \"" + mapID + "\" is not supported. Max supported units by a opponent main formation is " + PLAYER_BOSS_FORMATIONS.Length + ".");
					unitCount = PLAYER_BOSS_FORMATIONS.Length;
				}

				return m_Formations[(int)OPPONENT_MAIN_FORMATIONS[unitCount - 1]];
			}
		}
	}

	public Formation GetBossFormation(bool player, int mapID)
	{
		// The first boss entry with a matching map ID wins.
		BossFormation bossFormation = Array.Find(m_BossFormations, x => x.m_MapID == mapID);
		if (bossFormation == null)
		{
			return null;
		}

		if (player)
		{
			return null; // currently there is no support for boss formation data for hero side...
		}
		else 
		{
			return bossFormation.m_OpponentFormation;
		}
	}
}
