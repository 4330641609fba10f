using UnityEngine;
using Core;

// Helper script designed to test the CameraOrientation2s and FormationOrientations associated with game maps.
// Attach this script to a camera, and set the camera's Animation Mode to false.
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public partial class CameraRailTester : MonoBehaviour 
{
	void UpdateFOV()
	{
		Camera cam = GetComponent<Camera>();
		// A field of view at or below epsilon counts as unset and falls back to the default.
		if( m_FOV > Util.EPSILON )
		{
			CameraMovementController.SetFOV( cam, m_FOV );
		}
		else
		{
			CameraMovementController.SetFOV( cam, CameraMovementController.DEFAULT_FOV );
		}

		CameraMovementController.SetPerspectiveOffset( cam, Vector2.right * m_PerspectiveShift );
	}

	/// <summary>
	/// Runs during rendering so edit-mode previews also pick up FOV and perspective shift changes.
	/// </summary>
	void OnRenderObject()
	{
		UpdateFOV();
	}
		
	void UpdateMapID()
	{
		// Caching the map ID and boss flag lets Update skip the orientation lookup until either
		// changes.
		m_CurrentMapID = m_RailManager.GetMapID();		// this function supports older RailManager setups
		m_BossCheck    = m_Boss;

		// Update tester that this is a boss rail (test should ask RailManager for this - not a toggle button)
		m_RailManager.m_PlayerRail.mBossRail = m_Boss;

		CameraOrientation2 cameraOrientation = m_RailMovementSettings.FindCameraOrientation( m_CurrentMapID, m_Boss );
		m_CurrentCameraSettings = (cameraOrientation != null) ? cameraOrientation.name : "Null";
	}
		
	void Update()
	{
		if( m_RailManager == null )
		{
			m_RailManager = GameObject.FindObjectOfType(typeof(RailManager)) as RailManager;
		}

		if( m_RailMovementSettings == null )
		{
			m_RailMovementSettings = RailManager.LoadRailMovementSettings();
		}

		if( m_RailManager == null || m_RailMovementSettings == null )
		{
			// The sentinel map ID differs from any real ID, so the next valid frame always
			// refreshes the settings.
			m_CurrentMapID = -9999;
			m_CurrentCameraSettings = ( m_RailManager == null ) ? "No RailManager in scene." : "Cannot find RailMovementSettings file.";
			return;
		}

		if( m_CurrentMapID != m_RailManager.GetMapID() || m_BossCheck != m_Boss )
		{
			UpdateMapID();
		}			

		// increasing segments are unique to RailManager
		int activeSegmentCount = (m_RailManager.m_PlayerRail.GetSegmentCount() <= 1) ? 1 : m_RailManager.m_PlayerRail.GetSegmentCount() + 1;
			
		// Percent past 1 rolls over into the next segment, e.g. index 2 at 1.3 becomes index 3 at
		// 0.3.
		if( m_SegmentPercent > (1 + Util.EPSILON) && m_SegmentIndex < activeSegmentCount )
		{
			m_SegmentPercent -= 1;
			m_SegmentIndex++;
		}

		if( m_SegmentPercent < (0 - Util.EPSILON) && m_SegmentIndex > 1 )
		{
			m_SegmentPercent += 1;
			m_SegmentIndex--;
		}
		
		m_SegmentIndex   = Mathf.Clamp( m_SegmentIndex, 1, activeSegmentCount );
		m_SegmentPercent = Mathf.Clamp01( m_SegmentPercent );

		// depending on the boss setting, this should work fine
		if( m_SegmentIndex == activeSegmentCount )
		{	
			// The last slot is a fixed end point, so its percent is pinned to zero.
			m_SegmentPercent = 0;	// disable segments in the backhalf of the rail
		}

		// Slots are 1-based; this maps to a 0-based segment, and the end slot reuses the final
		// segment.
		int     segmentIndex0    = Mathf.Clamp( m_SegmentIndex - 1, 0, m_RailManager.m_PlayerRail.GetSegmentCount() - 1 );
		// The end slot always sits at the far end of the final segment.
		float 	percentFloat     = (m_SegmentIndex != activeSegmentCount) ? m_SegmentPercent : 1;

		// if this is the boss rail and the user wants to test the uncommitted camera position, do the stupid math!
		float 	segmentIndex0Distance    = m_RailManager.m_PlayerRail.GetActiveSegment(segmentIndex0).distance / CharacterMovementController.SPEED;
		// Both values are in seconds of travel at character speed.
		float 	segmentIndex0BeforeStart  = segmentIndex0Distance - RailManager.BOSSINTRO_READY_TIME;
	
		if( m_Boss && m_SegmentIndex >= activeSegmentCount - 1 )
		{
			// Scales progress so the boss approach stops BOSSINTRO_READY_TIME early, e.g. 10s
			// distance, 2s ready gives factor 0.8.
			percentFloat *= segmentIndex0BeforeStart / segmentIndex0Distance;
		}

		if( m_RailManager.m_PlayerRail.GetActiveSegment(segmentIndex0).mWaypoints.Length < 1 )
		{
			return;
		}

		// Only the first and last waypoints matter; intermediate ones are ignored and the path is
		// a straight lerp.
		int             waypointI0   = 0;						// always grab the first rail
		int             waypointI1   = m_RailManager.m_PlayerRail.GetActiveSegment(segmentIndex0).mWaypoints.Length - 1;		// always grab the last rail
		Waypoint 		waypoint0    = m_RailManager.m_PlayerRail.GetActiveSegment(segmentIndex0).mWaypoints[ waypointI0 ];
		Waypoint 		waypoint1    = m_RailManager.m_PlayerRail.GetActiveSegment(segmentIndex0).mWaypoints[ waypointI1 ];

		if( waypoint0 == null || waypoint1 == null )
		{
			return;
		}

		// Boss end slot uses the boss orientation placed relative to the last waypoint, with no
		// interpolation.
		if ( m_Boss && m_SegmentIndex == activeSegmentCount )
		{	
			CameraOrientation2 cameraOrientation = m_RailMovementSettings.FindCameraOrientation( m_CurrentMapID, true );
			m_FOV = cameraOrientation.m_FieldOfView;
			UpdateFOV();

			transform.position = waypoint1.transform.localToWorldMatrix.MultiplyPoint( cameraOrientation.m_CameraPositionOffset);
			transform.rotation = Quaternion.LookRotation( (waypoint1.transform.localToWorldMatrix.MultiplyPoint( cameraOrientation.m_CameraLookPointOffset) - transform.position).normalized );
		}
		else
		{
			CameraOrientation2 cameraOrientation = m_RailMovementSettings.FindCameraOrientation( m_CurrentMapID, false );
			m_FOV = cameraOrientation.m_FieldOfView;
			UpdateFOV();

			Vector3 cameraPosition0 = waypoint0.transform.localToWorldMatrix.MultiplyPoint( cameraOrientation.m_CameraPositionOffset );
			Vector3 cameraPosition1 = waypoint1.transform.localToWorldMatrix.MultiplyPoint( cameraOrientation.m_CameraPositionOffset );

			Vector3 cameraLookAt0   = waypoint0.transform.localToWorldMatrix.MultiplyPoint( cameraOrientation.m_CameraLookPointOffset);
			Vector3 cameraLookAt1   = waypoint1.transform.localToWorldMatrix.MultiplyPoint( cameraOrientation.m_CameraLookPointOffset);

			transform.position = Vector3.Lerp( cameraPosition0, cameraPosition1, percentFloat );

			Vector3 cameraLookAt = Vector3.Lerp( cameraLookAt0, cameraLookAt1, percentFloat );
			transform.rotation   = Quaternion.LookRotation( (cameraLookAt - transform.position).normalized );
		}
	}
}
