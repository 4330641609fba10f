using UnityEngine;

/// <summary>
/// Represents the data needed for the camera placements in the scene
/// </summary>
[System.Serializable]
public class CameraOrientationSettings : ScriptableObject
{
	[System.Serializable]
	public class MapSpecificOrientation
	{
		public string m_Name = string.Empty;											// A name for the TPIs that will be loaded for the specified map IDs ( for convenience only )
		/// <summary>
		/// The default of -1 means an entry never matches until a map ID is set, assuming real map
		/// IDs are not negative.
		/// </summary>
		public int m_MapID = -1;														// The first (and most of the times the only) map ID for which this data is loaded 
		public int[] m_AdditionalMapIDs = new int[0];									// Any other map IDs with which these TPIs will load ( there is actually only one case in which a TPI is loaded for more than one map ID )
		public Vector3 m_CameraPositionOffset = Vector3.zero;							// The offset of the camera position from the prefab TPRs for hero side
		public Vector3 m_CameraLookPointOffset = Vector3.zero;							// The offset of the look point of the camera from the prefab TPRs for heroside
		/// <summary>
		/// With -1 left as the default, the caller receives -1 as the field of view.
		/// </summary>
		public float m_FieldOfView = -1f;												// Field of view angle for the camera
	}

	public AnimationCurve m_CameraMotionCurve = new AnimationCurve(new[]				// Animation curve for transitioning from one camera orientation to the other ( x axis is in [0..1] and represents the percent progress of the transition )
		{ new Keyframe(0, 0), new Keyframe(1, 1) });								

	public Vector3 m_DefaultNormalCameraPositionOffset = Vector3.zero;					// Default camera position offset used only when there isn't a map specific camera orientation 
	public Vector3 m_DefaultNormalCameraLookPointOffset = Vector3.zero;					// Default camera look point offset used only when there isn't a map specific camera orientation 
	public float m_DefaultNormalCameraFieldOfView = -1f;								// Default camera field of view angle used only when there isn't a map specific camera orientation
	
	public Vector3 m_DefaultBossCameraPositionOffset = Vector3.zero;					// Default boss camera position offset used only when there isn't a map specific camera orientation
	public Vector3 m_DefaultBossCameraLookPointOffset = Vector3.zero;					// Default boss camera look point offset used only when there isn't a map specific camera orientation
	public float m_DefaultBossCameraFieldOfView = -1f;									// Default boss camera field of view angle used only when there isn't a map specific camera orientation
	
	public MapSpecificOrientation[] m_NormalCameraOrientations = new MapSpecificOrientation[0]; // Map specific camera placements for non boss battles
	public MapSpecificOrientation[] m_BossCameraOrientations = new MapSpecificOrientation[0];   // Map specific camera placements for boss battles

	/// <summary>
	/// Map-specific entries win over the defaults; boss and normal battles use separate lists and
	/// separate defaults.
	/// </summary>
	public void GetCameraOrientation(int mapID, bool boss, out Vector3 positionOffset, out Vector3 lookPointOffset, out float fieldOfView)
	{
		if (boss)
		{
			MapSpecificOrientation specificOrientation = FindMapSpecificOrientation(m_BossCameraOrientations, mapID);
			if (specificOrientation == null)
			{
				positionOffset = m_DefaultBossCameraPositionOffset;
				lookPointOffset = m_DefaultBossCameraLookPointOffset;
				fieldOfView = m_DefaultBossCameraFieldOfView;
			}
			else
			{
				positionOffset = specificOrientation.m_CameraPositionOffset;
				lookPointOffset = specificOrientation.m_CameraLookPointOffset;
				fieldOfView = specificOrientation.m_FieldOfView;
			}
		}
		else
		{
			MapSpecificOrientation specificOrientation = FindMapSpecificOrientation(m_NormalCameraOrientations, mapID);
			if (specificOrientation == null)
			{
				positionOffset = m_DefaultNormalCameraPositionOffset;
				lookPointOffset = m_DefaultNormalCameraLookPointOffset;
				fieldOfView = m_DefaultNormalCameraFieldOfView;
			}
			else
			{
				positionOffset = specificOrientation.m_CameraPositionOffset;
				lookPointOffset = specificOrientation.m_CameraLookPointOffset;
				fieldOfView = specificOrientation.m_FieldOfView;
			}
		}
	}

	/// <summary>
	/// Returns the first entry whose main or additional map IDs match, so a map ID listed twice
	/// always resolves to the earlier entry; null when none match.
	/// </summary>
	private MapSpecificOrientation FindMapSpecificOrientation(MapSpecificOrientation[] orientations, int mapID)
	{
		for (int orientationIndex = 0; orientationIndex < orientations.Length; orientationIndex++)
		{
			if (orientations[orientationIndex].m_MapID == mapID)
			{
				return orientations[orientationIndex];
			}

			for (int additionalMapIndex = 0; additionalMapIndex < orientations[orientationIndex].m_AdditionalMapIDs.Length; additionalMapIndex++)
			{
				if (orientations[orientationIndex].m_AdditionalMapIDs[additionalMapIndex] == mapID)
				{
					return orientations[orientationIndex];
				}
			}
		}
		return null;
	}
}
