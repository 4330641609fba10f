/*
 * Runs in edit mode as well as play mode. It lays out this object's children as the placements of
 * the formation found for the scene's rail map. Each frame it finds the RailManager and loads the
 * movement settings if missing, reports and stops if either is still absent, and repeats the
 * formation lookup when the map, boss, player or child count changes.
 */
using UnityEngine;

// Helper script designed to test the CameraOrientation2s and FormationOrientations associated with game maps.
// Attach this script to a camera, and set the camera's Animation Mode to false.
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public partial class FormationTester : MonoBehaviour 
{
	void UpdateFormation()
	{
		m_CurrentMapID         = m_RailManager.GetMapID();	// this function supports older RailManager setups
		// These cached values are what Update compares against to detect a change.
		m_CharacterCountCheck  = this.transform.childCount;
		m_PlayerCheck          = m_Player;
		m_BossCheck            = m_Boss;

		m_Formation = m_RailMovementSettings.FindFormation( m_CurrentMapID, m_Player, m_Boss, this.transform.childCount );
		m_CurrentFormationSettings = (m_Formation != null) ? m_Formation.name : "Null";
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
			// With the map ID reset to -1, the first valid frame with another map ID triggers a
			// lookup.
			m_CurrentMapID = -1;
			m_CurrentFormationSettings = ( m_RailManager == null ) ? "No RailManager in scene." : "Cannot find RailMovementSettings file.";
			return;
		}

		if( m_CurrentMapID != m_RailManager.GetMapID() || m_BossCheck != m_Boss || m_PlayerCheck != m_Player || m_CharacterCountCheck != this.transform.childCount )
		{
			UpdateFormation();
		}

		if( m_Formation == null )
		{
			return;
		}

		this.transform.name = "Formation_" + m_Formation.name;
		for( int i = 0; i < m_Formation.GetPlacementCount(); i++ )
		{
			// Extra children stay where they are, and placements without a matching child are
			// skipped.
			if( i < this.transform.childCount )
			{
				Transform child = this.transform.GetChild( i );		
				child.name = "Placement " + i;
				child.localPosition = m_Formation.GetPlacement( i ).mPosition;
			}
		}
	}
}
