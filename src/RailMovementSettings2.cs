using System;
using UnityEngine;

/// <summary>
/// How the teams move along the battle rails, loaded from the asset bundles: the curves of the
/// camera's and the characters' moves, and for each map (map ID -1 holds the defaults for any map
/// without settings of its own) the camera orientations of normal and boss waves and the formations
/// of each side by the number of units, as FormationSettings picks them (entry n-1 for n units, the
/// last entry for more).
/// </summary>
public class RailMovementSettings2 : ScriptableObject
{
	[Serializable]
	public class MapSettings
	{
		public string m_Name = string.Empty;
		public int m_MapID = -1;
		public CameraOrientation2 m_CameraOrientation;
		public CameraOrientation2 m_BossCameraOrientation;
		public Formation2[] m_PlayerFormations = new Formation2[0];
		public Formation2[] m_PlayerBossFormations = new Formation2[0];
		public Formation2[] m_OpponentFormations = new Formation2[0];
		public Formation2[] m_OpponentBossFormations = new Formation2[0];
	}

	public AnimationCurve m_CameraMotionCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
	public AnimationCurve m_CharacterMotionCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
	public MapSettings[] m_MapSpecificSettings = new MapSettings[0];

	public CameraOrientation2 FindCameraOrientation(int mapID, bool boss = false)
	{
		MapSettings settings = FindMapSettings(mapID, s => (boss ? s.m_BossCameraOrientation : s.m_CameraOrientation) != null);
		if (settings == null)
		{
			return new CameraOrientation2();
		}
		return boss ? settings.m_BossCameraOrientation : settings.m_CameraOrientation;
	}

	public Formation2 FindFormation(int mapID, bool player, bool boss, int unitCount)
	{
		MapSettings settings = FindMapSettings(mapID, s => Formations(s, player, boss).Length > 0);
		if (settings == null || unitCount <= 0)
		{
			Formation2 empty = new Formation2();
			empty.SetPlacementCount(Mathf.Max(unitCount, 0));
			return empty;
		}
		Formation2[] formations = Formations(settings, player, boss);
		return formations[Mathf.Min(unitCount, formations.Length) - 1];
	}

	private static Formation2[] Formations(MapSettings settings, bool player, bool boss)
	{
		if (player)
		{
			return boss ? settings.m_PlayerBossFormations : settings.m_PlayerFormations;
		}
		return boss ? settings.m_OpponentBossFormations : settings.m_OpponentFormations;
	}

	// The map's own settings that have what is looked for, else the defaults (map ID -1).
	private MapSettings FindMapSettings(int mapID, Func<MapSettings, bool> has)
	{
		MapSettings fallback = null;
		foreach (MapSettings settings in m_MapSpecificSettings)
		{
			if (settings == null || !has(settings))
			{
				continue;
			}
			if (settings.m_MapID == mapID)
			{
				return settings;
			}
			if (settings.m_MapID == -1 && fallback == null)
			{
				fallback = settings;
			}
		}
		return fallback;
	}
}
